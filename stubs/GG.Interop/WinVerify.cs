// Stand-in for GG.Interop's WinVerifyTrust service (wintrust!WinVerifyTrust) and its result codes.
// Declarations only: the members 005 calls.
using GG.Interop.Services.WinTrust;

namespace GG.Interop.Services.WinVerify;

public interface IWinVerifyService
{
    WinVerifyTrustResult WinVerifyTrust(nint hwnd, Guid actionId, WinTrustData data);
}

public enum WinVerifyTrustResult : uint
{
    Success = 0,
    SubjectNotTrusted = 0x800B0004,
    FileNotSigned = 0x800B0100,
}
