using System;
using System.Threading;

/// <summary>
/// Monitor lock with a timeout, used as <c>using (TimedLock.Lock(obj)) { ... }</c>.
/// </summary>
public struct TimedLock : IDisposable
{
    private static readonly TimeSpan timeout = TimeSpan.FromSeconds(10);

    private readonly object _target;

    private TimedLock(object target)
    {
        _target = target;
    }

    /// <summary>
    /// Enters the lock of o, or throws a TimeoutException when it stays taken past the timeout.
    /// </summary>
    public static TimedLock Lock(object o)
    {
        if (!Monitor.TryEnter(o, timeout))
        {
            throw new TimeoutException("TimedLock: lock not acquired within " + timeout.TotalSeconds + " s.");
        }
        return new TimedLock(o);
    }

    /// <summary>
    /// Exits the lock.
    /// </summary>
    public void Dispose()
    {
        Monitor.Exit(_target);
    }
}
