/*
 * Shows the player's robot card: its sprite, attack, speed and filled upgrade slots from
 * XBOT.prInfo, with tweens to fade and slide it in or out. Clicking upgrade opens the main bar's
 * upgrade screen and stays locked until CanOpration is sent back.
 */
using UnityEngine;
using System.Collections;

public class RobotCard : MonoBehaviour {
	public TweenAlpha alpha;
	public TweenPosition pos;
	public UISprite card;
	public UISprite upgrade;
	public UILabel lb_energy;
	public UILabel lb_atk;
	public UILabel lb_speed;
	private bool lockOpration;

	/// <summary>
	/// Five slots, so prInfo.upgrade must be 0 to 5 for SetInfo.
	/// </summary>
	public UISprite[] up_child = new UISprite[5];
	
	void Start(){
		SetInfo();
	}
	
	/// <summary>
	/// Both tweens run together so the fade and the slide stay in step.
	/// </summary>
	internal void ShowCard(bool show){
		if(show){
			alpha.PlayForward();
			pos.PlayForward();
		}else{
			alpha.PlayReverse();
			pos.PlayReverse();
		}
	}
	
	void SetInfo(){
		//robot icon
		if(XBOT.prInfo.robot==1){
			card.spriteName = "X-88";
			card.MakePixelPerfect();
			// Attack grows with each upgrade level: robot 1 at level 2 gives 80 + 32 = 112; the
			// other robot gives 100 + 40 = 140.
			lb_atk.text = (80+16*XBOT.prInfo.upgrade).ToString();
			lb_speed.text = "150";
		}else{
			lb_atk.text = (100+20*XBOT.prInfo.upgrade).ToString();
			lb_speed.text = "120";
		}
		
		int num = XBOT.prInfo.upgrade;
		
		// With no upgrades the slots keep their default sprites and the upgrade button stays
		// visible.
		if(num==0) return;
		
		for(int i=0;i<num;i++){
			up_child[i].spriteName = "slot_on";
			up_child[i].MakePixelPerfect();
		}
		
		// At the maximum of five upgrades the upgrade button is hidden.
		if(num==5) upgrade.gameObject.SetActive(false);
	}
	
	IEnumerator ButtonClick(UISprite spr){
		if(lockOpration) yield break;
		lockOpration = true;
		Sys_MainBar bar = FindObjectOfType(typeof(Sys_MainBar)) as Sys_MainBar;
		bar.agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		bar.StartCoroutine("ShowUpgrade");
	}
	
	/// <summary>
	/// Message hook that re-enables clicks; NotEnoughGold.Close sends it to the bar's current card.
	/// </summary>
	void CanOpration(){
		lockOpration = false;
	}
	
}
