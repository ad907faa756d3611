// Stand-ins for wintrust.h's WINTRUST_FILE_INFO and WINTRUST_DATA marshalling structures: on Linux
// they only carry the file to check to the WinVerifyTrust stand-in.
using System;

namespace MidaLin.Verification.WindowsHelpers
{
	public sealed class WinTrustFileInfo : IDisposable
	{
		public WinTrustFileInfo(string filePath)
		{
			FilePath = filePath;
		}

		public string FilePath { get; }

		public void Dispose() { }
	}

	public sealed class WinTrustData : IDisposable
	{
		public WinTrustData(WinTrustFileInfo fileInfo)
		{
			FileInfo = fileInfo;
		}

		public WinTrustFileInfo FileInfo { get; }

		public void Dispose() { }
	}
}
