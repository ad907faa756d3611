using System;
using System.Runtime.InteropServices;
using System.Text;
using MidaLin.Log;
using MidaLin.Verification.WindowsHelpers;

namespace MidaLin.Verification
{
	/// <summary>
	/// Reads the subject name and country from the file's embedded signature. A value that cannot
	/// be read stays empty, never null.
	/// </summary>
	sealed class CertificateInfo : ICertificateInfo
	{
		private readonly ICryptoService _cryptoService;
		public CertificateInfo(ICryptoService cryptoService)
		{
			_cryptoService = cryptoService;
		}

		private static readonly string szOID_COMMON_NAME = "2.5.4.3"; // https://learn.microsoft.com/en-us/windows/win32/api/wincrypt/nf-wincrypt-certgetnamestring
		private static readonly string szOID_COUNTRY_NAME = "2.5.4.6"; // https://learn.microsoft.com/en-us/windows/win32/api/wincrypt/nf-wincrypt-certgetnamestring
		private const int CERT_QUERY_OBJECT_FILE = 0x00000001;
		private const int CERT_QUERY_FORMAT_FLAG_BINARY = 0x00000002;
		private const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = 1 << 10; // https://undocumented.ntinternals.net/source/usermode/shell32/include/wintrust.h.html
		private const int CMSG_SIGNER_CERT_INFO_PARAM = 7;
		private const int X509_ASN_ENCODING = 0x00000001;
		private const int PKCS_7_ASN_ENCODING = 0x00010000;
		// https://learn.microsoft.com/en-us/windows/win32/api/wincrypt/nf-wincrypt-certgetnamestring
		// CERT_NAME_ATTR_TYPE
		// The pvTypePara parameter must point to a null-terminated string that contains an object identifier (OID) of the name attribute to return.
		private const int CERT_NAME_ATTR_TYPE = 3;
		// https://learn.microsoft.com/en-us/windows/win32/api/wincrypt/nf-wincrypt-certfindcertificateinstore
		// CERT_FIND_SUBJECT_CERT
		// 0x000b0000 (720896)
		// Find a certificate whose issuer and serial number match those of the CERT_INFO structure passed in pvFindPara.
		private const int CERT_FIND_SUBJECT_CERT = 0x000b0000;
		private const int LPTR = (0x0040 | 0x0000); //LPTR == LMEM_FIXED + LMEM_ZEROINIT

		/// <summary>
		/// Get the subject information of the certificate the given file is signed with
		/// </summary>
		/// <param name="exePath">Path to the signed file</param>
		/// <returns>The common name and country code of the certificate subject, empty if they could not be read</returns>
		public CertInfo GetCertificateInfo(string exePath)
		{
			string name = string.Empty;
			string countryCode = string.Empty;
			IntPtr hStore = IntPtr.Zero;
			IntPtr hMsg = IntPtr.Zero;
			var context = IntPtr.Zero;
			var certInfo = IntPtr.Zero;
			var certContext = IntPtr.Zero;
			// CERT_NAME_ATTR_TYPE takes the OID as an ANSI string. It is therefore copied to
			// unmanaged memory and freed at the end.
			var commonNamePtr = Marshal.StringToHGlobalAnsi(szOID_COMMON_NAME);
			var countryNamePtr = Marshal.StringToHGlobalAnsi(szOID_COUNTRY_NAME);
			// Used as a byte count: the first CryptMsgGetParam call writes the needed CERT_INFO
			// size here.
			uint msgAndCertEncodingType = 0;
			if (!_cryptoService.CryptQueryObject(CERT_QUERY_OBJECT_FILE, exePath, CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED,
													CERT_QUERY_FORMAT_FLAG_BINARY, 0,
													IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref hStore,
													ref hMsg, ref context))
			{
				Logger.Instance.Error($"Unable to get certificate name: CryptQueryObject failure: {Marshal.GetLastWin32Error()}");
			}
			// This should never set a LastError since it should just determine buffer size
			else if (!_cryptoService.CryptMsgGetParam(hMsg, CMSG_SIGNER_CERT_INFO_PARAM, 0, IntPtr.Zero, ref msgAndCertEncodingType))
			{
				Logger.Instance.Error($"Unable to get certificate name: initial CryptMsgGetParam failure: {Marshal.GetLastWin32Error()}");
			}
			else
			{
				// LPTR gives fixed, zero-filled memory of exactly the size reported above.
				certInfo = _cryptoService.LocalAlloc(LPTR, (UIntPtr)msgAndCertEncodingType);

				// certInfo will hold the signer's CERT_INFO
				if (!_cryptoService.CryptMsgGetParam(hMsg, CMSG_SIGNER_CERT_INFO_PARAM, 0, certInfo, ref msgAndCertEncodingType))
				{
					Logger.Instance.Error($"Unable to get certificate name: actual CryptMsgGetParam failure: {Marshal.GetLastWin32Error()}");
				}
				else
				{
					// This will take the signer's CERT_INFO and find the related certificate in the store
					certContext = _cryptoService.CertFindCertificateInStore(hStore, X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, 0,
																	   CERT_FIND_SUBJECT_CERT, certInfo, IntPtr.Zero);
					if (certContext == IntPtr.Zero)
					{
						Logger.Instance.Error($"Unable to get certificate name: CertFindCertificateInStore failure: {Marshal.GetLastWin32Error()}");
					}
					else
					{
						StringBuilder pOut = new StringBuilder(255);
						var loop3 = _cryptoService.CertGetNameString(certContext, CERT_NAME_ATTR_TYPE, 0, commonNamePtr, pOut, 255);
						// CertGetNameString counts the terminating null, so a result of 1 means
						// the attribute was not found. Names are capped at 255 characters.
						if (loop3 == 1)
						{
							Logger.Instance.Error($"Unable to get certificate name: CertGetNameString failure: {Marshal.GetLastWin32Error()}");
						}
						else
						{
							name = pOut.ToString();

							// Country is read only after the name succeeds. Otherwise it stays
							// empty.
							pOut = new StringBuilder(255);
							var loop4 = _cryptoService.CertGetNameString(certContext, CERT_NAME_ATTR_TYPE, 0, countryNamePtr, pOut, 255);
							if (loop4 == 1)
							{
								Logger.Instance.Error($"Unable to get certificate country name: CertGetNameString failure: {Marshal.GetLastWin32Error()}");
							}
							else
							{
								countryCode = pOut.ToString();
							}
						}
					}
				}
			}

			// Every handle obtained is released on all non-throwing paths, each only if it was
			// set.
			if (certInfo != IntPtr.Zero)
				_cryptoService.LocalFree(certInfo);

			if (certContext != IntPtr.Zero)
				_cryptoService.CertFreeCertificateContext(certContext);

			if (hStore != IntPtr.Zero)
				_cryptoService.CertCloseStore(hStore, 0);

			if (hMsg != IntPtr.Zero)
				_cryptoService.CryptMsgClose(hMsg);

			Marshal.FreeHGlobal(commonNamePtr);
			Marshal.FreeHGlobal(countryNamePtr);

			return new CertInfo(name, countryCode);
		}
	}
}
