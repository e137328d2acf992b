/*
 * A popup that scales in, hides the loading overlay once its tween ends, and closes itself on a
 * button press. When closing, it tells the window that opened it to unlock input, but only if its
 * type is None and a target was given. The lockOpration flag is never cleared, because the popup
 * destroys itself after the first accepted click.
 */
using UnityEngine;
using System.Collections;

public class OprationTip : MonoBehaviour 
{
	public TipType type;
	public TweenScale scale;
	public UILabel lb_text;
	Sys_Effects effe;
	Transform target;
	
	bool lockOpration;
	
	public enum TipType
	{
		None, Register, MatchFailed
	}
	
	void Start()
	{
		effe = FindObjectOfType(typeof(Sys_Effects)) as Sys_Effects;
	}
	
	void SetText(string text)
	{
		if(lb_text != null) lb_text.text = text;
	}
	
	IEnumerator ShowWithoutTarget()
	{
		scale.PlayForward();
		// Waits the tween's duration so the loading overlay hides only after the popup is fully
		// shown.
		yield return new WaitForSeconds(scale.duration);
		effe.Loading(false);
	}
	
	IEnumerator Show(Transform tran)
	{
		target = tran;
		
		scale.PlayForward();
		
		yield return new WaitForSeconds(scale.duration);
		
		effe.Loading(false);
	}
	
	IEnumerator ButtonClick(UISprite spr)
	{
		if(lockOpration) yield break;
		
		lockOpration = true;
		
		effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		effe.PlaySE(SEType.winClose);
		
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		// Register and MatchFailed tips close without unlocking the caller.
		if(target != null && type == TipType.None)
			target.SendMessage("UnlockOpration", SendMessageOptions.DontRequireReceiver);
		
		Destroy(gameObject);
	}
}
