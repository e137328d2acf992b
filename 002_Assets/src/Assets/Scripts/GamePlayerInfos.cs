/*
 * One scoreboard seat: its labels, energy sprite and robot, plus kill, death, energy and rank
 * values that Game_Players updates and ranks.
 */
using UnityEngine;

[System.Serializable]
public class GamePlayerInfos {
	public GameObject obj;			// 這項資料的GameObject
	public UILabel lb_name;			// 文字 - 暱稱
	public UILabel lb_kill;			// 文字 - 擊殺
	public UILabel lb_dead;			// 文字 - 死亡
	public UILabel lb_rank;			// 文字 - 名次
	public UISprite spr_energy;		// 機械人能量球
	public GameObject gameRobot;	// 遊戲機械人
		
	internal int kill;				// 擊殺
	internal int dead;				// 死亡
	internal int poid;				// 唯一ID
	internal int gold;				// 幸運金幣
	internal int medal;				// 幸運勳章
	internal int robot;				// 機械人選擇(0,1)
	internal string nickName = string.Empty;	// 暱稱
	internal int energy = 1000;		// 能量
	internal bool onUsed;			// 使用中
	internal bool leave;			// 已離開
	internal bool isLocal;			// 本機玩家
	internal int rank;				// 排名
	
	// 設置資訊
	internal void SetInfos (string _name, int _poid, int _gold, int _medal, int _robot, bool local, bool showLocal) {
		onUsed = true;
		lb_name.text = nickName = _name;
		gold = _gold;
		medal = _medal;
		robot = _robot;
		poid = _poid;
		isLocal = local;
		if(!showLocal) {
			obj.SetActive(!isLocal);
		} else {
			obj.SetActive(true);
		}
	}
	
	// 增加擊殺
	internal void AddKill() {
		kill++;
		lb_kill.text = kill.ToString();
	}
	
	// 增加死亡
	internal void AddDead() {
		// A death also refills energy to 1000 and the bar to full.
		dead++;
		lb_dead.text = dead.ToString();
		energy = 1000;
		spr_energy.transform.localScale = Vector3.one;
	}
	
	// 增加傷害
	internal void AddDemage (int demage) {
		// Energy is clamped to 0–1000 and the bar's x scale follows it: 250 damage from full
		// leaves 750 and scale 0.75. Negative damage heals up to the cap.
		energy -= demage;
		energy = Mathf.Clamp(energy, 0, 1000);
		spr_energy.transform.localScale = new Vector3(energy/1000f, 1f, 1f);
	}
	
	// 設置名次
	internal void SetRank (int _rank) {
		rank = _rank;
		lb_rank.text = GetRank();
	}
	// 取得名次字串
	internal string GetRank () {
		// Ranks 1–4 give ordinal text; any other value gives an empty string.
		switch(rank) {
		case 1:
			return "1st";
		case 2:
			return "2nd";
		case 3:
			return "3rd";
		case 4:
			return "4th";
		default:
			return string.Empty;
		}
	}
	
	// 資料重置
	internal void Reset () {
		nickName = string.Empty;
		energy = 1000;
		kill = 0;
		dead = 0;
		poid = 0;
		gold = 0;
		medal = 0;
		robot = 0;
		onUsed = false;
		isLocal = false;
		leave = false;
		rank = 0;
		lb_name.text = string.Empty;
		lb_kill.text = "0";
		lb_dead.text = "0";
		// The label shows 4th while rank itself is reset to 0.
		lb_rank.text = "4th";
		spr_energy.transform.localScale = Vector3.one;
	}
}
