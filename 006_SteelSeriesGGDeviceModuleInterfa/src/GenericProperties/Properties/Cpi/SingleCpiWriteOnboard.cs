/*
 * Carries a replacement single-axis onboard CPI list and the onboard index, tagged with the Cpi
 * property name and the SingleCpiWriteOnboard type. ToString builds the record-style
 * "SingleCpiWriteOnboard { ... }" text from PrintMembers, with base members first.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
public record SingleCpiWriteOnboard : GenericPropertyData<CpiPropertyKey, CpiTypes> {
	[JsonPropertyName("onboard")]
	public int[] Onboard { get; set; } = [];

	[JsonPropertyName("index")]
	public int OnboardIndex { get; set; }

	public SingleCpiWriteOnboard() : base(Cpi.PropName, CpiTypes.SingleCpiWriteOnboard) { }

	public override SingleCpiWriteOnboard ShallowCopy() {
		// The clone shares the Onboard array with the original, so changing an element through
		// either one shows in both.
		return (SingleCpiWriteOnboard)MemberwiseClone();
	}

	public override string ToString() {
		StringBuilder builder = new();
		builder.Append(nameof(SingleCpiWriteOnboard));
		builder.Append(" { ");
		if (PrintMembers(builder)) { builder.Append(' '); }
		builder.Append('}');
		return builder.ToString();
	}

	protected override bool PrintMembers(StringBuilder builder) {
		if (base.PrintMembers(builder)) {
			builder.Append(", ");
		}

		builder.Append("Onboard = ");
		builder.Append(Onboard);
		builder.Append(", OnboardIndex = ");
		builder.Append(OnboardIndex);
		return true;
	}
}
