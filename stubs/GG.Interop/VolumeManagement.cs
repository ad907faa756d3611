// Stand-in for GG.Interop's volume management service (kernel32 FindFirstVolumeW/FindNextVolumeW,
// GetVolumePathNamesForVolumeNameW, GetFileInformationByHandle). Declarations only: the members
// 005 calls.
namespace GG.Interop.Services.VolumeManagement;

public interface IVolumeManagementService
{
    /// <summary>Each volume GUID path (\\?\Volume{…}\) with its mount paths (drive letters and folders).</summary>
    Dictionary<string, List<string>> GetAllVolumesWithPaths();

    /// <summary>The identity of the file, null when it cannot be opened.</summary>
    VolumeFileIdentity? GetFileIdentity(string path);
}

/// <summary>A file's identity: the serial number of its volume and its file index on that volume.</summary>
public readonly record struct VolumeFileIdentity(ulong VolumeSerialNumber, ulong FileIndex);
