/*
 * Runs registered shutdown callbacks in reverse order of registration, then closes the app windows
 * and schedules process exit after a fixed delay. Callers push named callbacks ahead of time. The
 * first Shutdown call marks the service as shutting down and runs each callback on the thread pool
 * with its own timeout. It then starts a background wait that ends in the exit action. Later
 * Shutdown calls return at once, so this sequence runs at most once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using GG.Interop.Services.WindowEvents;
using SteelSeries.GG.Logging;

namespace GG.Services.Shutdown;

public class ShutdownEvent
{
  public string Name { get; set; }
  public Action Callback { get; set; }
  public TimeSpan Timeout { get; set; }
}

/// <summary>
/// String reason codes passed to Shutdown; within this code the reason only appears in the log
/// line.
/// </summary>
public static class ShutdownReasons
{
  public static readonly string SIGNAL = "signal";
  public static readonly string TERMINATE = "terminate";
  public static readonly string API = "api";
  public static readonly string OLD_GG_TERMINATED = "oldGG_terminated";
  public static readonly string TASKBAR = "taskbar";
}

public class ShutdownStackService : IShutdownStackService
{
  private static readonly TimeSpan s_globalTimeout = TimeSpan.FromSeconds(20);
  private static readonly TimeSpan s_defaultCallbackTimeout = TimeSpan.FromSeconds(5);

  private readonly IWindowEventsService _windowEventsService;
  private readonly ILogger _logger;
  private readonly Stack<ShutdownEvent> _callbacks;
  private readonly Action _exit;
  private readonly TimeSpan _globalTimeout;
  private bool _isShuttingDown;
  private readonly object _shutdownLock = new object();

  public ShutdownStackService(IWindowEventsService windowEventsService, ILogger logger)
    : this(windowEventsService, logger, () => Environment.Exit(0), s_globalTimeout) { }

  /// <summary>
  /// The two-argument overload supplies Environment.Exit(0) and a 20-second delay; this overload
  /// lets both be replaced, for example with a no-op exit and a zero delay.
  /// </summary>
  public ShutdownStackService(IWindowEventsService windowEventsService, ILogger logger, Action exitFunc, TimeSpan globalTimeout)
  {
    _windowEventsService = windowEventsService;
    _logger = logger;
    _exit = exitFunc;
    _callbacks = new Stack<ShutdownEvent>();
    _globalTimeout = globalTimeout;
    _isShuttingDown = false;
  }

  public void Push(string name, Action callback)
  {
    PushWithTimeout(name, s_defaultCallbackTimeout, callback);
  }

  /// <summary>
  /// Enumerating a Stack yields the last pushed item first, so callbacks pushed as A, B, C run as
  /// C, B, A during Shutdown.
  /// </summary>
  public void PushWithTimeout(string name, TimeSpan timeout, Action callback)
  {
    _callbacks.Push(new ShutdownEvent
    {
      Name = name,
      Timeout = timeout,
      Callback = callback,
    });
  }

  public void Shutdown(string reason)
  {
    // The flag is checked and set under the lock so two concurrent Shutdown calls cannot both run
    // the callbacks; only the first one proceeds.
    lock (_shutdownLock)
    {
      if (_isShuttingDown)
      {
        return;
      }
      _isShuttingDown = true;
    }
    _logger.Information("Shutting down for: " + reason);

    foreach (var shutdownEvent in _callbacks)
    {
      if (shutdownEvent.Callback != null)
      {
        // Runs on the pool so a hung callback can be abandoned. A timed-out callback keeps running
        // in the background, and a callback that throws is logged; the remaining steps still run.
        var task = Task.Run(() => shutdownEvent.Callback());
        try
        {
          // Wait returns false once the timeout passes, so with the default 5 seconds, three hung
          // callbacks delay window closing by about 15 seconds. An exception thrown inside the
          // callback surfaces here wrapped in an AggregateException.
          if (task.Wait(shutdownEvent.Timeout))
          {
            _logger.Debug(string.Format(CultureInfo.InvariantCulture, "Shutdown handler {0} completed", shutdownEvent.Name));
          }
          else
          {
            _logger.Error(string.Format(CultureInfo.InvariantCulture, "Shutdown handler {0} timed out after {1} seconds", shutdownEvent.Name, shutdownEvent.Timeout.TotalSeconds));
          }
        }
        catch (AggregateException e)
        {
          _logger.Error(e, string.Format(CultureInfo.InvariantCulture, "Shutdown handler {0} failed", shutdownEvent.Name));
        }
      }
    }

    _logger.Debug("All shutdown handlers have been called");

    _windowEventsService.CloseAllAppWindows();

    // Shutdown returns without waiting for this. Kill sleeps for the global timeout and then calls
    // the exit action, so with the defaults the process exits about 20 seconds after the windows
    // are closed.
    Task.Run(() => Kill());
  }

  public bool IsShuttingDown()
  {
    return _isShuttingDown;
  }

  private void Kill()
  {
    _logger.Debug(string.Format(CultureInfo.InvariantCulture, "Waiting for {0} seconds before exiting", _globalTimeout.TotalSeconds));
    Task.Delay(_globalTimeout).Wait();

    _logger.Debug(string.Format(CultureInfo.InvariantCulture, "Timeout of {0} reached, exiting", _globalTimeout.TotalSeconds));
    _exit();
  }
}
