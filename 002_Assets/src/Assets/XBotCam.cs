/*
 * Each frame, places the camera distance units from the target, angle degrees above it on the -Z
 * side, then looks at the target.
 */
using UnityEngine;

public class XBotCam : MonoBehaviour
{
	public Transform target;

	public float angle = 45f;

	public float distance = 5f;

	private void Update()
	{
		if (target)
		{
			float rad = angle * Mathf.PI / 180f;
			// With angle 45 and distance 5, the camera sits about 3.54 above and 3.54 behind the
			// target.
			transform.position = new Vector3(target.position.x, Mathf.Sin(rad) * distance + target.position.y, 0f - (Mathf.Cos(rad) * distance - target.position.z));
			transform.LookAt(target);
		}
	}

	internal void SetTarget(Transform tar)
	{
		target = tar;
	}
}
