/*
 * Maps app_update_metadata rows, one value per string Key. Key is the primary key, so adding an
 * existing key fails instead of adding a duplicate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;

/// <summary>
/// Key-value store for app update metadata.
/// </summary>
[Table("app_update_metadata")]
public record AppUpdateMetadata : BaseEntity.BaseEntity
{
    [Key]
    [Column("key")]
    public required String Key { get; set; }
    [Column("value")]
    public required String Value { get; set; }
}
