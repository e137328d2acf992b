/*
 * Match clock: GameManager starts it, lowers remainingTime each frame and calls CalculateTime;
 * StopTimer shows zero in the reset colour.
 */
using UnityEngine;

[System.Serializable]
public class GameTimer {
	public UILabel timer;						// 計時器Label元件
	public TweenColor tweenCol;					// 變色用效果元件
	public Color green;							// 重置色彩
	internal bool runTimer;						// 作動中
	internal float remainingTime = 30f;			// 剩餘時間
	internal float _timer;						// 暫用timer
	internal int sec;							// 秒數
	internal float ms;							// 小數秒處理
	
	// 開始計時器
	internal void StartTimer(float t) {
		this.timer.gameObject.SetActive(true);
		this.remainingTime = t;
		this.runTimer = true;
	}
	// 結束計時器
	internal void StopTimer() {
		this.tweenCol.enabled = false;
		this.timer.color = green;
		this.runTimer = false;
		this.timer.text = "0\"000";
	}
	// 計算數字並顯示
	internal void CalculateTime() {
		_timer = remainingTime;
		sec = Mathf.FloorToInt(_timer);
		ms = _timer - (float)sec;
		// Seconds padded to three digits, then three digits taken from the fraction's string form:
		// 12.345 shows 012"345, and 12.5 shows 012"500.
		string newTime = string.Format("{0}\"{1}", sec.ToString().PadLeft(3, '0'), ms.ToString().PadRight(5, '0').Substring(2,3).PadLeft(3, '0'));
		this.timer.text = newTime;
	}
}
