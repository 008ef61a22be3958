// Stand-in for the program's hidden string table. It decodes nothing: each call returns the id's
// own digits, so a message shows the id where the hidden text would be.
using System.Globalization;

public static class StringTable
{
	public static string wa(int id) => id.ToString(CultureInfo.InvariantCulture);

	public static string Get(int id) => wa(id);
}
