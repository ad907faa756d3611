/*
 * Reads the signer's common name and country from a file's embedded PKCS #7 signature.
 * GetCertificateInfo first queries the file for its certificate store and signed message. It reads
 * the signer info with a size call followed by a fill call, finds the matching certificate in the
 * store, and reads two name attributes by OID. Every failure is logged and returns a CertInfo with
 * empty strings, which callers read as invalid. All native handles and buffers are released in one
 * finally block.
 */
using GG.Interop.Services.Crypto;
using SteelSeries.GG.Logging;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GG.Services.Certificate;

/// <summary>
/// Data container for the certficate information listed in the DigiCert certificate.
/// Certificate Information may be formatted as "SHA2 Assured ID Code Signing CA:DigiCert, Inc.".
/// </summary>
public class CertInfo
{
    /// <summary>
    /// Determines the Certificate Name. The example above would have a Name value of "DigiCert, Inc."
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Determines the certificate country. The example above would have a CountryCode of "US".
    /// </summary>
    public string CountryCode { get; set; }

    public CertInfo(string name, string countryCode)
    {
        Name = name;
        CountryCode = countryCode;
    }
}

/// <summary>
/// A service which may be used to retrieve certificate information from digitially signed files.
/// </summary>
public class CertificateInfoService : ICertificateInfoService
{
    private readonly ICryptoService _cryptoService;
    private readonly ILogger _logger;

    private const int CERT_QUERY_OBJECT_FILE = 0x00000001;
    private const int CERT_QUERY_FORMAT_FLAG_BINARY = 0x00000002;
    /// <summary>
    /// 1 &lt;&lt; 10 is 0x400, or 1024: the only content type the query is told to accept.
    /// </summary>
    private const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = unchecked((int)(1 << (int)10));
    private const uint CMSG_SIGNER_CERT_INFO_PARAM = 7;
    private const uint X509_ASN_ENCODING = 0x00000001;
    private const uint PKCS_7_ASN_ENCODING = 0x00010000;
    private const uint CERT_NAME_ATTR_TYPE = 3;
    private const uint CERT_FIND_SUBJECT_CERT = 0x000b0000; // from definition: (CERT_COMPARE_SUBJECT_CERT << CERT_COMPARE_SHIFT). CERT_COMPARE_SUBJECT_CERT = 11, and CERT_COMPARE_SHIFT = 16.
    /// <summary>
    /// LPTR asks LocalAlloc for fixed, zero-initialized memory.
    /// </summary>
    private const int LPTR = 0x0040;
    private static readonly string s_szOID_COMMON_NAME = "2.5.4.3"; // Certificate full name
    private static readonly string s_szOID_COUNTRY_NAME = "2.5.4.6"; // Certificate country of origin such as "US"

    public CertificateInfoService(ICryptoService cryptoService, ILogger logger)
    {
        _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }
        
    /// <summary>
    /// Gets certificate properties from a digitially signed exe.
    /// Implicitly determines if the file is valid based on whether the information parsed contains any properties.
    /// </summary>
    /// <param name="exePath">the path to check the certificate for</param>
    public CertInfo GetCertificateInfo(string exePath)
    {
        IntPtr queryObject = IntPtr.Zero; // HCERTSTORE       hCertStore
        IntPtr cryptMessage = IntPtr.Zero; // HCRYPTMSG       hCryptMsg
        IntPtr contextFinal = IntPtr.Zero; // PCCERT_CONTEXT  pCertContext
        IntPtr pInfo = IntPtr.Zero;
        IntPtr pParamBlock = IntPtr.Zero;

        // Allocated before the try so the finally can free both on every path. These ANSI copies
        // are what the name query takes as its attribute type.
        IntPtr szOID_COMMON_NAME = Marshal.StringToHGlobalAnsi(s_szOID_COMMON_NAME);
        IntPtr szOID_COUNTRY_NAME = Marshal.StringToHGlobalAnsi(s_szOID_COUNTRY_NAME);

        // Zero for the first CryptMsgGetParam call, which gets a null buffer and writes back the
        // size the signer info needs.
        uint dwSignerInfo = 0;
        // Each early return hands back this object unchanged, so empty Name or CountryCode marks
        // failure.
        CertInfo certificateInformation = new CertInfo(string.Empty, string.Empty);

        try
        {
            if (!_cryptoService.CryptQueryObject(CERT_QUERY_OBJECT_FILE,
                                                 exePath,
                                                 CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED,
                                                 CERT_QUERY_FORMAT_FLAG_BINARY,
                                                 0,
                                                 IntPtr.Zero,
                                                 IntPtr.Zero,
                                                 IntPtr.Zero,
                                                 ref queryObject,
                                                 ref cryptMessage,
                                                 ref contextFinal))
            {
                _logger.Error($"CertificateInfoService: Unable to get certificate name: CryptQueryObject failure: {Marshal.GetLastWin32Error()}");
                return certificateInformation;
            }

            if (!_cryptoService.CryptMsgGetParam(cryptMessage, CMSG_SIGNER_CERT_INFO_PARAM, 0, IntPtr.Zero, ref dwSignerInfo))
            {
                _logger.Error($"CertificateInfoService: Unable to get certificate name: initial CryptMsgGetParam failure: {Marshal.GetLastWin32Error()}");
                return certificateInformation;
            }

            pInfo = _cryptoService.LocalAlloc(LPTR, new UIntPtr(dwSignerInfo));
            // The second call fills the buffer sized by the first. The issuer and serial number in
            // this signer info are what the subject-cert search matches.
            if (!_cryptoService.CryptMsgGetParam(cryptMessage, CMSG_SIGNER_CERT_INFO_PARAM, 0, pInfo, ref dwSignerInfo))
            {
                _logger.Error($"CertificateInfoService: Unable to get certificate name: actual CryptMsgGetParam failure: {Marshal.GetLastWin32Error()}");
                return certificateInformation;
            }

            pParamBlock = _cryptoService.CertFindCertificateInStore(queryObject,
                                                                     X509_ASN_ENCODING | PKCS_7_ASN_ENCODING,
                                                                     0,
                                                                     CERT_FIND_SUBJECT_CERT,
                                                                     pInfo,
                                                                     IntPtr.Zero);

            if (pParamBlock == IntPtr.Zero)
            {
                _logger.Error($"CertificateInfoService: Unable to get certificate name: CertFindCertificateInStore failure: {Marshal.GetLastWin32Error()}");
                return certificateInformation;
            }

            StringBuilder sb = new StringBuilder(255);
            // Passed as the buffer size to both name reads, matching the builder capacity of 255.
            uint uiType = 255;
            // A return of exactly 1 is treated as failure. CertGetNameString counts the
            // terminating null, so 1 means an empty name.
            if (_cryptoService.CertGetNameString(pParamBlock,
                CERT_NAME_ATTR_TYPE,
                0,
                szOID_COMMON_NAME,
                sb,
                uiType) == 1)
            {
                _logger.Error($"CertificateInfoService: \"Unable to get certificate name: CertGetNameString failure: {Marshal.GetLastWin32Error()}");
                return certificateInformation;
            }
            string name = sb.ToString();

            // A fresh builder keeps the common name from carrying over into the country value.
            sb = new StringBuilder(255);
            if (_cryptoService.CertGetNameString(
                pParamBlock,
                CERT_NAME_ATTR_TYPE,
                0,
                szOID_COUNTRY_NAME,
                sb,
                uiType) == 1)
            {
                // Unlike the name, a failed country read does not return. The name is still
                // stored, and the country is whatever the builder holds.
                _logger.Error($"CertificateInfoService: Unable to get certificate country name: CertGetNameString failure: {Marshal.GetLastWin32Error()}");
            }
            string countryName = sb.ToString();

            certificateInformation.Name = name;
            certificateInformation.CountryCode = countryName;
            return certificateInformation;
        }
        catch (Exception e)
        {
            // Exceptions from the crypto wrapper are logged and turned into the empty result
            // instead of being rethrown.
            _logger.Error($"CertificateInfoService: Failed to get certificate information for {exePath}: {e.Message}");
            return certificateInformation;
        }
        finally
        {
            // Each native resource is released only if it was obtained, through the crypto call
            // that matches its kind.
            if (pInfo != IntPtr.Zero)
            {
                _cryptoService.LocalFree(pInfo);
            }

            if (pParamBlock != IntPtr.Zero)
            {
                _cryptoService.CertFreeCertificateContext(pParamBlock);
            }

            if (queryObject != IntPtr.Zero)
            {
                _cryptoService.CertCloseStore(queryObject, 0);
            }

            if (cryptMessage != IntPtr.Zero)
            {
                _cryptoService.CryptMsgClose(cryptMessage);
            }

            // The OID strings are freed unconditionally because they were allocated before the
            // try.
            Marshal.FreeHGlobal(szOID_COMMON_NAME);
            Marshal.FreeHGlobal(szOID_COUNTRY_NAME);
        }
    }
}
