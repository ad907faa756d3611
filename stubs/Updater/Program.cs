// Stand-in for SteelSeriesGGUpdateService.exe, the updater that 001 starts (not in the repo):
// it records the options it was given, one a line, in updater-options.txt beside itself.
using System;
using System.IO;

static class Program
{
	static void Main(string[] args)
	{
		File.WriteAllLines(Path.Combine(AppContext.BaseDirectory, "updater-options.txt"), args);
	}
}
