using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Serilog;
using Serilog.Core;

namespace TelnoTix.Launcher.Utilities
{
    /// <summary>
    /// A self-signed SSL certificate is currently being used so we must validate against that certificate.
    /// </summary>
    public static class SslCertificateUtility
    {
        /// <summary>
        /// Pins the server certificate by comparing public keys, since a self-signed certificate
        /// never chains to a trusted root.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext(typeof(SslCertificateUtility));

        /// <summary>
        /// An implementation of the RemoteCertificateValidationCallback interface for validating a self-signed SSL
        /// certificate.
        /// </summary>
        /// <param name="message">The sender object.</param>
        /// <param name="certificate">The certificate to validate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">Any SSL policy errors that occurred.</param>
        /// <returns>True if the certificate is a SteelSeries certificate. False if not.</returns>
        public static bool RegisterCallback(
            HttpRequestMessage message,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // A null certificate is always rejected, even when no policy errors were reported.
            if (certificate == null)
            {
                _logger.Error("The certificate passed into the validation callback is null");
                return false;
            }

            // A certificate that passes normal validation is accepted without the public key
            // check.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // With policy errors, a missing chain or chain status is rejected outright.
            if (chain != null && chain.ChainStatus != null)
            {
                foreach (var c in chain.ChainStatus)
                {
                    // NoError is skipped, so a policy error such as a host name mismatch still goes
                    // to the key comparison; any other status except UntrustedRoot rejects.
                    if (c.Status == X509ChainStatusFlags.NoError)
                    {
                        continue;
                    }

                    // UntrustedRoot is tolerated only when subject equals issuer, so a self-signed
                    // leaf falls through to the key comparison below.
                    if ((c.Status != X509ChainStatusFlags.NoError &&
                         c.Status != X509ChainStatusFlags.UntrustedRoot) ||
                        (c.Status == X509ChainStatusFlags.UntrustedRoot && certificate.Subject != certificate.Issuer))
                    {
                        _logger.Error("The certificate being validated is invalid");
                        return false;
                    }
                }
            }
            else
            {
                _logger.Error("There was an error processing the certificate during validation");
                return false;
            }

            // Reached only when the chain reported nothing but NoError, or UntrustedRoot for a
            // self-signed certificate.
            return ValidateIsASteelSeriesCertificate(certificate);
        }

        private static bool ValidateIsASteelSeriesCertificate(X509Certificate certificate)
        {
            var keys = new List<string>();
            // The expected certificate comes from the GG_CERT_TEXT environment variable; when
            // unset, parsing fails and the list stays empty.
            var fullCertKey = SteelSeriesUtility.GetCertificateText();

            try
            {
                var publicKey = GetPublicKeyFromCertificate(fullCertKey);
                keys.Add(publicKey);
            }
            catch (CryptographicException e)
            {
                // A bad configured certificate is logged and swallowed, so validation then rejects
                // every self-signed server certificate.
                _logger.Error(e, "The certificate was invalid, ignoring.");
            }
            catch (ArgumentException e)
            {
                _logger.Error(e, "The certificate was invalid, ignoring.");
            }

            // Public key strings are hex, so an ordinal-style comparison is enough; an empty key
            // list gives false.
            var certificateValidated = !string.IsNullOrEmpty(keys
                .FirstOrDefault(c =>
                    certificate.GetPublicKeyString().Equals(c, StringComparison.InvariantCulture)));

            if (certificateValidated)
            {
                return true;
            }

            _logger.Error("The self-signed certificate being validated, was not a known SteelSeries certificate");
            return false;
        }

        private static string GetPublicKeyFromCertificate(string fullCertKey)
        {
            using (var certificate = new X509Certificate(Encoding.UTF8.GetBytes(fullCertKey)))
            {
                return certificate.GetPublicKeyString();
            }
        }
    }
}
