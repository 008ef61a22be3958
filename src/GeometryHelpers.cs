using System.Windows;

public static class GeometryHelpers
{
    /// <summary>
    /// Euclidean distance between two points.
    /// </summary>
    public static double Distance(Point a, Point b) => (a - b).Length;
}
