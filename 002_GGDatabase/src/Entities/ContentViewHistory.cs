/*
 * Maps the content_view_history table with Name as primary key, so there is one row per name,
 * holding a DateTimeOffset that keeps its UTC offset.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;

[Table("content_view_history")]
public record ContentViewHistory : BaseEntity.BaseEntity
{
    [Key]
    [Column("name")]
    public required string Name { get; set; }

    [Column("last_seen_timestamp"), DataType(DataType.DateTime)]
    public required DateTimeOffset LastSeenTimestamp { get; set; }
}
