using System;
using System.Windows;
using System.Windows.Threading;

public static class WindowExtensions {
   public static bool IsOpen(this Window window) {
      return EnumerableExtensions.ContainsValue(Application.Current.Windows, window);
   }

   public static void HandleUnhandledExceptions(this Window window, Action<Exception> handler) {
      // With no handler given, the message is shown and the main window closed.
      if (handler == null)
         handler = ex => {
            MessageBox.Show(ex.Message);
            Application.Current.MainWindow.Close();
         };

      // Runs for exceptions from any thread; the handler runs on the window's dispatcher, and this
      // thread waits for it, since the process ends when this event returns.
      AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
         window.Dispatcher.Invoke(() => handler(
            (Exception)args.ExceptionObject));
      // catches UI thread exceptions, which are then handled and don't end the program
      Application.Current.DispatcherUnhandledException += (sender, args) => {
         handler(args.Exception);
         args.Handled = true;
      };
   }
}
