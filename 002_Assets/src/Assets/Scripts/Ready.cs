/*
 * Shared overlay: root object, countdown sprite and scale tween.
 */
using UnityEngine;

[System.Serializable]
public class Ready {
	public GameObject obj;
	public UISprite text;
	public TweenScale block;
}
