/*
 * Upgrade window: Show fills in the price, attack total and power pips from XBOT.prInfo and opens
 * the window. The normal button either sends an upgrade message through AGCC.PrivacySend when gold
 * suffices or opens the InsufficientGold tip and closes. Any other button closes the window and
 * tells the current card it can act again.
 */
using UnityEngine;
using System.Collections;

public class Upgrade : MonoBehaviour {

	public UILabel atk;
	public UILabel total;
	public UISprite icon_gold;
	public UILabel price;
	public TweenScale scale;
	public GameObject effect;
	public TweenScale childScale;
	public UISprite[] power1 = new UISprite[5];
	public UISprite[] power2 = new UISprite[5];

	AGCC agcc;
	bool lockOpration;
	bool enoughGold;

	void Awake () {
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}

	IEnumerator ButtonClick (UISprite spr) {
		if (lockOpration) {yield break;}
		// The lock is released only when SetInfo gets past its level-5 check, so after a request
		// is sent it stays set until then.
		lockOpration = true;
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		if (spr.name == "btn_normal") {
			if (enoughGold) {
				agcc.effe.Loading(true);
				string msg = string.Format("upgrade:{0}/{1}/{2}", agcc.ag.gameUserid, agcc.ag.poid, agcc.comm.itemID);
				agcc.PrivacySend(msg, agcc.comm.dp_poid);
			}else {
				var clone = Instantiate(Resources.Load("Tips/InsufficientGold", typeof(GameObject))) as GameObject;
				// Yielding a plain object resumes the coroutine on the next frame, before the
				// clone is placed under the menu's UI root.
				yield return clone;
				clone.transform.parent = agcc.menu.uiRoot;
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localScale = Vector3.one;
				agcc.effe.PlaySE(SEType.insufficientGold);
				agcc.effe.PlaySE(SEType.winOpen);
				clone.SendMessage("Show");
				// Passing false means the current card is not told it can act again.
				StartCoroutine("Close", false);
			}
		}else {
			StartCoroutine("Close", true);
		}
	}

	void Show () {
		StartCoroutine("SetInfo", false);
		scale.PlayForward();
	}

	IEnumerator Close (bool unlock) {
		agcc.effe.PlaySE(SEType.winClose);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		if (unlock) {
			agcc.bar.currentCard.SendMessage("CanOpration", SendMessageOptions.DontRequireReceiver);
		}
		Destroy(gameObject);
	}

	IEnumerator SetInfo (bool showEffect) {
		if (showEffect) {
			ShowEffect(true);
			yield return new WaitForSeconds(2f);
			ShowEffect(false);
		}
		// Level 5 is the top: the window closes and unlocks the card instead of showing a price.
		if (XBOT.prInfo.upgrade == 5) {
			StartCoroutine(Close(true));
			yield break;
		}
		lockOpration = false;

		// Price by current level: 0 costs 50,000, 1 costs 150,000, 2 costs 350,000, 3 costs
		// 750,000 and 4 costs 1,500,000.
		int cost = 50000;
		switch (XBOT.prInfo.upgrade) {
			case 1:
				cost = 150000;
				break;
			case 2:
				cost = 350000;
				break;
			case 3:
				cost = 750000;
				break;
			case 4:
				cost = 1500000;
				break;
		}
		// The "#,#" format adds group separators, so 150000 shows as "150,000" in cultures that
		// use commas.
		price.text = cost.ToString("#,#");
		enoughGold = (XBOT.prInfo.gold >= cost);
		if (!enoughGold) {
			icon_gold.color = Color.red;
			price.color = Color.red;
		}

		// For robot 1 the total is 80 plus 16 per level, so upgrade 2 shows [128]; other robots
		// use 100 plus 20, which gives [160].
		if (XBOT.prInfo.robot == 1) {
			atk.text = "ATK +16";
			total.text = string.Format("[{0}]", 80 + 16 * (XBOT.prInfo.upgrade + 1));
		}else {
			total.text = string.Format("[{0}]", 100 + 20 * (XBOT.prInfo.upgrade + 1));
		}

		// power1 lights upgrade+1 pips and power2 lights upgrade pips, so upgrade 4 fills all five
		// of power1 and four of power2.
		for (int i = 0; i < XBOT.prInfo.upgrade + 1; i ++) {
			power1[i].spriteName = "uq_active";
			power1[i].MakePixelPerfect();
		}
		if (XBOT.prInfo.upgrade == 0) {yield break;}
		for (int i = 0; i < XBOT.prInfo.upgrade; i ++) {
			power2[i].spriteName = "uq_active";
			power2[i].MakePixelPerfect();
		}
	}

	void ShowEffect (bool show) {
		effect.SetActive(show);
		if (show) {
			agcc.effe.PlaySE(SEType.upgradeComplet);
			childScale.ResetToBeginning();
			childScale.PlayForward();
		}
	}
}
