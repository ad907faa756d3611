/*
 * Maps global_device_settings, keyed by DeviceId so each device has at most one row. Its Settings
 * text starts as the empty JSON object "{}".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;

[Table("global_device_settings")]
public record GlobalDeviceSettings : BaseEntity.BaseEntity
{
    [Key]
    [Column("device_id")]
    public required int DeviceId { get; set; }

    [Column("settings")]
    public string Settings { get; set; } = "{}";
}
