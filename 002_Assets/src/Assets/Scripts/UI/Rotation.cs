using UnityEngine;

public class Rotation : MonoBehaviour {
	public Vector3 rot = Vector3.up;
	public float speed = 30;
	
	void Update () {
		// Scaled by deltaTime, so speed is degrees per second about rot.
		transform.Rotate(rot*speed*Time.deltaTime);
	}
}
