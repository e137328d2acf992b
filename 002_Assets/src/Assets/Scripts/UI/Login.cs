/*
 * Groups the account page's login inputs and new-account label so Options can prefill and read
 * them.
 */
using UnityEngine;

[System.Serializable]
public class Login{
	public UIInput account;
	public UIInput password;
	public UILabel newAcc;
}
