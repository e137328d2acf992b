/*
 * Holds the two 100-slot ranking arrays and the row type they contain.
 */
using UnityEngine;

[System.Serializable]
public class RankingBoardInfo{
	/// <summary>
	/// ranks takes the server array given to Ranking.SetInfo; localData is rebuilt from
	/// PlayerPrefs.
	/// </summary>
	public RankingBoardItem[] ranks = new RankingBoardItem[100];
	public RankingBoardItem[] localData = new RankingBoardItem[100];
}

[System.Serializable]
public class RankingBoardItem{
	/// <summary>
	/// Stored rank change: positive for a rise, negative for a drop, 0 for no change.
	/// </summary>
	public int offset;
	/// <summary>
	/// Empty-string defaults let an empty userid mark an unused slot.
	/// </summary>
	public string userid = string.Empty;
	public string score = string.Empty;
	public string nickname = string.Empty;
	
	public RankingBoardItem(){}
	
	public RankingBoardItem(string _user,string _score,string _nick,int _offset){
		userid = _user;
		score = _score;
		nickname = _nick;
		offset = _offset;
	}
	
}
