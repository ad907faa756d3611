using System;
using System.Threading;
using System.Collections.Generic;

using GG.Interop.Services.PowerEvents;
using GG.Interop.Services.WindowManagement;
using GG.Interop.Services.WindowsAPI;
using WPPowerprofLib = GG.Interop.Services.WindowsAPI.Powerprof;
using GG.Interop.Services.WindowsUtility;
using WPUser32Lib = GG.Interop.Services.WindowsAPI.User32;
using SteelSeries.GG.Logging;
using GG.Models.PowerEvents;

namespace GG.Services.PowerEvents;

/// <summary>
/// Contains information about a power event to pass to event handlers.
/// </summary>
public sealed class PowerEventArgs : EventArgs
{
  public PowerEventType EventType { get; }

  public PowerEventArgs(PowerEventType eventType)
  {
    EventType = eventType;
  }
}

/// <summary>
/// Reports suspend and resume through a callback registration, and reports lid, display and
/// away-mode changes through a hidden window that receives WM_POWERBROADCAST.
/// </summary>
public class PowerEventsService : IPowerEventsService
{
  private readonly ILogger _logger;
  private readonly IWindowsPowerManagement _win32PowerApi;
  private readonly IWindowManagementService _windowManagementService;
  private readonly IWindowsUtilityService _utilityService;
  private IntPtr _handle;

  // Referenced as a field to prevent possible garbage collection
  private readonly WPUser32Lib.WndProc _wndProcDelegate;
  /// <summary>
  /// Native code holds this callback, so the field keeps the delegate alive for as long as the
  /// registration lasts.
  /// </summary>
  private readonly WPPowerprofLib.DEVICE_NOTIFY_CALLBACK_ROUTINE _deviceNotifyCallbackRoutineDelegate;
  private IntPtr _sleepRegistrationHandle = IntPtr.Zero;

  // Power setting GUIDs: https://learn.microsoft.com/en-us/windows/win32/power/power-setting-guids
  private static readonly Guid s_guidLidSwitchStateChange = new Guid("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3"); // event when lid state changes
  private static readonly Guid s_guidConsoleDisplayState = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47"); // event when monitor state changes
  private static readonly Guid s_guidSystemAwayMode = new Guid("98A7F580-01F7-48AA-9C0F-44352C29E5C0"); // event when processes are in a low power state meant to mimic sleep - https://learn.microsoft.com/en-us/windows/win32/power/away-mode
  private readonly List<IntPtr> _powerSettingRegistrationHandles = new List<IntPtr>();

  // Thread for message pump
  private readonly Thread _messageThread;
  private bool _disposed = false;
  private readonly AutoResetEvent _windowReady = new AutoResetEvent(false);

  public event EventHandler<PowerEventArgs> SleepEvent;
  public event EventHandler<PowerEventArgs> WakeEvent;
  public event EventHandler<PowerEventArgs> MonitorOffEvent;
  public event EventHandler<PowerEventArgs> MonitorOnEvent;
  public event EventHandler<PowerEventArgs> LidClosedEvent;
  public event EventHandler<PowerEventArgs> LidOpenedEvent;
  public event EventHandler<PowerEventArgs> EnterAwayModeEvent;
  public event EventHandler<PowerEventArgs> LeaveAwayModeEvent;
  public bool IsAway { get; private set; } = false;
  /// <summary>
  /// These start as open and on, so the first report of the same state raises no event. A first
  /// "closed" or "off" report does raise one.
  /// </summary>
  public bool IsLidOpen { get; private set; } = true;
  public bool IsMonitorOn { get; private set; } = true;

  public PowerEventsService(ILogger logger, IWindowsPowerManagement win32PowerApi, IWindowManagementService windowManagementService, IWindowsUtilityService windowsUtilityService)
  {
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    _win32PowerApi = win32PowerApi ?? throw new ArgumentNullException(nameof(win32PowerApi));
    _windowManagementService = windowManagementService ?? throw new ArgumentNullException(nameof(windowManagementService));
    _utilityService = windowsUtilityService ?? throw new ArgumentNullException(nameof(windowsUtilityService));

    _wndProcDelegate = new WPUser32Lib.WndProc(WndProc);
    _deviceNotifyCallbackRoutineDelegate = new WPPowerprofLib.DEVICE_NOTIFY_CALLBACK_ROUTINE(DeviceNotifyCallbackRoutine);
    _messageThread = new Thread(MessageThread)
    {
      IsBackground = true,
      Name = "PowerEventsMessageThread"
    };
    // The window must be created on the thread that pumps its messages, so it is created on this
    // dedicated background thread.
    _messageThread.Start();
    // Wait until the window and message loop are ready before subscribing to power events
    _windowReady.WaitOne();
    // Runs after WaitOne, so _handle has been assigned by the message thread.
    SubscribeToPowerEvents();
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    // The flag is set before cleanup, so a failed cleanup is never retried.
    if (_disposed) return;
    _disposed = true;

    _logger.Debug("Disposing PowerEventsService.");
    try
    {
      // This also posts WM_CLOSE, which is what lets the Join below succeed.
      UnsubscribeFromPowerEvents();
      if (disposing && _messageThread != null && _messageThread.IsAlive)
      {
        // Wait for the message thread to finish, but don't block forever
        if (!_messageThread.Join(TimeSpan.FromSeconds(5)))
        {
          _logger.Debug("PowerEventsService message thread did not exit within timeout.");
        }
      }
    }
    catch (Exception ex)
    {
      _logger.Debug($"Exception during PowerEventsService.Dispose: {ex}");
    }
  }

  /// <summary>
  /// Handles console display state change events.
  /// </summary>
  /// <param name="powerSettingData">Power broadcast setting data.</param>
  /// <returns>True if this is a console display state change event, false otherwise.</returns>
  private bool HandleConsoleDisplayStateChange(WPPowerprofLib.PowerBroadcastSetting powerSettingData)
  {
    if (powerSettingData.PowerSetting != s_guidConsoleDisplayState) return false;
    // note display state values - https://learn.microsoft.com/en-us/windows/win32/power/display-required
    var settingValue = powerSettingData.Data == 0 ? PowerEventType.MonitorOff : PowerEventType.MonitorOn;
    onPowerEvent(settingValue);
    return true;
  }

  /// <summary>
  /// Handles lid state change events.
  /// </summary>
  /// <param name="powerSettingData">Power broadcast setting data.</param>
  /// <returns>True if this is a lid state change event, false otherwise.</returns>
  private bool HandleLidStateChange(WPPowerprofLib.PowerBroadcastSetting powerSettingData)
  {
    if (powerSettingData.PowerSetting != s_guidLidSwitchStateChange) return false;
    // note lid switch values - https://learn.microsoft.com/en-us/windows-hardware/drivers/audio/lid-state
    var settingValue = powerSettingData.Data == 0 ? PowerEventType.LidClosed : PowerEventType.LidOpened;
    onPowerEvent(settingValue);
    return true;
  }

  /// <summary>
  /// Handles system away mode change events.
  /// </summary>
  /// <param name="powerSettingData">Power broadcast setting data.</param>
  /// <returns>True if this is a system away mode change event, false otherwise.</returns>
  private bool HandleAwayStateChange(WPPowerprofLib.PowerBroadcastSetting powerSettingData)
  {
    if (powerSettingData.PowerSetting != s_guidSystemAwayMode) return false;
    // note away mode values - https://learn.microsoft.com/en-us/windows/win32/power/away-mode
    var settingValue = powerSettingData.Data == 0 ? PowerEventType.LeaveAwayMode : PowerEventType.EnterAwayMode;
    onPowerEvent(settingValue);
    return true;
  }

  /// <summary>
  /// Base event handler for power event changes.
  /// </summary>
  /// <param name="powerEvent"></param>
  private void onPowerEvent(PowerEventType powerEvent)
  {
    // Events fire only on a state transition, so repeated notifications of the same state are
    // swallowed.
    switch (powerEvent)
    {
      case PowerEventType.LidClosed:
        if (IsLidOpen)
        {
          IsLidOpen = false;
          LidClosedEvent?.Invoke(this, new PowerEventArgs(PowerEventType.LidClosed));
        }
        break;
      case PowerEventType.LidOpened:
        if (IsLidOpen == false)
        {
          IsLidOpen = true;
          LidOpenedEvent?.Invoke(this, new PowerEventArgs(PowerEventType.LidOpened));
        }
        break;
      case PowerEventType.MonitorOff:
        if (IsMonitorOn)
        {
          IsMonitorOn = false;
          MonitorOffEvent?.Invoke(this, new PowerEventArgs(PowerEventType.MonitorOff));
        }
        break;
      case PowerEventType.MonitorOn:
        if (IsMonitorOn == false)
        {
          IsMonitorOn = true;
          MonitorOnEvent?.Invoke(this, new PowerEventArgs(PowerEventType.MonitorOn));
        }
        break;
      case PowerEventType.LeaveAwayMode:
        if (IsAway)
        {
          IsAway = false;
          LeaveAwayModeEvent?.Invoke(this, new PowerEventArgs(PowerEventType.LeaveAwayMode));
        }
        break;
      case PowerEventType.EnterAwayMode:
        if (IsAway == false)
        {
          IsAway = true;
          EnterAwayModeEvent?.Invoke(this, new PowerEventArgs(PowerEventType.EnterAwayMode));
        }
        break;
    }
  }

  private IntPtr WndProc(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam)
  {
    switch(msg)
    {
      // WM_CLOSE  0x0010 / WM_DESTROY 0x0002
      case 0x0010:
      case 0x0002:
        _logger.Debug("Closing PowerEvents message loop.");
        // Makes GetMessage return 0 and ends MessageThread. WM_CLOSE is not passed to
        // DefWindowProc here, so the window is not destroyed.
        _windowManagementService.PostQuitMessage(0);
        break;

      case 0x0218: // WM_POWERBROADCAST
        if (wParam.ToUInt32() == 0x8013) // PBT_POWERSETTINGCHANGE
        {
          var powerSettingData = _win32PowerApi.PtrToPowerBroadcastSetting(lParam);

          // Return early if one of the handlers processes the event.
          if (HandleConsoleDisplayStateChange(powerSettingData)
            || HandleLidStateChange(powerSettingData)
            || HandleAwayStateChange(powerSettingData))
          return (IntPtr)0;
        }
        // Other power broadcasts and unmatched settings fall through and return zero without
        // calling DefWindowProc.
        break;

      default:
        return _windowManagementService.DefWindowProcW(hWnd, msg, wParam, lParam);
    }

    return IntPtr.Zero;
  }

  private void MessageThread()
  {
    _handle = _windowManagementService.RegisterAndCreateWindow(_wndProcDelegate, "SteelSeriesGGEZPowerEvents");
    // Signal that the window is ready before entering the message loop
    _windowReady.Set();

    WPUser32Lib.Msg msg;
    while (true)
    {
      int result = _windowManagementService.GetMessage(out msg, default, 0, 0);
      // If GetMessage returns 0 or -1, exit the loop
      if (result <= 0) break;

      _windowManagementService.TranslateMessage(ref msg);
      _windowManagementService.DispatchMessageW(ref msg);
    }
  }

  private void SubscribeToPowerEvents()
  {
    // Suspend and resume go through the callback registration, not the window, so they still work
    // even when window creation fails.
    var sleepResult = _win32PowerApi.PowerRegisterSuspendResumeNotification(0x2, _deviceNotifyCallbackRoutineDelegate, IntPtr.Zero, out _sleepRegistrationHandle);
    if (sleepResult != 0)
    {
      _logger.Error($"PowerRegisterSuspendResumeNotification failed with error code: {sleepResult}");
    }
    else
    {
      _logger.Debug("PowerRegisterSuspendResumeNotification successfully registered for suspend/resume notifications.");
    }

    if (_handle == IntPtr.Zero)
    {
      _logger.Debug("Window handle not available when attempting to register power setting notifications.");
      // Without a window, only sleep and wake are reported.
      return;
    }

    // Register to receive lid switch state change events
    RegisterPowerSettingNotificationHelper(s_guidLidSwitchStateChange);

    // Register to receive console display state events
    RegisterPowerSettingNotificationHelper(s_guidConsoleDisplayState);

    // Register to receive system away mode events
    RegisterPowerSettingNotificationHelper(s_guidSystemAwayMode);
  }

  private void RegisterPowerSettingNotificationHelper(Guid eventGuid)
  {
    IntPtr registrationHandle = _win32PowerApi.RegisterPowerSettingNotification(_handle, in eventGuid, (int)WPUser32Lib.RegisterPowerSettingNotificationFlags.DEVICE_NOTIFY_WINDOW_HANDLE);
    if (registrationHandle == IntPtr.Zero)
    {
      int error = _utilityService.GetLastWin32Error();
      _logger.Error($"RegisterPowerSettingNotification failed with error code: {error}");
    }
    else
    {
      // Only successful handles are kept, so unsubscribing never sees a zero handle from this
      // path.
      _powerSettingRegistrationHandles.Add(registrationHandle);
    }
  }

  private void UnsubscribeFromPowerEvents()
  {
    if (_sleepRegistrationHandle != IntPtr.Zero)
    {
      _win32PowerApi.PowerUnregisterSuspendResumeNotification(_sleepRegistrationHandle);
      _logger.Debug("Unregistered from suspend/resume notifications.");
      _sleepRegistrationHandle = IntPtr.Zero;
    }

    foreach (var registrationHandle in _powerSettingRegistrationHandles)
    {
      try
      {
        if (registrationHandle != IntPtr.Zero && _win32PowerApi.UnregisterPowerSettingNotification(registrationHandle))
        {
          _logger.Debug($"Unregistered power setting notification handle: {registrationHandle}");
        }
        else
        {
          // This branch covers both zero handles and failed unregister calls.
          int error = _utilityService.GetLastWin32Error();
          _logger.Error($"UnregisterPowerSettingNotification failed with error code: {error} for handle: {registrationHandle}");
        }
      }
      catch (Exception ex)
      {
        _logger.Debug($"Exception while unregistering power setting handle {registrationHandle}: {ex}");
      }
    }
    _powerSettingRegistrationHandles.Clear();

    // Post a message to break the message loop
    _windowManagementService.PostMessageW(_handle, 0x10 /* WM_CLOSE */, 0, 0);
  }

  /// <summary>
  /// Runs on a system thread, not the message thread, so Sleep and Wake handlers run concurrently
  /// with window events. The callback always returns 0.
  /// </summary>
  private uint DeviceNotifyCallbackRoutine(IntPtr context, uint type, IntPtr setting)
  {
    switch (type)
    {
      case 0x4: // PBT_APMSUSPEND
        SleepEvent?.Invoke(this, new PowerEventArgs(PowerEventType.Sleep));
        break;
      case 0x12: // PBT_APMRESUMESUSPEND
        WakeEvent?.Invoke(this, new PowerEventArgs(PowerEventType.Wake));
        break;
      case 0x7: // PBT_APMPOWERSTATUSCHANGE
        // this is sent whenever the power/scheme changes... we might need to eventually add handlers for this, but it's not needed right now and would spam the logs.
        break;
      default:
        _logger.Debug($"Received power event type: {type}");
        break;
    }
    return 0;
  }
}
