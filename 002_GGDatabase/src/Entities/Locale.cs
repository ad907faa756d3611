/*
 * Maps a locales row that pairs an ISO code with a language name; both must be set when the record
 * is created.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities
{
    [Table("locales")]
    public record Locale : BaseEntity.IdentifiableBaseEntity<int>
    {
        [Column("iso")]
        public required string Iso { get; set; }
        [Column("language")]
        public required string Language { get; set; }
    }
}
