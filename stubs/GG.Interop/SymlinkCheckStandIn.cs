// Linux stand-in for GG.Interop's symlink check: the file and each folder above it are read with readlink, as 001's
// stand-in (stubs/MidaLin.WindowsHelpers) does; a symbolic link anywhere on the path refuses it. Not used on Windows.
using GG.Models.Certificate;
using MidaLin.Verification.WindowsHelpers;

namespace GG.Interop.Services.Symlink;

public sealed class SymlinkCheckStandIn : ISymlinkCheckService
{
    public VerificationStatus CheckForSymlink(string path)
    {
        for (var current = Path.GetFullPath(path); current != null; current = Path.GetDirectoryName(current))
        {
            if (WinIO.ReadLink(current) != null)
            {
                return VerificationStatus.STATUS_FILEPATH_SYMLINK;
            }
        }
        return VerificationStatus.STATUS_OK;
    }
}
