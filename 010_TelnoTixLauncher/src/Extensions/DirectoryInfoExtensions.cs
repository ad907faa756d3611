/*
 * Deletes everything inside a directory while keeping the directory itself: files first, then each
 * subdirectory recursively. A failing delete stops the sweep with an exception.
 */
namespace TelnoTix.Launcher.Extensions
{
    public static class DirectoryInfoExtensions
    {
        public static void Empty(this System.IO.DirectoryInfo directory)
        {
            foreach (var file in directory.EnumerateFiles())
            {
                file.Delete();
            }

            foreach (var subDirectory in directory.EnumerateDirectories())
            {
                subDirectory.Delete(true);
            }
        }
    }
}
