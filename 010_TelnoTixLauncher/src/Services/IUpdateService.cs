/*
 * Asynchronously fetches the list of available updates, with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using TelnoTix.Launcher.API;

namespace TelnoTix.Launcher.Services
{
    public interface IUpdateService
    {
        Task<GetAvailableUpdatesResponse> GetAvailableUpdatesAsync(CancellationToken cancellationToken = default);
    }
}
