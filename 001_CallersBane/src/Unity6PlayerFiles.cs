using System.IO;

/// <summary>The player's own files: its data folder is the one that holds the streaming assets.</summary>
public static class Unity6PlayerFiles {
    public static string DataFolder(string streamingAssetsPath) {
        return Path.GetDirectoryName(Path.GetFullPath(streamingAssetsPath).TrimEnd('/', '\\'));
    }
}
