/*
 * Thin wrappers over System.IO static calls. GetParent turns the null parent of a root path into
 * an empty string.
 */
using System.IO;

namespace MidaLin.Verification
{
	public class FileUtils : IFileUtils
	{
		public FileAttributes GetAttributes(string path)
		{
			return File.GetAttributes(path);
		}

		public string GetFullPath(string path)
		{
			return Path.GetFullPath(path);
		}

		public string GetParent(string path)
		{
			var candidate = Directory.GetParent(path);
			return candidate?.FullName ?? "";
		}
	}
}
