/*
 * Turns an integer click mode into a TaskBarOnClickMode and raises Clicked with it, logging each
 * call.
 */
using System;
using GG.Models.Taskbar;
using SteelSeries.GG.Logging;

namespace GG.Services.Taskbar;

public class TaskbarNotificationClickService : ITaskbarNotificationClickService
{
    public event EventHandler<TaskbarNotificationClickedEventArgs>? Clicked;

    private readonly ILogger _logger;

    public TaskbarNotificationClickService(ILogger logger)
    {
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void OnClick(int onClickMode)
    {
        this._logger.Debug($"TaskbarNotificationClickService.OnClick: onClickMode: {onClickMode}");
        // The cast is unchecked, so a number with no named enum member still reaches handlers.
        this.Clicked?.Invoke(this, new TaskbarNotificationClickedEventArgs((TaskBarOnClickMode)onClickMode));
    }
}
