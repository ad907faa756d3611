using System.Collections.Frozen;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using SteelSeries.GG.DeviceModuleInterface.Serialization;
using static System.Text.Json.JsonNamingPolicy;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;

/// <summary>
/// `CpiTypes` is an enum that represents the dictionary keys used in serializing the cpi property.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum CpiTypes
{
    /// <summary>
    /// The EnumMember strings are the JSON keys read and written by the converter, so renaming a
    /// member is safe but changing a Value string breaks stored or exchanged data.
    /// </summary>
    [EnumMember(Value = "single_cpi")]
    SingleCpi,
    [EnumMember(Value = "single_cpi_write_current")]
    SingleCpiWriteCurrent,
    [EnumMember(Value = "single_cpi_write_onboard")]
    SingleCpiWriteOnboard,
    [EnumMember(Value = "x_y_cpi")]
    XyCpi,
    [EnumMember(Value = "x_y_cpi_write_current")]
    XyCpiWriteCurrent,
    [EnumMember(Value = "x_y_cpi_write_onboard")]
    XyCpiWriteOnboard,
}
