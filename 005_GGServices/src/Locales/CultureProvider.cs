/*
 * Returns CultureInfo.InstalledUICulture through the ICultureProvider interface on each access.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace GG.Services.Locales;

[ExcludeFromCodeCoverage]
public class CultureProvider : ICultureProvider
{
    public CultureInfo InstalledUICulture => CultureInfo.InstalledUICulture;
}
