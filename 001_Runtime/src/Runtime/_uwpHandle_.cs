/*
 * Makes blocking web requests through a _NorvefenUWP_ component that this class creates on a new
 * GameObject. Each call wraps the url and post data in a QElement, queues it and waits on its
 * waitEvt until the component's main-thread dispatch pulses it. A null or empty url returns null
 * without queueing. The text variant returns responseText and the bytes variant returns response,
 * and both return null when error is set. Calling either on the thread that runs FixedUpdate would
 * block that thread forever.
 */
using UnityEngine;
using System.Threading;

internal class _uwpHandle_
{
    private _NorvefenUWP_ norvefenuwp;
    public _uwpHandle_()
    {
        norvefenuwp = new GameObject("@norvefenwebplayerkernel").AddComponent<_NorvefenUWP_>();
    }

    public string wwwRequest(string url)
    {
        return __wwwRequest(url, null);
    }

    public string wwwRequest(string url, byte[] postData)
    {
        return __wwwRequest(url, postData);
    }

    internal string __wwwRequest(string url, byte[] postData)
    {
        if (url == null) { return null; }
        if (url == "") { return null; }
        QElement qe = new QElement();
        qe.url = url;
        qe.waitEvt = new waitEvent();
        qe.postData = postData;
        // The lock is taken before queueing, so the dispatcher's Pulse, which needs the same lock,
        // cannot happen before Monitor.Wait releases it.
        lock (qe.waitEvt)
        {
            norvefenuwp.SetQueue(qe);
            Monitor.Wait(qe.waitEvt);
        }
        if (qe.error == null)
        {
            return qe.responseText;
        }
        else
        {
            return null;
        }
    }

    public byte[] wwwRequestBytes(string url)
    {
        return __wwwRequestBytes(url, null);
    }

    public byte[] wwwRequestBytes(string url, byte[] postData)
    {
        return __wwwRequestBytes(url, postData);
    }

    internal byte[] __wwwRequestBytes(string url, byte[] postData)
    {
        if (url == null) { return null; }
        if (url == "") { return null; }
        QElement qe = new QElement();
        qe.url = url;
        qe.waitEvt = new waitEvent();
        qe.postData = postData;
        lock (qe.waitEvt)
        {
            norvefenuwp.SetQueue(qe);
            Monitor.Wait(qe.waitEvt);
        }
        if (qe.error != null)
        {
            return null;
        }
        else
        {
            return qe.response;
        }
    }
}
