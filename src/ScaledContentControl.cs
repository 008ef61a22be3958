/*
 * Stretches its content to fill the space it is arranged in, by giving the content a
 * ScaleTransform as its RenderTransform. ArrangeOverride records the arrange bounds, and content
 * SizeChanged events record the content size. Either one recomputes the scale per axis as
 * available size divided by content size, so the aspect ratio is not kept.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public class ScaledContentControl : ContentControl
{
    private System.Windows.Size contentSize;

    private System.Windows.Size availableSize;

    private readonly System.Windows.Media.ScaleTransform scale = new System.Windows.Media.ScaleTransform();

    public ScaledContentControl()
    {
    }

    protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeBounds)
    {
        FrameworkElement frameworkElement = (FrameworkElement)this.Content;
        // The content is laid out at its own Width and Height, and the transform then maps that
        // size onto the bounds.
        frameworkElement.Arrange(new Rect(default(System.Windows.Point), new System.Windows.Size(frameworkElement.Width, frameworkElement.Height)));
        this.availableSize = arrangeBounds;
        this.UpdateScale();
        return arrangeBounds;
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        FrameworkElement oldElement = (FrameworkElement)oldContent;
        if (oldElement != null)
        {
            oldElement.SizeChanged -= new SizeChangedEventHandler(this.OnContentSizeChanged);
            // The transform is shared, so it is taken off the old content before being given to
            // the new one.
            oldElement.RenderTransform = null;
        }
        FrameworkElement newElement = (FrameworkElement)newContent;
        newElement.RenderTransform = this.scale;
        newElement.SizeChanged += new SizeChangedEventHandler(this.OnContentSizeChanged);
        // Seeds contentSize from the current actual size, because SizeChanged fires only on a
        // later change.
        this.OnContentSizeChanged(new System.Windows.Size(newElement.ActualWidth, newElement.ActualHeight));
    }

    private void OnContentSizeChanged(object sender, SizeChangedEventArgs args)
    {
        this.OnContentSizeChanged(args.NewSize);
    }

    private void OnContentSizeChanged(System.Windows.Size size)
    {
        this.contentSize = size;
        this.UpdateScale();
    }

    private void UpdateScale()
    {
        // Example: bounds of 400 × 300 with content of 200 × 100 give ScaleX 2 and ScaleY 3.
        this.scale.ScaleX = this.availableSize.Width / this.contentSize.Width;
        this.scale.ScaleY = this.availableSize.Height / this.contentSize.Height;
    }
}
