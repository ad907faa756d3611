/*
 * Declares a single boolean check of whether the apps tray is enabled.
 */
namespace GG.Services.AppsTray;

public interface IAppsTrayService
{
    bool IsAppsTrayEnabled();
}
