/*
 * A read-only map from launcher event property names to their values.
 */
using System.Collections.Generic;

namespace TelnoTix.Launcher.Analytics
{
    public interface IReadonlyLauncherEventProperties : IReadOnlyDictionary<string, object>
    {
    }
}
