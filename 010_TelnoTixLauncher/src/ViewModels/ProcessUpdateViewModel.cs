/*
 * Installs every item that needs an update from its downloaded zip, then navigates to
 * verification. The work starts from the constructor on a thread-pool task. Any exception cancels
 * the token source, is logged and sends the UI to the error view. For each item, the zip is
 * extracted beside itself, the other items' install folders are moved to temp, the destination is
 * cleared and filled, and the moved folders are put back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelnoTix.Launcher.Core;
using TelnoTix.Launcher.MVVM;
using TelnoTix.Launcher.Services;
using TelnoTix.Launcher.Stores;
using TelnoTix.Launcher.Utilities;
using TelnoTix.Launcher.WebRequest;
using Microsoft.Extensions.Logging;

namespace TelnoTix.Launcher.ViewModels
{
    public class ProcessUpdateViewModel : ViewModel, IDisposable
    {
        private readonly ILogger<ProcessUpdateViewModel> _logger;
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

        private readonly CancellationTokenSource _cancellationTokenSource = new();

        public ProcessUpdateViewModel(ILogger<ProcessUpdateViewModel> logger, UpdateStore updateStore, INavigationService navigationService)
        {
            _logger = logger;
            _updateStore = updateStore;
            NavigationService = navigationService;
            // Process is async void and not awaited, so the constructor returns at once and the
            // outcome shows only through navigation.
            Process();
        }

        private async void Process()
        {
            try
            {
                await Task.Run(ProcessAllUpdates, _cancellationTokenSource.Token);
                ChangeToNextView();
            }
            catch (Exception e)
            {
                _cancellationTokenSource.Cancel();
                _logger.LogError(e, "Failed to process updates!");
                NavigationService.NavigateTo<ErrorViewModel>();
            }
        }

        private void ProcessAllUpdates()
        {
            foreach (var updateItem in _updateStore.UpdateRequiredItems)
            {
                ProcessUpdateForItem(updateItem);
            }
        }

        private void ProcessUpdateForItem(UpdateItem updateItem)
        {
            // UpdateInProgress stays true if the method returns early on a missing zip or throws.
            // It is reset only after a completed install.
            updateItem.UpdateInProgress = true;
            var zipFilePath = updateItem.DownloadDestinationPath;
            if (!File.Exists(zipFilePath)) return;

            // Extraction goes to a folder named after the item, next to the zip. For example,
            // downloads/Game.zip with Name "Game" extracts into downloads/Game.
            var tempZipExtractedFolderPath = CombineWithinBase(Path.GetDirectoryName(zipFilePath), updateItem.Name);
            // Output from an earlier attempt is deleted so extraction starts with an empty folder.
            if (Directory.Exists(tempZipExtractedFolderPath))
            {
                Directory.Delete(tempZipExtractedFolderPath, true);
            }

            if(!ZipUtility.TryExtractZip(zipFilePath, tempZipExtractedFolderPath))
            {
                throw new Exception($"Failed to extract zip file: {zipFilePath}");
            }

            var installPath = AppUtility.GameInstallPath;
            // We don't need to preserve the path being updated
            var preservePathInfos = _updateStore.UpdateItems
                .Where(x => x != updateItem)
                .Where(x => !string.IsNullOrEmpty(x.InstallPath))
                .Select(x => CombineWithinBase(installPath, x.InstallPath))
                .Select(x => new PreservePathInfo(x, _navigationService))
                .ToList();
            // The other items' folders are moved out before ClearFolder runs. An item with an
            // empty InstallPath installs into installPath itself, which contains those folders.
            preservePathInfos.ForEach(x => x.Preserve());

            // This throws if InstallPath climbs out of installPath, for example "../x". The
            // exception reaches Process and leads to the error view.
            var destinationPath = CombineWithinBase(installPath, updateItem.InstallPath);
            FileUtility.ClearFolder(destinationPath);

            try
            {
                FileUtility.MoveDirectory(tempZipExtractedFolderPath, destinationPath);
            }
            finally
            {
                // The other items' folders come back from the temp folder even when a move failed.
                preservePathInfos.ForEach(x => x.Recover());
            }

            updateItem.UpdateInProgress = false;
        }

        /// <summary>
        /// Throws unless the fully resolved combination equals the base or lies beneath it; the
        /// comparison is case-insensitive and ignores trailing separators. For example, base
        /// C:\Game with "Mods" passes, while "..\Other" resolves to C:\Other and throws. A rooted
        /// relative path replaces the base in Path.Combine and therefore also throws. The
        /// un-normalized combined path is returned.
        /// </summary>
        private static string CombineWithinBase(string basePath, string relativePath)
        {
            var combinedPath = Path.Combine(basePath, relativePath);
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Empty paths are replaced with "." because GetFullPath rejects empty strings.
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd(separators);
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(combinedPath) ? "." : combinedPath).TrimEnd(separators);
            if (!fullPath.Equals(fullBase, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception($"Path '{relativePath}' is outside of '{basePath}'.");
            }

            return combinedPath;
        }

        private void ChangeToNextView()
        {
            NavigationService.NavigateTo<VerificationViewModel>();
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Dispose();
        }
    }
}
