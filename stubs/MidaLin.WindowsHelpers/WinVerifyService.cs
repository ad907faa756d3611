// Linux stand-in for wintrust.dll's WinVerifyTrust (Authenticode policy check of a file's embedded
// signature): osslsigncode verifies the signature and its chain against the trusted certificates,
// the file SSL_CERT_FILE names, else the system's CA bundle.
using System;

namespace MidaLin.Verification.WindowsHelpers
{
	public class WinVerifyService : IWinVerifyService
	{
		public WinVerifyTrustResult WinVerifyTrust(IntPtr hwnd, Guid pgActionID, WinTrustData pWVTData)
		{
			var path = pWVTData.FileInfo.FilePath;
			if (Osslsigncode.ExtractSignature(path) == null)
				return WinVerifyTrustResult.TRUST_E_NOSIGNATURE;
			var trusted = Environment.GetEnvironmentVariable("SSL_CERT_FILE") ?? "/etc/ssl/certs/ca-certificates.crt";
			return Osslsigncode.Run("verify", "-CAfile", trusted, "-in", path)
				? WinVerifyTrustResult.ERROR_SUCCESS
				: WinVerifyTrustResult.TRUST_E_SUBJECT_NOT_TRUSTED;
		}
	}
}
