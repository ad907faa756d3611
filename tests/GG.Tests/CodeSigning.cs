using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GG.Tests;

/// <summary>
/// Signs files with throw-away self-signed code-signing certificates, one for each signer name, all trusted through the
/// file that SSL_CERT_FILE names for this process and the processes it starts.
/// </summary>
public static class CodeSigning
{
    public const string FirstParty = "CN=SteelSeries ApS, C=DK";
    private static readonly string s_folder = Directory.CreateTempSubdirectory("gg-signing-").FullName;
    private static readonly Dictionary<string, string> s_keys = new();

    static CodeSigning()
    {
        Environment.SetEnvironmentVariable("SSL_CERT_FILE", Path.Combine(s_folder, "trusted.pem"));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(s_folder, true);
    }

    /// <summary>
    /// Writes source to target, signed by the certificate of the given signer.
    /// </summary>
    public static void Sign(string source, string target, string signer = FirstParty)
    {
        string name;
        lock (s_keys)
        {
            if (!s_keys.TryGetValue(signer, out name!))
            {
                name = s_keys[signer] = Path.Combine(s_folder, s_keys.Count.ToString());
                using var key = RSA.Create(2048);
                var request = new CertificateRequest(signer, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.3")], false));
                using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                File.WriteAllText(name + ".key", key.ExportPkcs8PrivateKeyPem());
                File.WriteAllText(name + ".crt", certificate.ExportCertificatePem());
                File.AppendAllText(Environment.GetEnvironmentVariable("SSL_CERT_FILE")!, certificate.ExportCertificatePem() + "\n");
            }
        }
        File.Delete(target);
        using var osslsigncode = Process.Start(new ProcessStartInfo("osslsigncode",
            ["sign", "-certs", name + ".crt", "-key", name + ".key", "-in", source, "-out", target]) { RedirectStandardOutput = true })!;
        osslsigncode.StandardOutput.ReadToEnd();
        osslsigncode.WaitForExit();
        Assert.Equal(0, osslsigncode.ExitCode);
    }
}
