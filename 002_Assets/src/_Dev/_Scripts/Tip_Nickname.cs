/*
 * Nickname entry tip: a press plays the closing tween, and the typed name is checked when the
 * tween ends. An invalid name resets the tween and unlocks the button, while a valid one starts
 * loading and is passed to AGCC.SetNickName.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

public class Tip_Nickname : MonoBehaviour {

	public TweenScale tween;
	public GameObject block;
	public UIInput input;

	AGCC agcc;
	bool lockBtn;

	void Start () {
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}

	void Setup () {
		block.SetActive(true);
	}

	IEnumerator ButtonClick (UISprite spr) {
		if (lockBtn) {yield break;}
		lockBtn = true;
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		tween.SetOnFinished(TweenFinished);
		tween.delay = 0.1f;
		tween.PlayReverse();
	}

	public void TweenFinished () {
		// A name needs at least three characters, all letters, digits, dots or hyphens: "ab" and
		// "bob_1" fail, "a.b-1" passes.
		if (input.value.Length < 3) {
			tween.delay = 0.15f;
			tween.ResetToBeginning();
			lockBtn = false;
			return;
		}
		Regex reg = new Regex(@"^[A-Za-z0-9.-]+$");
		if (!reg.IsMatch(input.value)) {
			tween.delay = 0.15f;
			tween.ResetToBeginning();
			lockBtn = false;
			return;
		}
		agcc.effe.Loading(true);
		agcc.SetNickName (input.value);
		agcc.tips.ClearCurrentTip();
	}
}
