using UnityEngine;

public class Timer
{
    private float duration;
    private float elapsedTime;

    public Timer(float duration)
    {
        this.duration = duration;
    }

    // Advances the timer by the frame's time, so it only runs while it is being checked
    public bool HasTimerRunOut()
    {
        elapsedTime = Mathf.Min(elapsedTime + Time.deltaTime, duration);
        return elapsedTime >= duration;
    }

    public bool IsRunning()
    {
        return elapsedTime < duration;
    }

    public void Reset()
    {
        elapsedTime = 0f;
    }

    public float GetElapsedTime()
    {
        return elapsedTime;
    }

    public float GetElapsedTimeNormalized()
    {
        return elapsedTime / duration;
    }
}
