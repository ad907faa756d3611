/*
 * Starts a supplied process only after a file has been found, checked for symlinks, passed
 * WinVerifyTrust and matched one of two first-party signer entries. The file stays open for read
 * with read-only sharing through all checks and the start, so others can only read it until Start
 * returns. Each stage maps failures to a VerificationStatus instead of throwing.
 */
using GG.Interop.Services.Symlink;
using GG.Interop.Services.WinTrust;
using GG.Interop.Services.WinVerify;
using GG.Models.Certificate;
using GG.Services.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using SteelSeries.GG.Logging;

namespace GG.Services.Certificate;

public class CertificateVerificationService : ICertificateVerificationService
{
    private readonly IFileSystem _fileSystem;
    private readonly ICertificateInfoService _certificateInfoService;
    private readonly IVerifySignatureService _verifySignatureService;
    private readonly ISymlinkCheckService _symlinkCheckService;
    private readonly ILogger _logger;

    public CertificateVerificationService(IFileSystem fileSystem,
        ICertificateInfoService certificateInfoService,
        IVerifySignatureService verifySignatureService,
        ISymlinkCheckService symlinkCheckService,
        ILogger logger)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _certificateInfoService = certificateInfoService ?? throw new ArgumentNullException(nameof(certificateInfoService));
        _verifySignatureService = verifySignatureService ?? throw new ArgumentNullException(nameof(verifySignatureService));
        _symlinkCheckService = symlinkCheckService ?? throw new ArgumentNullException(nameof(symlinkCheckService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    // SteelSeries first party cert
    private static readonly CertInfo s_steelseriesCert = new CertInfo("SteelSeries ApS", "DK");

    // AlleRen first party cert
    private static readonly CertInfo s_alleRenCert = new CertInfo("AlleRen A/S", "DK");

    /// <summary>
    /// A match needs both Name and CountryCode to equal one entry exactly, by case-sensitive
    /// ordinal equality.
    /// </summary>
    private static readonly List<CertInfo> s_firstPartyCerts = new List<CertInfo> { s_steelseriesCert, s_alleRenCert };

    /// <summary>
    /// The stages run in order: open, symlink check, signature trust, signer match, start. The
    /// first failing stage decides the status. A missing file surfaces from the open as NotFound,
    /// and any other unexpected exception becomes Error.
    /// </summary>
    public VerificationStatus VerifyExistenceAndCertificateAndExecuteProcess(string installerPath,
        AllowedThirdPartyCertificate thirdPartyCertType, IProcess process)
    {
        try
        {
            // Open the installer and keep a lock on it while we verify it.
            using (var fileStream =
                   _fileSystem.File.Open(installerPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    // Any symlink status other than Success is returned as is, and an exception
                    // from the check becomes Error.
                    var symlinkCheckResult = _symlinkCheckService.CheckForSymlink(installerPath);
                    if (symlinkCheckResult != VerificationStatus.Success)
                    {
                        return symlinkCheckResult;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("CertificateVerificationService: Could not check path: " + installerPath + ": " +
                                  e.Message);
                    return VerificationStatus.Error;
                }

                WinVerifyTrustResult verifyTrustResult =
                    _verifySignatureService.VerifyEmbeddedSignature(installerPath);
                if (verifyTrustResult != WinVerifyTrustResult.Success)
                {
                    _logger.Error( $"CertificateVerificationService: Could not verify trust of certificate at path: {installerPath}, WinVerifyTrust result: {verifyTrustResult}");
                    return VerificationStatus.Error;
                }

                // Starts as Error, so an exception from the certificate lookup leaves the result
                // Error.
                var certificateStatus = VerificationStatus.Error;
                try
                {
                    // Verify that the sub app is SteelSeries signed
                    CertInfo certInfo = _certificateInfoService.GetCertificateInfo(installerPath);

                    // If the name or country is missing, then there was an error
                    if (certInfo.Name == "" || certInfo.CountryCode == "")
                    {
                        // Empty fields are how the info service reports failure, so this is Error
                        // rather than CertificateNotTrusted.
                        certificateStatus = VerificationStatus.Error;
                    }
                    // Allow first party signed code
                    else if (s_firstPartyCerts.Any(cert => cert.Name.Equals(certInfo.Name) && cert.CountryCode.Equals(certInfo.CountryCode)))
                    {
                        certificateStatus = VerificationStatus.Success;
                    }
                    else
                    {
                        // Only first party certificates are allowed
                        certificateStatus = VerificationStatus.CertificateNotTrusted;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("CertificateVerificationService: Exception received during GetCertificateName: " + e.Message);
                }
                
                if (certificateStatus == VerificationStatus.Success)
                {
                    // Start runs while the stream is still held, so between the checks and the
                    // start other openers are limited to reading the file.
                    return TryStartProcess(process, installerPath);
                }

                return certificateStatus;
            }
        }
        catch (FileNotFoundException)
        {
            return VerificationStatus.NotFound;
        }
        catch (Exception e)
        {
            _logger.Error($"CertificateVerificationService: Could not lock and execute path: {installerPath}: {e.Message}");
            return VerificationStatus.Error;
        }
    }

    /// <summary>
    /// A start failure whose native code means elevation is required becomes ElevationRequired, and
    /// every other exception becomes CouldNotStart.
    /// </summary>
    private VerificationStatus TryStartProcess(IProcess process, string installerPath)
    {
        try
        {
            process.Start();
            return VerificationStatus.Success;
        }
        catch (Win32Exception e) when (e.NativeErrorCode == WinTrustConstants.ERROR_ELEVATION_REQUIRED)
        {
            _logger.Error("CertificateVerificationService: Elevation required to start sub app " + installerPath + ": " + e.Message);
            return VerificationStatus.ElevationRequired;
        }
        catch (Exception e)
        {
            _logger.Error("CertificateVerificationService: Error during starting sub app " + installerPath + ": " + e.Message);
            return VerificationStatus.CouldNotStart;
        }
    }
}
