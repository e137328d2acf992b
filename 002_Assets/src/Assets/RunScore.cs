/*
 * Runs the end-of-match score screen. SetInfo parses the result, fills a Score row for each used
 * player slot, applies the local player's gold and medal change to XBOT.prInfo, and resets the
 * player list. After three seconds, Update counts each row's gains down to zero and the header
 * totals up to their new values over about two seconds. One second later, it either loads the main
 * menu if a relogin is pending or shows the rematch button.
 */
using System.Collections;
using UnityEngine;

public class RunScore : MonoBehaviour
{
	public TweenAlpha alpha;

	public Score[] score = new Score[4];

	public GameObject reMatch;

	internal Sys_Effects effe;

	internal Game_Players players;

	private bool lockOpration;

	private bool runScore;

	private float _lerp;

	private int localGold;

	private int _localGold;

	private int localMedal;

	private int _localMedal;

	private bool writeMedal;

	internal void SetInfo(string[] cmd)
	{
		// cmd holds the winner id, a multiplier num, whether medals count, and a dash-separated
		// per-slot list. A 1 in that list resets the slot's medals to 0 before scoring.
		int winnerID = int.Parse(cmd[0]);
		int num = int.Parse(cmd[1]);
		writeMedal = System.Convert.ToBoolean(cmd[2]);
		string[] array = cmd[3].Split('-');
		StartCoroutine("PlayBGM", winnerID == players.manager.playerID);
		for (int i = 0; i < 4; i++)
		{
			if (!players.player[i].onUsed)
			{
				continue;
			}
			if (array[i] == "1")
			{
				if (players.player[i].isLocal)
				{
					XBOT.prInfo.medal = 0;
					effe.agcc.bar.medal.text = "0";
				}
				players.player[i].medal = 0;
				score[i].medal.text = "0";
			}
			// Score row i matches player slot i; skipped slots keep onUsed false and are left out
			// of the count-down.
			score[i].SetInfo(players.player[i], winnerID == i, num, writeMedal);
			if (score[i].isLocal)
			{
				// Old totals are saved before the change so the header can animate from them. New
				// totals are clamped at 0: gold 500 with -1000 becomes 0 and animates from 500 to
				// 0.
				localGold = XBOT.prInfo.gold;
				localMedal = XBOT.prInfo.medal;
				XBOT.prInfo.gold += score[i].int_goldAdd;
				XBOT.prInfo.medal += score[i].int_medalAdd;
				if (XBOT.prInfo.gold < 0)
				{
					XBOT.prInfo.gold = 0;
				}
				if (XBOT.prInfo.medal < 0)
				{
					XBOT.prInfo.medal = 0;
				}
				_localGold = XBOT.prInfo.gold;
				_localMedal = XBOT.prInfo.medal;
			}
		}
		// Reset runs only after every row has read its data from players.player.
		players.Reset();
		StartCoroutine("ReadyRunScore");
	}

	private IEnumerator PlayBGM(bool win)
	{
		if (win)
		{
			effe.PlayBGM(BGMType.win);
			yield return new WaitForSeconds(1f);
			effe.PlaySE(SEType.victory);
		}
		else
		{
			effe.PlayBGM(BGMType.lose);
			yield return new WaitForSeconds(1f);
			effe.PlaySE(SEType.defeat);
		}
	}

	private IEnumerator ReadyRunScore()
	{
		yield return new WaitForSeconds(3f);
		if (writeMedal)
		{
			effe.agcc.bar.scaleMedal.PlayForward();
		}
		effe.agcc.bar.scaleGold.PlayForward();
		effe.PlaySE(SEType.runscore);
		runScore = true;
	}

	private void Update()
	{
		if (runScore)
		{
			if (_lerp < 1f)
			{
				// At 0.5 per second the count takes two seconds. _lerp may pass 1 on the last step
				// and is clamped after use; Mathf.Lerp clamps as well.
				_lerp += Time.deltaTime * 0.5f;
				foreach (Score item in score)
				{
					if (item.onUsed)
					{
						item.goldAdd.text = ((int)Mathf.Lerp(item.int_goldAdd, 0f, _lerp)).ToString();
						if (writeMedal)
						{
							item.medalAdd.text = ((int)Mathf.Lerp(item.int_medalAdd, 0f, _lerp)).ToString();
						}
					}
				}
				effe.agcc.bar.gold.text = ((int)Mathf.Lerp(localGold, _localGold, _lerp)).ToString("#,#");
				if (writeMedal)
				{
					effe.agcc.bar.medal.text = ((int)Mathf.Lerp(localMedal, _localMedal, _lerp)).ToString();
				}
				_lerp = Mathf.Clamp01(_lerp);
			}
			else if (runScore)
			{
				runScore = false;
				if (writeMedal)
				{
					effe.agcc.bar.scaleMedal.PlayReverse();
				}
				effe.agcc.bar.scaleGold.PlayReverse();
				StartCoroutine("ReadyRematch");
			}
		}
	}

	private IEnumerator ReadyRematch()
	{
		yield return new WaitForSeconds(1f);
		if (effe.agcc.comm.relogin)
		{
			Application.LoadLevel("MainMenu");
		}
		else
		{
			reMatch.SetActive(true);
		}
	}

	private IEnumerator ButtonClick(UISprite spr)
	{
		// lockOpration blocks every later click on this screen. The clicked sprite flashes for 0.2
		// s before acting.
		if (!lockOpration)
		{
			lockOpration = true;
			effe.audio.Stop();
			effe.PlaySE(SEType.button);
			spr.color = new Color(1f, 0.8901961f, 0.42745098f);
			yield return new WaitForSeconds(0.2f);
			spr.color = new Color(0.25490198f, 0.70980394f, 0.5647059f);
			// btn_play asks Sys_Effects to run ReMatch; any other button name loads the main menu.
			if (spr.name == "btn_play")
			{
				effe.StartCoroutine("ReMatch");
			}
			else
			{
				Application.LoadLevel("MainMenu");
			}
		}
	}

	/// <summary>
	/// Fades the screen out for one second, then destroys the whole score object.
	/// </summary>
	internal IEnumerator Close()
	{
		alpha.PlayReverse();
		yield return new WaitForSeconds(1f);
		Object.Destroy(base.gameObject);
	}
}
