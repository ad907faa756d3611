/*
 * String names of pinnable tabs, with TabsList gathering all six in a fixed order.
 */
using System.Collections.Generic;

namespace GG.Models.PinnableTab;

public static class PinnableTabName
{
    public const string Sonar = "sonar";
    public const string Moments = "moments";
    public const string AimTools = "aimtools";
    public const string Giveaways = "giveaways";
    public const string News = "news";
    public const string Engine = "engine";

    /// <summary>
    /// A new tab constant must also be added here, or code enumerating this list will not see it.
    /// </summary>
    public static readonly IReadOnlyList<string> TabsList =
    [
        Sonar,
        Moments,
        AimTools,
        Giveaways,
        News,
        Engine
    ];
}
