namespace MidaLin.Verification
{
	/// <summary>
	/// Results of WinVerifyTrust (wintrust.h); anything but ERROR_SUCCESS means the signature is not trusted.
	/// </summary>
	public enum WinVerifyTrustResult : uint
	{
		ERROR_SUCCESS = 0,
		TRUST_E_SUBJECT_NOT_TRUSTED = 0x800B0004,
		TRUST_E_NOSIGNATURE = 0x800B0100
	}
}
