/*
 * Decides whether a file may be run by checking, in order: that it exists, that its path has no
 * symbolic link, that its embedded signature passes WinVerifyTrust, and that the signer's name and
 * country match an allowed pair. The file stays open with read-only sharing during the checks.
 * First-party pairs are accepted whatever third-party choice the caller passes. A third-party pair
 * is accepted only when it matches that single AllowedThirdPartyCertificate value. Outcomes are
 * returned as VerificationStatus values rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using MidaLin.Log;

namespace MidaLin.Verification
{
	public class CertificateVerification : ICertificateVerification
	{
		private readonly IFileSystem _fileSystem;
		private readonly ICertificateInfo _certificateInfo;
		private readonly IVerifySignatureService _verifySignatureService;
		private readonly ISymlinkCheck _symlinkCheck;

		public CertificateVerification(IFileSystem fileSystem, ICertificateInfo certificateInfo,
			IVerifySignatureService verifySignatureService, ISymlinkCheck symlinkCheck = null)
		{
			_fileSystem = fileSystem;
			_certificateInfo = certificateInfo;
			_verifySignatureService = verifySignatureService;
			_symlinkCheck = symlinkCheck ?? new SymlinkCheck();
		}

		/// <summary>
		/// First-party entries are matched by exact, case-sensitive name and country, for any
		/// thirdPartyCertType.
		/// </summary>
		private static readonly CertInfo steelseriesCert = new CertInfo("SteelSeries ApS", "DK");
		private static readonly CertInfo gnHearingCert = new CertInfo("GN Hearing A/S", "DK");
		private static readonly List<CertInfo> firstPartyCerts = new List<CertInfo> { steelseriesCert, gnHearingCert };
		
		/// <summary>
		/// Each third-party entry is enabled only by its own AllowedThirdPartyCertificate value.
		/// They are not kept in a list, so adding one means adding a branch to the condition below.
		/// </summary>
		private static readonly CertInfo avoluteCert = new CertInfo("A-Volute", "FR");
		private static readonly CertInfo conexantCert = new CertInfo("Conexant Systems, Inc.", "US");
		private static readonly CertInfo dtsCert = new CertInfo("DTS, Inc.", "US");
		// Microsoft and Microsoft HCK are distinct certificate types, see https://learn.microsoft.com/en-us/windows-hardware/test/hck/previous/useful-tools-for-connecting-to-the-device-under-test
		private static readonly CertInfo microsoftCert = new CertInfo("Microsoft Corporation", "US");
		private static readonly CertInfo microsoftHckCert = new CertInfo("Microsoft Windows Hardware Compatibility Publisher", "US");

		/// <summary>
		/// Verify existence and certificate
		/// </summary>
		/// <param name="installerPath"></param>
		/// <param name="thirdPartyCertType"></param>
		/// <returns></returns>
		public VerificationStatus VerifyExistenceAndCertificate(string installerPath, AllowedThirdPartyCertificate thirdPartyCertType)
		{
			// A missing file returns before anything is opened. The later open can still fail, and
			// that failure is caught at the end as a validation failure.
			if (!_fileSystem.File.Exists(installerPath)) // check if file exists
				return VerificationStatus.STATUS_NOT_PRESENT;

			try
			{
				using (_fileSystem.File.Open(installerPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// Symlink check
					try
					{
						// Whatever non-OK status the symlink check returns is passed through
						// unchanged. An exception while checking counts as a validation failure.
						var result = _symlinkCheck.CheckForSymlink(installerPath);
						if (result != VerificationStatus.STATUS_OK)
						{
							return result;
						}
					}
					catch (Exception ex)
					{
						Logger.Instance.Error($"Could not check path: {installerPath}, error: {ex.Message}");
						return VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
					}

					// Signature trust is checked before the subject is read. A file whose
					// signature does not verify never reaches the name comparison.
					var winTrustResult = _verifySignatureService.VerifyEmbeddedSignature(installerPath);
					if (winTrustResult != WinVerifyTrustResult.ERROR_SUCCESS)
					{
						Logger.Instance.Error($"Could not verify trust of certificate at path: {installerPath}, WinVerifyTrust result: {winTrustResult}");
						return VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
					}

					// Starts as a failure so that an exception while reading the subject, which is
					// only logged, still yields STATUS_CERTIFICATE_VALIDATION_FAILED.
					var retVal = VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
					try
					{
						var certInfo = _certificateInfo.GetCertificateInfo(installerPath);
						// An empty name or country means the subject could not be read, which is a
						// validation failure rather than a disallowed publisher. Example: a
						// third-party signer checked with AllowedThirdPartyCertificate.None
						// matches no branch and gives STATUS_CERTIFICATE_DISALLOWED.
						if (certInfo.Name == string.Empty || certInfo.CountryCode == string.Empty)
							retVal = VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;

						else if (firstPartyCerts.Where(cert => cert.Name.Equals(certInfo.Name) && cert.CountryCode.Equals(certInfo.CountryCode)).Any() ||
									(thirdPartyCertType == AllowedThirdPartyCertificate.AVolute && certInfo.Name == avoluteCert.Name && certInfo.CountryCode == avoluteCert.CountryCode) ||
									(thirdPartyCertType == AllowedThirdPartyCertificate.Conexant && certInfo.Name == conexantCert.Name && certInfo.CountryCode == conexantCert.CountryCode) ||
									(thirdPartyCertType == AllowedThirdPartyCertificate.DTS && certInfo.Name == dtsCert.Name && certInfo.CountryCode == dtsCert.CountryCode) ||
									(thirdPartyCertType == AllowedThirdPartyCertificate.Microsoft && certInfo.Name == microsoftCert.Name && certInfo.CountryCode == microsoftCert.CountryCode) ||
									(thirdPartyCertType == AllowedThirdPartyCertificate.MicrosoftHCK && certInfo.Name == microsoftHckCert.Name && certInfo.CountryCode == microsoftHckCert.CountryCode))
							retVal = VerificationStatus.STATUS_OK;
						else
							retVal = VerificationStatus.STATUS_CERTIFICATE_DISALLOWED;
					}
					catch (Exception ex)
					{
						Logger.Instance.Error($"Exception received during GetCertificateName: {ex.Message}");
					}
					return retVal;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error($"Could not lock Update Service file at path: {installerPath}, error: {ex.Message}");
				return VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
			}
		}
	}
}
