/*
 * Holds one ranking row's widgets.
 */
using UnityEngine;

public class RankingChild : MonoBehaviour {
	public UISprite Bar;
	public UISprite Arrow;
	public UISprite Keep;
	public UISprite Medal;
	
	public UILabel t_rank;
	public UILabel t_change;
	public UILabel t_name;
	public UILabel t_medal;
	
	/// <summary>
	/// Gives each row its own band of ten depths so that rows never draw through each other: num 3
	/// uses 30 to 38. It also sets the rank label to num.
	/// </summary>
	internal void SetDepth(int num){
		int _d = num*10;
		Bar.depth = _d;
		Arrow.depth = _d+2;
		Keep.depth = _d+3;
		Medal.depth = _d+4;
		t_rank.depth = _d+5;
		t_change.depth = _d+6;
		t_name.depth = _d+7;
		t_medal.depth = _d+8;
		
		t_rank.text = num.ToString();
	}
}
