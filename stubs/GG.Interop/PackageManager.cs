// Stand-in for the WinRT Appx package API (Windows.Management.Deployment.PackageManager,
// Windows.ApplicationModel.Package, Windows.Storage.StorageFolder): the members 005 calls.
// Appx packages exist only on Windows; here the lookup is not available.
namespace Windows.Management.Deployment;

public class PackageManager
{
    /// <summary>The packages installed for the user (an empty id: the current user).</summary>
    public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        => throw new PlatformNotSupportedException("Appx packages are a Windows feature.");
}

public class Package
{
    public StorageFolder? InstalledLocation { get; init; }
}

public class StorageFolder
{
    public required string Path { get; init; }
}
