/*
 * Fills a ranking board of up to 100 rows, either from server data or from the copy saved in
 * PlayerPrefs, and then opens it. Both paths load the saved list through LocalDataCheck. SetInfo
 * compares each server row with that saved list to show how far the row moved, and saves the new
 * list only when a full 100 rows arrived. Both paths show the time left until the next midnight
 * starting a Sunday, measured from a server time, and then start Show.
 */
using UnityEngine;
using System.Collections;
using System;

public class Ranking : MonoBehaviour {
	public RankingBoardInfo rankInfo;
	public UILabel nextUpdateTime;
	public GameObject drager;
	public TweenScale scale;
	/// <summary>
	/// One row widget per rank; both fill methods index it from 0 to 99.
	/// </summary>
	public RankingChild[] child = new RankingChild[100];
	
	private AGCC agcc;
	
	void Start(){
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}
	
	IEnumerator Show(){
		agcc.effe.Loading(false);
		scale.PlayForward();
		agcc.effe.PlaySE(SEType.winOpen);
		yield return new WaitForSeconds(scale.duration);
		drager.SetActive(true);
	}
	
	IEnumerator Close(){
		agcc.effe.PlaySE(SEType.winClose);
		drager.SetActive(false);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		agcc.bar.lockOpration = false;
		Destroy(gameObject);
	}
	
	void ButtonClickByName(string _name){
	   agcc.effe.PlaySE(SEType.button);
	   StartCoroutine("Close");
	}
	
	/// <summary>
	/// info is indexed for every i up to 100, even for rows past len that are hidden.
	/// </summary>
	internal void SetInfo(RankingBoardItem[] info,int len){
		// Loads the previous list before any of it is overwritten, so each offset compares against
		// the last saved board.
		LocalDataCheck();
		rankInfo.ranks = info;
		//compared offset
		for(int i=1;i<=100;i++){
			// A user absent from the saved list gets 101 - i, so a new entry at rank 40 shows a
			// rise of 61.
			int offset = 100-i+1;
			for(int j=1;j<=100;j++){
				if(info[i-1].userid==rankInfo.localData[j-1].userid){
					// Positive means the user moved up: saved at 5 and now at 3 gives 2. Saved at
					// 3 and now at 5 gives -2.
					offset = j-i;
					break;
				}
			}
			
			if(i<=len){
				child[i-1].t_name.text = info[i-1].nickname;
				child[i-1].t_medal.text = info[i-1].score;
				
				// An offset of 0 shows the keep mark; any other offset shows the arrow and its
				// size.
				child[i-1].Keep.gameObject.SetActive(offset==0);
				child[i-1].Arrow.gameObject.SetActive(offset!=0);
				child[i-1].t_change.gameObject.SetActive(offset!=0);
				if(offset!=0){
					// Only a drop changes the arrow sprite to "down"; a rise keeps whatever sprite
					// the arrow already has.
					if(offset<0){
						child[i-1].Arrow.spriteName = "down";
						child[i-1].Arrow.MakePixelPerfect();
					}
					child[i-1].t_change.text =  Mathf.Abs(offset).ToString();
				}
			}else{
				child[i-1].gameObject.SetActive(false);
			}

			//save local data;
			if(len<100) continue;
			// Keys use the 1-based rank padded to 3 digits, e.g. "rankName007". Later rows compare
			// against the in-memory localData, so writing here does not affect them.
			PlayerPrefs.SetString("rankName"+i.ToString().PadLeft(3,'0'),info[i-1].userid);
			PlayerPrefs.SetString("rankScore"+i.ToString().PadLeft(3,'0'),info[i-1].score);
			PlayerPrefs.SetString("rankNick"+i.ToString().PadLeft(3,'0'),info[i-1].nickname);
			PlayerPrefs.SetInt("rankOffset"+i.ToString().PadLeft(3,'0'),offset);
		}
		
		//save time stamp
		if(len>=100) PlayerPrefs.SetString("xbot_ranktime",System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
		// Saved for every call, so SetLocalInfo can later compute the countdown from this server
		// time.
		PlayerPrefs.SetString("rankUpdateTime",NorvefenSystem.ServerTimeOfLastApiCall());
		DateTime _serverTime = System.Convert.ToDateTime(NorvefenSystem.ServerTimeOfLastApiCall());
		// Adding 7 minus the weekday index, then taking the date, gives the next Sunday at
		// midnight; a Sunday gives the Sunday a week later.
		DateTime _sun = _serverTime.AddDays(1-((int)_serverTime.DayOfWeek)+6).Date;
		// From a Wednesday at 15:30 this is 3 days 8 hours 30 minutes, shown as "3Day 8Hr 30Min".
		TimeSpan ts = new TimeSpan(_sun.Ticks-_serverTime.Ticks);
		nextUpdateTime.text = string.Format("{0}Day {1}Hr {2}Min",ts.Days,ts.Hours,ts.Minutes);
		StartCoroutine("Show");
	}

	/// <summary>
	/// Shows the saved board without server data. The first row with an empty userid, and every row
	/// after it, is hidden, since the flag never resets.
	/// </summary>
	internal void SetLocalInfo(){
		Debug.Log("SetLocalInfo");
		LocalDataCheck();
		bool flag = false;
		for(int i = 0;i<100;i++){
			if(rankInfo.localData[i].userid==string.Empty&&!flag){
				flag = true;
			}
			
			if(!flag){
				int offset = rankInfo.localData[i].offset;
				child[i].t_name.text = rankInfo.localData[i].nickname;
				child[i].t_medal.text = rankInfo.localData[i].score;
				
				child[i].Keep.gameObject.SetActive(offset==0);
				child[i].Arrow.gameObject.SetActive(offset!=0);
				child[i].t_change.gameObject.SetActive(offset!=0);
				if(offset!=0){
					if(offset<0){
						child[i].Arrow.spriteName = "down";
						child[i].Arrow.MakePixelPerfect();
					}
					child[i].t_change.text =  Mathf.Abs(offset).ToString();
				}
			}else{
				child[i].gameObject.SetActive(false);
			}
		}
		
		// Needs a "rankUpdateTime" that a previous SetInfo stored as a parseable date string.
		DateTime _serverTime = System.Convert.ToDateTime(PlayerPrefs.GetString("rankUpdateTime"));
		DateTime _sun = _serverTime.AddDays(1-((int)_serverTime.DayOfWeek)+6).Date;
		TimeSpan ts = new TimeSpan(_sun.Ticks-_serverTime.Ticks);
		nextUpdateTime.text = string.Format("{0}Day {1}Hr {2}Min",ts.Days,ts.Hours,ts.Minutes);
		StartCoroutine("Show");
	}
	
	/// <summary>
	/// Creates empty defaults for any missing key of ranks 1 to 100 and then loads all 100 into
	/// localData. Empty userids mark the unused slots that SetLocalInfo stops at.
	/// </summary>
	void LocalDataCheck(){
		for(int i=1;i<=100;i++){
			if(!PlayerPrefs.HasKey("rankName"+i.ToString().PadLeft(3,'0'))){
				PlayerPrefs.SetString("rankName"+i.ToString().PadLeft(3,'0'),string.Empty);
			}
			if(!PlayerPrefs.HasKey("rankScore"+i.ToString().PadLeft(3,'0'))){
				PlayerPrefs.SetString("rankScore"+i.ToString().PadLeft(3,'0'),string.Empty);
			}
			if(!PlayerPrefs.HasKey("rankNick"+i.ToString().PadLeft(3,'0'))){
				PlayerPrefs.SetString("rankNick"+i.ToString().PadLeft(3,'0'),string.Empty);
			}
			
			if(!PlayerPrefs.HasKey("rankOffset"+i.ToString().PadLeft(3,'0'))){
				PlayerPrefs.SetInt("rankOffset"+i.ToString().PadLeft(3,'0'),0);
			}
			
			rankInfo.localData[i-1] = new RankingBoardItem(
				PlayerPrefs.GetString("rankName"+i.ToString().PadLeft(3,'0')),
				PlayerPrefs.GetString("rankScore"+i.ToString().PadLeft(3,'0')),
				PlayerPrefs.GetString("rankNick"+i.ToString().PadLeft(3,'0')),
				PlayerPrefs.GetInt("rankOffset"+i.ToString().PadLeft(3,'0'))
				);
		}
	}
}
