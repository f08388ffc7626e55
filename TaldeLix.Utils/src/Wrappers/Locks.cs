/*
 * Disposable wrappers that release a held Mutex or SemaphoreSlim exactly once, returned by the
 * lock extensions.
 */
namespace TaldeLix.Utils.Wrappers;

public class ReleaseWrapperMutex : IDisposable
{
    private readonly Mutex _mutex;
    private bool _isDisposed;

    public ReleaseWrapperMutex(Mutex mutex) => _mutex = mutex;

    public void Dispose()
    {
        // The flag makes a repeated Dispose a no-op. A Mutex must also be released on the thread
        // that acquired it.
        if (_isDisposed) return;
        
        _mutex.ReleaseMutex();
        _isDisposed = true;
    }
}


public class ReleaseWrapperSemaphore : IDisposable
{
    private readonly SemaphoreSlim _semaphore;
    private bool _isDisposed;

    public ReleaseWrapperSemaphore(SemaphoreSlim semaphore) => _semaphore = semaphore;

    public void Dispose()
    {
        // Without the flag, a second Dispose would release a slot this holder never acquired.
        if (_isDisposed) return;
        
        _semaphore.Release();
        _isDisposed = true;
    }
}
