// Example: IOLib (009) over the HID device stand-in. Lists the devices of a devices file, sends an output report to
// the first one and reads its answer.
// Usage: dotnet run --project examples/DeviceIOExample [-- <devices.json>]
using HidDevice;
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.Logging;

var devicesFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "devices.json");
using var standIn = new HidDeviceStandIn(devicesFile);
var ioLib = IOLibFactory.Create(new Logger(Serilog.Core.Logger.None), standIn, standIn, standIn, standIn);

var devices = ioLib.Initialize(new DeviceFilterParams { IncludeAllSteelSeriesDevices = true });
foreach (var device in devices.OrderBy(device => device.UniqueId))
{
    Console.WriteLine($"{device.UniqueId}: {device.ProductName} VID {device.Vid:X4} PID {device.Pid:X4} interface {device.InterfaceNumber} " +
        $"usage {device.UsagePage:X4}/{device.Usage:X4} reports in/out/feature {device.InputReportSize}/{device.OutputReportSize}/{device.FeatureReportSize}");
}

var first = devices.OrderBy(device => device.UniqueId).First();
var report = new byte[Math.Max(first.OutputReportSize, first.InputReportSize)];
report[1] = 0x2A;
report[2] = 0x01;
Console.WriteLine($"sent:   {Convert.ToHexString(report)}");

// One chunk: the output report is written, the buffer cleared, and the device's input report read into it.
var chunk = new DeviceChunk(new DeviceChunkHeader(ChunkActions.Write | ChunkActions.Read, ReportType.InputReport, ReportType.OutputReport), report);
var result = ioLib.HidIO(first.UniqueId, [chunk]);
Console.WriteLine($"answer: {Convert.ToHexString(report)} ({result})");

ioLib.Unload();
return result.IsError() ? 1 : 0;
