/*
 * Reads certificate details for an executable path into a CertInfo.
 */
namespace MidaLin.Verification
{
	public interface ICertificateInfo
	{
		CertInfo GetCertificateInfo(string exePath);
	}
}
