using System;
using UnityEngine;

/// <summary>
/// Counts down a fixed duration while UpdateTimer is called each frame, and raises OnEnd when it
/// runs out. It starts stopped; ResetTimer starts it again from the full duration.
/// </summary>
public class Timer
{
    public event Action OnEnd;

    private readonly float duration;
    private float remaining;
    private bool running;

    public Timer(float duration)
    {
        this.duration = duration;
    }

    public void ResetTimer()
    {
        remaining = duration;
        running = true;
    }

    public void Stop()
    {
        running = false;
    }

    public void UpdateTimer()
    {
        if (!running)
        {
            return;
        }

        remaining -= Time.deltaTime;
        if (remaining <= 0f)
        {
            running = false;
            if (OnEnd != null)
            {
                OnEnd();
            }
        }
    }
}
