// Stand-in for NGUI's tweens (UITweener, TweenScale, TweenAlpha, TweenPosition, TweenColor): they animate nothing,
// but run their time as NGUI does and call the finished callback after delay + duration of game time on the engine loop.
using System;
using UnityEngine;

public class UITweener : MonoBehaviour
{
    public float delay = 0f;
    public float duration = 1f;

    // 0 is the start of the tween, 1 its end; playing forward runs towards 1, reverse towards 0.
    private float factor;
    private float direction = 1f;
    private bool started;
    private float startTime;
    private Action finished;

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    // Back to the start of the current direction; the delay counts again at the next play or update.
    public void ResetToBeginning()
    {
        started = false;
        factor = direction < 0f ? 1f : 0f;
    }

    // Replaces the finished callback; it stays for later plays, as in NGUI.
    public void SetOnFinished(Action callback)
    {
        finished = callback;
    }

    private void Play(bool forward)
    {
        direction = forward ? 1f : -1f;
        if (!enabled)
        {
            started = false;
        }
        enabled = true;
    }

    // Runs each frame while enabled (a tween is playing while it is enabled, as in NGUI).
    private void Update()
    {
        if (!started)
        {
            started = true;
            startTime = Time.time + delay;
        }
        if (Time.time < startTime)
        {
            return;
        }
        factor += duration > 0f ? direction * Time.deltaTime / duration : direction;
        if (factor < 1f && factor > 0f)
        {
            return;
        }
        factor = Mathf.Clamp01(factor);
        enabled = false;
        if (finished != null)
        {
            finished();
        }
    }
}

public class TweenScale : UITweener
{
}

public class TweenAlpha : UITweener
{
}

public class TweenPosition : UITweener
{
}

public class TweenColor : UITweener
{
}
