/*
 * Describes a device as an immutable record whose required properties must be set when it is
 * created. Its copy constructor copies all seven properties, so a with-expression starts from a
 * complete copy.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace GG.Models.Devices;

public record Device
{
    public Device()
    {
    }

    /// <summary>
    /// This attribute lets derived records chain to this constructor without having to set the
    /// required members again.
    /// </summary>
    [SetsRequiredMembers]
    protected Device(Device original)
    {
        ModuleName = original.ModuleName;
        ProductName = original.ProductName;
        Connected = original.Connected;
        Hidden = original.Hidden;
        OptimizedFor = original.OptimizedFor;
        FirstPlugin = original.FirstPlugin;
        FirstConnectionTime = original.FirstConnectionTime;
    }

    public string ModuleName { get; init; }
    public required string ProductName { get; init; }
    public required bool Connected { get; init; }
    public required bool Hidden { get; init; }
    public required int OptimizedFor { get; init; }
    public required bool FirstPlugin { get; init; }
    public required DateTimeOffset FirstConnectionTime { get; init; }
}
