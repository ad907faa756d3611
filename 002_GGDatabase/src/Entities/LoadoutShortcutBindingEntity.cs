/*
 * Maps a shortcut slot, keyed by its index, to a loadout Guid, or to no loadout when LoadoutId is
 * null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

[Table("loadouts_shortcut_bindings")]
public record LoadoutShortcutBindingEntity : BaseEntity.BaseEntity
{

    [Key]
    [Column("shortcut_index")]
    public int ShortcutIndex { get; set; }
    [Column("loadout_id")]
    public Guid? LoadoutId { get; set; }
}
