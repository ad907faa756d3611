/*
 * One X/Y CPI pair, serialized as xCPI and yCPI, used for the current and onboard values of the XY
 * records.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
public record XyCpiValue {
	[JsonPropertyName("xCPI")]
	public int XCpi { get; set; }

	[JsonPropertyName("yCPI")]
	public int YCpi { get; set; }

	public override string ToString() {
		StringBuilder builder = new();
		builder.Append(nameof(XyCpiValue));
		builder.Append(" { ");
		if (PrintMembers(builder)) {
			builder.Append(' ');
		}
		builder.Append('}');
		return builder.ToString();
	}

	/// <summary>
	/// Virtual rather than override because this record has no base record; returning true makes
	/// ToString add the space, giving for example "XyCpiValue { XCpi = 800, YCpi = 400 }".
	/// </summary>
	protected virtual bool PrintMembers(StringBuilder builder) {
		builder.Append("XCpi = ");
		builder.Append(XCpi);
		builder.Append(", YCpi = ");
		builder.Append(YCpi);
		return true;
	}
}
