using System.IO.Abstractions;

namespace MidaLin.GGHelpers
{
	/// <summary>
	/// GG's version (version.txt in the install path) and the engine's GUID (engine_guid.txt in the
	/// data path), for the log. A missing path or file gives "".
	/// </summary>
	public static class FileSystemData
	{
		public static string GetAppVersion(IFileSystem fileSystem, string installPath) => ReadText(fileSystem, installPath, "version.txt");

		public static string GetEngineGUID(IFileSystem fileSystem, string dataPath) => ReadText(fileSystem, dataPath, "engine_guid.txt");

		private static string ReadText(IFileSystem fileSystem, string folder, string fileName)
		{
			var path = fileSystem.Path.Combine(folder, fileName);
			return folder != "" && fileSystem.File.Exists(path) ? fileSystem.File.ReadAllText(path).Trim() : "";
		}
	}
}
