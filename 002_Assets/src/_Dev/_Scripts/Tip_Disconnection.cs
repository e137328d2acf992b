/*
 * Shows a disconnection notice. Its button plays click and close sounds and waits out the closing
 * tween. It then reopens the web login page on the Web market, or starts the Arcalet login again
 * elsewhere, and finally destroys the notice.
 */
using UnityEngine;
using System.Collections;

public class Tip_Disconnection : MonoBehaviour {

	public TweenScale scale;

	AGCC agcc;
	bool lockOpration;

	void Awake () {
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}

	void Show () {
		scale.PlayForward();
	}

	IEnumerator ButtonClick (UISprite spr) {
		// lockOpration is never cleared, so only the first press acts.
		if (lockOpration) {yield break;}
		lockOpration = true;
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		agcc.effe.PlaySE(SEType.winClose);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		if (agcc.app.market == MarketType.Web) {
			agcc.menu.SendMessage("ShowWebLoginPage", true);
		}else {
			agcc.ReadyArcaletLogin();
		}
		Destroy(gameObject);
	}
}
