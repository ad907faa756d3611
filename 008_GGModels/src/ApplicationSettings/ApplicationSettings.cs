/*
 * Record of user-facing application settings, where each property carries an attribute that pairs
 * a camelCase storage key with a default value. The defaults live only in the attributes. The
 * record's own initial values are false for every bool, empty for the strings, and
 * default(DateTimeOffset) for the date, which can differ from the attribute default. For example,
 * PersonalizationEnabled starts false here although its attribute default is true. Its properties
 * are settable, and equality compares all of them by value.
 */
using System;
using GG.Models.Attributes;

namespace GG.Models.ApplicationSettings;

public record ApplicationSettings
{
    [AppSettingBool("personalizationEnabled", true)]
    public bool PersonalizationEnabled { get; set; }

    /// <summary>
    /// The attribute default is the literal marker system_default, not an actual locale code.
    /// </summary>
    [AppSettingString("locale", @"system_default")]
    public string Locale { get; set; } = string.Empty;

    [AppSettingBool("betaUpdatesEnabled", false)]
    public bool BetaUpdatesEnabled { get; set; }

    [AppSettingBool("shouldAutoStart", true)]
    public bool ShouldAutoStart { get; set; }

    [AppSettingBool("overlayEnabled", true)]
    public bool OverlayEnabled { get; set; }

    [AppSettingBool("loadoutsEligible", false)]
    public bool LoadoutsEligible { get; set; }

    [AppSettingBool("autoDeployLoadouts", true)]
    public bool AutoDeployLoadouts { get; set; }

    [AppSettingBool("autoApplyQuicksetPresets", false)]
    public bool AutoApplyQuicksetPresets { get; set; }

    [AppSettingBool("autoApplyQuicksetMousePresets", false)]
    public bool AutoApplyQuicksetMousePresets { get; set; }

    [AppSettingBool("autoApplyQuicksetSonarPresets", true)]
    public bool AutoApplyQuicksetSonarPresets { get; set; }

    [AppSettingBool("quicksetProfilesEnabled", false)]
    public bool QuicksetProfilesEnabled { get; set; }

    /// <summary>
    /// The attribute default is the string blinkAddGame, while the property itself starts empty.
    /// </summary>
    [AppSettingString("quicksetBlinkingButton", "blinkAddGame")]
    public string QuicksetBlinkingButton { get; set; } = string.Empty;

    [AppSettingBool("autoFlattenEQEnabled", true)]
    public bool AutoFlattenEQEnabled { get; set; }

    /// <summary>
    /// The attribute default is a far-future UTC timestamp in round-trip ISO 8601 text, so it must
    /// be parsed into a DateTimeOffset.
    /// </summary>
    [AppSettingDateTime("advancedAudioFirstViewDate", "9999-01-01T00:00:00.0000000Z")]
    public DateTimeOffset AdvancedAudioFirstViewDate { get; set; }

    [AppSettingBool("enableAutomaticGameScanning", true)]
    public bool EnableAutomaticGameScanning { get; set; }

    [AppSettingBool("deviceOwner", false)]
    public bool DeviceOwner { get; set; }

    [AppSettingBool("engineAdvancedFeature", false)]
    public bool EngineAdvancedFeature { get; set; }
}
