/*
 * File-system calls that SymlinkCheck uses; its walk stops when GetParent returns an empty string.
 */
using System.IO;

namespace MidaLin.Verification
{
	public interface IFileUtils
	{
		FileAttributes GetAttributes(string path);
		string GetFullPath(string path);
		string GetParent(string path);
	}
}
