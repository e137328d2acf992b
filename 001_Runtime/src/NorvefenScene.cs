using System;
using System.Threading;

/// <summary>
/// Norvefen scene interface.
/// </summary>
public class NorvefenScene
{
    /// <summary>
    /// On completion.
    /// </summary>
    /// <param name="code">Code.</param>
    public delegate void OnCompetionHandler(int code, NorvefenScene norvefenScene);
    /// <summary>
    /// The completion code.
    /// </summary>
    internal int completionCode;


    /// <summary>
    /// The user token.
    /// </summary>
    public object token;
    /// <summary>
    /// The on completion callback.
    /// </summary>
    public OnCompetionHandler onCompletion;



    /// <summary>
    /// On message in.
    /// </summary>
    public delegate void OnMessageInHandler(string Msg, int delayMilliSecond, NorvefenScene norvefenScene);
    /// <summary>
    /// The on message in callback.
    /// </summary>
    public OnMessageInHandler onMessageIn;



    /// <summary>
    /// The norvefen game.
    /// </summary>
    internal NorvefenGame norvefenGame;

    /// <summary>
    /// The scene-id.
    /// </summary>
    public int sid { get; internal set; }

    /// <summary>
    /// The scene-guid.
    /// </summary>
    public string sguid { get; internal set; }

    /// <summary>
    /// The lock flag.
    /// </summary>
    bool isLocked;

    /// <summary>
    /// The send sid.
    /// </summary>
    int sidWantToSend;

    /// <summary>
    /// Handle of launcher thread.
    /// </summary>
    SynchronizationContext launcher;

    /// <summary>
    /// The can launch auto match compete.
    /// </summary>
    bool canLaunchAutoMatch;

    /// <summary>
    /// The has launched.
    /// </summary>
    bool HasLaunched = false;

    /// <summary>
    /// The leaved.
    /// </summary>
    internal bool Leaved;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="NorvefenScene"/> class.
    /// </summary>
    /// <param name="game">Game.</param>
    /// <param name="sguid">Sguid.</param>
    public NorvefenScene(NorvefenGame game, string sguid)
    {
        // Only this two-argument constructor allows Match and FairMatch. sid stays 0 until a
        // launch or match reports a scene id.
        norvefenGame = game;
        this.sguid = sguid;
        isLocked = false;
        sid = 0;
        canLaunchAutoMatch = true;
        Leaved = false;
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="NorvefenScene"/> class.
    /// </summary>
    /// <param name="game">The norvefen game.</param>
    /// <param name="sguid">The scene-guid.</param>
    /// <param name="sid">The scene-id.</param>
    public NorvefenScene(NorvefenGame game, string sguid, int sid)
    {
        // Wraps a scene whose sid is already known. Auto-match is disabled, so Match and FairMatch
        // report code 3 without contacting the service.
        norvefenGame = game;
        this.sguid = sguid;
        isLocked = false;
        this.sid = sid;
        canLaunchAutoMatch = false;
        Leaved = false;
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="NorvefenScene"/> class.
    /// </summary>
    /// <param name="game">Game.</param>
    /// <param name="sguid">Sguid.</param>
    public NorvefenScene(NorvefenGame game, string sguid, bool isLocked)
    {
        // isLocked is forwarded to CreateAndEnterScene by Launch. Auto-match is disabled here as
        // well.
        norvefenGame = game;
        this.sguid = sguid;
        this.isLocked = isLocked;
        sid = 0;
        canLaunchAutoMatch = false;
        Leaved = false;
    }
    
    /// <summary>
    /// Finalizes an instance of the <see cref="NorvefenScene"/> class.
    /// </summary>
    ~NorvefenScene()
    {
        
    }

    /// <summary>
    /// Launch scene.
    /// </summary>
    public void Launch()
    {
        // A scene may not use the game's own scene-guid. The rejection is reported synchronously
        // on the caller's thread and does not set HasLaunched, so repeating the call is rejected
        // the same way.
        if (sguid == norvefenGame.gameSGUID) {
            completionCode = 104;
            NotifyOnCompletion();
            return;
        }
        
        // Only once.
        if (HasLaunched) { return; }
        // HasLaunched is shared by Launch, Match and FairMatch, so only the first of them to get
        // past this point ever starts work on this instance.
        HasLaunched = true;
        
        // In completion.
        completionCode = 1;
        
        // Call service.
        launcher = norvefenGame.launcher;
        // The launcher context is captured just above, before the worker starts, because the
        // worker posts its completion back through it. The thread is a background thread, so a
        // pending call does not keep the process alive.
        try {
            new Thread(new ThreadStart(CreateNorvefenScene)) { IsBackground = true } .Start ();
        }
        catch(Exception) { completionCode = 2; }
    }

    /// <summary>
    /// Match scene.
    /// </summary>
    public void Match()
    {
        if (sguid == norvefenGame.gameSGUID) {
            completionCode = 104;
            NotifyOnCompletion();
            return;
        }
        
        // Only once.
        if (HasLaunched) { return; }
        HasLaunched = true;
        
        // Strategy 1 goes through unchanged; FairMatch takes the same path with 2.
        _LaunchAutoMatch (1);
    }
    
    /// <summary>
    /// FairMatch scene.
    /// </summary>
    public void FairMatch()
    {
        if (sguid == norvefenGame.gameSGUID) {
            completionCode = 104;
            NotifyOnCompletion();
            return;
        }
        
        // Only once.
        if (HasLaunched) { return; }
        HasLaunched = true;

        _LaunchAutoMatch (2);
    }

    /// <summary>
    /// _LaunchAutoMatch.
    /// </summary>
    internal void _LaunchAutoMatch (int strategy)
    {
        // Only scenes built with the two-argument constructor pass this check. The others report
        // code 3 synchronously on the caller's thread.
        if (canLaunchAutoMatch == false) {
            completionCode = 3;
            NotifyOnCompletion();
            return;
        }
        
        // In completion.
        completionCode = 1;
        
        // Call service.
        launcher = norvefenGame.launcher;
        // The strategy is boxed into the thread start argument and unboxed as int in
        // AutoMatchNorvefenScene. If the thread cannot be started, code 2 is reported on the
        // calling thread.
        try {
            new Thread(new ParameterizedThreadStart(this.AutoMatchNorvefenScene)) { IsBackground = true }.Start (strategy);
        }
        catch(Exception) { completionCode = 2; NotifyOnCompletion(); }
    }
    
    /// <summary>
    /// Send the specified Msg.
    /// </summary>
    /// <param name="msg">Message.</param>
    public void Send(string msg)
    {
        // Messages are dropped silently until a completion with code 0 has set sidWantToSend. A
        // null game, missing omis, null msg and any exception from Send are all ignored.
        try {
            if (norvefenGame == null) { return; }
            if (norvefenGame.omis == null) { return; }
            if (msg == null) { return; }
            
            if (sidWantToSend != 0) {
                norvefenGame.omis.Send(sidWantToSend, msg, 32);
            }
        }
        catch(Exception) { };
    }

    /// <summary>
    /// Set a scene property.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    /// <param name="cb">Cb.</param>
    /// <param name="token">Token.</param>
    public void SetProperty(string key, string value, OnCallCompletion cb, object token)
    {
        // The value always travels as text. The two overloads differ only in the flag passed after
        // it: 1 here, 2 in the int form.
        _Scene_.SetScenePorperty (norvefenGame, this.sguid, key, value, 1, cb, token);
    }
    
    public void SetProperty(string key, int value, OnCallCompletion cb, object token)
    {
        _Scene_.SetScenePorperty (norvefenGame, this.sguid, key, value.ToString(), 2, cb, token);
    }

    /// <summary>
    /// Uses sid, not sguid, so the call carries 0 until a launch or match has stored a scene id.
    /// </summary>
    public void GetCreatorInfo(OnCallCompletionWithData cb, object token)
    {
        _Scene_.GetSceneCreatorInfo (norvefenGame, this.sid, cb, token);
    }

    /// <summary>
    /// Leave scene.
    /// </summary>
    public void Leave()
    {
        _Leave (null, null);
    }

    /// <summary>
    /// Leave scene.
    /// </summary>
    public void Leave(OnCallCompletion cb, object token)
    {
        _Leave (cb, token);
    }

    /// <summary>
    /// Leave scene.
    /// </summary>
    private void _Leave(OnCallCompletion cb, object token)
    {
        // A scene that never got a sid returns here without touching Leaved or calling cb. Leave
        // can therefore still run after a later launch.
        if (sid == 0) { 
            return; 
        }
        
        // Only once.
        if (Leaved) {
            return;
        }
        // Leaved is set before the checks below. A call that finds omis or its stream missing
        // still blocks every later Leave, and cb is not called in that case.
        Leaved = true;
        
        // Validation.
        try {
            if (norvefenGame == null) { return; }
            if (norvefenGame.omis == null) { return; }
            if (norvefenGame.omis.omisStream == null) { return; }
                
            // cb and token travel to the worker in this object. The worker writes the result code
            // into the same object before the handler reads it.
            _InternalCallEventArgs_ ev = new _InternalCallEventArgs_();
            ev.callback = cb;
            ev.token = token;

            // Leave it.
            new Thread(new ParameterizedThreadStart(this.ToLeaveThisScene)) { IsBackground = true }.Start (ev);
        }
        catch(Exception) { }
    }
    
    /// <summary>
    /// Runs on the launcher context or from the game's queue. sid is cleared only on code 0. On
    /// failure the old sid stays, while Leaved remains true.
    /// </summary>
    void OnLeaveCompletionHandler(object s, EventArgs e)
    {
        _InternalCallEventArgs_ ev = (_InternalCallEventArgs_)s;
        OnCallCompletion cb = (OnCallCompletion)ev.callback;
        
        // event handler.
        if (ev.code == 0) {
            this.sid = 0;
        }
        
        if (cb != null) {
            cb.Invoke (ev.code, ev.token);
        }
    }
    
    /// <summary>
    /// Adapter with the event-handler signature, so a completion can be posted or queued like the
    /// leave handler. It only forwards.
    /// </summary>
    void OnCompletionEventHandler(object s, EventArgs e)
    {
        this.NotifyOnCompletion ();
    }
    
    /// <summary>
    /// Notify on completion event.
    /// </summary>
    internal void NotifyOnCompletion()
    {
        // Register to regChannelList.
        if (completionCode == 0) {
            // Code 0 is the only case that enables Send and registers this scene in regChannelList
            // under its sid, so incoming messages can be routed to it.
            sidWantToSend = this.sid;
            norvefenGame.omis.regChannelList.AddNode (this.sid, this, false);
        }
        
        // Event.
        if (onCompletion != null) {
            // An assigned onCompletion replaces the virtual OnCompletion. Exactly one of the two
            // runs per notification.
            onCompletion.Invoke (this.completionCode, this);
        }
        else {
            OnCompletion (this.completionCode, this);
        }
    }
    
    /// <summary>
    /// The default hook does nothing. Subclasses override it when they do not set the onCompletion
    /// delegate.
    /// </summary>
    protected virtual void OnCompletion(int code, NorvefenScene thisScene)
    {
        // ignore.
    }

    internal void OnMessageInExchange(string Msg, int delayMilliSecond, NorvefenScene thisScene)
    {
        if (onMessageIn != null) {
            // Same precedence as completion: a set onMessageIn is used instead of the virtual
            // OnMessageIn.
            onMessageIn.Invoke (Msg, delayMilliSecond, thisScene);
        }
        else {
            OnMessageIn (Msg, delayMilliSecond, thisScene);
        }
    }
    
    /// <summary>
    /// On message in.
    /// </summary>
    /// <param name="Msg">Message.</param>
    protected virtual void OnMessageIn(string Msg, int delayMilliSecond, NorvefenScene thisScene)
    {
        // ignore.
    }

    /// <summary>
    /// Create/Launch norvefen scene.
    /// </summary>
    void CreateNorvefenScene()
    {
        // Runs on the worker thread. A return of 0 is reported as code 22, and an exception as
        // code 23. Any other return value becomes the scene id.
        try {
            // Create/Join a scene.
            int ret = _webapi_.CreateAndEnterScene(norvefenGame.omis,
                this,
                norvefenGame.omis.omisStream, 
                norvefenGame.gameGGUID, 
                sguid, 
                norvefenGame.omisSrv, 
                norvefenGame.omisSsn, 
                norvefenGame.omisAk1 + norvefenGame.omisAk2 + norvefenGame.omisAk3f + norvefenGame.omisAk4f,
                isLocked,
                sid);
            if (ret == 0) {
                completionCode = 22;
                NotifyCompletion ();
                return;
            }
            this.sid = ret;
            completionCode = 0;
        }
        catch(Exception) { 
            completionCode = 23;
            NotifyCompletion ();
        }
    }
    
    /// <summary>
    /// AutoMatch and Create/Launch norvefen scene.
    /// </summary>
    void AutoMatchNorvefenScene(object o)
    {
        // Parameter

        int strategy = (int)o;

        // Two service calls run in sequence. The match call returns a scene id, which is passed as
        // the sid argument to CreateAndEnterScene with isLocked false. A 0 from either call stops
        // the sequence with code 22.
        try {
            // Return match scene-guid
            int ret = _webapi_.AutoMatchScene(
                norvefenGame.omis.omisStream, 
                norvefenGame.gameGGUID, 
                sguid, 
                strategy,
                norvefenGame.omisSrv, 
                norvefenGame.omisSsn, 
                norvefenGame.omisAk1 + norvefenGame.omisAk2 + norvefenGame.omisAk3f + norvefenGame.omisAk4f);
            if (ret == 0) {
                completionCode = 22;
                NotifyCompletion ();
                return;
            }

            // Create/Join a scene.
            ret = _webapi_.CreateAndEnterScene(norvefenGame.omis,
                this,
                norvefenGame.omis.omisStream, 
                norvefenGame.gameGGUID, 
                this.sguid, 
                norvefenGame.omisSrv, 
                norvefenGame.omisSsn, 
                norvefenGame.omisAk1 + 
                norvefenGame.omisAk2 + 
                norvefenGame.omisAk3f + 
                norvefenGame.omisAk4f,
                false,
                ret);
            if (ret == 0) {
                completionCode = 22;
                NotifyCompletion ();
                return;
            }
            this.sid = ret;
            completionCode = 0;
        }
        catch(Exception) {
            completionCode = 23;
            NotifyCompletion ();
        }
    }
    
    /// <summary>
    /// Notify completion event.
    /// </summary>
    void NotifyCompletion()
    {
        // The completion handler must run on the game's thread. It is either posted to the
        // captured launcher context or queued until the game drains interThreadQueue.
        if (norvefenGame.UsePseudoSTA == false) {
            launcher.Post (new SendOrPostCallback (
            (object o) =>
            {
                OnCompletionEventHandler (this, null);   
            }) , this);
        }
        else {
            // Other worker threads enqueue into the same queue, so every enqueue holds its lock.
            lock (norvefenGame.interThreadQueue) {
                norvefenGame.interThreadQueue.Enqueue (new NorvefenGame.STAEvent (
                () =>
                {
                    OnCompletionEventHandler (this, null);   
                }));
            }
        }
    }
    
    /// <summary>
    /// To leave this scene.
    /// </summary>
    void ToLeaveThisScene(object p)
    {
        // res stays 0 only when LeaveScene itself returns 0. An exception is turned into 998.
        int res = 0;
        
        long retryStartTicks = DateTime.Now.Ticks;
        
        // Leave it.
        try {
            // The scene leaves regChannelList before the service call, so no more messages are
            // routed to it even if the leave then fails.
            norvefenGame.omis.regChannelList.RemoveNode (this.sid);
            res = _webapi_.LeaveScene(
                norvefenGame.omis.omisStream, 
                norvefenGame.gameGGUID, 
                this.sid, 
                norvefenGame.omisSrv, 
                norvefenGame.omisSsn, 
                norvefenGame.omisAk1 + norvefenGame.omisAk2 + norvefenGame.omisAk3f + norvefenGame.omisAk4f);
        }
        catch(Exception) { 
            res = 998;
        }
        
        // Wait before reporting failure.
        if (res != 0) {
             // Elapsed milliseconds since the start. Ticks are 100 ns units, so 3,000,000 ticks
             // give 300 ms.
             int now = (int)((new TimeSpan(DateTime.Now.Ticks - retryStartTicks)).TotalMilliseconds);
            // A failure is reported no earlier than INT_WAIT_EVENT_TIMEOUT + 200 ms after the
            // start. Example: a failure after 300 ms sleeps INT_WAIT_EVENT_TIMEOUT - 100 ms. If
            // elapsed has already reached the timeout, no sleep is added.
            if (now < _Const_.INT_WAIT_EVENT_TIMEOUT) {
                Thread.Sleep (_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - now);
            }
        }
            
        // The code is written into the shared event args before the handler is scheduled, because
        // OnLeaveCompletionHandler reads ev.code. If anything here throws, the exception is
        // dropped and no callback runs.
        try {
            // Send mesaage.
            ((_InternalCallEventArgs_)p).code = res;

            if (norvefenGame.UsePseudoSTA == false) {
                launcher.Post (new SendOrPostCallback (
                (object o) =>
                {
                    OnLeaveCompletionHandler (p, null);
                }) , p);
            }
            else {
                lock (norvefenGame.interThreadQueue) {
                    norvefenGame.interThreadQueue.Enqueue (new NorvefenGame.STAEvent (
                    () =>
                    {
                        OnLeaveCompletionHandler (p, null);
                    }));
                }
            }
        }
        catch(Exception) { }
    }
}
