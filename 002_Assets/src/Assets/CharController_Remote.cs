/*
 * Replays a remote player's robot from network updates. SetMovement turns a reported position,
 * direction, speed and delays into a target ahead of the reported position. FixedUpdate then
 * drives the CharacterController toward that target and turns the robot toward the reported yaw by
 * at most 20 degrees per step. Nothing moves until the first non-zero-speed update sets onPlay.
 * Shots, death and respawn replay rotation, animation, sound and particles.
 */
using System.Collections;
using UnityEngine;

public class CharController_Remote : MonoBehaviour
{
	public Transform gun;

	public ParticleSystem[] fire = new ParticleSystem[2];

	public ParticleSystem[] explotion = new ParticleSystem[4];

	public GameObject lightRing;

	public GameObject lighten;

	private Vector3 targetPos = Vector3.zero;

	private Vector3 movement = Vector3.forward;

	private Vector3 moveDirection = Vector3.forward;

	private CharacterController ctrl;

	private Animator anim;

	private Quaternion faceDirection;

	private float moveSpeed;

	private bool keepMove;

	private bool showMoveAnim;

	private bool onPlay;

	private bool onDead;

	private Sys_Effects effe;

	private void Start()
	{
		effe = FindObjectOfType(typeof(Sys_Effects)) as Sys_Effects;
		anim = GetComponent<Animator>();
		ctrl = GetComponent<CharacterController>();
		faceDirection.eulerAngles = Vector3.zero;
	}

	private void FixedUpdate()
	{
		if (onPlay)
		{
			CalculateMovement();
			ctrl.Move(movement);
			transform.rotation = Quaternion.RotateTowards(transform.rotation, faceDirection, 20f);
		}
	}

	private void CalculateMovement()
	{
		// With keepMove set, the robot keeps the extrapolated heading and speed. Otherwise it
		// walks at 20 toward targetPos until within 0.2 units, then stands. A 20-unit downward
		// pull applies in every case.
		if (keepMove)
		{
			movement = (moveDirection * moveSpeed - Vector3.up * 20f) * Time.deltaTime;
		}
		else if (Distance_XZ(transform.position, targetPos) > 0.2f)
		{
			moveSpeed = 20f;
			moveDirection = new Vector3(targetPos.x, 0f, targetPos.z) - new Vector3(transform.position.x, 0f, transform.position.z);
			moveDirection.Normalize();
			movement = (moveDirection * moveSpeed - Vector3.up * 20f) * Time.deltaTime;
		}
		else
		{
			if (moveSpeed > 0f)
			{
				moveSpeed = 0f;
			}
			movement = -Vector3.up * 20f * Time.deltaTime;
		}
		if (moveSpeed > 0f)
		{
			if (!showMoveAnim)
			{
				showMoveAnim = true;
				anim.SetFloat("MoveSpeed", 1f);
			}
		}
		else if (showMoveAnim)
		{
			showMoveAnim = false;
			anim.SetFloat("MoveSpeed", 0f);
		}
	}

	internal void SetMovement(Vector3 pos, Vector3 direc, float speed, float delay, float localDelay)
	{
		// Updates are dropped while dead, so the robot stays where it fell.
		if (onDead)
		{
			return;
		}
		faceDirection.eulerAngles = Vector3.up * direc.y;
		// Zero speed means stop: the robot walks to pos at the fixed rate of 20 and halts there.
		if (speed == 0f)
		{
			targetPos = pos;
			keepMove = false;
			return;
		}
		// The lead distance is speed plus speed times the combined delay in seconds. For example,
		// speed 20 with delays 100+50 ms gives 3+20=23 units past pos along direc.
		float num = (delay + localDelay) * 0.001f * speed;
		num += speed;
		targetPos = pos + new Vector3(direc.x, 0f, direc.z).normalized * num;
		// speed*(d/speed) reduces to the XZ distance d, so moveSpeed equals that distance per
		// second.
		moveSpeed = speed * (Distance_XZ(targetPos, transform.position) / speed);
		moveDirection = new Vector3(targetPos.x, 0f, targetPos.z) - new Vector3(transform.position.x, 0f, transform.position.z);
		moveDirection.Normalize();
		keepMove = true;
		if (!onPlay)
		{
			onPlay = true;
		}
	}

	private float Distance_XZ(Vector3 pos1, Vector3 pos2)
	{
		return Vector3.Distance(new Vector3(pos1.x, 0f, pos1.z), new Vector3(pos2.x, 0f, pos2.z));
	}

	private void SetShot(float angle)
	{
		SetRotation(angle);
		// Restarting the coroutine lets rapid shots each replay the effects and extend the attack
		// pose by 0.5 s from the latest shot.
		StopCoroutine("ShotAnim");
		StartCoroutine("ShotAnim");
	}

	private IEnumerator ShotAnim()
	{
		effe.PlaySE(SEType.fire);
		foreach (ParticleSystem particleSystem in fire)
		{
			particleSystem.Play();
		}
		anim.SetBool("Attack", true);
		yield return new WaitForSeconds(0.5f);
		anim.SetBool("Attack", false);
	}

	private void SetRotation(float angle)
	{
		faceDirection.eulerAngles = Vector3.up * angle;
	}

	private void SetDead(bool d)
	{
		onDead = d;
		anim.SetBool("Dead", d);
		lightRing.SetActive(!d);
		if (d)
		{
			keepMove = false;
			anim.SetFloat("MoveSpeed", 0f);
			StartCoroutine("DeadEffect");
		}
		else
		{
			effe.PlaySE(SEType.botRespawn);
		}
	}

	private IEnumerator DeadEffect()
	{
		lighten.SetActive(true);
		effe.PlaySE(SEType.botDead);
		yield return new WaitForSeconds(1f);
		lighten.SetActive(false);
		effe.PlaySE(SEType.botExplotion);
		foreach (ParticleSystem p in explotion)
		{
			p.Play();
		}
	}

	/// <summary>
	/// Only the walk target changes. Once keepMove is cleared, as SetDead does, FixedUpdate walks
	/// the robot there at 20 while onPlay is set.
	/// </summary>
	private void SetRespawn(Vector3 pos)
	{
		targetPos = pos;
	}
}
