/*
 * Declares registering named HTTP and HTTPS clients, each returning a bool, a nullable lookup by
 * name, and unregistration.
 */
namespace GG.Services.HttpClients
{
    public interface IHttpClientRepository
    {
        bool RegisterHttpClient(string name, System.Uri uri, bool useAuth);

        bool RegisterHttpsClient(string name, System.Uri uri, string certText, bool useAuth);

        IGGHttpClient? Resolve(string name);

        void UnRegisterClients();
    }
}
