namespace GG.Services.ForegroundAppDetection
{
    /// <summary>
    /// Has no members: the service works from the focus events it subscribes to.
    /// </summary>
    public interface IForegroundAppDetectionService : IDisposable
    {
    }
}
