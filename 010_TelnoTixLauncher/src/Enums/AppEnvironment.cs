/*
 * Names the three deployment environments: production, staging and development.
 */
namespace TelnoTix.Launcher.Enums
{
    public enum AppEnvironment
    {
        Production,
        Staging,
        Development,
    }
}
