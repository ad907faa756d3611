/*
 * Holds a CPI reading with separate X and Y values, as exchanged in JSON: the current pair, step,
 * min and max bounds, an onboard list of pairs with its allowed length range, and the selected
 * index. Its shape mirrors SingleCpi, except that Current and each onboard entry are XyCpiValue
 * records. The constructor tags it with the Cpi property name and the XyCpi type. ToString omits
 * the onboard list, while PrintMembers lists every field after the base members.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
public record XyCpi : GenericPropertyData<CpiPropertyKey, CpiTypes> {
	[JsonPropertyName("current")]
	public XyCpiValue Current { get; set; } = new XyCpiValue();

	[JsonPropertyName("step")]
	public int Step { get; set; }

	[JsonPropertyName("min")]
	public int Min { get; set; }

	[JsonPropertyName("max")]
	public int Max { get; set; }

	[JsonPropertyName("onboard")]
	public XyCpiValue[] Onboard { get; set; } = [];

	[JsonPropertyName("minOnboardLength")]
	public int MinOnboardLength { get; set; }

	[JsonPropertyName("maxOnboardLength")]
	public int MaxOnboardLength { get; set; }

	[JsonPropertyName("index")]
	public int OnboardIndex { get; set; }

	public XyCpi() : base(Cpi.PropName, CpiTypes.XyCpi) { }

	public override string ToString() {
		return $"Type {Cpi.ToSerializedValue(Type)}.  Current {Current}, Step {Step}, Min {Min}, Max {Max}, Index {OnboardIndex}";
	}

	public override XyCpi ShallowCopy() {
		// MemberwiseClone copies references, so the clone shares the Current pair and the Onboard
		// array with this instance.
		return (XyCpi)MemberwiseClone();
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
