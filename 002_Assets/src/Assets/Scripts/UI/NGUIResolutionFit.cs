/*
 * Fits the NGUI root to a target aspect ratio once at start, then removes itself.
 */
using UnityEngine;

public class NGUIResolutionFit : MonoBehaviour {
	public int widthRate = 16;
	public int hightRate = 9;

	void Start () {
		float _width= Screen.width;
		float _height = Screen.height;
		
		float _rate1 = _width/_height;
		float _rate2 =(float)widthRate/(float)hightRate;
		
		// Acts only when the screen is narrower than the target ratio: a 4:3 screen against 16:9
		// gives 540 × (1.778 / 1.333) ≈ 720. Wider or equal screens keep the existing
		// manualHeight.
		if(_rate1<_rate2){
			// The UIRoot must be on the same GameObject as this component.
			UIRoot _root = this.GetComponent<UIRoot>();
			_root.manualHeight = Mathf.FloorToInt(1080*0.5f*(_rate2/_rate1));
		}
		
		Destroy(this);
	}
	
}
