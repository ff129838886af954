/*
 * Animates a trophy and its glow by resizing their pixel insets around each sprite's original
 * centre, driven by a delta the caller passes to Update. Initialize records the step durations and
 * the original insets, and Play resets the flags and enters SHOW_GLOW. StartStep sets visibility
 * and the current and target sizes for a step. Update adds delta to _polledTime and hands the
 * step's handler a flag that is true once the step's time is used up. In SHOW_GLOW the trophy is
 * hidden and the glow grows from 1 by 1 to its original size, after which UpdateShowGlow calls
 * StartStep(SHOW_TROPHY).
 */
using System.Collections.Generic;
using UnityEngine;

internal class TrophyScaleIn
{
    private const float _glowTargetTime = 0.7f;
    /// <summary>
    /// Step durations in seconds, read by StartStep; a step with no entry would make the lookup
    /// throw KeyNotFoundException.
    /// </summary>
    private Dictionary<TrophyAnimationStep, float> _animationTime = new Dictionary<TrophyAnimationStep, float>();
    private Sprite2D _trophy;
    private Sprite2D _glow;
    private bool _playing;
    private bool _glowEnd;
    private float _polledTime;
    private float _targetTime;
    private float _glowPolledTime;
    private TrophyAnimationStep _step;
    private Rect _originalTrophySize;
    private Rect _originalGlowSize;
    private Rect _currentTrophySize;
    private Rect _currentGlowSize;
    private Rect _targetTrophySize;
    private Rect _targetGlowSize;

    public void Initialize(Sprite2D trophy, Sprite2D glow)
    {
        // Dictionary.Add throws on a repeated key, so Initialize may run only once per instance.
        this._animationTime.Add(TrophyAnimationStep.SHOW_GLOW, 0.5f);
        this._animationTime.Add(TrophyAnimationStep.SHOW_TROPHY, 0.3f);
        this._animationTime.Add(TrophyAnimationStep.BOUNCE_IN, 0.2f);
        this._animationTime.Add(TrophyAnimationStep.BOUNCE_OUT, 0.2f);
        this._trophy = trophy;
        this._glow = glow;
        // The original insets are the fixed reference: every step's sizes are built from them, and
        // ScaleSprite centres against them.
        this._originalTrophySize = this._trophy.GetPixelInset();
        this._originalGlowSize = this._glow.GetPixelInset();
        this._currentTrophySize = this._originalTrophySize;
        this._currentGlowSize = this._originalGlowSize;
        this._targetTrophySize = this._originalTrophySize;
        this._targetGlowSize = this._originalGlowSize;
    }

    public void Play()
    {
        this._playing = true;
        this._glowEnd = false;
        this._glowPolledTime = 0f;
        this.StartStep(TrophyAnimationStep.SHOW_GLOW);
    }

    private void StartStep(TrophyAnimationStep step)
    {
        this._step = step;
        // Resetting the clock here makes each step measure its own duration from zero.
        this._polledTime = 0f;
        this._targetTime = this._animationTime[step];
        switch (step)
        {
            case TrophyAnimationStep.SHOW_GLOW:
                this._trophy.SetVisible(false);
                this._glow.SetVisible(true);
                // Both sprites collapse to 1 by 1 at their original corner. The trophy's target
                // equals its current size, so it stays collapsed while hidden during this step.
                this._currentTrophySize = new Rect(this._originalTrophySize.x, this._originalTrophySize.y, 1f, 1f);
                this._currentGlowSize = new Rect(this._originalGlowSize.x, this._originalGlowSize.y, 1f, 1f);
                this._targetTrophySize = this._currentTrophySize;
                this._targetGlowSize = this._originalGlowSize;
                break;

            case TrophyAnimationStep.SHOW_TROPHY:
                this._trophy.SetVisible(true);
                // Each later step starts from the previous step's target, so sizes carry on
                // without a jump.
                this._currentTrophySize = this._targetTrophySize;
                this._currentGlowSize = this._targetGlowSize;
                // The trophy target grows to 1.2 times the original, while the glow target shrinks
                // to half.
                this._targetTrophySize = new Rect(this._originalTrophySize.x, this._originalTrophySize.y, this._originalTrophySize.width * 1.2f, this._originalTrophySize.height * 1.2f);
                this._targetGlowSize = new Rect(this._originalGlowSize.x, this._originalGlowSize.y, this._originalGlowSize.width / 2f, this._originalGlowSize.height / 2f);
                break;

            case TrophyAnimationStep.BOUNCE_IN:
                this._currentTrophySize = this._targetTrophySize;
                // BOUNCE_IN runs from 1.2 down to 0.5 times the original size, and BOUNCE_OUT then
                // targets the original again.
                this._targetTrophySize = new Rect(this._originalTrophySize.x, this._originalTrophySize.y, this._originalTrophySize.width * 0.5f, this._originalTrophySize.height * 0.5f);
                break;

            case TrophyAnimationStep.BOUNCE_OUT:
                this._currentTrophySize = this._targetTrophySize;
                this._targetTrophySize = this._originalTrophySize;
                break;
        }
    }

    private float GetCurrentFloat(float current, float target, float ratio)
    {
        // Both branches give current + (target - current) * ratio; e.g. current 1, target 201 and
        // ratio 0.5 give 101.
        if (current > target)
        {
            return (current - ((current - target) * ratio));
        }
        return (current + ((target - current) * ratio));
    }

    private Vector2 GetCurrentVector2(Rect current, Rect target, float ratio)
    {
        return new Vector2(this.GetCurrentFloat(current.width, target.width, ratio), this.GetCurrentFloat(current.height, target.height, ratio));
    }

    private float GetRatioFromOrig(float orig, float current)
    {
        if (orig > current)
        {
            return (1f - ((orig - current) / orig));
        }
        return (1f - ((current - orig) / orig));
    }

    private void ScaleGlow(float ratio)
    {
        Vector2 currentVector = this.GetCurrentVector2(this._currentGlowSize, this._targetGlowSize, ratio);
        this.ScaleSprite(this._glow, this._originalGlowSize, currentVector.x, currentVector.y);
    }

    private void ScaleSprite(Sprite2D spr, Rect original, float width, float height)
    {
        // For example, with original x = 0, width 100 and current width 80, x becomes
        // (100 - 80)/2 = 10, keeping the sprite centred.
        spr.SetPixelInset(new Rect(original.x + ((original.width - width) / 2f), original.y + ((original.height - height) / 2f), width, height));
    }

    private void ScaleTrophy(float ratio)
    {
        Vector2 currentVector = this.GetCurrentVector2(this._currentTrophySize, this._targetTrophySize, ratio);
        this.ScaleSprite(this._trophy, this._originalTrophySize, currentVector.x, currentVector.y);
    }

    public void Update(float delta)
    {
        if (this._playing)
        {
            this._polledTime += delta;
            switch (this._step)
            {
                case TrophyAnimationStep.SHOW_GLOW:
                    // The flag is true once _polledTime reaches the step's duration, which tells
                    // the handler to finish the step.
                    this.UpdateShowGlow(this._polledTime >= this._targetTime);
                    break;

                case TrophyAnimationStep.SHOW_TROPHY:
                    this.UpdateShowTrophy(this._polledTime >= this._targetTime);
                    this.UpdateHideGlow();
                    break;

                case TrophyAnimationStep.BOUNCE_IN:
                    this.UpdateBounceIn(this._polledTime >= this._targetTime);
                    this.UpdateHideGlow();
                    break;

                case TrophyAnimationStep.BOUNCE_OUT:
                    this.UpdateBounceOut(this._polledTime >= this._targetTime);
                    this.UpdateHideGlow();
                    break;
            }
        }
    }

    private void UpdateBounceIn(bool end)
    {
    }

    private void UpdateBounceOut(bool end)
    {
    }

    private void UpdateHideGlow()
    {
    }

    private void UpdateShowGlow(bool end)
    {
        if (end)
        {
            // Scaling at ratio 1 sets the exact final size, since _polledTime can overshoot
            // _targetTime by up to a frame.
            this.ScaleGlow(1f);
            this.StartStep(TrophyAnimationStep.SHOW_TROPHY);
        }
        else
        {
            // E.g. 0.25 s into the 0.5 s glow step gives a ratio of 0.5, halfway from 1 by 1 to
            // the original glow size.
            this.ScaleGlow(this._polledTime / this._targetTime);
        }
    }

    private void UpdateShowTrophy(bool end)
    {
    }

    /// <summary>
    /// Animation phases; each has a duration entry in _animationTime and a case in StartStep and in
    /// Update.
    /// </summary>
    private enum TrophyAnimationStep
    {
        SHOW_GLOW,
        SHOW_TROPHY,
        BOUNCE_IN,
        BOUNCE_OUT
    }
}
