/*
 * Code-behind for a splash view derived from ScaledContentControl; its constructor only loads the
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Animation.Splash
{
    public sealed partial class SplashWindow : ScaledContentControl
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
