/*
 * Menu item styles. Normal, the only one, is also the default value 0.
 */
namespace GG.Models.Taskbar;

public enum MenuItemStyle
{
    Normal
}
