/*
 * Declares a settings service with a full settings snapshot, typed getters by key, an untyped Set,
 * and a SettingChanged event for subscribers.
 */
using System;
using GG.Models.ApplicationSettings;

namespace GG.Services.ApplicationSettings;

public interface IApplicationSettingsService
{
    event EventHandler<SettingChangedEventArgs> SettingChanged;

    Models.ApplicationSettings.ApplicationSettings GetApplicationSettings();

    void Set(string key, object value);

    string GetString(string key);

    bool GetBool(string key);

    DateTimeOffset GetDateTimeOffset(string key);
}
