/*
 * A confirmation popup that shows a completion text with a time seven days ahead, in a 12-hour
 * format with AM/PM. On a button press it flashes the button, scales itself out, and tells its
 * target to unlock input before destroying itself.
 */
using System;
using UnityEngine;
using System.Collections;

public class PresentCompleted : MonoBehaviour 
{
	public TweenScale scale;
	public UILabel content;
	
	Transform target;
	
	bool	lockOpration;
	
	void Show(Transform t)
	{
		target = t;
		content.text = "OPRATION COMPLETED\r\n"+ System.DateTime.Now.AddDays(7).ToString("yyyy-MM-dd hh:mm tt");
		scale.PlayForward();
	}
		
	IEnumerator ButtonClick(UISprite spr)
	{
		if(lockOpration) yield break;
		
		lockOpration = true;
		
		Sys_Effects effe = FindObjectOfType(typeof(Sys_Effects)) as Sys_Effects;
		effe.PlaySE(SEType.button);
		spr.color = new Color(255/255f, 227/255f, 109/255f);
		yield return new WaitForSeconds(0.2f);
		spr.color = new Color(65/255f, 181/255f, 144/255f);
		effe.PlaySE(SEType.winClose);
		
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		// This SendMessage requires a receiver, so a target without UnlockOpration makes Unity log
		// an error.
		if(target != null) target.SendMessage("UnlockOpration");
		
		Destroy(gameObject);
	}
	
}
