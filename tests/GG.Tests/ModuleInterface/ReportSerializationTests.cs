/*
 * Runs SerializableApiBase records through fixed 8-byte reports. Serialize places the
 * Output-attributed members at their offsets in a chunk buffer, and Deserialize reads the
 * Input-attributed members back from the same chunks. The status member decides whether the read
 * counts as a success. A tagged input member is filled only from a chunk carrying its tag, so a
 * reply without that chunk leaves the member as it was.
 */
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.Serialization;
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

namespace GG.Tests.ModuleInterface;

public class ReportSerializationTests
{
	/// <summary>
	/// Shared by every test: all three report sizes are 8 bytes and the report id is 0.
	/// </summary>
	private static readonly DeviceSerializationContext s_context = new() { InputReportSize = 8, OutputReportSize = 8, FeatureReportSize = 8, ReportId = 0 };

	[Fact]
	public void SerializeWritesTheChunkHeaderThatDeviceIOReadsAndDeserializeFillsTheInputMembers()
	{
		var api = new EchoApi { Identifier = "echo", Value = 0x42 };

		Assert.True(api.Serialize(s_context, out DeviceChunk[] chunks));
		DeviceChunk chunk = Assert.Single(chunks);
		Assert.Equal(ChunkActions.Write | ChunkActions.Read, chunk.Header.Actions);
		Assert.Equal(ReportType.InputReport, chunk.Header.ReadReportType);
		Assert.Equal(ReportType.OutputReport, chunk.Header.WriteReportType);
		// Bytes 1 and 2 hold the command and the value at their OutputPrimitive offsets; no member
		// is placed at byte 0.
		Assert.Equal(new byte[] { 0, 0x21, 0x42 }, chunk.Buffer.Span[..3].ToArray());

		// The same buffer is reused as the reply: byte 1 becomes the echo and byte 2 the status,
		// and 0 is the only listed success value.
		chunk.Buffer.Span[1] = 0x43;
		chunk.Buffer.Span[2] = 0;
		Assert.True(api.Deserialize(chunks, s_context));
		Assert.Equal(0x43, api.Echo);

		chunk.Buffer.Span[2] = 7;
		// Status 7 is not in SuccessValues, so Deserialize returns false.
		Assert.False(api.Deserialize(chunks, s_context));
	}

	[Fact]
	public void AReplyLackingATaggedChunkKeepsTheOldValuesAndNonPublicChunkSpanArraysAreSized()
	{
		var api = new EchoApi { Identifier = "echo", Kept = 5, KeptName = "old" };
		Assert.True(api.Serialize(s_context, out DeviceChunk[] chunks));
		// The only chunk carries no "extra" tag, so both tagged members keep the values they were
		// given before.
		Assert.True(api.Deserialize(chunks, s_context));
		Assert.Equal(5, api.Kept);
		Assert.Equal("old", api.KeptName);

		Assert.True(new SpanApi { Identifier = "span" }.Serialize(s_context, out chunks));
		// The ten-byte private array is found and split over two chunks at these report sizes.
		Assert.Equal(2, chunks.Length);
	}

	private record EchoApi : SerializableApiBase<DeviceSerializationContext>
	{
		[OutputPrimitive(1)] public byte Command => 0x21;
		[OutputPrimitive(2)] public byte Value { get; set; }
		[InputPrimitive(1)] public byte Echo { get; set; }
		[InputStatus<byte>(2, SuccessValues = new byte[] { 0 })] public byte Status { get; set; }
		[InputPrimitiveTagged(3, "extra")] public byte Kept { get; set; }
		/// <summary>
		/// A field rather than a property, read as 3 ASCII bytes from offset 4.
		/// </summary>
		[InputStringTagged(4, "extra", Encoding = SupportedStringEncodingType.ASCII, ByteLength = 3)] public string KeptName = "";

		/// <summary>
		/// One output report answered by one input report; this is where the chunk's Write|Read
		/// actions and its two report types come from.
		/// </summary>
		protected override ReportInfo<DeviceSerializationContext>[] RequiredChunks(DeviceSerializationContext context) =>
			[new() { OutputType = ReportType.OutputReport, InputType = ReportType.InputReport, NumChunks = 1 }];
	}

	private record SpanApi : SerializableApiBase<DeviceSerializationContext>
	{
		[OutputArrayChunkSpanTagged(1, "span", MaximumLength = 10, PrependedLengthByteSize = 1, PrependedOffsetByteSize = 1)]
		private byte[] Data => new byte[10];

		protected override ReportInfo<DeviceSerializationContext>[] RequiredChunks(DeviceSerializationContext context) =>
			[OutputAttributeProcessor.ChunksForArrayChunkSpan(this, ReportType.OutputReport, null, "span", context)];
	}
}
