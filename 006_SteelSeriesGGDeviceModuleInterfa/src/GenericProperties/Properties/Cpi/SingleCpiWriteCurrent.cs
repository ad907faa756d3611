/*
 * Carries only a new single-axis current CPI value, tagged with the Cpi property name and the
 * SingleCpiWriteCurrent type. ToString wraps PrintMembers in the record-style
 * "SingleCpiWriteCurrent { ... }" form, with base members first.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
public record SingleCpiWriteCurrent : GenericPropertyData<CpiPropertyKey, CpiTypes> {
	[JsonPropertyName("current")]
	public int Current { get; set; }

	public SingleCpiWriteCurrent() : base(Cpi.PropName, CpiTypes.SingleCpiWriteCurrent) { }

	public override SingleCpiWriteCurrent ShallowCopy() {
		return (SingleCpiWriteCurrent)MemberwiseClone();
	}

	public override string ToString() {
		StringBuilder builder = new();
		builder.Append(nameof(SingleCpiWriteCurrent));
		builder.Append(" { ");
		// PrintMembers here always returns true, so a space always comes before the closing brace.
		if (PrintMembers(builder)) { builder.Append(' '); }
		builder.Append('}');
		return builder.ToString();
	}

	protected override bool PrintMembers(StringBuilder builder) {
		if (base.PrintMembers(builder)) {
			builder.Append(", ");
		}

		builder.Append("Current = ");
		builder.Append(Current);
		return true;
	}
}
