/*
 * Keeps the online session alive across scenes: it logs the player in to the game service, walks
 * the login through a chain of checks, and routes incoming server messages to the UI, effects and
 * game objects. Outgoing text goes through Send, PrivacySend or GameSend, which encrypt it with
 * TripleDES and Base64. Incoming main, private and scene messages are decrypted and split on ':'
 * into a command word and '/'-separated arguments. Login progress is tracked in comm.loginState
 * and advanced by service callbacks: launch, item classes, pass gate, version, DP registration,
 * player info, nickname, robot, gifts, ad, then Finished. Several callbacks retry failed calls
 * with a count carried in the call token.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public class AGCC : MonoBehaviour
{
	
		/// <summary>
		/// Not created here, and Start calls app.Log first, so it must already be set when Start
		/// runs. It supplies the market, channel, app version and current scene that the login
		/// steps read.
		/// </summary>
		public AppInformation app;
		
		/// <summary>
		/// Filled by CB_ServerSettings, which replaces the whole object. Disconnect sets
		/// onDisconnection, and EnterMenuScene reads it after the menu reloads, which works because
		/// this object outlives scene loads.
		/// </summary>
		public ServerSetting server = new ServerSetting();
		/// <summary>
		/// Per-session state: login stage, connect code, dp_poid, item id, pending gifts and the
		/// relogin flag. Disconnect and ArcaletLaunch replace it with a fresh instance, which
		/// resets all of these at once.
		/// </summary>
		public Communication comm = new Communication();
	
		/// <summary>
		/// Set in Start from components on this same GameObject, each of which gets a
		/// back-reference to this object.
		/// </summary>
		internal Sys_MainBar bar;
		internal Sys_Effects effe;
		internal Sys_Tips tips;
		internal Sys_Match match;
		
		/// <summary>
		/// Only read in DP_Start, which checks it for null before hiding the ad view.
		/// </summary>
		internal Admob admob;
		
		/// <summary>
		/// Set by EnterMenuScene and EnterGameScene when those scenes load, and null before that.
		/// OnApplicationPause checks game for null for this reason.
		/// </summary>
		internal MenuManager menu;
		internal GameManager game;
		
		//----------------------------------------------------------
		//	Arcalet API Set
		
		#region Arcalet API Setting
		
		[NonSerialized]
		internal NorvefenGame ag					= null;
		
		#region GameTranslateName
		/// <summary>
		/// This id, sguid and certificate are passed unchanged to every NorvefenGame constructor.
		/// gguid and certificate also go to ApplyNewUser.
		/// </summary>
		[NonSerialized]
		private string gguid 					= "YOUR_GAME_GUID";
		[NonSerialized]
		private string sguid 					= "YOUR_SERVICE_GUID";
		
		[NonSerialized]
		private byte[] certificate = new byte[128];
		#endregion
		
		#region ItemGUID
		[NonSerialized]
		string iguid_sys						= "ff887939-fa68-0740-b6d2-fefdc67d1908";
		/// <summary>
		/// One item class per market. CB_ArcaletLaunch picks index 0 for iOS, 1 for GooglePlay, 2
		/// for Web and 3 for any other market.
		/// </summary>
		[NonSerialized]
		string[] iguid_apps						= new string[]
		{ 	
			"f191d463-5c12-1347-8c73-78310af03bb4",
			"ce4214a8-46e6-7540-83ea-3e95901a8681",
			"9c45ead2-b6d2-d347-a205-1f2e318060d1",
			"2dd24eb0-9baf-724f-94ac-86ca3f2817f8"
		};
		/// <summary>
		/// Stays empty until CB_ArcaletLaunch chooses it. CB_LoginFromOption uses whatever value is
		/// current at that moment.
		/// </summary>
		[NonSerialized]
		string iguid_app						= string.Empty;
		/// <summary>
		/// Item class of the player record holding gold, medal, robot and upgrade.
		/// CB_ServerSettings replaces it when the connect code is "0".
		/// </summary>
		[NonSerialized]
		string iguid_pr 						= "50a5247c-c1ee-104b-86e6-ab230a89f3be";
		
		/// <summary>
		/// Leaderboard id used for the player rank and the top-100 board. It is replaced together
		/// with iguid_pr.
		/// </summary>
		[NonSerialized]
		internal string lguid_medal				= "14ff1c8f-eb91-c740-b6cc-9817aa115187";
		#endregion

		#region In App Billing

		/// <summary>
		/// Indexed by the purchase id in InAppBilling and its retries, so only ids 0 to 4 resolve.
		/// Any other id throws IndexOutOfRangeException.
		/// </summary>
		[NonSerialized]
		string[] iguid_goldcoin = new string[] 
		{ 
			"96f4bb5c-0623-9146-b41c-b6bc50ac256b",
			"ef89b875-8b60-9643-9697-59f7fa696142",
			"4e27f29a-f2f7-534a-bd5a-e9bac81d8d4b",
			"95bdbdb0-b441-664c-93ec-e27d7c52f397",
			"94af2688-b4ae-9449-ab13-e933af8faa77"
		};
		
		#endregion
		
		#endregion
		//----------------------------------------------------------
		
		//----------------------------------------------------------
		//	Encrypt / Decrypt
		#region Encrypt / Decrypt
		
		private SymmetricAlgorithm mCSP 		= new TripleDESCryptoServiceProvider();
		/// <summary>
		/// 24 bytes is the three-key TripleDES key size. The same key encrypts and decrypts, so the
		/// peer must hold an identical key.
		/// </summary>
		private byte[] bKey 					= new byte[24] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 
																14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
		/// <summary>
		/// 8 bytes matches the TripleDES block size.
		/// </summary>
		private byte[] bIV 						= new byte[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
		
		#endregion
		//----------------------------------------------------------
		
		void Start()
		{
			app.Log("@ arcalet_api v2.0.1.1280");
			// Keeps this GameObject, and with it the session and all these fields, alive through
			// LoadLevel calls. The menu and game managers re-register through EnterMenuScene and
			// EnterGameScene.
			DontDestroyOnLoad(this);
			// -1 is SleepTimeout.NeverSleep, so the screen stays on.
			Screen.sleepTimeout = -1;
			NorvefenSystem.UnityEnvironment();
			XBOT.Initialization();
			// GetComponent returns null if a component is missing, and the back-reference
			// assignment would then throw. All four components must sit on this GameObject.
			bar = GetComponent<Sys_MainBar>(); bar.agcc = this;
			tips = GetComponent<Sys_Tips>(); tips.agcc = this;
			effe = GetComponent<Sys_Effects>(); effe.agcc = this;
			match = GetComponent<Sys_Match>(); match.agcc = this;
			// Billing and ad prefabs are loaded only on mobile. Android gets both, iPhone gets
			// only the ad prefab. CB_InAppBilling later finds the billing wrapper with
			// FindObjectOfType.
			if (Application.platform == RuntimePlatform.IPhonePlayer  || Application.platform == RuntimePlatform.Android)
			{
				if (Application.platform == RuntimePlatform.Android)
					Instantiate(Resources.Load("AppPlugin/iabWrapper", typeof(GameObject)));
					
				Instantiate(Resources.Load("AppPlugin/AdMob", typeof(GameObject)));
			}
			
			Application.targetFrameRate = 30;
		}
		
		/// <summary>
		/// Any state code of 900 or above is treated as a lost connection. Disconnect disposes the
		/// session and reloads the main menu.
		/// </summary>
		void OnArcaletStateChange(int state, int code, NorvefenGame ag)
		{
			if (state >= 900)
				Disconnect();
		}
		
		/// <summary>
		/// Handles broadcast messages. A message that fails to decrypt is dropped before
		/// app.MainMsg sees it. Valid commands have the form "connectCode:dp_poid:command". For
		/// example, with connectCode "abc" and dp_poid 17, "abc:17:dp_relogin" triggers Relogin.
		/// Messages for another code or poid, and unknown commands, are ignored.
		/// </summary>
		void MainMsgIn(string m, int delay, NorvefenGame game)
		{
			string decrypted = string.Empty;
			try
			{
				decrypted = DecryptString(m);
			}
			catch (Exception)
			{
				return;
			}
			
			app.MainMsg(decrypted);
			
			try
			{
				string[] cmd	= decrypted.Split(':');
				// A missing field or a non-numeric poid throws here. The catch below reports it
				// through PlayerException.
				if (cmd[0] != comm.connectCode || int.Parse(cmd[1]) != comm.dp_poid) return;
				
				switch(cmd[2])
				{
					case "dp_relogin": Relogin(); break;
					case "dp_quit": Disconnect(); break;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("MainMsgIn Exception: " + decrypted);
				Debug.LogWarning(e.ToString());
				// The doubled braces print as literal braces, so the tag reads MainMsgIn{decrypted
				// text}.
				string functionName = string.Format("MainMsgIn{{{0}}}", decrypted);
				PlayerException(functionName, e.ToString());
			}
		}
		
		/// <summary>
		/// Handles private messages of the form "command:args", with the args split on '/'. For
		/// example, "dp_reg:12/500/0" reaches DP_Regist as itemID 12, dailyGift 500 and eventGift
		/// 0.
		/// </summary>
		void PrivaMsgIn(string m, int delay, NorvefenGame game)
		{
			string decrypted = string.Empty;
			try
			{
				decrypted = DecryptString(m);
			}
			catch (Exception)
			{
				return;
			}
			
			app.PrivaMsg(decrypted);
			
			try
			{
				string[] cmd	= decrypted.Split(':');
				switch(cmd[0])
				{
					case "dp_reg":			DP_Regist(cmd[1].Split('/')); break;
					
					case "dp_robot":		SetRobotCompletion(cmd[1]); break;
					
					case "dp_sid":			match.SwitchGameScene(cmd[1].Split('/')); break;
					
					case "dp_add": 			effe.DP_Add(cmd[1].Split('/')); break;
					
					case "dp_upgrade": 		bar.DP_Upgrade(cmd[1].Split('/')); break;
					
					// The network delay is passed along so the countdown can be shortened by the
					// time the message took to arrive.
					case "dp_readyTime":	DP_ReadyTime(cmd[1], delay); break;
					
					// Started by name, so a coroutine called DP_Matchfail must exist on the
					// effects component.
					case "dp_matchfail": 	effe.StartCoroutine("DP_Matchfail"); break;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("PrivaMsgIn Exception: " + decrypted);
				Debug.LogWarning(e.ToString());
				string functionName = string.Format("PrivaMsgIn{{{0}}}", decrypted);
				PlayerException(functionName, e.ToString());
			}
		}
		
		/// <summary>
		/// Handles messages from the match scene in the same decrypt-split-dispatch way, using the
		/// game manager set by EnterGameScene.
		/// </summary>
		internal void GameMsgIn(string m, int delay, NorvefenScene scene)
		{
			string decrypted = string.Empty;
			try
			{
				decrypted = DecryptString(m);
			}
			catch (Exception)
			{
				return;
			}
			
			try
			{
				string[] cmd	= decrypted.Split(':');
				
				// move, fire and hit are not forwarded to app.SceneMsg. Every other scene command
				// is.
				if (cmd[0] != "move" && cmd[0] != "fire" && cmd[0] != "hit")
					app.SceneMsg(decrypted);
				
				switch(cmd[0])
				{
					case "dp_add": 		effe.DP_Add(cmd[1].Split('/')); break;
					
					case "dp_remove": 	effe.DP_Remove(cmd[1].Split('/')); break;
					
					case "dp_ready":	StartCoroutine("DP_Ready"); break;
					
					case "dp_info":		DP_Info(cmd[1].Split('/')); break;
					
					case "dp_leave":	DP_Leave(cmd[1].Split('/')); break;
					
					case "dp_start":	DP_Start(); break;
					
					case "dp_play": 	DP_Play(delay); break;
					
					case "move":		game.players.PlayerMove(cmd[1].Split('/')); break;
					
					case "fire":		game.PlayerFire(cmd[1].Split('/')); break;
					
					case "dp_hit":		game.players.Hit(cmd[1].Split('/')); break;
					
					case "dp_kill":		game.players.Kill(cmd[1].Split('/')); break;
					
					// respawn carries one bare integer rather than a '/' list. A non-numeric value
					// throws and is reported.
					case "respawn":		game.players.PlayerRespawn(int.Parse(cmd[1])); break;
					
					case "dp_gameover":	DP_GameOver(cmd[1].Split('/')); break;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("GameMsgIn Exception: " + decrypted);
				Debug.LogWarning(e.ToString());
				string functionName = string.Format("GameMsgIn{{{0}}}", decrypted);
				PlayerException(functionName, e.ToString());
			}
		}
		
		/// <summary>
		/// Only acts on iPhone and Android. Pausing during a match in Play state quits the
		/// application. Before any game scene has loaded, game is null and nothing happens.
		/// </summary>
		void OnApplicationPause()
		{
			if (Application.platform != RuntimePlatform.IPhonePlayer  && Application.platform != RuntimePlatform.Android)
				return;
				
			if (game == null) return;
			if (game.state == GameState.Play) 
				Application.Quit();
		}
		
		/// <summary>
		/// Releases the service connection when the application exits.
		/// </summary>
		void OnApplicationQuit()
		{
			if (ag != null) ag.Dispose();
			ag = null;
		}
		
	//	 -----------------------------------------------------------------------------
		#region API msg
		
		internal void Send(string m)
		{
			// If ag is null the call throws and the error is caught. PlayerException returns early
			// when ag is null, so in that case the error is only logged locally.
			try
			{
				ag.Send(EncryptString(m));
			}
			catch (Exception e)
			{
				string functionName = string.Format("Send( {0} )", m);
				PlayerException(functionName, e.ToString());
			}			
		}
		
		/// <summary>
		/// Addresses a single player or service object by poid. Login traffic and error reports use
		/// comm.dp_poid here.
		/// </summary>
		internal void PrivacySend(string m, int poid)
		{
			try
			{
				ag.PrivacySend(EncryptString(m), poid);
			}
			catch (Exception e)
			{
				string functionName = string.Format("PrivacySend( {0}, {1} )", m, poid);
				PlayerException(functionName, e.ToString());
			}
			
		}
		
		/// <summary>
		/// Sends to the given match scene, not to the main channel. The scene id is included in the
		/// error tag.
		/// </summary>
		internal void GameSend(string m, NorvefenScene sn)
		{
			try
			{
				sn.Send(EncryptString(m));
			}
			catch (Exception e)
			{
				string functionName = string.Format("GameSend( {0}, {1} )", m, sn.sid);
				PlayerException(functionName, e.ToString());
			}
		}
		
		#endregion
	//	 -----------------------------------------------------------------------------
		#region EncryptString / DecryptString
		
		private string EncryptString(string Value)
		{
			// The shared algorithm object is reconfigured on every call, so encrypt and decrypt
			// can be called in any order. UTF-8 bytes are padded with PKCS7 to a whole number of
			// 8-byte blocks, then Base64-encoded. For example, "hello" is 5 bytes, pads to 8, and
			// becomes 12 Base64 characters. An 8-byte input gains a full pad block, grows to 16
			// bytes, and becomes 24 characters.
			mCSP.Key 			= bKey;
			mCSP.IV 			= bIV;
			mCSP.Mode 			= CipherMode.ECB;
			mCSP.Padding 		= PaddingMode.PKCS7;
			ICryptoTransform ct	= mCSP.CreateEncryptor(mCSP.Key, mCSP.IV);
			MemoryStream ms;
			CryptoStream cs;
			byte[] byt 			= Encoding.UTF8.GetBytes(Value);

			ms					= new MemoryStream();
			cs					= new CryptoStream(ms, ct, CryptoStreamMode.Write);
			cs.Write(byt, 0, byt.Length);
			// FlushFinalBlock writes the padded last block, without which the output would be
			// short. MemoryStream.ToArray still returns the data after Close.
			cs.FlushFinalBlock();
			cs.Close();
			return Convert.ToBase64String(ms.ToArray());
		}
		
		private string DecryptString(string Value)
		{
			// Reverses EncryptString. Bad Base64 throws FormatException, and bad padding throws
			// CryptographicException. Every caller catches these and drops the message.
			mCSP.Key 			= bKey;
			mCSP.IV 			= bIV;
			mCSP.Mode 			= CipherMode.ECB;
			mCSP.Padding 		= PaddingMode.PKCS7;
			ICryptoTransform ct	= mCSP.CreateDecryptor(mCSP.Key, mCSP.IV);
			MemoryStream ms;
			CryptoStream cs;
			byte[] byt 			= Convert.FromBase64String(Value);
			
			ms 					= new MemoryStream();
			cs 					= new CryptoStream(ms, ct, CryptoStreamMode.Write);
			cs.Write(byt, 0, byt.Length);
			cs.FlushFinalBlock();
			cs.Close();
			return Encoding.UTF8.GetString(ms.ToArray());
		}
		
		#endregion
	//	 -----------------------------------------------------------------------------
		
		#region Player Exception Message
		
		internal void PlayerException(string functionName, string ex)
		{
			// Always logs locally. It sends to the server only with a live session that has
			// finished login. The server gets a header "###:function#userid#poid", then one
			// message per stack-trace line.
			Debug.LogError("### PlayerException ###\r\n" + ex);
			
			if (ag == null) return;
			if (!OnlineMode()) return;
			
			int count 			= 0;
			string exString		= ex.ToString();
			exString			= exString.Replace('\r', ' ');
			// Carriage returns become spaces, so splitting on '\n' gives one entry per line on
			// both Windows and Unix line endings.
			string[] exception 	= exString.Split('\n');
			
			string epack; 
			epack			= string.Format("###:{0}#{1}#{2}", functionName, ag.gameUserid, ag.poid);
			PrivacySend(epack, comm.dp_poid);
			
			foreach(string e in exception)
			{
				count++;
				// Line numbers are left-padded to two digits: 1 becomes "01" and 12 stays "12".
				// PadLeft never truncates, so 100 stays "100".
				epack		= string.Format("###:  #{0} / Line{1} - {2}", ag.poid, count.ToString().PadLeft(2, '0'), e);
				PrivacySend(epack, comm.dp_poid);
			}
		}
		#endregion
	
	#region User Option
	/// <summary>
	/// The transform travels as the call token so the callback can anchor its tip to the page that
	/// asked for it.
	/// </summary>
	internal void SetNickNameFromOption(string nickname, Transform tran)
	{
		ag.SetPlayerNickname(nickname, new OnCallCompletion(CB_SetNickNameFromOption), tran); 
	}
	
	void CB_SetNickNameFromOption(int code, object token)
	{
		if (code != 0 ) 
		{ 
			StartCoroutine("SetNickNameFailed", token as Transform);  
			Debug.Log("nickname failed: " + code); 
			return; 
		} 
		
		StartCoroutine("SetNickNameSuccessed", token as Transform); 
		// The chained assignment sets both the shared player info and the bar label from
		// ag.nickname, which holds the new name once the call has succeeded.
		bar.nickname.text = XBOT.prInfo.nickName = ag.nickname; 
	}
	
	IEnumerator SetNickNameSuccessed(Transform tran)
	{
		GameObject	clone = null;
		// Yielding the new object makes the coroutine wait one frame before it is positioned and
		// shown.
		yield return clone	= Instantiate(Resources.Load("Tips/OprationComplet", typeof(GameObject))) as GameObject;
		// Parented under menu.uiRoot, so the menu scene must have registered through
		// EnterMenuScene.
		clone.transform.parent = menu.uiRoot;
		clone.transform.localPosition = Vector3.zero;
		clone.transform.localScale = Vector3.one;
		clone.SendMessage("Show", tran);
		effe.PlaySE(SEType.winOpen);
		effe.Loading(false);
	}
	
	IEnumerator SetNickNameFailed(Transform tran)
	{
		GameObject clone = null;
		yield return clone = Instantiate(Resources.Load("Tips/ErrorNickname", typeof(GameObject))) as GameObject;
		clone.transform.parent = menu.uiRoot;
		clone.transform.localPosition = Vector3.zero;
		clone.transform.localScale = Vector3.one;
		clone.SendMessage("Show", tran);
		effe.PlaySE(SEType.oprationErr);
		effe.PlaySE(SEType.winOpen);
		effe.Loading(false);
	}
	
	/// <summary>
	/// Disposes any current session and launches a new one with the typed credentials, storing the
	/// page transform in ag.token for the callback. Unlike ArcaletLaunch, comm is not reset, so the
	/// connect code and dp_poid of the earlier session carry over.
	/// </summary>
	internal void LoginFromOption(string userid, string passwd, Transform tran)
	{
		if (ag != null) ag.Dispose();
		ag							= new NorvefenGame(userid, passwd, gguid, sguid, certificate);
		ag.onStateChanged			= new NorvefenGame.OnStateChangedHandler(OnArcaletStateChange);
		ag.onMessageIn				= new NorvefenGame.OnMessageInHandler(MainMsgIn);
		ag.onPrivateMessageIn		= new NorvefenGame.OnPrivateMessageInHandler(PrivaMsgIn);
		ag.onCompletion				= new NorvefenGame.OnCompetionHandler(CB_LoginFromOption);
		ag.token					= tran;
		ag.Launch();
	}
	
	/// <summary>
	/// On success it closes the login page, stores the credentials for the next ArcaletLogin, and
	/// rejoins the normal login chain at the ServerItem stage through CB_ServerSettings.
	/// </summary>
	void CB_LoginFromOption(int code, NorvefenGame game)
	{
		if (code != 0)
		{
			StartCoroutine("Option_LoginFailed", game.token as Transform);
			return;
		}
		
		Destroy((game.token as Transform).gameObject);
		string loginDate 				= System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		PlayerPrefs.SetString("xbot_loginStamp", loginDate);
		PlayerPrefs.SetString("xbot_userid", ag.gameUserid);
		PlayerPrefs.SetString("xbot_userpw", ag.gamePasswd);
		
		comm.loginState = LoginState.ServerItem;
		string[] iguid 				= new string[] {iguid_sys, iguid_app};
		NorvefenItem.GetItemClass(ag, iguid, new OnCallCompletionWithData(CB_ServerSettings), null);
	}
	
	IEnumerator Option_LoginFailed(Transform tran)
	{
		Debug.Log("LoginFailed");
		GameObject clone = null;
		yield return clone = Instantiate(Resources.Load("Tips/ErrorLogin", typeof(GameObject))) as GameObject;
		clone.transform.parent = menu.uiRoot;
		clone.transform.localPosition = Vector3.zero;
		clone.transform.localScale = Vector3.one;
		clone.SendMessage("Show", tran);
		effe.PlaySE(SEType.loginfailed);
		effe.PlaySE(SEType.winOpen);
		// Clears the token so the failed page transform is no longer held by the session.
		ag.token = null;
		effe.Loading(false);
	}
	
	
	/// <summary>
	/// Does nothing without a session. If the current account's grade is 0, that account is
	/// upgraded in place with the new name, password and mail; otherwise a new account is applied
	/// for. The token carries the lowercased name and the password for the login that follows.
	/// </summary>
	internal void RegisterFromOption(string user, string password, string mail)
	{
		if (ag == null) return;
		
		string[] account = new string[] {user.ToLower(), password};
		
		if (ag.GetUserGrade() == 0)
		{
			NorvefenSystem.UpgradeUser(ag, user, password, mail, new OnCallCompletion(CB_NewAccountFromOption), account);	
		}
		else
		{
			NorvefenSystem.ApplyNewUser(gguid, certificate, user, password, mail, new OnCallCompletion(CB_NewAccountFromOption), account);	
		}
	}
	
	/// <summary>
	/// On success it logs straight in with the new credentials, anchoring the result to the current
	/// page.
	/// </summary>
	void CB_NewAccountFromOption(int code, object token)
	{
		if (code != 0)
		{
			StartCoroutine("RegisterError", code);
			return;
		}
		
		string[] account = token as string[];
		LoginFromOption(account[0], account[1], bar.currentPage.transform);
	}
	
	IEnumerator RegisterError(int code)
	{
		string errorMsg = string.Empty;
		
		// Maps the service's error codes to a message: 10035–10041 username rules, 10042–10045
		// password, 10046–10047 e-mail format, 10048 e-mail limit, 10049 taken username. Anything
		// else falls back to the generic username text, so 10044 gives the password message and
		// 10050 the generic one.
		if (code >= 10035 && code <= 10041)
			errorMsg = "The username could only contain letters, numbers, dashes and dots \r\n 3-10 characters";
		else if (code >= 10042 && code <= 10045)
			errorMsg = "The password must be 6-18 characters, please check again";
		else if (code >= 10046 && code <= 10047)
			errorMsg = "The e-mail format is incorrect, please check again";
		else if (code == 10048)
			errorMsg = "The e-mail has been registered for 5 accounts, please change another e-mail";
		else if (code == 10049)
			errorMsg = "The username has been registered, please change another username";
		else
			errorMsg = "The username format is incorrect, please check again";
		
		GameObject clone = null;
		yield return clone = Instantiate(Resources.Load("Tips/ErrorRegistor", typeof(GameObject))) as GameObject;
		clone.transform.parent = menu.uiRoot;
		clone.transform.localPosition = Vector3.zero;
		clone.transform.localScale = Vector3.one;
		clone.SendMessage("SetText", errorMsg);
		clone.SendMessage("Show", bar.currentPage.transform);
		effe.PlaySE(SEType.winOpen);
		effe.PlaySE(SEType.oprationErr);
		effe.Loading(false);
	}
	#endregion
	
	#region Match && Game
	
	/// <summary>
	/// Stops this object's music, plays the prepare sound, and answers the scene with "info:poid".
	/// It is a coroutine only so GameMsgIn can start it by name; it ends at once.
	/// </summary>
	IEnumerator DP_Ready()
	{
		audio.Stop();
		effe.PlaySE(SEType.prepare);
		string msg = string.Format("info:{0}", ag.poid);
		GameSend(msg, match.sn);
		yield break;
	}
	
	/// <summary>
	/// The third field is the player's poid. The entry is marked local when it equals this
	/// session's poid, so "x/y/42" with ag.poid 42 sets isLocal.
	/// </summary>
	void DP_Info(string[] cmd)
	{
		int poid = int.Parse(cmd[2]);
		bool isLocal = poid == ag.poid;
		game.players.SetPlayerInfo(cmd, isLocal);
	}
	
	/// <summary>
	/// Arguments are "slot/poid". The leave is ignored if the slot is the local player, is unused,
	/// or now holds a different poid. An out-of-range slot throws and is reported by GameMsgIn.
	/// </summary>
	void DP_Leave(string[] cmd)
	{
		int slot = int.Parse(cmd[0]);
		int poid = int.Parse(cmd[1]);
		
		if (game.players.player[slot].isLocal || !game.players.player[slot].onUsed || game.players.player[slot].poid != poid) return;
		game.players.player[slot].leave = true;
		if (game.players.player[slot].gameRobot) Destroy(game.players.player[slot].gameRobot);
		game.ui.UIs[slot].inVisible = false;
		game.ui.UIs[slot].SetVisible(false);
	}
	
	/// <summary>
	/// Deducts 100 gold from the locally shown balance. The "#,#" format groups thousands, so 12345
	/// shows as "12,345", and 0 formats as an empty string.
	/// </summary>
	void DP_Start()
	{
		if (admob != null) admob.HideAdView();
		game.players.SetInfoPos();
		game.StartCoroutine("Ready_3sec");
		XBOT.prInfo.gold -= 100;
		bar.gold.text = XBOT.prInfo.gold.ToString("#,#");
	}
	
	/// <summary>
	/// The round length is 120 seconds minus the delay in milliseconds. A 250 ms delay gives 119.75
	/// seconds.
	/// </summary>
	void DP_Play(int delay)
	{
		game.SetTimer(120f - (delay / 1000f));
	}
	
	void DP_GameOver(string[] cmd)
	{
		match.LeaveScene();
		effe.StartCoroutine("GameOver", cmd);
	}
		
	/// <summary>
	/// Music starts only if nothing is already playing. The countdown is in milliseconds minus the
	/// delay, using integer subtraction before dividing: "5000" with a 200 ms delay gives 4.8
	/// seconds.
	/// </summary>
	void DP_ReadyTime(string cmd, int delay)
	{
		if (!audio.isPlaying) effe.PlayBGM(BGMType.match);
		effe.match.SetTimer((int.Parse(cmd) - delay) / 1000f);
	}
	#endregion
	
	#region In App Billing
	
	/// <summary>
	/// The token array is laid out as [attempt count, id, receipt, signature, msg], and the attempt
	/// count starts at "0".
	/// </summary>
	internal void InAppBilling(int id, string receipt, string signature, string msg)
	{	
		string[] array = {"0", id.ToString(), receipt, signature, msg};
		NorvefenShop.CommitInAppBilling(ag, iguid_goldcoin[id], 0, receipt, signature, 7, new OnCallCompletion(CB_InAppBilling), array);
		effe.Loading(true);
	}
	
	/// <summary>
	/// A failed commit is resubmitted with the count incremented. Tokens 0 through 5 give six
	/// attempts; after the sixth failure the count reaches 6, so it gives up, consumes the purchase
	/// and shows the error tip.
	/// </summary>
	void CB_InAppBilling(int code, object token)
	{
		string[] array = token as string[];
		iabWrapper iab = FindObjectOfType(typeof(iabWrapper)) as iabWrapper;
		
		if (code != 0)
		{
			int retry = int.Parse(array[0]);
			retry++;
			
			if (retry > 5)
			{
				app.Log("CB_InAppBilling NoRetry - Error: " + code);
				iab.iabConsume(array[4]);
				
				StartCoroutine("ShowOprationTip", false);
				return;
			}
			
			array[0] = retry.ToString();
			NorvefenShop.CommitInAppBilling(ag, iguid_goldcoin[int.Parse(array[1])], 0, array[2], array[3], 7, new OnCallCompletion(CB_InAppBilling), array);
			return;
		}
		
		// Clears the stored pending purchase. LoginFinished resubmits whenever iab_id is not -1,
		// and this stops that.
		PlayerPrefs.SetInt("iab_id", -1);
		PlayerPrefs.SetString("iab_receipt", string.Empty);
		PlayerPrefs.SetString("iab_signature", string.Empty);
		PlayerPrefs.SetString("iab_msg", string.Empty);
		
		app.Log("CB_InAppBilling Successed");
		iab.iabConsume(array[4]);
		UpdatePlayerGold();
	}
	
	/// <summary>
	/// A code of "0" means the web purchase succeeded and the balance is reloaded. Any other code
	/// shows the error tip.
	/// </summary>
	void WebShopCallBack(string code)
	{
		if (code != "0")
		{
			StartCoroutine("ShowOprationTip", false);
			return;
		}
		
		UpdatePlayerGold();
	}
	
	/// <summary>
	/// Offline, it only hides the loading indicator. Online, it reads the "gold" attribute of the
	/// player's item instance, which comm.itemID identifies after DP_Regist.
	/// </summary>
	void UpdatePlayerGold()
	{
		if (!OnlineMode())
		{
			effe.Loading(false);
			return;
		}
			
		
		NorvefenItem.GetItemInstanceAttribute(ag, iguid_pr, comm.itemID, "gold", new OnCallCompletionWithData(CB_UpdatePlayerGold), 5);
	}
	
	/// <summary>
	/// On failure the token holds the attempt count, and the call either re-requests or gives up
	/// with the error tip. On success the returned Hashtable's "value" becomes the new gold, and
	/// parse errors are only logged.
	/// </summary>
	void CB_UpdatePlayerGold(int code, object data, object token)
	{
		if (code != 0)
		{
			int retry = (int)token;
			retry++;
			if (retry >= 5)
			{
				StartCoroutine("ShowOprationTip", false);
				return;
			}
			
			retry++;
			NorvefenItem.GetItemInstanceAttribute(ag, iguid_pr, comm.itemID, "gold", new OnCallCompletionWithData(CB_UpdatePlayerGold), retry);
			return;
		}
		
		try
		{
			Hashtable cmd 	= data as Hashtable;
			XBOT.prInfo.gold = int.Parse(cmd["value"].ToString());
			bar.SetPlayerInfos(XBOT.prInfo);
			StartCoroutine("ShowOprationTip", true);
		}
		catch (Exception e)
		{
			Debug.LogError(e.ToString());
		}
	}
	
	/// <summary>
	/// Parented under the tips root rather than the menu root, so it can show outside the menu. The
	/// receiver may lack ShowWithoutTarget without raising an error.
	/// </summary>
	IEnumerator ShowOprationTip(bool completed)
	{
		string path 			= completed ? "Tips/OprationComplet" : "Tips/OprationError";
		GameObject clone 		= null;
		yield return clone		= Instantiate(Resources.Load(path, typeof(GameObject))) as GameObject;
		clone.transform.parent 	= tips.uiRoot;
		clone.transform.localScale = Vector3.one;
		effe.PlaySE(SEType.winOpen);
		clone.SendMessage("ShowWithoutTarget", SendMessageOptions.DontRequireReceiver);	
	}
	#endregion
	
	#region Game API Process
	/// <summary>
	/// True only after LoginFinished. Disconnect and ArcaletLaunch reset it by replacing comm.
	/// </summary>
	internal bool OnlineMode()
	{
		return comm.loginState == LoginState.Finished;
	}
	
	/// <summary>
	/// Ignored on the logo scene. Otherwise it only sets the flag; EnterMenuScene and
	/// TranslatorOpen restart the login when the menu is next entered.
	/// </summary>
	void Relogin()
	{
		if (app.scene == GameScene.logo) return;
		comm.relogin = true;
	}
	
	/// <summary>
	/// Callers offset the raw code by step: server settings add 100000, account creation 200000,
	/// player info 300000, and timeouts use 999999. For example, code 5 in CB_ServerSettings shows
	/// as 100005.
	/// </summary>
	void LoginFailed(int error)
	{
		app.Log("Login Failed: " + error);
		if (ag != null) { ag.Dispose(); ag = null; }
		tips.StartCoroutine("LoginFailed", error);
	}
	
	/// <summary>
	/// A fresh comm drops the login stage and all session values. The flag on server survives the
	/// reload because this object persists, so EnterMenuScene shows the disconnection tip.
	/// </summary>
	internal void Disconnect()
	{
		if (ag != null) { ag.Dispose(); ag = null; }
		comm = new Communication();
		server.onDisconnection = true;
		Application.LoadLevel("MainMenu");
	}
	
	internal void ReadyArcaletLogin()
	{
		effe.Loading(true);
		StartCoroutine("ArcaletLogin");
	}
	
	/// <summary>
	/// PlayerPrefs.GetString returns "" for a missing key. If either stored value is empty, a new
	/// account is requested; otherwise any open session is disposed, the coroutine waits one
	/// second, and it logs in again.
	/// </summary>
	IEnumerator ArcaletLogin()
	{
		effe.Loading(true);
		
		string[] user = new string[] {PlayerPrefs.GetString("xbot_userid"), PlayerPrefs.GetString("xbot_userpw")};
		if (user[0] == string.Empty || user[1] == string.Empty)
		{
			app.Log("No Account");
			NorvefenSystem.ApplyNewUser(gguid, certificate, new OnCallCompletionWithData(CB_SysAccount), null);
		}
		else
		{
			app.Log("Has Account");
			if (ag != null) 
			{ 
				ag.Dispose(); 
				ag = null;
				yield return new WaitForSeconds(1f);
			}
			ArcaletLaunch(user[0], user[1]);
		}
	}
	
	/// <summary>
	/// On success the data is a Hashtable with "userid" and "passwd", which go straight into a
	/// launch. These are saved to PlayerPrefs only after the launch succeeds.
	/// </summary>
	void CB_SysAccount(int code, object data, object token)
	{
		if (code != 0) 
		{
			app.Log("GetTestAccount Failed: " + code);
			LoginFailed(200000 + code);
			bar.guide.text = "LOGIN FAILED";
			return;
		}
		
		Hashtable acc 			= data as Hashtable;
		string userid 			= acc["userid"].ToString();
		string passwd 			= acc["passwd"].ToString();
		
		app.Log("Get New Account: " + userid);
		ArcaletLaunch(userid, passwd);
	}
	
	/// <summary>
	/// Entry point of the login chain: it hides the web login page if the menu has one, resets comm
	/// to the ArcaletLaunch stage, and starts a new session with all four handlers attached.
	/// </summary>
	internal void ArcaletLaunch(string userid, string passwd)
	{
		menu.SendMessage("ShowWebLoginPage", false, SendMessageOptions.DontRequireReceiver);
		effe.Loading(true);
		comm					= new Communication();
		comm.loginState			= LoginState.ArcaletLaunch;
		ag						= new NorvefenGame(userid, passwd, gguid, sguid, certificate);
		ag.onStateChanged		= new NorvefenGame.OnStateChangedHandler(OnArcaletStateChange);
		ag.onMessageIn			= new NorvefenGame.OnMessageInHandler(MainMsgIn);
		ag.onPrivateMessageIn	= new NorvefenGame.OnPrivateMessageInHandler(PrivaMsgIn);
		ag.onCompletion			= new NorvefenGame.OnCompetionHandler(CB_ArcaletLaunch);
		ag.Launch();
	}
	
	/// <summary>
	/// Saves the credentials, chooses the market's item class, and fetches both the system and the
	/// app item classes in one call.
	/// </summary>
	void CB_ArcaletLaunch(int code, NorvefenGame ag)
	{
		if (code != 0)
		{
			app.Log("CB_ArcaletLaunch Failed: " + code);
			LoginFailed(code);
			bar.guide.text = "LOGIN FAILED";
			return;
		}
		
		app.Log("Lonin Successed");
		string loginDate 				= System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		PlayerPrefs.SetString("xbot_loginStamp", loginDate);
		PlayerPrefs.SetString("xbot_userid", ag.gameUserid);
		PlayerPrefs.SetString("xbot_userpw", ag.gamePasswd);
		comm.loginState					= LoginState.ServerItem;
		
		if (app.market == MarketType.iOS)
		{
			iguid_app	= iguid_apps[0];
		}
		else if (app.market == MarketType.GooglePlay)
		{
			iguid_app	= iguid_apps[1];
		}
		else if (app.market == MarketType.Web)
		{
			iguid_app	= iguid_apps[2];
		}
		else 
		{
			iguid_app	= iguid_apps[3];
		}
		
		string[] iguid = new string[] {iguid_sys, iguid_app};
		NorvefenItem.GetItemClass(ag, iguid, new OnCallCompletionWithData(CB_ServerSettings), null);
	}

	/// <summary>
	/// The data is a list of item classes, each with "iguid" and an "attr" list of name/value
	/// pairs. Attributes of the system class set the pass gate ("1" means open), the official URL
	/// and, for the entry named after app.appChannel, the connect code and dp_poid. For example,
	/// "abc/17" gives "abc" and 17.
	/// </summary>
	void CB_ServerSettings(int code, object data, object token)
	{
		if (code != 0)
		{
			app.Log("CB_ServerSettings Failed: " + code);
			LoginFailed(100000 + code);
			bar.guide.text = "LOGIN FAILED";
			return;
		}
		
		server												= new ServerSetting();
		List<Hashtable> classes								= data as List<Hashtable>;
		List<Hashtable> sys_attr							= null;
		List<Hashtable> app_attr							= null;
		
		foreach(Hashtable entry in classes)
		{
			if (entry["iguid"].ToString() == iguid_sys) 	sys_attr = entry["attr"] as List<Hashtable>;
			if (entry["iguid"].ToString() == iguid_app) 	app_attr = entry["attr"] as List<Hashtable>;
		}
		
		foreach(Hashtable entry in sys_attr)
		{
			switch(entry["name"].ToString())
			{	
				
				case "PassGate": 															server.passgate = entry["value"].ToString() == "1"; break;
				case "OfficialURL": 														server.officialWeb = entry["value"].ToString(); break;
				case "ChannelA":
				case "ChannelB":
				case "ChannelC":
					if (entry["name"].ToString() == app.appChannel.ToString())
					{
						string[] cord = entry["value"].ToString().Split('/');
						comm.connectCode 	= cord[0];
						comm.dp_poid	 	= int.Parse(cord[1]);
					}
					break;
			}
		}
		
		// A connect code of "0" switches the player record and the medal leaderboard to a second
		// pair of ids before any player data is read.
		if (comm.connectCode == "0")
		{
			iguid_pr = "dcb3271d-05ec-6342-8d52-06de15048ec1";
			lguid_medal = "5181b960-d8cb-3a44-bcad-bc1ed16f7021";
		}
		
		// Attributes of the app class set the update level, the market page, and up to three ad
		// links and pictures in slots 0–2.
		foreach(Hashtable entry in app_attr)
		{
			switch(entry["name"].ToString())
			{
				case "Ver":		server.onUpdate			= VersionCheck(entry["value"].ToString()); break;
				case "Market":	server.marketWeb 		= entry["value"].ToString(); break;
				case "Ad_URL1":
				{
					server.ad_URL[0]					= entry["value"].ToString();
					if (server.ad_URL[0] == null)
						Debug.Log("url is null");
					else if (server.ad_URL[0] == string.Empty)
						Debug.Log("url is empty");
					break;
				}
				case "Ad_URL2":		server.ad_URL[1]		= entry["value"].ToString(); break;
				case "Ad_URL3":		server.ad_URL[2]		= entry["value"].ToString(); break;
				
				case "Ad_PIC1":		server.ad_Texture[0]	= entry["value"].ToString(); break;
				case "Ad_PIC2":		server.ad_Texture[1]	= entry["value"].ToString(); break;
				case "Ad_PIC3":		server.ad_Texture[2]	= entry["value"].ToString(); break;
				
				
			}
		}
		
		// Continues the chain: pass gate, then version, then DP connection.
		PassgateCheck();
	}
	
	//	---------------------------------------------------------------
	
	int VersionCheck(string m)
	{
		// The value has the form "major.minor.patch/flag" and is compared with app.appVersion
		// field by field. Returns 0 when no update is needed, 1 when the server version is newer,
		// and 2 when it is newer and the flag is "1". For example, "1.2.0/1" against "1.1.9"
		// returns 2.
		int code				= 0;
		bool needUpdate			= false;
		
		string[] apiArray 		= m.Split('/');
		string[] updateArray 	= apiArray[0].Split('.');
		string[] apkArray 		= app.appVersion.Split('.');
		
		int[] updateVer 		= new int[] { int.Parse(updateArray[0]), 
											 int.Parse(updateArray[1]), 
											 int.Parse(updateArray[2]) };
		
		int[] applicationVer 	= new int[] { int.Parse(apkArray[0]), 
											 int.Parse(apkArray[1]), 
											 int.Parse(apkArray[2]) };
		
		if (updateVer[0] > applicationVer[0]) 	needUpdate = true;    
		else if (updateVer[0] == applicationVer[0])
		{
	        if (updateVer[1] > applicationVer[1]) 	needUpdate = true;
			else if (updateVer[1] == applicationVer[1])
	        {
		        if (updateVer[2] > applicationVer[2]) needUpdate = true;			
	    	}
	    }
		
	    if (needUpdate) 
	    { 
			code = 1; 
			if (apiArray[1] == "1") code = 2; 
		} 
		
		return code;
	}
	
	/// <summary>
	/// A closed gate disposes the session, shows the server-closed tip, and stops the chain.
	/// </summary>
	internal void PassgateCheck()
	{ 
		app.Log("Passgate Check");
		comm.loginState = LoginState.PassGateCheck;
		if (!server.passgate) 
		{ 
			if (ag != null) { ag.Dispose(); ag = null; }
			tips.StartCoroutine("ServerClosed"); 
			bar.guide.text = "LOGIN FAILED";
			return; 
		}
		
		VersionCheck();
	}
	
	/// <summary>
	/// Any update level above 0 halts login with the new-version tip. Otherwise it moves on to the
	/// DP connection.
	/// </summary>
	internal void VersionCheck()
	{
		app.Log("Version Check");
		comm.loginState = LoginState.VersionCheck;
		if (server.onUpdate > 0)
		{
			app.Log("Update Required");
			tips.StartCoroutine("NewVersion", server.onUpdate);
			bar.guide.text = "LOGIN FAILED";
		}
		else
		{
			StartCoroutine("DP_Connect");
		}
		
	}
	
	/// <summary>
	/// Restarts the DP connection step with loading shown and the current tip cleared.
	/// </summary>
	internal void DP_ConnectReady()
	{
		effe.Loading(true);
		tips.ClearCurrentTip();
		StartCoroutine("DP_Connect");
	}
	
	/// <summary>
	/// Hands the service an encrypted quit message for dp_poid through SendOnClose, then sends
	/// registration and device info. If no dp_reg reply has moved the stage on within 10 seconds,
	/// login fails with 999999. DP_Regist also stops this coroutine by name.
	/// </summary>
	IEnumerator DP_Connect()
	{
		app.Log("DP Connecttion");
		comm.loginState			= LoginState.DPConnect;
		string quit				= string.Format("quit:{0}/{1}", ag.gameUserid, ag.poid);
		ag.SendOnClose(EncryptString(quit), comm.dp_poid);
		string msg				= string.Format("reg:{0}/{1}", ag.gameUserid, ag.poid);
		PrivacySend(msg, comm.dp_poid);
		// Device fields are '#'-separated, and the resolution is written as width x height, such
		// as 1280x720.
		string msg_dv			= string.Format("device:{0}#{1}#{2}#{3}#{4}x{5}", ag.gameUserid, app.market, app.appVersion, SystemInfo.deviceName, Screen.width, Screen.height);
		PrivacySend(msg_dv, comm.dp_poid);
		yield return new WaitForSeconds(10f);
		if (comm.loginState != LoginState.DPConnect) yield break;
		app.Log("DP Connection Timeout");
		LoginFailed(999999);
		bar.guide.text = "LOGIN FAILED";
	}
	
	/// <summary>
	/// The arguments are itemID/dailyGift/eventGift. After storing them it loads the player's item
	/// instance to read gold, medal, robot and upgrade.
	/// </summary>
	void DP_Regist(string[] msg)
	{
		StopCoroutine("DP_Connect");
		app.Log("DP Connected");
		comm.itemID			= int.Parse(msg[0]);
		comm.dailyGift		= int.Parse(msg[1]);
		comm.eventGift		= int.Parse(msg[2]);
		comm.loginState 	= LoginState.PlayerInfoCheck;
		NorvefenItem.GetItemInstance(ag, iguid_pr, new OnCallCompletionWithData(CB_GetPlayerInfo), 0);
	}
	
	/// <summary>
	/// Only the first returned instance is read. Its attributes fill a new PlayerInfos that
	/// replaces the shared XBOT.prInfo before the nickname step.
	/// </summary>
	void CB_GetPlayerInfo(int code, object data, object token)
	{
		if (code != 0) 
		{ 
			app.Log("CB_GetPlayerInfo Failed: " + code);
			LoginFailed(300000 + code); 
			bar.guide.text = "LOGIN FAILED";
			return; 
		}
		
		List<Hashtable>  list 			= data as List<Hashtable>;
		List<Hashtable>  attr 			= list[0]["attr"] as List<Hashtable>;
		
		PlayerInfos info			= new PlayerInfos();
		info.account 				= ag.gameUserid;
		info.nickName				= ag.nickname;
		
		foreach(Hashtable entry in attr)
		{
			switch(entry["name"].ToString())
			{
				case "gold":	info.gold 		= int.Parse(entry["value"].ToString()); break;
				case "medal":	info.medal		= int.Parse(entry["value"].ToString()); break;
				case "robot":	info.robot		= int.Parse(entry["value"].ToString()); break;
				case "upgrade":	info.upgrade	= int.Parse(entry["value"].ToString()); break;
			}
		}
		
		XBOT.prInfo = info;
		
		bar.SetPlayerInfos(info);
		NicknameCheck();
	}
	
	/// <summary>
	/// An empty nickname opens the nickname tip and pauses the chain. Otherwise it goes on to the
	/// robot check.
	/// </summary>
	void NicknameCheck()
	{
		comm.loginState = LoginState.SetNickname;
		if (ag.nickname == string.Empty) 
		{ 
			tips.StartCoroutine("SetNickname");
		}
		else
		{
			bar.nickname.text = ag.nickname;
			RobotCheck();
		}
	}
	
	internal void SetNickName(string nickname)
	{
		effe.Loading(true);
		ag.SetPlayerNickname(nickname, new OnCallCompletion(CB_SetNickName), null); 
	}
	
	/// <summary>
	/// A rejected name reopens the nickname tip. An accepted one continues to RobotCheck.
	/// </summary>
	void CB_SetNickName(int code, object token)
	{
		if (code != 0 ) 
		{ 
			tips.StartCoroutine("SetNickname");
			return; 
		} 
		
		bar.nickname.text = XBOT.prInfo.nickName = ag.nickname; 
		RobotCheck();
	}
	
	/// <summary>
	/// A robot value of 0 means none is chosen yet, so the robot tip opens and loading is hidden
	/// while the player picks.
	/// </summary>
	void RobotCheck()
	{
		comm.loginState = LoginState.SelectRobot;
		if (XBOT.prInfo.robot == 0) 
		{ 
			Debug.Log("no robot");
			tips.StartCoroutine ("SetRobot"); 
			effe.Loading(false);
		}
		else
		{
			DailyGiftCheck();
		}
	}
	
	/// <summary>
	/// Sends the choice and waits 10 seconds. If the stage is still SelectRobot, login fails with
	/// 999999. SetRobotCompletion changes the stage and calls StopCoroutine by name, which only
	/// stops instances started by that name on this component.
	/// </summary>
	internal IEnumerator SetRobot(string id)
	{
		string msg = string.Format("robot:{0}/{1}/{2}/{3}", ag.gameUserid, ag.poid, comm.itemID, id);
		PrivacySend(msg, comm.dp_poid);
		yield return new WaitForSeconds(10f);
		if (comm.loginState != LoginState.SelectRobot) yield break;
		app.Log("DP Connection Timeout");
		LoginFailed(999999);
		bar.guide.text = "LOGIN FAILED";
	}
	
	void SetRobotCompletion(string _id)
	{
		comm.loginState = LoginState.DailyGiftCheck;
		StopCoroutine("SetRobot");
		XBOT.prInfo.robot = int.Parse(_id);
		DailyGiftCheck();
	}
	
	/// <summary>
	/// A pending gift shows the award tip and is zeroed, so a later call to DailyGiftCheck moves on
	/// to EventCheck instead of showing it again.
	/// </summary>
	internal void DailyGiftCheck()
	{
		app.Log("DailyGiftCheck");
		comm.loginState = LoginState.DailyGiftCheck;
		if (comm.dailyGift > 0)
		{
			StartCoroutine("ShowAwardTip", comm.dailyGift);
			comm.dailyGift = 0;
		}
		else
		{
			EventCheck();
		}
	}
	
	/// <summary>
	/// Same pattern as the daily gift: show the event gift once, or go on to AdCheck.
	/// </summary>
	void EventCheck()
	{
		app.Log("EventCheck");
		comm.loginState 			= LoginState.EventCheck;
		if (comm.eventGift > 0)
		{
			StartCoroutine("ShowAwardTip", comm.eventGift);
			comm.eventGift = 0;
		}
		else
		{
			AdCheck();
		}
	}
	
	IEnumerator ShowAwardTip(int goldcoin)
	{
		GameObject clone = null;
		yield return clone = Instantiate(Resources.Load("Tips/GoldCoinAward")) as GameObject;
		clone.transform.parent = menu.uiRoot;
		clone.transform.localPosition = Vector3.zero;
		clone.transform.localScale = Vector3.one;
		// The amount uses the same "#,#" grouping, so 1500 shows as "1,500".
		clone.SendMessage("Show", goldcoin.ToString("#,#"));
		effe.PlaySE(SEType.winOpen);
		effe.Loading(false);
	}
	
	/// <summary>
	/// Builds a list of [url, picture] pairs, skipping slots whose picture is "0", empty or null.
	/// </summary>
	void AdCheck()
	{
		comm.loginState				= LoginState.AdCheck;
		
		List<string[]> newAD = new List<string[]>();
		for (int i = 0; i < 3; i++)
		{
			if (server.ad_Texture[i] == "0" || server.ad_Texture[i] == string.Empty || server.ad_Texture[i] == null) continue;
			string[] adFormat = new string[2];
			adFormat[0] = server.ad_URL[i];
			adFormat[1] = server.ad_Texture[i];
			newAD.Add(adFormat);
		}
		
		if (newAD.Count > 0)
		{
			// The stored ad time gates how often an ad shows. In the editor an ad always shows;
			// otherwise one is shown only when more than an hour has passed. A random pair is
			// picked with Random.Range, whose upper bound is exclusive, and the stamp is reset to
			// now.
			System.DateTime time 	= System.Convert.ToDateTime(PlayerPrefs.GetString("xbot_AdStamp"));
			System.DateTime now 	= System.DateTime.Now;
			if (menu != null && now.CompareTo(time.AddHours(1.0)) > 0 || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
			{
				tips.StartCoroutine("SetAD", newAD[UnityEngine.Random.Range(0, newAD.Count)]);
				PlayerPrefs.SetString("xbot_AdStamp", now.ToString("yyyy-MM-dd HH:mm:ss"));
			}
			else
			{
				LoginFinished();
			}
		}
		else
		{
			LoginFinished();
		}
		
	}
	
	/// <summary>
	/// Marks the session online, unlocks the bar, and requests the player's medal rank. On Android,
	/// a purchase still stored in PlayerPrefs is resubmitted through InAppBilling.
	/// </summary>
	internal void LoginFinished()
	{	
		app.Log("LoginFinished");
		comm.loginState							= LoginState.Finished;
		bar.lockOpration						= false;
		menu.ShowMainButtons(true);
		effe.Loading(false);
		effe.PlaySE(SEType.welcome);
		bar.guide.text = "WELCOME TO X-BOT WAR";
		
		NorvefenScore.GetPlayerRank(ag, lguid_medal, 2, new OnCallCompletionWithData(CB_GetPlayerRank), 0);
		
		try
		{
			if (Application.platform == RuntimePlatform.Android && PlayerPrefs.GetInt("iab_id") != -1)
			{
				int id = PlayerPrefs.GetInt("iab_id");
				string receipt = PlayerPrefs.GetString("iab_receipt");
				string signature = PlayerPrefs.GetString("iab_signature");
				string msg = PlayerPrefs.GetString("iab_msg");
				effe.Loading(true);
				InAppBilling(id, receipt, signature, msg);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("LoginFinished Exception");
			Debug.LogWarning(e.ToString());
			string functionName = string.Format("LoginFinished");
			PlayerException(functionName, e.ToString());
		}
		
	}
	
	/// <summary>
	/// The token is the attempt count; failures retry until it passes 5, then show "---". A rank
	/// below 1 also shows "---". Ranks 1–3 get 1st, 2nd and 3rd, and others get "th", so 4 shows as
	/// 4th.
	/// </summary>
	void CB_GetPlayerRank(int code, object data, object token)
	{
		if (code != 0)
		{
			int retry = (int)token;
			retry++;
			if (retry > 5)
			{
				bar.rank.text = "---";
				return;
			}
			
			NorvefenScore.GetPlayerRank(ag, lguid_medal, 2, new OnCallCompletionWithData(CB_GetPlayerRank), retry);
			return;
		}
		
		int rank = (int)data;
		
		if (rank < 1)
		{
			bar.rank.text = "---";
			return;
		}
		
		switch(rank)
		{
			case 1 : bar.rank.text = "1st"; break;
			case 2 : bar.rank.text = "2nd"; break;
			case 3 : bar.rank.text = "3rd"; break;
			default : bar.rank.text = string.Format("{0}th", rank); break;
		}
	}
	#endregion
	
	/// <summary>
	/// Called when the menu scene loads, on one of three paths. After Disconnect it clears leftover
	/// panels and shows the disconnection tip. On first launch it either opens the web login page
	/// or starts the automatic login, then returns. Otherwise it returns from a match, through the
	/// translator transition when one exists.
	/// </summary>
	internal void EnterMenuScene(MenuManager m)
	{
		menu						= m;
		app.scene					= GameScene.menu;
		bar.ShowMainBar(true);
		bar.bar_bottom.SetActive(true);
		effe.PlayBGM(BGMType.menu);
		bar.showCard				= false;
		
		if (server.onDisconnection)
		{
			server.onDisconnection	= false;
			
			if (effe.translator != null) Destroy(effe.translator.gameObject);
			if (effe.match != null) Destroy(effe.match.gameObject);
			if (effe.score != null) Destroy(effe.score.gameObject);
			if (tips.currentTip != null) Destroy(tips.currentTip);
			
			bar.mainbar.GetComponent<UIPanel>().depth = 0;
			tips.StartCoroutine("Disconnection");
		}
		else
		{
			if (app.firstLaunch)
			{
				app.firstLaunch = false;
				
				if (app.market == MarketType.Web)
				{
					menu.SendMessage("ShowWebLoginPage", true);
				}
				else
				{
					ReadyArcaletLogin();	
				}
				return;
			}
			
			if (effe.translator != null) 
			{
				StartCoroutine("TranslatorOpen");
			}
			else
			{
				bar.mainbar.GetComponent<UIPanel>().depth = 0;
				// A relogin request locks the bar and restarts login the same way as on first
				// launch.
				if (comm.relogin)
				{
					bar.lockOpration = true;
					if (app.market == MarketType.Web)
					{
						menu.SendMessage("ShowWebLoginPage", true);
					}
					else
					{
						ReadyArcaletLogin();	
					}
				
				}
				else
				{
					bar.lockOpration = false;
				}
			}

			// While relogging in, the welcome sound and text are skipped; LoginFinished plays them
			// once login completes.
			if (comm.relogin) return;
				
			effe.PlaySE(SEType.welcome);
			bar.guide.text = "WELCOME TO X-BOT WAR";
		
		}
	}
	
	/// <summary>
	/// Closes the match and score panels, plays the translator's open effect, and waits one second.
	/// It then destroys the translator and waits for unused assets to unload before restoring the
	/// menu or restarting login.
	/// </summary>
	IEnumerator TranslatorOpen()
	{
		
		if (effe.match != null) 
			effe.match.StartCoroutine("Close");
			
		if (effe.score != null) 
			effe.score.StartCoroutine("Close");
			
		effe.translator.OpenEffect();
		yield return new WaitForSeconds(1f);
		
		Destroy(effe.translator.gameObject);
		yield return Resources.UnloadUnusedAssets();
		
		bar.mainbar.GetComponent<UIPanel>().depth = 0;
		if (comm.relogin)
		{
			bar.lockOpration = true;
			if (app.market == MarketType.Web)
			{
				menu.SendMessage("ShowWebLoginPage", true);
			}
			else
			{
				ReadyArcaletLogin();	
			}
			
		}
		else
		{
			menu.ShowMainButtons(true);
			bar.lockOpration = false;
		}
	}
	
	/// <summary>
	/// Stores the game manager so GameMsgIn can reach players and UI, and tells the match component
	/// the scene is entered before delay detection starts on the session.
	/// </summary>
	internal void EnterGameScene(GameManager g)
	{
		game 						= g;
		app.scene					= GameScene.game;
		match.EnterScene();
		bar.guide.text = string.Empty;
		ag.StartDelayDetectionRadar(5);
	}
	
	#region Get Leaderboard
	internal void GetLeaderBoard()
	{
		// A missing stamp is seeded with a fixed past time, so the first call always fetches.
		if (!PlayerPrefs.HasKey("xbot_ranktime")) 	PlayerPrefs.SetString("xbot_ranktime", "2014-1-1 00:00:00");
		System.DateTime lasttime 					= System.Convert.ToDateTime(PlayerPrefs.GetString("xbot_ranktime"));
		// The elapsed time comes from the tick difference. For example, 90 minutes gives
		// TotalHours 1.5, which is above 1 and triggers a fetch.
		System.TimeSpan time 						= new System.TimeSpan(System.DateTime.Now.Ticks - lasttime.Ticks);
		if (time.TotalHours > 1)
		{
			NorvefenScore.GetLeaderBoard(ag, lguid_medal, 2, 0, new OnCallCompletionWithData(CB_GetLeaderBoard), 0, 100);
		}
		else
		{
			if (bar.currentPage == null) return;
			Ranking ranking = bar.currentPage.GetComponent<Ranking>();
			if (ranking == null) return;
			ranking.SetLocalInfo();
		}
	}
	
	/// <summary>
	/// The token is the attempt count, and the request is retried until it passes 5. On success the
	/// board always has 100 entries: with 37 results, slots 0–36 are filled, 63 stay blank, and 37
	/// is passed as the real count. Results past 100 are not used.
	/// </summary>
	void CB_GetLeaderBoard(int code, object data, object token)
	{
		int retry 		= (int)token;
		if (code != 0)
		{
			retry++;
			if (retry > 5) return;
			NorvefenScore.GetLeaderBoard(ag, lguid_medal, 2, 0, new OnCallCompletionWithData(CB_GetLeaderBoard), retry, 100);
			return;
		}
		
		List<Hashtable> list = data as List<Hashtable>;
		RankingBoardItem[] ranking = new RankingBoardItem[100];
		
		int count = list.Count;
		for (int i = 0; i < 100; i++)
		{
			if (i < list.Count)
			{
				ranking[i] = new RankingBoardItem(list[i]["userid"].ToString(), list[i]["score"].ToString(), list[i]["nickname"].ToString(), 0);
			}
			else
			{
				ranking[i] = new RankingBoardItem();
			}
		}
		
		// The player may have left the ranking page while waiting, so the board is filled only if
		// the current page still has a Ranking component.
		if (bar.currentPage == null) return;
		Ranking rankboard = bar.currentPage.GetComponent<Ranking>();
		if (rankboard == null) return;
		rankboard.SetInfo(ranking, count);
	}
	#endregion
	//	 -----------------------------------------------------------------------------
}
