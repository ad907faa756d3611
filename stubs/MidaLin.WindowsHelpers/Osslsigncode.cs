// Part of the Linux stand-in for MidaLin.Verification.WindowsHelpers (crypt32, wintrust), and of GG.Interop's
// WinVerifyTrust stand-in: runs Debian's osslsigncode, which reads and checks a file's embedded Authenticode signature.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MidaLin.Verification.WindowsHelpers
{
	internal static class Osslsigncode
	{
		/// <summary>
		/// The file's embedded signature (DER PKCS #7), or null when it has none.
		/// </summary>
		public static byte[] ExtractSignature(string path)
		{
			var signatureFile = Path.GetTempFileName();
			File.Delete(signatureFile);
			try
			{
				// PEM, as osslsigncode 2.5 writes DER with the WIN_CERTIFICATE header and padding around it.
				return Run("extract-signature", "-pem", "-in", path, "-out", signatureFile)
					? Convert.FromBase64String(string.Concat(File.ReadAllLines(signatureFile).Where(line => !line.StartsWith("-----"))))
					: null;
			}
			finally
			{
				File.Delete(signatureFile);
			}
		}

		/// <summary>
		/// Runs osslsigncode with the given arguments; true when it succeeds.
		/// </summary>
		public static bool Run(params string[] args)
		{
			var startInfo = new ProcessStartInfo("osslsigncode")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			foreach (var arg in args)
				startInfo.Arguments += "\"" + arg.Replace("\"", "\\\"") + "\" ";
			using (var process = Process.Start(startInfo))
			{
				process.StandardError.ReadToEndAsync();
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode == 0;
			}
		}
	}
}
