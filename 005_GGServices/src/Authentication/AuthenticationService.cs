using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Text.Json;
using GG.Models.ApplicationConfiguration;
using GG.Services.ApplicationConfiguration;

namespace GG.Services.Authentication;

public class AuthenticationService : IAuthenticationService
{
    public string AuthEnvironment { get; }
    private const string EnvStage = "staging";
    private const string EnvProduction = "production";

   
    
    public AuthenticationService(IApplicationConfigurationService applicationConfigurationService, IFileSystem fileSystem)
    {
        ArgumentNullException.ThrowIfNull(applicationConfigurationService);
        // Production is the default. For example, with Environment Staging and no baseEnv.json,
        // the result is "staging".
        AuthEnvironment = EnvProduction;

        // We're using staging backends if env are set to production but "adminApiEnabled" is true, or if the configured environment is "staging"
        if ( applicationConfigurationService.Environment == Env.Staging || applicationConfigurationService.AdminAPIEnabled)
        {
            AuthEnvironment = EnvStage;
        }

         // We look for a file with information regarding the usage of CAT backends. This file is added during installation time, empty if they haven't been enabled
        if (applicationConfigurationService.Environment != Env.Production || applicationConfigurationService.AdminAPIEnabled)
        {
            var baseEnvPath = System.IO.Path.Combine(applicationConfigurationService.SharedDataPath, "baseEnv.json");
            if (fileSystem.File.Exists(baseEnvPath))
            {
                var jsonData = fileSystem.File.ReadAllText(baseEnvPath);
                // The file is empty when the extra backends are not enabled.
                Dictionary<string, string>? baseEnv = string.IsNullOrWhiteSpace(jsonData) ? null : JsonSerializer.Deserialize<Dictionary<string, string>>(jsonData);
                // When the file exists but has no baseAccountsUrl, the earlier choice stands. An
                // invalid URL makes the Uri constructor throw out of this constructor.
                if (baseEnv!= null && baseEnv.TryGetValue("baseAccountsUrl", out var baseAccountsUrl))
                {
                    var uri = new Uri(baseAccountsUrl);

                    // The host suffix decides the environment and overrides the choice made above,
                    // in either direction.
                    if (uri.Host.EndsWith(".digital"))
                    {
                        AuthEnvironment = EnvStage;
                    }
                    else
                    {
                        AuthEnvironment = EnvProduction;
                    }
                }
            }
        }
    }
}
