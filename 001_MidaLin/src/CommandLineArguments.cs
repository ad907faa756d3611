/*
 * Declares the command-line options the service accepts, mapped by the CommandLine library's
 * Option attributes. Unknown arguments are ignored by the parser configuration in
 * UpdateServiceHelper. String options default to an empty string, except mode and type. Boolean
 * flags default to false. After parsing, every value is written back out as an argument for the
 * launched update executable.
 */
using CommandLine;

namespace MidaLin
{
	public class CommandLineArguments
	{
		[Option("installPath", Default = "", HelpText = "This should be the root path (Windows: C:\\Program Files\\SteelSeries\\GG)")]
		public string InstallPath { get; set; }
		[Option("dataPath", Default = "", HelpText = "This should be the root data path (Windows: C:\\ProgramData\\SteelSeries\\GG)")]
		public string DataPath { get; set; }
		/// <summary>
		/// Mode and Type are the only options with a one-letter alias and a non-empty default. An
		/// absent value therefore still reaches the launched process as "install" or "full".
		/// </summary>
		[Option('m', "mode", Default = "install", HelpText = "This will be used to check for updates and install if there is one")]
		public string Mode { get; set; }
		[Option("installPackageName", Default = "", HelpText = "The file name for the package that we want to install (Example: SteelSeriesGG22.0.0.exe)")]
		public string InstallPackageName { get; set; }
		[Option("checksum", Default = "", HelpText = "The checksum to validate the install package against before installing")]
		public string Checksum { get; set; }
		[Option('t', "type", Default = "full", HelpText = "This is the type of install we want to perform (i.e. a full GG install)")]
		public string Type { get; set; }
		/// <summary>
		/// The flags are forwarded as bare switches only when true. A false flag is simply omitted
		/// downstream.
		/// </summary>
		[Option("openFrontend", Default = false, HelpText = "This should be used to send to the installer such if the frontend should be skipped or opened.  If the value is found, it should open the frontend, if not found, skip opening the frontend")]
		public bool OpenFrontend { get; set; }
		[Option("forceStartCore", Default = false, HelpText = "Make core always start at the end of the installation, regardless of normal conditions")]
		public bool ForceStartCore { get; set; }
		[Option("silentInstallerUpdate", Default = false, HelpText = "Whether this is a silent install from an update, skips opening the frontend")]
		public bool SilentInstallerUpdate { get; set; }
		[Option("dev", Default = false, HelpText = "This should be used to run the SteelSeries Update Service application in dev mode. Enables debug logging for the SteelSeries Update Service executable")]
		public bool DevMode { get; set; }
	}
}
