using System;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

/// <summary>
/// Represents metadata about the types through which a serialization or deserialization operation is being passed.
/// </summary>
public interface ICallMetadata : ICallMetadataWithoutMemberType
{
    /// <summary>
    /// The type of the member.
    /// </summary>
    Type MemberType { get; }
}

/// <summary>
/// Exposes the containing type and member name without a member type, so callers that have no
/// member type can still pass call metadata.
/// </summary>
public interface ICallMetadataWithoutMemberType
{
    /// <summary>
    /// The top level type that contains the target member.
    /// </summary>
    Type TopLevelType { get; }

    /// <summary>
    /// The name of the member in the target type.
    /// </summary>
    string MemberName { get; }
}
