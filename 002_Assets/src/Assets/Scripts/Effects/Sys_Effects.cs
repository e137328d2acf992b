/*
 * Plays the game's background music and sound effects and runs the timed screen transitions around
 * a match. The coroutines PrepareMatch, GameOver, DP_Matchfail and ReMatch each spawn panels from
 * Resources under agcc.tips.uiRoot, play their tweens, and wait fixed times between steps. The
 * panels they create are kept in translator, match and score. Later calls rely on them: DP_Add and
 * DP_Remove need match, and ReMatch needs score, so they must run after the coroutine that set
 * that field. All audio goes through the one AudioSource on this object, gated by the XBOT.setting
 * flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Serializable so the clips can be assigned in the Unity inspector; PlayBGM maps each BGMType
/// value to one of these clips.
/// </summary>
[System.Serializable]
public class BGMs
{
	public AudioClip menu;
	public AudioClip match;
	public AudioClip game1;
	public AudioClip game2;
	public AudioClip win;
	public AudioClip lose;
}

/// <summary>
/// Serializable clip set for PlaySE; each SEType case in PlaySE reads one field here.
/// </summary>
[System.Serializable]
public class SoundEffects
{
	public AudioClip login;
	public AudioClip nickname;
	public AudioClip robot;
	public AudioClip welcome;
	public AudioClip upgrade;
	public AudioClip upgradeComplet;
	public AudioClip insufficientGold;
	public AudioClip matchFailed;
	public AudioClip loginFailed;
	public AudioClip disconnection;
	public AudioClip oprationErr;
	public AudioClip button;
	public AudioClip winOpen;
	public AudioClip winClose;
	public AudioClip cardSlide;
	public AudioClip ready;
	public AudioClip rematch;
	public AudioClip prepare;
	public AudioClip num3;
	public AudioClip num2;
	public AudioClip num1;
	public AudioClip fight;
	public AudioClip timeup;
	public AudioClip fire;
	public AudioClip hit;
	public AudioClip firstKill;
	public AudioClip doubleKill;
	public AudioClip tripleKill;
	public AudioClip quadrupleKill;
	public AudioClip quintupleKill;
	public AudioClip sextupleKill;
	public AudioClip septupleKill;
	public AudioClip godLike;
	public AudioClip botDead;
	public AudioClip botExplotion;
	public AudioClip botRespawn;
	public AudioClip victory;
	public AudioClip defeat;
	public AudioClip runscore;
}

public class Sys_Effects : MonoBehaviour 
{
	/// <summary>
	/// Full-screen loading overlay that blocks input; other components hide it once their page or
	/// tip is shown.
	/// </summary>
	public GameObject loading;
	
	public BGMs bgm;
	public SoundEffects se;
	
	internal AGCC	agcc;
	
	internal Translator 	translator;
	/// <summary>
	/// Set by PrepareMatch and ReMatch; DP_Add, DP_Remove and DP_Matchfail assume it already holds
	/// a live Match panel.
	/// </summary>
	internal Match			match;
	/// <summary>
	/// Set by GameOver; ReMatch fades it out and destroys it.
	/// </summary>
	internal RunScore		score;
	
	//----------------------------lock screen prepare
	internal void Loading(bool l)
	{
		loading.SetActive(l);
	}
	
	/// <summary>
	/// Starts a match: covers the screen with the translator, shows the Match panel, then sends the
	/// match request.
	/// </summary>
	internal IEnumerator PrepareMatch()
	{	
		// When OnlineMode() returns false, the connection is dropped before the match screens are
		// built.
		if(!agcc.OnlineMode()) agcc.Disconnect();
		
		agcc.bar.bar_bottom.SetActive(false);
		// Sets the main bar panel to depth 8 so the newly spawned overlays are drawn relative to
		// it.
		agcc.bar.mainbar.GetComponent<UIPanel>().depth = 8;
		
		GameObject clone = null;
		// Yielding the new GameObject only delays one frame; the object is usable on the next
		// line.
		yield return clone = Instantiate(Resources.Load("Scene Translator", typeof(GameObject))) as GameObject;
		translator = clone.GetComponent<Translator>();
		translator.transform.parent = agcc.tips.uiRoot;
		// Parenting under the UI root can change the scale, so it is reset to one.
		translator.transform.localScale = Vector3.one;
		translator.CloseEffect();
		// Gives the translator's closing tween one second before the Match panel appears.
		yield return new WaitForSeconds(1f);
		clone = null;
		yield return clone = Instantiate(Resources.Load("Match", typeof(GameObject))) as GameObject;
		match = clone.GetComponent<Match>();
		match.transform.parent = agcc.tips.uiRoot;
		match.transform.localScale = Vector3.one;
		match.GetComponent<TweenAlpha>().PlayForward();
		
		//-----matching net
		string msg = string.Format("match:{0}/{1}/{2}/{3}", 
			agcc.ag.gameUserid, agcc.ag.nickname, agcc.ag.poid, agcc.comm.itemID);
		// Sends the fields joined by '/' after "match:", to the dp_poid target. ReMatch builds the
		// same string.
		agcc.PrivacySend(msg, agcc.comm.dp_poid);
	}
	
	//------match handle
	internal void DP_Add(string[] cmd)
	{
		// Positions 0 and 2 are parsed as ints, so a non-numeric value there throws before
		// AddPlayer runs; the array needs at least five entries.
		match.AddPlayer(int.Parse(cmd[0]), cmd[1], int.Parse(cmd[2]), cmd[3], cmd[4]);
	}
	
	internal void DP_Remove(string[] cmd)
	{
		match.RemovePlayer(int.Parse(cmd[0]), int.Parse(cmd[1]));
	}
	
	/// <summary>
	/// Ends a round: stops the music, closes the screen, builds the RunScore panel, then reveals it
	/// and fills in the results.
	/// </summary>
	internal IEnumerator GameOver(string[] cmd)
	{
		audio.Stop();
		PlaySE(SEType.timeup);
		
		// Starts the game's own GameOver coroutine by name, so it runs alongside this one.
		agcc.game.StartCoroutine("GameOver");
		
		agcc.bar.mainbar.GetComponent<UIPanel>().depth = 8;
		GameObject clone = null;
		yield return clone = Instantiate(Resources.Load("Scene Translator", typeof(GameObject))) as GameObject;
		translator = clone.GetComponent<Translator>();
		translator.transform.parent = agcc.tips.uiRoot;
		translator.transform.localScale = Vector3.one;
		clone = null;
		yield return clone = Instantiate(Resources.Load("RunScore", typeof(GameObject))) as GameObject;
		score = clone.GetComponent<RunScore>();
		score.transform.parent = agcc.tips.uiRoot;
		score.transform.localScale = Vector3.one;
		// RunScore gets the game's player list and a back-reference to this component before it is
		// shown.
		score.players = agcc.game.players;
		score.effe = this;
		
		// Timeline after the panels exist: 3 s, then the translator closes; 1.5 s later the ad,
		// bottom bar and score fade appear; 1 s later SetInfo runs, 5.5 s in all.
		yield return new WaitForSeconds(3f);
		translator.CloseEffect();
		yield return new WaitForSeconds(1.5f);
		// The ad view is shown only when an admob component is present.
		if(agcc.admob != null) agcc.admob.ShowAdView();
		agcc.bar.bar_bottom.SetActive(true);
		// Rewinding first makes the fade start from the beginning every time, even if the tween
		// already played.
		score.alpha.ResetToBeginning();
		score.alpha.PlayForward();
		agcc.game.ui.UIReset();
		
		yield return new WaitForSeconds(1f);
		score.SetInfo(cmd);
		
	}
	
	/// <summary>
	/// Leaves the joined scene, shows the MatchFailed tip centered on the UI root, and tells the
	/// Match panel the search failed.
	/// </summary>
	internal IEnumerator DP_Matchfail()
	{
		agcc.match.LeaveScene();
		
		yield return agcc.tips.currentTip = Instantiate(Resources.Load("Tips/MatchFailed")) as GameObject;
		agcc.tips.currentTip.transform.parent = agcc.tips.uiRoot;
		agcc.tips.currentTip.transform.localPosition = Vector3.zero;
		agcc.tips.currentTip.transform.localScale = Vector3.one;
		agcc.tips.currentTip.SendMessage("ShowWithoutTarget");
		match.MatchFailed();
		PlaySE(SEType.matchfailed);
		PlaySE(SEType.winOpen);
		
	}
	
	/// <summary>
	/// Returns from the score screen to matchmaking without the translator: the score fades out,
	/// the Match panel fades in, and the request is sent again.
	/// </summary>
	internal IEnumerator ReMatch()
	{
		score.alpha.PlayReverse();
		
		agcc.bar.bar_bottom.SetActive(false);
		
		// One second lets the reversed fade finish before the score object is destroyed.
		yield return new WaitForSeconds(1f);
		
		Destroy(score.gameObject);
		
		GameObject clone = null;
		
		yield return clone = Instantiate(Resources.Load("Match", typeof(GameObject))) as GameObject;
		match = clone.GetComponent<Match>();
		match.transform.parent = agcc.tips.uiRoot;
		match.transform.localScale = Vector3.one;
		match.GetComponent<TweenAlpha>().PlayForward();
		
		yield return new WaitForSeconds(1f);
		audio.Stop();
		
		string msg = string.Format("match:{0}/{1}/{2}/{3}", 
			agcc.ag.gameUserid, agcc.ag.nickname, agcc.ag.poid, agcc.comm.itemID);
		agcc.PrivacySend(msg, agcc.comm.dp_poid);
	}
	
	
	//-------------play BGM
	internal void PlayBGM(BGMType type)
	{
		// Stops the current track first, so only one music clip plays on this source.
		audio.Stop();
		
		// A type with no case here leaves the previous clip assigned.
		switch (type)
		{
		case BGMType.menu:
			audio.clip = bgm.menu;
			break;
			
		case BGMType.match:
			audio.clip = bgm.match;
			break;
			
		case BGMType.game1:
			audio.clip = bgm.game1;
			break;
		case BGMType.game2:
			audio.clip = bgm.game2;
			break;
			
		case BGMType.win:
			audio.clip = bgm.win;
			break;
			
		case BGMType.lose:
			audio.clip = bgm.lose;
			break;
		}	
		
		// The clip is assigned before this check, so with music off only playback is skipped.
		if(!XBOT.setting.useBGM) return;
			
		// game2 plays once; every other track loops.
		audio.loop = type == BGMType.game2 ? false : true;
		audio.Play();
	}
	
	//-------------play SE
	
	internal void PlaySE(SEType type)
	{
		// With sound effects off, every call returns here and plays nothing.
		if(!XBOT.setting.useSE) return;
		
		// PlayOneShot lets several effects overlap on the same source without replacing the music
		// clip.
		switch(type)
		{
		case SEType.login:
			audio.PlayOneShot(se.login);
			break;
			
		case SEType.nickname:
			audio.PlayOneShot(se.nickname);
			break;
			
		case SEType.robot:
			audio.PlayOneShot(se.robot);
			break;
			
		case SEType.welcome:
			audio.PlayOneShot(se.welcome);
			break;
		case SEType.upgrade:
			audio.PlayOneShot(se.upgrade);
			break;
			
		case SEType.upgradeComplet:
			audio.PlayOneShot(se.upgradeComplet);
			break;
			
		case SEType.insufficientGold:
			audio.PlayOneShot(se.insufficientGold);
			break;
			
		case SEType.loginfailed:
			audio.PlayOneShot(se.loginFailed);
			break;
			
		case SEType.matchfailed:
			audio.PlayOneShot(se.matchFailed);
			break;
			
		case SEType.disconnection:
			audio.PlayOneShot(se.disconnection);
			break;
			
		case SEType.oprationErr:
			audio.PlayOneShot(se.oprationErr);
			break;
			
		case SEType.button:
			audio.PlayOneShot(se.button);
			break;
			
		case SEType.winOpen:
			audio.PlayOneShot(se.winOpen);
			break;
			
		case SEType.winClose:
			audio.PlayOneShot(se.winClose);
			break;
			
		case SEType.cardSlide:
			audio.PlayOneShot(se.cardSlide);
			break;
			
		case SEType.ready:
			audio.PlayOneShot(se.ready);
			break;
			
		case SEType.rematch:
			audio.PlayOneShot(se.rematch);
			break;
			
		case SEType.prepare:
			audio.PlayOneShot(se.prepare);
			break;
			
		case SEType.num3:
			audio.PlayOneShot(se.num3);
			break;
			
		case SEType.num2:
			audio.PlayOneShot(se.num2);
			break;
			
		case SEType.num1:
			audio.PlayOneShot(se.num1);
			break;
			
		case SEType.fight:
			audio.PlayOneShot(se.fight);
			break;
			
		case SEType.timeup:
			audio.PlayOneShot(se.timeup);
			break;
			
		case SEType.fire:
			// Fire and hit play at a 0.3 volume scale.
			audio.PlayOneShot(se.fire, 0.3F);
			break;
			
		case SEType.hit:
			audio.PlayOneShot(se.hit, 0.3F);
			break;
			
		case SEType.firstKill:
			audio.PlayOneShot(se.firstKill);
			break;
			
		case SEType.doubleKill:
			audio.PlayOneShot(se.doubleKill);
			break;
			
		case SEType.tripleKill:
			audio.PlayOneShot(se.tripleKill);
			break;
			
		case SEType.quadrupleKill:
			audio.PlayOneShot(se.quadrupleKill);
			break;
			
		case SEType.quintupleKill:
			audio.PlayOneShot(se.quintupleKill);
			break;
			
		case SEType.sextupleKill:
			audio.PlayOneShot(se.sextupleKill);
			break;
		case SEType.septupleKill:
			audio.PlayOneShot(se.septupleKill);
			break;
			
		case SEType.godLike:
			audio.PlayOneShot(se.godLike);
			break;
		
		case SEType.botDead:
			audio.PlayOneShot(se.botDead);
			break;
			
		case SEType.botExplotion:
			audio.PlayOneShot(se.botExplotion);
			break;
			
		case SEType.botRespawn:
			audio.PlayOneShot(se.botRespawn);
			break;
			
		case SEType.victory:
			audio.PlayOneShot(se.victory);
			break;
			
		case SEType.defeat:
			audio.PlayOneShot(se.defeat);
			break;
		case SEType.runscore:
			// The runscore cue plays at half volume; cases without a second argument play at full
			// volume.
			audio.PlayOneShot(se.runscore, 0.5F);
			break;
		}
	}
}
