/*
 * Carries only a new X/Y current CPI pair, tagged with the Cpi property name and the
 * XyCpiWriteCurrent type, and prints in the record-style "XyCpiWriteCurrent { ... }" form.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
public record XyCpiWriteCurrent : GenericPropertyData<CpiPropertyKey, CpiTypes> {
	[JsonPropertyName("current")]
	public XyCpiValue Current { get; set; } = new XyCpiValue();

	public XyCpiWriteCurrent() : base(Cpi.PropName, CpiTypes.XyCpiWriteCurrent) { }

	public override XyCpiWriteCurrent ShallowCopy() {
		// The clone and the original share one XyCpiValue, since MemberwiseClone copies the
		// reference.
		return (XyCpiWriteCurrent)MemberwiseClone();
	}

	public override string ToString() {
		StringBuilder builder = new();
		builder.Append(nameof(XyCpiWriteCurrent));
		builder.Append(" { ");
		if (PrintMembers(builder)) { builder.Append(' '); }
		builder.Append('}');
		return builder.ToString();
	}

	protected override bool PrintMembers(StringBuilder builder) {
		if (base.PrintMembers(builder)) {
			builder.Append(", ");
		}

		builder.Append("Current = ");
		// Appends Current through XyCpiValue.ToString, so its own braces nest inside this
		// record's.
		builder.Append(Current);
		return true;
	}
}
