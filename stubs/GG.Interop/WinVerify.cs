// Stand-in for GG.Interop's WinVerifyTrust service (wintrust!WinVerifyTrust) and its result codes.
// WinVerifyService checks the file's embedded Authenticode signature with Debian's osslsigncode,
// against the trusted certificates in the file SSL_CERT_FILE names, else the system's CA bundle.
using System.Diagnostics;
using GG.Interop.Services.WinTrust;

namespace GG.Interop.Services.WinVerify;

public interface IWinVerifyService
{
    WinVerifyTrustResult WinVerifyTrust(nint hwnd, Guid actionId, WinTrustData data);
}

public enum WinVerifyTrustResult : uint
{
    Success = 0,
    ProviderUnknown = 0x800B0001,
    ActionUnknown = 0x800B0002,
    SubjectFormUnknown = 0x800B0003,
    SubjectNotTrusted = 0x800B0004,
    FileNotSigned = 0x800B0100,
    SubjectExplicitlyDistrusted = 0x800B0111,
    SignatureOrFileCorrupt = 0x80096010,
}

public class WinVerifyService : IWinVerifyService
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
