using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using TelnoTix.Launcher.Core;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.Services;
using TelnoTix.Launcher.Stores;
using TelnoTix.Launcher.Utilities;
using TelnoTix.Launcher.ViewModels;

namespace TelnoTix.Launcher.Tests;

// One class: the launcher reads its settings from the process environment.
public class LauncherTests : IDisposable
{
    private const string Game = "#!/bin/sh\necho \"$@ $APP_DATA_PATH_3DAT\" > \"$APP_DATA_PATH_3DAT/ran.txt\"\nsleep 2\n";
    private readonly string _appData = Directory.CreateTempSubdirectory().FullName;
    private readonly UpdateServerStandIn _server = new();
    private readonly List<ViewModel> _views = new();
    private readonly Dispatcher _dispatcher = new();
    private string InstallPath => Path.Combine(_appData, "3dtelnotix");

    public LauncherTests()
    {
        Environment.SetEnvironmentVariable("APP_DATA_PATH", _appData);
        Environment.SetEnvironmentVariable("ENVIRONMENT", "Development");
        Environment.SetEnvironmentVariable("GG_SERVER_ADDRESS", _server.Address);
        // A new launcher process: its try count starts at zero.
        typeof(VerificationViewModel).GetField("_tryCount", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, 0);
        // App.OnStartup, up to the window.
        AppUtility.EnsureAppDataPath();
        AppUtility.LaunchOptions = AppUtility.ProcessLaunchArguments(["-mode", "\"3dtelnotix\""]);
        LegacyUtility.MigrateToNewFlow();
    }

    // App's container and MainWindowViewModel; AddApplicationDependencies is copied without MainWindow, whose type needs WPF.
    private INavigationService Start(string updateServer)
    {
        var services = new ServiceCollection();
        services.AddApplicationLogging();
        services.AddHttpServices();
        // The update host is fixed in the code: the client it is given sends to the stand-in.
        services.AddHttpClient(nameof(IUpdateService)).AddHttpMessageHandler(() => new ToStandIn(updateServer));
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<UpdateStore>();
        services.AddTransient<VerificationViewModel>();
        services.AddTransient<DownloadViewModel>();
        services.AddTransient<ProcessUpdateViewModel>();
        services.AddTransient<LaunchViewModel>();
        services.AddTransient<ErrorViewModel>();
        services.AddSingleton<Func<Type, ViewModel>>(provider => type => (ViewModel)provider.GetRequiredService(type));
        services.AddSingleton<MainWindowViewModel>();
        var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        var navigation = provider.GetRequiredService<INavigationService>();
        ((NavigationService)navigation).PropertyChanged += (_, _) => { lock (_views) _views.Add(navigation.CurrentView); };
        _dispatcher.Post(_ => provider.GetRequiredService<MainWindowViewModel>(), null);
        return navigation;
    }

    private static void Until(Func<bool> done)
    {
        for (var i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    // What the launched app wrote: its arguments and APP_DATA_PATH_3DAT.
    private string Ran => File.Exists(Path.Combine(InstallPath, "ran.txt")) ? File.ReadAllText(Path.Combine(InstallPath, "ran.txt")).Trim() : "";

    [Fact]
    public void UpdateIsDownloadedInstalledVerifiedAndLaunched()
    {
        Directory.CreateDirectory(Path.Combine(InstallPath, "data"));
        File.WriteAllText(Path.Combine(InstallPath, "data", "version.json"), "{\"version\":\"2.0.0\"}");
        File.WriteAllText(Path.Combine(InstallPath, "data", "keep.txt"), "kept");
        File.WriteAllText(Path.Combine(_appData, "3dtelnotix-development.args"), "-x 1");
        _server.Items.Add(("main", "1.2.3", "", "game.sh", UpdateServerStandIn.Zip(("version.json", "{\"version\":\"1.2.3\"}"), ("game.sh", Game))));
        _server.Items.Add(("data", "2.0.0", "data", "keep.txt", []));

        Start(_server.Address);

        Until(() => Ran != "" && _server.Events.Count == 3);
        Assert.Equal($"-x 1 {InstallPath}", Ran);
        Assert.Equal("kept", File.ReadAllText(Path.Combine(InstallPath, "data", "keep.txt")));
        Assert.Equal(100, _views.OfType<DownloadViewModel>().Single().DownloadProgress);
        Assert.Equal(["/api/downloads/gg?mode=3dtelnotix&launcher=1.0.0.0", "/files/main.zip", "/api/downloads/gg?mode=3dtelnotix&launcher=1.0.0.0"],
            _server.Requests.Where(r => !r.StartsWith("/analytics")));
        // The events are posted without waiting for each other, so they may arrive in any order.
        Assert.Equal(["App Download Started", "App Downloaded", "App Started"], _server.Events.Select(e => e.Split('"')[3]).Order());
        Assert.IsType<LaunchViewModel>(_views.Last());
    }

    [Fact]
    public void NothingToUpdateGoesStraightToLaunch()
    {
        Directory.CreateDirectory(InstallPath);
        File.WriteAllText(Path.Combine(InstallPath, "version.json"), "{\"version\":\"1.2.3\"}");
        File.WriteAllText(Path.Combine(InstallPath, "game.sh"), Game);
        File.SetUnixFileMode(Path.Combine(InstallPath, "game.sh"), (UnixFileMode)0x1ED);
        _server.Items.Add(("main", "1.2.3", "", "game.sh", []));

        Start(_server.Address);

        Until(() => Ran != "");
        Assert.Equal([typeof(VerificationViewModel), typeof(LaunchViewModel)], _views.Select(v => v.GetType()));
    }

    [Theory]
    [InlineData("server down")]
    [InlineData("broken zip")]
    [InlineData("missing executable")]
    [InlineData("unsigned in Production")]
    [InlineData("download refused")]
    [InlineData("installed app not executable")]
    public void FailingStepShowsTheErrorView(string failure)
    {
        // Production alone checks the installed app's signature; the app in the zip is not signed.
        if (failure == "unsigned in Production")
            Environment.SetEnvironmentVariable("ENVIRONMENT", "Production");
        if (failure == "download refused")
            _server.FilesStatus = 403;
        // Installed and up to date, but written without the execute bit: starting it fails.
        if (failure == "installed app not executable")
        {
            Directory.CreateDirectory(InstallPath);
            File.WriteAllText(Path.Combine(InstallPath, "version.json"), "{\"version\":\"1.2.3\"}");
            File.WriteAllText(Path.Combine(InstallPath, "game.sh"), Game);
        }
        _server.Items.Add(("main", "1.2.3", "", "game.sh", failure switch
        {
            "broken zip" => "not a zip"u8.ToArray(),
            "download refused" => "Forbidden"u8.ToArray(),
            "missing executable" => UpdateServerStandIn.Zip(("version.json", "{\"version\":\"1.2.3\"}")),
            _ => UpdateServerStandIn.Zip(("version.json", "{\"version\":\"1.2.3\"}"), ("game.sh", Game)),
        }));

        var navigation = Start(failure == "server down" ? $"http://127.0.0.1:{UpdateServerStandIn.FreePort()}/" : _server.Address);

        Until(() => navigation.CurrentView is ErrorViewModel);
        Thread.Sleep(500); // time for a close or a next view that would follow the error
        // The error view stays: the launcher is not closed, and a refused download is not installed.
        Assert.False(_dispatcher.Closed);
        if (failure == "download refused")
            lock (_views) Assert.DoesNotContain(_views, v => v is ProcessUpdateViewModel);
        Assert.Equal("", Ran);
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_appData, true);
    }

    private sealed class ToStandIn(string address) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(new Uri(address), request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }

    // Runs the view models' continuations as WPF's dispatcher does; there the window's close, which needs WPF, fails, ends and is noted.
    private sealed class Dispatcher : SynchronizationContext
    {
        public bool Closed { get; private set; }

        public override void Post(SendOrPostCallback callback, object? state) => ThreadPool.QueueUserWorkItem(_ =>
        {
            SetSynchronizationContext(this);
            try { callback(state); }
            catch (FileNotFoundException e) when (e.FileName!.StartsWith("PresentationFramework")) { Closed = true; }
        });
    }
}
