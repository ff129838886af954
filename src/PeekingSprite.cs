/*
 * Moves a sprite back and forth along a straight path from _start to _goal. Update first raises
 * _timer to _life and then runs it back to zero. It then pauses for _wait seconds before
 * repeating. Each moving frame passes _timer / _life to SetRatio. Show or Play starts the cycle,
 * and Hide or Stop halts it. _life must be set above zero before Update runs, because the
 * constructor leaves it at 0.
 */
using UnityEngine;

public class PeekingSprite : Sprite
{
    public Vector2 _start;
    public Vector2 _goal;
    public bool _active;
    public float _life;
    public float _timer;
    public float _wait;
    private bool _reverse;
    private Vector2 _startSize;
    private bool _waiting;

    public PeekingSprite()
    {
        _life = 0f;
        _timer = 0f;
    }

    public void Hide()
    {
        SetVisible(false);
        _active = false;
    }

    public void Play()
    {
        if (Singleton.GetInstance()._useEffects)
        {
            this.Show();
        }
    }

    public void SetPathPositions(float x1, float y1, float x2, float y2)
    {
        _start = new Vector2(x1, y1);
        _goal = new Vector2(x2, y2);
        SetPosition(x1, y1, false, true);
    }

    public void SetRatio(float ratio)
    {
        Vector2 vec = Utils.VectorInterpolate(ratio, _start, _goal);
        SetPosition(vec.x, vec.y, true, true);
    }

    public void Show()
    {
        _active = true;
        _timer = 0f;
        SetVisible(true);
        // Places the sprite just past _start on the path as it becomes visible.
        SetRatio(0.0001f);
    }

    public void Stop()
    {
        _active = false;
    }

    public void Update()
    {
        if (_active)
        {
            if (_waiting)
            {
                // SetRatio is not called while waiting, so the sprite rests where the reverse leg
                // left it, at _start.
                _timer += Time.deltaTime;
                if (_timer >= _wait)
                {
                    _waiting = false;
                    _timer = 0f;
                }
            }
            else
            {
                if (_reverse)
                {
                    _timer -= Time.deltaTime;
                    if (_timer <= 0f)
                    {
                        _timer = 0f;
                        _reverse = false;
                        _waiting = true;
                    }
                }
                else
                {
                    _timer += Time.deltaTime;
                    if (_timer >= _life)
                    {
                        // Clamping keeps the ratio at exactly 1 on the turning frame; e.g. with
                        // _life 0.5 and _timer reaching 0.52, the ratio is 1, not 1.04.
                        _timer = _life;
                        _reverse = true;
                    }
                }
                SetRatio(_timer / _life);
            }
        }
    }
}
