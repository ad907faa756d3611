/*
 * Returns a path's raw reparse buffer, which SymlinkCheck parses for its tag.
 */
namespace MidaLin.Verification
{
	public interface IReparsePoint
	{
		byte[] ReadReparsePoint(string path);
	}
}
