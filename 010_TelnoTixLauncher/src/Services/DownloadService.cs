/*
 * Streams a remote file to disk through an HttpClient extension and reports progress through an
 * optional callback. On any failure it logs the error, sends the UI to the error view and
 * rethrows, so the caller still sees the exception. Dispose disposes the injected HttpClient.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using TelnoTix.Launcher.WebRequest;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.ViewModels;

namespace TelnoTix.Launcher.Services
{
    public class DownloadService : IDownloadService, IDisposable
    {
        private readonly ILogger<DownloadService> _logger;
        private readonly HttpClient _httpClient;
        private readonly INavigationService _navigationService;

        public DownloadService(ILogger<DownloadService> logger, HttpClient httpClient, INavigationService navigationService)
        {
            _logger = logger;
            _httpClient = httpClient;
            _navigationService = navigationService;
        }

        public async Task DownloadFileAsync(Uri uri, string destinationPath, Action<HttpProgress> progressCallback)
        {
            Guard.Against.Null(uri, nameof(uri));
            Guard.Against.NullOrWhiteSpace(destinationPath, nameof(destinationPath));
            
            try
            {
                // FileMode.Create truncates any existing file at the path. FileShare.Delete lets
                // other code delete the file while this stream is open.
                using var writeStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.Delete);
                // Progress<T> posts callbacks to the synchronization context captured here, so a
                // callback created on the UI thread runs on the UI thread.
                var progress = progressCallback == null ? null : new Progress<HttpProgress>(progressCallback);
                await _httpClient.DownloadFileAsync(uri, writeStream, 8192L, progress);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to download file.");
                _navigationService.NavigateTo<ErrorViewModel>();
                throw;
            }
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
