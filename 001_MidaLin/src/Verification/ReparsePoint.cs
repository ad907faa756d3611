/*
 * Opens a path without following a reparse point and asks the file system for the reparse data
 * stored on it through DeviceIoControl. It returns the raw output buffer, or an empty array on
 * failure. Both native calls go through IWinIO, so a substitute can be injected; otherwise WinIO
 * is used.
 */
using System;
using Microsoft.Win32.SafeHandles;
using MidaLin.Log;
using MidaLin.Verification.WindowsHelpers;

namespace MidaLin.Verification
{
	public class ReparsePoint : IReparsePoint
	{
		public ReparsePoint(IWinIO winIO = null)
		{
			_winIO = winIO ?? new WinIO();
		}

		#region File Opening Constants
		#region Access Rights - https://docs.microsoft.com/en-us/windows/desktop/FileIO/file-access-rights-constants
		private const uint GENERIC_READ = 0x80000000;
		#endregion
		#region File Attributes - https://docs.microsoft.com/en-us/windows/desktop/FileIO/file-attribute-constants
		/// <summary>
		/// Backup semantics lets CreateFile open directories as well as files. Open-reparse-point
		/// makes the handle refer to the link itself instead of its target.
		/// </summary>
		private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
		private const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
		#endregion
		#region Share Mode - https://docs.microsoft.com/en-us/windows/desktop/FileIO/file-security-and-access-rights
		private const uint FILE_SHARE_READ = 0x00000001;
		#endregion
		#region Miscellaneous Constants
		private const uint OPEN_EXISTING = 3;
		#endregion
		#endregion

		#region FSCTL_GET_REPARSE_POINT Values - Control a file system filter driver - https://docs.microsoft.com/en-us/windows/desktop/FileIO/file-system-control-codes
		private const uint METHOD_BUFFERED = 0;
		private const uint FILE_ANY_ACCESS = 0;
		private const uint FILE_DEVICE_FILE_SYSTEM = 0x00000009;
		private const uint FILE_SPECIAL_ACCESS = FILE_ANY_ACCESS;
		private readonly IWinIO _winIO;

		// This control code returns reparse point data for the specified file.
		// CTL_CODE macro = ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method)
		private uint fileSystemGetReparsePointFunctionCode = (FILE_DEVICE_FILE_SYSTEM << 16) |
															(FILE_SPECIAL_ACCESS << 14) |
															(42 << 2) |
															METHOD_BUFFERED;
		#endregion

		public byte[] ReadReparsePoint(string path)
		{
			using (SafeFileHandle reparsePointHandle = openReparsePoint(path))
			{
				if (reparsePointHandle.IsInvalid)
				{
					Logger.Instance.Information($"Unable to open path: {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
					return Array.Empty<byte>();
				}

				// On success the caller receives the full 16 KB array, with the reparse data at
				// its start.
				byte[] outBuffer = new byte[16 * 1024]; // 16 KB
				uint bytesReturned = 0;
				bool result = _winIO.DeviceIoControl(reparsePointHandle, fileSystemGetReparsePointFunctionCode,
					null, //null for I/O values
					0, //0 for I/O values
					outBuffer,
					(uint)outBuffer.Length, ref bytesReturned, IntPtr.Zero);

				// A failed control call, for example on a path that is not a reparse point, yields
				// an empty array just like a failed open.
				if (result == false)
				{
					return Array.Empty<byte>(); // returns 'empty' array if operation not successful
				}

				return outBuffer;
			}
		}

		private SafeFileHandle openReparsePoint(string path)
		{
			return _winIO.CreateFile(path, GENERIC_READ, FILE_SHARE_READ,
				IntPtr.Zero, OPEN_EXISTING,
				FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT,
				IntPtr.Zero);
		}
	}
}
