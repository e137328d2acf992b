// Stand-in for NGUI's UIPanel: keeps its depth and clip offset, clips and draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    private int panelDepth;
    private Vector2 offset;

    public int depth
    {
        get { return panelDepth; }
        set { panelDepth = value; }
    }

    public Vector2 clipOffset
    {
        get { return offset; }
        set { offset = value; }
    }
}
