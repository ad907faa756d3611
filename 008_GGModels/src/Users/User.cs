/*
 * Identifies a user by an integer Id that must be set when created.
 */
namespace GG.Models.Users;

public record User
{
    public required int Id { get; init; }
}
