using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

namespace GG.Services.Certificate;

public interface ICertificateInfoService
{
    /// <returns>Information about the certificate file the process results from. Null, if it can't be accessed.</returns>
    CertInfo? GetCertificateInfo(string exePath);
}
