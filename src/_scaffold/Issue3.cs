// THROWAWAY scaffold for issue 3: replaced by the real code, then deleted.
using System;
using System.Threading.Tasks;
using System.Windows;

public static class PathUtils
{
	public static string bpn(string directory, string name) { throw null; }
	public static string bpl(string path) { throw null; }
	public static string bpi(string name) { throw null; }
	public static string Combine(string folder, string fileName) { throw null; }
	public static string GetFileName(string path) { throw null; }
	public static string GetParentDirectory(string path) { throw null; }
}

public static class ek
{
	public static IDisposable amh(Application app, Window splash) { throw null; }
}

namespace Animation.Splash
{
	public class dje_z7GK52HNZLCNMPZFXJWBPG2EAZK5A_ejd : Window { }
	public class SplashSprite : FrameworkElement { }
}

namespace net.obrenor.EcompCS { class Scaffold3a { } }
namespace net.obrenor.Net { class Scaffold3b { } }

namespace net.obrenor.ParaLine
{
	public partial class Parametrage
	{
		public static Task<Parametrage> csChargeAsync_p() { throw null; }
	}
}
