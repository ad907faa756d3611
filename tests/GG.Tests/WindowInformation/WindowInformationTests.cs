/*
 * Runs the API host over a JSON desktop file that lists windows with their class names, owning
 * pids, children and the focused handle. Tests post to /windowInformation, or rewrite the file to
 * trigger foreground-change events. The sleep process supplies a second real pid with a known
 * executable. It lives as long as the test instance and is killed in Dispose, after the host.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using GG.Tests.Api;

namespace GG.Tests.WindowInformation;

/// <summary>
/// Window information and foreground-app detection over a desktop file: a window of this test's own process
/// (100) and a store-app frame (200) whose CoreWindow child (201) belongs to a started sleep.
/// </summary>
public sealed class WindowInformationTests : IDisposable
{
    /// <summary>
    /// Sixty seconds outlasts each test; Dispose kills the process anyway.
    /// </summary>
    private readonly Process _sleep = Process.Start("sleep", "60");
    private readonly ApiHost _host;

    public WindowInformationTests()
    {
        // The host starts with focus 0, which matches no listed window.
        _host = new ApiHost(desktop: Desktop(focus: 0));
    }

    public void Dispose()
    {
        _host.Dispose();
        _sleep.Kill();
        _sleep.Dispose();
    }

    /// <summary>
    /// Both top-level windows carry this process's pid, and only the CoreWindow child belongs to
    /// sleep, so a result with sleep's pid shows the child was followed.
    /// </summary>
    private string Desktop(int focus) => JsonSerializer.Serialize(new
    {
        focus,
        windows = new object[]
        {
            new { hwnd = 100, className = "ConsoleWindowClass", pid = Environment.ProcessId },
            new { hwnd = 200, className = "ApplicationFrameWindow", pid = Environment.ProcessId,
                  children = new[] { new { hwnd = 201, className = "Windows.UI.Core.CoreWindow", pid = _sleep.Id } } },
        },
    });

    private async Task<JsonElement> Post(object body, HttpStatusCode expected)
    {
        var response = await _host.Client.PostAsJsonAsync("/windowInformation", body);
        // The status is checked before the body is read; the body is JSON both on success and on
        // error.
        Assert.Equal(expected, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    [Fact]
    public async Task WindowInformationGivesTheAppBehindAWindow()
    {
        var window = (await Post(new { hwnd = 100 }, HttpStatusCode.OK)).GetProperty("windowInformation");
        // The app path is the executable of the window's owning process.
        Assert.Equal(Environment.ProcessPath, window.GetProperty("app").GetString());
        Assert.Equal(Environment.ProcessId, window.GetProperty("pid").GetInt32());
        // For a plain window, appHwnd is the window itself.
        Assert.Equal(100, window.GetProperty("appHwnd").GetInt32());

        // A store-app frame stands for the app of its CoreWindow child.
        window = (await Post(new { hwnd = 200 }, HttpStatusCode.OK)).GetProperty("windowInformation");
        // Only the ending is checked, so the test passes wherever sleep is installed.
        Assert.EndsWith("/sleep", window.GetProperty("app").GetString());
        Assert.Equal(_sleep.Id, window.GetProperty("pid").GetInt32());

        // An unknown handle: GetClassName fails with ERROR_INVALID_WINDOW_HANDLE.
        var error = await Post(new { hwnd = 999 }, HttpStatusCode.InternalServerError);
        Assert.Equal("GetClassName failed with error 1400.", error.GetProperty("error").GetString());

        // A string where a handle number is expected gives 400 Bad Request instead of a lookup
        // error.
        var response = await _host.Client.PostAsJsonAsync("/windowInformation", new { hwnd = "window" });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task AFocusChangeSendsTheForegroundAppToServiceClientsOnceAfterTheDebounce()
    {
        // Only the service client is used; the other client is discarded.
        var (service, _) = await _host.ConnectClients();

        // Two changes within the debounce give one event, for the last window.
        File.WriteAllText(_host.DesktopFile, Desktop(focus: 100));
        // The pause is shorter than the debounce, so the first change is replaced by the second.
        await Task.Delay(50);
        File.WriteAllText(_host.DesktopFile, Desktop(focus: 201));
        var app = await service.Receive("EVENT_FOREGROUND_APP_CHANGE");
        Assert.EndsWith("/sleep", app.GetProperty("path").GetString());
        Assert.Equal(_sleep.Id, app.GetProperty("pid").GetInt32());
        // The focused CoreWindow 201 is reported under its frame's handle 200, with sleep's path
        // and pid.
        Assert.Equal(200, app.GetProperty("hwnd").GetInt32());

        // A later change gives a second event, now for window 100 and this process.
        File.WriteAllText(_host.DesktopFile, Desktop(focus: 100));
        app = await service.Receive("EVENT_FOREGROUND_APP_CHANGE");
        Assert.Equal(Environment.ProcessPath, app.GetProperty("path").GetString());
        Assert.Equal(Environment.ProcessId, app.GetProperty("pid").GetInt32());
        Assert.Equal(100, app.GetProperty("hwnd").GetInt32());
    }
}
