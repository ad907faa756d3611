/*
 * Carries a replacement list of X/Y onboard CPI pairs and the onboard index, tagged with the Cpi
 * property name and the XyCpiWriteOnboard type. It prints through PrintMembers in the record-style
 * "XyCpiWriteOnboard { ... }" form.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
public record XyCpiWriteOnboard : GenericPropertyData<CpiPropertyKey, CpiTypes> {
	[JsonPropertyName("onboard")]
	public XyCpiValue[] Onboard { get; set; } = [];

	[JsonPropertyName("index")]
	public int OnboardIndex { get; set; }
	public XyCpiWriteOnboard() : base(Cpi.PropName, CpiTypes.XyCpiWriteOnboard) { }

	public override XyCpiWriteOnboard ShallowCopy() {
		// Copies only references, so the array and its XyCpiValue entries stay shared with the
		// original.
		return (XyCpiWriteOnboard)MemberwiseClone();
	}

	public override string ToString() {
		StringBuilder builder = new();
		builder.Append(nameof(XyCpiWriteOnboard));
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
