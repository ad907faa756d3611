/*
 * Abstract record for entities with a database-generated primary key of type T, plus the same
 * timestamp columns as BaseEntity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities.BaseEntity;

public abstract record IdentifiableBaseEntity<T> : IIdentifiableEntity<T>, IBaseEntity
{
    /// <summary>
    /// Being required, Id must be set in object initializers even though the database assigns it on
    /// insert.
    /// </summary>
    [Column("id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public required T Id { get; set; }
    [Column("created_at")]
    [DataType(DataType.DateTime)]
    public DateTimeOffset CreatedAt { get; set; }

    [Column("updated_at")]
    [DataType(DataType.DateTime)]
    public DateTimeOffset UpdatedAt { get; set; }
}
