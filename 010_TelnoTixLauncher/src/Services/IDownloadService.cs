/*
 * Downloads a file from a URI to a local path asynchronously, reporting HTTP progress through a
 * callback.
 */
using System;
using System.Threading.Tasks;
using TelnoTix.Launcher.WebRequest;

namespace TelnoTix.Launcher.Services
{
    public interface IDownloadService
    {
        Task DownloadFileAsync(
            Uri uri,
            string destinationPath,
            Action<HttpProgress> progressCallback);
    }
}
