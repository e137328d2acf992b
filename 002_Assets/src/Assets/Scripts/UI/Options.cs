/*
 * Runs the options window, which has three pages: page 0 is settings, page 1 is account login and
 * page 2 is registration. Each button click sets lockOpration and routes to one handler by sprite
 * name. Quick actions clear the lock at once. Page switches clear it when their tween ends. The
 * nickname, login and register checks either spawn an error tip under the UI root, passing this
 * transform, or show loading and hand the values to AGCC. Closing the window clears the main bar's
 * lock and destroys this object.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

public class Options : MonoBehaviour {
	public UILabel title;
	public TweenScale scale;
	public GameObject[] page;
	public Settings sett; 
	public Login login;
	public NewAccount acc;
	
	/// <summary>
	/// Found in Start; several paths test it for null, but the button handlers use it without
	/// checking.
	/// </summary>
	internal AGCC agcc;
	/// <summary>
	/// Set while a click or transition is being handled so that other clicks are dropped.
	/// </summary>
	internal bool lockOpration;
	
	//for share
	private string helpURL = @"https://www.facebook.com/examplegame?ref=hl";
	/// <summary>
	/// Replaced by a different address in Start when running on iPhone.
	/// </summary>
	private string forgetPassURL = @"http://www.arcalet.com/mobile/gameset/gameedit.asp?GAME_ID_PLACEHOLDER";
	private string agreement = @"http://www.arcalet.com/mobile/join.asp";
	
	void Start(){
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		// Syncs the BGM and SE buttons with the current settings before any click can toggle them.
		sett.Init();
		if(Application.platform == RuntimePlatform.IPhonePlayer){
			forgetPassURL = @"http://app.arcalet.com/forgetgpwd/forgetgpwd.asp";
		}
		//for nickname
		if(agcc!=null)
			sett.nickname.value = agcc.ag.nickname;
	}
	
	/// <summary>
	/// Shows page id, using only indices 0 to 2, and replays the open tween from zero scale. Login
	/// prefills saved credentials unless the user grade is 0, in which case the new-account label
	/// reads "UPGRADE ACCOUNT". Registration sets its title from that same grade.
	/// </summary>
	IEnumerator Show(int id){
		// Collapsing X and Y first makes the new page grow in from nothing, even if the window is
		// already open.
		scale.transform.localScale = new Vector3(0,0,1);
		// Exactly one of the first three pages stays active; any id outside 0 to 2 hides all
		// three.
		for(int i=0;i<3;i++)
			page[i].SetActive((id==i));
		
		switch(id){
		case 1: //login
			title.text = "ACCOUNT";
			if(agcc!=null){
				if(agcc.ag.GetUserGrade()==0){
					login.newAcc.text = "UPGRADE ACCOUNT";
				}else{
					login.account.value = agcc.ag.gameUserid;
					login.password.value = agcc.ag.gamePasswd;
				}
			}
			break;
		case 2: //register
			if(agcc!=null){
				if(agcc.ag.GetUserGrade()==0){
					title.text = "UPGRADE ACCOUNT";
				}else{
					title.text = "GET NEW ACCOUNT";
				}
			}
			break;
		}
		
		scale.ResetToBeginning();
		scale.PlayForward();
		yield return new WaitForSeconds(scale.duration);
		// Clicks are accepted again only after the open tween has finished.
		lockOpration = false;
	}
	
	IEnumerator Close(){
		agcc.effe.PlaySE(SEType.winClose);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		agcc.bar.lockOpration = false;
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Nothing in this class calls it; it can be reached by name through SendMessage to release the
	/// lock that the check coroutines leave set.
	/// </summary>
	void UnlockOpration(){
		lockOpration = false;	
	}
	
	/// <summary>
	/// Branches that finish at once clear lockOpration here. Branches that start a coroutine leave
	/// it set for that coroutine or a later message to clear. Names that match no case leave the
	/// lock set.
	/// </summary>
	IEnumerator ButtonClick(UISprite spr){
		if(lockOpration) yield break;
		lockOpration = true;
		agcc.effe.PlaySE(SEType.button);
		spr.color = Color.gray;
		yield return new WaitForSeconds(0.2f);
		spr.color = Color.white;
		
		switch(spr.name){
		case "btn_account":
			agcc.effe.PlaySE(SEType.winOpen);
			StartCoroutine("Show",1);
			break;
		case "btn_nickname":
			StartCoroutine("NickNameCheck");
			break;
		case "btn_bgm":
			// Reads the flag before sett.SetBGM flips it: music playing now is stopped, and music
			// that is off is started.
			if(XBOT.setting.useBGM){
				agcc.audio.Stop();
			}else{
				agcc.audio.Play();
			}
			sett.SetBGM();
			lockOpration = false;
			break;
		case "btn_se":
			sett.SetSE();
			lockOpration = false;
			break;
		case "btn_login":
			StartCoroutine("LoginCheck");
			break;
		case "btn_help":
			Application.OpenURL(helpURL);
            lockOpration = false;
			break;
		case "btn_newacc":
			agcc.effe.PlaySE(SEType.winOpen);
			StartCoroutine("Show",2);
			break;
		
		case "btn_forgetpw":
			Application.OpenURL(forgetPassURL);
			lockOpration = false;
			break;
		case "btn_register":
			StartCoroutine("RegisterCheck");
			break;
		case "btn_close":
			StartCoroutine("Close");
			break;
		}
	}
	
	/// <summary>
	/// Accepts only letters, digits, '.' and '-', with at least 3 characters: "ab" and "a_b" both
	/// fail. Success shows loading and passes the name and this transform to AGCC.
	/// </summary>
	IEnumerator NickNameCheck(){
		Regex reg = new Regex(@"^[A-Za-z0-9.-]+$");
		if(!reg.IsMatch(sett.nickname.value)||sett.nickname.value.Length<3){
			GameObject clone = null;
			// Yielding the new object waits one frame before the tip is parented and told to show.
			yield return (clone = (GameObject)Instantiate(Resources.Load("Tips/ErrorNickname",typeof(GameObject))) as GameObject);

			// Reparenting under the UI root and resetting the local position and scale puts the
			// tip centred at its prefab size.
			clone.transform.parent 			= agcc.menu.uiRoot;
			clone.transform.localPosition 	= Vector3.zero;
			clone.transform.localScale		= Vector3.one;
			clone.SendMessage("Show",transform);
			agcc.effe.PlaySE(SEType.winOpen);
			yield break;
		}
		
		agcc.effe.Loading(true);
		agcc.SetNickNameFromOption(sett.nickname.value,transform);
	}
	
	
	/// <summary>
	/// Either field empty spawns the ErrorLogin tip with the failure and open sounds. Otherwise the
	/// credentials and this transform go to AGCC.
	/// </summary>
	IEnumerator LoginCheck(){
		if(login.account.value==string.Empty ||
			login.password.value == string.Empty){
			GameObject clone 				= null;
			yield return (clone = (GameObject)Instantiate(Resources.Load("Tips/ErrorLogin",typeof(GameObject))) as GameObject);

			clone.transform.parent 			= agcc.menu.uiRoot;
			clone.transform.localPosition 	= Vector3.zero;
			clone.transform.localScale		= Vector3.one;
			clone.SendMessage("Show",transform);
			agcc.effe.PlaySE(SEType.loginfailed);
			agcc.effe.PlaySE(SEType.winOpen);
			yield break;
		}
		
		agcc.effe.Loading(true);
		agcc.LoginFromOption(login.account.value,login.password.value,transform);
	}
	
	/// <summary>
	/// Checks run in order, so a password mismatch overwrites the incomplete-form message. With pw
	/// "a" and pw2 empty, the mismatch text is shown. With every field empty, pw equals pw2, so the
	/// incomplete text stays.
	/// </summary>
	IEnumerator RegisterCheck(){
		string errorMsg = string.Empty;
		if(acc.acc.value==string.Empty ||
			acc.pw.value == string.Empty ||
			acc.pw2.value == string.Empty ||
			acc.mail.value == string.Empty
			){
			errorMsg = "You didn't finish the register informations, please check again.";
		}
		
		if(acc.pw.value!=acc.pw2.value){
			errorMsg = "The password and confirm p.w are not matched, please check again.";
		}
		
		// The tip receives its text before Show so that it opens with the right message.
		if(errorMsg!=string.Empty){
			GameObject clone 				= null;
			yield return (clone = (GameObject)Instantiate(Resources.Load("Tips/ErrorRegistor",typeof(GameObject))) as GameObject);

			clone.transform.parent 			= agcc.menu.uiRoot;
			clone.transform.localPosition 	= Vector3.zero;
			clone.transform.localScale		= Vector3.one;
			clone.SendMessage("SetText",errorMsg);
			clone.SendMessage("Show",transform);
			agcc.effe.PlaySE(SEType.oprationErr);
			agcc.effe.PlaySE(SEType.winOpen);
			yield break;
		}
		
		agcc.effe.Loading(true);
		agcc.RegisterFromOption(acc.acc.value,acc.pw.value,acc.mail.value);
	}
	
	/// <summary>
	/// Opens the agreement page whatever name is passed.
	/// </summary>
	void ButtonClickByName(string _name){
		agcc.effe.PlaySE(SEType.button);
		Application.OpenURL(agreement);
	}
	
	
	
}
