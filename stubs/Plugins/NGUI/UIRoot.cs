// Stand-in for NGUI's UIRoot: keeps the manual height, scales nothing.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}
