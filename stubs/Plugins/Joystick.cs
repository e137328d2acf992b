// Stand-in for the on-screen touch Joystick: no touch screen here, so it stays centred and untouched.
using UnityEngine;

public class Joystick : MonoBehaviour
{
    public Vector2 position;

    public bool OnFinger()
    {
        return false;
    }
}
