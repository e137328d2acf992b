/*
 * Keeps the four player seats and applies match commands to them: SetPlayerInfo fills a seat and
 * spawns its robot, and PlayerMove, Hit, Kill and PlayerRespawn act on the seat named by a parsed
 * index. Handlers ignore out-of-range indexes and unused seats and destroy the robot of a seat
 * flagged as left. Hits and kills re-sort the scoreboard through SetRank, which ranks gameList as
 * built by SetInfoPos.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

// 玩家訊息集結點
public class Game_Players : MonoBehaviour {
	public UILabel info;				// 玩家資訊顯示
	public bool showLocal;				// 顯示本機玩家
		internal GameManager manager;
	/// <summary>
	/// Empty until SetInfoPos runs, so SetRank sorts nothing before then.
	/// </summary>
	internal List<GamePlayerInfos> gameList = new List<GamePlayerInfos>();	// 參戰玩家列表
	public GamePlayerInfos[] player = new GamePlayerInfos[4];				// 玩家訊息控制
	public TweenAlpha[] bloodEffe = new TweenAlpha[4];		// 流血效果元件
	public Color[] killCol = new Color[4];					// 擊殺顯示用顏色設置
	
	// 設置玩家資訊
	internal void SetPlayerInfo(string[] cmd, bool local) {
		int id = int.Parse(cmd[0]);
		if(!IsPlayerIndex(id)) {
			return;
		}
		player[id].SetInfos(cmd[1], int.Parse(cmd[2]), int.Parse(cmd[3]), int.Parse(cmd[4]), int.Parse(cmd[5]), local, showLocal);
		if(local) {
			manager.playerID = id;
		}
		int type = int.Parse(cmd[5]);
		// Set robot here.
		if(local) {
			if(type == 1) {
				player[id].gameRobot = Instantiate(Resources.Load("Bot/Bot_88")) as GameObject;
			} else {
				player[id].gameRobot = Instantiate(Resources.Load("Bot/Bot_99")) as GameObject;
			}
			player[id].gameRobot.SendMessage("SetID", id, SendMessageOptions.DontRequireReceiver);
			manager.ui.UIs[id].SetVisible(true);
			manager.localRobot = player[id].gameRobot.transform;
		} else {
			if(type == 1) {
				player[id].gameRobot = Instantiate(Resources.Load("Bot/Remote_88")) as GameObject;
			} else {
				player[id].gameRobot = Instantiate(Resources.Load("Bot/Remote_99")) as GameObject;
			}
		}
		player[id].gameRobot.transform.position = manager.respawns[id].position;
		manager.ui.SetUIInfos(id, cmd[1], player[id].gameRobot.transform);
	}
	
	// 設置玩家資訊顯示位置
	internal void SetInfoPos() {
		for(int i=0; i<4; i++) {
			if(player[i].onUsed) {
				gameList.Add(player[i]);
			}
		}
		int maxPlayer = gameList.Count;
		bool plus = false;
		for(int i=0; i<maxPlayer; i++) {
			gameList[i].SetRank (maxPlayer);
			if(gameList[i].isLocal) {
				string m = string.Format("{0}    KILL-00   DEAD-00", gameList[i].GetRank());
				info.text = m;
				info.gameObject.SetActive(true);
				if(!showLocal) {
					plus = true;
					continue;
				}
			}
			if(plus) {
				gameList[i].obj.transform.localPosition = new Vector3(395f, 144f - 72f * (i-1), 0f);
			} else {
				gameList[i].obj.transform.localPosition = new Vector3(395f, 144f - 72f * i, 0f);
			}
		}
	}
	
	// 收到玩家過來的移動訊息
	internal void PlayerMove(string[] cmd) {
		int id = int.Parse(cmd[0]);
		if(!IsPlayerIndex(id)) {
			return;
		}
		if(!player[id].onUsed || player[id].gameRobot == null || player[id].isLocal) {
			return;
		}
		if(player[id].leave) {
			if(player[id].gameRobot != null) {
				Destroy(player[id].gameRobot);
			}
			return;
		}
		CharController_Remote controlRemote = player[id].gameRobot.GetComponent<CharController_Remote>();
		if(controlRemote == null) {
			return;
		}
		Vector3 p = new Vector3(float.Parse(cmd[1]), float.Parse(cmd[2]), float.Parse(cmd[3]));
		Vector3 vec = new Vector3(float.Parse(cmd[4]), float.Parse(cmd[5]), float.Parse(cmd[6]));
		float speed = float.Parse(cmd[7]);
		float delay = float.Parse(cmd[8]);
		controlRemote.SetMovement(p, vec, speed, delay, manager.agcc.ag.GetDelayMilliseconds()*0.5f);
	}
	
	// 砲彈擊中玩家
	internal void Hit(string[] cmd) {
		int damage = int.Parse(cmd[0]);
		int target = int.Parse(cmd[1]);
		if(!IsPlayerIndex(target)) {
			return;
		}
		if(!player[target].onUsed) {
			return;
		}
		if(player[target].leave) {
			if(player[target].gameRobot != null) {
				Destroy(player[target].gameRobot);
			}
			return;
		}
		lock(player){
			player[target].AddDemage(damage);
			SetRank();
		}
		if(player[target].isLocal) {
			SetMainBarEnergy(player[target].energy / 1000f);
			ShowBloodEffect();
		}
		manager.ui.AddDemage(target, damage, player[target].spr_energy.transform.localScale);
	}
	
	// 玩家擊殺效果
	internal void Kill(string[] cmd) {
		int shotID = int.Parse(cmd[0]);
		int target = int.Parse(cmd[1]);
		if(!IsPlayerIndex(shotID) || !IsPlayerIndex(target)) {
			return;
		}
		if(!player[shotID].onUsed || !player[target].onUsed) {
			return;
		}
		if(player[shotID].leave) {
			if(player[shotID].gameRobot != null) {
				Destroy(player[shotID].gameRobot);
			}
			return;
		}
		if(player[target].leave) {
			if(player[target].gameRobot != null) {
				Destroy(player[target].gameRobot);
			}
			return;
		}
		lock(player){
			if(player[target].isLocal) {
				ShowBloodEffect();
				manager.StartCoroutine("PlayerDead", target);
				SetMainBarEnergy(0f);
			} else {
				player[target].gameRobot.SendMessage("SetDead", true);
			}
			player[shotID].AddKill();
			player[target].AddDead();
			SetRank();
			if(player[shotID].isLocal) {
				// The local shooter's kill count picks the sound: 1 firstKill through 7
				// septupleKill, 8 or more godLike.
				switch(player[shotID].kill){
				case 0:
					break;
				case 1:
					manager.agcc.effe.PlaySE(SEType.firstKill);
					break;
				case 2:
					manager.agcc.effe.PlaySE(SEType.doubleKill);
					break;
				case 3:
					manager.agcc.effe.PlaySE(SEType.tripleKill);
					break;
				case 4:
					manager.agcc.effe.PlaySE(SEType.quadrupleKill);
					break;
				case 5:
					manager.agcc.effe.PlaySE(SEType.quintupleKill);
					break;
				case 6:
					manager.agcc.effe.PlaySE(SEType.sextupleKill);
					break;
				case 7:
					manager.agcc.effe.PlaySE(SEType.septupleKill);
					break;
				default:
					manager.agcc.effe.PlaySE(SEType.godLike);
					break;
				}
			}
			KillInfo ki = new KillInfo(player[shotID].nickName, player[target].nickName, killCol[shotID], killCol[target]);
			manager.kill.StartCoroutine("ShowInfo", ki);
		}
		manager.ui.UIs[target].Dead();
	}
	
	// 玩家重生
	internal void PlayerRespawn(int id) {
		if(!IsPlayerIndex(id)) {
			return;
		}
		StartCoroutine("RespawnEffect", id);
		if(id != manager.playerID) {
			if(player[id].leave) {
				if(player[id].gameRobot != null) {
					Destroy(player[id].gameRobot);
				}
				return;
			}
			player[id].gameRobot.SendMessage("SetRespawn", manager.respawns[id].position);
		}
		if(id == manager.playerID) {
			if(manager.state == GameState.Play) {
				manager.canControll = true;
				SetMainBarEnergy(1f);
			}
		}
		player[id].gameRobot.transform.position = manager.respawns[id].position;
		player[id].gameRobot.SendMessage("SetDead", false);
		manager.ui.UIs[id].Respawn();
	}
	// 玩家重生特效
	private IEnumerator RespawnEffect(int id) {
		manager.respawnEffects[id].SetActive(true);
		yield return new WaitForSeconds(0.5f);
		manager.respawnEffects[id].SetActive(false);
	}
	
	// 排位
	private void SetRank() {
		try{
			int maxPlayer = gameList.Count;
			List<GamePlayerInfos> rankList = new List<GamePlayerInfos>();
			for(int i=0; i<maxPlayer; i++){
				if(gameList[i].leave) {
					continue;
				}
				// Insert before the first player it ranks above, else at the end
				for(int j=0; j<=rankList.Count; j++){
					if(j == rankList.Count) {
						rankList.Add(gameList[i]);
						break;
					} else if(gameList[i].kill > rankList[j].kill) {
						rankList.Insert(j, gameList[i]);
						break;
					} else if(gameList[i].kill == rankList[j].kill) {
						if(gameList[i].dead < rankList[j].dead) {
							rankList.Insert(j, gameList[i]);
							break;
						} else if(gameList[i].dead == rankList[j].dead) {
							if(gameList[i].energy >= rankList[j].energy) {
								rankList.Insert(j, gameList[i]);
								break;
							}
						}
					}
				}
			}
			// Leave players go to the very end
			foreach(GamePlayerInfos g in gameList){
				if(g.leave) {
					rankList.Add(g);
				}
			}
			// Set Ranking
			for(int i=0; i<rankList.Count; i++){
				if(i == 0) {
					rankList[0].SetRank(1);
				} else {
					if(rankList[i].kill == rankList[i-1].kill && rankList[i].dead == rankList[i-1].dead && rankList[i].energy == rankList[i-1].energy && !rankList[i].leave) {
						rankList[i].SetRank(rankList[i-1].rank);
					} else {
						rankList[i].SetRank(i+1);
					}
				}
			}
			if(rankList.Count != maxPlayer) {
				Debug.LogWarning("@@@@@ rankList.Count != playerNum RankList: "+ rankList.Count +" PlayerNum: "+ maxPlayer);
			}
			// Show Ranking Rusult
			bool plus = false;
			for(int i=0; i<rankList.Count; i++){
				if(rankList[i].isLocal) {
					string m = string.Format("{0}    KILL-{1}    DEAD-{2}", rankList[i].GetRank(), rankList[i].kill.ToString().PadLeft(2, '0'), rankList[i].dead.ToString().PadLeft(2, '0'));
					info.text = m;
					if(!showLocal) {
						plus = true;
						continue;
					}
				}
				if(plus) {
					rankList[i].obj.transform.localPosition = new Vector3(395f, 144f - 72f * (i-1), 0f);
				} else {
					rankList[i].obj.transform.localPosition = new Vector3(395f, 144f - 72f * i, 0f);
				}
			}
		} catch(System.Exception e) {
			Debug.LogWarning("SetRankException\r\n"+ e.ToString());
		}
	}
	
	// 遊戲重置
	internal void Reset() {
		for(int i=0; i<4; i++) {
			player[i].Reset();
		}
		gameList = new List<GamePlayerInfos>();	// 參戰玩家列表
		manager.playerID = 0;
	}
	
	// 設置遊戲頭主能量條
	internal void SetMainBarEnergy(float rate) {
		// Rate 1 gives offset 0 and rate 0 gives −317, so 0.5 gives −158.5.
		manager.agcc.bar.energy.clipOffset = new Vector2(-317f + 317f * rate, 0f);
	}
	// 玩家編號是否在範圍內
	private bool IsPlayerIndex(int id) {
		return id >= 0 && id < player.Length;
	}
	// 設置流血效果
	private void ShowBloodEffect () {
		for(int i=0; i<4; i++){
			bloodEffe[i].ResetToBeginning();
			bloodEffe[i].PlayForward();
		}
	}

}
