namespace Animation.Splash;
using System.Windows.Controls;
using System.Windows.Markup;

/// <summary>
/// Interaction logic for SourceInfoControl.xaml
/// </summary>
public sealed partial class SourceInfoControl : UserControl, IComponentConnector
{
    /// <summary>
    /// Shows the title, line and file of the <see cref="ISourceInfo"/> in its DataContext.
    /// </summary>
    public SourceInfoControl() => InitializeComponent();

    /// <summary>
    /// Implementers supply the three strings this control is meant to show: a title, a line and a
    /// file.
    /// </summary>
    public interface ISourceInfo
    {
        string cTitre_s { get; }
        string cLigne_s { get; }
        string cFichier_s { get; }
    }
}
