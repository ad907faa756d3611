/*
 * Maps one row of the devices table. Unlike the sibling entities it declares no [Key] property
 * itself and derives from IdentifiableBaseEntity<int> instead.
 */
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;

[Table("devices")]
public record Device : IdentifiableBaseEntity<int>
{
    /// <summary>
    /// Has no initializer and is not required, so it is null on a new Device, while the other
    /// string columns start empty.
    /// </summary>
    [Column("module_name")]
    public string ModuleName { get; set; }

    [Column("product_name")]
    public string ProductName { get; set; } = string.Empty;

    [Column("connected")]
    public bool Connected { get; set; }

    [Column("product_id")]
    public int ProductId { get; set; }

    [Column("name")]
    public string Name { get; set; } = string.Empty;

    [Column("full_name")]
    public string FullName { get; set; } = string.Empty;

    [Column("type")]
    public int Type { get; set; }

    /// <summary>
    /// Unset integer columns such as these stay at zero, since none has an initializer.
    /// </summary>
    [Column("connected_product_id")]
    public int ConnectedProductId { get; set; }

    [Column("secondary_connected_product_id")]
    public int SecondaryConnectedProductId { get; set; }

    [Column("hidden")]
    public bool Hidden { get; set; }

    [Column("hide_device_card")]
    public bool HideDeviceCard { get; set; }

    [Column("has_onboard_macros")]
    public bool HasOnboardMacros { get; set; }
}
