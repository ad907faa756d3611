namespace GG.Models.PowerEvents;

/// <summary>
/// Types of power-related events that can be dispatched to devices
/// </summary>
public enum PowerEventType
{
    /// <summary>Laptop lid was closed</summary>
    LidClosed,

    /// <summary>Laptop lid was opened</summary>
    LidOpened,

    /// <summary>Display/monitor turned off</summary>
    MonitorOff,

    /// <summary>Display/monitor turned on</summary>
    MonitorOn,

    /// <summary>Entered away mode</summary>
    EnterAwayMode,

    /// <summary>Left away mode</summary>
    LeaveAwayMode,

    /// <summary>System is suspending</summary>
    Suspend,

    /// <summary>System resumed from suspend</summary>
    Resume
}
