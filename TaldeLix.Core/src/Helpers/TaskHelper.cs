using System.Runtime.CompilerServices;
using TaldeLix.Core.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TaldeLix.Core.Helpers;

public static class TaskHelper
{
    /// <summary>
    /// Blocks the calling thread until the async version finishes, so calling it on a thread that
    /// the awaited continuation needs can stall it.
    /// </summary>
    public static bool WaitTo(Func<bool> predicate, int msTimeout = 10000, int msDelay = 5, int msFirstDelay = 0) =>
        WaitToAsync(predicate, msTimeout, msDelay, msFirstDelay).GetAwaiter().GetResult();

    public static bool WaitTo(Func<bool> predicate, int msTimeout, int msDelay, int msFirstDelay, CancellationToken cancellationToken) =>
        WaitToAsync(predicate, msTimeout, msDelay, msFirstDelay, cancellationToken).GetAwaiter().GetResult();

    /// <summary>
    /// Checks the predicate until it's true or the timeout expires.
    /// </summary>
    /// <param name="predicate">Function containing the check</param>
    /// <param name="msTimeout">Timeout in milliseconds (default: 10000)</param>
    /// <param name="msDelay">Check every .. millisecond (default: 5)</param>
    /// <param name="msFirstDelay">First delay in milliseconds (default: 0)</param>
    public static Task<bool> WaitToAsync(Func<bool> predicate, int msTimeout = 10000, int msDelay = 5, int msFirstDelay = 0) =>
        WaitToAsync(predicate, msTimeout, msDelay, msFirstDelay, CancellationToken.None);

    /// <summary>
    /// Checks the predicate until it's true, the timeout expires, or cancellation is requested.
    /// </summary>
    /// <param name="predicate">Function containing the check</param>
    /// <param name="msTimeout">Timeout in milliseconds (default: 10000)</param>
    /// <param name="msDelay">Check every .. millisecond (default: 5)</param>
    /// <param name="msFirstDelay">First delay in milliseconds (default: 0)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Returns predicate's result (true/false)</returns>
    public static async Task<bool> WaitToAsync(Func<bool> predicate, int msTimeout, int msDelay, int msFirstDelay, CancellationToken cancellationToken)
    {
        // The deadline is set before the first delay, so msFirstDelay counts against msTimeout;
        // TickCount64 does not wrap, unlike TickCount.
        var endTick = Environment.TickCount64 + msTimeout;

        // Initial delay
        if (msFirstDelay > 0)
            await Task.Delay(msFirstDelay, cancellationToken).ConfigureAwait(false);

        // First check - return immediately if predicate is true
        if (predicate()) return true;

        // Use PeriodicTimer instead of Task.Delay in loop - much more efficient for repeated delays
        // It maintains precise timing and doesn't accumulate drift
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(msDelay));

        // The predicate can run once more after the deadline passes, through the final check
        // below, so a true result at the deadline still counts.
        while (Environment.TickCount64 < endTick)
        {
            // Cancellation throws here, but a cancel that arrives during the timer wait ends the
            // loop quietly and falls through to the final check.
            cancellationToken.ThrowIfCancellationRequested();

            if (predicate()) return true;

            // Wait for next tick - more efficient than Task.Delay in loop
            try
            {
                if (!await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
                {
                    // WaitForNextTickAsync returns false only once the timer is disposed.
                    break; // Timer was stopped/disposed
                }
            }
            catch (OperationCanceledException)
            {
                break; // Cancellation requested
            }
        }

        // Final check
        return predicate();
    }


    /// <summary>
    /// Completed, non-faulted tasks need no observer; faulted ones are still awaited so their
    /// exception is observed and dropped.
    /// </summary>
    public static void Forget(this Task task)
    {
        if (task.IsCompleted && !task.IsFaulted) return;

        _ = InnerForget(task);
    }

    /// <summary>
    /// A ValueTask may be awaited only once, so it must not be awaited or read again after it is
    /// passed here.
    /// </summary>
    public static void Forget(this ValueTask task)
    {
        if (task.IsCompleted && !task.IsFaulted) return;

        _ = InnerForget(task);
    }

    internal static async Task InnerForget(Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch
        {
            /*ignore*/
        }
    }
    internal static async Task InnerForget(ValueTask task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch
        {
            /*ignore*/
        }
    }

    /// <summary>
    /// Exceptions thrown by the action are swallowed by Forget and never reach the caller.
    /// </summary>
    public static void RunOnThreadPool(this Action action) => ToThreadPoolTask(action).Forget();
    /// <summary>
    /// The function's result is thrown away; only the fact that it ran matters.
    /// </summary>
    public static void RunOnThreadPool<T>(this Func<T> func) => ToThreadPoolTask(func).Forget();

    public static Task ToThreadPoolTask(this Action action) => Task.Run(action);

    public static Task<T> ToThreadPoolTask<T>(this Func<Task<T>> func) => Task.Run(func);
    public static Task<T> ToThreadPoolTask<T>(this Func<T> func) => Task.Run(func);
}
