/*
 * Stores per-tab state in pinnable_tabs, keyed by the tab name: whether the tab is pinned and
 * whether its automatic action has completed.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

[Table("pinnable_tabs")]
public record PinnableTabEntity : BaseEntity.BaseEntity
{
    [Key]
    [Column("name")]
    public required string Name { get; set; }
    [Column("is_pinned")]
    public bool IsPinned { get; set; }
    [Column("auto_action_completed")]
    public bool AutoActionCompleted { get; set; }
}
