/*
 * Checks an installer path against the allowed third-party certificate, answering with a
 * VerificationStatus.
 */
namespace MidaLin.Verification
{
	public interface ICertificateVerification
	{
		VerificationStatus VerifyExistenceAndCertificate(string installerPath, AllowedThirdPartyCertificate thirdPartyCertType);
	}
}
