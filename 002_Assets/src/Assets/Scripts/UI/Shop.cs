/*
 * Runs the shop popup. Items Item00 to Item04 start an in-app purchase of the matching gold
 * product, and consume each completed purchase so it can be bought again. Any other button closes
 * the shop and releases the main bar's lock. A web-mall path fetches a store URL and opens it in
 * the page or the browser.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Shop : MonoBehaviour {
	public TweenScale scale;
	private AGCC agcc;
	/// <summary>
	/// Enabled only after the open tween and disabled before the close tween.
	/// </summary>
	public GameObject drager;
	
    void Start()
	{
		agcc = FindObjectOfType(typeof(AGCC)) as AGCC;
	}
	
	IEnumerator Show(){
		scale.PlayForward();
		yield return new WaitForSeconds(scale.duration);
		drager.SetActive(true);
	}
	
	
	IEnumerator Close(){
		agcc.effe.PlaySE(SEType.winClose);
		drager.SetActive(false);
		scale.PlayReverse();
		yield return new WaitForSeconds(scale.duration);
		agcc.bar.lockOpration = false;
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Maps "Item0N" to id N for N from 0 to 4; any other name closes the shop.
	/// </summary>
	void ButtonClickByName(string _name){
		int buyID = -1;
		switch(_name){
		case "Item00":
			buyID = 0;
			break;
		case "Item01":
			buyID = 1;
			break;
		case "Item02":
			buyID = 2;
			break;
		case "Item03":
			buyID = 3;
			break;
		case "Item04":
			buyID = 4;
			break;
		}
		
		// -1 is the not-an-item marker, which also catches the close button.
		if(buyID==-1){
			agcc.effe.PlaySE(SEType.button);
			StartCoroutine("Close");
			return;
		}
		
		AndroidShop(buyID);
	}
	
	private void iOSShop(int id){
		
	}
	
	/// <summary>
	/// ids 0 to 4 map to the gold SKUs; another id would leave sku_id empty.
	/// </summary>
	private void AndroidShop(int id){
		string sku_id = string.Empty;
		switch(id){
		case 0:
			sku_id = "gold_50";
			break;
		case 1:
			sku_id = "gold_120";
			break;
		case 2:
			sku_id = "gold_250";
			break;
		case 3:
			sku_id = "gold_650";
			break;
		case 4:
			sku_id = "gold_1400";
			break;
		
		}
		
		Debug.Log("$$$$$ Ready In-App-Billing: " + sku_id);
		// The payload joins the item id and the user id with '-', e.g. "2-" followed by the user
		// id for item 2.
		string payload = string.Format("{0}-{1}",id,agcc.ag.gameUserid);
		// The callback gets an array: [0] is success, [1] the SKU and [2] the purchase token.
		iabWrapper.purchase(sku_id, id, payload, delegate(object[] ret) {
			if(!(bool)ret[0]){
				Debug.Log("purchase cancelled");
				return;
			}
			string sku = (string)ret[1];
			string purchase_token = (string)ret[2];
			// Consuming with the returned SKU and token lets the same product be bought again.
			iabWrapper.consume_inapp(sku
			                         ,purchase_token
			                         ,delegate(object[] ret2) {
				if(!(bool)ret2[0]){
					Debug.Log("failed to consume product");
					return;
				}
			});
		});
	
	}
	
	/// <summary>
	/// Shows loading until CB_GetMallURL runs.
	/// </summary>
	private void StandaloneShop(){
		agcc.effe.Loading(true);
		NorvefenItem.GetMallURL(agcc.ag,1,string.Empty,CB_GetMallURL,null);
	}

	/// <summary>
	/// A nonzero code hides loading and shows AGCC's operation tip with false; otherwise data is
	/// the store URL.
	/// </summary>
	void CB_GetMallURL(int code, object data, object token){
		agcc.effe.Loading(false);
		if(code!=0){
			agcc.StartCoroutine("ShowOprationTip",false);
			return;
		}
		string url = data.ToString();
		// Web-player builds pass the URL to a page script function; other platforms open it in the
		// browser.
		if(Application.platform == RuntimePlatform.WindowsWebPlayer
			|| Application.platform == RuntimePlatform.OSXWebPlayer){
			Application.ExternalCall("arcaletWebShop",url);
		}else{
			Application.OpenURL(url);
		}
	}
}
