/*
 * Gives scene work its own lazily created _NorvefenThreadPool, built with the same limits as the
 * database pool but as a separate instance, and exposes static methods to queue work, read
 * counters including testValue, run the pool's Test routine and adjust the thread limits within
 * fixed ranges.
 */
using System.Threading;

internal sealed class _SceneThreadPool_
{
    static _NorvefenThreadPool _context = null;
    
    internal static _NorvefenThreadPool instance
    {
        get {
            // Locking on the type lets only one of several concurrent first calls build the pool;
            // every later read returns that same instance.
            lock(typeof(_SceneThreadPool_)) {
                if (_context == null) {
                    _context = new _NorvefenThreadPool (36, 8, (60 * 5) *  576);
                }
            }
            return _context;
        }
    }
}

internal static class SceneThreadPool
{
    public static int GetTestValue()
    {
        // Count of timed-out idle waits that still found work handed over; ResetTestValue sets it
        // back to zero.
        return _SceneThreadPool_.instance.testValue;
    }
    
    public static void ResetTestValue()
    {
        _SceneThreadPool_.instance.testValue = 0;
    }
    
    public static void Test()
    {
        _SceneThreadPool_.instance.Test();
    }

	public static void QueueUserWorkItem (WaitCallback callback, object state)
	{
        _SceneThreadPool_.instance.QueueUserWorkItem (callback, state);
	}

    public static void QueueUserWorkItem (WaitCallback callback)
    {
        _SceneThreadPool_.instance.QueueUserWorkItem (callback, null);
    }
    
    public static int GetAvailableThreads ()
    {
        return _SceneThreadPool_.instance._maxWorkerThreadCount - _SceneThreadPool_.instance.GetWorkerThreads();
    }
    
    public static int GetQueuedUserWorkItems ()
    {
        return _SceneThreadPool_.instance.GetWorkItemCount();
    }
    
    public static int GetWorkerThreads ()
    {
        return _SceneThreadPool_.instance.GetWorkerThreads();
    }
    
    public static int GetSuspendedThreads ()
    {
        return _SceneThreadPool_.instance._suspendThread.Count;
    }
    
    public static bool SetMaxThreads (int workerThreads)
    {
        if (workerThreads > _SceneThreadPool_.instance._minWorkerThreadCount && workerThreads <= 1000 && workerThreads >= 8) {
            _SceneThreadPool_.instance._maxWorkerThreadCount = workerThreads;
            return true;
        }
        return false;
    }
    
    public static bool SetMinThreads (int workerThreads)
    {
        // Accepted only when positive and below the current maximum; raising it starts threads at
        // once, while lowering it only lets surplus workers exit when they next wake without work.
        if (workerThreads < _SceneThreadPool_.instance._maxWorkerThreadCount && workerThreads > 0) {
            _SceneThreadPool_.instance._SetMinThreads (workerThreads);
            return true;
        }
        return false;
    }

    public static bool SetThreadTTL (int workerSeconds)
    {
        if (workerSeconds > 5) {
            // Seconds above 5 become milliseconds, e.g. 30 sets 30000.
            _SceneThreadPool_.instance._maxWorkerThreadTimeout = workerSeconds * 1000;
            return true;
        }
        return false;
    }
}
