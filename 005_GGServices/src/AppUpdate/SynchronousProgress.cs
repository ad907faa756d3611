namespace GG.Services.AppUpdate;

/// <summary>
/// Reports progress on the reporting thread, unlike Progress&lt;T&gt;, which posts to a
/// synchronization context.
/// </summary>
public class SynchronousProgress<T>(Action<T> handler) : IProgress<T>
{
    public void Report(T value) => handler(value);
}
