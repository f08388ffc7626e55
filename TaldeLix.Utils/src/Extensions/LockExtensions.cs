/*
 * Acquires a Mutex or SemaphoreSlim and returns a wrapper whose Dispose releases it, so the lock
 * can be held in a using block.
 */
using TaldeLix.Utils.Wrappers;

namespace TaldeLix.Utils.Extensions;

public static class LockExtensions
{
    public static IDisposable UseWaitOne(this Mutex mutex)
    {
        mutex.WaitOne();
        return new ReleaseWrapperMutex(mutex);
    }

    public static IDisposable UseWait(this SemaphoreSlim semaphore, CancellationToken cancelToken = default)
    {
        // A cancelled wait throws before any wrapper exists, so nothing is left to release.
        semaphore.Wait(cancelToken);
        return new ReleaseWrapperSemaphore(semaphore);
    }
    
    public static async Task<IDisposable> UseWaitAsync(this SemaphoreSlim semaphore, CancellationToken cancelToken = default)
    {
        // The continuation does not need the caller's synchronization context.
        await semaphore.WaitAsync(cancelToken).ConfigureAwait(false);
        return new ReleaseWrapperSemaphore(semaphore);
    }
}
