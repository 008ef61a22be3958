using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Custom title bar: the text drags the window and the buttons minimise, maximise or restore, and
/// close it. Close goes through the window's usual closing checks.
/// </summary>
public sealed class WindowChromeHandler
{
    public WindowChromeHandler(Window window, TextBlock drag, Button minimize, Button maximize, Button close)
    {
        drag.MouseLeftButtonDown += (sender, e) => window.DragMove();
        minimize.Click += (sender, e) => window.WindowState = WindowState.Minimized;
        maximize.Click += (sender, e) => window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        close.Click += (sender, e) => window.Close();
    }
}
