/*
 * Gives database work its own lazily created _NorvefenThreadPool, separate from the scene pool,
 * and wraps it in static methods that queue work, report counts and change the thread limits
 * within fixed ranges.
 */
using System.Threading;

internal sealed class _DatabaseThreadPool_
{
    static _NorvefenThreadPool _context = null;
    
    internal static _NorvefenThreadPool instance
    {
        get {
            lock(typeof(_DatabaseThreadPool_)) {
                if (_context == null) {
                    // First access builds the pool with at most 36 and at least 8 workers; the
                    // third argument is an idle lifetime in seconds, which the constructor
                    // multiplies by 1000.
                    _context = new _NorvefenThreadPool (36, 8, (60 * 5) *  576);
                }
            }
            return _context;
        }
    }
}

internal static class DatabaseThreadPool
{
    public static void QueueUserWorkItem (WaitCallback callback, object state)
    {
        _DatabaseThreadPool_.instance.QueueUserWorkItem (callback, state);
    }
    
    public static void QueueUserWorkItem (WaitCallback callback)
    {
        _DatabaseThreadPool_.instance.QueueUserWorkItem (callback, null);
    }
    
    public static int GetAvailableThreads ()
    {
        // Threads that may still be created, e.g. a cap of 36 with 10 workers alive gives 26.
        return _DatabaseThreadPool_.instance._maxWorkerThreadCount - _DatabaseThreadPool_.instance.GetWorkerThreads();
    }
    
    public static int GetQueuedUserWorkItems ()
    {
        return _DatabaseThreadPool_.instance.GetWorkItemCount();
    }
    
    public static int GetWorkerThreads ()
    {
        return _DatabaseThreadPool_.instance.GetWorkerThreads();
    }
    
    public static int GetSuspendedThreads ()
    {
        return _DatabaseThreadPool_.instance._suspendThread.Count;
    }
    
    public static bool SetMaxThreads (int workerThreads)
    {
        // A new cap must stay above the current minimum and within 8 to 1000; only the value
        // changes, so workers already above a lowered cap keep running.
        if (workerThreads > _DatabaseThreadPool_.instance._minWorkerThreadCount && workerThreads <= 1000 && workerThreads >= 8) {
            _DatabaseThreadPool_.instance._maxWorkerThreadCount = workerThreads;
            return true;
        }
        return false;
    }
    
    public static bool SetMinThreads (int workerThreads)
    {
        if (workerThreads < _DatabaseThreadPool_.instance._maxWorkerThreadCount && workerThreads > 0) {
            _DatabaseThreadPool_.instance._SetMinThreads (workerThreads);
            return true;
        }
        return false;
    }

    public static bool SetThreadTTL (int workerSeconds)
    {
        if (workerSeconds > 5) {
            // The new lifetime, in milliseconds, takes effect from each worker's next idle wait.
            _DatabaseThreadPool_.instance._maxWorkerThreadTimeout = workerSeconds * 1000;
            return true;
        }
        return false;
    }
}
