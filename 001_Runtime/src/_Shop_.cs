/*
 * Submits in-app purchase and billing receipts to a web API away from the calling thread, then
 * reports the result code to a completion callback. Each entry method packs its arguments into an
 * _InternalCallEventArgs_, with the type carried in code, and queues a background method on
 * DatabaseThreadPool. The background method makes the blocking web call and holds back failures
 * for a minimum time. It then stores the result in code. Completion either posts the handler
 * through game.launcher or, when UsePseudoSTA is set, enqueues it on game.interThreadQueue under a
 * lock. Both flows share this structure; billing also passes a signature and key index.
 */
using System;
using System.Threading;
using UnityEngine;

internal class _Shop_ {
	internal static void CommitInAppPurchase( NorvefenGame game , string iguid , int type ,
					     string receipt , OnCallCompletion cb , object token ) {
		_InternalCallEventArgs_ args = new _InternalCallEventArgs_() ;

		args.callback = cb ;
		args.token = token ;
		// The slot order (game, iguid, receipt) must match the casts in
		// CommitInAppPurchaseBackground; code carries the type until it is overwritten with the
		// result.
		args.data = new object[3] ;
		args.data[0] = game ;
		args.data[1] = iguid ;
		args.data[2] = receipt ;
		args.code = type ;

		DatabaseThreadPool.QueueUserWorkItem( CommitInAppPurchaseBackground , args ) ;
	}

	/// <summary>
	/// Runs on whichever thread runs the posted or queued delegate and passes the result code and
	/// the caller's token to the callback; with no callback the result is dropped.
	/// </summary>
	internal static void OnCommitInAppPurchaseCompletionHandler( object s , EventArgs e ) {
		_InternalCallEventArgs_ args = ( _InternalCallEventArgs_ )s ;
		OnCallCompletion cb          = ( OnCallCompletion )args.callback ;

		if ( cb != null ) {
			cb( args.code , args.token ) ;
		}
	}

	internal static void CommitInAppPurchaseBackground( object s ) {
		_InternalCallEventArgs_ args = ( _InternalCallEventArgs_ )s ;
		NorvefenGame game             = ( NorvefenGame )args.data[0] ;
		string iguid                 = ( string )args.data[1] ;
		string receipt               = ( string )args.data[2] ;
		int type                     = args.code ;
		long ticks ;
		int r ;

		// The start time is taken before the call so the failure delay below can be measured.
		ticks = DateTime.Now.Ticks ;

		r = _webapi_.CommitInAppPurchase( game.gameGGUID , iguid , receipt , type ,
			game.omisSrv , game.omisSsn , game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f ) ;

		// Success returns at once, with no added delay.
		if ( r == 0 ) {
			CommitInAppPurchaseCompletion( game , 0 , args ) ;
			return ;
		}

		// Non-zero results are held until about 2.2 seconds after the call started: a failure
		// after 500 ms sleeps 1700 ms, while one after 2100 ms skips the sleep.
		int waitTime = ( int )TimeSpan.FromTicks( DateTime.Now.Ticks - ticks ).TotalMilliseconds ;
		if ( waitTime < 2000 ) {
			System.Threading.Thread.Sleep( 2200 - waitTime ) ;
		}

		CommitInAppPurchaseCompletion( game , r , args ) ;
	}

	private static void CommitInAppPurchaseCompletion( NorvefenGame game , int code , _InternalCallEventArgs_ p ) {
		// Overwriting the type in code means the handler reports the result, not the request type.
		p.code = code ;

		if ( ! game.UsePseudoSTA ) {
			game.launcher.Post( delegate( object o ) {
					OnCommitInAppPurchaseCompletionHandler( p , null ) ;
				} , null ) ;

			return ;
		}

		// The enqueue happens on a pool thread, so it takes the queue's lock.
		lock ( game.interThreadQueue ) {
			game.interThreadQueue.Enqueue( delegate() {
				OnCommitInAppPurchaseCompletionHandler( p , null ) ;
			} ) ;
		}
	}

	internal static void CommitInAppBilling( NorvefenGame game , string iguid , int type ,
					     string receipt , string signature , int keyIndex , OnCallCompletion cb , object token ) {
		_InternalCallEventArgs_ args = new _InternalCallEventArgs_() ;

		args.callback = cb ;
		args.token = token ;
		args.data = new object[5] ;
		args.data[0] = game ;
		args.data[1] = iguid ;
		args.data[2] = receipt ;
		args.data[3] = signature ;
		// keyIndex is boxed here and unboxed by an int cast in CommitInAppBillingBackground, so
		// the slot order must match.
		args.data[4] = keyIndex ;
		args.code = type ;

		DatabaseThreadPool.QueueUserWorkItem( CommitInAppBillingBackground , args ) ;
	}

	internal static void OnCommitInAppBillingCompletionHandler( object s , EventArgs e ) {
		_InternalCallEventArgs_ args = ( _InternalCallEventArgs_ )s ;
		OnCallCompletion cb          = ( OnCallCompletion )args.callback ;

		if ( cb != null ) {
			cb( args.code , args.token ) ;
		}
	}

	internal static void CommitInAppBillingBackground( object s ) {
		_InternalCallEventArgs_ args = ( _InternalCallEventArgs_ )s ;
		NorvefenGame game             = ( NorvefenGame )args.data[0] ;
		string iguid                 = ( string )args.data[1] ;
		string receipt               = ( string )args.data[2] ;
		string signature             = ( string )args.data[3] ;
		int keyIndex                 = ( int )args.data[4] ;
		int type                     = args.code ;
		long ticks ;
		int r ;

		ticks = DateTime.Now.Ticks ;

		r = _webapi_.CommitInAppBilling( game.gameGGUID , iguid , receipt , signature ,
			keyIndex , type ,
			game.omisSrv , game.omisSsn , game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f ) ;

		if ( r == 0 ) {
			CommitInAppBillingCompletion( game , 0 , args ) ;
			return ;
		}

		// This applies the same failure delay as the purchase path: under 2000 ms elapsed sleeps
		// up to 2200 ms in total.
		int waitTime = ( int )TimeSpan.FromTicks( DateTime.Now.Ticks - ticks ).TotalMilliseconds ;
		if ( waitTime < 2000 ) {
			System.Threading.Thread.Sleep( 2200 - waitTime ) ;
		}

		CommitInAppBillingCompletion( game , r , args ) ;
	}

	private static void CommitInAppBillingCompletion( NorvefenGame game , int code , _InternalCallEventArgs_ p ) {
		p.code = code ;

		if ( ! game.UsePseudoSTA ) {
			game.launcher.Post( delegate( object o ) {
				OnCommitInAppBillingCompletionHandler( p , null ) ;
			} , null ) ;

			return ;
		}

		lock ( game.interThreadQueue ) {
			game.interThreadQueue.Enqueue( delegate() {
				OnCommitInAppBillingCompletionHandler( p , null ) ;
			} ) ;
		}
	}
}
