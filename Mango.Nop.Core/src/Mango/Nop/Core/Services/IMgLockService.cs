/*
 * Exposes one shared SemaphoreSlim that callers wait on and release to run work one at a time.
 */
using System.Threading;

namespace Mango.Nop.Core.Services;

public interface IMgLockService
{
    SemaphoreSlim SemaphoreSlim { get; }
}
