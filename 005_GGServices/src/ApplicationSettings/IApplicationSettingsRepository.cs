/*
 * Declares reading all application settings or one by key, which is nullable, and updating a whole
 * setting entity.
 */
using System.Collections.Generic;
using GG.Database.Entities;

namespace GG.Services.ApplicationSettings;

public interface IApplicationSettingsRepository
{
    IEnumerable<ApplicationSetting> GetApplicationSettings();
    ApplicationSetting? GetApplicationSetting(string key);
    void UpdateApplicationSetting(ApplicationSetting applicationSetting);
}
