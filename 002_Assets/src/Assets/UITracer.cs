/*
 * Each frame, keeps this UI object at its target's world position plus offset, doing nothing while
 * no target is set.
 */
using UnityEngine;

public class UITracer : MonoBehaviour
{
	public Transform target;

	public Vector3 offset;

	private void Update()
	{
		if (target)
		{
			base.transform.position = target.position + offset;
		}
	}
}
