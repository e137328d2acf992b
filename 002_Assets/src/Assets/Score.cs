/*
 * Fills one player's row on the score screen with name, medals, kills and deaths, and highlights
 * the winner. The winner gains 1000 gold and 5 medals times num, and everyone else loses 1000 gold
 * and 5 medals. With num 3, the winner gets +3000 gold and +15 medals. The medal change becomes 0
 * when medals are not written.
 */
using System;
using UnityEngine;

[Serializable]
public class Score
{
	public UILabel nickname;

	public UILabel medal;

	public UILabel kill;

	public UILabel dead;

	public UILabel goldAdd;

	public UILabel medalAdd;

	public UILabel win;

	public UISprite robot;

	public UISprite bar;

	public TweenScale scale;

	internal int int_goldAdd;

	internal int int_medalAdd;

	internal bool onUsed;

	internal bool isLocal;

	internal void SetInfo(GamePlayerInfos info, bool winner, int num, bool writeMedal)
	{
		onUsed = true;
		nickname.text = info.nickName;
		medal.text = info.medal.ToString();
		kill.text = info.kill.ToString();
		dead.text = info.dead.ToString();
		isLocal = info.isLocal;
		if (winner)
		{
			win.text = "WINNER";
			TweenColor component = bar.GetComponent<TweenColor>();
			component.ResetToBeginning();
			component.PlayForward();
		}
		// Robot type 1 swaps the default robot sprite.
		if (info.robot == 1)
		{
			robot.spriteName = "88";
		}
		if (winner)
		{
			int_goldAdd = 1000 * num;
			int_medalAdd = 5 * num;
		}
		else
		{
			int_goldAdd = -1000;
			int_medalAdd = -5;
		}
		if (!writeMedal)
		{
			int_medalAdd = 0;
		}
		goldAdd.text = int_goldAdd.ToString("#,#");
		medalAdd.text = int_medalAdd.ToString();
		robot.GetComponent<TweenAlpha>().PlayForward();
		robot.GetComponent<TweenPosition>().PlayForward();
		scale.ResetToBeginning();
		scale.PlayForward();
	}
}
