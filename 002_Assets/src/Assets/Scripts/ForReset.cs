using UnityEngine;

public class ForReset : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Unity editor callback. It needs a GameManager on the same object and at least 100 entries in
	/// bullet_ready.
	/// </summary>
	void Reset () {
		GameManager m = GetComponent<GameManager>();
		for(int i=0; i<100;i++){
			m.bullet_ready[i].manager = m;
		}
	}
}
