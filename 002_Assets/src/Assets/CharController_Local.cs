/*
 * Drives the locally controlled robot. While the GameManager allows control, each frame it aims,
 * moves and fires from mouse and keys, or from two on-screen joysticks on iPhone and Android. It
 * reports these actions to the network through AGCC as slash-separated text commands. A movement
 * command goes out whenever the input direction changes, and is sent again once a second while
 * moving. Hits on this robot arrive through Bullet's SendMessage call to HitBy and are forwarded
 * as hit commands.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class CharController_Local : MonoBehaviour
{
	private int index;

	public float moveSpeed = 20f;

	public float shotSpeed = 0.3f;

	public Transform camTarget;

	public Transform gun;

	public ParticleSystem[] fire = new ParticleSystem[2];

	public ParticleSystem[] explotion = new ParticleSystem[4];

	public GameObject lightRing;

	public GameObject lighten;

	internal AGCC agcc;

	internal GameManager manager;

	private Vector3 moveDirection = Vector3.zero;

	private Vector3 mousePos = Vector3.forward;

	private Vector3 aimDerection = Vector3.forward;

	private Vector3 movement = Vector3.forward;

	private Vector3 inputMove = Vector3.zero;

	private CharacterController ctrl;

	private Animator anim;

	private bool onMove;

	private bool onShot;

	private float _shottimer;

	private float _movetimer = 1f;

	private float moverate = 1f;

	private float v;

	private float h;

	private Ray ray;

	private RaycastHit hit;

	private bool standaloneControll;

	private Joystick joystickL;

	private Joystick joystickR;

	private void Start()
	{
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
		manager = FindObjectOfType(typeof(GameManager)) as GameManager;
		ctrl = GetComponent<CharacterController>();
		anim = GetComponent<Animator>();
		XBotCam xBotCam = FindObjectOfType(typeof(XBotCam)) as XBotCam;
		xBotCam.SetTarget(camTarget);
		// Only iPhone and Android use the joysticks; every other platform reads mouse and keys,
		// and joystickL and joystickR stay unassigned there.
		standaloneControll = !(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android);
		if (!standaloneControll)
		{
			joystickL = manager.ui.joystick.joysticks[0];
			joystickR = manager.ui.joystick.joysticks[1];
		}
	}

	private void Update()
	{
		if (manager.canControll)
		{
			SetRotation();
			SetMovement();
			SetShot();
			// While moving, _movetimer counts down one second and then forces a fresh move
			// command. Each SendMovement call made with AGCC present also resets it, so a
			// direction-change send pushes the next periodic send back.
			if (onMove)
			{
				if (_movetimer > 0f)
				{
					_movetimer -= Time.deltaTime;
				}
				else
				{
					_movetimer = 1f;
					SendMovement(moveSpeed * moverate);
				}
			}
		}
	}

	private void SetID(int _id)
	{
		index = _id;
	}

	private void SetRotation()
	{
		if (standaloneControll)
		{
			ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			// If the ray from the cursor hits nothing within 100 units, the robot keeps aiming at
			// the last hit point.
			if (Physics.Raycast(ray, out hit, 100f))
			{
				mousePos = hit.point;
			}
			// Y is flattened so the robot turns only around the vertical axis.
			aimDerection = new Vector3(mousePos.x - transform.position.x, 0f, mousePos.z - transform.position.z).normalized;
		}
		else
		{
			aimDerection = new Vector3(joystickR.position.x, 0f, joystickR.position.y).normalized;
		}
		// A zero vector (cursor right over the robot, or joystick centred) gives LookRotation no
		// direction, so the current rotation is kept.
		if (aimDerection != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(aimDerection);
		}
	}

	private void SetMovement()
	{
		if (standaloneControll)
		{
			v = Input.GetAxisRaw("Vertical");
			h = Input.GetAxisRaw("Horizontal");
		}
		else
		{
			// Joystick axes are snapped to -1, 0 or 1 with a 0.3 dead zone. For example, x=0.5 and
			// y=-0.1 give h=1 and v=0.
			if (joystickL.position.x >= 0.3f)
			{
				h = 1f;
			}
			else if (joystickL.position.x < -0.3f)
			{
				h = -1f;
			}
			else
			{
				h = 0f;
			}
			if (joystickL.position.y >= 0.3f)
			{
				v = 1f;
			}
			else if (joystickL.position.y < -0.3f)
			{
				v = -1f;
			}
			else
			{
				v = 0f;
			}
		}
		// Diagonal input is slowed. h=1 and v=1 normalize to length 1 and are then scaled to 0.75,
		// so the sent speed is 20*0.75=15 with the default moveSpeed.
		moverate = ((h != 0f && v != 0f) ? 0.75f : 1f);
		inputMove = new Vector3(h, 0f, v).normalized * moverate;
		// The network message and animator change happen only when the direction changes, not
		// every frame.
		if (moveDirection != inputMove)
		{
			moveDirection = inputMove;
			if (moveDirection == Vector3.zero)
			{
				SendMovement(0f);
			}
			else
			{
				SendMovement(moveSpeed * moverate);
			}
			if (moveDirection == Vector3.zero && onMove)
			{
				onMove = false;
				anim.SetFloat("MoveSpeed", 0f);
			}
			else if (moveDirection != Vector3.zero && !onMove)
			{
				onMove = true;
				anim.SetFloat("MoveSpeed", 1f);
			}
		}
		// A constant downward 20 units per second keeps the CharacterController on the ground.
		// moveDirection already carries the 0.75 diagonal factor.
		movement = (moveDirection * moveSpeed + Vector3.down * 20f) * Time.deltaTime;
		ctrl.Move(movement);
	}

	private void SetShot()
	{
		if (standaloneControll)
		{
			if (onShot != Input.GetKey("mouse 0"))
			{
				onShot = Input.GetKey("mouse 0");
				anim.SetBool("Attack", onShot);
			}
		}
		else if (onShot != joystickR.OnFinger())
		{
			onShot = joystickR.OnFinger();
			anim.SetBool("Attack", onShot);
		}
		// The timer is clamped to 0..1 so it lands exactly on 0. With shotSpeed 0.3, a held button
		// fires about every 0.3 s, and the first shot goes out the frame onShot turns on if the
		// timer is already 0.
		if (_shottimer > 0f)
		{
			_shottimer -= Time.deltaTime;
			_shottimer = Mathf.Clamp01(_shottimer);
		}
		if (onShot && _shottimer == 0f)
		{
			_shottimer = shotSpeed;
			Shot();
		}
	}

	private void Shot()
	{
		if (agcc != null)
		{
			// The fire command carries index, half the AGCC delay in milliseconds, the gun
			// position to two decimals, and the gun's yaw.
			string cmd = string.Format("fire:{0}/{1}/{2}/{3}/{4}/{5}", index, agcc.ag.GetDelayMilliseconds() * 0.5f, gun.position.x.ToString("f2"), gun.position.y.ToString("f2"), gun.position.z.ToString("f2"), gun.eulerAngles.y.ToString("f2"));
			agcc.GameSend(cmd, agcc.match.sn);
			agcc.effe.PlaySE(SEType.fire);
		}
		foreach (ParticleSystem particleSystem in fire)
		{
			particleSystem.Play();
		}
		// The manager spawns the local bullet whether or not AGCC is present.
		manager.Shot(gun, index);
	}

	private void HitBy(int id)
	{
		// Hits are ignored while control is off, or when the shot id equals this robot's own
		// index.
		if (!manager.canControll || id == index)
		{
			return;
		}
		string cmd = string.Format("hit:{0}/{1}", id, index);
		agcc.GameSend(cmd, agcc.match.sn);
	}

	private void SendMovement(float _speed)
	{
		if (agcc != null)
		{
			_movetimer = 1f;
			// The move command fields are index, x, y+0.2, z, direction x, yaw, direction z,
			// speed, and half the delay, with positions to one decimal.
			string cmd = string.Format("move:{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}", index, transform.position.x.ToString("f1"), (transform.position.y + 0.2f).ToString("f1"), transform.position.z.ToString("f1"), moveDirection.x.ToString("f1"), transform.rotation.eulerAngles.y.ToString("f1"), moveDirection.z.ToString("f1"), _speed, agcc.ag.GetDelayMilliseconds() * 0.5f);
			agcc.GameSend(cmd, agcc.match.sn);
		}
	}

	/// <summary>
	/// Dying clears onMove and onShot and the animations, which stops the periodic move resend and
	/// firing until input turns them on again.
	/// </summary>
	private void SetDead(bool d)
	{
		anim.SetBool("Dead", d);
		lightRing.SetActive(!d);
		if (d)
		{
			onMove = false;
			onShot = false;
			anim.SetFloat("MoveSpeed", 0f);
			anim.SetBool("Attack", false);
			StartCoroutine("DeadEffect");
		}
		else
		{
			agcc.effe.PlaySE(SEType.botRespawn);
		}
	}

	/// <summary>
	/// The robot flashes for one second, then plays the explosion sound and every explosion
	/// particle system.
	/// </summary>
	private IEnumerator DeadEffect()
	{
		agcc.effe.PlaySE(SEType.botDead);
		lighten.SetActive(true);
		yield return new WaitForSeconds(1f);
		lighten.SetActive(false);
		agcc.effe.PlaySE(SEType.botExplotion);
		foreach (ParticleSystem particleSystem in explotion)
		{
			particleSystem.Play();
		}
	}
}
