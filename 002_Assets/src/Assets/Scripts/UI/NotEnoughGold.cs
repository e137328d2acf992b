/*
 * Drives the not-enough-gold popup, which opens and closes through a scale tween. A click plays a
 * sound, greys the button for 0.2 s and then closes the popup, opening the shop first if the
 * button was btn_done. Closing gives control back to one of two places: the main bar when ForMatch
 * was sent beforehand, or otherwise the bar's current card through its CanOpration message.
 */
using UnityEngine;
using System.Collections;

public class NotEnoughGold : MonoBehaviour {
	public TweenScale scale;
	private AGCC agcc;
	/// <summary>
	/// Blocks repeat clicks; it is never cleared, because every click path ends by destroying the
	/// popup.
	/// </summary>
	private bool lockOpration;
	private bool forMatch;
	
	void Awake(){
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}
	
	void Show(){
		scale.PlayForward();
	}
	
	/// <summary>
	/// Message hook; it must arrive before Close runs to choose which owner gets its lock released.
	/// </summary>
	void ForMatch(){
		forMatch = true;
	}
	
	IEnumerator Close(){
		agcc.effe.PlaySE(SEType.winClose);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		// The popup itself holds no outside lock, so closing has to unblock whichever caller
		// opened it.
		if(forMatch){
			agcc.bar.lockOpration = false;
		}else{
			agcc.bar.currentCard.SendMessage("CanOpration",SendMessageOptions.DontRequireReceiver);
		}
		Destroy(gameObject);
	}
	
	IEnumerator ButtonClick(UISprite spr){
		if(lockOpration) yield break;
		lockOpration = true;
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		
		if(spr.name=="btn_done")
			agcc.bar.StartCoroutine("ShowShop");
		
		StartCoroutine("Close");
	}
	
}
