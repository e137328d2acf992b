/*
 * Per-side distances beyond which GameManager hides a player's UI; Y values compare z.
 */
using UnityEngine;

[System.Serializable]
public class UICheck {
	public float XLeft;
	public float XRight;
	public float YTop;
	public float YBottom;
}
