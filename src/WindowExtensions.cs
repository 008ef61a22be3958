using System;
using System.Windows;
using System.Windows.Threading;

public static class WindowExtensions {
   public static bool IsOpen(this Window window) {
      WindowCollection windows = Application.Current.Windows;
      return EnumerableExtensions.ContainsValue(windows, window);
   }

   public static void HandleUnhandledExceptions(this Window window, Action<Exception> handler) {
      // With no handler given, the message is shown and the main window closed.
      if (handler == null)
         handler = ex => {
            MessageBox.Show(ex.Message);
            Application.Current.MainWindow.Close();
         };

      // Runs for exceptions from any thread; the handler is resumed via the window's dispatcher
      // before it runs.
      AppDomain.CurrentDomain.UnhandledException += async (sender, src) => {
         await DispatcherHelpers.cas(window.Dispatcher);
         handler(
            (Exception)src.ExceptionObject);
      };
      // catches UI thread exceptions
      Application.Current.DispatcherUnhandledException += (sender, src) => handler(src.Exception);
   }
}
