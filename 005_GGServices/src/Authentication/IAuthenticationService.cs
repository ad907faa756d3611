/*
 * Declares one read-only string property naming the authentication environment.
 */
namespace GG.Services.Authentication
{
    public interface IAuthenticationService
    {
        string AuthEnvironment { get; }
    }
}
