// A caller of the device-module interface library: serialize a HID report and read a reply, then a
// JSON round trip of generic properties.
using System.Text.Json;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
using SteelSeries.GG.DeviceModuleInterface.Serialization;
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

// All three report sizes are 8 bytes, and report id 0 leaves byte 0 for the id, so the fields
// start at byte 1.
var context = new DeviceSerializationContext { InputReportSize = 8, OutputReportSize = 8, FeatureReportSize = 8, ReportId = 0 };
var api = new SetLevelApi { Identifier = "set_level", Level = 3 };
api.Serialize(context, out DeviceChunk[] chunks);            // handed to IIOLib.HidIO(uniqueId, chunks) by a module
// With Command at byte 1 and Level at byte 2, the printed buffer reads 0021030000000000.
Console.WriteLine($"{chunks[0].Header.Actions}: {Convert.ToHexString(chunks[0].Buffer.Span)}");
chunks[0].Buffer.Span[1] = 3;                                  // the device's reply: the level, status 0
chunks[0].Buffer.Span[2] = 0;
Console.WriteLine($"reply ok: {api.Deserialize(chunks, context)}, level {api.CurrentLevel}");

var options = GenericPropertyJsonSerializerOptions.Create((id, type) => Console.WriteLine($"unknown {id}"));
var properties = new Dictionary<GenericPropertyKey, IGenericPropertyData>
{
	[Cpi.PropName] = new SingleCpi { Current = 800, Step = 50, Min = 100, Max = 18000, Onboard = [400, 800, 1600] },
};
// The options map each property under its key, so the dictionary serializes with Cpi.PropName as
// the JSON key.
string json = JsonSerializer.Serialize(properties, options);
Console.WriteLine(json);
Console.WriteLine(JsonSerializer.Deserialize<Dictionary<GenericPropertyKey, IGenericPropertyData>>(json, options)![Cpi.PropName]);

record SetLevelApi : SerializableApiBase<DeviceSerializationContext>
{
	/// <summary>
	/// A get-only constant, so every request sends 0x21 at byte 1.
	/// </summary>
	[OutputPrimitive(1)] public byte Command => 0x21;
	[OutputPrimitive(2)] public byte Level { get; set; }
	[InputPrimitive(1)] public byte CurrentLevel { get; set; }
	/// <summary>
	/// Shares byte 2 with Level: the reply overwrites what the request sent there.
	/// </summary>
	[InputStatus<byte>(2, SuccessValues = new byte[] { 0 })] public byte Status { get; set; }

	/// <summary>
	/// One chunk pairs the output report with the input report, so the reply lands in the buffer
	/// the command was written from.
	/// </summary>
	protected override ReportInfo<DeviceSerializationContext>[] RequiredChunks(DeviceSerializationContext c) =>
		[new() { OutputType = ReportType.OutputReport, InputType = ReportType.InputReport, NumChunks = 1 }];
}
