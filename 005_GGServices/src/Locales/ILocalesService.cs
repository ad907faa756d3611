/*
 * Declares locale lookups, and localized text either as a whole JSON document or by key.
 */
using System.Text.Json;

namespace GG.Services.Locales;

public interface ILocalesService
{
    string GetLocale();

    IEnumerable<Models.Locales.Locale> GetAllLocales();

    string GetSystemDefaultLocale();

    JsonDocument GetAllLocalizedText();

    string GetLocalizedText(string key);
}
