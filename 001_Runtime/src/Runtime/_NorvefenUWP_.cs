/*
 * Runs HTTP requests that other threads queue as QElement objects, and wakes each waiting thread
 * when its result is ready. SetQueue waits until Awake has built the queue and then enqueues under
 * its lock. On each FixedUpdate, unless the application is quitting, EventDispatcher starts a WWW
 * for every queued element, runs a coroutine per request and clears the queue. Once a download
 * ends, or building it throws, the error, bytes and text are written into the element and waitEvt
 * is pulsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;


internal class _NorvefenUWP_ : MonoBehaviour
{
    internal Queue queue;
    private bool boolApplicationIsStopping;
    private void Awake()
    {
        boolApplicationIsStopping = false;
        // Keeps this object alive across scene loads, so queued requests are still served.
        DontDestroyOnLoad(this);
        queue = new Queue();
    }
    private void Start()
    {

    }
    private void OnApplicationQuit()
    {
        boolApplicationIsStopping = true;
    }
    private void FixedUpdate()
    {
        try
        {
            if (queue != null && !boolApplicationIsStopping)
            {
                EventDispatcher();
            }
        }
        catch (Exception)
        {
            return;
        }

    }

    /// <summary>
    /// Dequeues at most one element and runs it with the same steps, also disposing the WWW after
    /// reading it.
    /// </summary>
    private IEnumerator __EventDispatcher()
    {
        QElement qe = null;
        lock (queue)
        {
            if (queue.Count > 0)
            {
                qe = (QElement)queue.Dequeue();
            }
        }

        if (qe != null && qe.url != null)
        {
            WWW www = null;
            if (qe.postData == null)
            {
                www = new WWW(qe.url);
            }
            else
            {
                www = new WWW(qe.url, qe.postData, _UWWW_._PostHeader);
            }
            yield return www;
            qe.error = www.error;
            qe.response = www.bytes;
            qe.responseText = www.text;
            www.Dispose();
            lock (qe.waitEvt)
            {
                Monitor.Pulse(qe.waitEvt);
            }
        }
    }

    private void EventDispatcher()
    {
        WWW www;
        lock (queue)
        {
            if (queue.Count > 0)
            {
                // The whole queue is walked under its lock, and every element gets a request or an
                // error before Clear empties it.
                foreach (QElement qe in queue)
                {
                    if (qe.url != null && !boolApplicationIsStopping)
                    {
                        try
                        {
                            if (qe.postData == null)
                            {
                                www = new WWW(qe.url);
                            }
                            else
                            {
                                www = new WWW(qe.url, qe.postData, _UWWW_._PostHeader);
                            }
                            StartCoroutine(WaitForCompletion(www, qe));
                        }
                        catch (Exception e)
                        {
                            // A failed WWW construction still records the error and pulses, so the
                            // waiting thread does not block forever.
                            qe.error = e.Message;
                            lock (qe.waitEvt)
                            {
                                Monitor.Pulse(qe.waitEvt);
                            }
                        }
                    }
                }
                queue.Clear();
            }
        }
    }
    private IEnumerator WaitForCompletion(WWW www, QElement qe)
    {
        // Resumes once the download finishes, then fills qe before pulsing. Pulse must be called
        // while holding the lock on waitEvt.
        yield return www;
        qe.error = www.error;
        qe.response = www.bytes;
        qe.responseText = www.text;
        lock (qe.waitEvt)
        {
            Monitor.Pulse(qe.waitEvt);
        }
    }
    internal void SetQueue(QElement qe)
    {
        // Polls every 100 ms until Awake has created the queue.
        while (queue == null)
        {
            Thread.Sleep(100);
        }
        lock (queue)
        {
            queue.Enqueue(qe);
        }

    }
}
