/*
 * Shows an ad picture that opens with a scale tween. A press plays the tween in reverse; when it
 * ends, the link opens if btn_done was pressed and a link exists, then login is marked finished
 * and the tip is cleared.
 */
using UnityEngine;
using System.Collections;

public class Tip_AD : MonoBehaviour {

	public UITexture uiPic;
	public TweenScale tween;
	public UIScrollBar bar;
	public GameObject btnDone;

	string url;
	bool showUrl;
	bool lockBtn;

	internal void SetInfos (string _url, Texture2D _texture) {
		url = _url;
		// The done button appears only when the URL is neither empty nor "0".
		btnDone.SetActive(url != string.Empty && url != "0");
		uiPic.mainTexture = _texture;
		uiPic.MakePixelPerfect();
		bar.value = 0;
		tween.PlayForward();
	}

	IEnumerator ButtonClick(UISprite spr) {
		// lockBtn is never cleared, so only the first press acts.
		if (lockBtn) {yield break;}
		lockBtn = true;
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		showUrl = spr.name == "btn_done";
		tween.SetOnFinished(TweenFinished);
		tween.delay = 0;
		tween.PlayReverse();
	}

	public void TweenFinished () {
		if (showUrl && url != string.Empty && url != "0") {
			Application.OpenURL(url);
		}
		var agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		agcc.LoginFinished();
		agcc.tips.ClearCurrentTip();
	}
}
