/*
 * Holds a single-axis CPI reading as exchanged in JSON: the current value, its step, min and max
 * bounds, an onboard list with its allowed length range, and the selected onboard index. The
 * constructor tags each instance with the shared Cpi property name and the SingleCpi type, so the
 * base record carries the key and kind. ToString gives a short summary that leaves out the onboard
 * list and its length limits, while PrintMembers appends every field after whatever the base
 * prints.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi; 
public record SingleCpi : GenericPropertyData<CpiPropertyKey, CpiTypes> {
	[JsonPropertyName("current")]
	public int Current { get; set; }

	[JsonPropertyName("step")]
	public int Step { get; set; }

	[JsonPropertyName("min")]
	public int Min { get; set; }

	[JsonPropertyName("max")]
	public int Max { get; set; }

	[JsonPropertyName("onboard")]
	public int[] Onboard { get; set; } = [];

	[JsonPropertyName("minOnboardLength")]
	public int MinOnboardLength { get; set; }

	[JsonPropertyName("maxOnboardLength")]
	public int MaxOnboardLength { get; set; }

	[JsonPropertyName("index")]
	public int OnboardIndex { get; set; }

	public SingleCpi() : base(Cpi.PropName, CpiTypes.SingleCpi) { }

	public override string ToString() {
		return $"Type {Cpi.ToSerializedValue(Type)}.  Current {Current}, Step {Step}, Min {Min}, Max {Max}, Index {OnboardIndex}";
	}

	public override SingleCpi ShallowCopy() {
		// MemberwiseClone copies field references, so the copy shares the same Onboard array with
		// this instance.
		return (SingleCpi)MemberwiseClone();
	}

	protected override bool PrintMembers(StringBuilder builder) {
		if (base.PrintMembers(builder)) {
			builder.Append(", ");
		}

		builder.Append("Current = ");
		builder.Append(Current);
		builder.Append(", Step = ");
		builder.Append(Step);
		builder.Append(", Min = ");
		builder.Append(Min);
		builder.Append(", Max = ");
		builder.Append(Max);
		builder.Append(", Onboard = ");
		builder.Append(Onboard);
		builder.Append(", MinOnboardLength = ");
		builder.Append(MinOnboardLength);
		builder.Append(", MaxOnboardLength = ");
		builder.Append(MaxOnboardLength);
		builder.Append(", OnboardIndex = ");
		builder.Append(OnboardIndex);
		return true;
	}
}
