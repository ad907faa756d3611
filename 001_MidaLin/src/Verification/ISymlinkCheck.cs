/*
 * Answers STATUS_FILEPATH_SYMLINK or STATUS_OK for a path in SymlinkCheck's implementation.
 */
namespace MidaLin.Verification
{
	public interface ISymlinkCheck
	{
		VerificationStatus CheckForSymlink(string path);
	}
}
