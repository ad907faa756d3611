/*
 * Declares an asynchronous, cancellable lookup of window information for a native window handle;
 * the result may be null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.AppWindowParser;

public interface IAppWindowParserService
{
    Task<Models.AppWindowParser.WindowInformationResult?> GetWindowInformation(
        IntPtr hwnd, 
        CancellationToken cancellationToken);
}
