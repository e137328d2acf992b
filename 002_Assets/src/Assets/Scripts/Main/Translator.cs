/*
 * Plays two position tweens together: forward to close the screen cover and reverse to open it.
 */
using UnityEngine;

public class Translator : MonoBehaviour 
{
	public TweenPosition[] tweens = new TweenPosition[2];	
	
	internal void CloseEffect()
	{
		tweens[0].PlayForward();
		tweens[1].PlayForward();
	}
	
	internal void OpenEffect()
	{
		tweens[0].PlayReverse();
		tweens[1].PlayReverse();
	}
}
