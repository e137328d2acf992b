/*
 * Shows up to three kill lines for five seconds each. A new kill takes the first empty slot, or
 * pushes out the oldest by shifting the rest up; when a line expires, later lines move up to close
 * the gap.
 */
using UnityEngine;
using System.Collections;

// 擊殺效果播放
public class KillSystem : MonoBehaviour {
	public KillChild[] child = new KillChild[3];				// 攻撃訊息顯示區塊集合
		
	// 顯示攻撃訊息
	internal IEnumerator ShowInfo(KillInfo info) {
		SetInfo(info);
		yield return new WaitForSeconds(5f);
		HideInfo(info);
	}
	
	// 設置擊殺資訊
	private void SetInfo(KillInfo info) {
		for(int i=0; i<3; i++) {
			if(child[i].info == null) {
				child[i].SetKill(info);
				return;
			}
		}
		child[0].SetKill(child[1].info);
		child[1].SetKill(child[2].info);
		child[2].SetKill(info);
	}
	// 隱藏擊殺資訊
	private void HideInfo(KillInfo info) {
		bool isSearched = false;
		for(int i=0; i<3; i++) {
			// Lines match by reference; one already pushed out is not found, so nothing moves.
			if(child[i].info == info) {
				child[i].info = null;
				isSearched = true;
				break;
			}
		}
		if(!isSearched) {
			return;
		}
		if(child[0].info == null) {
			if(child[1].info != null) {
				child[0].SetKill(child[1].info);
				child[1].info = null;
				child[1].obj.SetActive(false);
			} else if(child[2].info != null) {
				child[0].SetKill(child[2].info);
				child[2].info = null;
				child[2].obj.SetActive(false);
			} else {
				child[0].obj.SetActive(false);
			}
		}
		if(child[1].info != null) {
			return;
		}
		if(child[2].info != null) {
			child[1].SetKill(child[2].info);
			child[2].info = null;
			child[2].obj.SetActive(false);
		}
	}
}
