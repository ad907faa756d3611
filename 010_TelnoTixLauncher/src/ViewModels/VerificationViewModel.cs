/*
 * Asks the update service for available items, stores them in the shared UpdateStore, and routes
 * to the download view if any item needs updating, or to the launch view otherwise. The work
 * starts from the constructor after a short render delay. Attempts are counted in a static field
 * shared by all instances. Any error, including a fourth attempt, cancels the token, is logged and
 * leads to the error view.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelnoTix.Launcher.Core;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.MVVM;
using TelnoTix.Launcher.Services;
using TelnoTix.Launcher.Stores;
using TelnoTix.Launcher.Utilities;
using Microsoft.Extensions.Logging;

namespace TelnoTix.Launcher.ViewModels
{
    public class VerificationViewModel : ViewModel, IDisposable
    {
        private readonly ILogger<VerificationViewModel> _logger;
        private readonly IUpdateService _updateService;
        private readonly UpdateStore _updateStore;
        private INavigationService _navigationService;

        public INavigationService NavigationService
        {
            get => _navigationService;
            private set
            {
                _navigationService = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand CloseAppCommand => new(o => AppUtility.CloseApplication(), o => AppUtility.CanCloseApplication());

        private readonly TimeSpan _minimumShowTime = TimeSpan.FromSeconds(1);
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        /// <summary>
        /// Being static, the count survives navigation: each new instance adds one, and the fourth
        /// verification in the process fails.
        /// </summary>
        private static int _tryCount;

        /// <summary>
        ///     This page will verify the build is still valid and handle deciding what to do from there.
        /// </summary>
        public VerificationViewModel(ILogger<VerificationViewModel> logger, IUpdateService updateService, UpdateStore updateStore, INavigationService navigationService)
        {
            _logger = logger;
            _updateService = updateService;
            _updateStore = updateStore;
            NavigationService = navigationService;
            // Fire-and-forget call: the constructor returns before verification finishes.
            Process();
        }

        private async void Process()
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(0.2), _cancellationTokenSource.Token); // Let page render first so we don't have a blank window.
                _tryCount++;
                if (_tryCount > 3)
                {
                    throw new Exception($"Verification process has already been attempted {_tryCount} times! Shutting down...");
                }

                await VerifyVersions();

                // Signatures are checked only when no item needs an update, which is the path that
                // goes straight to launching; otherwise the flow continues to downloading.
                if (_updateStore.UpdateRequired == false)
                {
                    ValidateExecutables();
                }

                ChangeToNextView();
            }
            catch (Exception e)
            {
                _cancellationTokenSource.Cancel();
                _logger.LogError(e, "An error occurred during the verification process.");
                NavigationService.NavigateTo<ErrorViewModel>();
            }
        }

        private async Task VerifyVersions()
        {
            var startTime = DateTimeOffset.UtcNow;
            // GetAvailableUpdatesAsync reports failure as null. Turning that into an exception
            // here sends Process to the error view.
            var availableUpdates = await _updateService.GetAvailableUpdatesAsync(_cancellationTokenSource.Token);
            if (availableUpdates == null)
            {
                throw new Exception("Failed to get available updates.");
            }

            AppUtility.FriendlyName = availableUpdates.FriendlyName;
            // This replaces the store's items, so a repeated verification does not pile up
            // duplicates.
            _updateStore.AddDownloadItems(availableUpdates.Downloads);

            await TaskUtility.DelayAtLeast(startTime, _minimumShowTime, _cancellationTokenSource.Token);
        }

        private void ValidateExecutables()
        {
            if (AppUtility.IsProduction)
            {
                // In production, every item, not just those needing an update, must report a
                // signed executable. A single unsigned item fails verification.
                if (_updateStore.UpdateItems.Any(x => x.IsExecutableSigned() == false))
                {
                    throw new Exception("One or more update items are not signed.");
                }
            }
        }

        private void ChangeToNextView()
        {
            if (_updateStore.UpdateRequired)
            {
                NavigationService.NavigateTo<DownloadViewModel>();
            }
            else
            {
                NavigationService.NavigateTo<LaunchViewModel>();
            }
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Dispose();
        }
    }
}
