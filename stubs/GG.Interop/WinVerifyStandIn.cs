// Linux stand-in for GG.Interop's WinVerifyTrust service (wintrust!WinVerifyTrust, the Authenticode policy check of a
// file's embedded signature): Debian's osslsigncode checks the signature and its chain against the trusted
// certificates, those of the file SSL_CERT_FILE names, else the system's CA bundle. Not used on Windows.
using System.Diagnostics;
using GG.Interop.Services.WinTrust;

namespace GG.Interop.Services.WinVerify;

public sealed class WinVerifyStandIn : IWinVerifyService
{
    public WinVerifyTrustResult WinVerifyTrust(nint hwnd, Guid actionId, WinTrustData data)
    {
        var path = data.FileInfo.FilePath;
        var signature = Path.GetTempFileName();
        File.Delete(signature);
        try
        {
            if (!Osslsigncode("extract-signature", "-pem", "-in", path, "-out", signature))
            {
                return WinVerifyTrustResult.FileNotSigned;
            }
        }
        finally
        {
            File.Delete(signature);
        }

        var trusted = Environment.GetEnvironmentVariable("SSL_CERT_FILE") ?? "/etc/ssl/certs/ca-certificates.crt";
        return Osslsigncode("verify", "-CAfile", trusted, "-in", path) ? WinVerifyTrustResult.Success : WinVerifyTrustResult.SubjectNotTrusted;
    }

    private static bool Osslsigncode(params string[] args)
    {
        using var process = Process.Start(new ProcessStartInfo("osslsigncode", args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        _ = process.StandardError.ReadToEndAsync();
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return process.ExitCode == 0;
    }
}
