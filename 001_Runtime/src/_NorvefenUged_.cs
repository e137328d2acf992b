/*
 * Keeps a lock-guarded list of NorvefenGame objects added and removed through SetNorvefenGame and
 * ResetNorvefenGame, and drives them from Unity: each FixedUpdate calls EventDispatcher on every
 * registered game not yet disposed, and quitting disposes them all.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
internal class _NorvefenUged_ : MonoBehaviour
{
	public List<NorvefenGame> allGame;
	
	void Awake() {
		allGame = new List<NorvefenGame>();
		// THIS INSTANCE
		try { DontDestroyOnLoad(this); } catch (Exception) { }
		// THIS OBJECT
		try { DontDestroyOnLoad(this.gameObject); } catch (Exception) { }
		// ROOT OBJECT
		try { DontDestroyOnLoad(this.transform.root.gameObject); } catch (Exception) { }
	}

	void OnApplicationQuit()
	{
		List<NorvefenGame> _list;
		lock(allGame){ _list = new List<NorvefenGame>(allGame); }

		lock(allGame){
			try {
				foreach(NorvefenGame ag in _list) {
					if (ag != null) {
						ag.Dispose ();
					}
				}
			}
			catch(Exception) { }
		}
	}

    void FixedUpdate ()
    {
		List<NorvefenGame> _list;
		// The list is copied under the lock and walked outside it, so games can be added or
		// removed meanwhile without breaking the loop.
		lock(allGame){ _list = new List<NorvefenGame>(allGame); }

		try {
			foreach(NorvefenGame ag in _list) {
				if (ag != null && ag.Disposed == false) {
					ag.EventDispatcher();
				}
			}
		}
		catch(Exception) { }
    }

	internal void SetNorvefenGame(NorvefenGame ag)
	{
		lock (allGame) {
			this.allGame.Add (ag);
		}
	}
	
	internal void ResetNorvefenGame(NorvefenGame ag)
	{
		lock (allGame) {
			this.allGame.Remove (ag);
		}
	}
}
