/*
 * Drives a character in a local test scene. Each frame it first turns the robot toward the point
 * under the mouse, then moves it by the keyboard axes through a CharacterController, telling the
 * Animator when walking starts or stops. It needs a CharacterController and an Animator on the
 * same object and a camera tagged MainCamera.
 */
using UnityEngine;

public class Robot_LocalTest : MonoBehaviour {

	#region FIELDS
	public Transform gun;

	public ParticleSystem[] fire = new ParticleSystem[2];
	public ParticleSystem[] explotion = new ParticleSystem[4];

	public GameObject lightRing;
	public GameObject lighten;

	public float moveSpeed = 20f;
	public float shotSpeed = 0.3f;

	Vector3 moveDirection = -Vector3.forward;
	Vector3 mousePos = Vector3.forward; 
	Vector3 aimDerection = -Vector3.forward;
	Vector3 movement = -Vector3.forward;
	Vector3 inputMove = Vector3.forward;

	CharacterController ctrl;
	Animator anim;

	internal GameManager manager;
	bool onMove;

	float moverate = 1;
	float v;
	float h;

	Ray ray;
	RaycastHit hit;
	#endregion

	#region UNITY_FUNCTIONS
	void Start () {
		ctrl = GetComponent<CharacterController>();
		anim = GetComponent<Animator>();
	}

	void Update () {
		SetRotation();
		SetMovement();
	}
	#endregion

	#region FUNCTIONS
	void SetRotation () {
		ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		// The ray reaches 100 units; when it hits nothing, the previous mousePos is kept, so the
		// robot holds its last heading.
		if (Physics.Raycast(ray, out hit, 100f)) {
			mousePos = hit.point;
		}
		// Height is dropped so the robot turns only about the vertical axis; the zero check skips
		// LookRotation when the hit point lies straight above or below it.
		aimDerection = new Vector3(mousePos.x - transform.position.x, 0f, mousePos.z - transform.position.z).normalized;
		if (aimDerection != Vector3.zero) {
			transform.rotation = Quaternion.LookRotation(aimDerection);
		}
	}

	void SetMovement () {
		v = Input.GetAxisRaw("Vertical");
		h = Input.GetAxisRaw("Horizontal");
		// Diagonals are scaled after normalizing: h=1 and v=1 give (0.707, 0, 0.707) × 0.75, so
		// the speed factor is 0.75 instead of 1.
		if (h != 0 && v != 0) {
			moverate = 0.75f;
		}else {
			moverate = 1;
		}
		inputMove = new Vector3(h, 0f, v).normalized * moverate;
		if (moveDirection != inputMove) {
			moveDirection = inputMove;
			// MoveSpeed is written only when moving starts or stops, not on every frame.
			if (moveDirection == Vector3.zero && onMove) {
				onMove = false;
				anim.SetFloat("MoveSpeed", 0);
			}else if (moveDirection != Vector3.zero && !onMove) {
				onMove = true;
				anim.SetFloat("MoveSpeed", 1);
			}
		}
		// With moveSpeed 20 and a 1/60 s frame, this moves about 0.33 units per frame.
		movement = moveDirection * moveSpeed * Time.deltaTime;
		ctrl.Move(movement);
	}
	#endregion
}
