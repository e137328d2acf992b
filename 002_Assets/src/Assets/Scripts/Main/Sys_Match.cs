/*
 * Moves the client from matchmaking into a game scene. SwitchGameScene stores the scene id and
 * loads the level named XBotGame_0 plus the level number, for example level 2 gives "XBotGame_02".
 * EnterScene then joins the networked scene with that id, and on success sends an "enter:" message
 * with the player's poid. CB_EnterScene retries a failed join while the counter held in the token
 * is still 5 or less, and disconnects otherwise.
 */
using UnityEngine;

public class Sys_Match : MonoBehaviour
{
	public int		sid;
	
	internal AGCC	agcc;
	internal NorvefenScene	sn;
	string	sguid_game = "00000000-0000-0000-0000-000000000000";
	
	internal void SwitchGameScene(string[] cmd)
	{
		sid = int.Parse(cmd[0]);
		int level = int.Parse(cmd[1]);
		Application.LoadLevel("XBotGame_0"+level.ToString());
	}
	
	internal void EnterScene()
	{
		sn = new NorvefenScene(agcc.ag, sguid_game, sid);
		sn.onMessageIn = agcc.GameMsgIn;
		sn.onCompletion = CB_EnterScene;
		sn.token = new int[]{sid, 5};
		sn.Launch();		
	}
	
	void CB_EnterScene(int code, NorvefenScene scene)
	{
		if(code != 0)
		{
			int[] token = scene.token as int[];
			// EnterScene seeds the counter at 5, so its first failure raises it to 6 and
			// disconnects; a retry happens only for a counter seeded lower.
			if(++token[1] > 5 )
			{
				agcc.Disconnect();
				return;
			}
			sn = new NorvefenScene(agcc.ag, sguid_game, token[0]);
			sn.onMessageIn = agcc.GameMsgIn;
			sn.onCompletion = CB_EnterScene;
			sn.token = token;
			sn.Launch();
			return;
		}
		
		string msg = string.Format("enter:{0}", agcc.ag.poid);
		agcc.GameSend(msg, sn);
	}

	internal void LeaveScene()
	{
		// Does nothing if no scene was joined.
		if(sn != null) sn.Leave(CB_LeaveScene, null);
	}
	
	internal void CB_LeaveScene(int code, object token)
	{
	}
}
