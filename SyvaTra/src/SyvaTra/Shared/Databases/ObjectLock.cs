/*
 * Hands out one semaphore per type, made on first request with a count of one, so callers that
 * await it for the same type run one at a time.
 */
namespace SyvaTra.Shared.Databases;

public static class ObjectLock
{
    private static readonly Dictionary<Type, SemaphoreSlim> SemaphoresByType = new();

    public static SemaphoreSlim GetSemaphore<TObject>()
    {
        // The lock makes check-and-insert one step, so two concurrent first calls can't create two
        // semaphores for one type.
        lock (SemaphoresByType)
        {
            if (!SemaphoresByType.TryGetValue(typeof(TObject), out var semaphore))
            {
                semaphore = new SemaphoreSlim(1);
                SemaphoresByType[typeof(TObject)] = semaphore;
            }

            return semaphore;
        }
    }
}
