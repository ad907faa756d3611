/*
 * Which third-party certificate VerifyExistenceAndCertificate may accept; None is one of the
 * choices.
 */
namespace MidaLin.Verification
{
	public enum AllowedThirdPartyCertificate
	{
		None,
		AVolute,
		Conexant,
		DTS,
		Microsoft,
		MicrosoftHCK
	}
}
