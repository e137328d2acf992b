/*
 * Once at start, widens the field of view when the screen is narrower than widthRate:hightRate,
 * then removes itself.
 */
using UnityEngine;

public class CameraFit : MonoBehaviour {
	public int widthRate = 16;
	public int hightRate = 9;
	void Start () {
		float target = 0f;
		float now = 0f;
		
		target = (float)widthRate / (float)hightRate;
		now = (float)Screen.width / (float)Screen.height;
		if(target > now) {
			// A 16:9 target on a 4:3 screen gives 60 × 1.778 / 1.333 = 80.
			camera.fieldOfView = 60f * (target / now);
		}
		Destroy(this);	// 執行一次即關閉Component
	}
	
}
