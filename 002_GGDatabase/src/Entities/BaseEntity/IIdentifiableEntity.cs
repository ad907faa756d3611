/*
 * Contract for entities that expose an identifier of generic type T.
 */
namespace GG.Database.Entities.BaseEntity;

public interface IIdentifiableEntity<T>
{
    T? Id { get; set; }
}
