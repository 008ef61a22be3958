/*
 * Helpers over WPF's visual and logical trees. The child visitors walk a node's immediate visual
 * children by index through VisualTreeHelper and cast each child to Visual.
 * ForEachDescendantOfType recurses depth first but does not descend below a match. The async
 * visitor awaits each call before fetching the next child, so visits run one at a time in child
 * order. The remaining methods are single lookups through VisualTreeHelper or LogicalTreeHelper.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

public static class VisualExtensions
{
	public static void ForEachChild(this DependencyObject source, Action<Visual> visitor)
	{
		var count = VisualTreeHelper.GetChildrenCount(source);
		for (var index = 0; index < count; index++)
		{
				// A child that is a DependencyObject but not a Visual, such as a Visual3D, makes
				// this cast throw InvalidCastException.
				visitor(
				(Visual)VisualTreeHelper.GetChild(
				source
				, index
				));
		}
	}

	public static void ForEachDescendantOfType<C>(this DependencyObject source, Action<C> visitor)
	{
		var count = VisualTreeHelper.GetChildrenCount(source);
		for (var index = 0; index < count; index++)
		{
			var child = VisualTreeHelper.GetChild(source, index);
			// A matched child's subtree is skipped, so a C nested inside another C is never
			// visited.
			if (child is C match)
			{
				visitor(match);
				continue;
			}
			child.ForEachDescendantOfType(visitor);
		}
	}

	public static void ForEachChildWithArgument<P>(this DependencyObject source, Action<Visual, P> visitor, P argument)
	{
		var count = VisualTreeHelper.GetChildrenCount(source);
		for (var index = 0; index < count; index++)
		{
				visitor(
				(Visual)VisualTreeHelper.GetChild(
				source
				, index
				)
				, argument
				);
		}
	}

	public static async Task ForEachChildAsync<P>(this DependencyObject source, Func<Visual,P,Task> visitor, P argument)
	{
		var count = VisualTreeHelper.GetChildrenCount(source);
		for (var index = 0; index < count; index++)
		{
			// Each visitor task completes before the next child is fetched.
			await visitor(
					(Visual)VisualTreeHelper.GetChild(
					source
					, index
					)
					, argument
					);
		}
	}

	public static Visual GetChildAt(this DependencyObject source, int index)
	{
		return (Visual)VisualTreeHelper.GetChild(source, index);
	}

	public static DependencyObject GetLogicalChildAt(this DependencyObject source, int index)
	{
		// Logical children can be plain objects such as strings, in which case this cast throws.
		return (DependencyObject)EnumerableExtensions.ElementAt(LogicalTreeHelper.GetChildren(source),
			index);
	}

	public static Visual GetVisualParent(this DependencyObject source)
	{
		// VisualTreeHelper.GetParent returns null at the root, so this returns null there.
		return (Visual)VisualTreeHelper.GetParent(source);
	}

	public static DependencyObject GetLogicalParent(this DependencyObject source)
	{
		return LogicalTreeHelper.GetParent(source);
	}
}
