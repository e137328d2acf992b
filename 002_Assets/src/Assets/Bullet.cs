/*
 * Moves a bullet forward at 50 units per second and hands it back to the GameManager through
 * AddBullet, either when AutoRecycle's 5-second wait ends or on its first trigger contact. That
 * contact also reports the hit position and, for a Player-tagged collider, sends HitBy with the
 * firing shot's id. KillInfo holds a kill/dead text and colour pair, and KillChild copies it onto
 * its labels.
 */
using System;
using System.Collections;
using UnityEngine;

public class Bullet : MonoBehaviour
{
	internal GameManager manager;

	internal int shotID;

	private void Update()
	{
		transform.Translate(Vector3.forward * Time.deltaTime * 50f);
	}

	internal IEnumerator AutoRecycle()
	{
		yield return new WaitForSeconds(5f);
		Back();
	}

	private void OnTriggerEnter(Collider other)
	{
		// Disabling the collider first stops any further overlaps from reporting another hit
		// before the bullet is handed back.
		collider.enabled = false;
		manager.BulletHit(transform.position);
		if (other.tag == "Player")
		{
			other.SendMessage("HitBy", shotID, SendMessageOptions.DontRequireReceiver);
		}
		StopCoroutine("AutoRecycle");
		Back();
	}

	private void Back()
	{
		manager.AddBullet(this);
	}
}
[Serializable]
public class KillInfo
{
	public string kill = "KILL";

	public string dead = "DEAD";

	internal Color killColor = Color.black;

	internal Color deadColor = Color.black;

	public KillInfo(string _kill, string _dead, Color col_kill, Color col_dead)
	{
		kill = _kill;
		dead = _dead;
		killColor = col_kill;
		deadColor = col_dead;
	}
}
[Serializable]
public class KillChild
{
	public GameObject obj;

	public UILabel kill;

	public UILabel dead;

	internal KillInfo info;

	internal void SetKill(KillInfo info)
	{
		obj.SetActive(true);
		this.info = info;
		kill.text = info.kill;
		kill.color = info.killColor;
		dead.text = info.dead;
		dead.color = info.deadColor;
	}
}
