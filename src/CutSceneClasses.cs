/*
 * Six cut-scene animation styles and three end styles, each numbered from zero.
 */
using UnityEngine;

public enum CutSceneAnimationStyle
{
    QUEUE,
    QUEUE_START,
    QUEUE_END,
    STOP_OTHERS,
    WAIT,
    QUEUE_START_INSTANT,
}

public enum CutSceneEndStyle
{
    STOP,
    FINISH,
    HIDE,
}
