/*
 * String constants and enums that name input message kinds, trigger kinds and ties, device event
 * functions and trigger operation ids. Each enum numbers its members from zero in declaration
 * order.
 */
namespace GG.Models.InputLib;

public static class InputLibEventType
{
    public const string PrismSyncV1 = "prismSyncV1";
    public const string PrismSyncV2 = "prismSyncV2";
}

public enum UniversalTriggerKind
{
    UT_KIND_SSECMD,
    UT_KIND_SHORTCUT
}

public enum UniversalTriggerTie
{
    UT_TIE_NOTHING,
    UT_TIE_CONFIG
}

public enum DeviceEventFunction
{
    MOUSE_BUTTON,
    MOUSE_WHEEL,
    KEY,
    GAMEPAD,
    DELAY,
}

public enum UniversalTriggerTypeId
{
    ILUTTID_CONFIG_ADD,
    ILUTTID_CONFIG_REMOVE,
    ILUTTID_CONFIG_CLEAR,
    ILUTTID_SET_SHORTCUT
};
