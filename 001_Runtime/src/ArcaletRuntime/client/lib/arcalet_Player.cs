/*
 * Runs three player calls to the web API off the caller's thread: setting the status, finding
 * players and setting the nickname. Each entry method packs its parameter and the game into
 * _InternalCallEventArgs_.data, stores the callback and token, and queues a background method on
 * DatabaseThreadPool. The background method calls _webapi_ with the game's ids, server, session
 * and the four concatenated key parts, and on failure pads the elapsed time before reporting. Its
 * completion method stores the code and hands the handler to the game's thread, either through
 * launcher.Post or, when UsePseudoSTA is set, as an STAEvent enqueued on interThreadQueue under
 * its lock.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

internal class _Player_ {
	// set player status
	internal static void SetPlayerStaus(NorvefenGame game, string param, OnCallCompletion cb, object token) {
		_InternalCallEventArgs_  eArgs = new _InternalCallEventArgs_() ;
		eArgs.callback = cb;
		eArgs.token = token;
		// data[0] holds the parameter and data[1] the game; the background and handler methods
		// read them by these indexes.
		eArgs.data = new object[2];
		eArgs.data[0] = param;
		eArgs.data[1] = game;
		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(SetPlayerStatusInBackground), eArgs);	
	}
	internal static void OnSetPlayerStatusCompletionHandler(object s, EventArgs e) {
		_InternalCallEventArgs_ t0 = (_InternalCallEventArgs_)s;
		OnCallCompletion callback = (OnCallCompletion)t0.callback;
		if (callback != null)
			callback(t0.code, t0.token);
	}
	
	// find players
	internal static void FindPlayers(NorvefenGame game, string param, OnCallCompletionWithData cb, object token) {
		// A null callback is rejected before anything is queued, because the result reaches the
		// caller only through it.
		if (cb == null) 
			throw new System.NullReferenceException();
		_InternalCallEventArgs_  eArgs = new _InternalCallEventArgs_() ;
		eArgs.callback = cb;
		eArgs.token = token;
		eArgs.data = new object[2];
		eArgs.data[0] = param;
		eArgs.data[1] = game;
		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(FindPlayersInBackground), eArgs);
	}
	internal static void OnFindPlayersCompletionHandler(object s, EventArgs e) {
		_InternalCallEventArgs_ t0 = (_InternalCallEventArgs_)s;
		OnCallCompletionWithData callback = (OnCallCompletionWithData)t0.callback;
		if (callback != null)
			callback(t0.code, t0.data[0], t0.token);
	}
	
	internal static void SetPlayerNickname(NorvefenGame game, string nickname, OnCallCompletion cb, object token) {
		_InternalCallEventArgs_  eArgs = new _InternalCallEventArgs_() ;
		eArgs.callback = cb;
		eArgs.token = token;
		eArgs.data = new object[2];
		eArgs.data[0] = nickname;
		eArgs.data[1] = game;
		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(SetPlayerNicknameInBackground), eArgs);
	}
	internal static void OnSetPlayerNicknameCompletionHandler(object s, EventArgs e) {
		_InternalCallEventArgs_ t0 = (_InternalCallEventArgs_)s;
		OnCallCompletion callback = (OnCallCompletion)t0.callback;
		
		// The game's nickname changes only after a successful call, and before the callback runs,
		// so the callback already sees the new value.
		if (t0.code == _Code_.CODE_SUCCESS) {
			NorvefenGame game = (NorvefenGame)t0.data[1];
			game.nickname = (string)t0.data[0];
		}
		
		if (callback != null)
			callback(t0.code, t0.token);
	}
	internal static void SetPlayerStatusInBackground(object s) {
		int code = _Code_.CODE_SUCCESS;
		_InternalCallEventArgs_ p = (_InternalCallEventArgs_)s;
		string param = (string)p.data[0];
		NorvefenGame game = (NorvefenGame)p.data[1];
		long nBeginTime = DateTime.Now.Ticks;
		// A nonzero return means success and is reported as CODE_SUCCESS; otherwise code holds
		// whatever the web API set through ref.
		int ret = _webapi_.SetPlayerStatus(game.gameGGUID, game.gameSGUID, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, param, ref code);
		if (ret != 0) {
			SetPlayerStatusCompletion(game, _Code_.CODE_SUCCESS, p);
			return;
		}
		// Failure path: if the call took less than the timeout T, the thread sleeps T + 200 -
		// elapsed ms, so the report comes about T + 200 ms after the start; for example, an
		// elapsed time of 100 ms gives a sleep of T + 100 ms.
		int endTime = (int)TimeSpan.FromTicks(DateTime.Now.Ticks - nBeginTime).TotalMilliseconds;
		if (endTime < _Const_.INT_WAIT_EVENT_TIMEOUT) {
			
			Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - endTime);
		}
		SetPlayerStatusCompletion(game, code, p);
	}
	private static void SetPlayerStatusCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p) {
		
		p.code = code;
		if (game.UsePseudoSTA == false) {
			// The handler runs wherever launcher posts it; in pseudo-STA mode it waits in
			// interThreadQueue, which is locked because every completion method enqueues into it
			// from worker threads.
			game.launcher.Post(new SendOrPostCallback(delegate {OnSetPlayerStatusCompletionHandler(p, null);}), null);
		} else {
			lock(game.interThreadQueue)
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate {OnSetPlayerStatusCompletionHandler(p, null);}));
		}		
	}
	// find players
	internal static void FindPlayersInBackground(object s) {
		int code = _Code_.CODE_SUCCESS;
		_InternalCallEventArgs_ p = (_InternalCallEventArgs_)s;
		string param = (string)p.data[0];
		NorvefenGame game = (NorvefenGame)p.data[1];
		long nBeginTime = DateTime.Now.Ticks;
		System.Collections.Generic.List<System.Collections.Hashtable> ret = _webapi_.FindPlayers(game.gameGGUID, game.gameSGUID, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, param, ref code);
		// data[0] is overwritten with the result list, which may be null, and the handler passes
		// it to the callback as the data argument.
		p.data[0] = ret;
		// A null result means failure; any non-null list, even an empty one, reports CODE_SUCCESS
		// at once with no delay.
		if (ret != null) {
			FindPlayersCompletion(game, _Code_.CODE_SUCCESS, p);
			return;
		}
		int endTime = (int)TimeSpan.FromTicks(System.DateTime.Now.Ticks - nBeginTime).TotalMilliseconds;
		if (endTime < _Const_.INT_WAIT_EVENT_TIMEOUT) {
			Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - endTime);
		}
		FindPlayersCompletion(game, code, p);
	}
	private static void FindPlayersCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p) {
		
		p.code = code;
		if (game.UsePseudoSTA == false) {
			game.launcher.Post(new SendOrPostCallback(delegate {OnFindPlayersCompletionHandler(p, null);}), null);
		} else {
			lock(game.interThreadQueue)
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate {OnFindPlayersCompletionHandler(p, null);}));
		}	
	}
	internal static void SetPlayerNicknameInBackground(object s) {
		int code = _Code_.CODE_SUCCESS;
		_InternalCallEventArgs_ p = (_InternalCallEventArgs_)s;
		string nickname = (string)p.data[0];
		NorvefenGame game = (NorvefenGame)p.data[1];
		long nBeginTime = DateTime.Now.Ticks;
		// Unlike the other two calls, no scene id is passed here.
		int ret = _webapi_.SetPlayerNickname(game.gameGGUID, game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f, nickname, ref code);
		if (ret != 0) {
			SetPlayerNicknameCompletion(game, _Code_.CODE_SUCCESS, p);
			return;
		}
		int endTime = (int)TimeSpan.FromTicks(DateTime.Now.Ticks - nBeginTime).TotalMilliseconds;
		if (endTime < _Const_.INT_WAIT_EVENT_TIMEOUT) {
			
			Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - endTime);
		}
		SetPlayerNicknameCompletion(game, code, p);
	}
	private static void SetPlayerNicknameCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p) {
		p.code = code;
		if (game.UsePseudoSTA == false) {
			game.launcher.Post(new SendOrPostCallback(delegate {OnSetPlayerNicknameCompletionHandler(p, null);}), null);
		} else {
			lock(game.interThreadQueue)
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate {OnSetPlayerNicknameCompletionHandler(p, null);}));
		}		
	}

}
