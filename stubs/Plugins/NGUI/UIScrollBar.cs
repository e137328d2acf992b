// Stand-in for NGUI's UIScrollBar: keeps its value, scrolls nothing.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
    private float barValue;

    public float value
    {
        get { return barValue; }
        set { barValue = value; }
    }
}
