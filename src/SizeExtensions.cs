/*
 * Extension helpers that compare and combine WPF Size values dimension by dimension, or treat a
 * Size as a Point of Width and Height so geometry helpers can measure between two sizes.
 */
using System;
using System.Windows;

public static class SizeExtensions {
   /// <summary>
   /// Plain double division, so a zero height gives Infinity, or NaN when width is also zero.
   /// </summary>
   public static double AspectRatio(this Size size)
      => size.Width / size.Height;

   public static Size Max(this Size size, Size other)
      => new Size(
         Math.Max(
            size.Width,
            other.Width),
         Math.Max(
            size.Height,
            other.Height));

   public static Size Min(this Size size, Size other)
      => new Size(
         Math.Min(
            size.Width,
            other.Width),
         Math.Min(
            size.Height,
            other.Height));

   /// <summary>
   /// True if either dimension is larger, so (10,1) and (1,10) are each larger than the other.
   /// </summary>
   public static bool IsLarger(this Size size, Size other)
      => size.Height > other.Height
      || size.Width > other.Width;

   /// <summary>
   /// Components may be negative, which is why a Point is returned instead of a Size.
   /// </summary>
   public static Point Difference(this Size size, Size other)
      => new Point(
         size.Width - other.Width,
         size.Height - other.Height);

   public static bool IsSameAs(this Size size, Size other)
      => size.Height == other.Height
      && size.Width == other.Width;

   public static double Distance(this Size size, Size other)
      => GeometryHelpers.Distance(
         size.ToPoint(),
         other.ToPoint());

   public static Point ToPoint(this Size size)
      => new Point(
         size.Width,
         size.Height);
}
