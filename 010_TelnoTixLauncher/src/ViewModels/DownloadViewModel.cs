/*
 * Downloads every update the UpdateStore marks as required, one at a time, into a newly created
 * temp folder, then moves on to the process-update view. Download progress is pushed through bound
 * properties: a per-item counter text, a percentage and sizes in MiB. Each finished zip path is
 * written back onto its UpdateItem so later steps can locate it. Analytics events bracket each
 * file, and any exception is logged and sends the user to the error view.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TelnoTix.Launcher.Analytics;
using TelnoTix.Launcher.MVVM;
using TelnoTix.Launcher.Services;
using TelnoTix.Launcher.Stores;
using TelnoTix.Launcher.Utilities;
using TelnoTix.Launcher.WebRequest;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;

namespace TelnoTix.Launcher.ViewModels;

public class DownloadViewModel : Core.ViewModel
{
	#region Fields

	private INavigationService _navigationService = null!;
	private readonly ILogger<DownloadViewModel> _logger;
	private readonly UpdateStore _updateStore;
	private readonly IDownloadService _downloadService;
	private readonly IAnalyticsService _analyticsService;
	private string _downloadProgressText = null!;
	private double _downloadProgress;
	private long _currentDownloadedBytes;
	private long _totalDownloadSize;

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

	public RelayCommand CloseAppCommand => new(
		_ => AppUtility.CloseApplication(),
		_ => AppUtility.CanCloseApplication());

	public string DownloadProgressText
	{
		get => _downloadProgressText;
		set
		{
			if (value == _downloadProgressText) return;
			_downloadProgressText = value;
			OnPropertyChanged();
		}
	}

	public double DownloadProgress
	{
		get => _downloadProgress;
		set
		{
			_downloadProgress = value;
			OnPropertyChanged();
		}
	}

	public long CurrentDownloadedBytes
	{
		get => _currentDownloadedBytes;
		set
		{
			if (value == _currentDownloadedBytes) return;
			_currentDownloadedBytes = value;
			OnPropertyChanged();
		}
	}

	public long TotalDownloadSize
	{
		get => _totalDownloadSize;
		set
		{
			if (value == _totalDownloadSize) return;
			_totalDownloadSize = value;
			OnPropertyChanged();
		}
	}

	#endregion

	public DownloadViewModel(
		ILogger<DownloadViewModel> logger,
		UpdateStore updateStore,
		IDownloadService downloadService,
		IAnalyticsService analyticsService,
		INavigationService navigationService)
	{
		_logger = logger;
		_updateStore = updateStore;
		_downloadService = downloadService;
		_analyticsService = analyticsService;
		NavigationService = navigationService;
		
		// Process is async void and starts from the constructor, which returns at its first await;
		// its own try/catch is what handles failures, since nothing can await it.
		Process();
	}

	private async void Process()
	{
		try
		{
			// When no update is required, the download step is skipped and navigation goes
			// straight to the next view.
			if (_updateStore.UpdateRequired) await DownloadUpdatesAsync();
			ChangeToNextView();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "An error occurred during the download process.");
			NavigationService.NavigateTo<ErrorViewModel>();
		}
	}

	private async Task DownloadUpdatesAsync()
	{
		var tempFolderPath = FileUtility.CreateTempFolder();
		// A list snapshot keeps the count and indexing stable for the loop below.
		var downloadItems = _updateStore.UpdateRequiredItems.ToList();
		var totalDownloadItems = downloadItems.Count;

		for (var i = 0; i < totalDownloadItems; i++)
		{
			var updateItem = downloadItems[i];
			// The counter is 1-based: the second of three items shows "(2/3)".
			DownloadProgressText =
				$"Updating {AppUtility.FriendlyName}{AppUtility.GetEnvironmentText()} ({i + 1}/{totalDownloadItems})";

			await DownloadUpdateAsync(updateItem, tempFolderPath);
		}
	}

	private async Task DownloadUpdateAsync(UpdateItem updateItem, string tempFolderPath)
	{
		Guard.Against.Null(updateItem);
		Guard.Against.NullOrEmpty(tempFolderPath);

		SendLauncherEventAppDownloadStarted(updateItem);

		var downloadUri = new Uri(updateItem.Url);
		var destinationPath = Path.Combine(tempFolderPath, updateItem.Name + ".zip");

		// Progress callbacks update the bound properties while this download runs.
		await _downloadService.DownloadFileAsync(downloadUri, destinationPath, OnDownloadProgressChanged);

		// Set only after the download completes, so an item that failed keeps no path.
		updateItem.DownloadDestinationPath = destinationPath;

		SendLauncherEventAppDownloaded(updateItem);
	}

	private void OnDownloadProgressChanged(HttpProgress progress)
	{
		DownloadProgress = progress.ProgressPercentage;
		// Integer division by 1048576 (2^20) turns bytes into whole MiB, truncating: 5,000,000
		// bytes shows as 4.
		CurrentDownloadedBytes = progress.TotalBytesRead / 1048576L;
		TotalDownloadSize = progress.TotalDownloadSize / 1048576L;
	}

	private void ChangeToNextView()
	{
		// Reached after all downloads finish or when none were needed.
		NavigationService.NavigateTo<ProcessUpdateViewModel>();
	}
	
	private void SendLauncherEventAppDownloadStarted(UpdateItem updateItem)
	{
		var analyticsEvent = new LauncherEventAppDownloadStarted(updateItem.Name);
		// Not awaited, so the download does not wait for the event to be sent.
		_analyticsService.SendEventAsync(analyticsEvent);
	}

	private void SendLauncherEventAppDownloaded(UpdateItem updateItem)
	{
		var analyticsEvent = new LauncherEventAppDownloaded(updateItem.Name);
		_analyticsService.SendEventAsync(analyticsEvent);
	}
}
