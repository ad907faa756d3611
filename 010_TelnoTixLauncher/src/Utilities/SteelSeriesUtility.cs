/*
 * Resolves the data folder, install folder, server address and certificate text from environment
 * variables, falling back to a per-setting default when a variable is unset or empty. Every getter
 * routes through GetEnvironmentVariableOrDefault, which logs a warning on fallback and logs then
 * rethrows any failure. GetGGCertificate builds an X509 certificate from the UTF-8 bytes of the
 * certificate text.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Serilog;

namespace TelnoTix.Launcher.Utilities
{
    public static class SteelSeriesUtility
    {
        private static readonly ILogger _logger = Log.ForContext(typeof(SteelSeriesUtility));

        /// <summary>
        /// Internal name of the temp folder created by the OS to store
        /// updated application content which is staged using the "Preview" button.
        /// </summary>
        public static string TempFolderName => "SteelSeries3DAT";
        
        public static string GetAppDataPath()
        {
            static string getDefault()
            {
                var commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The default sits under the machine-wide common application data folder, shared
                // by all users.
                return Path.Combine(commonAppDataPath, "SteelSeries", "GG", "apps", "threeDAT");
            }

            return GetEnvironmentVariableOrDefault("APP_DATA_PATH", getDefault);
        }

        public static string GetAppInstallPath()
        {
            static string getDefault()
            {
                // Defaults to the folder the running assembly was loaded from, normalised to a
                // full path.
                return Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            }

            return GetEnvironmentVariableOrDefault("APP_INSTALL_PATH", getDefault);
        }

        public static string GetServerEndpoint()
        {
            static string getDefault()
            {
                // There is no default address, so callers get null when GG_SERVER_ADDRESS is
                // missing or empty.
                return null;
            }

            return GetEnvironmentVariableOrDefault("GG_SERVER_ADDRESS", getDefault);
        }

        public static string GetCertificateText()
        {
            static string getDefault()
            {
                return string.Empty;
            }
            
            return GetEnvironmentVariableOrDefault("GG_CERT_TEXT", getDefault);
        }

        public static X509Certificate GetGGCertificate()
        {
            try
            {
                var certificateString = GetCertificateText();
                return new X509Certificate(Encoding.UTF8.GetBytes(certificateString));
            }
            catch (Exception ex)
            {
                // The error is printed to the console and then rethrown unchanged to the caller.
                Console.WriteLine(ex.ToString());
                throw;
            }
        }

        private static string GetEnvironmentVariableOrDefault(
            string variableName,
            Func<string> defaultValueProvider)
        {
            try
            {
                var envVarValue = Environment.GetEnvironmentVariable(variableName);
                if (!string.IsNullOrEmpty(envVarValue))
                {
                    return envVarValue;
                }

                _logger.Warning($"{variableName} is not set. Using default value.");
                // The default is computed only when the variable is absent, so a set variable
                // skips any folder lookup.
                return defaultValueProvider.Invoke();
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to get environment variable {variableName}.");
                throw;
            }
        }
    }
}
