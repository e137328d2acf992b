/*
 * Runs the main menu: on Start it finds the AGCC object and registers itself, and MenuBtnClick
 * routes each button by its sprite name. Login goes straight to ArcaletLaunch with the typed
 * credentials. Any other button is ignored while agcc.bar.lockOpration is set. Otherwise the click
 * sets that lock, plays a sound and flashes the button before it acts.
 */
using UnityEngine;
using System.Collections;

public class MenuManager : MonoBehaviour 
{
	public Transform	uiRoot;
	public GameObject	mainButtons;
	
	//-----web market login page
	public GameObject	webLoginPage;
	public UIInput		webUserid;
	public UIInput		webPasswd;
	
	AGCC				agcc;
	
	void Start()
	{
		// An AGCC object must already be live; the host builds it in the first scene before
		// MainMenu loads.
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		agcc.EnterMenuScene(this);
	}
	
	internal void ShowMainButtons(bool s)
	{
		mainButtons.SetActive(s);
	}
	
	IEnumerator ShowWebLoginPage(bool s)
	{
		webLoginPage.SetActive(s);
		if (s) agcc.effe.Loading(false);
		yield break;
	}
	
	//------------main buttons interface
	IEnumerator MenuBtnClick(UISprite spr)
	{
		if (spr.name == "Login")
		{
			agcc.ArcaletLaunch(webUserid.value, webPasswd.value);
			yield break;
		}
		
		// Battle and Robot leave the lock set; only the default branch clears it here.
		if (agcc.bar.lockOpration) yield break;
		
		agcc.bar.lockOpration = true;
		
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		
		switch (spr.name)
		{
		case "Battle":
			// Below 100 gold a tip opens instead; exactly 100 starts matching.
			if (XBOT.prInfo.gold < 100)
			{
				GameObject clone = null;
				// Yielding the new object waits one frame before it is placed under uiRoot.
				yield return clone = Instantiate(Resources.Load("Tips/InsufficientGold", typeof(GameObject))) as GameObject;
				clone.transform.parent = uiRoot;
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localScale = Vector3.one;
				clone.SendMessage("ForMatch");
				clone.SendMessage("Show");
				agcc.effe.PlaySE(SEType.insufficientGold);
				agcc.effe.PlaySE(SEType.winOpen);
			}
			else
			{
				ShowMainButtons(false);
				agcc.effe.StartCoroutine("PrepareMatch");
			}
			break;
			
		case "Robot":
			agcc.bar.StartCoroutine("ShowCard");
			break;
			
		default:
			agcc.bar.lockOpration = false;
			break;
		}
	}
}
