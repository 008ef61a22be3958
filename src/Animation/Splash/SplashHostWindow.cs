using System.Windows;

namespace Animation.Splash
{
    /// <summary>
    /// Small borderless window that holds the splash content while the program starts.
    /// </summary>
    public sealed class SplashHostWindow : Window
    {
        public SplashHostWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
