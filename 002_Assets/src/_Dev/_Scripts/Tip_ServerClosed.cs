/*
 * Server-closed notice. When the closing tween ends, Web builds reload MainMenu, and other builds
 * show the main menu buttons if a MenuManager is present. If btn_done was pressed, the official
 * site also opens.
 */
using UnityEngine;
using System.Collections;

public class Tip_ServerClosed : MonoBehaviour {

	public TweenScale tween;
	public GameObject block;

	bool lockBtn;
	bool showURL;

	void Setup () {
		block.SetActive(true);
	}

	IEnumerator ButtonClick (UISprite spr) {
		if (lockBtn) {yield break;}
		lockBtn = true;
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		showURL = spr.name == "btn_done";
		tween.SetOnFinished(TweenFinished);
		tween.delay = 0;
		tween.PlayReverse();
	}

	public void TweenFinished () {
		var agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		if (agcc.app.market == MarketType.Web) {
			Application.LoadLevel("MainMenu");
		}else {
			var mgr = FindObjectOfType(typeof(MenuManager)) as MenuManager;
			// FindObjectOfType gives null when no MenuManager exists, and the call is then
			// skipped.
			if (mgr != null) {
				mgr.ShowMainButtons(true);
			}
		}
		if (showURL) {
			Application.OpenURL(agcc.server.officialWeb);
		}
		agcc.tips.ClearCurrentTip();
	}
}
