/*
 * Contract that applies an interpolation step to a Sprite at a ratio and reports the ratio.
 */
using UnityEngine;

public interface Interpolate
{
    // ratio:   0 - 1
    void Interpolate(float ratio, Sprite spr);

    float GetRatio();
}
