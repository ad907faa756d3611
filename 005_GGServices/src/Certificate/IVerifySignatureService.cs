using System.Diagnostics.CodeAnalysis;
using GG.Interop.Services.WinVerify;

namespace GG.Services.Certificate;

public interface IVerifySignatureService
{
    /// <returns>
    /// Result of verifying the embedded signature.
    /// </returns>
    WinVerifyTrustResult VerifyEmbeddedSignature(string fileName);
}
