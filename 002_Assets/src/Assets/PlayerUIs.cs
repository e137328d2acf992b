/*
 * Holds the on-screen joystick pair and four per-player HUD entries indexed by player id. Each
 * PlayerUI points its name tracer, energy tracer and damage text at a robot. It shows damage as a
 * negative red number and shows remaining energy through the energy sprite's scale. The joystick
 * object is shown only on iPhone and Android.
 */
using System;
using UnityEngine;

public class PlayerUIs : MonoBehaviour
{
	public JoystickController joystick;

	public PlayerUI[] UIs = new PlayerUI[4];

	internal void SetJoystick()
	{
		joystick.obj.SetActive(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android);
	}

	internal void SetUIInfos(int id, string _nickname, Transform _robot)
	{
		// id indexes UIs directly, so it must fall within the array.
		UIs[id].SetInfos(_nickname, _robot);
	}

	internal void AddDemage(int id, int _demage, Vector3 scale)
	{
		UIs[id].AddDemage(_demage, scale);
	}

	/// <summary>
	/// Refills every energy bar but, unlike SetVisible, leaves names and visibility untouched.
	/// </summary>
	internal void UIReset()
	{
		foreach (PlayerUI playerUI in UIs)
		{
			playerUI.energy.transform.localScale = Vector3.one;
		}
	}
}
[Serializable]
public class PlayerUI
{
	public GameObject obj;

	public UITracer tracer_name;

	public UITracer tracer_energy;

	public UILabel nickname;

	public UISprite energy;

	public HUDText demage;

	public bool inVisible;

	internal void SetInfos(string _nickname, Transform robot)
	{
		nickname.text = _nickname;
		tracer_name.target = robot;
		tracer_energy.target = robot;
		demage.GetComponent<UIFollowTarget>().target = robot;
	}

	internal void AddDemage(int _demage, Vector3 scale)
	{
		demage.Add(-_demage, new Color(1f, 0f, 0f, 0.3f), 0f);
		// The caller computes scale; the sprite's scale is what shows how full the energy bar is.
		energy.transform.localScale = scale;
	}

	internal void Respawn()
	{
		energy.transform.localScale = Vector3.one;
	}

	internal void Dead()
	{
		energy.transform.localScale = Vector3.zero;
	}

	internal void SetVisible(bool v)
	{
		inVisible = v;
		obj.SetActive(v);
		demage.gameObject.SetActive(v);
	}
}
[Serializable]
public class JoystickController
{
	public GameObject obj;

	public Joystick[] joysticks = new Joystick[2];
}
