/*
 * Defines a row of the loadouts table: a named loadout keyed by a Guid, with two deploy timestamps
 * and lists of config and binding rows that each carry a LoadoutId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

using Microsoft.EntityFrameworkCore;

namespace GG.Database.Entities
{
    [Table("loadouts")]
    [Index("Name", IsUnique = true)]
    public record LoadoutEntity : BaseEntity.IdentifiableBaseEntity<Guid>
    {
        /// <summary>
        /// Timestamps start at the Unix epoch and both lists start empty, so a new loadout needs
        /// neither set before saving.
        /// </summary>
        public LoadoutEntity()
        {
            this.LastDeployTime = DateTimeOffset.UnixEpoch;
            this.LastManualDeployTime = DateTimeOffset.UnixEpoch;
            this.Configs = new List<LoadoutConfigEntity>();
            this.Bindings = new List<LoadoutBindingEntity>();
        }

        [Column("name")]
        public required string Name { get; set; }
        [Column("last_deploy_time")]
        public DateTimeOffset LastDeployTime { get; set; }
        [Column("last_manual_deploy_time")]
        public DateTimeOffset LastManualDeployTime { get; set; }
        public List<LoadoutConfigEntity> Configs { get; set; }
        public List<LoadoutBindingEntity> Bindings { get; set; }
    }
}
