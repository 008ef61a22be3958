/*
 * Starts the WPF app by showing a splash window while the settings load asynchronously, then
 * builds the main window from those settings, loads its logo and shows it. If loading fails with
 * an I/O or missing-key error, a message box shows the error text and the settings file is opened
 * with its associated program so the user can edit it. GetSettingsFilePath places that file next
 * to the running assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

public sealed partial class App : Application
{
    /// <summary>
    /// The method is async void, so exceptions other than the two types caught below are not caught
    /// here.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // The splash stays up until this using block ends, which covers both the successful show
        // and the error message box.
        using (SplashHelper.ShowUntilDisposed(this, new Animation.Splash.SplashHostWindow
        {
            Content = new Animation.Splash.SplashWindow(),
            Width = 39d,
            Height = 39d
        }))
        {
            try
            {
                net.obrenor.ParaLine.Parametrage parametrage = await net.obrenor.ParaLine.Parametrage.csChargeAsync_p();
                var window = new net.obrenor.ParaLine.MainWindow(parametrage);
                await window.ChargeLogoAsync();
                // Assigning MainWindow before Show makes this window the application's main
                // window.
                MainWindow = window;
                MainWindow.Show();
            }
            catch (Exception ex) when (ex is IOException || ex is KeyNotFoundException)
            {
                MessageBox.Show(StringTable.wa(103528808) + ex.Message);
                // No main window is shown on this path; only the settings file is opened through
                // the shell.
                Process.Start(new ProcessStartInfo(GetSettingsFilePath()) { UseShellExecute = true });
            }
        }
    }

    /// <summary>
    /// The path is the executing assembly's directory combined with a fixed file name taken from
    /// the string table.
    /// </summary>
    public static string GetSettingsFilePath()
    {
        return PathUtils.CombinePath(PathUtils.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringTable.wa(103528876));
    }
}
