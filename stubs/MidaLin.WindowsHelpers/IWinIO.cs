// Stand-in for the Windows helper interface over kernel32.dll's file IO (not in the repo).
using System;
using Microsoft.Win32.SafeHandles;

namespace MidaLin.Verification.WindowsHelpers
{
	public interface IWinIO
	{
		SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
			uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
		bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, byte[] lpInBuffer, uint nInBufferSize,
			byte[] lpOutBuffer, uint nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped);
	}
}
