// Stand-in for SimpleFileBrowser: only the namespace is imported by the game; there is no file dialog headless.
namespace SimpleFileBrowser
{
    /// <summary>The file dialog (namespace placeholder; nothing calls it).</summary>
    public static class FileBrowser { }
}
