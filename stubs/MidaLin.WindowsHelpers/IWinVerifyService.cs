// Stand-in for the Windows helper interface over wintrust.dll's WinVerifyTrust (not in the repo).
using System;

namespace MidaLin.Verification.WindowsHelpers
{
	public interface IWinVerifyService
	{
		WinVerifyTrustResult WinVerifyTrust(IntPtr hwnd, Guid pgActionID, WinTrustData pWVTData);
	}
}
