namespace GG.Services.HttpClients
{
    /// <summary>
    /// HTTP client for remote servers (absolute URIs), with a download that resumes a partial file.
    /// </summary>
    public interface IRemoteHttpClient
    {
        Task<HttpResponseMessage> GetAsync(Uri uri);

        /// <summary>Downloads uri into path, continuing from the bytes already there; returns the file's size.</summary>
        Task<long> ResumeDownload(Uri uri, string path, IProgress<int>? progress);
    }
}
