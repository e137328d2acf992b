/*
 * Runs the quit-confirmation popup. A click flashes the button, shrinks the popup and then calls
 * Close, which quits the app for btn_done. Any other button clears AGCC's quit-tip flag and
 * destroys the popup.
 */
using UnityEngine;
using System.Collections;

public class QuitGame : MonoBehaviour {
	public TweenScale scale;
	private AGCC agcc;
	/// <summary>
	/// lockOpration drops repeat clicks; onClose makes Close run its body only once.
	/// </summary>
	private bool lockOpration,onClose;
	
	void Start(){
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}
	
	void Show(){
		scale.PlayForward();
	}
	
	IEnumerator ButtonClick(UISprite spr){
		if(lockOpration) yield break;
		lockOpration = true;
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		// The name test is passed as Close's argument, so only btn_done quits.
		StartCoroutine("Close",spr.name=="btn_done");
	}
	
	
	IEnumerator Close(bool quit){
		if(onClose) yield break;
		onClose = true;
		
		agcc.effe.PlaySE(SEType.winClose);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		if(quit){
			Application.Quit();
			yield break;
		}
		// Clearing the flag lets a quit tip be opened again later.
		agcc.tips.onQuitTip = false;
		Destroy(this.gameObject);
	}
}
