/*
 * Maps one row of the configurations table to a record, with column names set by data-annotation
 * attributes and the string Id as primary key. Settings and UndeployedSettings are separate text
 * columns that each start as the empty JSON object "{}", so a new row holds valid JSON even when
 * neither is assigned.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

[Table("configurations")]
public record Configuration : GG.Database.Entities.BaseEntity.BaseEntity
{
    [Key]
    [Column("id")]
    public required string Id { get; set; }

    [Column("device_id")]
    public required int DeviceId { get; set; }

    [Column("user_id")]
    public required int UserId { get; set; }

    [Column("name")]
    public string Name { get; set; } = string.Empty;

    [Column("active")]
    public bool Active { get; set; } = false;

    [Column("settings")]
    public string Settings { get; set; } = "{}";

    [Column("undeployedsettings")]
    public string UndeployedSettings { get; set; } = "{}";

    [Column("last_deployed")]
    public bool LastDeployed { get; set; } = false;

    /// <summary>
    /// Starts true, unlike every other flag here, so a new configuration is mutable unless its
    /// creator clears this.
    /// </summary>
    [Column("mutable")]
    public bool Mutable { get; set; } = true;

    [Column("is_deleted")]
    public bool IsDeleted { get; set; } = false;

    [Column("sync_config")]
    public bool SyncConfig { get; set; } = false;

    [Column("is_quickset_auto_deletion_ok")]
    public bool IsQuickSetAutoDeletionOk { get; set; } = false;

    [Column("quickset_auto_created_for_profile")]
    public string QuickSetAutoCreatedForProfile { get; set; } = string.Empty;
}
