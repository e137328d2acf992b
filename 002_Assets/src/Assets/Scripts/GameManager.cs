/*
 * Runs one match on the client. Awake links the sibling player, kill and UI components and hands
 * itself to the AGCC found in the scene. Update counts the timer down and, during play, shows or
 * hides other players' UI by their distance from the local robot. Coroutines drive the 3-2-1
 * start, the time-up ending and the local respawn countdown, all sharing the Ready overlay.
 * Bullets come from a pooled list: Shot takes the first entry, AddBullet puts one back, and both
 * lock the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

// Game 運算程式
public class GameManager : MonoBehaviour {
	// UI核心
	public GameState state;		// 遊戲狀態控制符號
	internal AGCC agcc;			// AG集結點
	internal Game_Players players;	// 玩家訊息集結點
	internal KillSystem kill;		// 擊殺訊息系統
	internal PlayerUIs ui;			// 玩家UI集結點
	public Ready ready;				// 遊戲開始UI集結
		public bool canControll;	// 能否使用控制面板
			/// <summary>
			/// Local player's seat index, set by Game_Players.SetPlayerInfo.
			/// </summary>
			internal int playerID;
	// UI確認用
	public UICheck check = new UICheck();		// 畫面外UI確認區設定
		internal Transform localRobot;	// 本機機械人
		
	// 各別元件管理區
	public Transform bullets;					// 子彈停放區
	/// <summary>
	/// Pool of inactive bullets; index 0 is taken first and returns are appended, so it behaves as
	/// a queue.
	/// </summary>
	public List<Bullet> bullet_ready;	// 子彈模板記錄集合
	public Transform[] respawns = new Transform[4];	// 重生位置母體
	public GameObject[] respawnEffects = new GameObject[4];
	public ParticleSystem[] hitEffe;
	public GameTimer timer = new GameTimer();	// 計時器元件

	// Use this for initialization
	void Awake () {
		// 初始化管理區
		players	= GetComponent<Game_Players>();
		// Game_Players reaches the UI, respawn points and AGCC through this back-reference.
		players.manager = this;
		kill = GetComponent<KillSystem>();
		ui = GetComponent<PlayerUIs>( );
		foreach(Bullet b in bullet_ready){
			if(b != null){
				b.manager = this;
			}
		}
		// 取得仲介員元件
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		// Without an AGCC, EnterGameScene is skipped; BulletHit is the only method here that
		// checks agcc for null.
		if(agcc == null) {	// 非遊戲測試區
			return;
		}
		// 在AG內加入遊戲場景訊息
		agcc.EnterGameScene(this);
	}
	// Update is called once per frame
	void Update () {
		// 遊戲計時
		if(timer.runTimer) {
			// Counts down by frame time; the first frame at or below zero calls StopTimer, which
			// clears runTimer.
			if(timer.remainingTime > 0f){
				timer.remainingTime -= Time.deltaTime;
				timer.CalculateTime();
			} else {
				timer.StopTimer();
			}
		}
		// The timer above runs in any state; the visibility check runs only in Play.
		if(state != GameState.Play){
			return;
		}
		UIVisiblleCheck();
	}
	
	// 計時器控制
	internal void SetTimer(float t) {
		timer.StartTimer(t);
		// Started by name so GameOver can stop it. It fires 40 s before the end: t = 100 waits 60
		// s, and t ≤ 40 runs at once.
		StartCoroutine("TimerEffect", t - 40f);
	}
	private IEnumerator TimerEffect(float t) {
		if(t > 0f) {
			yield return new WaitForSeconds(t);
		}
		agcc.effe.PlayBGM(BGMType.game2);
		timer.tweenCol.PlayForward();
	}
	
	// 判斷身邊物件及UI顯示
	private void UIVisiblleCheck () {
		if(!canControll) {	// 不是進行中
			return;
		}
		for(int i=0; i<4; i++) {
			// Skips empty seats, the local seat and players who left.
			if(!players.player[i].onUsed || this.playerID == i || players.player[i].leave){	// 沒有使用
				continue;
			}
			// UI顯示判斷
			// < 左區域
			if(this.localRobot.position.x > players.player[i].gameRobot.transform.position.x) {	// 在左區域
				if(Mathf.Abs(this.localRobot.position.x - players.player[i].gameRobot.transform.position.x) > this.check.XLeft) {
					if(this.ui.UIs[i].inVisible) {
						this.ui.UIs[i].SetVisible(false);
					}
					continue;	// 顯示判斷完結
				}
			}
			// > 右區域
			if(this.localRobot.position.x < players.player[i].gameRobot.transform.position.x) {	// 在右區域
				if(Mathf.Abs(this.localRobot.position.x - players.player[i].gameRobot.transform.position.x) > this.check.XRight) {
					if(this.ui.UIs[i].inVisible) {
						this.ui.UIs[i].SetVisible(false);
					}
					continue;	// 顯示判斷完結
				}
			}
			// ^ 上區域
			if(this.localRobot.position.z < players.player[i].gameRobot.transform.position.z) {	// 在上區域
				if(Mathf.Abs(this.localRobot.position.z - players.player[i].gameRobot.transform.position.z) > this.check.YTop) {
					if(this.ui.UIs[i].inVisible) {
						this.ui.UIs[i].SetVisible(false);
					}
					continue;	// 顯示判斷完結
				}
			}
			// v 下區域
			if(this.localRobot.position.z > players.player[i].gameRobot.transform.position.z) {	// 在下區域
				if(Mathf.Abs(this.localRobot.position.z - players.player[i].gameRobot.transform.position.z) > this.check.YBottom) {
					if(this.ui.UIs[i].inVisible) {
						this.ui.UIs[i].SetVisible(false);
					}
					continue;	// 顯示判斷完結
				}
			}
			// 在區域內
			if(!this.ui.UIs[i].inVisible) {
				this.ui.UIs[i].inVisible = true;
				this.ui.UIs[i].SetVisible(true);
			}
		}	// End of for loop
	}	// End of method
	
	// 遊戲啟動前待機 (3秒待機 啟動 3 2 1 GO)
	internal IEnumerator Ready_3sec() {
		agcc.effe.match.GetComponent<TweenAlpha>().PlayReverse();
		agcc.effe.translator.OpenEffect();
		yield return new WaitForSeconds(1f);	// Matching effect wait for 1 sec.
		Destroy(agcc.effe.match.gameObject);
		Destroy(agcc.effe.translator.gameObject);
		Resources.UnloadUnusedAssets();
		agcc.bar.mainbar.GetComponent<UIPanel>().depth = 0;

		ready.obj.SetActive(true);
		ui.SetJoystick();

		agcc.effe.PlayBGM(BGMType.game1);
		agcc.effe.PlaySE(SEType.num3);
		this.ready.text.spriteName = "3";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		yield return new WaitForSeconds(1f);
		agcc.effe.PlaySE(SEType.num2);
		this.ready.text.spriteName = "2";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		yield return new WaitForSeconds(1f);
		agcc.effe.PlaySE(SEType.num1);
		this.ready.text.spriteName = "1";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		yield return new WaitForSeconds(1f);
		agcc.effe.PlaySE(SEType.fight);
		this.ready.text.spriteName = "fight";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		this.state = GameState.Play;
		this.canControll = true;
		yield return new WaitForSeconds(1f);
		// A time-up in this last second leaves the overlay for GameOver's message.
		if(this.state != GameState.GameOver) {
			ready.obj.SetActive(false);
		}
		// Robots of players who left before the start are removed here.
		foreach(GamePlayerInfos p in players.player){
			if(p.leave) {
				if(p.gameRobot != null) {
					Destroy(p.gameRobot);
				}
			}
		}
	}
	// 遊戲結束動作 (TimeUP, 顯示訊息、關閉能操控UI)
	internal IEnumerator GameOver() {
		StopCoroutine("TimerEffect");
		StopCoroutine("PlayerDead");
		state = GameState.GameOver;
		this.canControll = false;
		this.ready.obj.SetActive(true);
		this.ready.text.spriteName = "timeup";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		this.timer.runTimer = false;
		this.timer.StopTimer();
		this.timer.timer.gameObject.SetActive(false);
		this.players.info.gameObject.SetActive(true);
		foreach(PlayerUI u in this.ui.UIs) {
			u.SetVisible(false);
		}
		yield return new WaitForSeconds(3f);
		this.ui.joystick.obj.SetActive(false);
		this.ready.obj.SetActive(false);
		foreach(GamePlayerInfos info in players.player) {
			info.obj.SetActive(false);
			if(info.gameRobot != null) {
				Destroy(info.gameRobot, 1f);
			}
		}
		this.players.info.gameObject.SetActive(false);
		this.players.SetMainBarEnergy(1f);
	}

	// 接收射擊訊息
	internal void PlayerFire(string[] cmd) {
		int id = int.Parse(cmd[0]);
		if(id < 0 || id >= players.player.Length) {
			return;
		}
		if(id == playerID) {
			return;
		}
		// instance bullet here----------------
		if(!players.player[id].onUsed || players.player[id].isLocal || players.player[id].gameRobot == null) {
			return;
		}
		// A player flagged as left loses its robot instead of firing.
		if(players.player[id].leave) {
			if(players.player[id].gameRobot != null) {
				Destroy(players.player[id].gameRobot);
			}
			return;
		}
		Vector3 pos = new Vector3(float.Parse(cmd[2]), float.Parse(cmd[3]), float.Parse(cmd[4]));
		float ang = float.Parse(cmd[5]);
		Shot(id, pos, ang);
		if(players.player[id].gameRobot != null) {
			players.player[id].gameRobot.SendMessage("SetShot", ang);
		}
	}
	
	// 射擊動作 (新生Prefab) for local-------------------------------
	internal void Shot(Transform gun, int id) {
		lock(bullet_ready){
			if(bullet_ready.Count == 0){
				return;
			}
			Bullet b = bullet_ready[0];
			bullet_ready.RemoveAt(0);
			b.StopCoroutine("AutoRecycle");
			b.shotID = id;
			GameObject _bullet = b.gameObject;
			_bullet.transform.parent = null;
			_bullet.transform.position = gun.position;
			_bullet.transform.rotation = gun.rotation;
			_bullet.gameObject.SetActive(true);
			_bullet.collider.enabled = true;
			b.StartCoroutine("AutoRecycle");
		}
	}
	// 射擊動作 (新生Prefab) for others   by remote player-------------------------------
	private void Shot (int id, Vector3 pos, float angle) {
		lock(bullet_ready){
			if(bullet_ready.Count == 0){
				return;
			}
			Bullet b = bullet_ready[0];
			bullet_ready.RemoveAt(0);
			b.StopCoroutine("AutoRecycle");
			b.shotID = id;
			GameObject _bullet = b.gameObject;
			_bullet.transform.parent = null;
			_bullet.transform.position = pos;
			_bullet.transform.eulerAngles = Vector3.up * angle;
			_bullet.gameObject.SetActive(true);
			_bullet.collider.enabled = true;
			b.StartCoroutine("AutoRecycle");
		}
	}
	/// <summary>
	/// Parks the bullet inactive at the holder's origin with its collider off, at the end of the
	/// pool.
	/// </summary>
	internal void AddBullet (Bullet b) {
		lock(bullet_ready){
			bullet_ready.Add(b);
			b.collider.enabled = false;
			b.transform.parent = bullets;
			b.transform.localPosition = Vector3.zero;
			b.gameObject.SetActive(false);
		}
	}

	// 玩家重生待機 (死亡動畫 > 3秒待機 啟動 3 2 1 GO)
	internal IEnumerator PlayerDead(int id) {
		this.canControll = false;
		this.players.player[id].gameRobot.SendMessage("SetDead", true);
		yield return new WaitForSeconds(2f);
		ready.obj.SetActive(true);
		this.ready.text.spriteName = "3";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		yield return new WaitForSeconds(1f);
		this.ready.text.spriteName = "2";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		yield return new WaitForSeconds(1f);
		this.ready.text.spriteName = "1";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		yield return new WaitForSeconds(1f);
		// 檢查遊戲狀態Play is true(忘記為什麼要檢查...有可能時間到...[已明瞭這個狀況在遊戲結束用的Time Stop解決])
		if(state != GameState.Play) {
			yield break;
		}
		this.ready.text.spriteName = "go";
		this.ready.text.MakePixelPerfect();
		this.ready.block.ResetToBeginning();
		this.ready.block.PlayForward();
		// Sends playerID rather than id; Game_Players starts this only for the local seat, so they
		// match.
		string msg = string.Format("respawn:{0}", playerID);
		agcc.GameSend(msg, agcc.match.sn);
		yield return new WaitForSeconds(1f);
		// 重生傳送
		this.ready.obj.SetActive(false);
	}

	// 子彈撞擊效果
	internal void BulletHit (Vector3 pos) {
		hitEffe[0].transform.position = pos;
		foreach(ParticleSystem p in hitEffe){
			p.Play();
		}
		if(agcc != null) {
			agcc.effe.PlaySE(SEType.hit);
		}
	}
}
