/*
 * Verifies a file's embedded signature and returns the WinVerifyTrust result code.
 */
namespace MidaLin.Verification
{
	public interface IVerifySignatureService
	{
		WinVerifyTrustResult VerifyEmbeddedSignature(string fileName);
	}
}
