using System.IO;

namespace MidaLin.Verification
{
	/// <summary>
	/// Walks the full path from the file up to the root. A symbolic link or a mount point (junction)
	/// anywhere on it refuses the path; other reparse points are allowed.
	/// </summary>
	public class SymlinkCheck : ISymlinkCheck
	{
		private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
		private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
		private readonly IFileUtils _fileUtils;
		private readonly IReparsePoint _reparsePoint;

		public SymlinkCheck(IFileUtils fileUtils = null, IReparsePoint reparsePoint = null)
		{
			_fileUtils = fileUtils ?? new FileUtils();
			_reparsePoint = reparsePoint ?? new ReparsePoint();
		}

		public VerificationStatus CheckForSymlink(string path)
		{
			for (var current = _fileUtils.GetFullPath(path); current != ""; current = _fileUtils.GetParent(current))
			{
				if ((_fileUtils.GetAttributes(current) & FileAttributes.ReparsePoint) == 0)
					continue;
				// An unreadable reparse point gives an empty buffer, which throws here.
				var tag = ReparseData.ReadUsingBinaryReader(_reparsePoint.ReadReparsePoint(current)).ReparseTag;
				if (tag == IO_REPARSE_TAG_SYMLINK || tag == IO_REPARSE_TAG_MOUNT_POINT)
					return VerificationStatus.STATUS_FILEPATH_SYMLINK;
			}
			return VerificationStatus.STATUS_OK;
		}
	}
}
