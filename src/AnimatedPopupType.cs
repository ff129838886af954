/*
 * Names the step kinds an animated popup sequence can use.
 */
using UnityEngine;

public enum AnimatedPopupType
{
    show,
    hide,
    scale,
    alpha,
    move,
    play,
    hide_anim,
    play_batch,
    hide_batch,
    play_clip,
    play_sfx,
    wait,
    bg_alpha
}
