using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Tests.Api;

namespace GG.Tests.DeviceModules;

/// <summary>
/// The main program with the install folder that the device-module stand-in's build lays out (stubs/DeviceModule),
/// and a HID devices file, written while the program runs, that plugs and unplugs the stand-in mouse.
/// </summary>
public class DeviceModuleTests : IDisposable
{
    private static readonly Guid s_desktopProfile = Guid.NewGuid();
    private static readonly Guid s_fpsProfile = Guid.NewGuid();

    private readonly ApiHost _host = new(installPath: FindInstallFolder());

    public void Dispose() => _host.Dispose();

    private static string FindInstallFolder()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "GG.slnx")))
            folder = folder.Parent!;
        return Path.Combine(folder.FullName, "stubs", "DeviceModule", "bin", "install");
    }

    /// <summary>
    /// The mouse holds LED brightness 80 and active slot 2 (report 1), and profiles in slots 1 and 2 (reports 0x11
    /// and 0x12: the guid as text, then the name); slot 3 is empty. A headset that no module supports is beside it, and
    /// the second mouse, told apart by its serial, holds nothing.
    /// </summary>
    private void PlugIn(bool mouse = true, bool secondMouse = false)
    {
        static string Slot(byte reportId, Guid guid, string name) =>
            Convert.ToHexString([reportId, .. Encoding.ASCII.GetBytes(guid.ToString()), .. Encoding.UTF8.GetBytes(name)]);
        var devices = new List<object>
        {
            new { vendorId = "1038", productId = "12AA", usagePage = "FFC0", usage = "0001", interfaceNumber = 4,
                inputReportSize = 64, outputReportSize = 64, featureReportSize = 0, productName = "Unknown Headset" },
        };
        if (mouse)
        {
            devices.Add(new { vendorId = "1038", productId = "1836", usagePage = "FFC0", usage = "0001", interfaceNumber = 3,
                inputReportSize = 65, outputReportSize = 65, featureReportSize = 65, productName = "Stand-In Mouse",
                featureReports = new[] { "015002", Slot(0x11, s_desktopProfile, "Desktop"), Slot(0x12, s_fpsProfile, "FPS") } });
        }
        if (secondMouse)
        {
            devices.Add(new { vendorId = "1038", productId = "1836", usagePage = "FFC0", usage = "0001", interfaceNumber = 3,
                inputReportSize = 65, outputReportSize = 65, featureReportSize = 65, productName = "Stand-In Mouse", serial = "1" });
        }

        File.WriteAllText(Path.Combine(_host.DataPath, "hid-devices.json"), JsonSerializer.Serialize(devices));
    }

    private async Task<JsonElement[]> Devices(string route) =>
        (await _host.Client.GetFromJsonAsync<JsonElement>(route)).GetProperty("devices").EnumerateArray().ToArray();

    /// <summary>
    /// Waits up to five seconds for what the program does after an event.
    /// </summary>
    private static async Task Eventually(Func<Task<bool>> condition)
    {
        for (var tries = 0; !await condition(); tries++)
        {
            Assert.True(tries < 50, "the program did not get there within five seconds");
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task AnArrivingDeviceLoadsItsModuleAndIsListedConnected()
    {
        var service = await _host.Connect("service");
        PlugIn();

        var loaded = await service.Receive("EVENT_DEVICE_MODULE_LOADED");
        Assert.Equal("stand-in-mouse", loaded.GetProperty("moduleId").GetString());
        Assert.Equal(9001, loaded.GetProperty("engineId").GetInt32());
        await Eventually(async () => (await Devices("/v1/devices")).Length == 1);
        var device = (await Devices("/v1/devices")).Single();
        Assert.Equal("Stand-In Mouse", device.GetProperty("productName").GetString());
        Assert.True(device.GetProperty("connected").GetBoolean());
        Assert.True(device.GetProperty("firstPlugin").GetBoolean());
        Assert.NotEqual(default, device.GetProperty("firstConnectionTime").GetDateTimeOffset());
        Assert.Equal("stand-in-mouse", (await Devices("/v1/allDevices/connected")).Single().GetProperty("moduleName").GetString());

        // The global device settings the module lists in its defaults are stored as the device holds them.
        var scopes = (IDbContextScopeFactory)_host.Services.GetService(typeof(IDbContextScopeFactory))!;
        string? settings = null;
        await Eventually(() =>
        {
            using var scope = scopes.CreateReadOnly();
            settings = scope.DbContexts.Get<IGGDbContext>().GlobalDeviceSettings.SingleOrDefault(s => s.DeviceId == 9001)?.Settings;
            return Task.FromResult(settings != null);
        });
        Assert.Equal(80, JsonDocument.Parse(settings!).RootElement.GetProperty("led_brightness").GetProperty("value").GetInt32());

        // The headset matches no manifest entry: nothing is loaded for it, and the loader says so.
        var logs = Path.Combine(_host.DataPath, "logs");
        await Eventually(() => Task.FromResult(Directory.EnumerateFiles(logs).Any(file =>
        {
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd().Contains("No module found in manifest for VID=0x1038, PID=0x12AA");
        })));
    }

    [Fact]
    public async Task TheModulesOnboardProfilesBecomeConfigurations()
    {
        PlugIn();

        JsonElement[] configurations = [];
        await Eventually(async () =>
        {
            configurations = (await _host.Client.GetFromJsonAsync<JsonElement>("/v1/devices/9001/configurations"))
                .GetProperty("configurations").EnumerateArray().ToArray();
            return configurations.Length == 2;
        });
        var names = configurations.ToDictionary(c => c.GetProperty("id").GetString()!,
            c => c.GetProperty("settings").GetProperty("profileName").GetProperty("name").GetString());
        Assert.Equal("Desktop", names[s_desktopProfile.ToString()]);
        Assert.Equal("FPS", names[s_fpsProfile.ToString()]);
    }

    [Fact]
    public async Task RemovingTheDeviceUnloadsItsModule()
    {
        var service = await _host.Connect("service");
        PlugIn(secondMouse: true);
        await service.Receive("EVENT_DEVICE_MODULE_LOADED");
        await Eventually(async () => (await Devices("/v1/allDevices/connected")).Length == 1);

        // While another mouse that the module supports is connected, the module stays loaded.
        PlugIn();
        await Task.Delay(1000);
        Assert.Single(await Devices("/v1/allDevices/connected"));

        PlugIn(mouse: false);

        Assert.Equal("stand-in-mouse", (await service.Receive("EVENT_DEVICE_MODULE_UNLOADED")).GetProperty("moduleId").GetString());
        await Eventually(async () => (await Devices("/v1/allDevices/connected")).Length == 0);
        Assert.False((await Devices("/v1/devices")).Single().GetProperty("connected").GetBoolean());
    }
}
