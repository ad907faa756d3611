/*
 * Exposes the installed UI culture as an injectable property.
 */
using System.Globalization;

namespace GG.Services.Locales;

public interface ICultureProvider
{
    CultureInfo InstalledUICulture { get; }
}
