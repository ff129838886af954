/*
 * Animates the entrance of one on-screen element, which is a Sprite, AnimatedSprite,
 * AnimatedSprite3D or Button whose position is recorded at construction. The tween type switches
 * fading, vertical movement and a bounce on or off. Play shows the first frame, and each Update
 * advances one timer that drives alpha and height until the duration has passed. The same timer
 * clears a queued flag at the queue time, which a caller can poll to decide when the next item may
 * start. The item counts as ended only once both times have passed.
 */
using UnityEngine;

public class FadeEntranceItem
{
    //CONSTANTS
    private const float BOUNCE_HEIGHT = 10.0f;

    //CLASS VARIABLES
    private FadeEntranceItemType _spriteType;
    private FadeEntranceTweenType _tweenType;
    private Sprite _sprite;
    private AnimatedSprite _animatedSprite;
    private AnimatedSprite3D _animatedSprite3D;
    private Button _button;

    private float _duration;
    private float _queueTime;
    private float _yOffset;
    private Vector2 _originalPosition;
    /// <summary>
    /// Play sets both flags; Update clears _queue at _queueTime and _playing at _duration, in
    /// whichever order those times come.
    /// </summary>
    private bool _queue = true;
    private bool _playing;

    private bool _hasBounce;
    private bool _hasFade = true;
    private bool _hasMovement;

    /// <summary>
    /// Progress of the tween from 0 to 1, used both as alpha and as the interpolation factor for
    /// height.
    /// </summary>
    private float _currentRatio;
    private float _polledTime;

    public FadeEntranceItem(Sprite sprite, FadeEntranceTweenType tweenType, float duration, float queueTime){
        _sprite = sprite;
        _spriteType = FadeEntranceItemType.SPRITE;
        _tweenType = tweenType;
        _duration = duration;
        _queueTime = queueTime;
        _originalPosition = sprite.GetPosition(false);
        // Sprites start at their recorded y minus 100 and interpolate back to it.
        _yOffset = -100.0f;

        InitializeAnimationValues();
    }

    public FadeEntranceItem(AnimatedSprite animatedSprite, FadeEntranceTweenType tweenType, float duration, float queueTime){
        _animatedSprite = animatedSprite;
        _spriteType = FadeEntranceItemType.ANIMATED_SPRITE;
        _tweenType = tweenType;
        _duration = duration;
        _queueTime = queueTime;

        _originalPosition = _animatedSprite.GetPosition(false);

        // Animated items start at their recorded y plus 15 and move onto it.
        _yOffset = 15.0f;

        InitializeAnimationValues();
    }

    public FadeEntranceItem(AnimatedSprite3D animatedSprite, FadeEntranceTweenType tweenType, float duration, float queueTime){
        _animatedSprite3D = animatedSprite;
        // The 3D variant shares the ANIMATED_SPRITE type, so the setters below check which of the
        // two references is non-null.
        _spriteType = FadeEntranceItemType.ANIMATED_SPRITE;
        _tweenType = tweenType;
        _duration = duration;
        _queueTime = queueTime;

        _originalPosition = _animatedSprite3D.GetPosition(false);

        _yOffset = 15.0f;

        InitializeAnimationValues();
    }

    public FadeEntranceItem(Button button, FadeEntranceTweenType tweenType, float duration, float queueTime){
        _button = button;
        _spriteType = FadeEntranceItemType.BUTTON;
        _tweenType = tweenType;
        _duration = duration;
        _queueTime = queueTime;
        // _yOffset is left at 0 here, so a FADE_UPWARD button does not move, and only the bounce
        // overshoot would move it.
        _originalPosition = button.GetPosition();
        InitializeAnimationValues();
    }

    private void InitializeAnimationValues()
    {
        // Any tween type without a case keeps the field defaults: fade on, movement and bounce
        // off.
        switch (_tweenType)
        {
            case FadeEntranceTweenType.FADE_DOWNWARD_BOUNCE:
                _hasFade = true;
                _hasBounce = true;
                _hasMovement = true;
                break;
            case FadeEntranceTweenType.FADE_UPWARD:
                _hasFade = true;
                _hasBounce = false;
                _hasMovement = true;
                break;
            case FadeEntranceTweenType.SHOW:
                _hasFade = false;
                _hasBounce = false;
                _hasMovement = false;
                break;
            default:
                break;
        }
    }

    public bool HasEnded()
    {
        return (!_playing && !_queue);
    }

    public bool IsQueued()
    {
        return (_queue);
    }

    public bool IsPlaying()
    {
        return (_playing);
    }

    public string GetName()
    {
        switch (_spriteType)
        {
            case FadeEntranceItemType.ANIMATED_SPRITE:
                return _animatedSprite.GetAnimationGroup().name;
            case FadeEntranceItemType.SPRITE:
                return _sprite.GetGameObject().name;
            case FadeEntranceItemType.BUTTON:
                return _button._buttonname;
            default:
                return string.Empty;
        }
    }

    public void Play()
    {
        // Restarts from zero and applies the first frame: alpha 0 at the offset start position for
        // moving fades, or hidden for SHOW.
        _polledTime = 0.0f;
        _currentRatio = 0.0f;
        _playing = true;
        _queue = true;

        UpdateVisibility(true);
        UpdateAlpha();
        UpdatePosition();
    }

    public void Update()
    {

        if (HasEnded())
        {
            return;
        }

        // The queue check comes before the playing check, so an item whose queue time is longer
        // than its duration keeps counting after its tween has finished.
        _polledTime += Time.deltaTime;
        if (_polledTime >= _queueTime)
        {
            _queue = false;
        }

        if (!_playing)
        {
            return;
        }

        // Example: duration 0.2 with 0.1 s elapsed gives 0.5. The cap keeps the last frame, where
        // elapsed time overshoots, at exactly 1.
        _currentRatio = _polledTime / _duration;

        if (_currentRatio > 1.0f)
        {
            _currentRatio = 1.0f;
        }

        UpdateAlpha();
        UpdatePosition();
        UpdateVisibility(false);

        // Playing stops only after a frame at ratio 1 has been applied, so the element ends at
        // full alpha and at its original y.
        if (_polledTime >= _duration)
        {
            _playing = false;
        }
    }

    private void UpdateVisibility(bool isInitialize)
    {
        // SHOW items are hidden by Play and made visible on the first Update while playing; other
        // tweens are made visible by Play and left alone afterwards.
        if (_tweenType == FadeEntranceTweenType.SHOW && isInitialize)
        {
            SetVisible(false);
        }
        else if (isInitialize || _tweenType == FadeEntranceTweenType.SHOW)
        {
            SetVisible(true);
        }
    }

    private void UpdateAlpha()
    {
        if (!_hasFade)
        {
            return;
        }

        SetAlpha(_currentRatio);
    }

    private void UpdatePosition()
    {
        if (!_hasMovement)
        {
            return;
        }

        SetPosition(GetPositionFromRatio(_originalPosition.y, _yOffset));
    }

    public void SetPosition(float yPosition)
    {
        switch (_spriteType)
        {
            case FadeEntranceItemType.SPRITE:
                _sprite.SetPosition(_originalPosition.x, yPosition, false, true);
                break;
            case FadeEntranceItemType.ANIMATED_SPRITE:
                if (_animatedSprite != null)
                {
                    _animatedSprite.SetPosition(_originalPosition.x, yPosition, false);
                }

                if (_animatedSprite3D != null)
                {
                    _animatedSprite3D.SetPosition( _originalPosition.x, yPosition, false );
                }
                break;
            case FadeEntranceItemType.BUTTON:
                _button.SetPosition(_originalPosition.x, yPosition, false);
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Buttons have no alpha branch, so fading has no effect on them.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        switch (_spriteType)
        {
            case FadeEntranceItemType.SPRITE:
                _sprite.SetAlpha(alpha);
                break;
            case FadeEntranceItemType.ANIMATED_SPRITE:
                if (_animatedSprite != null)
                {
                    _animatedSprite.SetAlpha(alpha);
                }

                if (_animatedSprite3D != null)
                {
                    _animatedSprite3D.SetAlpha( alpha );
                }
                break;
            case FadeEntranceItemType.BUTTON:
                break;
            default:
                break;
        }
    }

    public void SetVisible(bool visible)
    {
        switch (_spriteType)
        {
            case FadeEntranceItemType.SPRITE:
                _sprite.SetVisible(visible);
                break;
            case FadeEntranceItemType.ANIMATED_SPRITE:
                if (_animatedSprite != null)
                {
                    _animatedSprite.SetVisible(visible);
                }
                
                if(_animatedSprite3D != null)
                {
                    _animatedSprite3D.SetVisible( visible );
                }
 
                break;
            case FadeEntranceItemType.BUTTON:
                _button.SetVisible(visible);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Interpolates linearly from A to B by R. With bounce, the first 80% of the ratio goes from
    /// original plus offset to original plus BOUNCE_HEIGHT, and the last 20% goes from there back
    /// to original. Example with offset -100: ratio 0.4 gives R 0.5 and y = original - 45; ratio
    /// 0.8 gives original + 10; ratio 1 gives original.
    /// </summary>
    private float GetPositionFromRatio(float original, float offset)
    {
        float A = original + offset;
        float B = original;
        float R = _currentRatio;

        if (_hasBounce)
        {
            if (_currentRatio < 0.8f)
            {
                R = _currentRatio / 0.8f;
                B += BOUNCE_HEIGHT;
            }
            else
            {
                R = (_currentRatio - 0.8f) / 0.2f;
                A = original + BOUNCE_HEIGHT;
            }
        }

        return A + (B - A) * R;
    }

    /// <summary>
    /// Releases the reference for the item's type, so the item should not be animated afterwards.
    /// </summary>
    public void Clear()
    {
        switch (_spriteType)
        {
            case FadeEntranceItemType.SPRITE:
                _sprite = null;
                break;
            case FadeEntranceItemType.ANIMATED_SPRITE:
                _animatedSprite = null;
                _animatedSprite3D = null;
                break;
            case FadeEntranceItemType.BUTTON:
                _button = null;
                break;
            default:
                break;
        }
    }
}
