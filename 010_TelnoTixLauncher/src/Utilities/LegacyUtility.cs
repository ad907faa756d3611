/*
 * Cleans up after an older install layout. It deletes sibling folders of the app-data folder whose
 * path contains a legacy marker. Then, if a legacy executable is found there, it empties the
 * app-data folder, keeping only the listed placeholder files.
 */
using System.IO;

namespace TelnoTix.Launcher.Utilities;

public static class LegacyUtility
{
    private static readonly string[] PreservePaths =
    {
        ".gitignore",
        ".gitkeep"
    };

    public static void MigrateToNewFlow()
    {
        // Sibling folders are removed whether or not the legacy executable exists.
        DeleteLegacyFolders();
        var path = Path.Combine(SteelSeriesUtility.GetAppDataPath(), "3dat.exe");
        if (File.Exists(path))
        {
            FileUtility.ClearFolderContents(SteelSeriesUtility.GetAppDataPath(), PreservePaths);
        }
    }

    private static void DeleteLegacyFolders()
    {
        var appDataPath = SteelSeriesUtility.GetAppDataPath();
        if (string.IsNullOrEmpty(appDataPath) || !Directory.Exists(appDataPath))
        {
            return;
        }

        var parentDirectory = Directory.GetParent(appDataPath)?.FullName ?? string.Empty;
        if (!Directory.Exists(parentDirectory))
        {
            return;
        }

        var directories = Directory.GetDirectories(parentDirectory);
        foreach (var folder in directories)
        {
            // The check runs on the full path, not just the folder name.
            if (folder.Contains("threeDAT_"))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
