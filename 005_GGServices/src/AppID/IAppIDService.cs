/*
 * Declares two read-only string identifiers, an engine id and an anonymous id.
 */
namespace GG.Services.AppID
{
    public interface IAppIDService
    {
        string EngineID { get; }
        string AnonymousID { get; }
    }
}
