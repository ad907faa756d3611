/*
 * Deployment environments, each tagged with a lowercase text name by a StringValue attribute.
 */
namespace GG.Models.ApplicationConfiguration;

public enum Env
{
    [Attributes.StringValue( "production" )]
    Production,

    [Attributes.StringValue( "development" )]
    Development,

    [Attributes.StringValue( "staging" )]
    Staging,
}
