/*
 * Filesystem helpers for moving, merging and clearing folders and for a scratch folder under the
 * app-data path. MoveDirectory and MoveFolderContents relocate trees. ClearFolderContents and
 * DeleteDirectory delete, clearing read-only attributes first. The temp helpers all work on the
 * one fixed path from GetTempFolderPath.
 */
using System;
using System.IO;
using System.Linq;
using Ardalis.GuardClauses;
using Serilog;

namespace TelnoTix.Launcher.Utilities;

public static class FileUtility
{
       private static readonly ILogger _logger = Log.ForContext(typeof(FileUtility));
        
        public static void MoveDirectory(string source, string destination)
        {
            // Trailing backslashes and spaces are trimmed so that the source prefix matches the
            // directory names returned below and Replace can map them onto the destination.
            var sourcePath = source.TrimEnd('\\', ' ');
            var destinationPath = destination.TrimEnd('\\', ' ');
            
            // Only files are enumerated, grouped by folder, so folders that hold no files are not
            // recreated before the source is deleted.
            var groups = Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                .GroupBy(Path.GetDirectoryName);

            foreach (var group in groups)
            {
                // Source C:\a\temp and destination C:\a\game map C:\a\temp\sub to C:\a\game\sub;
                // Replace changes every occurrence of the source text, not only the prefix.
                var targetDir = group.Key.Replace(sourcePath, destinationPath);
                Directory.CreateDirectory(targetDir);

                foreach (var file in group)
                {
                    try
                    {
                        var targetFilePath = Path.Combine(targetDir, Path.GetFileName(file));
                        if (File.Exists(targetFilePath))
                        {
                            // Clearing attributes first lets a read-only file at the target be
                            // deleted, so the move can take its place.
                            File.SetAttributes(targetFilePath, FileAttributes.Normal);
                            File.Delete(targetFilePath);
                        }

                        File.Move(file, targetFilePath);
                    }
                    catch (Exception ex)
                    {
                        _logger.Fatal(ex, "Error moving file: {Message}", ex.Message);
                        // The source is kept and the update fails, rather than deleting files never moved.
                        throw;
                    }
                }
            }

            // Reached only after every file has moved, since any failure above rethrows.
            Directory.Delete(source, true);
        }


        /// <summary>
        /// Moves the top-level contents of one folder into another, merging preserved folders
        /// instead of replacing them.
        /// </summary>
        public static void MoveFolderContents(string sourcePath, string destinationPath,
            params string[] preservePaths)
        {
            var sourceDirectory = new DirectoryInfo(sourcePath);
            var destinationDirectory = new DirectoryInfo(destinationPath);

            // A missing source is a no-op.
            if (!sourceDirectory.Exists)
            {
                return;
            }

            if (!destinationDirectory.Exists)
            {
                destinationDirectory.Create();
            }

            var allFiles = sourceDirectory.GetFiles();
            foreach (var file in allFiles)
            {
                var destFileName = Path.Combine(destinationPath, file.Name);
                // MoveTo without overwrite throws if a file of that name already exists in the
                // destination.
                file.MoveTo(destFileName);
            }

            var allDirectories = sourceDirectory.GetDirectories();
            // Preserved folders are merged into the destination below instead of moved whole.
            foreach (var directory in allDirectories.Where(x => !preservePaths.Contains(x.Name)))
            {
                var destDirName = Path.Combine(destinationPath, directory.Name);
                // DirectoryInfo.MoveTo fails if the target folder exists, which is why preserved
                // folders take the merge path instead.
                directory.MoveTo(destDirName);
            }

            foreach (var preservePath in preservePaths)
            {
                var fullSourcePath = Path.Combine(sourcePath, preservePath);
                var fullDestinationPath = Path.Combine(destinationPath, preservePath);

                if (Directory.Exists(fullSourcePath))
                {
                    // The recursion passes no preserve list, so every subfolder inside a preserved
                    // folder moves whole, and the emptied source folder stays behind. With saves
                    // preserved, source\saves\a.sav moves to dest\saves\a.sav, while other files
                    // already in dest\saves remain.
                    MoveFolderContents(fullSourcePath, fullDestinationPath);
                }
            }
        }

        public static void ClearFolder(string path)
        {
            // Null, empty or missing paths are ignored.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var info = new DirectoryInfo(path);
            if (!info.Exists)
            {
                return;
            }

            // The first failing delete ends the sweep and is only logged, so later items may
            // remain; read-only files are not unlocked here.
            try
            {
                foreach (var file in info.GetFiles())
                {
                    file.Delete();
                }

                foreach (var directory in info.GetDirectories())
                {
                    directory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error clearing folder: {Path}", path);
            }
        }

        public static void ClearFolderContents(string folderPath, params string[] preservePaths)
        {
            // Unlike ClearFolder, an empty path throws here.
            Guard.Against.NullOrEmpty(folderPath, nameof(folderPath));

            var directory = new DirectoryInfo(folderPath);
            if (!directory.Exists)
            {
                return;
            }

            foreach (var file in directory.GetFiles())
            {
                // Preserve names are matched against top-level file and folder names only; a null
                // list preserves nothing.
                if (preservePaths == null || !preservePaths.Contains(file.Name))
                {
                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                    file.Delete();
                }
            }

            foreach (var subDirectory in directory.GetDirectories())
            {
                if (preservePaths == null || !preservePaths.Contains(subDirectory.Name))
                {
                    DeleteDirectory(subDirectory.FullName);
                }
            }
        }

        /// <summary>
        /// Deletes depth-first: the files after clearing their attributes, then the subfolders,
        /// then the now-empty folder itself.
        /// </summary>
        private static void DeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            var files = Directory.GetFiles(path);
            var directories = Directory.GetDirectories(path);

            foreach (var file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (var directory in directories)
            {
                DeleteDirectory(directory);
            }

            // Only this final folder removal is caught and logged; a failing file delete
            // propagates to the caller.
            try
            {
                Directory.Delete(path, false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error deleting directory: {Path}", path);
            }
        }

        public static string CreateTempFolder()
        {
            try
            {
                var tempPath = GetTempFolderPath();
                // Any existing temp folder is deleted first, so on success the caller gets an
                // empty one.
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }

                Directory.CreateDirectory(tempPath);
                return tempPath;
            }
            catch (Exception ex)
            {
                _logger.Fatal(ex, "Failed to create temp folder");
            }

            // Reached only on failure, returning null after logging.
            return default;
        }

        public static void DeleteTempFolder()
        {
            try
            {
                // Failures are logged and swallowed.
                var tempPath = GetTempFolderPath();
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
            }
            catch (Exception ex)
            {
                _logger.Fatal(ex, "Failed to delete temp folder");
            }
        }

        public static string GetTempFolderPath()
        {
            return Path.Combine(SteelSeriesUtility.GetAppDataPath(), "temp");
        }
}
