// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
namespace Helpers;

/// <summary>File-system helpers.</summary>
public static class FileHelper
{
    /// <summary>Creates the folder (and its parents) if it does not exist; the path is left as it is.</summary>
    public static void EnsureFolderExists(ref string folderPath) => Directory.CreateDirectory(folderPath);

    /// <summary>Empties the folder: deletes its files and sub-folders, keeps the folder itself.</summary>
    public static void CleanFolder(ref string folderPath)
    {
        var folder = new DirectoryInfo(folderPath);
        foreach (var file in folder.EnumerateFiles()) file.Delete();
        foreach (var dir in folder.EnumerateDirectories()) dir.Delete(recursive: true);
    }

    /// <summary>
    /// Canonical form for comparing paths: both separators unified to the platform's, full path,
    /// no trailing separator (except for a root). Null or empty is returned as it is.
    /// </summary>
    public static string NormalizePath(in string path)
    {
        if (string.IsNullOrEmpty(path)) return path;
        var full = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
        var trimmed = full.TrimEnd(Path.DirectorySeparatorChar);
        return trimmed.Length < Path.GetPathRoot(full).Length ? full : trimmed;
    }
}
