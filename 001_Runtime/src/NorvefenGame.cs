/*
 * Runs one player's session with the game service on background threads and hands every result
 * back to the caller. Launch starts a thread that logs in through _Omis_, starts a receive thread,
 * fetches and subscribes the default channel and reads the nickname, then reports one code through
 * onCompletion. The receive thread turns each incoming frame into a callback, a scene notification
 * or a round-trip measurement. When the socket ends, it reports state 901 unless the game was
 * closed or disposed. Every callback here passes through Dispatch, and completionCode decides
 * whether anything may be sent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Norvefen game: one player's session with the game service (login, main channel, private messages).
/// Every callback reaches the caller on the caller's side: through the launcher, or, after
/// NorvefenSystem.UnityEnvironment(), through interThreadQueue drained by EventDispatcher.
/// </summary>
public class NorvefenGame
{
    public delegate void OnCompetionHandler(int code, NorvefenGame norvefenGame);
    public delegate void OnStateChangedHandler(int state, int code, NorvefenGame norvefenGame);
    public delegate void OnMessageInHandler(string Msg, int delayMilliSecond, NorvefenGame norvefenGame);
    public delegate void OnPrivateMessageInHandler(string Msg, int delayMilliSecond, NorvefenGame norvefenGame);
    /// <summary>
    /// Unit of work that Dispatch posts or queues, so it runs on the caller's side rather than on
    /// the socket threads.
    /// </summary>
    internal delegate void STAEvent();

    public OnCompetionHandler onCompletion;
    public OnStateChangedHandler onStateChanged;
    public OnMessageInHandler onMessageIn;
    public OnPrivateMessageInHandler onPrivateMessageIn;
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public object token;

    public string gameUserid { get; internal set; }
    public string gamePasswd { get; internal set; }
    public string gameGGUID { get; internal set; }
    public string gameSGUID { get; internal set; }
    public string nickname { get; internal set; }
    public int poid { get; internal set; }
    public bool Disposed { get; private set; }

    /// <summary>
    /// Session values filled by _Omis_.Login from the login reply; omisAk1 + omisAk2 + omisAk3f +
    /// omisAk4f is the key string passed to the _webapi_ calls in LaunchInBackground.
    /// </summary>
    internal string omisSrv, omisSsn, omisAk1, omisAk2, omisAk3, omisAk4, omisAk3f, omisAk4f, omisAk4oct;
    internal _Omis_ omis = new _Omis_();
    /// <summary>
    /// Starts nonzero, so Write and the radar send nothing until a successful launch sets it to 0;
    /// it becomes 901 when the socket ends, which stops sending again.
    /// </summary>
    internal int completionCode = 1;
    internal bool UsePseudoSTA;
    internal bool NoOmisForNewUser;
    internal bool IsWebGame;
    internal SynchronizationContext launcher;
    /// <summary>
    /// Filled from the socket threads by Dispatch and emptied by EventDispatcher; both lock the
    /// queue itself.
    /// </summary>
    internal Queue<STAEvent> interThreadQueue = new Queue<STAEvent>();

    _uwpGameEventDispatcher_ dispatcher;
    bool HasLaunched;
    /// <summary>
    /// Set when launch fails, so the end of the receive thread, caused by closing the socket, is
    /// not also reported as state 901.
    /// </summary>
    bool Closed;
    int defaultChannel;
    Timer radar;
    /// <summary>
    /// Each ping carries ++radarSequence; only a 3/2 reply with the current sequence updates
    /// delayMilliseconds, so late replies to older pings are ignored.
    /// </summary>
    int radarSequence;
    long radarTicks;
    int delayMilliseconds;

    /// <summary>
    /// Only stores the credentials after the internal constructor has run; nothing connects until
    /// Launch.
    /// </summary>
    public NorvefenGame(string userid, string passwd, string gguid, string sguid, byte[] certificate) : this()
    {
        gameUserid = userid;
        gamePasswd = passwd;
        gameGGUID = gguid;
        gameSGUID = sguid;
    }

    internal NorvefenGame()
    {
        nickname = "";
        // Captures the constructing thread's context, so the game must be created on the thread
        // that should get callbacks; with no context, the base SynchronizationContext posts them
        // to the thread pool.
        launcher = SynchronizationContext.Current ?? new SynchronizationContext();
        UsePseudoSTA = _ThreadModel_.instance.UsePSTA;
        if (UsePseudoSTA) {
            dispatcher = new _uwpGameEventDispatcher_(this);
        }
    }

    /// <summary>
    /// Launch: find the omis socket, log in, subscribe the default channel, read the nickname, then onCompletion.
    /// </summary>
    public void Launch()
    {
        // Launch runs once: a second call, or one after Dispose, returns without any callback.
        if (HasLaunched || Disposed) { return; }
        HasLaunched = true;
        new Thread(new ThreadStart(LaunchInBackground)) { IsBackground = true }.Start();
    }

    void LaunchInBackground()
    {
        // Each step runs only while code is still 0, so the first failing step's code is the one
        // reported.
        int code = _webapi_.FindOmis(omis);
        if (code == 0) {
            code = omis.Login(this);
        }
        if (code == 0) {
            // Login has already read its reply on this thread; from here on the receive thread
            // reads the incoming frames.
            new Thread(new ThreadStart(ReceiveInBackground)) { IsBackground = true }.Start();
            defaultChannel = _webapi_.GetDefaultChannel(omis.omisStream, gameGGUID, omisSrv, omisSsn, omisAk1 + omisAk2 + omisAk3f + omisAk4f);
            // A channel id of 0 means the lookup failed and becomes CODE_API_FAIL (1).
            if (defaultChannel == 0) {
                code = _Code_.CODE_API_FAIL;
            }
        }
        if (code == 0) {
            try {
                _OmisChannel_.SubscribeChannel(omis.omisStream, defaultChannel);
            }
            catch (Exception) { code = 2; }
        }
        if (code == 0) {
            string name = "";
            int err = 0;
            if (_webapi_.GetPlayerNickname(gameGGUID, omisSrv, omisSsn, omisAk1 + omisAk2 + omisAk3f + omisAk4f, ref name, ref err) == 0) {
                code = err;
            }
            nickname = name ?? "";
        }
        // Example: login succeeds but the channel id is 0, so code is 1; Closed is set before the
        // socket closes, the receive thread exits silently, and only onCompletion(1) is reported.
        if (code != 0) {
            Closed = true;
            omis.Close();
        }
        // completionCode is set on the caller's side just before onCompletion, so sends made
        // inside a successful onCompletion already go out.
        Dispatch(delegate {
            completionCode = code;
            if (onCompletion != null) { onCompletion(code, this); }
        });
    }

    void ReceiveInBackground()
    {
        int type, sub, a, b;
        string data;
        try {
            // Loops until the peer closes, a read fails or the socket is closed; any exception
            // just ends the loop.
            while (omis.Read(out type, out sub, out a, out b, out data)) {
                OnFrame(type, sub, a, b, data);
            }
        }
        catch (Exception) { }
        // Disposed is checked here and again inside the callback, because Dispose may run after
        // the event is queued but before it executes.
        if (Disposed || Closed) { return; }
        Dispatch(delegate {
            if (Disposed) { return; }
            completionCode = 901;
            if (onStateChanged != null) { onStateChanged(901, 0, this); }
        });
    }

    void OnFrame(int type, int sub, int a, int b, string data)
    {
        // Adds half the measured round trip to the delay the service put in b; e.g. b 40 and a 101
        // ms round trip give 40 + 50 = 90.
        int delay = b + delayMilliseconds / 2;
        if (type == 2 && sub == 32 && a == defaultChannel) {
            Dispatch(delegate { if (onMessageIn != null) { onMessageIn(data, delay, this); } });
        }
        else if (type == 2 && sub == 32) {
            // Messages on any other channel go to the scene registered for it; the lookup runs on
            // the caller's side, and a channel with no node is dropped.
            Dispatch(delegate {
                _ChannelNode_ node = omis.regChannelList.Find(a);
                if (node != null) {
                    NorvefenScene scene = (NorvefenScene)node.channelObj;
                    scene.OnMessageInExchange(data, delay, scene);
                }
            });
        }
        else if (type == 2 && sub == 33) {
            Dispatch(delegate { if (onPrivateMessageIn != null) { onPrivateMessageIn(data, delay, this); } });
        }
        else if (type == 3 && sub == 2 && a == radarSequence) {
            // Rounded up to whole milliseconds, so a 12.3 ms round trip is stored as 13.
            delayMilliseconds = (int)Math.Ceiling(TimeSpan.FromTicks(DateTime.Now.Ticks - radarTicks).TotalMilliseconds);
        }
        else if (type == 8 && (sub == 0x12 || sub == 0x13)) {
            // The waiting node is removed on the receive thread, so one answer completes a scene
            // once; 0x12 gives scene code 0 and 0x13 gives 21. Frames matching no branch are
            // dropped.
            _ChannelNode_ node = omis.regWaitFeedbackList.Find(a);
            if (node != null) {
                omis.regWaitFeedbackList.RemoveNode(node);
                NorvefenScene scene = (NorvefenScene)node.channelObj;
                Dispatch(delegate {
                    scene.sid = a;
                    scene.completionCode = sub == 0x12 ? 0 : 21;
                    scene.NotifyOnCompletion();
                });
            }
        }
    }

    void Dispatch(STAEvent e)
    {
        // Without pseudo-STA the event is posted to the captured context; with it, the event waits
        // in the queue until EventDispatcher is called.
        if (UsePseudoSTA == false) {
            launcher.Post(new SendOrPostCallback(delegate { e(); }), null);
        }
        else {
            lock (interThreadQueue) {
                interThreadQueue.Enqueue(e);
            }
        }
    }

    /// <summary>
    /// Runs the queued callbacks on the caller's thread (pSTA games; called from _NorvefenUged_.FixedUpdate).
    /// </summary>
    public void EventDispatcher()
    {
        STAEvent[] events;
        lock (interThreadQueue) {
            // Snapshot and clear under the lock, then run unlocked, so callbacks can queue more
            // events, which wait for the next call.
            events = interThreadQueue.ToArray();
            interThreadQueue.Clear();
        }
        foreach (STAEvent e in events) {
            try {
                e();
            }
            catch (Exception ex) {
                // A failing callback is logged and the remaining ones still run.
                Debug.LogError(ex.ToString());
            }
        }
    }

    public void Send(string msg)
    {
        Write(defaultChannel, msg, 32);
    }

    public void PrivacySend(string msg, int poid)
    {
        Write(poid, msg, 33);
    }

    /// <summary>
    /// The service delivers msg to poid when this session ends.
    /// </summary>
    public void SendOnClose(string msg, int poid)
    {
        Write(poid, msg, 34);
    }

    void Write(int channel, string msg, int cmd)
    {
        try {
            // Messages are dropped silently when msg is null, before login has succeeded, or after
            // the socket ended; send errors are swallowed.
            if (msg != null && completionCode == 0) {
                omis.Send(channel, msg, cmd);
            }
        }
        catch (Exception) { }
    }

    public void SetPlayerNickname(string nickname, OnCallCompletion cb, object token)
    {
        _Player_.SetPlayerNickname(this, nickname, cb, token);
    }

    public int GetUserGrade()
    {
        // The seventh field of the login reply.
        return omis.playerStatus;
    }

    /// <summary>
    /// Measures the socket's round trip every intervalSeconds.
    /// </summary>
    public void StartDelayDetectionRadar(int intervalSeconds)
    {
        // Replaces any running radar; the first ping goes out at once, then every intervalSeconds.
        // An interval of 0 gives a single ping.
        if (radar != null) { radar.Dispose(); }
        radar = new Timer(delegate {
            try {
                if (completionCode != 0) { return; }
                // The start time is taken before the write, so the measured round trip includes
                // the send.
                radarTicks = DateTime.Now.Ticks;
                omis.Write(3, 1, ++radarSequence, 0, "");
            }
            catch (Exception) { }
        }, null, 0, intervalSeconds * 1000);
    }

    public int GetDelayMilliseconds()
    {
        // Stays 0 until the first matching ping reply arrives.
        return delayMilliseconds;
    }

    /// <summary>
    /// Ends the session quietly: no state change is reported.
    /// </summary>
    public void Dispose()
    {
        // Disposed is set before the socket closes, so the end of the receive thread is not
        // reported; a second call does nothing.
        if (Disposed) { return; }
        Disposed = true;
        if (radar != null) { radar.Dispose(); }
        if (dispatcher != null) { dispatcher.Dispose(); }
        omis.Close();
    }
}
