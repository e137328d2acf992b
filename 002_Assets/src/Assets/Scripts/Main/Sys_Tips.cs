/*
 * Shows modal tip windows under uiRoot, one at a time, and watches the Escape key for a quit
 * prompt. Each tip coroutine first calls ClearCurrentTip, which destroys the previous tip and
 * unloads unused assets. It then instantiates a prefab from Resources/Tips, usually lets
 * CurrentTipSetup parent it and hide the loading overlay, and plays the window-open sound.
 * SetRobot, SetAD and Disconnection parent the tip themselves instead of using CurrentTipSetup.
 */
using UnityEngine;
using System.Collections;

public class Sys_Tips : MonoBehaviour 
{
	public Transform 		uiRoot;
	
	internal AGCC			agcc;
	internal GameObject		currentTip;
	
	internal bool			onQuitTip;
	private GameObject		quitTip;
	
	private void Update()
	{
		// Escape is ignored while the logo scene is shown.
		if(agcc.app.scene == GameScene.logo) return;
		
		if(Input.GetKeyDown("escape"))
		{
			// While a quit tip is up, Escape asks it to close with the argument false instead of
			// opening another.
			if(onQuitTip)
			{
				if(quitTip != null) quitTip.SendMessage("Close", false);
				return;
			}
			
			onQuitTip = true;
			StartCoroutine("QuitGameTip");
		}
	}
	
	//------------quit game IO
	IEnumerator QuitGameTip()
	{
		yield return quitTip = Instantiate(Resources.Load("Tips/QuitGame", typeof(GameObject))) as GameObject;
		quitTip.transform.parent = uiRoot;
		quitTip.transform.localScale = Vector3.one;
		quitTip.SendMessage("Show", SendMessageOptions.DontRequireReceiver);
		agcc.effe.PlaySE(SEType.winOpen);
	}
	
	//-------------tips
	internal IEnumerator ServerClosed()
	{
		ClearCurrentTip();
		yield return currentTip = Instantiate(Resources.Load("Tips/ServerClosed", typeof(GameObject))) as GameObject;
		CurrentTipSetup();
		agcc.effe.PlaySE(SEType.winOpen);
	}
	
	internal IEnumerator NewVersion(int cmd)
	{
		ClearCurrentTip();
		yield return currentTip = Instantiate(Resources.Load("Tips/NewVersion", typeof(GameObject))) as GameObject;
		currentTip.SendMessage("SetCommand", cmd);
		CurrentTipSetup();
		agcc.effe.PlaySE(SEType.winOpen);
	}
	
	internal IEnumerator SetNickname()
	{
		ClearCurrentTip();
		yield return currentTip = Instantiate(Resources.Load("Tips/SetNickname", typeof(GameObject))) as GameObject;
		agcc.effe.PlaySE(SEType.winOpen);
		agcc.effe.PlaySE(SEType.nickname);
		agcc.bar.guide.text = "SETUP YOUR NICKNAME";
		CurrentTipSetup();
	}
	
	internal IEnumerator SetRobot()
	{
		ClearCurrentTip();
		yield return currentTip = Instantiate(Resources.Load("Tips/Select Robot", typeof(GameObject))) as GameObject;
		agcc.effe.PlaySE(SEType.winOpen);
		agcc.effe.PlaySE(SEType.robot);
		agcc.bar.guide.text = "SELECT YOUR ROBOT";
		currentTip.transform.parent = uiRoot;
		currentTip.transform.localScale = Vector3.one;
		agcc.effe.Loading(false);
	}
	
	internal IEnumerator SetAD(string[] url)
	{
		ClearCurrentTip();
		
		Texture2D texture = null;
		using(WWW www = new WWW(url[1]))
		{
			// Waits until the download finishes; the texture is read inside the using block,
			// before the WWW object is disposed.
			yield return www;
			texture = www.texture;
		}
		
		yield return currentTip = Instantiate(Resources.Load("Tips/AD", typeof(GameObject))) as GameObject;
		currentTip.transform.parent = uiRoot;
		Tip_AD ad = currentTip.GetComponent<Tip_AD>();
		// url[0] is passed to the tip with the image; url[1] is the address the image was
		// downloaded from.
		ad.SetInfos(url[0], texture);
		agcc.effe.Loading(false);
	}
	
	internal IEnumerator LoginFailed(int code)
	{
		ClearCurrentTip();
		yield return currentTip = Instantiate(Resources.Load("Tips/LoginFailed", typeof(GameObject))) as GameObject;
		
		string[] error = new string[2];
		error[1] = code.ToString();
		// Code 199 is shown as 103 and shares its message: 102 means repeat login, 103 or 199
		// means bad credentials, and any other code shows a connection failure.
		if(code == 199) error[1] = "103";
		
		if(code == 102) error[0] = "REPEAT LOGIN, PLEASE TRY LATER";
		else if(code == 103 || code ==199) error[0] = "USERID OR PASSWORD ERROR";
		else error[0] = "SERVER CONNECTION FAILED";
		
		currentTip.SendMessage("SetError", error);
		CurrentTipSetup();
		agcc.effe.PlaySE(SEType.winOpen);
		agcc.effe.PlaySE(SEType.loginfailed);
	}
	
	internal IEnumerator Disconnection()
	{
		ClearCurrentTip();
		yield return currentTip = Instantiate(Resources.Load("Tips/Disconnection", typeof(GameObject))) as GameObject;
		currentTip.transform.parent = uiRoot;
		currentTip.transform.localScale = Vector3.one;
		currentTip.SendMessage("Show");
		agcc.effe.PlaySE(SEType.winOpen);
		agcc.effe.PlaySE(SEType.disconnection);
	}
	
	internal void ReloginFromTip()
	{
		ClearCurrentTip();
		// On the Web market the web login page is shown; on other markets the Arcalet login is
		// started again.
		if(agcc.app.market == MarketType.Web)
		{
			agcc.menu.StartCoroutine("ShowWebLoginPage", true);
			return;
		}
		agcc.ReadyArcaletLogin();
	}
	
	//------------------ready tip
	internal void ClearCurrentTip()
	{
		if(currentTip != null) Destroy(currentTip);
		// Runs even when no tip existed, so each new tip starts after unused assets are freed.
		Resources.UnloadUnusedAssets();
	}
	
	void CurrentTipSetup()
	{
		if(currentTip == null)
		{
			Debug.LogWarning("Current Tip Is Null");
			return;
		}
		
		currentTip.transform.parent = uiRoot;
		currentTip.transform.localScale = Vector3.one;
		
		// Setup is optional on the prefab, and the loading overlay is hidden either way.
		currentTip.SendMessage("Setup", SendMessageOptions.DontRequireReceiver);	
		agcc.effe.Loading(false);
	}
}
