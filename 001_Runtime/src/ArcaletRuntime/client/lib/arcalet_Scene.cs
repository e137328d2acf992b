/*
 * Runs three scene calls to the web API on DatabaseThreadPool: reading a scene instance, setting a
 * scene property and reading scene creator info. Each entry method packs its arguments with the
 * game into _InternalCallEventArgs_. The background method calls _webapi_ with the game's ids,
 * server, session and concatenated key parts. A completion method then posts a handler to the
 * game's thread through launcher or the locked interThreadQueue. Only the instance lookup pads the
 * wait on failure and keeps the code set by the web API; the other two report at once and map
 * failure to CODE_API_FAIL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

internal class _Scene_ {
	internal static void GetSceneInstance(NorvefenGame game, string sguid, OnCallCompletionWithData cb, object token) {
		// A null callback is rejected before anything is queued, because the looked-up data is
		// returned only through it.
		if (cb == null) 
			throw new System.NullReferenceException();
		_InternalCallEventArgs_  eArgs = new _InternalCallEventArgs_() ;
		eArgs.callback = cb;
		eArgs.token = token;

		eArgs.data = new object[2];
		eArgs.data[0] = sguid;
		eArgs.data[1] = game;
		
		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(GetSceneInstanceInBackground), eArgs);		
	}
	internal static void OnGetSceneInstanceCompletionHandler(object s, EventArgs e) {
		_InternalCallEventArgs_ t0 = (_InternalCallEventArgs_)s;
		OnCallCompletionWithData callback = (OnCallCompletionWithData)t0.callback;
		if (callback != null) {
			callback(t0.code, t0.data[0], t0.token);
		}
	}
	
	internal static void SetScenePorperty(NorvefenGame game, string sguid, string key, string value, int valueType, OnCallCompletion cb, object token) {
		_InternalCallEventArgs_  eArgs = new _InternalCallEventArgs_() ;
		eArgs.callback = cb;
		eArgs.token = token;
		eArgs.data = new object[3];
		eArgs.data[0] = sguid;
		eArgs.data[1] = game;
		// Builds the query fragment sent to the web API, with key, value and type inserted as
		// given; for example, key hp, value 10 and type 1 give "&key=hp&value=10&type=1".
		eArgs.data[2] = "&key=" + key + "&value=" + value + "&type=" + valueType;
		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(SetScenePorpertyInBackground), eArgs);		
	}
	internal static void SetScenePorpertyCompletionHandler(object s, EventArgs e) {
		_InternalCallEventArgs_ t0 = (_InternalCallEventArgs_)s;
		OnCallCompletion callback = (OnCallCompletion)t0.callback;
		if (callback != null)
			callback(t0.code, t0.token);
	}
	

	internal static void GetSceneCreatorInfo(NorvefenGame game, int sid, OnCallCompletionWithData cb, object token) {
		if (cb == null) 
			throw new System.NullReferenceException();
		_InternalCallEventArgs_  eArgs = new _InternalCallEventArgs_() ;
		eArgs.callback = cb;
		eArgs.token = token;

		eArgs.data = new object[2];
		// The scene id is boxed into data[0] and unboxed as an int in
		// GetSceneCreatorInfoInBackground.
		eArgs.data[0] = sid;
		eArgs.data[1] = game;
	
		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(GetSceneCreatorInfoInBackground), eArgs);		
	}
	internal static void GetSceneCreatorInfoCompletionHandler(object s, EventArgs e) {
		_InternalCallEventArgs_ t0 = (_InternalCallEventArgs_)s;
		OnCallCompletionWithData callback = (OnCallCompletionWithData)t0.callback;
		if (callback != null) {
			callback(t0.code, t0.data[0], t0.token);
		}
	}
	
	internal static void GetSceneInstanceInBackground(object s) {
		
		int code = _Code_.CODE_SUCCESS;
		_InternalCallEventArgs_ p = (_InternalCallEventArgs_)s;
		
		string sguid = (string)p.data[0];
		NorvefenGame game = (NorvefenGame)p.data[1];
		//wait event effect
		long nBeginTime = DateTime.Now.Ticks;

		
		System.Collections.Generic.List<System.Collections.Hashtable> retV = _webapi_.GetSceneInstance(game.gameGGUID, 
									sguid, 
									game.omisSrv, 
									game.omisSsn, 
									game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
									ref code);				
		// The result list replaces sguid in data[0], and the handler hands it to the callback even
		// when it is null.
		p.data[0] = retV;	
		
		if (retV != null) {
			GetSceneInstanceCompletion(game, _Code_.CODE_SUCCESS, p);
			return;
		}
		// On failure, a call shorter than the timeout T sleeps T + 200 - elapsed ms, so the
		// failure is reported about T + 200 ms after the start.
		int endTime = (int)(TimeSpan.FromTicks(System.DateTime.Now.Ticks - nBeginTime).TotalMilliseconds);
		
		if (endTime < _Const_.INT_WAIT_EVENT_TIMEOUT) {
			Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - endTime);
		}
		GetSceneInstanceCompletion(game, code, p);
		
		
	}
	
	private static void GetSceneInstanceCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p) {
		
		p.code = code;
		if (game.UsePseudoSTA == false) {
			game.launcher.Post(new SendOrPostCallback(delegate {OnGetSceneInstanceCompletionHandler(p, null);}), null);
		} else {
			lock(game.interThreadQueue)
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate {OnGetSceneInstanceCompletionHandler(p, null);}));
		}		
	}

	
	
	internal static void SetScenePorpertyInBackground(object s) {		
		_InternalCallEventArgs_ p = (_InternalCallEventArgs_)s;
		
		string sguid = (string)p.data[0];
		NorvefenGame game = (NorvefenGame)p.data[1];
		string param = (string)p.data[2];
		int ret = _webapi_.SetSceneProperty(game.gameGGUID, 
									sguid, 
									game.omisSrv, 
									game.omisSsn, 
									game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
									param);				
		// A nonzero return counts as success; zero becomes CODE_API_FAIL with no delay, since this
		// web API call takes no ref code.
		if (ret != 0) {
			SetScenePorpertyCompletion(game, _Code_.CODE_SUCCESS, p);		
		} else {
			SetScenePorpertyCompletion(game, _Code_.CODE_API_FAIL, p);					
		}
	}
	private static void SetScenePorpertyCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p) {
		
		p.code = code;
		// This is the same handoff as the other completions: the handler is posted to launcher, or
		// in pseudo-STA mode an STAEvent is enqueued under the queue lock.
		if (game.UsePseudoSTA == false) {
			game.launcher.Post(new SendOrPostCallback(delegate {SetScenePorpertyCompletionHandler(p, null);}), null);
		} else {
			lock(game.interThreadQueue)
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate {SetScenePorpertyCompletionHandler(p, null);}));
		}		
	}
	
	
	internal static void GetSceneCreatorInfoInBackground(object s) {
		
		_InternalCallEventArgs_ p = (_InternalCallEventArgs_)s;
		
		int sid = (int)p.data[0];
		NorvefenGame game = (NorvefenGame)p.data[1];

		
		System.Collections.Hashtable retV = _webapi_.GetSceneCreatorInfo(game.gameGGUID, 
									sid, 
									game.omisSrv, 
									game.omisSsn, 
									game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f
									);				
		// data[0] now holds the creator info Hashtable or null; null is reported as CODE_API_FAIL
		// straight away.
		p.data[0] = retV;	
		
		if (retV != null) {
			GetSceneCreatorInfoCompletion(game, _Code_.CODE_SUCCESS, p);
			return;
		}
		GetSceneCreatorInfoCompletion(game, _Code_.CODE_API_FAIL, p);		
	}
	
	private static void GetSceneCreatorInfoCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p) {
		
		p.code = code;
		if (game.UsePseudoSTA == false) {
			game.launcher.Post(new SendOrPostCallback(delegate {GetSceneCreatorInfoCompletionHandler(p, null);}), null);
		} else {
			lock(game.interThreadQueue)
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate {GetSceneCreatorInfoCompletionHandler(p, null);}));
		}		
	}
}
