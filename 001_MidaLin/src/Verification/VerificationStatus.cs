/*
 * Outcomes of the verification checks; SymlinkCheck returns only STATUS_OK or
 * STATUS_FILEPATH_SYMLINK.
 */
namespace MidaLin.Verification
{
	public enum VerificationStatus
	{
		STATUS_OK,
		STATUS_NOT_PRESENT,
		STATUS_CERTIFICATE_VALIDATION_FAILED,
		STATUS_CERTIFICATE_DISALLOWED,
		STATUS_FILEPATH_SYMLINK
	}
}
