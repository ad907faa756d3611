// Linux stand-in for crypt32.dll and kernel32.dll (CryptQueryObject, CryptMsgGetParam,
// CertFindCertificateInStore, CertGetNameString, LocalAlloc, ...): osslsigncode takes the file's
// embedded Authenticode signature out, SignedCms decodes it, and the handles are GC handles to
// the decoded message, its certificates and the signer's certificate.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;

namespace MidaLin.Verification.WindowsHelpers
{
	public class CryptoService : ICryptoService
	{
		public bool CryptQueryObject(int dwObjectType, string pvObject, int dwExpectedContentTypeFlags, int dwExpectedFormatTypeFlags, int dwFlags,
			IntPtr pdwMsgAndCertEncodingType, IntPtr pdwContentType, IntPtr pdwFormatType, ref IntPtr phCertStore, ref IntPtr phMsg, ref IntPtr ppvContext)
		{
			var signature = Osslsigncode.ExtractSignature(pvObject);
			if (signature == null)
				return false;
			var message = new SignedCms();
			message.Decode(signature);
			phMsg = GCHandle.ToIntPtr(GCHandle.Alloc(message));
			phCertStore = GCHandle.ToIntPtr(GCHandle.Alloc(message.Certificates));
			return true;
		}

		/// <summary>
		/// CMSG_SIGNER_CERT_INFO_PARAM: the signer's issuer and serial number, which is what
		/// CertFindCertificateInStore matches on. Without a buffer only the size is given.
		/// </summary>
		public bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, uint dwIndex, IntPtr pvData, ref uint pcbData)
		{
			var signer = (X509IssuerSerial)((SignedCms)GCHandle.FromIntPtr(hCryptMsg).Target).SignerInfos[(int)dwIndex].SignerIdentifier.Value;
			var bytes = Encoding.UTF8.GetBytes(signer.IssuerName + "\n" + signer.SerialNumber + "\0");
			if (pvData != IntPtr.Zero && pcbData < bytes.Length)
				return false;
			if (pvData != IntPtr.Zero)
				Marshal.Copy(bytes, 0, pvData, bytes.Length);
			pcbData = (uint)bytes.Length;
			return true;
		}

		public IntPtr LocalAlloc(uint uFlags, UIntPtr uBytes)
		{
			var memory = Marshal.AllocHGlobal((int)uBytes);
			Marshal.Copy(new byte[(int)uBytes], 0, memory, (int)uBytes);
			return memory;
		}

		public IntPtr LocalFree(IntPtr hMem)
		{
			Marshal.FreeHGlobal(hMem);
			return IntPtr.Zero;
		}

		public IntPtr CertFindCertificateInStore(IntPtr hCertStore, uint dwCertEncodingType, uint dwFindFlags, uint dwFindType, IntPtr pvFindPara, IntPtr pPrevCertContext)
		{
			var issuerAndSerial = Marshal.PtrToStringAnsi(pvFindPara).Split('\n');
			foreach (var certificate in (X509Certificate2Collection)GCHandle.FromIntPtr(hCertStore).Target)
				if (certificate.Issuer == issuerAndSerial[0] && certificate.SerialNumber == issuerAndSerial[1])
					return GCHandle.ToIntPtr(GCHandle.Alloc(certificate));
			return IntPtr.Zero;
		}

		/// <summary>
		/// CERT_NAME_ATTR_TYPE: the subject attribute whose OID pvTypePara names. Returns the length
		/// with the terminating null, so 1 when the attribute is missing.
		/// </summary>
		public uint CertGetNameString(IntPtr pCertContext, uint dwType, uint dwFlags, IntPtr pvTypePara, StringBuilder pszNameString, uint cchNameString)
		{
			var certificate = (X509Certificate2)GCHandle.FromIntPtr(pCertContext).Target;
			var value = SubjectAttribute(certificate.SubjectName.RawData, Marshal.PtrToStringAnsi(pvTypePara));
			pszNameString.Append(value.Length < cchNameString ? value : value.Substring(0, (int)cchNameString - 1));
			return (uint)pszNameString.Length + 1;
		}

		public bool CertFreeCertificateContext(IntPtr pCertContext) => FreeHandle(pCertContext);

		public bool CertCloseStore(IntPtr hCertStore, uint dwFlags) => FreeHandle(hCertStore);

		public bool CryptMsgClose(IntPtr hCryptMsg) => FreeHandle(hCryptMsg);

		/// <summary>
		/// The value of the attribute with the given OID in a DER-encoded name
		/// (SEQUENCE OF SET OF SEQUENCE { type, value }), or "" when the name has none.
		/// </summary>
		private static string SubjectAttribute(byte[] name, string oid)
		{
			var type = CryptoConfig.EncodeOID(oid);
			var position = 0;
			var nameLength = ReadHeader(name, ref position);
			var nameEnd = position + nameLength;
			while (position < nameEnd)
			{
				var setLength = ReadHeader(name, ref position);
				var setEnd = position + setLength;
				while (position < setEnd)
				{
					ReadHeader(name, ref position);
					var typeStart = position;
					var typeLength = ReadHeader(name, ref position);
					position += typeLength;
					var matches = name.Skip(typeStart).Take(position - typeStart).SequenceEqual(type);
					var tag = name[position];
					var valueLength = ReadHeader(name, ref position);
					if (matches)
						return (tag == 0x1E ? Encoding.BigEndianUnicode : Encoding.UTF8).GetString(name, position, valueLength);
					position += valueLength;
				}
			}
			return "";
		}

		/// <summary>
		/// Steps over a DER tag and length and returns the length.
		/// </summary>
		private static int ReadHeader(byte[] der, ref int position)
		{
			position++;
			int length = der[position++];
			if (length < 0x80)
				return length;
			var count = length & 0x7F;
			length = 0;
			while (count-- > 0)
				length = (length << 8) | der[position++];
			return length;
		}

		private static bool FreeHandle(IntPtr handle)
		{
			GCHandle.FromIntPtr(handle).Free();
			return true;
		}
	}
}
