/*
 * Keeps one Process per sub-app name in a lock-guarded dictionary, and each sub-app's enabled flag
 * in the database. EnableSubApp and DisableSubApp write that flag first, then start or kill the
 * process. A process's Exited handler removes its entry and broadcasts a shutdown message to all
 * groups. For old GG, the handler also raises the not-running event, while a sub-app-ready message
 * seen on the event manager raises the running one. Dispose kills whatever still runs without
 * reporting those exits.
 */
using System.Diagnostics;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;
using GG.Models.Certificate;
using GG.Models.WebSocket.Events;
using GG.Services.ApplicationConfiguration;
using GG.Services.Certificate;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using GG.Services.Utilities;
using SteelSeries.GG.Logging;

namespace GG.Services.SubApps;

/// <summary>
/// Runs the sub-apps of the sub_apps table as processes: `<InstallPath>/<executable_name>` with the given arguments,
/// started only once its first-party signature is verified (off Windows, through the .NET host: `dotnet <file> <args>`).
/// Old GG counts as running once its process has started and it has sent its sub-app-ready event, until its process
/// exits.
/// </summary>
public class SubAppsService : ISubAppsService, IOldGGStateProvider, IDisposable
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;
    private readonly IApplicationConfigurationService _applicationConfigurationService;
    private readonly IEventManagerService _eventManagerService;
    private readonly ICertificateVerificationService _certificateVerificationService;
    private readonly ILogger _logger;
    /// <summary>
    /// Maps each name to the last process started for it. Entries are removed on exit, but
    /// HasExited is still checked because the Exited handler may not have run yet.
    /// </summary>
    private readonly Dictionary<string, Process> _processes = new();
    /// <summary>
    /// Guards _processes, since Exited handlers run on thread-pool threads alongside calls from the
    /// service's callers.
    /// </summary>
    private readonly Lock _processesLock = new();

    public event EventHandler<OldGGRunningStateChangedEventArgs>? OldGGRunningStateChanged;

    public SubAppsService(
        IDbContextScopeFactory dbContextScopeFactory,
        IApplicationConfigurationService applicationConfigurationService,
        IEventManagerService eventManagerService,
        ICertificateVerificationService certificateVerificationService,
        ILogger logger)
    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
        _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _certificateVerificationService = certificateVerificationService ?? throw new ArgumentNullException(nameof(certificateVerificationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Watches every message sent through the event manager for old GG's sub-app-ready event.
        _eventManagerService.MessageSent += HandleMessageSentEvent;
    }

    /// <summary>
    /// Starts every enabled sub-app marked auto_start; old GG gets the given arguments.
    /// </summary>
    public void StartAutoStartSubApps(string[] oldGGArgs)
    {
        List<SubApp> subApps;
        // The list is materialized with ToList inside the scope, so no query runs after the scope
        // is disposed.
        using (var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable))
        {
            subApps = scope.DbContexts.Get<IGGDbContext>().SubApps.Where(s => s.AutoStart && s.IsEnabled).ToList();
        }

        foreach (var subApp in subApps)
        {
            try
            {
                // Only old GG gets the caller's arguments, and the rest start with none. An
                // exception from one sub-app, such as an unknown name, is logged and the loop
                // moves on.
                EnableSubApp(subApp.Name, subApp.Name == Constants.SubApps.OLD_GG ? oldGGArgs : []);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"could not start sub-app {subApp.Name}");
            }
        }
    }

    public SubApp GetSubApp(string subAppName)
    {
        using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
        // Throws KeyNotFoundException rather than returning null for a name that is not in the
        // table.
        return scope.DbContexts.Get<IGGDbContext>().SubApps.FirstOrDefault(s => s.Name == subAppName)
               ?? throw new KeyNotFoundException($"unknown sub-app {subAppName}");
    }

    public bool IsSubAppRunning(string subAppName)
    {
        using (_processesLock.EnterScope())
        {
            // An entry whose process has exited but not yet been removed counts as not running.
            return _processes.TryGetValue(subAppName, out var process) && !process.HasExited;
        }
    }

    /// <summary>
    /// Marks the sub-app enabled and starts its process unless it already runs; a sub-app whose file is missing or not
    /// first-party signed is not started, and the status is logged.
    /// </summary>
    public void EnableSubApp(string subAppName, string[] args)
    {
        // Written before the running check, so the flag is set even when the process already runs
        // or then fails verification.
        var subApp = SetEnabled(subAppName, true);

        using (_processesLock.EnterScope())
        {
            // Already running: no second process is started and no starting message is sent.
            if (_processes.TryGetValue(subAppName, out var running) && !running.HasExited)
            {
                return;
            }

            var path = Path.Combine(_applicationConfigurationService.InstallPath, subApp.ExecutableName);
            // With args ["-a"], Windows runs the path directly with ["-a"], while elsewhere
            // "dotnet" runs with [path, "-a"], so the path becomes the host's first argument.
            var startInfo = new ProcessStartInfo(OperatingSystem.IsWindows() ? path : "dotnet", OperatingSystem.IsWindows() ? args : [path, .. args])
            {
                UseShellExecute = false,
                WorkingDirectory = _applicationConfigurationService.InstallPath
            };
            // EnableRaisingEvents is needed for Exited to fire, and the handler is attached before
            // the start so an immediate exit is not missed.
            var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            process.Exited += (_, _) => OnSubAppExited(subAppName, process);
            // The verification service checks the file and starts the process through the adapter,
            // accepting no third-party certificate; process.Id is read only after Success.
            var status = _certificateVerificationService.VerifyExistenceAndCertificateAndExecuteProcess(path, AllowedThirdPartyCertificate.None, new ProcessAdapter(process));
            if (status != VerificationStatus.Success)
            {
                _logger.Error($"sub-app {subAppName} not started: {status}");
                return;
            }
            // Stored only after a successful start, replacing any entry for an exited process of
            // the same name.
            _processes[subAppName] = process;
            _logger.Information($"sub-app {subAppName} started, pid {process.Id}");
        }

        // Sent after the lock is released, and only when a new process was started.
        _eventManagerService.SendMessage(SubAppStartingMessage.Build(subAppName), ConnectionGroup.All);
    }

    /// <summary>
    /// Marks the sub-app disabled and ends its process; its exit is reported as for any exit.
    /// </summary>
    public void DisableSubApp(string subAppName)
    {
        // Throws for an unknown name before any process is touched.
        SetEnabled(subAppName, false);

        Process? process;
        // The lock covers only the lookup; Kill runs outside it, and the Exited handler that
        // follows takes the lock itself to remove the entry.
        using (_processesLock.EnterScope())
        {
            _processes.TryGetValue(subAppName, out process);
        }

        if (process is { HasExited: false })
        {
            process.Kill(entireProcessTree: true);
        }
    }

    private SubApp SetEnabled(string subAppName, bool isEnabled)
    {
        // A write scope in a serializable transaction, where SaveChanges commits the flag; the
        // returned entity is used after the scope closes only for its ExecutableName.
        using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
        var subApp = scope.DbContexts.Get<IGGDbContext>().SubApps.FirstOrDefault(s => s.Name == subAppName)
                     ?? throw new KeyNotFoundException($"unknown sub-app {subAppName}");
        subApp.IsEnabled = isEnabled;
        scope.SaveChanges();
        return subApp;
    }

    private void OnSubAppExited(string subAppName, Process process)
    {
        using (_processesLock.EnterScope())
        {
            // Removes the entry only if it is still this process, so a newer process started for
            // the same name keeps its entry.
            if (_processes.TryGetValue(subAppName, out var current) && current == process)
            {
                _processes.Remove(subAppName);
            }
        }

        _logger.Information($"sub-app {subAppName} exited with code {process.ExitCode}");
        _eventManagerService.SendMessage(SubAppShutdownMessage.Build(subAppName), ConnectionGroup.All);

        if (subAppName == Constants.SubApps.OLD_GG)
        {
            // Raised outside the lock, on the thread that ran the Exited event.
            OldGGRunningStateChanged?.Invoke(this, new OldGGRunningStateChangedEventArgs(false));
        }
    }

    private void HandleMessageSentEvent(object? sender, EventMessageSentEventArgs eventArgs)
    {
        // A sub-app-ready event from any sender counts, and the sub-app name is parsed from the
        // message data.
        if (eventArgs.Message.Event == SubAppReadyMessage.s_subAppReady
            && WebSocketParsing.GetSubAppName(eventArgs.Message.Data) == Constants.SubApps.OLD_GG)
        {
            OldGGRunningStateChanged?.Invoke(this, new OldGGRunningStateChangedEventArgs(true));
        }
    }

    /// <summary>
    /// The sub-apps are this process's children: they end with it.
    /// </summary>
    public void Dispose()
    {
        using (_processesLock.EnterScope())
        {
            foreach (var process in _processes.Values.Where(p => !p.HasExited))
            {
                // Turning off Exited first means disposing sends no shutdown messages and raises
                // no state change.
                process.EnableRaisingEvents = false;
                process.Kill(entireProcessTree: true);
            }
            _processes.Clear();
        }
        GC.SuppressFinalize(this);
    }
}
