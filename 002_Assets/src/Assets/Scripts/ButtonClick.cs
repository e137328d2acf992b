/*
 * Forwards an NGUI click to the target as a message chosen by the button type, passing this
 * object's sprite or name.
 */
using UnityEngine;

public class ButtonClick : MonoBehaviour {
	public ButtonType type;
		public Transform target;
	
	void OnClick() {
		if(!target) {
			return;
		}
		switch(type) {
		case ButtonType.MainButton:
			target.SendMessage("ButtonClick", GetComponent<UISprite>());
			break;
		case ButtonType.ByName:
			target.SendMessage("ButtonClickByName", name);
			break;
		case ButtonType.MenuButton:
			target.SendMessage("MenuBtnClick", GetComponent<UISprite>());
			break;
		case ButtonType.Shop:
			target.SendMessage("ShopClick", GetComponent<UISprite>());
			break;
		}
	}
}
