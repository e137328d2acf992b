using UnityEngine;

/// <summary>
/// Serializable, so Unity can show and store these values in the Inspector. It holds data only.
/// </summary>
[System.Serializable]
public class Communication {
	public string connectCode = string.Empty;			// 本機內部通訊金鑰
	public LoginState loginState;						// 目前登入狀態
	public int dp_poid;									// 登入ID記錄
	public int ag_poid;									// 登入ID記錄
	public int itemID;									// 選購道具記錄
	public int dailyGift;								// 每日獎勵確認
	public int eventGift;								// 活動獎勵確認
	public bool relogin;								// 重登記錄
}
