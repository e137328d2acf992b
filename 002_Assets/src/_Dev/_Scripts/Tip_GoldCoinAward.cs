/*
 * Shows an awarded gold amount. A press flashes the button colour and closes the window with a
 * tween; once the tween's duration has passed, it moves on to the daily gift check and destroys
 * itself.
 */
using UnityEngine;
using System.Collections;

public class Tip_GoldCoinAward : MonoBehaviour {

	public UILabel goldcoin;
	public TweenScale scale;

	bool lockOpration;

	void Show (string goldcoin) {
		this.goldcoin.text = goldcoin;
		scale.PlayForward();
	}

	IEnumerator ButtonClick (UISprite spr) {
		if (lockOpration) {yield break;}
		lockOpration = true;
		var agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		agcc.effe.PlaySE(SEType.button);
		spr.color = new Color32(255, 227, 109, 255);
		yield return new WaitForSeconds(0.2f);
		spr.color = new Color32(65, 181, 144, 255);
		agcc.effe.PlaySE(SEType.winClose);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		agcc.DailyGiftCheck();
		Destroy(gameObject);
	}
}
