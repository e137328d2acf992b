/*
 * Drives the top and bottom menu bars. It shows the player's nickname and currency totals and
 * turns bottom-bar button presses into pages spawned from Resources under agcc.menu.uiRoot. Button
 * clicks go through ButtonClick, which is gated by lockOpration. That flag starts true, and
 * ShowCard clears it, so no click is accepted before the robot card has been toggled once. The
 * page opened last is kept in currentPage, the robot card in currentCard and the upgrade tip in
 * currentUpgrade, so DP_Upgrade can refresh whichever of them exist after the server reports an
 * upgrade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Sys_MainBar : MonoBehaviour 
{
	public GameObject		mainbar;
	public GameObject 		bar_top;
	public GameObject 		bar_bottom;
	
	public UIPanel			energy;
	
	//------text
	public UILabel 			nickname;
	public UILabel 			gold;
	public UILabel 			rank;
	public UILabel 			medal;
	public UILabel 			diamond;
	public UILabel			guide;
	
	//-----text effects
	public TweenScale		scaleGold;
	public TweenScale		scaleMedal;
	
	internal AGCC			agcc;
	internal GameObject 	currentPage;
	internal GameObject 	currentCard;
	internal GameObject		currentUpgrade;
	internal bool			showCard;
	/// <summary>
	/// Starts true, so ButtonClick ignores input until ShowCard clears it.
	/// </summary>
	internal bool 			lockOpration = true;
	
	//----------PrivateMessage TypeDefine
	private static Dictionary<string, int> ft;
	
	//-------------main infomation 
	internal void SetPlayerInfos(PlayerInfos info)
	{
		if(info.nickName == string.Empty)
		{
			nickname.text = string.Empty;
		}	
		else nickname.text = info.nickName;

		// The "#,#" format prints nothing for zero, so zero is written out explicitly; 1234567
		// becomes "1,234,567" in a culture that groups with commas.
		if(info.gold == 0) gold.text = "0";
		else gold.text = info.gold.ToString("#,#");
		
		if(info.medal == 0) medal.text = "0";
		else medal.text = info.medal.ToString("#,#");
		
		if(info.diamond == 0) diamond.text = "0";
		else diamond.text = info.diamond.ToString("#,#");
	}
	
	internal void ShowMainBar(bool s)
	{
		mainbar.SetActive(s);
	}
	
	//------------bottom bar interface
	IEnumerator ButtonClick(UISprite spr)
	{
		// Each accepted click sets the lock again, and later clicks are dropped until it is
		// cleared.
		if(lockOpration) yield break;
		
		lockOpration = true;
		
		agcc.effe.PlaySE(SEType.button);
		// Flashes the button yellow for 0.2 s, then sets it to the green tint.
		spr.color = new Color(255/255f, 227/255f, 109/255f);
		yield return new WaitForSeconds(0.2f);
		spr.color = new Color(65/255f, 181/255f, 144/255f);
		
		// The sprite's name picks the page; "Ranking" and "Medal" open the same one, and any other
		// name opens nothing but still leaves the lock set.
		switch (spr.name)
		{
		case "Option":
			StartCoroutine("ShowOptions");
			break;
		
		case "Diamond":
			StartCoroutine("ShowPresend");
			break;
			
		case "Gold":
			StartCoroutine("ShowShop");
			break;
		
		case "Ranking":
		case "Medal":
			StartCoroutine("ShowRank");
			break;
		}
	}
	
	IEnumerator ShowOptions()
	{
		yield return currentPage = Instantiate(Resources.Load("Options")) as GameObject;
		currentPage.transform.parent = agcc.menu.uiRoot;
		currentPage.transform.localScale = Vector3.one;
		currentPage.transform.localPosition = Vector3.zero;
		// Passes 0 as the argument to the Options page's Show receiver.
		int id = 0;
		currentPage.SendMessage("Show", id);
		agcc.effe.PlaySE(SEType.winOpen);
	}
	
	IEnumerator ShowPresend()
	{
		yield return currentPage = Instantiate(Resources.Load("Present")) as GameObject;
		currentPage.transform.parent = agcc.menu.uiRoot;
		currentPage.transform.localScale = Vector3.one;
		currentPage.transform.localPosition = Vector3.zero;
		currentPage.SendMessage("Show");
		agcc.effe.PlaySE(SEType.winOpen);
	}
	
	internal IEnumerator ShowShop()
	{
		yield return currentPage = Instantiate(Resources.Load("Shop")) as GameObject;
		currentPage.transform.parent = agcc.menu.uiRoot;
		currentPage.transform.localScale = Vector3.one;
		currentPage.transform.localPosition = Vector3.zero;
		agcc.effe.Loading(false);
		currentPage.SendMessage("Show");
		agcc.effe.PlaySE(SEType.winOpen);
	}
	
	IEnumerator ShowRank()
	{
		// The loading overlay stays up here; this method never hides it.
		agcc.effe.Loading(true);
		yield return currentPage = Instantiate(Resources.Load("Ranking")) as GameObject;
		currentPage.transform.parent = agcc.menu.uiRoot;
		currentPage.transform.localPosition = Vector3.zero;
		currentPage.transform.localScale = Vector3.one;
		
		agcc.GetLeaderBoard();
	}
	
	//-------------robot card show or hide
	IEnumerator ShowCard()
	{
		// Clearing the lock here is what lets bottom-bar buttons respond.
		lockOpration = false;
		if(!showCard)
		{
			// The card is built once at a fixed offset and reused; later toggles only send
			// ShowCard true or false.
			if(currentCard == null) 
			{
				yield return currentCard = Instantiate(Resources.Load("RobotCard")) as GameObject;
				currentCard.transform.parent = agcc.menu.uiRoot;
				currentCard.transform.localPosition = new Vector3(-300, -65, 0);
				currentCard.transform.localScale = Vector3.one;
			}
			currentCard.SendMessage("ShowCard", true);
		}else{
			currentCard.SendMessage("ShowCard", false);
		}
		
		agcc.effe.PlaySE(SEType.cardSlide);
		// Flipped after the message, so the next call does the opposite action.
		showCard = !showCard;
	}
	
	//------------show upgrade page
	internal IEnumerator ShowUpgrade()
	{
		yield return currentUpgrade = Instantiate(Resources.Load("Tips/Upgrade", typeof(GameObject))) as GameObject;
		currentUpgrade.transform.parent = agcc.menu.uiRoot;
		currentUpgrade.transform.localPosition = Vector3.zero;
		currentUpgrade.transform.localScale = Vector3.one;
		currentUpgrade.SendMessage("Show");
		agcc.effe.PlaySE(SEType.winOpen);
		agcc.effe.PlaySE(SEType.upgrade);
	}
	
	/// <summary>
	/// Reads the new gold from cmd[0] and the upgrade value from cmd[1], redraws the bar, and
	/// refreshes the upgrade page and robot card only if they are open.
	/// </summary>
	internal void DP_Upgrade(string[] cmd)
	{
		XBOT.prInfo.gold = int.Parse(cmd[0]);
		XBOT.prInfo.upgrade = int.Parse(cmd[1]);
		SetPlayerInfos(XBOT.prInfo);
		if(currentUpgrade != null) currentUpgrade.SendMessage("SetInfo", true, SendMessageOptions.DontRequireReceiver);
		if(currentCard != null) currentCard.SendMessage("SetInfo", SendMessageOptions.DontRequireReceiver);
		agcc.effe.Loading(false);
	}
}
