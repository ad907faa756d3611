/*
 * Record mapped to the users_devices table, holding a required device id, visibility and
 * optimization values and first-connection data alongside inherited timestamps.
 */
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;

[Table("users_devices")]
public record UserDevice : BaseEntity.BaseEntity
{
    [Column("device_id")] public required int DeviceId { get; set; }
    [Column("hidden")] public bool Hidden { get; set; }
    [Column("optimized_for")] public int OptimizedFor { get; set; }
    /// <summary>
    /// Defaults to true, so a new row counts as a first plugin until code sets it false.
    /// </summary>
    [Column("first_plugin")] public bool FirstPlugin { get; set; } = true;
    [Column("first_connection_time")] public DateTimeOffset FirstConnectionTime { get; set; }
}
