using UnityEngine;

// 程式內容基本訊息物件
[System.Serializable]
public class AppInformation {
	/// <summary>
	/// Every field except firstLaunch is public and so saved by Unity. firstLaunch is internal, so
	/// it is not serialized and starts true on each load.
	/// </summary>
	public DPChannel appChannel;	// App的頻道
	public GameScene scene;			// 當前顯示中的場景代號
	public MarketType market = MarketType.iOS;	// App使用platform
	public string appVersion = "1.0.0";	// 版本號
	public bool showDebugLog = true;	// 顯示除錯訊息
	public bool showMainMsg = true;		// 顯示基本訊息
	public bool showPrivaMsg = true;	// 顯示私送訊息
	public bool showSceneMsg = true;	// 顯示場景訊息Btn
	internal bool firstLaunch = true;		// 啟動條件判斷
	// 除錯訊息
	internal void Log(string m) {
		// Each message kind has its own flag, so one channel can be muted without touching the
		// others.
		if(showDebugLog) {	// 顯示除錯訊息
			Debug.Log(m);
		}
	}
	
	// 基本訊息
	internal void MainMsg(string m) {
		if(showMainMsg) {	// 顯示基本訊息
			Debug.Log("MainMsg>> "+ m);
		}
	}
	
	// 私送訊息
	internal void PrivaMsg(string m) {
		if(showPrivaMsg) {	// 顯示私送訊息
			Debug.Log("PrivaMsg>> "+ m);
		}
	}
	
	// 場景訊息
	internal void SceneMsg (string m) {
		if(showSceneMsg) {	// 顯示場景訊息
			Debug.Log("SceneMsg>> "+ m);	// Add the text in front of the message.
		}
	}	// End of SceneMsg()
}	// End of AppInformation
