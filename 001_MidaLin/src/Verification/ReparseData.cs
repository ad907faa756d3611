/*
 * Converts between bytes and the fixed header of a reparse data buffer: a 32-bit tag, a 16-bit
 * data length, a reserved 16-bit field and the first payload byte. BinaryReader and BinaryWriter
 * read and write these fields little-endian.
 */
using System;
using System.IO;
using System.Linq;

namespace MidaLin.Verification
{
	public class ReparseData
	{
		public struct ReparseDataBuffer
		{
			public UInt32 ReparseTag;
			public UInt16 ReparseDataLength;
			public UInt16 Reserved;
			public byte GenericReparseBuffer;
		}

		/// <summary>
		/// Reads only the first 9 bytes. A shorter array throws EndOfStreamException.
		/// </summary>
		public static ReparseDataBuffer ReadUsingBinaryReader(byte[] data)
		{
			ReparseDataBuffer dataStruct;
			using (BinaryReader br = new BinaryReader(new MemoryStream(data, false)))
			{
				dataStruct.ReparseTag = br.ReadUInt32();
				dataStruct.ReparseDataLength = br.ReadUInt16();
				dataStruct.Reserved = br.ReadUInt16();
				dataStruct.GenericReparseBuffer = br.ReadByte();
			}

			return dataStruct;
		}

		public static byte[] BufferToByteArray(ReparseDataBuffer buffer)
		{
			byte[] bufferBytes;
			using (MemoryStream m = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(m))
				{
					writer.Write(buffer.ReparseTag);
					writer.Write(buffer.ReparseDataLength);
					writer.Write(buffer.Reserved);
					writer.Write(buffer.GenericReparseBuffer);
				}
				bufferBytes = m.ToArray();
			}

			return bufferBytes;
		}
	}
}
