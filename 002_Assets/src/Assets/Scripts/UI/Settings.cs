/*
 * Keeps the BGM and SE toggles, the XBOT.setting flags and their PlayerPrefs keys ("xbot_bgm",
 * "xbot_se", 1 for on and 0 for off) in step, and colours each button white for ON or grey for
 * OFF.
 */
using UnityEngine;

[System.Serializable]
public class Settings {
	public UIInput nickname;
	public UISprite btn_bgm;
	public UILabel lb_bgm;
	public UISprite btn_se;
	public UILabel lb_se;
		
	/// <summary>
	/// Writes the current flags to PlayerPrefs and the buttons without changing them.
	/// </summary>
	internal void Init(){
		if(XBOT.setting.useBGM){
			PlayerPrefs.SetInt("xbot_bgm",1);
			btn_bgm.color 	= Color.white;
			lb_bgm.text		= "ON";
		}else{
			PlayerPrefs.SetInt("xbot_bgm",0);
			btn_bgm.color 	= Color.gray;
			lb_bgm.text 	= "OFF";
		}
		
		if(XBOT.setting.useSE){
			PlayerPrefs.SetInt("xbot_se",1);
			btn_se.color 	= Color.white;
			lb_se.text		= "ON";
		}else{
			PlayerPrefs.SetInt("xbot_se",0);
			btn_se.color 	= Color.gray;
			lb_se.text 		= "OFF";
		}
	}
	
	/// <summary>
	/// Flips the flag first, so the prefs and the label show the new state; Options reads the flag
	/// before this call to start or stop the music.
	/// </summary>
	internal void SetBGM(){
		XBOT.setting.useBGM	= !XBOT.setting.useBGM;
		if(XBOT.setting.useBGM){
			PlayerPrefs.SetInt("xbot_bgm",1);
			btn_bgm.color 	= Color.white;
			lb_bgm.text		= "ON";
		}else{
			PlayerPrefs.SetInt("xbot_bgm",0);
			btn_bgm.color 	= Color.gray;
			lb_bgm.text 	= "OFF";
		}
	}
	
	/// <summary>
	/// Same flip-then-apply order as SetBGM; nothing here starts or stops audio.
	/// </summary>
	internal void SetSE(){
		XBOT.setting.useSE= !XBOT.setting.useSE;
		if(XBOT.setting.useSE){
			PlayerPrefs.SetInt("xbot_se",1);
			btn_se.color 	= Color.white;
			lb_se.text		= "ON";
		}else{
			PlayerPrefs.SetInt("xbot_se",0);
			btn_se.color 	= Color.gray;
			lb_se.text 		= "OFF";
		}
	}
}
