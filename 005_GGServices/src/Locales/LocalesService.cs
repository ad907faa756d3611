/*
 * Resolves the UI locale and serves localized strings from a per-locale JSON file. The locale
 * comes from the "locale" setting, with "system_default" or an unrecognized value falling back to
 * a locale derived once from the installed UI culture. GetAllLocalizedText loads
 * "<InstallPath>/localization/<locale>.json" into a cached JsonDocument and reloads it lazily when
 * the resolved locale differs from the last one loaded. GetLocalizedText walks dot-separated keys
 * under the file's top-level "locale" object and returns the key itself on any failure. Changing
 * the "locale" setting broadcasts a locale-changed message to all connections.
 */
using GG.Services.ApplicationConfiguration;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Abstractions;
using System.Text.Json;
using GG.Services.ApplicationSettings;
using GG.Services.EventManager;
using GG.Models.WebSocket.Events;
using GG.Services.Socket.Server;
using SteelSeries.GG.Logging;
using ILogger = SteelSeries.GG.Logging.ILogger;

namespace GG.Services.Locales;

public class LocalesService : ILocalesService
{
    /// <summary>
    /// Supported locales: Iso is both an accepted setting value and the localization file name, and
    /// this order is the order GetAllLocales returns after its "system_default" entry.
    /// </summary>
    private static readonly ReadOnlyCollection<LocaleInfo> s_locales =
    [
        new()
        {
            Iso                   = "en_US",
            LanguageLocaleString  = "nativeLanguage.language.en_US"
        },
        new()
        {
            Iso                   = "pl",
            LanguageLocaleString  = "nativeLanguage.language.pl"
        },
        new()
        {
            Iso                   = "ru_RU",
            LanguageLocaleString  = "nativeLanguage.language.ru_RU"
        },
        new()
        {
            Iso                   = "fr",
            LanguageLocaleString  = "nativeLanguage.language.fr"
        },
        new()
        {
            Iso                   = "tr",
            LanguageLocaleString  = "nativeLanguage.language.tr"
        },
        new()
        {
            Iso                   = "de",
            LanguageLocaleString  = "nativeLanguage.language.de"
        },
        new()
        {
            Iso                   = "es",
            LanguageLocaleString  = "nativeLanguage.language.es"
        },
        new()
        {
            Iso                   = "zh_hans",
            LanguageLocaleString  = "nativeLanguage.language.zh_hans"
        },
        new()
        {
            Iso                   = "zh_hant",
            LanguageLocaleString  = "nativeLanguage.language.zh_hant"
        },
        new()
        {
            Iso                   = "ko",
            LanguageLocaleString  = "nativeLanguage.language.ko"
        },
        new()
        {
            Iso                   = "ja",
            LanguageLocaleString  = "nativeLanguage.language.ja"
        },
        new()
        {
            Iso                   = "it",
            LanguageLocaleString  = "nativeLanguage.language.it"
        },
        new()
        {
            Iso                   = "pt_br",
            LanguageLocaleString  = "nativeLanguage.language.pt_br"
        },
        new()
        {
            Iso                   = "pt",
            LanguageLocaleString  = "nativeLanguage.language.pt"
        },
        new()
        {
            Iso                   = "zh_HK",
            LanguageLocaleString  = "nativeLanguage.language.zh_HK"
        }
    ];

    private readonly IFileSystem     _fileSystem;
    private readonly IApplicationSettingsService     _applicationSettingsService;
    private readonly IApplicationConfigurationService     _applicationConfigurationService;
    /// <summary>
    /// Guards _localizedDocument and _lastLoaded together so the cache and its locale stay
    /// consistent.
    /// </summary>
    private readonly object _fileLoadLock = new();
    private readonly ILogger         _logger;
    /// <summary>
    /// Computed once in the constructor; later changes to the installed culture are not picked up.
    /// </summary>
    private readonly string          _systemDefaultLocale;
    /// <summary>
    /// Parsed file for _lastLoaded, disposed and replaced when a different locale is loaded.
    /// </summary>
    private          JsonDocument?   _localizedDocument;
    /// <summary>
    /// Locale whose load last ran, including a failed one, so a failed locale is not retried until
    /// the resolved locale changes.
    /// </summary>
    private          string?         _lastLoaded;

    public LocalesService(IFileSystem fileSystem,
        IApplicationSettingsService applicationSettingsService,
        IApplicationConfigurationService applicationConfigurationService,
        IEventManagerService eventManagerService,
        ICultureProvider cultureProvider,
        ILogger logger)
    {
        _fileSystem                =  fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationSettingsService            =  applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
        _applicationConfigurationService        =  applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
        ArgumentNullException.ThrowIfNull(eventManagerService);
        ArgumentNullException.ThrowIfNull(cultureProvider);
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _systemDefaultLocale = ConvertCultureToLocale(cultureProvider.InstalledUICulture);

        // Only changes to the "locale" key broadcast; the message is built without arguments.
        _applicationSettingsService.SettingChanged += (_, settingArgs) =>
        {
            if (settingArgs.Key != "locale")
            {
                return;
            }
            eventManagerService.SendMessage(
                LocaleChangedMessage.Build(),
                ConnectionGroup.All
            );
        };
    }

    /// <summary>
    /// Maps by two-letter language, with unknown languages (e.g. "nl") becoming en_US. Chinese uses
    /// zh_HK for zh-HK, zh_hant when the parent culture is zh-Hant (e.g. zh-TW), and zh_hans
    /// otherwise; Portuguese gives pt_br only for pt-BR.
    /// </summary>
    private static string ConvertCultureToLocale(CultureInfo cultureInfo)
        => cultureInfo.TwoLetterISOLanguageName switch
        {
            "pl"    => "pl",
            "ru"    => "ru_RU",
            "fr"    => "fr",
            "tr"    => "tr",
            "de"    => "de",
            "es"    => "es",
            "zh"    => cultureInfo.Name switch
            {
                "zh-HK" => "zh_HK",
                _       => cultureInfo.Parent.Name switch {
                    "zh-Hant" => "zh_hant",
                    _         => "zh_hans"
                }
            },
            "ko"    => "ko",
            "en"    => "en_US",
            "ja"    => "ja",
            "it"    => "it",
            "pt"    => cultureInfo.Name switch
            {
                "pt-BR"=> "pt_br",
                _       => "pt"
            },
            _       => "en_US"
        };

    /// <summary>
    /// The setting must exactly match (case-sensitively) one of the listed Iso values; anything
    /// else is logged and replaced by the system default.
    /// </summary>
    public string GetLocale()
    {
        var locale = _applicationSettingsService.GetString("locale");

        if (locale == "system_default")
        {
            return GetSystemDefaultLocale();
        }

        if (!s_locales.Any(l => l.Iso == locale))
        {
            _logger.Error($"unknown locale '{locale}', falling back to system default");
            return GetSystemDefaultLocale();
        }

        return locale;
    }

    /// <summary>
    /// Language names are rendered in the current UI locale, with a "system_default" entry first.
    /// </summary>
    public IEnumerable<Models.Locales.Locale> GetAllLocales() =>
        s_locales.Select(locale => new Models.Locales.Locale
        {
            Iso = locale.Iso,
            Language = GetLocalizedText(locale.LanguageLocaleString)
        }).Prepend(new Models.Locales.Locale
        {
            Iso = "system_default",
            Language = GetLocalizedText("main.language.systemDefault")
        });


    public string GetSystemDefaultLocale() => _systemDefaultLocale;

    public JsonDocument GetAllLocalizedText()
    {
        // The lock covers resolve, load and return, so concurrent callers do not both reload or
        // swap the document mid-read.
        lock (_fileLoadLock)
        {
            var locale = GetLocale();

            try
            {
                // Cache hit only when the resolved locale matches and a document exists; e.g. "de"
                // reads InstallPath/localization/de.json once.
                if (_lastLoaded == locale && _localizedDocument is not null) return _localizedDocument;

                var localeFilePath = Path.Combine(_applicationConfigurationService.InstallPath, "localization",
                    $"{locale}.json");
                using var localizedStream = _fileSystem.File.OpenRead(localeFilePath);
                // The old document is released only after the new file has opened; if opening
                // throws, the catch disposes it instead.
                _localizedDocument?.Dispose();
                // Cleared before parsing so a Parse failure leaves no disposed document referenced
                // when the catch takes over.
                _localizedDocument = null;
                _localizedDocument = JsonDocument.Parse(localizedStream);
            }
            catch (Exception e)
            {
                _logger.Error($"error loading locale {locale}: {e.Message}");

                _localizedDocument?.Dispose();
                // An empty object is cached, so every later lookup for this locale fails per key
                // and returns the key.
                _localizedDocument = JsonDocument.Parse("{}");
            }

            _lastLoaded = locale;

            return _localizedDocument;
        }
    }

    /// <summary>
    /// Prepends "locale" to the key path, e.g. "main.language.systemDefault" walks
    /// root.locale.main.language.systemDefault. A missing property, a non-object step or a
    /// non-string leaf is logged and the key is returned unchanged.
    /// </summary>
    public string GetLocalizedText(string key)
    {
        try
        {
            JsonElement root = GetAllLocalizedText().RootElement;
            foreach (var keyPart in key.Split('.').Prepend("locale"))
            {
                if (root.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("locale path contains a non-object part");
                root = root.GetProperty(keyPart);
            }
            if (root.ValueKind == JsonValueKind.String) return root.GetString()!;

            throw new ArgumentException("final locale path part not a string");
        }
        catch (Exception e)
        {
            _logger.Error($"error getting localized text `{key}`: {e.Message}");
            return key;
        }
    }
    /// <summary>
    /// Iso doubles as the setting value and file name; LanguageLocaleString is the key of that
    /// language's display name.
    /// </summary>
    private sealed record LocaleInfo
    {
        public required string Iso                  { get; set; }
        public required string LanguageLocaleString { get; set; }
    }
}
