/*
 * Holds the player info and game settings as static fields that all code shares. Initialization
 * gives missing PlayerPrefs keys their defaults, then loads the music and sound flags into
 * setting.
 */
using UnityEngine;
using System;

public class XBOT : MonoBehaviour {

	internal static PlayerInfos prInfo = new PlayerInfos();
	internal static GameSettings setting = new GameSettings();

	internal static void Initialization () {
		// Each key is written only when absent, so stored credentials, flags and time stamps
		// survive later calls.
		if (!PlayerPrefs.HasKey("xbot_userid")) {
			PlayerPrefs.SetString("xbot_userid", string.Empty);
		}
		if (!PlayerPrefs.HasKey("xbot_userpw")) {
			PlayerPrefs.SetString("xbot_userpw", string.Empty);
		}
		if (!PlayerPrefs.HasKey("xbot_bgm")) {
			PlayerPrefs.SetInt("xbot_bgm", 1);
		}
		if (!PlayerPrefs.HasKey("xbot_se")) {
			PlayerPrefs.SetInt("xbot_se", 1);
		}
		if (!PlayerPrefs.HasKey("xbot_loginStamp")) {
			PlayerPrefs.SetString("xbot_loginStamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
		}
		if (!PlayerPrefs.HasKey("xbot_AdStamp")) {
			// The ad stamp starts one day in the past, while the login stamp starts at the current
			// local time.
			PlayerPrefs.SetString("xbot_AdStamp", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
		}
		// Only a stored 1 turns music or sound on; any other value turns it off.
		setting.useBGM = PlayerPrefs.GetInt("xbot_bgm") == 1;
		setting.useSE = PlayerPrefs.GetInt("xbot_se") == 1;
	}
}


[System.Serializable]
public class PlayerInfos {

	/*
		robot:
			0 = neu
			1 = robotA
			2 = robotB
	*/

	public string account = "Guest";
	public string nickName = "Guest";
	public int energy = 1000;
	public int gold = 0;
	public int medal = 0;
	public int diamond = 150000;
	public int robot = 0;
	public int upgrade = 0;

}

[System.Serializable]
public class GameSettings {

	public bool useBGM = true;
	public bool useSE = true;
}

[System.Serializable]
public class LeaderBoardInfo {

	/// <summary>
	/// score is kept as a string, empty by default.
	/// </summary>
	public string userName = string.Empty;
	public string nickName = "User";
	public string score = string.Empty;
}
