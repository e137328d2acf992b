// Stand-in for NGUI's UIPanel: keeps its depth and clip offset, clips and draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public int depth { get; set; }

    public Vector2 clipOffset { get; set; }
}
