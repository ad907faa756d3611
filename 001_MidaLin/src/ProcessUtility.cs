/*
 * Stands between the helper and the process launcher. It opens the target file for reading with
 * read-only sharing and keeps that handle open while the certificate check runs. Only on STATUS_OK
 * does it pass the path and arguments to the process manager. Every other status, and any
 * exception, is logged and turned into a null return, which the caller treats as a launch failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using MidaLin.Verification;
using MidaLin.Log;

namespace MidaLin
{
	public class ProcessUtility : IProcessUtility
	{
		private readonly IProcessManager _processManager;
		private readonly ICertificateVerification _certificateVerification;
		private readonly IFileSystem _fileSystem;
		public ProcessUtility(IProcessManager processManager, ICertificateVerification certificateVerification, IFileSystem fileSystem)
		{
			_processManager = processManager;
			_certificateVerification = certificateVerification;
			_fileSystem = fileSystem;
		}

		public Process Start(string startupPath, string args)
		{
			try
			{
				Logger.Instance.Information("Launching SteelSeries Update Service...");

				// Holding the file open with FileShare.Read keeps other handles from writing to it
				// until the process has been started. A missing or locked file throws here and
				// ends in the catch, returning null.
				var fileStream = _fileSystem.File.Open(startupPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				using (fileStream)
				{
					#region File Verification
					// Verify the path is to an existing file, with a signed first-party certificate, and does not contain symlinks
					var verificationStatus = _certificateVerification.VerifyExistenceAndCertificate(startupPath, AllowedThirdPartyCertificate.None);
					switch (verificationStatus)
					{
						case VerificationStatus.STATUS_NOT_PRESENT:
							Logger.Instance.Information("Specified Update Service file not present.");
							return null;
						case VerificationStatus.STATUS_CERTIFICATE_DISALLOWED:
							Logger.Instance.Information("Certificate not whitelisted for Update Service file.");
							return null;
						case VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED:
							Logger.Instance.Information("Update Service file found, but certificate validation failed.");
							return null;
						case VerificationStatus.STATUS_FILEPATH_SYMLINK:
							Logger.Instance.Information($"Filepath is a symbolic link: {startupPath}");
							return null;
						case VerificationStatus.STATUS_OK:
						// Unknown enum values fall into default along with STATUS_OK. The inner
						// check separates them so that nothing short of STATUS_OK is launched.
						default:
							if (verificationStatus != VerificationStatus.STATUS_OK)
							{
								Logger.Instance.Error($"Unhandled Update Service file verification status: {verificationStatus}");
								return null;
							}

							Logger.Instance.Information("Update Service file present and verified, executing it");
							return _processManager.Start(startupPath, args);
					}
					#endregion
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception, "SteelSeries Update Service launch failed");
				return null;
			}
		}
	}
}
