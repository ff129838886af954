/*
 * Five falling-sprite states with implicit values 0 to 4, in the order listed.
 */
using UnityEngine;

public enum FallingSpriteStates
{
    FALL,
    BOUNCE_START,
    BOUNCE_FALL,
    WAIT_FOR_SMOKE,
    FADE_OUT_COLOR,
}
