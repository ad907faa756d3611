/*
 * Starts the game and then closes the launcher. On construction it sets the launching text and,
 * after half a second, looks for the executable path stored in the UpdateStore. If a process with
 * the primary process name is already running, that process is reused; otherwise a new one is
 * started with the install path in its environment. Either way it is brought to the foreground and
 * a success event is sent. A missing executable or any exception leads to the error view instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using TelnoTix.Launcher.Analytics;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.Services;
using TelnoTix.Launcher.Stores;
using TelnoTix.Launcher.Utilities;
using Microsoft.Extensions.Logging;

namespace TelnoTix.Launcher.ViewModels;

public class LaunchViewModel : Core.ViewModel
{
	#region Fields

	private INavigationService _navigationService = null!;
	private string _launchApplicationText = null!;
	private readonly ILogger<LaunchViewModel> _logger;
	private readonly UpdateStore _updateStore;
	private readonly IAnalyticsService _analyticsService;

	#endregion

	#region Properties

	public INavigationService NavigationService
	{
		get => _navigationService;
		private set
		{
			_navigationService = value;
			OnPropertyChanged();
		}
	}

	public string LaunchApplicationText
	{
		get => _launchApplicationText;
		set
		{
			if (value == _launchApplicationText) return;
			_launchApplicationText = value;
			OnPropertyChanged();
		}
	}

	#endregion

	public LaunchViewModel(
		ILogger<LaunchViewModel> logger,
		UpdateStore updateStore,
		IAnalyticsService analyticsService,
		INavigationService navigationService)
	{
		_logger = logger;
		_updateStore = updateStore;
		_analyticsService = analyticsService;
		NavigationService = navigationService;
		// The text combines the friendly name and the environment suffix.
		LaunchApplicationText =
			$"Launching {AppUtility.FriendlyName}{AppUtility.GetEnvironmentText()}...";
		Process();
	}

	private async void Process()
	{
		// The launching text stays visible for at least half a second before the start attempt.
		await Task.Delay(TimeSpan.FromSeconds(0.5));
		// The launcher closes only once the game is started; after a failure the error view stays.
		if (StartApplication()) AppUtility.CloseApplication();
	}

	private bool StartApplication()
	{
		var executablePath = _updateStore.PrimaryExecutablePath;

		// Checked before looking for a running process, so a missing executable shows the error
		// view even if the game is already running.
		if (!File.Exists(executablePath))
		{
			NavigationService.NavigateTo<ErrorViewModel>();
			return false;
		}

		try
		{
			// A running instance is reused rather than starting a second one.
			if (!ProcessUtility.TryGetRunningProcessByName(_updateStore.PrimaryProcessName, out var process))
			{
				var processStartInfo = CreateProcessStartInfo(executablePath);
				// Environment variables on ProcessStartInfo apply only because UseShellExecute is
				// false below; with shell execute on, Process.Start would throw.
				processStartInfo.EnvironmentVariables["APP_DATA_PATH_3DAT"] = AppUtility.GameInstallPath;
				process = System.Diagnostics.Process.Start(processStartInfo);
			}
            // Process.Start can return null, in which case the foreground step is skipped but the
            // launch still counts as successful.
            if (process != null) process.BringToForeground();
			SendLauncherEventGameLaunchSucceeded();
			return true;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Failed to start game lobby.");
			SendLauncherEventGameLaunchFailed();
			NavigationService.NavigateTo<ErrorViewModel>();
			return false;
		}
	}

	private static ProcessStartInfo CreateProcessStartInfo(string executablePath)
	{
		// Outside production the extra launch arguments are forwarded to the game; in production
		// it gets none.
		return new ProcessStartInfo
		{
			FileName = executablePath,
			UseShellExecute = false,
			Arguments = AppUtility.IsProduction ? string.Empty : AppUtility.GetExtraLaunchArguments()
		};
	}
	
	private void SendLauncherEventGameLaunchSucceeded()
	{
		// Both events carry the mode from the parsed launch options.
		var analyticsEvent = new LauncherEventAppStarted(AppUtility.LaunchOptions.Mode);
		_analyticsService.SendEventAsync(analyticsEvent);
	}
	
	private void SendLauncherEventGameLaunchFailed()
	{
		var analyticsEvent = new LauncherEventAppStartFailed(AppUtility.LaunchOptions.Mode);
		_analyticsService.SendEventAsync(analyticsEvent);
	}
}
