/*
 * Maps one row of the loadouts_bindings table, which attaches a typed binding value to a loadout
 * through its Guid.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities
{
    [Table("loadouts_bindings")]
    public record LoadoutBindingEntity : BaseEntity.BaseEntity
    {
        [Column("loadout_id")]
        public required Guid LoadoutId { get; set; }
        [Column("binding_type")]
        public required string BindingType { get; set; }
        [Column("binding_value")]
        public required string BindingValue { get; set; }
    }
}
