/*
 * Maps application_settings, one string value per string Key. Key is the primary key, so each
 * setting name occurs once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;

[Table("application_settings")]
public record ApplicationSetting : BaseEntity.BaseEntity
{
    [Key]
    [Column("key")]
    public required string Key { get; set; }
    [Column("value")]
    public required string Value { get; set; }
}
