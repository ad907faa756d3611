/*
 * Declares one lookup that maps a sub-app name string to a Guid token.
 */
using System;

namespace GG.Services.APIAuthentication;

public interface IApiAuthenticationService
{
    Guid GetTokenForSubApp(string subAppName);
}
