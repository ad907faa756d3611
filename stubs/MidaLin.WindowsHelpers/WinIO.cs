// Linux stand-in for kernel32.dll's CreateFile and DeviceIoControl(FSCTL_GET_REPARSE_POINT): the
// "handle" names the path itself (a symbolic link is not followed), and a symbolic link answers
// with an IO_REPARSE_TAG_SYMLINK reparse data buffer holding its target, read with readlink.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace MidaLin.Verification.WindowsHelpers
{
	public class WinIO : IWinIO
	{
		private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
		private const uint SYMLINK_FLAG_RELATIVE = 1;

		[DllImport("libc", SetLastError = true)]
		private static extern int readlink(string path, byte[] buffer, int size);

		/// <summary>
		/// The handle owns nothing to close: it points at the path, kept for DeviceIoControl.
		/// </summary>
		public SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
			uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile)
		{
			if (!File.Exists(lpFileName) && !Directory.Exists(lpFileName) && ReadLink(lpFileName) == null)
				return new SafeFileHandle(new IntPtr(-1), false);
			return new SafeFileHandle(GCHandle.ToIntPtr(GCHandle.Alloc(lpFileName)), false);
		}

		/// <summary>
		/// Fails, as on Windows, when the path is no reparse point or the buffer is too small.
		/// </summary>
		public bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, byte[] lpInBuffer, uint nInBufferSize,
			byte[] lpOutBuffer, uint nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped)
		{
			var target = ReadLink((string)GCHandle.FromIntPtr(hDevice.DangerousGetHandle()).Target);
			if (target == null)
				return false;
			var name = Encoding.Unicode.GetBytes(target);
			var data = new MemoryStream();
			using (var writer = new BinaryWriter(data))
			{
				writer.Write(IO_REPARSE_TAG_SYMLINK);
				writer.Write((ushort)(12 + 2 * name.Length));
				writer.Write((ushort)0);
				// Substitute name, then print name, both the link's target.
				writer.Write((ushort)0);
				writer.Write((ushort)name.Length);
				writer.Write((ushort)name.Length);
				writer.Write((ushort)name.Length);
				writer.Write(Path.IsPathRooted(target) ? 0 : SYMLINK_FLAG_RELATIVE);
				writer.Write(name);
				writer.Write(name);
			}
			var buffer = data.ToArray();
			if (buffer.Length > nOutBufferSize)
				return false;
			Array.Copy(buffer, lpOutBuffer, buffer.Length);
			lpBytesReturned = (uint)buffer.Length;
			return true;
		}

		internal static string ReadLink(string path)
		{
			var buffer = new byte[4096];
			var length = readlink(path, buffer, buffer.Length);
			return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
		}
	}
}
