/*
 * Copies the built service into a fresh temporary folder for each test, puts an updater beside it
 * in one of several states, and runs the service under mono-service. Each test then checks either
 * the arguments the updater wrote out or the failure the service logged. Sign creates throw-away
 * certificates and appends each one to a PEM file that the service process receives as
 * SSL_CERT_FILE. The built service folder and the unsigned updater are located through assembly
 * metadata. In the success case the host does not end by itself, so the test waits until SIGTERM
 * is caught and then sends it.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MidaLin.Tests;

/// <summary>
/// Runs the built service under mono-service, in a folder of its own with the updater stand-in
/// beside it, signed by throw-away certificates that SSL_CERT_FILE trusts.
/// </summary>
public sealed class MidaLinServiceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("midalin").FullName;
    /// <summary>
    /// The tests put the updater at this file name in the service's own folder.
    /// </summary>
    private string Updater => Path.Combine(_dir, "SteelSeriesGGUpdateService.exe");
    /// <summary>
    /// Written by the updater with one argument per line; if the file exists, the updater ran.
    /// </summary>
    private string Options => Path.Combine(_dir, "updater-options.txt");
    private string Trusted => Path.Combine(_dir, "trusted.pem");

    public MidaLinServiceTests()
    {
        // Copies every file of the built service, so each test works in, and logs to, its own
        // folder.
        foreach (var file in Directory.GetFiles(Setting("MidaLinDir")))
            File.Copy(file, Path.Combine(_dir, Path.GetFileName(file)));
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void StartsTheSignedUpdaterWithEveryOptionForwarded()
    {
        // A signed copy whose subject the service accepts.
        File.Copy(Sign("CN=SteelSeries ApS, C=DK"), Updater);

        // The arguments include a path with a space, a single-dash -dataPath and a checksum with
        // quotes, to test argument forwarding.
        using var service = StartService("--installPath", "/opt/Steel Series/GG", "-dataPath", "/var/gg",
            "--installPackageName", "SteelSeriesGG99.exe", "--checksum", "say \"hi\"", "--openFrontend", "--forceStartCore");
        // The service stops itself; mono-service, its host here, then ends on the stop signal.
        for (var i = 0; i < 600 && !(File.Exists(Options) && CatchesSigterm(service)); i++)
            Thread.Sleep(100);
        // Sends SIGTERM through the kill command; Run fails the test if kill exits with non-zero.
        Run("kill", "-TERM", service.Id.ToString());

        Assert.True(service.WaitForExit(30000));
        Assert.Equal(0, service.ExitCode);
        // -dataPath arrives as --dataPath, "--mode install" and "--type full" are inserted at
        // fixed places, and the quoted checksum stays a single argument.
        Assert.Equal(["--installPath", "/opt/Steel Series/GG", "--dataPath", "/var/gg", "--mode", "install",
            "--installPackageName", "SteelSeriesGG99.exe", "--checksum", "say \"hi\"", "--type", "full",
            "--openFrontend", "--forceStartCore"], File.ReadAllLines(Options));
    }

    [Theory]
    [InlineData("missing", "SteelSeries Update Service launch failed")]
    [InlineData("symlinked", "Filepath is a symbolic link")]
    [InlineData("unsigned", "certificate validation failed")]
    [InlineData("disallowed", "Certificate not whitelisted")]
    public void RefusesAMissingSymlinkedUnsignedOrDisallowedUpdater(string updater, string reason)
    {
        // Each case leaves the updater in one bad state; in the missing case no file is placed at
        // all.
        if (updater == "symlinked")
            File.CreateSymbolicLink(Updater, Sign("CN=SteelSeries ApS, C=DK"));
        if (updater == "unsigned")
            File.Copy(Setting("UpdaterExe"), Updater);
        if (updater == "disallowed")
            File.Copy(Sign("CN=\"DTS, Inc.\", C=US"), Updater);

        using var service = StartService("--installPath", "/opt/gg");

        Assert.True(service.WaitForExit(60000));
        Assert.NotEqual(0, service.ExitCode);
        // No updater ran, because it never wrote its options file.
        Assert.False(File.Exists(Options));
        Assert.Contains(reason, File.ReadAllText(Path.Combine(_dir, "logs", "MidaLin.log")));
    }

    /// <summary>
    /// Values come from AssemblyMetadata attributes on the test assembly; Single throws if the key
    /// is missing or repeated.
    /// </summary>
    private static string Setting(string key) =>
        typeof(MidaLinServiceTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    /// <summary>
    /// A copy of the updater stand-in signed by a new self-signed code-signing certificate, which
    /// is added to the trusted ones.
    /// </summary>
    private string Sign(string subject)
    {
        // Every call makes a fresh 2048-bit RSA key and signs a certificate for it with SHA-256
        // and PKCS#1 padding.
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.3")], false));
        // Valid from one day before now to one day after, so a small clock difference cannot make
        // it not yet valid.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var name = Path.Combine(_dir, Guid.NewGuid().ToString("N"));
        File.WriteAllText(name + ".crt", certificate.ExportCertificatePem());
        File.WriteAllText(name + ".key", key.ExportPkcs8PrivateKeyPem());
        // Appending keeps the certificates from earlier Sign calls in the same test trusted.
        File.AppendAllText(Trusted, certificate.ExportCertificatePem() + "\n");
        // osslsigncode writes an Authenticode-signed copy of the unsigned updater under the new
        // random name.
        Run("osslsigncode", "sign", "-certs", name + ".crt", "-key", name + ".key", "-in", Setting("UpdaterExe"), "-out", name + ".exe");
        return name + ".exe";
    }

    private Process StartService(params string[] args)
    {
        // -d: makes the service's folder its base directory, as on Windows.
        var startInfo = new ProcessStartInfo("mono", ["/usr/lib/mono/4.5/mono-service.exe", "-d:" + _dir, "-l:" + Path.Combine(_dir, "lock"),
            Path.Combine(_dir, "MidaLin.exe"), .. args]);
        // Only the service process gets the trust file through its environment.
        startInfo.Environment["SSL_CERT_FILE"] = Trusted;
        return Process.Start(startInfo)!;
    }

    /// <summary>
    /// mono-service handles SIGTERM only once OnStart has returned.
    /// </summary>
    private static bool CatchesSigterm(Process process) =>
        (Convert.ToUInt64(File.ReadLines($"/proc/{process.Id}/status").First(l => l.StartsWith("SigCgt:"))[7..].Trim(), 16) & (1UL << 14)) != 0;

    private static void Run(string fileName, params string[] args)
    {
        // Standard output is read to the end before waiting, so a full pipe cannot block the
        // child; a non-zero exit fails the test.
        using var process = Process.Start(new ProcessStartInfo(fileName, args) { RedirectStandardOutput = true })!;
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }
}
