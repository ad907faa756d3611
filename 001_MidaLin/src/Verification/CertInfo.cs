/*
 * Pairs a certificate subject's common name with its country code.
 */
namespace MidaLin.Verification
{
	public class CertInfo
	{
		public CertInfo(string name, string countryCode)
		{
			Name = name;
			CountryCode = countryCode;
		}

		public string Name;
		public string CountryCode;
	}
}
