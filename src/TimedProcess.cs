/*
 * Internal contract for an updatable timed process that is reset by a time ratio and reports
 * progress and completion.
 */
using UnityEngine;

interface TimedProcess
{
    void Update();

    void Reset(float timeRatio);
    float GetProcessedTime();
    float GetProcessedTimeRatio();
    bool IsFinished();
}
