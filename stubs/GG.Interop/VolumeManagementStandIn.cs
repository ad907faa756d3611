// Linux stand-in for GG.Interop's volume management service (kernel32 FindFirstVolumeW/FindNextVolumeW,
// GetVolumePathNamesForVolumeNameW, GetFileInformationByHandle) over Linux's volumes: each mounted device, named
// /dev/block/<major>:<minor>, with the folders it is mounted on (/proc/self/mountinfo), and a file's identity from
// its device and inode numbers. Not used on Windows.
using System.Text.RegularExpressions;
using Mono.Unix;

namespace GG.Interop.Services.VolumeManagement;

public sealed class VolumeManagementStandIn : IVolumeManagementService
{
    public Dictionary<string, List<string>> GetAllVolumesWithPaths()
    {
        var volumes = new Dictionary<string, List<string>>();
        // Fields: mount id, parent id, major:minor, root, mount point (spaces written as \040), …
        foreach (string[] fields in File.ReadLines("/proc/self/mountinfo").Select(line => line.Split(' ')))
        {
            string volume = "/dev/block/" + fields[2];
            if (!volumes.TryGetValue(volume, out List<string>? mountPaths))
            {
                volumes[volume] = mountPaths = [];
            }

            mountPaths.Add(Regex.Unescape(fields[4]));
        }

        return volumes;
    }

    public VolumeFileIdentity? GetFileIdentity(string path)
    {
        var file = new UnixFileInfo(path);
        return file.Exists ? new VolumeFileIdentity((ulong)file.Device, (ulong)file.Inode) : null;
    }
}
