using System.Windows;

namespace Animation.Splash
{
    /// <summary>
    /// Small borderless window that holds the splash content while the program starts.
    /// </summary>
    public sealed class dje_z7GK52HNZLCNMPZFXJWBPG2EAZK5A_ejd : Window
    {
        public dje_z7GK52HNZLCNMPZFXJWBPG2EAZK5A_ejd()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
