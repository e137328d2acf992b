/*
 * Version notice: SetCommand stores cmd and sets which buttons show, and a press plays the tween
 * in reverse. When it ends, TweenFinished either opens the store page or continues to the DP
 * connection.
 */
using UnityEngine;
using System.Collections;

public class Tip_NewVersion : MonoBehaviour {

	public TweenScale tween;
	public GameObject btn_close;
	public GameObject required;
	public GameObject block;

	bool lockBtn;
	int cmd;	//1: can jump, 2: force jump

	void Setup () {
		block.SetActive(true);
	}

	void SetCommand (int c) {
		cmd = c;
		required.SetActive(cmd == 2);
		btn_close.SetActive(!(cmd == 2));
	}

	IEnumerator ButtonClick (UISprite spr) {
		if (lockBtn) {yield break;}
		lockBtn = true;
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		// With cmd 1, the close button lowers it to 0, so connecting continues; any other button
		// leaves it at 1 and opens the store. With cmd 2, the close button is hidden.
		if (spr.name == "btn_close") {
			cmd --;
		}
		tween.SetOnFinished(TweenFinished);
		tween.delay = 0;
		tween.PlayReverse();
	}

	public void TweenFinished () {
		var agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		// After opening the page, Web builds reload MainMenu and other builds quit.
		if (cmd > 0) {
			Application.OpenURL(agcc.server.marketWeb);
			if (agcc.app.market == MarketType.Web) {
				Application.LoadLevel("MainMenu");
			}else {
				Application.Quit();
			}
		}else {
			agcc.DP_ConnectReady();
		}
	}
}
