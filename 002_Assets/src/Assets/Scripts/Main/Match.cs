/*
 * Drives a match-waiting panel: four player slots filled and cleared by id, a countdown in whole
 * seconds, a failure path back to the main menu, and a fade-out before the panel destroys itself.
 */
using UnityEngine;
using System.Collections;

public class Match : MonoBehaviour 
{
	public TweenAlpha	alpha;
	public UILabel		timer;
	public UILabel		guide;
	
	//-----four player slots
	public UILabel[]	nickname	= new UILabel[4];
	public UILabel[]	medal		= new UILabel[4];
	public UISprite[]	robot		= new UISprite[4];
	
	/// <summary>
	/// Player id for each slot; 0 marks an empty slot.
	/// </summary>
	int[]				poid		= new int[4];
	float				remainingTime;
	bool				runTimer;
	
	void Update()
	{
		if (!runTimer) return;
		
		remainingTime = Mathf.Max(0f, remainingTime - Time.deltaTime);
		// Rounded up, so 2.3 seconds left shows 3.
		timer.text = Mathf.CeilToInt(remainingTime).ToString();
		if (remainingTime <= 0f) runTimer = false;
	}
	
	internal void SetTimer(float t)
	{
		remainingTime = t;
		runTimer = true;
		timer.text = Mathf.CeilToInt(remainingTime).ToString();
	}
	
	internal void AddPlayer(int slot, string name, int id, string robotType, string medalCount)
	{
		poid[slot] = id;
		nickname[slot].text = name;
		medal[slot].text = medalCount;
		// Robot type "1" selects sprite "88", and any other value selects "99".
		robot[slot].spriteName = robotType == "1" ? "88" : "99";
		robot[slot].gameObject.SetActive(true);
	}
	
	internal void RemovePlayer(int slot, int id)
	{
		// A remove for a slot now held by another id is ignored.
		if (poid[slot] != id) return;
		
		poid[slot] = 0;
		nickname[slot].text = string.Empty;
		medal[slot].text = string.Empty;
		robot[slot].gameObject.SetActive(false);
	}
	
	internal void MatchFailed()
	{
		runTimer = false;
		timer.text = string.Empty;
		guide.text = "MATCH FAILED";
		Application.LoadLevel("MainMenu");
	}
	
	IEnumerator Close()
	{
		runTimer = false;
		alpha.PlayReverse();
		// Waits the tween's duration so the fade ends before the object is destroyed.
		yield return new WaitForSeconds(alpha.duration);
		Destroy(gameObject);
	}
}
