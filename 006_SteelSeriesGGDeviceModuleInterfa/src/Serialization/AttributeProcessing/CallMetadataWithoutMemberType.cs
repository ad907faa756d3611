/*
 * Identifies a member of a top-level type when the member's type was not known at creation.
 * ToString says so in place of a type name.
 */
using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

public class CallMetadataWithoutMemberType : ICallMetadataWithoutMemberType
{
	public required Type TopLevelType { get; init; }
	public required string MemberName { get; init; }

	[SetsRequiredMembers]
	public CallMetadataWithoutMemberType(Type topLevelType, string memberName) =>
		(TopLevelType, MemberName) = (topLevelType, memberName);

	public override string ToString() =>
		string.Format("Type {0} with member {1} of type that was unknown at metadata creation",
			TopLevelType.Name, MemberName);
}
