/*
 * Moves a file or directory aside into a unique temp location and later moves it back. Preserve
 * must run before Recover, because Recover uses the same two paths with source and destination
 * swapped. A failed move is not thrown: it is logged as fatal and the UI is sent to the error
 * view.
 */
using System;
using System.IO;
using TelnoTix.Launcher.Services;
using TelnoTix.Launcher.Utilities;
using TelnoTix.Launcher.ViewModels;
using Serilog;

namespace TelnoTix.Launcher.Core
{
    public class PreservePathInfo
    {
        private static readonly ILogger _logger = Serilog.Log.ForContext<PreservePathInfo>();
        private readonly INavigationService _navigationService;
        private readonly string _sourcePath;
        private readonly string _tempPath;

        public PreservePathInfo(string sourcePath, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _sourcePath = sourcePath;
            // A fresh GUID per instance gives each preserved path its own temp location, so
            // several instances never collide.
            _tempPath = Path.Combine(FileUtility.GetTempFolderPath(), Guid.NewGuid().ToString());
        }

        public void Preserve()
        {
            Move(_sourcePath, _tempPath);
        }

        public void Recover()
        {
            Move(_tempPath, _sourcePath);
        }

        private void Move(string source, string destination)
        {
            // Both the directory check and the file check run. A path that is neither is skipped
            // silently, so Recover after a Preserve that found nothing does nothing.
            if (Directory.Exists(source))
            {
                try
                {
                    Directory.Move(source, destination);
                }
                catch (Exception e)
                {
                    _logger.Fatal(e, "Failed to move directory from {Source} to {Destination}", source, destination);
                    _navigationService.NavigateTo<ErrorViewModel>();
                }
            }
            
            if (File.Exists(source))
            {
                try
                {
                    File.Move(source, destination);
                }
                catch (Exception e)
                {
                    _logger.Fatal(e, "Failed to move file from {Source} to {Destination}", source, destination);
                    _navigationService.NavigateTo<ErrorViewModel>();
                }
            }
        }
    }
}
