// Stand-in for NGUI's UIInput: keeps the text typed into it (the host's `type` command sets `value`).
using UnityEngine;

public class UIInput : MonoBehaviour
{
    private string inputValue = "";

    public string value
    {
        get { return inputValue; }
        set { inputValue = value ?? ""; }
    }
}
