/*
 * Robot choice tip: ButtonClickByName previews one of two robots, and a press records choice "1"
 * or "2" from the button's name. When the closing tween ends, the choice starts AGCC's SetRobot
 * coroutine; with no choice yet, the tween resets and the button unlocks.
 */
using UnityEngine;
using System.Collections;

public class Tip_SelectRobot : MonoBehaviour {

	public TweenScale tween;

	AGCC agcc;
	bool lockBtn;

	public RobotSelection[] robots = new RobotSelection[2];
	string selection = "0";

	void Start () {
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}

	void Setup () {
	}

	void ButtonClickByName(string _name) {
		agcc.effe.PlaySE(SEType.winOpen);
		// Only the name "block_88" activates robots[0]; any other name activates robots[1].
		bool be = (_name == "block_88");
		robots[0].IsActive(be);
		robots[1].IsActive(!be);
	}

	IEnumerator ButtonClick (UISprite spr) {
		if (lockBtn) {yield break;}

		lockBtn = true;
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;

		// A name containing "1" wins even if it also contains "2"; a name with neither keeps the
		// earlier choice.
		if (spr.name.Contains("1")) {
			selection = "1";
		}else if (spr.name.Contains("2")) {
			selection = "2";
		}

		tween.SetOnFinished(TweenFinished);
		tween.delay = 0.1f;
		tween.PlayReverse();
	}

	public void TweenFinished () {
		if (selection == "0") {
			tween.delay = 0.15f;
			tween.ResetToBeginning();
			lockBtn = false;
			return;
		}
		agcc.effe.Loading(true);
		agcc.StartCoroutine("SetRobot", selection);
		agcc.tips.ClearCurrentTip();
	}
}


[System.Serializable]
public class RobotSelection {
	public UITweener tween;
	public GameObject button;
	public GameObject block;

	/// <summary>
	/// Selected plays the tween forward, shows the button and hides the block; not selected does
	/// the reverse.
	/// </summary>
	internal void IsActive (bool act) {
		if (act) {
			tween.PlayForward();
		}else {
			tween.PlayReverse();
		}
		button.SetActive(act);
		block.SetActive(!act);
	}
}
