// Stand-in for GG.Interop's WinTrust types (the WINTRUST_FILE_INFO and WINTRUST_DATA structures
// that WinVerifyTrust takes). Here they only carry the file to check; nothing is marshalled.
namespace GG.Interop.Services.WinTrust;

public sealed class WinTrustFileInfo : IDisposable
{
    public WinTrustFileInfo(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }

    public void Dispose()
    {
    }
}

public sealed class WinTrustData : IDisposable
{
    public WinTrustData(WinTrustFileInfo fileInfo)
    {
        FileInfo = fileInfo;
    }

    public WinTrustFileInfo FileInfo { get; }

    public void Dispose()
    {
    }
}

public static class WinTrustConstants
{
    public const int ERROR_ELEVATION_REQUIRED = 740;
}
