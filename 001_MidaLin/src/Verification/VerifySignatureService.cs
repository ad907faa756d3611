/*
 * Wraps one file path in WinTrust structures and asks the injected IWinVerifyService to verify its
 * embedded signature, returning that call's result unchanged.
 */
using System;
using MidaLin.Verification.WindowsHelpers;

namespace MidaLin.Verification
{
	public class VerifySignatureService : IVerifySignatureService
	{
		/// <summary>
		/// Passed as the window handle; -1 tells WinVerifyTrust that there is no interactive user
		/// to show any UI to.
		/// </summary>
		private static readonly IntPtr s_invalidHandleValue = new IntPtr(-1);
		private static readonly string s_winTrustActionGenericVerifyV2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

		private readonly IWinVerifyService _winVerifyService;

		public VerifySignatureService(IWinVerifyService winVerifyService)
		{
			_winVerifyService = winVerifyService ?? throw new ArgumentNullException(nameof(winVerifyService));
		}

		/// <summary>
		/// Calls WinVerifyTrust to verify file is signed
		/// </summary>
		/// <param name="fileName">The path to the file</param>
		/// <returns>The WinVerifyTrust result</returns>
		public WinVerifyTrustResult VerifyEmbeddedSignature(string fileName)
		{
			WinVerifyTrustResult result;

			// The trust data wraps the file info, so both stay alive through the call and are
			// disposed, data first, before the result is returned.
			using (WinTrustFileInfo winTrustFileInfo = new WinTrustFileInfo(fileName))
			using (WinTrustData winTrustData = new WinTrustData(winTrustFileInfo))
			{
				Guid wintrustActionGenericVerifyV2 = new Guid(s_winTrustActionGenericVerifyV2);
				result = _winVerifyService.WinVerifyTrust(s_invalidHandleValue, wintrustActionGenericVerifyV2, winTrustData);
			}

			return result;
		}
	}
}
