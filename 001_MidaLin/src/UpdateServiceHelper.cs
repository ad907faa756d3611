using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using CommandLine;
using MidaLin.GGHelpers;
using MidaLin.Log;
using MidaLin.Verification;
using MidaLin.Verification.WindowsHelpers;

namespace MidaLin
{
	public class UpdateServiceHelper : IUpdateServiceHelper
	{
		private CommandLineArguments _parsedArgs;
		private readonly IFileSystem _fileSystem;
		private readonly IProcessUtility _processUtility;

		// Constructor with dependency injection
		public UpdateServiceHelper(IProcessUtility processUtility = null, IFileSystem fileSystem = null,
			ICertificateVerification certificateVerification = null, ICertificateInfo certificateInfo = null,
			IVerifySignatureService verifySignatureService = null, ICryptoService cryptoService = null,
			IWinVerifyService winVerifyService = null)
		{
			// Each null dependency gets a default. The order matters because later defaults are
			// built from earlier ones.
			_fileSystem = fileSystem ?? new FileSystem();

			cryptoService ??= new CryptoService();
			certificateInfo ??= new CertificateInfo(cryptoService);
			winVerifyService ??= new WinVerifyService();
			verifySignatureService ??= new VerifySignatureService(winVerifyService);
			certificateVerification ??= new CertificateVerification(_fileSystem, certificateInfo, verifySignatureService);

			_processUtility = processUtility ?? new ProcessUtility(new ProcessManager(), certificateVerification, _fileSystem);
		}

		/// <summary>
		/// Parsing must come first, because the logger's version and GUID are read from the parsed
		/// paths.
		/// </summary>
		public string StartService(string[] args)
		{
			ParseArguments(args);
			if (_parsedArgs == null)
				return "Could not start SteelSeries Update Service: the arguments could not be parsed";
			var appVersion = FileSystemData.GetAppVersion(_fileSystem, _parsedArgs.InstallPath);
			var engineGuid = FileSystemData.GetEngineGUID(_fileSystem, _parsedArgs.DataPath);
			Logger.ConfigureLogger(_parsedArgs.DevMode, appVersion, engineGuid);
			return LaunchUpdateService();
		}

		public void StopService()
		{
			Logger.Instance.CloseAndFlush();
		}

		/// <summary>
		/// "-installPath" becomes "--installPath". "-m" and "--mode" are left as they are, because
		/// only a single hyphen followed by two or more word characters matches.
		/// </summary>
		public void ParseArguments(string[] args)
		{
			// Allow single hyphen on multi character argument names
			args = args.Select((arg) => Regex.IsMatch(arg, "^-\\w{2,}") ? "-" + arg : arg).ToArray();
			// Unknown switches are skipped instead of failing the whole parse.
			using var parser = new Parser(config => { config.IgnoreUnknownArguments = true; });
			parser.ParseArguments<CommandLineArguments>(args)
				.WithParsed(SetParsedArgs);
		}

		private void SetParsedArgs(CommandLineArguments opts)
		{
			_parsedArgs = opts;
		}

		/// <summary>
		/// Wraps the argument in double quotes so it is passed as a single command line argument.
		///
		/// Implementing escaping per: https://msdn.microsoft.com/en-us/library/windows/desktop/bb776391(v=vs.85).aspx
		///
		/// 1. Backslashes are special only *if* they come before a double quote, so those are doubled.
		/// 2. A double quote inside the argument is escaped with a backslash.
		/// 3. Trailing backslashes are doubled so they don't escape the closing quote.
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private string EscapeArg(string arg) => $@"""{Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)$", @"$1$1")}""";


		private string LaunchUpdateService()
		{
			// Every value is quoted, so an empty option still passes as "" and keeps its slot.
			// Switches are appended only when true. Example: C:\a b\ becomes "C:\a b\\", and say
			// "hi" becomes "say \"hi\"".
			var updateArgs =
				$@"--installPath {EscapeArg(_parsedArgs.InstallPath)}" +
				$@" --dataPath {EscapeArg(_parsedArgs.DataPath)}" +
				$@" --mode {EscapeArg(_parsedArgs.Mode)}" +
				$@" --installPackageName {EscapeArg(_parsedArgs.InstallPackageName)}" +
				$@" --checksum {EscapeArg(_parsedArgs.Checksum)}" +
				$@" --type {EscapeArg(_parsedArgs.Type)}" +
				$@"{(_parsedArgs.OpenFrontend ? " --openFrontend" : "")}" +
				$@"{(_parsedArgs.SilentInstallerUpdate ? " --silentInstallerUpdate" : "")}" +
				$@"{(_parsedArgs.ForceStartCore ? " --forceStartCore" : "")}" +
				$@"{(_parsedArgs.DevMode ? " --dev" : "")}";

			// The updater path always comes from the service's own folder, never from an argument.
			var updateServicePath = Path.Combine(AppContext.BaseDirectory, "SteelSeriesGGUpdateService.exe");
			var updaterProcess = _processUtility.Start(updateServicePath, updateArgs);
			// Any non-empty string is treated as failure by the service host.
			if (updaterProcess == null)
			{
				return "Could not start SteelSeries Update Service: Returned Process is null";
			}

			return "";
		}
	}
}
