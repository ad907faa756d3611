/*
 * Identifies which member of which top-level type a serialization call concerns, along with that
 * member's type. ToString uses short type names so the text fits into error messages.
 */
using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

public class CallMetadata : ICallMetadata, ICallMetadataWithoutMemberType
{
	public required Type TopLevelType { get; init; }
	public required string MemberName { get; init; }
	public Type MemberType { get; init; }

	[SetsRequiredMembers]
	public CallMetadata(Type topLevelType, string memberName, Type memberType) =>
		(TopLevelType, MemberName, MemberType) = (topLevelType, memberName, memberType);

	public override string ToString() =>
		string.Format("Instance type {0} with member {1} of type {2}",
			TopLevelType.Name, MemberName, MemberType.Name);
}
