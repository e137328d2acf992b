/*
 * Spins its object about the Z axis by speed degrees every frame, not every second, so the spin
 * rate follows the frame rate.
 */
using UnityEngine;

public class Loading : MonoBehaviour {
	public float speed = 20;
	
	void Update () {
		transform.Rotate(Vector3.forward*speed);
	}
}
