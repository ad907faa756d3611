/*
 * Declares one call that takes an installer path, an allowed third-party certificate kind and a
 * process abstraction, and returns a verification status.
 */
using GG.Models.Certificate;
using GG.Services.Utilities;

namespace GG.Services.Certificate
{
    public interface ICertificateVerificationService
    {
        VerificationStatus VerifyExistenceAndCertificateAndExecuteProcess(string installerPath, AllowedThirdPartyCertificate thirdPartyCertType, IProcess process);
    }
}
