namespace GG.Services.Utilities;

using System;

/// <summary>
/// Sanitizes paths while ensuring applications match entries in the steelseries engine database.
/// </summary>
internal static class DBApplicationPathSanitizer
{
    /// <summary>
    /// Order matters: Sysnative correction runs first because it matches the backslashed original
    /// path. Example: "C:\Program Files (x86)\Foo\Foo.exe" becomes "c:/programfiles/foo/foo.exe".
    /// </summary>
    internal static string Sanitize(string inPath, bool dirSuffix = false)
    {
        string path = SysNativePathCorrection(inPath);
        path = path.ToLowerInvariant();
        path = path.Replace(" ", string.Empty);
        path = path.Replace('\\', '/');
        if (path.EndsWith(".app", StringComparison.Ordinal))
        {
            path = path[..^".app".Length];
        }
        // Anything inside a .app bundle collapses to the bundle path without its extension, e.g.
        // "/apps/foo.app/contents/x" becomes "/apps/foo".
        var appFolderPathStart = path.IndexOf(".app/", StringComparison.Ordinal);
        if (appFolderPathStart >= 0)
        {
            path = path[..appFolderPathStart];
        }

        path = path.Replace("(x86)", string.Empty);

        // MSI patching service requires the path to end with a slash when cabinet upgrading while
        // the database (or launch process in general) requires no slashes
        if (dirSuffix && !path.EndsWith('/') && path != string.Empty)
        {
            path = path + "/";
        }

        return path;
    }

    // Sysnative redirection is an artifact of wow6432 emulation, and is not the proper path
    // We should instead use the corrected system directory everywhere
    internal static string SysNativePathCorrection(string path)
    {
        // An unset WINDIR gives an empty prefix, so then only paths starting with "\Sysnative" are
        // rewritten.
        string winDir = Environment.GetEnvironmentVariable("WINDIR") ?? string.Empty;

        string fakeSysNativePath = winDir + "\\Sysnative";
        string realSysNative = winDir + "\\System32";

        if (!path.StartsWith(fakeSysNativePath, StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }
        else
        {
            return realSysNative + path.Substring(fakeSysNativePath.Length);
        }
    }
}
