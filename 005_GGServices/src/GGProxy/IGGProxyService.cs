/*
 * Declares starting a proxy from an old GG server string and a certificate string.
 */
namespace GG.Services.GGProxy
{
    public interface IGGProxyService
    {
        void StartProxy(string oldGGServer, string oldGGCert);
    }
}
