/*
 * Lays out its children so that only the child at the index property gets real space, and every
 * other child is arranged into a zero-size rectangle at the origin. Changing the index invalidates
 * measure, which starts a new measure and arrange pass. Measure sizes the panel from the active
 * child alone, and arrange places that child within the full arrange size by its own alignments.
 */
namespace Animation.Splash;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// "IndexedPanel" is a panel that shows only the child at <see cref="index"/>.
/// All other children are arranged into an empty rectangle.
/// </summary>
public sealed class IndexedPanel : Panel
{
    /// <summary>
    /// The change callback ignores the old and new values and only invalidates measure, so layout
    /// runs again for the newly chosen child.
    /// </summary>
    public static readonly DependencyProperty indexProperty = DependencyProperty.Register(nameof(index), typeof(int), typeof(IndexedPanel), new PropertyMetadata(static (panel, _) => ((UIElement) panel).InvalidateMeasure()));

    public int index
    {
        get => (int) GetValue(indexProperty);
        set => SetValue(indexProperty, value);
    }

    /// <summary>
    /// Index must name an existing child, so an empty panel or an out-of-range index fails here.
    /// Only the active child is measured.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        UIElement child = Children[index];

        child.Measure(availableSize);
        Size desiredSize = child.DesiredSize;

        // A stretching child reports its natural size, so the panel raises its desired width to
        // the available width to claim that space. Infinite available widths are skipped because a
        // measure result must not be infinite.
        if (child is FrameworkElement { HorizontalAlignment: HorizontalAlignment.Stretch } && !double.IsInfinity(availableSize.Width) && desiredSize.Width < availableSize.Width)
        {
            desiredSize.Width = availableSize.Width;
        }

        if (child is FrameworkElement { VerticalAlignment: VerticalAlignment.Stretch } && !double.IsInfinity(availableSize.Height) && desiredSize.Height < availableSize.Height)
        {
            desiredSize.Height = availableSize.Height;
        }

        return desiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        Size lastDesiredSize = default;
        UIElementCollection children = Children;
        var count = children.Count;
        // The dependency property is read once, and this local shadows the property for the rest
        // of the method.
        var index = this.index;

        // Arrange hidden child elements
        while (--count >= 0)
        {
            // Counting down from Count - 1 to 0 visits every child. All except the active one get
            // an empty rectangle at the origin and take no room.
            if (count != index)
            {
                children[count].Arrange(new());
            }
        }

        // Arrange active child element
        UIElement child = children[index];

        // Measuring again against the final arrange size, which can differ from the size
        // MeasureOverride got, updates DesiredSize. Every branch below uses DesiredSize for its
        // offsets.
        child.Measure(arrangeSize);

        // Elements that are not FrameworkElements have no alignment, so they are placed at the top
        // left at their desired size.
        HorizontalAlignment horizontalAlignment = child is FrameworkElement frameworkHor ? frameworkHor.HorizontalAlignment : HorizontalAlignment.Left;
        VerticalAlignment verticalAlignment = child is FrameworkElement frameworkVer ? frameworkVer.VerticalAlignment : VerticalAlignment.Top;

        // Each axis is handled on its own. Top or Left gives offset 0, Center gives half the spare
        // space, Bottom or Right gives all of it, and Stretch gives the full arrange length with
        // offset 0. lastDesiredSize only caches DesiredSize inside an expression.
        switch (verticalAlignment)
        {
            case (VerticalAlignment.Top):
                {
                    switch (horizontalAlignment)
                    {
                        case (HorizontalAlignment.Left):
                            {
                                child.Arrange(new(new(), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Center):
                            {
                                // When the child is wider than the panel, the offset goes negative
                                // and the child extends past both edges.
                                child.Arrange(new(new(0.5 * (arrangeSize.Width - (lastDesiredSize = child.DesiredSize).Width), 0), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Right):
                            {
                                child.Arrange(new(new(arrangeSize.Width - (lastDesiredSize = child.DesiredSize).Width, 0), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Stretch):
                            {
                                child.Arrange(new(new(), new Size(arrangeSize.Width, (lastDesiredSize = child.DesiredSize).Height)));
                                break;
                            }
                    }

                    break;
                }

            case (VerticalAlignment.Center):
                {
                    switch (horizontalAlignment)
                    {
                        case (HorizontalAlignment.Left):
                            {
                                child.Arrange(new(new(0, 0.5 * (arrangeSize.Height - (lastDesiredSize = child.DesiredSize).Height)), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Center):
                            {
                                // Example: with an arrange size of 200 by 100 and a desired size
                                // of 50 by 20, the child is placed at (75, 40) with size 50 by 20.
                                child.Arrange(new(new(0.5 * (arrangeSize.Width - (lastDesiredSize = child.DesiredSize).Width), 0.5 * (arrangeSize.Height - lastDesiredSize.Height)), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Right):
                            {
                                child.Arrange(new(new(arrangeSize.Width - (lastDesiredSize = child.DesiredSize).Width, 0.5 * (arrangeSize.Height - lastDesiredSize.Height)), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Stretch):
                            {
                                // This Rect is built from x, y, width and height instead of a
                                // point and a size.
                                child.Arrange(new(0, 0.5 * (arrangeSize.Height - (lastDesiredSize = child.DesiredSize).Height), arrangeSize.Width, lastDesiredSize.Height));
                                break;
                            }
                    }

                    break;
                }

            case (VerticalAlignment.Bottom):
                {
                    switch (horizontalAlignment)
                    {
                        case (HorizontalAlignment.Left):
                            {
                                child.Arrange(new(new(0, arrangeSize.Height - (lastDesiredSize = child.DesiredSize).Height), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Center):
                            {
                                child.Arrange(new(new(0.5 * (arrangeSize.Width - (lastDesiredSize = child.DesiredSize).Width), arrangeSize.Height - lastDesiredSize.Height), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Right):
                            {
                                child.Arrange(new(new(arrangeSize.Width - (lastDesiredSize = child.DesiredSize).Width, arrangeSize.Height - lastDesiredSize.Height), child.DesiredSize));
                                break;
                            }

                        case (HorizontalAlignment.Stretch):
                            {
                                child.Arrange(new(0, arrangeSize.Height - (lastDesiredSize = child.DesiredSize).Height, arrangeSize.Width, lastDesiredSize.Height));
                                break;
                            }
                    }

                    break;
                }

            case (VerticalAlignment.Stretch):
                {
                    switch (horizontalAlignment)
                    {
                        case (HorizontalAlignment.Left):
                            {
                                // With vertical stretch the child gets the full arrange height but
                                // keeps its desired width.
                                child.Arrange(new(new(), new Size(child.DesiredSize.Width, arrangeSize.Height)));
                                break;
                            }

                        case (HorizontalAlignment.Center):
                            {
                                child.Arrange(new(new(0.5 * (arrangeSize.Width - child.DesiredSize.Width), 0), new Size(child.DesiredSize.Width, arrangeSize.Height)));
                                break;
                            }

                        case (HorizontalAlignment.Right):
                            {
                                child.Arrange(new(new(arrangeSize.Width - child.DesiredSize.Width, 0), new Size(child.DesiredSize.Width, arrangeSize.Height)));
                                break;
                            }

                        case (HorizontalAlignment.Stretch):
                            {
                                child.Arrange(new(new(), arrangeSize));
                                break;
                            }
                    }

                    break;
                }
        }

        // The panel always reports the whole arrange size, whatever the active child's own size.
        return arrangeSize;
    }
}
