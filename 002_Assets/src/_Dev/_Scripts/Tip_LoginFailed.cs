/*
 * Login-failure tip: SetError fills in the description and error code, and a press reverses the
 * tween. When the tween finishes, Sys_Tips is asked to log in again.
 */
using UnityEngine;
using System.Collections;

public class Tip_LoginFailed : MonoBehaviour {

	public UILabel discription;
	public UILabel error;
	public TweenScale tween;
	public GameObject block;

	bool lockBtn;

	void Setup () {
		block.SetActive(true);
	}

	IEnumerator ButtonClick (UISprite spr) {
		if (lockBtn) {yield break;}
		lockBtn = true;
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		tween.SetOnFinished(TweenFinished);
		tween.delay = 0;
		tween.PlayReverse();
	}

	void SetError (string[] info) {
		discription.text = info[0];
		// info needs at least two entries, and info[1] must be an integer or int.Parse throws.
		// Codes 102 and 103 hide the error label; others show text such as "[Error: 57]".
		int code = int.Parse(info[1]);
		if (code == 102 || code == 103) {
			error.gameObject.SetActive(false);
		}else {
			error.text = string.Format("[Error: {0}]", info[1]);
		}
	}

	public void TweenFinished () {
		var sysTip = FindObjectOfType(typeof(Sys_Tips)) as Sys_Tips;
		sysTip.ReloginFromTip();
	}
}
