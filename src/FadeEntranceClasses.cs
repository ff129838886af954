/*
 * Fade-entrance tween kinds and item kinds, with explicit values starting at zero.
 */
using UnityEngine;

public enum FadeEntranceTweenType
{
    SHOW = 0,
    FADE_UPWARD = 1,
    FADE_DOWNWARD_BOUNCE = 2
};

public enum FadeEntranceItemType
{
    SPRITE = 0,
    ANIMATED_SPRITE = 1,
    BUTTON = 2,
}
