/*
 * An immutable result that pairs a HidIOResultType with an optional chunk index, message and Win32
 * error code. IsError looks only at Type. ToString builds a readable line whose shape depends on
 * which of the optional parts are set.
 */
using System.ComponentModel;

namespace SteelSeries.GG.DeviceIO.Models;

public class HidIOResult
{
	/// <summary>
	/// This is a shared success instance. Because the second argument is a string, the
	/// two-parameter constructor is chosen here.
	/// </summary>
	public static readonly HidIOResult NoError = new(HidIOResultType.NoErrorOk, "");

	public HidIOResult(HidIOResultType type, int? chunkIndex = null, string message = "", int? win32ErrorCode = null)
	{
		Type = type;
		ChunkIndex = chunkIndex;
		Message = message;
		Win32ErrorCode = win32ErrorCode;
	}

	public HidIOResult(HidIOResultType type, string message)
	{
		Type = type;
		Message = message;
		ChunkIndex = null;
		Win32ErrorCode = null;
	}

	public HidIOResultType Type { get; }

	public int? ChunkIndex { get; }

	public string Message { get; }

	public int? Win32ErrorCode { get; }

	public bool IsError()
	{
		// Every other value counts as an error, including all alias names, since none of them map
		// to 0.
		return Type != HidIOResultType.NoErrorOk;
	}

	public override string ToString()
	{
		if (Type == HidIOResultType.NoErrorOk)
		{
			return "No error";
		}

		if (ChunkIndex != null)
		{
			// A code of 0 is treated as absent. For example, ReadFailed at chunk 3 with code 5
			// appends "Win32 error code 5" followed by the system's message text.
			if (Win32ErrorCode != null && Win32ErrorCode != 0)
			{
				return $"{Type} at chunk index {ChunkIndex}: {Message}. Win32 error code {Win32ErrorCode} ({new Win32Exception(Win32ErrorCode.Value).Message})";
			}

			return $"{Type} at chunk index {ChunkIndex}: {Message}";
		}

		if (Win32ErrorCode != null && Win32ErrorCode != 0)
		{
			return $"{Type}: {Message}.  Win32 error code {Win32ErrorCode} ({new Win32Exception(Win32ErrorCode.Value).Message})";
		}

		return $"{Type}: {Message}";
	}
}
