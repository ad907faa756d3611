/*
 * Declares a read-only list of configuration models for one device id.
 */
using System.Collections.Generic;
using GG.Models.Configurations;

namespace GG.Services.Configurations;

public interface IConfigurationService
{
    IReadOnlyList<Configuration> GetConfigurationsForDevice(int deviceId);
}
