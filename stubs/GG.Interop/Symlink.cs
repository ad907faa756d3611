// Stand-in for GG.Interop's symlink check (a reparse-point check on the file and its folders).
// Declarations only: the members 005 calls.
using GG.Models.Certificate;

namespace GG.Interop.Services.Symlink;

public interface ISymlinkCheckService
{
    VerificationStatus CheckForSymlink(string path);
}
