/*
 * Maps a row of loadouts_configs that links a loadout, by Guid, to a config named by type and id,
 * with the config's metadata kept as a plain string.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities
{
    [Table("loadouts_configs")]
    public record LoadoutConfigEntity : BaseEntity.BaseEntity
    {
        [Column("loadout_id")]
        public required Guid LoadoutId { get; set; }
        [Column("config_type")]
        public required string ConfigType { get; set; }
        [Column("config_metadata")]
        public required string ConfigMetadata { get; set; }
        [Column("config_id")]
        public required string ConfigId { get; set; }
    }
}
