/*
 * Implements a growable thread pool in which worker threads either run queued work items or park
 * in a suspended list, and new work is handed straight to a parked thread when one exists. With no
 * parked thread, the item goes into a queue and a separate creator thread is asked to start
 * another worker, up to the maximum count. A worker woken without work exits if more than the
 * minimum are alive; otherwise it waits again with no timeout. The worker count is guarded by
 * _wtobj, and whenever both the suspended list and the work queue are locked, the list is locked
 * first.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Per-worker record: its thread, its state, the event that wakes it, and the callback and
/// parameter it runs next.
/// </summary>
internal class _ThreadNode
{
    internal Thread thread;
    internal ThreadState state;
    internal AutoResetEvent awakeThread;
    internal WaitCallback callback;
    internal object parameter;
    
    internal _ThreadNode (WaitCallback threadController)
    {
        // CreateWorkerThread starts this thread and passes the node itself as the thread's
        // parameter.
        thread = new Thread (new ParameterizedThreadStart (threadController));
        thread.IsBackground = true;
        state = ThreadState.Preparing;
        // Starts unsignaled, so the new thread blocks until someone hands it work with Set.
        awakeThread = new AutoResetEvent (false);
        callback = null;
        parameter = null;
    }
    
    internal void Execute()
    {
        if (callback != null) {
            callback (parameter);
        }
    }
}

internal class _WorkItem
{
    public WaitCallback callback;
    public object parameter;
    
    public void Execute()
    {
        if (callback != null) {
            callback (parameter);
        }
    }
}

internal class _NorvefenThreadPool
{
    private object   _wtobj;
    internal int    _workerThreads;
    
    internal List<_ThreadNode>    _suspendThread;
    internal int    _maxWorkerThreadTimeout;
    
    internal int    _maxWorkerThreadCount;
    internal int    _minWorkerThreadCount;
    
	private Queue<_WorkItem> _workitems;
    private AutoResetEvent _wakeupAll;
    private AutoResetEvent _waitToCreateThread;
    private Queue<object> _threaditems;
    
    /// <summary>
    /// Counts wake-ups where the idle wait timed out but the worker had still been handed work
    /// (state Preparing).
    /// </summary>
    public int  testValue = 0;

    internal void Test ()
    {
        List<_WorkItem> q = new List<_WorkItem>();
        DateTime st0 = DateTime.Now;
        long ts0 = st0.Ticks;
        for (int i = 0; i < 500; i++) {
			q.Add (new _WorkItem());
        }
        DateTime st1 = DateTime.Now;
        long ts1 = st1.Ticks;
        for (int i = 0; i < 1000000; i++) {
            var r = q[0];
            q.Remove (r);
			q.Insert (0, r);
        }
        long ts2 = DateTime.Now.Ticks;
    }
    
    /// <summary>
    /// Raises the minimum and starts workers until the count reaches it; each new one runs an empty
    /// callback and then takes queued work or parks.
    /// </summary>
    internal void _SetMinThreads (int threads)
    {
        _minWorkerThreadCount = threads;
        while (true) {
            lock (_wtobj) {
                if (_workerThreads < _minWorkerThreadCount) {
                    _ThreadNode node = CreateWorkerThread();
                    node.state = ThreadState.Preparing;
                    node.callback = dummyCallback;
                    node.parameter = null;
                    node.awakeThread.Set();
                }
                else {
                    break;
                }
            }
        }
    }
    
    public _NorvefenThreadPool (int maxThreads, int minThreads, int threadTTL)
    {
        _wtobj = new object();
        _workerThreads = 0;
        
        _suspendThread = new List<_ThreadNode>();
        
        _maxWorkerThreadCount = maxThreads;
        _minWorkerThreadCount = minThreads;
        _maxWorkerThreadTimeout = threadTTL * 1000;

        _workitems = new Queue<_WorkItem>();
        _wakeupAll = new AutoResetEvent (false);
        _waitToCreateThread = new AutoResetEvent (false);
        _threaditems = new Queue<object>();

        // The empty callback only lets each starting worker make its first pass and park.
        for (int i = 0; i < _minWorkerThreadCount; i++) {
            _ThreadNode node = CreateWorkerThread();
            node.state = ThreadState.Preparing;
            node.callback = dummyCallback;
            node.parameter = null;
            node.awakeThread.Set();
        }
        
        // Lives as long as the process, waiting for requests queued by _QueueUserWorkItem.
        new Thread (new ThreadStart (WorkerThreadCreator)) { IsBackground = true } .Start ();
    }
    
    private void dummyCallback (object o)
    {
    }

    internal int GetWorkItemCount()
    {
        int n;
        lock (_workitems) {
            n = this._workitems.Count;
        }
        return n;
    }

    internal int GetWorkerThreads()
    {
        int n;
        lock (_wtobj) {
            n = _workerThreads;
        }
        return n;
    }
    
    /// <summary>
    /// Reserves a slot under _wtobj so concurrent callers cannot pass the cap, returning null once
    /// it is reached; the thread is started outside the lock.
    /// </summary>
    private _ThreadNode CreateWorkerThread()
    {
        _ThreadNode node;
        lock (_wtobj) {
            if (_workerThreads >= this._maxWorkerThreadCount) {
                return null;
            }
            node = new _ThreadNode (KernelWorkerThread);
            _workerThreads++;
        }
        
        node.thread.Start (node);
        
        return node;
    }

    private void WorkerThreadCreator()
    {
        _ThreadNode _node;
        object _o = null;
        while (true) {
            // _o holds the last token taken; while it is non-null the loop skips waiting, because
            // several Set calls before it wakes count as one signal. Example: two items queued
            // with no parked worker leave two tokens, and this loop starts two workers before
            // blocking again.
            if (_o == null) {
                this._waitToCreateThread.WaitOne();
            }

            lock (_threaditems) {
                if (_threaditems.Count () == 0) {
                    _o = null;
                    continue;
                }
                else {
                    _o = _threaditems.Dequeue ();
                }
            }
            
            // At the cap no thread is made and the token is just consumed; the queued item then
            // waits for an existing worker to finish.
            _node = CreateWorkerThread();
            if (_node != null) {
                _node.state = ThreadState.Preparing;
                _node.callback = dummyCallback;
                _node.parameter = null;
                _node.awakeThread.Set ();
            }
        }
    }

    private bool _QueueUserWorkItem (WaitCallback callback, object parameter)
    {
        _ThreadNode node;
        try {
		    lock (_suspendThread) {
                // No parked worker: queue the item and ask the creator thread for a new one;
                // whichever worker next checks the queue runs it.
                if (_suspendThread.Count == 0) {
                    _WorkItem wi = new _WorkItem();
                    wi.callback = callback;
                    wi.parameter = parameter;
                    lock (_workitems) {
                        this._workitems.Enqueue (wi);
                    }
                    // Awake all.
                    this._wakeupAll.Reset ();
                    lock (_threaditems) {
                        _threaditems.Enqueue (new object());
                    }
                    _waitToCreateThread.Set ();
                    return true;
                }

                // Index 0 holds the most recently parked worker, so recently busy threads are
                // reused first and those at the end stay idle long enough to time out.
                node = _suspendThread [0];
                _suspendThread.Remove (node);
                // State, callback and parameter are set under the node's lock before Set, and the
                // worker reads its state under the same lock after waking.
                lock (node) {
                    node.state = ThreadState.Preparing;
                    node.callback = callback;
                    node.parameter = parameter;
                    node.awakeThread.Set ();
                }
            }
            return true;
        }
        catch (Exception) { return false; }
    }
    
    public bool QueueUserWorkItem (WaitCallback callback)
    {
        return _QueueUserWorkItem (callback, null);
    }
    
    public bool QueueUserWorkItem (WaitCallback callback, object parameter)
    {
        return _QueueUserWorkItem (callback, parameter);
    }
    
    private void KernelWorkerThread (object parameter)
    {
        _ThreadNode myself = (_ThreadNode) parameter;
        
        _WorkItem w;
        
        AutoResetEvent[] autoEvents = { this._wakeupAll, myself.awakeThread };
        
        // Wait to begin.
        myself.awakeThread.WaitOne();
        
        int timeout = this._maxWorkerThreadTimeout;

        lock (myself) {
            myself.state = ThreadState.Running;
        }
        
        myself.Execute();
        
        while (true) {
            // Get a item.
            w = null;
            // Under both locks the worker either takes a queued item or marks itself Suspended and
            // parks at the front of the list, so no item can be queued between finding the queue
            // empty and joining the list.
            lock (_suspendThread) {
                lock (this._workitems) {
                    if (this._workitems.Count > 0) {
                        w = this._workitems.Dequeue ();
                    }
                    else {
                        lock (myself) {
                            myself.state = ThreadState.Suspended;
                        }
                        _suspendThread.Insert (0, myself);
                    }
                }
            }
            
            if (w != null) {
                w.Execute();
                continue;
            }
            
            // Background worker.
            bool bTest;
            
            // Returns when this worker's own event or _wakeupAll is set, or when the timeout
            // passes.
            int r = WaitHandle.WaitAny (autoEvents, timeout);
            if (r == WaitHandle.WaitTimeout) {
                bTest = false;
            }
            else {
                bTest = true;
            }
            
            timeout = this._maxWorkerThreadTimeout;

            lock (_suspendThread) {
                lock (myself) {
                    // Preparing means _QueueUserWorkItem already took this node off the list and
                    // gave it a callback.
                    if (myself.state == ThreadState.Preparing) {
                        myself.state = ThreadState.Running;
                    }
                    else {
                        lock (this._wtobj) {
                            // No work was handed over: above the minimum the thread leaves the
                            // list, lowers the count and ends; otherwise it leaves the list and
                            // loops with an infinite wait (-1), rechecking the queue before
                            // parking again.
                            if (_workerThreads > _minWorkerThreadCount) {
                                this._suspendThread.Remove (myself);
                                _workerThreads--;
                                break;
                            }
                            else {
                            this._suspendThread.Remove (myself);
                            timeout = -1;
                            continue;
                            }
                        }
                    }
                }
            }
            if (bTest == false) {
                testValue++;
            }
            myself.Execute();
        }
    }
}
