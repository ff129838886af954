/*
 * Base class for processes that run for a fixed time on a countdown timer. Update advances the
 * timer, progress and finish checks read it, and Reset swaps in a new timer whose length is the
 * stored base time times a ratio.
 */
using UnityEngine;

abstract class AbstractTimedProcess : TimedProcess
{
    private float time;
    private CountdownTimerUtil timer;

    public AbstractTimedProcess(float time)
    {
        this.time = time;
        this.timer = new CountdownTimerUtil(time);
    }

    public virtual void Update()
    {
        this.GetTimer().Update();
    }

    public virtual void Reset(float timeRatio)
    {
        // Builds a new timer instead of rewinding the old one, and keeps the base time as it was.
        // For example, a base of 4 with ratio 0.5 gives a 2-second countdown.
        this.timer = new CountdownTimerUtil(this.time * timeRatio);
    }

    public float GetProcessedTime()
    {
        return this.GetTimer().GetPolledTime();
    }

    public float GetProcessedTimeRatio()
    {
        return this.GetTimer().GetRatio();
    }

    public bool IsFinished()
    {
        return this.GetTimer().HasElapsed();
    }

    protected CountdownTimerUtil GetTimer(){
        return this.timer;
    }
    
    protected float GetTimeRatio()
    {
        return this.GetTimer().GetRatio();
    }
}
