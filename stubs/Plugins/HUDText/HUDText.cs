// Stand-in for the HUD Text plug-in (HUDText, UIFollowTarget): shows no floating numbers and follows nothing.
using UnityEngine;

public class HUDText : MonoBehaviour
{
    public void Add(object obj, Color c, float stayDuration)
    {
    }
}

public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
}
