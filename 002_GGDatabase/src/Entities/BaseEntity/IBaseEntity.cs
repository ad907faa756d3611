/*
 * Contract for entities carrying creation and last-update timestamps, implemented by both base
 * records.
 */
namespace GG.Database.Entities.BaseEntity;

public interface IBaseEntity
{
    DateTimeOffset CreatedAt { get; set; }

    DateTimeOffset UpdatedAt { get; set; }
}
