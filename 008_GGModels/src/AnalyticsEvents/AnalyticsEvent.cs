/*
 * Analytics events built as a name plus a property dictionary that starts with an "app" entry, and
 * each subclass fixes the name and adds its own properties in its constructor. Equality compares
 * the name, the property count, and whether every key-value pair of one event appears in the
 * other. Hash codes combine only the name and the count, so events that are equal always hash
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GG.Models.Extensions;

namespace GG.Models.AnalyticsEvents;

public abstract class AnalyticsEvent
{
    public string Event { get; }
    /// <summary>
    /// Field initializers run before the subclass constructor bodies, so the "app" entry is already
    /// present when subclasses add their keys.
    /// </summary>
    public Dictionary<string, Object> Properties { get; } = new Dictionary<string, Object>{
        {"app", "ggez"},
    };

    protected AnalyticsEvent(string evt)
    {
        Event = evt;
    }
}

public class SubAppDisableEvent : AnalyticsEvent
{
    public SubAppDisableEvent(string subApp) : base("Sub App Disable")
    {
        Properties["sub_app"] = subApp;
    }

    public override bool Equals(Object? obj)
    {
        // Dictionary keys are unique, so equal counts plus no pair left over by Except mean that
        // both events hold exactly the same entries.
        return obj is SubAppDisableEvent other &&
               this.Event == other.Event &&
               this.Properties.Count == other.Properties.Count &&
               !Properties.Except(other.Properties).Any();
    }

    public override int GetHashCode()
    {
        // Property values are left out, so events that differ only in values collide, while equal
        // events still hash alike.
        return HashCode.Combine(Event, Properties.Count);
    }
}

public class SubAppShutdownEvent : AnalyticsEvent
{
    public SubAppShutdownEvent(string subApp) : base("Sub App Shutdown")
    {
        Properties["sub_app"] = subApp;
    }

    public override bool Equals(Object? obj)
    {
        return obj is SubAppShutdownEvent other &&
               this.Event == other.Event &&
               this.Properties.Count == other.Properties.Count &&
               !Properties.Except(other.Properties).Any();
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Event, Properties.Count);
    }
}

/// <summary>
/// The StringValue text of each member is what SubAppErrorEvent stores as "error_type" through
/// StringValue().
/// </summary>
public enum SubAppErrorType
{
    [Attributes.StringValue("verification")]
    Verification,

    [Attributes.StringValue("starting")]
    Starting,

    [Attributes.StringValue("force_kill")]
    ForceKill,

    [Attributes.StringValue("exit_error")]
    ExitError
}

public class SubAppErrorEvent : AnalyticsEvent
{
    public SubAppErrorEvent(string subAppName, SubAppErrorType errorType, string errorMessage, string errorSource)
        : base("Sub App Error")
    {
        Properties["sub_app_name"] = subAppName;
        Properties["error_type"] = errorType.StringValue();
        Properties["error_message"] = errorMessage;
        Properties["error_source"] = errorSource;
    }

    public override bool Equals(Object? obj)
    {
        return obj is SubAppErrorEvent other &&
               this.Event == other.Event &&
               this.Properties.Count == other.Properties.Count &&
               !Properties.Except(other.Properties).Any();
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Event, Properties.Count);
    }
}
