/*
 * Tests IIOLib, which IOLibFactory builds over a HidDeviceStandIn that reads its device list from
 * a JSON file in a temp folder. Each test starts with a file listing two devices and initializes
 * the library with a filter. It then either sends HidIO chunks, takes the exclusive lock, or
 * rewrites the file while the library runs to make devices arrive and leave. Dispose unloads the
 * library first and then disposes the HidDeviceStandIn it was built over.
 */
using HidDevice;
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.Logging;

namespace GG.Tests.DeviceIO;

/// <summary>
/// IOLib's public calls over the HID device stand-in.
/// </summary>
public sealed class IOLibTests : IDisposable
{
    /// <summary>
    /// The device that IncludeAllSteelSeriesDevices selects in these tests. Its hex ids and report
    /// sizes are the values the first test asserts, and its feature report size of 5 sets the
    /// length of the feature reports written below.
    /// </summary>
    private const string Mouse = """{ "vendorId": "1038", "productId": "1836", "interfaceNumber": 3, "usagePage": "FFC0", "usage": "0001", "inputReportSize": 9, "outputReportSize": 9, "featureReportSize": 5, "productName": "Mouse" }""";
    /// <summary>
    /// No vendor filter passes this device. It is reached only through AdditionalDevices by VID and
    /// PID, and it has no feature reports.
    /// </summary>
    private const string Other = """{ "vendorId": "046D", "productId": "C077", "interfaceNumber": 0, "usagePage": "0001", "usage": "0002", "inputReportSize": 9, "outputReportSize": 9, "featureReportSize": 0 }""";

    /// <summary>
    /// Rewriting this file while the library runs is how a test plugs and unplugs devices.
    /// </summary>
    private readonly string _devicesFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "devices.json");
    private readonly HidDeviceStandIn _standIn;
    private readonly IIOLib _ioLib;

    public IOLibTests()
    {
        File.WriteAllText(_devicesFile, $"[{Mouse}, {Other}]");
        _standIn = new HidDeviceStandIn(_devicesFile);
        // The one HidDeviceStandIn object is passed for all four device-side parameters.
        // Logger.None discards every log event.
        _ioLib = IOLibFactory.Create(new Logger(Serilog.Core.Logger.None), _standIn, _standIn, _standIn, _standIn);
    }

    public void Dispose()
    {
        // Every test has initialized the library by now, including the first test, which calls
        // Unload and then Initialize again.
        _ioLib.Unload();
        _standIn.Dispose();
    }

    /// <summary>
    /// Single throws unless exactly one device passes, so this also checks that only Mouse is
    /// picked of the two listed. UniqueId is the id that HidIO and the lock take.
    /// </summary>
    private long InitializeMouse() => _ioLib.Initialize(new DeviceFilterParams { IncludeAllSteelSeriesDevices = true }).Single().UniqueId;

    /// <summary>
    /// On a thread of its own: the lock belongs to the thread that holds it, and a task may run inline on the caller's.
    /// </summary>
    private static T OnOtherThread<T>(Func<T> call)
    {
        T result = default!;
        Exception? error = null;
        // The exception is caught inside the thread, because an unhandled exception on a plain
        // Thread ends the process. It is rethrown on the caller after Join.
        var thread = new Thread(() => { try { result = call(); } catch (Exception ex) { error = ex; } });
        thread.Start();
        thread.Join();
        return error == null ? result : throw error;
    }

    /// <summary>
    /// ReportType.None marks the side of the chunk that is not used: a write has no read type, and
    /// a read has no write type.
    /// </summary>
    private static DeviceChunk Chunk(ChunkActions actions, ReportType read, ReportType write, byte[] buffer) => new(new DeviceChunkHeader(actions, read, write), buffer);

    [Fact]
    public void Initialize_lists_the_devices_that_pass_the_filter()
    {
        // Before Initialize, asking for devices is an error rather than an empty list.
        Assert.Throws<InvalidOperationException>(() => _ioLib.GetDevices());

        var mouse = _ioLib.Initialize(new DeviceFilterParams { IncludeAllSteelSeriesDevices = true }).Single();
        Assert.Equal((0x1038, 0x1836, 3, 0xFFC0, 9, 5, "Mouse", DeviceConnectionType.Hid, true),
            (mouse.Vid, mouse.Pid, mouse.InterfaceNumber, mouse.UsagePage, mouse.InputReportSize, mouse.FeatureReportSize, mouse.ProductName, mouse.ConnectionType, mouse.ValidHandlePossible));

        // After Unload the library can be initialized again with another filter. Here the filter
        // lists only Other, by VID and PID, and also requires a file handle.
        _ioLib.Unload();
        var other = new IndividualFilter { Vid = 0x046D, Pid = 0xC077, ConnectionType = DeviceConnectionType.Hid };
        var devices = _ioLib.Initialize(new DeviceFilterParams { AdditionalDevices = [other], RequireFileHandle = true });
        Assert.Equal(0x046D, devices.Single().Vid);
    }

    [Fact]
    public void A_feature_report_set_is_read_back()
    {
        var id = InitializeMouse();
        // Byte 0 is report id 7, followed by four payload bytes, which together make the five
        // bytes of featureReportSize.
        Assert.False(_ioLib.HidIO(id, [Chunk(ChunkActions.Write, ReportType.None, ReportType.FeatureReport, [7, 1, 2, 3, 4])]).IsError());

        // The read buffer starts with the same report id and is one byte longer than the report.
        // The expected result shows that the extra byte stays 0.
        var buffer = new byte[] { 7, 0, 0, 0, 0, 0 };
        Assert.False(_ioLib.HidIO(id, [Chunk(ChunkActions.Read, ReportType.FeatureReport, ReportType.None, buffer)]).IsError());
        Assert.Equal(new byte[] { 7, 1, 2, 3, 4, 0 }, buffer);
    }

    [Fact]
    public void An_output_report_is_answered_on_the_input_report()
    {
        var id = InitializeMouse();
        // Nine bytes, which matches outputReportSize: report id 0, then 0xAA and 0xBB. The input
        // buffer must come back equal to it.
        byte[] output = [0, 0xAA, 0xBB, 0, 0, 0, 0, 0, 0], input = new byte[9];
        var result = _ioLib.HidIO(id, [Chunk(ChunkActions.Write, ReportType.None, ReportType.OutputReport, output), Chunk(ChunkActions.Read, ReportType.InputReport, ReportType.None, input)]);

        Assert.False(result.IsError(), result.ToString());
        Assert.Equal(output, input);
        // A 2-byte write against an output report size of 9 is refused as InvalidBufferSize.
        Assert.Equal(HidIOResultType.InvalidBufferSize, _ioLib.HidIO(id, [Chunk(ChunkActions.Write, ReportType.None, ReportType.OutputReport, [0, 1])]).Type);
    }

    [Fact]
    public void An_input_read_times_out_when_the_device_sends_nothing()
    {
        var id = InitializeMouse();
        var result = _ioLib.HidIO(id, [Chunk(ChunkActions.Read, ReportType.InputReport, ReportType.None, new byte[9])]);

        // ChunkIndex 0 names the first chunk, the one that failed.
        Assert.Equal((HidIOResultType.ReadTimeout, 0), (result.Type, result.ChunkIndex));
    }

    [Fact]
    public void The_exclusive_lock_holds_other_callers_off_until_it_is_released()
    {
        var id = InitializeMouse();
        var read = new[] { Chunk(ChunkActions.Read, ReportType.FeatureReport, ReportType.None, new byte[5]) };
        HidIOResult FromOtherThread() => OnOtherThread(() => _ioLib.HidIO(id, read));

        // While this thread holds the lock, another thread's HidIO returns
        // ExclusiveLockHeldTimeout instead of throwing. Another thread's lock attempt throws
        // TimeoutException, and the holder's own I/O still succeeds.
        using (_ioLib.TryGetDeviceExclusiveLock(id, 100))
        {
            Assert.Equal(HidIOResultType.ExclusiveLockHeldTimeout, FromOtherThread().Type);
            Assert.Throws<TimeoutException>(() => OnOtherThread(() => _ioLib.TryGetDeviceExclusiveLock(id, 10)));
            Assert.False(_ioLib.HidIO(id, read).IsError());
        }

        // Disposing the lock lets other threads through again.
        Assert.False(FromOtherThread().IsError());
    }

    [Fact]
    public async Task Arrival_and_removal_raise_the_events()
    {
        InitializeMouse();
        // TrySetResult is used so that repeated events do not throw once the task is already
        // complete.
        var connected = new TaskCompletionSource<DeviceInfo>();
        var disconnected = new TaskCompletionSource<DeviceInfo>();
        _ioLib.DeviceInterfaceConnected += (_, e) => connected.TrySetResult(e.DeviceInfo);
        _ioLib.DeviceInterfaceDisconnected += (_, e) => disconnected.TrySetResult(e.DeviceInfo);

        // Dropping Mouse from the file raises the disconnect. Other never passed the filter, so
        // nothing is left.
        File.WriteAllText(_devicesFile, $"[{Other}]");
        Assert.Equal("Mouse", (await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10))).ProductName);
        Assert.Empty(_ioLib.GetDevices());

        // Changing productId to 1837 makes this a new device, not the removed one coming back.
        // Each wait is bounded at ten seconds.
        File.WriteAllText(_devicesFile, $"[{Mouse.Replace("1836", "1837")}]");
        Assert.Equal(0x1837, (await connected.Task.WaitAsync(TimeSpan.FromSeconds(10))).Pid);
        Assert.Equal(0x1837, _ioLib.GetDevices().Single().Pid);
    }

    [Fact]
    public void An_unknown_device_id_is_refused()
    {
        InitializeMouse();

        // 999 was never handed out as an id. HidIO reports PathError, while the lock call throws
        // NoSuchDeviceException.
        Assert.Equal(HidIOResultType.PathError, _ioLib.HidIO(999, [Chunk(ChunkActions.Read, ReportType.InputReport, ReportType.None, new byte[9])]).Type);
        Assert.Throws<NoSuchDeviceException>(() => _ioLib.TryGetDeviceExclusiveLock(999, 10));
    }
}
