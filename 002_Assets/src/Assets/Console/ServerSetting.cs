/*
 * Holds server-supplied links, flags and ad slots, and builds a countdown text to the next weekly
 * update.
 */
using UnityEngine;

[System.Serializable]
public class ServerSetting {
	public bool passgate = false;
	public bool onDisconnection = false;
	public int onUpdate = 2;
	public string officialWeb = string.Empty;		// 官網
	public string marketWeb = string.Empty;			// 市場網
	public string mallURL = string.Empty;			// 市集網址
	public string[] ad_URL = {"0","0","0"};			// 廣告網址
	public string[] ad_Texture = {"0","0","0"};		// 廣告圖片
	public string nextUpdateTime = string.Empty;	// 更新倒數時間
	
	internal void SetUpdateTime (System.DateTime now) {
		System.DateTime aDate = new System.DateTime();
		System.TimeSpan aSpan = new System.TimeSpan();
		
		// 7 minus DayOfWeek days ahead, cut to midnight, is the next Sunday, or a week later if
		// today is Sunday. Wednesday 10:00 gives 3天 14時 0分, which is appended to the current text.
		aDate = now.AddDays(1-(int)now.DayOfWeek+6).Date;
		aSpan = new System.TimeSpan(aDate.Ticks - now.Ticks);
		nextUpdateTime += string.Format("{0}天 {1}時 {2}分", aSpan.Days, aSpan.Hours, aSpan.Minutes);
	}
}
