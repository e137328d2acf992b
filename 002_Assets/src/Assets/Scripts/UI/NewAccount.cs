/*
 * Holds the registration inputs that Options.RegisterCheck validates and sends: account, password,
 * password confirmation and mail.
 */
using UnityEngine;

[System.Serializable]
public class NewAccount{
	public UIInput acc;
	public UIInput pw;
	public UIInput pw2;
	public UIInput mail;
}
