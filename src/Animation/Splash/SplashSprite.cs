using System.Windows;

namespace Animation.Splash
{
    /// <summary>
    /// Sprite on the splash canvas; a blank placeholder that draws nothing.
    /// </summary>
    public sealed class SplashSprite : FrameworkElement
    {
    }
}
