/*
 * Runs user-account requests (creating a new user, fetching generated credentials, upgrading a
 * user) on DatabaseThreadPool and reports results back through caller callbacks, and exposes knobs
 * for the scene and database thread pools. Each public entry point packs its arguments into an
 * _InternalCallEventArgs_ data array, and the matching background method unpacks them by the same
 * indexes, so the order must agree on both sides. The background method calls _webapi_, pads its
 * runtime to a minimum duration, stores the result code and hands completion either to
 * game.launcher.Post or to game.interThreadQueue, depending on game.UsePseudoSTA. It also holds a
 * lazily created store for the last server time string.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using UnityEngine;


public class NorvefenSystem
{
    /// <summary>
    /// Returns whatever SetServerTime last stored, or null if nothing has been stored yet.
    /// </summary>
    public static string ServerTimeOfLastApiCall() {
        return _ServerTime_.instance.ServerTime;
    }
    internal static void SetServerTime(string strDatetime) {
        _ServerTime_.instance.ServerTime = strDatetime;
    }

    /// <summary>
    /// Each out value comes from a separate SceneThreadPool getter call.
    /// </summary>
    public static void GetSceneThreadStatus(
        out int availableThreads, out int workerThreads, out int suspendedThreads, out int queuedUserWorkItems)
    {
        availableThreads = SceneThreadPool.GetAvailableThreads();
        workerThreads = SceneThreadPool.GetWorkerThreads();
        suspendedThreads = SceneThreadPool.GetSuspendedThreads();
        queuedUserWorkItems = SceneThreadPool.GetQueuedUserWorkItems();
    }

    public static bool SetSceneMaxThreads(int workerThreads)
    {
        return SceneThreadPool.SetMaxThreads(workerThreads);
    }

    public static bool SetSceneMinThreads(int workerThreads)
    {
        return SceneThreadPool.SetMinThreads(workerThreads);
    }

    public static bool SetSceneThreadTTL(int workerSeconds)
    {
        return SceneThreadPool.SetThreadTTL(workerSeconds);
    }

    public static bool SetDatabaseMaxThreads(int workerThreads)
    {
        return DatabaseThreadPool.SetMaxThreads(workerThreads);
    }

    public static bool SetDatabaseMinThreads(int workerThreads)
    {
        return DatabaseThreadPool.SetMinThreads(workerThreads);
    }

    public static bool SetDatabaseThreadTTL(int workerSeconds)
    {
        return DatabaseThreadPool.SetThreadTTL(workerSeconds);
    }




	public static void abiwe(string sbyrwshs, string shwgacdw)
	{
	}

	public static void criweys (string hhiqbe, object cdipqgh, int cuyndhjjts, string hdbvvtrwl, OnCallCompletionWithData t9eqxab, object sjuwxx1)
	{
	}

	public static int yyeolh(string vqiss, bool jusistyw, int juq9irw)
	{
		return 0;
	}

	/// <summary>
	/// Layout of data: [0] game, [1] userid, [2] passwd, [3] email, matching the indexes read in
	/// UpgradeUserInBackground.
	/// </summary>
	public static void UpgradeUser(
		NorvefenGame game, string userid, string passwd, string email,
		OnCallCompletion cb, object token)
	{
		_InternalCallEventArgs_ args = new _InternalCallEventArgs_();
		args.callback = cb;
		args.token = token;
		args.data = new object[4];
		args.data[0] = game;
		args.data[1] = userid;
		args.data[2] = passwd;
		args.data[3] = email;

		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(UpgradeUserInBackground), args);
	}

	internal static void OnUpgradeUserCompletionHandler(object s, EventArgs e)
	{
		_InternalCallEventArgs_ args = (_InternalCallEventArgs_)s;
		// The cast needs the stored callback to be an OnCallCompletion; a null callback is skipped
		// silently.
		OnCallCompletion c = (OnCallCompletion)args.callback;
		if (c != null)
			c(args.code, args.token);
	}

	public static void ApplyNewUser(
		string gguid, byte[] gamecode, string userid, string passwd, string email,
		OnCallCompletion cb, object token)
	{
		// Both public overloads build a fresh NorvefenGame with NoOmisForNewUser set, so callers
		// never supply their own game object here.
		ApplyNewUser(new NorvefenGame() { NoOmisForNewUser = true }, gguid, gamecode, userid, passwd, email, cb, token);
	}

	public static void ApplyNewUser(string gguid, byte[] gamecode, OnCallCompletionWithData cb, object token)
	{
		ApplyNewUser(new NorvefenGame() { NoOmisForNewUser = true }, gguid, gamecode, cb, token);
	}

	internal static void ApplyNewUser(
		NorvefenGame game, string gguid, object gamecode, string userid, string passwd, string email,
		OnCallCompletion cb, object token)
	{
		_InternalCallEventArgs_ args = new _InternalCallEventArgs_();
		args.callback = cb;
		args.token = token;
		// Layout: [0] gguid, [1] gamecode, [2] userid, [3] passwd, [4] email, [5] game. gamecode
		// is typed object here but NewUserInBackground casts it to byte[].
		args.data = new object[ 6 ];
		args.data[0] = gguid;
		args.data[1] = gamecode;
		args.data[2] = userid;
		args.data[3] = passwd;
		args.data[4] = email;
		args.data[5] = game;

		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(NewUserInBackground), args);
	}

	internal static void ApplyNewUser(
		NorvefenGame game, string gguid, object gamecode,
		OnCallCompletionWithData cb, object token)
	{
		_InternalCallEventArgs_ args = new _InternalCallEventArgs_();
		args.callback = cb;
		args.token = token;
		// Layout: [0] gguid, [1] gamecode, [2] game; slot 0 is later overwritten with the result
		// table.
		args.data = new object[ 3 ];
		args.data[0] = gguid;
		args.data[1] = gamecode;
		args.data[2] = game;

		DatabaseThreadPool.QueueUserWorkItem(new WaitCallback(NewUserInBackground2), args);
	}

	internal static void OnNewUserCompletionHandler(object s, EventArgs e)
	{
		_InternalCallEventArgs_ args = (_InternalCallEventArgs_)s;
		OnCallCompletion c = (OnCallCompletion)args.callback;
		if (c != null)
			c(args.code, args.token);
	}

	internal static void OnNewUserCompletionHandler2(object s, EventArgs e)
	{
		_InternalCallEventArgs_ args = (_InternalCallEventArgs_)s;
		OnCallCompletionWithData c = (OnCallCompletionWithData)args.callback;
		if (c != null)
			c(args.code, args.data[0], args.token);
	}

	/// <summary>
	/// Clamps the request: 5 becomes 10 and sets the connection limit to 10; 50 sets the limit to
	/// 50 and returns 50; 200 sets the limit to 100 but returns 150.
	/// </summary>
	public static int SetDatabaseApiConcurrentRequest(int maxValue)
	{
		if (maxValue <= 10)
			maxValue = 10;

		if (maxValue > 150)
		{
			System.Net.ServicePointManager.DefaultConnectionLimit = 100;
			return 150;
		}
		else
		if (maxValue > 2)
		{
			System.Net.ServicePointManager.DefaultConnectionLimit = maxValue;
			return maxValue;
		}

		return 2;
	}

	public static void UnityEnvironment()
	{
		_ThreadModel_.instance.UsePSTA = true;
		_ThreadModel_.instance.IsComfirmed = true;
	}


    // background tasks follows.
	internal static void NewUserInBackground(object s)
	{
		_InternalCallEventArgs_ args = (_InternalCallEventArgs_)s;
		string gguid = (string)args.data[0];
		byte[] gamecode = (byte[])args.data[1];
		string userid = (string)args.data[2];
		string passwd = (string)args.data[3];
		string email  = (string)args.data[4];
		NorvefenGame game = (NorvefenGame)args.data[5];

		// encode binary game code.
		string plainGuid = gguid.Replace("-", "").ToLower();
		// Each byte becomes two lowercase hex digits, e.g. {0x0A, 0xFF} gives "0aff".
		string gcode = "";
		for (int i = 0 ; i < gamecode.Length ; i++)
			gcode += string.Format("{0:x2}", Convert.ToInt32(gamecode[i]));

		// compute join code
		System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
		// The MD5 input is the dashless lowercase guid followed by the hex game code, encoded with
		// the platform default encoding; the 16-byte hash becomes a 32-character uppercase hex
		// join code.
		byte[] b = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(plainGuid + gcode));
		System.Text.StringBuilder re = new System.Text.StringBuilder();
		for (int i = 0 ; i < b.Length ; i++)
			re.Append(b[i].ToString("X2"));
		string joincode = re.ToString();

		// core operation
		long time1 = DateTime.Now.Ticks;
		int r = _webapi_.NewUser(gguid, joincode, userid, passwd, email);

		// desktop -> html5 seamless.
		if (r == -1)
		{
			// The retry happens only while no uwpHandle exists; this call creates one and marks
			// the game as a web game, so later -1 results are returned without a retry.
			if (_UWWW_.instance.uwpHandle == null)
			{
				_UWWW_.instance.uwpHandle = new _uwpHandle_();
				game.IsWebGame = true;
				r = _webapi_.NewUser(gguid, joincode, userid, passwd, email);
			}
		}

		// to guard spam like transaction start.
		int timeSpentMs = (int)(new TimeSpan(DateTime.Now.Ticks - time1)).TotalMilliseconds;
		// Pads the call so it lasts at least INT_WAIT_EVENT_TIMEOUT + 200 ms: if the call took 30
		// ms, the thread sleeps INT_WAIT_EVENT_TIMEOUT + 170 ms. Calls already longer than the
		// timeout get no sleep.
		if (timeSpentMs < _Const_.INT_WAIT_EVENT_TIMEOUT)
			Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - timeSpentMs);

		// invoke callback.
		if (r == 0)
		{
			NewUserCompletion(game, 0, args);
		}
		else
		{
			NewUserCompletion(game, r, args);
		}
	}

	/// <summary>
	/// The code is written into p before dispatch, so the completion handler reads it from the same
	/// args object.
	/// </summary>
	private static void NewUserCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
	{
		p.code = code;
		if (!game.UsePseudoSTA)
		{
			// normal thread.
			game.launcher.Post(delegate(object o)
			{
				OnNewUserCompletionHandler(p, null);
			}, null);
		}
		else
		{
			// for pSTA game. (thred unsafe)
			lock (game.interThreadQueue)
			{
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate()
				{
		            OnNewUserCompletionHandler(p, null);
				}));
			}
		}
	}

	internal static void NewUserInBackground2(object s)
	{
		_InternalCallEventArgs_ args = (_InternalCallEventArgs_)s;
		string gguid = (string)args.data[0];
		byte[] gamecode = (byte[])args.data[1];
		NorvefenGame game = (NorvefenGame)args.data[2];
		// Both start null and are filled through ref by GetNewUser.
		string userid = null, passwd = null;

		// encode binary game code.
		string plainGuid = gguid.Replace("-", "").ToLower();
		string gcode = "";
		for (int i = 0 ; i < gamecode.Length ; i++)
			gcode += string.Format("{0:x2}", Convert.ToInt32(gamecode[i]));

		// compute join code
		System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
		byte[] b = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(plainGuid + gcode));
		System.Text.StringBuilder re = new System.Text.StringBuilder();
		for (int i = 0 ; i < b.Length ; i++)
			re.Append(b[i].ToString("X2"));
		string joincode = re.ToString();

		// core operation
		long time1 = DateTime.Now.Ticks;
		int r = _webapi_.GetNewUser(gguid, joincode, ref userid, ref passwd);

		// desktop -> html5 seamless.
		if (r == -1)
		{
			if (_UWWW_.instance.uwpHandle == null)
			{
				_UWWW_.instance.uwpHandle = new _uwpHandle_();
				game.IsWebGame = true;
				r = _webapi_.GetNewUser(gguid, joincode, ref userid, ref passwd);
			}
		}

		// to guard spam like transaction start.
		int timeSpentMs = (int)(new TimeSpan(DateTime.Now.Ticks - time1)).TotalMilliseconds;
		if (timeSpentMs < _Const_.INT_WAIT_EVENT_TIMEOUT)
			Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - timeSpentMs);

		// invoke callback.
		if (r == 0)
		{
			// preresult.
			Hashtable h = new Hashtable();
			h.Add("userid", userid);
			h.Add("passwd", passwd);
			// Reuses slot 0, which held gguid, for the result table keyed "userid" and "passwd";
			// gguid is no longer needed at this point.
			args.data[0] = h;

			NewUserCompletion2(game, 0, args);
		}
		else
		{
			// Clearing slot 0 means a failed call passes null data to the callback instead of the
			// leftover gguid string.
			args.data[0] = null;
			NewUserCompletion2(game, r, args);
		}
	}

	/// <summary>
	/// Same dispatch as NewUserCompletion but routes to the handler that also passes data to an
	/// OnCallCompletionWithData callback.
	/// </summary>
	private static void NewUserCompletion2(NorvefenGame game, int code, _InternalCallEventArgs_ p)
	{
		p.code = code;
		if (!game.UsePseudoSTA)
		{
			// normal thread.
			game.launcher.Post(delegate(object o)
			{
				OnNewUserCompletionHandler2(p, null);
			}, null);
		}
		else
		{
			// for pSTA game. (thred unsafe)
			lock (game.interThreadQueue)
			{
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate()
				{
		            OnNewUserCompletionHandler2(p, null);
				}));
			}
		}
	}

	internal static void UpgradeUserInBackground(object s)
	{
		_InternalCallEventArgs_ args = (_InternalCallEventArgs_)s;
		NorvefenGame game = (NorvefenGame)args.data[0];
		string userid = (string)args.data[1];
		string passwd = (string)args.data[2];
		string email  = (string)args.data[3];

		// to guard spam like transaction start.
		long time1 = DateTime.Now.Ticks;

		// The four omisAk fields are joined into one string argument, after the server and session
		// values from the same game.
		int r = _webapi_.UpgradeUser(game.gameGGUID,
			userid, passwd, email,
			game.omisSrv, game.omisSsn, game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f);

		// to guard spam like transaction start.
		int timeSpentMs = (int)(new TimeSpan(DateTime.Now.Ticks - time1)).TotalMilliseconds;
		if (timeSpentMs < _Const_.INT_WAIT_EVENT_TIMEOUT)
			Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - timeSpentMs);

		// invoke callback.
		if (r == 0)
		{
			// preresult.
			game.omis.playerStatus = 1;

			UpgradUserCompletion(game, 0, args);
		}
		else
		{
			UpgradUserCompletion(game, r, args);
		}
	}

	/// <summary>
	/// Same dispatch as the other completion methods, targeting OnUpgradeUserCompletionHandler.
	/// </summary>
	private static void UpgradUserCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
	{
		p.code = code;
		if (!game.UsePseudoSTA)
		{
			// normal thread.
			game.launcher.Post(delegate(object o)
			{
				OnUpgradeUserCompletionHandler(p, null);
			}, null);
		}
		else
		{
			// for pSTA game. (thred unsafe)
			lock (game.interThreadQueue)
			{
				game.interThreadQueue.Enqueue(new NorvefenGame.STAEvent(delegate()
				{
		            OnUpgradeUserCompletionHandler(p, null);
				}));
			}
		}
	}
}

internal sealed class _ServerTime_
{
    /// <summary>
    /// Creates the store on first access while holding a lock on the type, so concurrent first
    /// readers end up with one instance; later reads and writes of ServerTime take no lock.
    /// </summary>
    internal static _ServerTimeStore instance { get {
        lock (typeof (_ServerTime_))
        {
            if (_context == null) 
                _context = new _ServerTimeStore ();
        }   
        return _context;
    } } 
    private static _ServerTimeStore _context;
}
 
internal class _ServerTimeStore
{
    public string ServerTime;
}
