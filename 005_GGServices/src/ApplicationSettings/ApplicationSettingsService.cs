/*
 * Serves typed application settings from one cached settings object whose properties are described
 * by setting attributes. The static constructor reflects over that type once and maps each
 * attribute's database key to the property's type and name. The instance constructor fills in the
 * attribute defaults, then overlays the rows stored in the database. Set checks the key and the
 * value's type, writes the database, updates the cache, raises SettingChanged and broadcasts a
 * change message, all under one lock. The typed getters read the cache under the same lock and
 * return a fixed fallback for an unknown key or the wrong type.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;

using GG.Database.Entities;
using GG.Models.ApplicationSettings;
using GG.Models.Attributes;
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.Socket.Server;


using SteelSeries.GG.Logging;

namespace GG.Services.ApplicationSettings
{
    /// <summary>
    /// Carries the key and new value that Set passes to SettingChanged handlers.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        public required string Key { get; set; }
        public required object Value { get; set; }
    }

    public class ApplicationSettingsService: IApplicationSettingsService
    {
        private readonly IApplicationSettingsRepository _applicationSettingsRepository;
        private readonly IEventManagerService _eventManagerService;
        private readonly ILogger _logger;
        private static readonly Type s_applicationSettingsType;
        /// <summary>
        /// Maps a database key to its property's type; Set uses it for type checks and the getters
        /// use it to reject the wrong type.
        /// </summary>
        private static readonly ReadOnlyDictionary<string, Type> s_settingsTypes;
        /// <summary>
        /// Maps a database key to its property name; a key missing here is unknown everywhere in
        /// this class.
        /// </summary>
        private static readonly ReadOnlyDictionary<string, string> s_settingKeyToPropName;

        public event EventHandler<SettingChangedEventArgs>? SettingChanged;

        static ApplicationSettingsService()
        {
            s_applicationSettingsType = typeof(global::GG.Models.ApplicationSettings.ApplicationSettings);

            var keyToTypeMap = new Dictionary<string, Type>();
            var keyToPropNameMap = new Dictionary<string, string>();
            // Only the first setting attribute on a property counts; a property without one is in
            // neither map, and if two properties share a database key, the one enumerated last
            // wins.
            foreach (var prop in s_applicationSettingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (Attribute attr in Attribute.GetCustomAttributes(prop))
                {
                    if (attr is AppSettingStringAttribute stringAttr)
                    {
                        keyToTypeMap[stringAttr.DatabaseKey] = prop.PropertyType;
                        keyToPropNameMap[stringAttr.DatabaseKey] = prop.Name;
                        break;
                    }
                    else if (attr is AppSettingBoolAttribute boolAttr)
                    {
                        keyToTypeMap[boolAttr.DatabaseKey] = prop.PropertyType;
                        keyToPropNameMap[boolAttr.DatabaseKey] = prop.Name;
                        break;
                    }
                    else if (attr is AppSettingDateTimeAttribute dateTimeAttr)
                    {
                        keyToTypeMap[dateTimeAttr.DatabaseKey] = prop.PropertyType;
                        keyToPropNameMap[dateTimeAttr.DatabaseKey] = prop.Name;
                        break;
                    }
                }
            }

            s_settingsTypes = new ReadOnlyDictionary<string, Type>(keyToTypeMap);
            s_settingKeyToPropName = new ReadOnlyDictionary<string, string>(keyToPropNameMap);
        }

        /// <summary>
        /// Serializes Set and the getters on the cached object.
        /// </summary>
        private readonly object _cacheLock = new object();
        /// <summary>
        /// One mutable instance for the life of the service; every Set writes into it.
        /// </summary>
        private readonly global::GG.Models.ApplicationSettings.ApplicationSettings _cachedSettings = new global::GG.Models.ApplicationSettings.ApplicationSettings();

        public ApplicationSettingsService(IApplicationSettingsRepository applicationSettingsRepository, IEventManagerService eventManagerService, ILogger logger)
        {
            _applicationSettingsRepository = applicationSettingsRepository ?? throw new ArgumentNullException(nameof(applicationSettingsRepository));
            _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Defaults must come first, so that keys absent from the database keep them while
            // stored rows overwrite them.
            SetDefaultsForCache();
            InitializeCacheFromDB();
        }

        private void SetDefaultsForCache()
        {
            foreach (var prop in s_applicationSettingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                bool hasDefault = false;
                // Any public instance property that is not string, bool or DateTimeOffset makes
                // the constructor throw, and so does a supported property with no setting
                // attribute.
                if (prop.PropertyType != typeof(string) &&
                    prop.PropertyType != typeof(bool) &&
                    prop.PropertyType != typeof(DateTimeOffset))
                {
                    throw new ArgumentException($"'{prop.Name}' has an unspported data type");
                }

                foreach (Attribute attr in Attribute.GetCustomAttributes(prop))
                {
                    if (attr is AppSettingStringAttribute stringAttr)
                    {
                        hasDefault = true;
                        prop.SetValue(_cachedSettings, stringAttr.DefaultValue);
                        break;
                    }
                    else if (attr is AppSettingBoolAttribute boolAttr)
                    {
                        hasDefault = true;
                        prop.SetValue(_cachedSettings, boolAttr.DefaultValue);
                        break;
                    }
                    else if (attr is AppSettingDateTimeAttribute dateTimeAttr)
                    {
                        hasDefault = true;
                        prop.SetValue(_cachedSettings, dateTimeAttr.DefaultValue);
                        break;
                    }
                }

                if (!hasDefault)
                {
                    throw new ArgumentException($"no default value for '{prop.Name}'");
                }
            }
        }

        private void InitializeCacheFromDB()
        {
            // A row whose key is no longer a setting is logged and skipped; the rows after it are
            // still read.
            try
            {
                var dbSettings = _applicationSettingsRepository.GetApplicationSettings();
                foreach (ApplicationSetting setting in dbSettings)
                {
                    if (!s_settingKeyToPropName.ContainsKey(setting.Key))
                    {
                        _logger.Error($"setting '{setting.Key}' in DB unknown");
                        continue;
                    }

                    var prop = GetSettingProperty(setting.Key);
                    if (prop.PropertyType == typeof(string))
                    {
                        // Strings are taken verbatim, matching how Set stores them.
                        prop.SetValue(_cachedSettings, setting.Value);
                    }
                    else if (prop.PropertyType == typeof(bool))
                    {
                        // A row that fails to parse is logged and leaves the default in place;
                        // bool.TryParse accepts the "True" and "False" that Set writes, in any
                        // letter case.
                        if (!bool.TryParse(setting.Value, out bool val))
                        {
                            _logger.Error($"setting '{setting.Key}' in DB not a bool");
                        }
                        else
                        {
                            prop.SetValue(_cachedSettings, val);
                        }
                    }
                    else if (prop.PropertyType == typeof(DateTimeOffset))
                    {
                        // Set stores dates in the round-trip "o" format, which this
                        // invariant-culture parse reads back to the same offset value.
                        if (!DateTimeOffset.TryParse(setting.Value, CultureInfo.InvariantCulture, out DateTimeOffset val))
                        {
                            _logger.Error($"setting '{setting.Key}' in DB not a DateTimeOffset");
                        }
                        else
                        {
                            prop.SetValue(_cachedSettings, val);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A repository failure stops reading the remaining rows; rows already applied
                // stay, and construction still succeeds.
                _logger.Error("error getting settings from DB: " + ex.Message);
            }
        }

        public global::GG.Models.ApplicationSettings.ApplicationSettings GetApplicationSettings()
        {
            lock (_cacheLock)
            {
                // The lock covers only the reference read; the caller gets the same object that
                // Set later modifies.
                return _cachedSettings;
            }
        }

        /// <summary>
        /// Resolves the key in two steps, key to property name and then name to property; an
        /// unknown key throws ArgumentException, which the getters catch and Set lets through.
        /// </summary>
        private static PropertyInfo GetSettingProperty(string key)
        {
            if (s_settingKeyToPropName.TryGetValue(key, out string? propName))
            {
                return s_applicationSettingsType.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public)
                    ?? throw new ArgumentException($"unknown property '{propName}'");
            }

            throw new ArgumentException($"unknown {nameof(key)} '{key}'");
        }

        /// <summary>
        /// The value's runtime type must match the registered type exactly; for example, Set with
        /// the string "true" on a bool key takes the string branch and throws "not a string", and
        /// nothing is written.
        /// </summary>
        public void Set(string key, object value)
        {
            lock (_cacheLock)
            {
                PropertyInfo prop = GetSettingProperty(key);

                if (!s_settingsTypes.TryGetValue(key, out Type? expectedType))
                {
                    throw new ArgumentException($"unknown {nameof(key)} '{key}'");
                }

                string serializedValue;
                if (value is string stringValue)
                {
                    if (expectedType != typeof(string))
                    {
                        throw new ArgumentException($"setting '{key}' not a string");
                    }

                    // no need to 'serialize' strings since db stores them as is
                    serializedValue = stringValue;
                }
                else if (value is bool boolValue)
                {
                    if (expectedType != typeof(bool))
                    {
                        throw new ArgumentException($"setting '{key}' not a bool");
                    }

                    // bool.ToString produces "True" or "False", which the load path parses back.
                    serializedValue = boolValue.ToString();
                }
                else if (value is DateTimeOffset dtVal)
                {
                    if (expectedType != typeof(DateTimeOffset))
                    {
                        throw new ArgumentException($"setting '{key}' not a DateTimeOffset");
                    }

                    serializedValue = dtVal.ToString("o");
                }
                else
                {
                    throw new ArgumentException("unsupported setting type provided");
                }

                ApplicationSetting appSetting = new ApplicationSetting { Key = key, Value = serializedValue };
                // The database is written before the cache; if the repository throws, the cache,
                // the event and the broadcast are all skipped, so the cache still matches the
                // database.
                _applicationSettingsRepository.UpdateApplicationSetting(appSetting);
                prop.SetValue(_cachedSettings, value);
                // Handlers run while the lock is held, so any other thread calling Set or a getter
                // waits until they return.
                SettingChanged?.Invoke(this, new SettingChangedEventArgs
                {
                    Key = key,
                    Value = value
                });
                // AppsTrayService watches sent messages for exactly this event.
                _eventManagerService.SendMessage(AppSettingChangedMessage.Build(key, value), ConnectionGroup.All);
            }
        }

        public string GetString(string key)
        {
            lock (_cacheLock)
            {
                try
                {
                    var prop = GetSettingProperty(key);
                    // The indexer cannot miss here: GetSettingProperty has already accepted the
                    // key, and the static constructor fills both maps with the same keys.
                    if (s_settingsTypes[key] != typeof(string))
                    {
                        throw new ArgumentException($"setting '{key}' is not a string");
                    }
                    // A null stored string is returned as empty.
                    return prop.GetValue(_cachedSettings) as string ?? string.Empty;
                }
                catch (ArgumentException ex)
                {
                    _logger.Error("error getting setting: " + ex.Message);
                    return string.Empty;
                }
            }
        }

        public bool GetBool(string key)
        {
            lock (_cacheLock)
            {
                try
                {
                    var prop = GetSettingProperty(key);
                    if (s_settingsTypes[key] != typeof(bool))
                    {
                        throw new ArgumentException($"setting '{key}' is not a bool");
                    }
                    // The cast only yields null if the stored value is not a bool, in which case
                    // false is returned.
                    return prop.GetValue(_cachedSettings) as bool? ?? false;
                }
                catch (ArgumentException ex)
                {
                    _logger.Error("error getting setting: " + ex.Message);
                    return false;
                }
            }
        }

        public DateTimeOffset GetDateTimeOffset(string key)
        {
            lock (_cacheLock)
            {
                try
                {
                    var prop = GetSettingProperty(key);
                    if (s_settingsTypes[key] != typeof(DateTimeOffset))
                    {
                        throw new ArgumentException($"setting '{key}' is not a DateTimeOffset");
                    }
                    // DateTimeOffset.MinValue is the fallback both for a failed lookup and for a
                    // non-date value.
                    return prop.GetValue(_cachedSettings) as DateTimeOffset? ?? DateTimeOffset.MinValue;
                }
                catch (ArgumentException ex)
                {
                    _logger.Error("error getting setting: " + ex.Message);
                    return DateTimeOffset.MinValue;
                }
            }
        }
    }
}
