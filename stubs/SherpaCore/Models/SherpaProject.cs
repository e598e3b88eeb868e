// Stand-in for the designer's model library (SherpaCore.Models), written from this project's callers:
// the project file (.sherpa), written by Newtonsoft.Json from the public properties below.
namespace SherpaCore.Models;

/// <summary>
/// A designer project: a tree of folders holding process files.
/// </summary>
public class SherpaProject
{
    private readonly List<SherpaFolder> _folders = [];
    public IEnumerable<SherpaFolder> Folders => _folders;

    public void AddUniqueFolder(SherpaFolder folder) => SherpaFolder.AddUnique(_folders, folder, f => f.Name);
}

public class SherpaFolder(string name)
{
    private readonly List<SherpaFolder> _folders = [];
    private readonly List<SherpaFile> _files = [];

    public string Name { get; } = name;
    public IEnumerable<SherpaFolder> Folders => _folders;
    public IEnumerable<SherpaFile> Files => _files;

    /// <returns>False, and nothing added, when a folder of that name is already there.</returns>
    public bool AddUniqueFolder(SherpaFolder folder) => AddUnique(_folders, folder, f => f.Name);

    /// <returns>False, and nothing added, when a file of that name is already there.</returns>
    public bool AddUniqueFile(SherpaFile file) => AddUnique(_files, file, f => f.Name);

    internal static bool AddUnique<T>(List<T> list, T item, Func<T, string> name)
    {
        if (list.Any(x => string.Equals(name(x), name(item), StringComparison.OrdinalIgnoreCase)))
            return false;
        list.Add(item);
        return true;
    }
}

/// <param name="isMain">The process the project starts with.</param>
/// <param name="isOpened">The process is opened when the project is.</param>
public class SherpaFile(string name, bool isMain, bool isOpened)
{
    public string Name { get; } = name;
    public bool IsMain { get; } = isMain;
    public bool IsOpened { get; } = isOpened;
}
