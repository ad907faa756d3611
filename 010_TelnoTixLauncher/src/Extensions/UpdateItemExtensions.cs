using System;
using System.Security.Cryptography.X509Certificates;
using TelnoTix.Launcher.WebRequest;
using Serilog;

namespace TelnoTix.Launcher.Extensions;

public static class UpdateItemExtensions
{
    private static readonly ILogger _logger = Log.ForContext(typeof(UpdateItem));

    public static bool IsExecutableSigned(this UpdateItem updateItem)
    {
        try
        {
            X509Certificate2 certificate = new(X509Certificate.CreateFromSignedFile(updateItem.FullExecutablePath));
            return certificate.Subject.Contains("3D TelnoTix");
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to verify executable signature.");
            return false;
        }
    }
}
