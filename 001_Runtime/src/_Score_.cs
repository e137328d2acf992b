/*
 * Sends score and leaderboard requests to the web API on DatabaseThreadPool threads and reports
 * each result to a caller-supplied callback. Each operation has the same four parts. Entry
 * overloads pack their arguments into fixed slots of an _InternalCallEventArgs_. A Background
 * method unpacks those slots on a pool thread and calls the matching _webapi_ method. A Completion
 * method stores the result code and hands the handler either to game.launcher or to
 * game.interThreadQueue, and the handler then invokes the callback. The args object is the only
 * state carried between these steps, and Background pads one outcome of each call with a sleep so
 * that outcome is not reported before a minimum delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;

/// <summary>
/// Declares no fields, so concurrent requests share nothing here; everything a request needs rides
/// in its own _InternalCallEventArgs_ instance from entry to callback.
/// </summary>
internal class _Score_
{
    /**
     * CommitLeaderBoard[On...]
     */
    internal static void CommitLeaderBoard(NorvefenGame game, string lguid, int tag, string score, OnCallCompletion cb, object token)
    {
        // CommitLeaderBoard slots are 0 game, 1 lguid, 2 score, 3 poid, 4 note and 5 userid;
        // CommitLeaderBoardBackground casts them by these exact positions, so every overload must
        // keep the layout and leave unused slots null.
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[6];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = score;
        arg0.data[3] = null;
        arg0.data[4] = null;
        arg0.data[5] = null;
        // code carries the caller's tag only until the background step reads it;
        // CommitLeaderBoardCompletion later overwrites it with the result code handed to the
        // callback.
        arg0.code = tag;
        
        // Returns at once; the callback runs later, after the web call and any padding sleep, on
        // whatever thread drains game.launcher or game.interThreadQueue.
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CommitLeaderBoardBackground), arg0);
    }

    /// <summary>
    /// poid is stored as a string because the background step casts slot 3 to string; a boxed int
    /// here would fail that cast.
    /// </summary>
    internal static void CommitLeaderBoard(NorvefenGame game, int poid, string lguid, int tag, string score, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[6];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = score;
        arg0.data[3] = poid.ToString();
        arg0.data[4] = null;
        arg0.data[5] = null;
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CommitLeaderBoardBackground), arg0);
    }

    /// <summary>
    /// Fills slot 5 with userid and leaves slot 3 null, so the web call receives exactly one of
    /// poid and userid from this overload.
    /// </summary>
    internal static void CommitLeaderBoard(NorvefenGame game, string userid, string lguid, int tag, string score, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[6];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = score;
        arg0.data[3] = null;
        arg0.data[4] = null;
        arg0.data[5] = userid;
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CommitLeaderBoardBackground), arg0);
    }

    /// <summary>
    /// Same as the first overload plus a note in slot 4; the note-less overloads pass null there.
    /// </summary>
    internal static void CommitLeaderBoard(NorvefenGame game, string lguid, int tag, string score, string note, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[6];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = score;
        arg0.data[3] = null;
        arg0.data[4] = note;
        arg0.data[5] = null;
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CommitLeaderBoardBackground), arg0);
    }

    internal static void CommitLeaderBoard(NorvefenGame game, int poid, string lguid, int tag, string score, string note, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[6];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = score;
        arg0.data[3] = poid.ToString();
        arg0.data[4] = note;
        arg0.data[5] = null;
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CommitLeaderBoardBackground), arg0);
    }

    internal static void CommitLeaderBoard(NorvefenGame game, string userid, string lguid, int tag, string score, string note, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[6];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = score;
        arg0.data[3] = null;
        arg0.data[4] = note;
        arg0.data[5] = userid;
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CommitLeaderBoardBackground), arg0);
    }

    /// <summary>
    /// Runs on the consuming thread, not the pool thread; cb receives t.code, which by now is the
    /// result code rather than the original tag, together with the untouched token, and a null cb
    /// is skipped.
    /// </summary>
    internal static void OnCommitLeaderBoardCompletionHandler(object s, EventArgs e)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        OnCallCompletion cb = (OnCallCompletion) t.callback;
        
        if (cb != null) {
			cb(t.code, t.token);
		}
    }
    
    /// <summary>
    /// Executes on a DatabaseThreadPool thread; it unpacks the slots written by a CommitLeaderBoard
    /// overload, so slot order here and there must match.
    /// </summary>
    internal static void CommitLeaderBoardBackground(System.Object s)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        NorvefenGame game = (NorvefenGame) t.data[0];
        string lguid = (string) t.data[1];
        string score = (string) t.data[2];
        string poid = (string) t.data[3];
        string note = (string) t.data[4];
        string userid = (string) t.data[5];
        int tag = t.code;
        
        int r = 0;
        // Start time for measuring how long the web call took, used below to compute the padding
        // sleep.
        long aveTime = DateTime.Now.Ticks;
        // r is filled through ref, while the returned code alone chooses the branch below; the
        // four game fields joined with + reach the call as one string argument.
        int code = _webapi_.CommitLeaderBoard(game.gameGGUID, lguid, tag, score, note, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, game.omisAk3, game.omisAk4oct, poid, userid, ref r);
        
        // A nonzero return skips the sleep and reports result code 0 immediately, ignoring
        // whatever was written to r.
        if (code != 0) {
            CommitLeaderBoardCompletion(game, 0, t);
        }
        else {
            // Elapsed wall-clock milliseconds, truncated to int.
            int x = (int) TimeSpan.FromTicks(DateTime.Now.Ticks - aveTime).TotalMilliseconds;
            // Pads the zero-return path: if the constant were 500 and the call took 120 ms, the
            // thread sleeps 500 + 200 - 120 = 580 ms, so completion lands about 700 ms after the
            // start; because x is below the constant, the sleep is always at least 201 ms.
            if (x < _Const_.INT_WAIT_EVENT_TIMEOUT) System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - x);
            
            CommitLeaderBoardCompletion(game, r, t);
        }
    }
    
    /// <summary>
    /// Shared completion step; writing p.code before either hand-off means the handler sees the
    /// result code no matter which route delivers it.
    /// </summary>
    private static void CommitLeaderBoardCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        p.code = code;
        
        if (!game.UsePseudoSTA) {
            // The anonymous delegate captures p, so the Post state argument can stay null.
            game.launcher.Post(delegate { OnCommitLeaderBoardCompletionHandler(p, null); }, null);
        }
        else {
            // Several pool threads can finish at once, so enqueueing is serialized by locking the
            // queue object itself.
            lock (game.interThreadQueue) {
                game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(() => { OnCommitLeaderBoardCompletionHandler(p, null); }));
            }
        }
    }

    /**
     * RecordPlayerScore[On...]
     */
    internal static void RecordPlayerScore(NorvefenGame game, int tag, string score, OnCallCompletion cb, object token)
    {
        // RecordPlayerScore slots are 0 game, 1 score, 2 poid and 3 userid;
        // RecordPlayerScoreBackground reads them by these positions.
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[4];
        arg0.data[0] = game;
        arg0.data[1] = score;
        arg0.data[2] = null;
        arg0.data[3] = null;
        // As with CommitLeaderBoard, code holds the tag on the way in and is replaced by the
        // result code on the way out.
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RecordPlayerScoreBackground), arg0);
    }

    /// <summary>
    /// poid is stringified to match the string cast of slot 2; userid stays null.
    /// </summary>
    internal static void RecordPlayerScore(NorvefenGame game, int poid, int tag, string score, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[4];
        arg0.data[0] = game;
        arg0.data[1] = score;
        arg0.data[2] = poid.ToString();
        arg0.data[3] = null;
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RecordPlayerScoreBackground), arg0);
    }

    /// <summary>
    /// userid goes in slot 3 and poid stays null, so only one identifier reaches the web call.
    /// </summary>
    internal static void RecordPlayerScore(NorvefenGame game, string userid, int tag, string score, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[4];
        arg0.data[0] = game;
        arg0.data[1] = score;
        arg0.data[2] = null;
        arg0.data[3] = userid;
        arg0.code = tag;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RecordPlayerScoreBackground), arg0);
    }

    /// <summary>
    /// Invokes the plain completion callback with the result code and the caller's token; there is
    /// no data payload for this operation.
    /// </summary>
    internal static void OnRecordPlayerScoreCompletionHandler(object s, EventArgs e)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        OnCallCompletion cb = (OnCallCompletion) t.callback;
        
        if (cb != null) {
			cb(t.code, t.token);
		}
    }
    
    /// <summary>
    /// Mirrors CommitLeaderBoardBackground without lguid and note: the returned code picks the
    /// branch, a nonzero return reports 0 at once, and a zero return is padded and reports r.
    /// </summary>
    internal static void RecordPlayerScoreBackground(System.Object s)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        NorvefenGame game = (NorvefenGame) t.data[0];
        string score = (string) t.data[1];
        string poid = (string) t.data[2];
        string userid = (string) t.data[3];
        int tag = t.code;
        
        int r = 0;
        long aveTime = DateTime.Now.Ticks;
        int code = _webapi_.RecordPlayerScore(game.gameGGUID, tag, score, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, game.omisAk3, game.omisAk4oct, poid, userid, ref r);
        
        if (code != 0) {
            RecordPlayerScoreCompletion(game, 0, t);
        }
        else {
            // Same padding arithmetic as in CommitLeaderBoardBackground: the call is stretched to
            // just over INT_WAIT_EVENT_TIMEOUT + 200 ms whenever it finished sooner than the
            // constant.
            int x = (int) TimeSpan.FromTicks(DateTime.Now.Ticks - aveTime).TotalMilliseconds;
            if (x < _Const_.INT_WAIT_EVENT_TIMEOUT) System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - x);
            
            RecordPlayerScoreCompletion(game, r, t);
        }
    }
    
    /// <summary>
    /// Stores the result code, then delivers the handler by game.launcher or, in pseudo-STA mode,
    /// by the locked inter-thread queue.
    /// </summary>
    private static void RecordPlayerScoreCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        p.code = code;
        
        if (!game.UsePseudoSTA) {
            game.launcher.Post(delegate { OnRecordPlayerScoreCompletionHandler(p, null); }, null);
        }
        else {
            lock (game.interThreadQueue) {
                game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(() => { OnRecordPlayerScoreCompletionHandler(p, null); }));
            }
        }
    }

    /**
     * GetPlayerScore[On...]
     */
    internal static void GetPlayerScore(NorvefenGame game, int tag, int orderby, int order, string startDate, string endDate, int num, OnCallCompletionWithData cb, object token)
    {
        // GetPlayerScore slots are 0 game, 1 tag, 2 orderby, 3 order, 4 startDate, 5 endDate, 6
        // poid, 7 num and 8 userid; tag travels in a slot here, not in code.
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[9];
        arg0.data[0] = game;
        arg0.data[1] = tag;
        arg0.data[2] = orderby;
        arg0.data[3] = order;
        arg0.data[4] = startDate;
        arg0.data[5] = endDate;
        arg0.data[6] = null;
        // num is boxed as an int, and the background step unboxes it with an (int) cast, so it
        // must stay an int.
        arg0.data[7] = num;
        arg0.data[8] = null;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetPlayerScoreBackground), arg0);
    }

    internal static void GetPlayerScore(NorvefenGame game, int poid, int tag, int orderby, int order, string startDate, string endDate, int num, OnCallCompletionWithData cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[9];
        arg0.data[0] = game;
        arg0.data[1] = tag;
        arg0.data[2] = orderby;
        arg0.data[3] = order;
        arg0.data[4] = startDate;
        arg0.data[5] = endDate;
        // poid is stringified for the string cast of slot 6; slot 8 stays null.
        arg0.data[6] = poid.ToString();
        arg0.data[7] = num;
        arg0.data[8] = null;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetPlayerScoreBackground), arg0);
    }

    internal static void GetPlayerScore(NorvefenGame game, string userid, int tag, int orderby, int order, string startDate, string endDate, int num, OnCallCompletionWithData cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[9];
        arg0.data[0] = game;
        arg0.data[1] = tag;
        arg0.data[2] = orderby;
        arg0.data[3] = order;
        arg0.data[4] = startDate;
        arg0.data[5] = endDate;
        arg0.data[6] = null;
        arg0.data[7] = num;
        arg0.data[8] = userid;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetPlayerScoreBackground), arg0);
    }

    /// <summary>
    /// cb gets the result code, the contents of data[0] and the token; by this point the background
    /// step has replaced the game in data[0] with the record list or null.
    /// </summary>
    internal static void OnGetPlayerScoreCompletionHandler(object s, EventArgs e)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        OnCallCompletionWithData cb = (OnCallCompletionWithData) t.callback;
        
        if (cb != null) {
			cb(t.code, t.data[0], t.token);
		}
    }

    /// <summary>
    /// Runs on a pool thread; game is copied to a local before data[0] is reused for the result, so
    /// the completion can still reach the game.
    /// </summary>
    internal static void GetPlayerScoreBackground(System.Object s)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        NorvefenGame game = (NorvefenGame) t.data[0];
        int tag = (int) t.data[1];
        int orderby = (int) t.data[2];
        int order = (int) t.data[3];
        string startDate = (string) t.data[4];
        string endDate = (string) t.data[5];
        string poid = (string) t.data[6];
        int num = (int) t.data[7];
        string userid = (string) t.data[8];
        
        int r = 0;
        long aveTime = DateTime.Now.Ticks;
        List<Hashtable> records = _webapi_.GetPlayerScore(game.gameGGUID, tag, order, orderby, startDate, endDate, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, poid, userid, num, ref r);
        
        // Reusing slot 0 is how the record list reaches OnGetPlayerScoreCompletionHandler, which
        // reads data[0] as its payload.
        t.data[0] = records;
        
        
        // Unlike the commit and record paths, here the returned value picks the branch: a non-null
        // list reports code 0 without delay, while null reports r after the padding sleep.
        if (records != null) {
            GetPlayerScoreCompletion(game, 0, t);
        }
        else {
            int x = (int) TimeSpan.FromTicks(DateTime.Now.Ticks - aveTime).TotalMilliseconds;
            if (x < _Const_.INT_WAIT_EVENT_TIMEOUT) System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - x);
            
            GetPlayerScoreCompletion(game, r, t);
        }
    }

    /// <summary>
    /// Stores the result code and delivers the data-carrying handler by the same two routes as the
    /// other completions.
    /// </summary>
    private static void GetPlayerScoreCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        p.code = code;
        
        if (!game.UsePseudoSTA) {
            game.launcher.Post(delegate { OnGetPlayerScoreCompletionHandler(p, null); }, null);
        }
        else {
            lock (game.interThreadQueue) {
                game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(() => { OnGetPlayerScoreCompletionHandler(p, null); }));
            }
        }
    }

    /**
     * GetLeaderBoard[On...]
     */
    internal static void GetLeaderBoard(NorvefenGame game, string lguid, int type, int orderby, int ex, int num, OnCallCompletionWithData cb, object token)
    {
        // GetLeaderBoard slots are 0 game, 1 lguid, 2 orderby, 3 ex, 4 poid, 5 num and 6 userid,
        // while type travels in code and is read back as tag.
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[7];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = orderby;
        arg0.data[3] = ex;
        arg0.data[4] = null;
        arg0.data[5] = num;
        arg0.data[6] = null;
        arg0.code = type;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetLeaderBoardBackground), arg0);
    }

    internal static void GetLeaderBoard(NorvefenGame game, int poid, string lguid, int type, int orderby, int ex, int num, OnCallCompletionWithData cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[7];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = orderby;
        arg0.data[3] = ex;
        // poid is stringified for the string cast of slot 4; userid in slot 6 stays null.
        arg0.data[4] = poid.ToString();
        arg0.data[5] = num;
        arg0.data[6] = null;
        arg0.code = type;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetLeaderBoardBackground), arg0);
    }

    internal static void GetLeaderBoard(NorvefenGame game, string userid, string lguid, int type, int orderby, int ex, int num, OnCallCompletionWithData cb, object token)
    {
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[7];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = orderby;
        arg0.data[3] = ex;
        arg0.data[4] = null;
        arg0.data[5] = num;
        arg0.data[6] = userid;
        arg0.code = type;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetLeaderBoardBackground), arg0);
    }

    /// <summary>
    /// Delivers the leaderboard list, or null, from data[0] along with the result code and token.
    /// </summary>
    internal static void OnGetLeaderBoardCompletionHandler(object s, EventArgs e)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        OnCallCompletionWithData cb = (OnCallCompletionWithData) t.callback;
        
        if (cb != null) {
			cb(t.code, t.data[0], t.token);
		}
    }

    internal static void GetLeaderBoardBackground(System.Object s)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        NorvefenGame game = (NorvefenGame) t.data[0];
        string lguid = (string) t.data[1];
        int orderby = (int) t.data[2];
        int ex = (int) t.data[3];
        string poid = (string) t.data[4];
        int num = (int) t.data[5];
        string userid = (string) t.data[6];
        int tag = t.code;
        
        int r = 0;
        long aveTime = DateTime.Now.Ticks;
        // r is filled by ref; whether the returned list is null decides the branch below.
        List<Hashtable> result = _webapi_.GetLeaderBoard(game.gameGGUID, lguid, tag, orderby, ex, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, poid, userid, num, ref r);
        
        // Overwrites the game reference in slot 0 with the result so the handler can pass it on as
        // the callback payload.
        t.data[0] = result;
        
        // A non-null list reports 0 at once, and null is padded by the sleep and reports r.
        if (result != null) {
            GetLeaderBoardCompletion(game, 0, t);
        }
        else {
            int x = (int) TimeSpan.FromTicks(DateTime.Now.Ticks - aveTime).TotalMilliseconds;
            if (x < _Const_.INT_WAIT_EVENT_TIMEOUT) System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - x);
            
            GetLeaderBoardCompletion(game, r, t);
        }
    }

    /// <summary>
    /// The same two-route delivery as the other completion methods, invoking
    /// OnGetLeaderBoardCompletionHandler.
    /// </summary>
    private static void GetLeaderBoardCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        p.code = code;
        
        if (!game.UsePseudoSTA) {
            game.launcher.Post(delegate { OnGetLeaderBoardCompletionHandler(p, null); }, null);
        }
        else {
            lock (game.interThreadQueue) {
                game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(() => { OnGetLeaderBoardCompletionHandler(p, null); }));
            }
        }
    }

    /**
     * GetPlayerRank[On...]
     */
    internal static void GetPlayerRank(NorvefenGame game, string lguid, int type, OnCallCompletionWithData cb, object token)
    {
        // Unlike every other entry point here, a null callback is rejected before anything is
        // queued; the null check in the handler is then never needed for this operation.
        if (cb == null) throw new NullReferenceException();
        
        // GetPlayerRank slots are 0 game, 1 lguid, 2 type and 3 userid; type goes in a slot rather
        // than in code.
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[4];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = type;
        arg0.data[3] = null;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetPlayerRankBackground), arg0);
    }

    internal static void GetPlayerRank(NorvefenGame game, string userid, string lguid, int type, OnCallCompletionWithData cb, object token)
    {
        if (cb == null) throw new NullReferenceException();
        
        _InternalCallEventArgs_ arg0 = new _InternalCallEventArgs_();
        arg0.callback = cb;
        arg0.token = token;
        arg0.data = new Object[4];
        arg0.data[0] = game;
        arg0.data[1] = lguid;
        arg0.data[2] = type;
        arg0.data[3] = userid;
        
        DatabaseThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetPlayerRankBackground), arg0);
    }

    /// <summary>
    /// Passes the boxed int rank from data[0], the result code and the token to the callback.
    /// </summary>
    internal static void OnGetPlayerRankCompletionHandler(object s, EventArgs e)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        OnCallCompletionWithData cb = (OnCallCompletionWithData) t.callback;
        
        if (cb != null) {
			cb(t.code, t.data[0], t.token);
		}
    }
    
    internal static void GetPlayerRankBackground(System.Object s)
    {
        _InternalCallEventArgs_ t = (_InternalCallEventArgs_) s;
        NorvefenGame game = (NorvefenGame) t.data[0];
        string lguid = (string) t.data[1];
        int tag = (int) t.data[2];
        string userid = (string) t.data[3];
        
        int r = 0;
        long aveTime = DateTime.Now.Ticks;
        // The returned rank is boxed into slot 0 even when the call fails, so the callback always
        // gets an int payload whatever the outcome.
        int record = _webapi_.GetPlayerRank(game.gameGGUID, tag, lguid, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, userid, ref r);
        t.data[0] = record;
        
        // The branch is chosen by r rather than by the returned value: r equal to 0 reports 0
        // immediately, and any other r is padded by the sleep and passed on as the code.
        if (r == 0) {
            GetPlayerRankCompletion(game, 0, t);
        }
        else {
            int x = (int) TimeSpan.FromTicks(DateTime.Now.Ticks - aveTime).TotalMilliseconds;
            if (x < _Const_.INT_WAIT_EVENT_TIMEOUT) System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - x);
            
            GetPlayerRankCompletion(game, r, t);
        }
    }

    /// <summary>
    /// Stores the result code and delivers OnGetPlayerRankCompletionHandler by game.launcher or the
    /// locked inter-thread queue.
    /// </summary>
    private static void GetPlayerRankCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        p.code = code;
        
        if (!game.UsePseudoSTA) {
            game.launcher.Post(delegate { OnGetPlayerRankCompletionHandler(p, null); }, null);
        }
        else {
            lock (game.interThreadQueue) {
                game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(() => { OnGetPlayerRankCompletionHandler(p, null); }));
            }
        }
    }
}
