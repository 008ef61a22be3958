namespace Animation.Splash;
using System.Windows.Markup;

/// <summary>
/// Interaction logic for DialPage.xaml
/// </summary>
public sealed partial class DialPage : ScaledContentControl, IComponentConnector
{
    /// <summary>
    /// Loads the twenty Path segments and the hub ellipse declared in the XAML.
    /// </summary>
    public DialPage() => InitializeComponent();
}
