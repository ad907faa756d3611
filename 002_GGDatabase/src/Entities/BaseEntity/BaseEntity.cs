/*
 * Abstract record that gives derived entities mapped created_at and updated_at timestamp columns,
 * satisfying IBaseEntity without an id column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities.BaseEntity;

public abstract record BaseEntity : IBaseEntity
{
    [Column("created_at"), DataType(DataType.DateTime)]
    public DateTimeOffset CreatedAt { get; set; }

    [Column("updated_at"), DataType(DataType.DateTime)]
    public DateTimeOffset UpdatedAt { get; set; }
}
