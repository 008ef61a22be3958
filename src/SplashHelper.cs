using System;
using System.Windows;

/// <summary>
/// Splash helper.
/// </summary>
public static class SplashHelper
{
    /// <summary>
    /// Shows the splash window until the returned object is disposed.
    /// </summary>
    public static IDisposable ShowUntilDisposed(Application app, Window splash)
    {
        splash.Show();
        return new SplashCloser(splash);
    }

    private sealed class SplashCloser : IDisposable
    {
        private readonly Window splash;

        public SplashCloser(Window splash)
        {
            this.splash = splash;
        }

        public void Dispose()
        {
            splash.Close();
        }
    }
}
