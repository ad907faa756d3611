// Stand-in for GG.Interop's crypto service (crypt32 CryptQueryObject, CryptMsgGetParam,
// CertFindCertificateInStore, CertGetNameStringW, CertFreeCertificateContext, CertCloseStore,
// CryptMsgClose; kernel32 LocalAlloc, LocalFree). Declarations only: the members 005 calls.
using System.Text;

namespace GG.Interop.Services.Crypto;

public interface ICryptoService
{
    bool CryptQueryObject(int dwObjectType, string pvObject, int dwExpectedContentTypeFlags, int dwExpectedFormatTypeFlags,
        int dwFlags, nint pdwMsgAndCertEncodingType, nint pdwContentType, nint pdwFormatType,
        ref nint phCertStore, ref nint phMsg, ref nint ppvContext);

    bool CryptMsgGetParam(nint hCryptMsg, uint dwParamType, uint dwIndex, nint pvData, ref uint pcbData);

    nint LocalAlloc(int uFlags, UIntPtr uBytes);

    nint LocalFree(nint hMem);

    nint CertFindCertificateInStore(nint hCertStore, uint dwCertEncodingType, uint dwFindFlags, uint dwFindType,
        nint pvFindPara, nint pPrevCertContext);

    /// <summary>Returns the characters written, the terminator included (1 when the name is empty).</summary>
    uint CertGetNameString(nint pCertContext, uint dwType, uint dwFlags, nint pvTypePara, StringBuilder pszNameString, uint cchNameString);

    bool CertFreeCertificateContext(nint pCertContext);

    bool CertCloseStore(nint hCertStore, uint dwFlags);

    bool CryptMsgClose(nint hCryptMsg);
}
