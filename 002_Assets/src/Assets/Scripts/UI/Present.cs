/*
 * Runs a present popup whose drag area is enabled only while the popup is fully open. The first
 * button click flashes the button and closes the popup, releasing the main bar's lock. A click by
 * name claims the present: it spawns a completion tip, takes 500 diamonds and refreshes the bar's
 * diamond label. Both paths share lockOpration, which only UnlockOpration clears.
 */
using UnityEngine;
using System.Collections;

public class Present : MonoBehaviour {
    public TweenScale scale;
	public GameObject drager;
	private AGCC agcc;
	private bool lockOpration;
	
	void Start(){
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}
   
   /// <summary>
   /// Enabling the drag area after the tween keeps it from reacting during the grow animation.
   /// </summary>
   IEnumerator Show(){
   		scale.PlayForward();
		yield return new WaitForSeconds(scale.duration);
		drager.SetActive(true);
   }
   
   IEnumerator ButtonClick(UISprite spr){
		if(lockOpration) yield break;
		lockOpration = true;
		agcc.effe.PlaySE(SEType.button);
		// Colours are given as byte values over 255: a light yellow for the press, then the green
		// resting tint.
		Color clr = new Color(255f/255f,227f/255,109f/255f);
		spr.color = clr;
		yield return new WaitForSeconds(0.2f);
		clr = new Color(65f/255f,181f/255f,144f/255f);
		spr.color = clr;
		
		// Disabling the drag area before the shrink keeps it from taking input while the popup
		// closes.
		agcc.effe.PlaySE(SEType.winClose);
		drager.SetActive(false);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		agcc.bar.lockOpration = false;
		Destroy(gameObject);
   }
   
   IEnumerator ButtonClickByName(string _n){
   		if(lockOpration) yield break;
		lockOpration = true;
		GameObject clone = null;
		// Yielding the instance waits one frame before it is set up.
		yield return (clone = (GameObject)Instantiate(Resources.Load("Tips/PresentComplet")) as GameObject);
		
		clone.transform.parent 			= agcc.menu.uiRoot;
		clone.transform.localPosition 	= Vector3.zero;
		clone.transform.localScale		= Vector3.one;
		clone.SendMessage("Show",transform);
		agcc.effe.PlaySE(SEType.winOpen);
		// Deducts locally with no lower bound: 300 diamonds becomes -200.
		XBOT.prInfo.diamond -= 500;
		// "#,#" groups thousands, so 12500 shows as "12,500", and a result of exactly 0 shows as
		// an empty string.
		agcc.bar.diamond.text = XBOT.prInfo.diamond.ToString("#,#");
   }
   
   void UnlockOpration(){
		lockOpration = false;
	}
   
   
}
