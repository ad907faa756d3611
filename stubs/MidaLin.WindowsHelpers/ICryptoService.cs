// Stand-in for the Windows helper interface over crypt32.dll and kernel32.dll (not in the repo).
using System;
using System.Text;

namespace MidaLin.Verification.WindowsHelpers
{
	public interface ICryptoService
	{
		bool CryptQueryObject(int dwObjectType, string pvObject, int dwExpectedContentTypeFlags, int dwExpectedFormatTypeFlags, int dwFlags,
			IntPtr pdwMsgAndCertEncodingType, IntPtr pdwContentType, IntPtr pdwFormatType, ref IntPtr phCertStore, ref IntPtr phMsg, ref IntPtr ppvContext);
		bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, uint dwIndex, IntPtr pvData, ref uint pcbData);
		IntPtr LocalAlloc(uint uFlags, UIntPtr uBytes);
		IntPtr LocalFree(IntPtr hMem);
		IntPtr CertFindCertificateInStore(IntPtr hCertStore, uint dwCertEncodingType, uint dwFindFlags, uint dwFindType, IntPtr pvFindPara, IntPtr pPrevCertContext);
		uint CertGetNameString(IntPtr pCertContext, uint dwType, uint dwFlags, IntPtr pvTypePara, StringBuilder pszNameString, uint cchNameString);
		bool CertFreeCertificateContext(IntPtr pCertContext);
		bool CertCloseStore(IntPtr hCertStore, uint dwFlags);
		bool CryptMsgClose(IntPtr hCryptMsg);
	}
}
