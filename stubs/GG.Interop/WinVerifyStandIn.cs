// Linux stand-in for GG.Interop's WinVerifyTrust service (wintrust!WinVerifyTrust, the Authenticode policy check of a
// file's embedded signature): Debian's osslsigncode checks the signature and its chain against the trusted
// certificates, those of the file SSL_CERT_FILE names, else the system's CA bundle. Not used on Windows.
using GG.Interop.Services.WinTrust;
using MidaLin.Verification.WindowsHelpers;

namespace GG.Interop.Services.WinVerify;

public sealed class WinVerifyStandIn : IWinVerifyService
{
    public WinVerifyTrustResult WinVerifyTrust(nint hwnd, Guid actionId, WinTrustData data)
    {
        var path = data.FileInfo.FilePath;
        if (Osslsigncode.ExtractSignature(path) == null)
        {
            return WinVerifyTrustResult.FileNotSigned;
        }

        var trusted = Environment.GetEnvironmentVariable("SSL_CERT_FILE") ?? "/etc/ssl/certs/ca-certificates.crt";
        return Osslsigncode.Run("verify", "-CAfile", trusted, "-in", path) ? WinVerifyTrustResult.Success : WinVerifyTrustResult.SubjectNotTrusted;
    }
}
