/*
 * An attachable component whose Start and Update do nothing.
 */
using UnityEngine;

public class Tip_NeedGold : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
