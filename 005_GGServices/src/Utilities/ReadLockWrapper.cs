using System.Threading;

namespace GG.Services.Utilities;

/// <summary>
/// Wrapper that allows capture of an object with read lock until released.
/// </summary>
/// <typeparam name="T">object type</typeparam>
public class ReadLockWrapper<T> : IDisposable
{
    /// <summary>
    /// Object stored in the wrapper.
    /// </summary>
    public T Object { get; init; }

    /// <summary>
    /// Create a read-locked hold on the object.
    /// </summary>
    /// <param name="obj">Object to be locked</param>
    /// <param name="rwl">Read write lock</param>
    public ReadLockWrapper(T obj, ReaderWriterLockSlim rwl)
    {
        this.Object = obj;

        this._rwl = rwl;
        // The read lock is held from construction until Dispose. ReaderWriterLockSlim read locks
        // belong to a thread, so dispose on the thread that created the wrapper.
        rwl.EnterReadLock();
    }

    private bool isDisposed;
    private readonly ReaderWriterLockSlim _rwl;

    /// <summary>
    /// Releases read lock when disposed.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Upon dispose, release the lock
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls release the lock only once, since exiting an
        // unheld read lock throws.
        if (this.isDisposed)
        {
            return;
        }

        this.isDisposed = true;
        this._rwl.ExitReadLock();
    }
}
