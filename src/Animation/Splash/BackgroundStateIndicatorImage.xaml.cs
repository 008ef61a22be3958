namespace Animation.Splash;
using System.Windows.Markup;

/// <summary>
/// Interaction logic for BackgroundStateIndicatorImage.xaml
/// </summary>
public sealed partial class BackgroundStateIndicatorImage : ScaledContentControl, IComponentConnector
{
    /// <summary>
    /// Loads the Path segments declared in the XAML into the canvas.
    /// </summary>
    public BackgroundStateIndicatorImage() => InitializeComponent();
}
