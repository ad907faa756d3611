/*
 * A sub-app metadata record that declares no members of its own.
 */
namespace GG.Models.SubApps;

public record SubAppMetadata
{
}
