/*
 * Builds a loopback-only web host and runs it. The startup order matters. Options and the logger
 * come first and are captured by later factory lambdas. Every service is registered as a singleton
 * and the host is built. The database is then created and event-subscribing services are resolved.
 * Loadouts and devices are initialized in a fixed order and the update check starts in the
 * background. Finally the websocket endpoint and controllers are mapped before app.Run blocks.
 * Callbacks on ApplicationStarted wait until the server is listening, and one on
 * ApplicationStopping disposes the sub-apps service.
 */
using System.IO.Abstractions;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using GG.API.Json;
using GG.Database;
using GG.Interop.Services.Crypto;
using GG.Interop.Services.ProcessManagement;
using GG.Interop.Services.Symlink;
using GG.Interop.Services.Version;
using GG.Interop.Services.VolumeManagement;
using GG.Interop.Services.WindowEvents;
using GG.Interop.Services.WindowManagement;
using GG.Interop.Services.WindowsUtility;
using GG.Interop.Services.WinVerify;
using GG.Models.ApplicationConfiguration;
using GG.Services.AppID;
using GG.Services.ApplicationConfiguration;
using GG.Services;
using GG.Services.AimTools.PerformanceCoach;
using GG.Services.Analytics;
using GG.Services.AppKeyStore;
using GG.Services.AppScanner;
using GG.Services.AppUpdate;
using GG.Services.AppUpdate.WindowsService;
using GG.Services.ApplicationSettings;
using GG.Services.AppsTray;
using GG.Services.AppWindowParser;
using GG.Services.Certificate;
using GG.Services.Configurations;
using GG.Services.ContentViewHistory;
using GG.Services.CoreProps;
using GG.Services.DeviceModuleLoader;
using GG.Services.DeviceModuleLoader.DeviceModuleDefaultSettingsService;
using GG.Services.DeviceModuleLoader.ModuleAcquisitionService;
using GG.Services.DeviceModuleLoader.ModuleInformationService;
using GG.Services.DeviceConnection;
using GG.Services.Devices;
using GG.Services.EventManager;
using GG.Services.ForegroundAppDetection;
using GG.Services.GenericProperties;
using GG.Services.GlobalDeviceSettings;
using GG.Services.HttpClients;
using GG.Services.KeyboardShortcuts;
using GG.Services.Loadouts;
using GG.Services.Locales;
using GG.Services.OSInfo;
using GG.Services.OnboardProfiles;
using GG.Services.OverlayNotification;
using GG.Services.PinnableTab;
using GG.Services.Socket;
using GG.Services.Socket.Adapters;
using GG.Services.Socket.Server;
using GG.Services.SubApps;
using GG.Services.Taskbar;
using GG.Services.Users;
using GG.Services.Utilities;
using HidDevice;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.EntityFrameworkCore;
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;
using SteelSeries.GG.Logging;

// The main program: the settings, the logger, the database, the services, the controllers and the
// websocket event bus, on loopback only.
var builder = WebApplication.CreateBuilder(args);
var options = builder.Configuration.Get<AppConfigOptions>() ?? new AppConfigOptions();
var configuration = new ApplicationConfigurationService(options);
// The folder is created up front because the devices and desktop files default to it;
// CreateDirectory does nothing when it already exists.
Directory.CreateDirectory(configuration.DataPath);
var logger = Logger.Create(configuration.LogsPath);

// Any listen address given is moved to the loopback address, keeping its scheme and port.
var urls = (builder.Configuration["urls"] ?? "http://127.0.0.1:5000").Split(';', StringSplitOptions.RemoveEmptyEntries);
builder.WebHost.UseUrls(urls.Select(url => BindingAddress.Parse(url)).Select(address => $"{address.Scheme}://127.0.0.1:{address.Port}").ToArray());

var services = builder.Services;
// The generic property converters are added before the NInt and NUInt ones; System.Text.Json uses
// the first registered converter that handles a type, so earlier ones take precedence.
services.AddControllers().AddApplicationPart(typeof(Program).Assembly).AddJsonOptions(json =>
{
    foreach (var converter in GenericPropertyJsonSerializerOptions.Create().Converters)
        json.JsonSerializerOptions.Converters.Add(converter);
    json.JsonSerializerOptions.Converters.Add(new NIntJsonConverter());
    json.JsonSerializerOptions.Converters.Add(new NUIntJsonConverter());
});

// The options, configuration and logger registered here are the same objects already used above,
// so startup code and services share them.
services.AddSingleton(options);
services.AddSingleton<IApplicationConfigurationService>(configuration);
services.AddSingleton<SteelSeries.GG.Logging.ILogger>(logger);
services.AddSingleton(TimeProvider.System);
services.AddSingleton<IFileSystem, FileSystem>();
// The factory runs on first resolution and reuses the configuration and logger captured from
// startup.
services.AddSingleton<IDbContextFactory>(provider => new DbContextFactory(configuration.DatabasePath, provider, logger));
services.AddSingleton<IDbContextScopeFactory, DbContextScopeFactory>();
// One connection manager is shared by the /ws endpoint and EventManagerService. That service
// registers its receive delegates in its constructor, so it relays client messages only once
// something resolves it.
services.AddSingleton<IWebSocketConnectionManager, WebSocketConnectionManager>();
services.AddSingleton<IEventManagerService, EventManagerService>();
services.AddSingleton(_ => new GenericPropertyRegistry(typeof(GenericPropertyRegistry).Assembly));
services.AddSingleton<IGenericPropertySettingsParser, GenericPropertySettingsParser>();
services.AddSingleton<IUserService, UserService>();
services.AddSingleton<IAppKeyStoreRepository, AppKeyStoreRepository>();
services.AddSingleton<IAppKeyStoreService, AppKeyStoreService>();
services.AddSingleton<IApplicationSettingsRepository, ApplicationSettingsRepository>();
services.AddSingleton<IApplicationSettingsService, ApplicationSettingsService>();
services.AddSingleton<IAppsTrayService, AppsTrayService>();
services.AddSingleton<IContentViewHistoryRepository, ContentViewHistoryRepository>();
services.AddSingleton<IContentViewHistoryService, ContentViewHistoryService>();
services.AddSingleton<IPinnableTabRepository, PinnableTabRepository>();
services.AddSingleton<IPinnableTabService, PinnableTabService>();
services.AddSingleton<IConfigurationRepository, ConfigurationRepository>();
services.AddSingleton<IConfigurationService, ConfigurationService>();
services.AddSingleton<ICorePropsService, CorePropsService>();

// Devices: the catalogue, the module loader and IOLib; off Windows, IOLib runs over the HID device
// stand-in, reading the devices file named by HidDevicesFile.
services.AddSingleton<IIOLib>(_ =>
{
    // On Windows the IOLib is created without the HID device objects passed in the other branch.
    if (OperatingSystem.IsWindows())
        return IOLibFactory.Create(logger);
    // The path comes from the HidDevicesFile setting when present, else hid-devices.json in the
    // data folder. One object is passed for all four parameters, so every IOLib role shares its
    // state.
    var standIn = new HidDeviceStandIn(builder.Configuration["HidDevicesFile"] ?? Path.Combine(configuration.DataPath, "hid-devices.json"));
    return IOLibFactory.Create(logger, standIn, standIn, standIn, standIn);
});
services.AddSingleton<IModuleInformationService, ModuleInformationService>();
services.AddSingleton<IModuleAcquisitionService, ModuleAcquisitionService>();
services.AddSingleton<IModuleLifecycleEventingService, ModuleLifecycleEventingService>();
services.AddSingleton<IDeviceModuleLocksRepository, DeviceModuleLocksRepository>();
services.AddSingleton<IDeviceModuleLoader, GG.Services.DeviceModuleLoader.DeviceModuleLoader>();
services.AddSingleton<IDeviceModuleDefaultSettingsService, DeviceModuleDefaultSettingsService>();
services.AddSingleton<IGlobalDeviceSettingsRepository, GlobalDeviceSettingsRepository>();
services.AddSingleton<IGlobalDeviceSettingsService, GlobalDeviceSettingsService>();
services.AddSingleton<IDeviceRepository, DeviceRepository>();
services.AddSingleton<IUserDeviceRepository, UserDeviceRepository>();
services.AddSingleton<IUserDeviceService, UserDeviceService>();
services.AddSingleton<IDeviceService, DeviceService>();
services.AddSingleton<IOnboardProfilesService, OnboardProfilesService>();

// Window information and foreground-app detection; off Windows, over the desktop stand-in reading the
// desktop file named by DesktopFile, and over /proc and the mounted volumes.
if (!OperatingSystem.IsWindows())
{
    // The object is registered once under its own type and both interfaces are mapped to it.
    // Registering each interface against the type directly would create two separate objects with
    // separate state.
    services.AddSingleton(_ => new DesktopStandIn(builder.Configuration["DesktopFile"] ?? Path.Combine(configuration.DataPath, "desktop.json")));
    services.AddSingleton<IWindowManagementService>(provider => provider.GetRequiredService<DesktopStandIn>());
    services.AddSingleton<IFocusWindowEventsService>(provider => provider.GetRequiredService<DesktopStandIn>());
    services.AddSingleton<IProcessManagementService, ProcessManagementStandIn>();
    services.AddSingleton<IWindowsUtilityService, WindowsUtilityStandIn>();
    services.AddSingleton<IVolumeManagementService, VolumeManagementStandIn>();
}
services.AddSingleton<IAppxInstallLocationService, AppxInstallLocationService>();
services.AddSingleton<IAppxVolumePathResolver, AppxVolumePathResolver>();
services.AddSingleton<IAppWindowParserService, AppWindowParserService>();
services.AddSingleton<IForegroundAppDetectionService, ForegroundAppDetectionService>();

// Sub-apps and their local servers (old GG, engine), reached by name at the addresses OldGGAddress and EngineAddress.
services.AddSingleton<IHttpClientRepository>(_ =>
{
    // Only settings with a non-empty value register a client. For an unset address, Resolve
    // returns null for that sub-app's name.
    var httpClients = new HttpClientRepository();
    foreach (var (name, setting) in new[] { (Constants.SubApps.OLD_GG, "OldGGAddress"), (Constants.SubApps.ENGINE, "EngineAddress") })
        if (builder.Configuration[setting] is { Length: > 0 } address)
            httpClients.RegisterHttpClient(name, new Uri(address), false);
    return httpClients;
});
// The same forwarding pattern applies here. The state-change event handler below and
// StartAutoStartSubApps act on the one SubAppsService instance.
services.AddSingleton<SubAppsService>();
services.AddSingleton<ISubAppsService>(provider => provider.GetRequiredService<SubAppsService>());
services.AddSingleton<IOldGGStateProvider>(provider => provider.GetRequiredService<SubAppsService>());
services.AddSingleton<IKeyboardShortcutsService, KeyboardShortcutsService>();
services.AddSingleton<ISegmentAnalyticsClientFactory, SegmentAnalyticsClientFactory>();
services.AddSingleton<IAnalyticsService, AnalyticsService>();
services.AddSingleton<IOverlayNotificationService, OverlayNotificationService>();
services.AddSingleton<ICultureProvider, CultureProvider>();
services.AddSingleton<ILocalesService, LocalesService>();
services.AddSingleton<ILoadoutsOverlayService, LoadoutsOverlayService>();
services.AddSingleton<IAppScannerService, AppScannerService>();
services.AddSingleton<IPerformanceCoachService, PerformanceCoachService>();

// App update and the sub-apps' start: the update server at UpdateServerAddress; off Windows, over the tray, OS version,
// signature, signer and symlink check stand-ins, and the sc.exe stand-in found under SYSTEMROOT.
if (!OperatingSystem.IsWindows())
{
    services.AddSingleton<ITaskbarService, TaskbarStandIn>();
    services.AddSingleton<IWindowsVersion, WindowsVersionStandIn>();
    services.AddSingleton<IWinVerifyService, WinVerifyStandIn>();
    services.AddSingleton<ICryptoService, CryptoStandIn>();
    services.AddSingleton<ISymlinkCheckService, SymlinkCheckStandIn>();
}
services.AddSingleton<IAppIDService, AppIDService>();
services.AddSingleton<IRemoteHttpClient, RemoteHttpClient>();
services.AddSingleton<IRuntimeInformationProvider, RuntimeInformationProvider>();
services.AddSingleton<IOSInfoService, OSInfoService>();
services.AddSingleton<IAppUpdateMetadataRepository, AppUpdateMetadataRepository>();
services.AddSingleton<IUpdateDownloadService, UpdateDownloadService>();
services.AddSingleton<IVerifySignatureService, VerifySignatureService>();
services.AddSingleton<ICertificateInfoService, CertificateInfoService>();
services.AddSingleton<ICertificateVerificationService, CertificateVerificationService>();
services.AddSingleton<ITaskbarNotificationClickService, TaskbarNotificationClickService>();
services.AddSingleton<IInjectableProcess, InjectableProcess>();
services.AddSingleton<IWindowsServiceLauncher, WindowsServiceLauncher>();
services.AddSingleton<IAppUpdateService, AppUpdateService>();

// Loadouts (QuickSet profiles), driven by the start and by the event bus.
services.AddSingleton<ILoadoutsRepository, LoadoutsRepository>();
services.AddSingleton<ILoadoutsService, LoadoutsService>();
services.AddSingleton<ILoadoutsAppDetectionService, LoadoutsAppDetectionService>();
services.AddSingleton<IDeviceConnectionService, DeviceConnectionService>();

// Registrations are fixed from here on; everything below resolves from the built provider.
var app = builder.Build();
var provider = app.Services;

// EnsureCreated builds the database and schema only when the database is absent and leaves an
// existing one untouched. The cast is needed because Database lives on DbContext, and the using
// disposes the context.
using (var context = (DbContext)provider.GetRequiredService<IDbContextFactory>().CreateDbContext<IGGDbContext>())
{
    context.Database.EnsureCreated();
}

// The services that listen to the event bus from their constructors.
provider.GetRequiredService<IAppsTrayService>();
// The returned instances are discarded; the container keeps each singleton alive, so the
// subscriptions made in their constructors persist.
provider.GetRequiredService<IPinnableTabService>();
provider.GetRequiredService<IForegroundAppDetectionService>();

// Sub-apps: the services that listen from their constructors or once initialized; the loadout overlays are registered
// with old GG each time it is ready; the auto-start sub-apps start once this server listens, since they connect to it.
provider.GetRequiredService<ILocalesService>();
provider.GetRequiredService<IAppScannerService>();
provider.GetRequiredService<IPerformanceCoachService>().Initialize();
// The handler runs each time old GG's running state changes. It registers the overlays only when
// the change is to running, so a stop does nothing.
provider.GetRequiredService<IOldGGStateProvider>().OldGGRunningStateChanged += (_, e) =>
{
    // The catch keeps a failed registration from propagating into the code raising the event,
    // logging it as a warning instead.
    try
    {
        if (e.IsRunning)
            provider.GetRequiredService<ILoadoutsOverlayService>().RegisterLoadoutsOverlays();
    }
    catch (Exception exception)
    {
        logger.Warning(exception, "Unable to register the loadout overlays with old GG");
    }
};
// ApplicationStarted fires after the server is listening, so the sub-apps started here can connect
// back at once.
app.Lifetime.ApplicationStarted.Register(() => provider.GetRequiredService<SubAppsService>().StartAutoStartSubApps(options.OldGGArgs));
// The service is resolved now, and its Dispose method is bound to that singleton for shutdown.
app.Lifetime.ApplicationStopping.Register(provider.GetRequiredService<SubAppsService>().Dispose);

// Loadouts: the Desktop profile and the first deploy, then the foreground-app and device-connected events.
provider.GetRequiredService<ILoadoutsService>().Initialize();
provider.GetRequiredService<ILoadoutsAppDetectionService>().Initialize();
provider.GetRequiredService<IDeviceConnectionService>().RegisterDeviceConnectedEvent();

// The onboard profiles service is resolved before the module loader's Initialize runs, so its
// constructor subscription is in place first. The catalogue sync precedes IOLib and module loader
// initialization.
var deviceService = provider.GetRequiredService<IDeviceService>();
// The onboard profiles service listens to the module loader from its constructor.
provider.GetRequiredService<IOnboardProfilesService>();
await deviceService.SyncDeviceCatalogFromManifest();
// The filter asks IOLib to include every SteelSeries device, not a chosen subset.
provider.GetRequiredService<IIOLib>().Initialize(new DeviceFilterParams { IncludeAllSteelSeriesDevices = true });
await provider.GetRequiredService<IDeviceModuleLoader>().Initialize();

// App update: tray clicks retry or install; the first check runs in the background.
using var appUpdateTaskbarClickHandler = ActivatorUtilities.CreateInstance<AppUpdateTaskbarClickHandler>(provider);
// The discard lets startup continue without waiting for the download and validation.
_ = Task.Run(() => provider.GetRequiredService<IAppUpdateService>().DownloadAndValidateUpdate());

// Other apps find this server through coreProps.json.
app.Lifetime.ApplicationStarted.Register(() =>
{
    var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault();
    if (address != null)
    {
        try
        {
            provider.GetRequiredService<ICorePropsService>().WriteGGAddress(new Uri(address).Authority);
        }
        catch (Exception e)
        {
            logger.Warning(e, "Unable to write the GG address to coreProps.json");
        }
    }
});

// The event bus: a client connects to /ws?group=service or /ws?group=frontend.
app.UseWebSockets();
app.Map("/ws", async (HttpContext context, IWebSocketConnectionManager connectionManager) =>
{
    // Any request that is not a websocket upgrade gets 400. So does one whose group is missing or
    // unparsable, or names another value such as All. Parsing ignores case, so "FRONTEND" passes,
    // and a numeric string passes only if its value is Service or Frontend.
    if (!context.WebSockets.IsWebSocketRequest
        || !Enum.TryParse(context.Request.Query["group"], true, out ConnectionGroup group)
        || group is not (ConnectionGroup.Service or ConnectionGroup.Frontend))
    {
        return Results.BadRequest();
    }

    // The id is how the manager tracks this client. EventManagerService passes it as skipClient,
    // so a client's message is not echoed back to it.
    var id = Guid.NewGuid();
    var closed = new TaskCompletionSource();
    using var socket = new WebSocketAdapter(await context.WebSockets.AcceptWebSocketAsync());
    using var connection = new WebSocketConnection(socket, closed, logger);
    connectionManager.AddConnection(id, connection, group);
    // The request stays open until the connection completes this task. The connection is removed
    // from the manager before the using declarations dispose the connection and then the socket.
    await closed.Task;
    connectionManager.RemoveConnection(id);
    // Nothing is written; the response was already taken over by the accepted websocket.
    return Results.Empty;
});
app.MapControllers();
// Run blocks until shutdown, at which point the ApplicationStopping callback disposes
// SubAppsService.
app.Run();

public partial class Program
{
}
