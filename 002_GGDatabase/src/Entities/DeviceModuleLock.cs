/*
 * Maps device_module_locks, one row per string ModuleID key. Locked starts false, so a new entry
 * is unlocked until set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;

[Table("device_module_locks")]
public record DeviceModuleLock : BaseEntity.BaseEntity
{
    [Key]
    [Column("module_id")]
    public required string ModuleID { get; set; }

    [Column("locked")]
    public bool Locked { get; set; } = false;
}
