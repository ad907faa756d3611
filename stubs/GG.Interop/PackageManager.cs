// Stand-in for the WinRT Appx package API (Windows.Management.Deployment.PackageManager,
// Windows.ApplicationModel.Package, Windows.Storage.StorageFolder): the members 005 calls.
// Appx packages exist only on Windows: on Linux no package is installed, so the lookup finds none.
namespace Windows.Management.Deployment;

public class PackageManager
{
    /// <summary>The packages installed for the user (an empty id: the current user).</summary>
    public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        => [];
}

public class Package
{
    public StorageFolder? InstalledLocation { get; init; }
}

public class StorageFolder
{
    public required string Path { get; init; }
}
