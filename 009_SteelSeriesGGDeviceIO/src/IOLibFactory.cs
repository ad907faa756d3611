using SteelSeries.GG.DeviceIO.WindowsAPI;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using SteelSeries.GG.Logging;

namespace SteelSeries.GG.DeviceIO;

/// <summary>
/// Creates an IOLib over the given Windows API wrappers; a wrapper left out is the native one.
/// </summary>
public static class IOLibFactory
{
    public static IIOLib Create(ILogger logger, IKernel32? kernel32 = null, IHidSdi? hidSdi = null, IHidP? hidP = null, ICfgMgr32? cfgMgr32 = null)
    {
        kernel32 ??= new Kernel32Wrapper();
        cfgMgr32 ??= new CfgMgr32Wrapper();
        var deviceQueries = new DeviceQueries(cfgMgr32);
        var hidInfoFactory = new HidInfoFactory(kernel32, hidSdi ?? new HidSdiWrapper(), hidP ?? new HidPWrapper(),
            new EventWaitHandleFactory(), new TimeUtils(kernel32), new NoopHidInfoTestUtils());
        return new IOLib(new DeviceFilter(), deviceQueries, hidInfoFactory, logger, new NotificationMonitor(cfgMgr32, deviceQueries));
    }
}
