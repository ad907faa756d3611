/*
 * Lists taskbar click actions, some also reachable under alias names, and menu bitmap IDs for
 * battery levels.
 */
namespace GG.Models.Taskbar;

public enum TaskBarOnClickMode
{
    OnClickDoNothing,
    OnClickOpenFrontend,
    OnClickOpenFrontendMoments,
    OnClickPerformDownload,
    OnClickPerformInstall,
    /// <summary>
    /// OnClickMax is 5, directly after the last action.
    /// </summary>
    OnClickMax,
    InAppPopup = OnClickOpenFrontend,
    DownloadAndValidateInstaller = OnClickPerformDownload,
    InstallKSA = OnClickPerformInstall
}

public enum MenuBitmapId
{
    MenuBitmapNone,
    MenuBitmapBattery100,
    MenuBitmapBattery80,
    MenuBitmapBattery50,
    MenuBitmapBattery20,
    MenuBitmapBattery0
}
