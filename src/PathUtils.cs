using System.IO;

/// <summary>
/// Thin calls of System.IO.Path.
/// </summary>
public static class PathUtils
{
    public static string CombinePath(string directory, string name) => Path.Combine(directory, name);

    public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

    /// <summary>
    /// The extension with its dot, the form of the keys in Preset.cExtensionsExclues_sd.
    /// </summary>
    public static string GetExtension(string name) => Path.GetExtension(name);

    public static string Combine(string folder, string fileName) => Path.Combine(folder, fileName);

    public static string GetFileName(string path) => Path.GetFileName(path);

    public static string GetParentDirectory(string path) => Path.GetDirectoryName(path);
}
