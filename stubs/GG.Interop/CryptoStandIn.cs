// Linux stand-in for GG.Interop's crypto service (crypt32, kernel32): 001's stand-in (stubs/MidaLin.WindowsHelpers),
// which reads the signer's name and country from the file's embedded Authenticode signature through osslsigncode.
// Not used on Windows.
using MidaLin.Verification.WindowsHelpers;

namespace GG.Interop.Services.Crypto;

public sealed class CryptoStandIn : CryptoService, ICryptoService
{
    public nint LocalAlloc(int uFlags, UIntPtr uBytes) => LocalAlloc((uint)uFlags, uBytes);
}
