/*
 * String-keyed property bag for analytics events. AsReadonly returns this same instance, so later
 * additions stay visible through the read-only view.
 */
using System;
using System.Collections.Generic;

namespace TelnoTix.Launcher.Analytics
{
    [Serializable]
    public class LauncherEventProperties : Dictionary<string, object>, IReadonlyLauncherEventProperties
    {
        public IReadonlyLauncherEventProperties AsReadonly() => this;
    }
}
