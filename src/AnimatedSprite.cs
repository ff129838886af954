/*
 * Wraps one named GameObject that holds a frame animation in one of two modes. The first
 * constructor takes a list of Sprite2D frames driven by an AnimatedSpriteController; the second
 * loads a single AnimatedSprite3D component from a png path. Most methods check whether
 * _animatedSprite3D is set and forward to it, and otherwise apply the change to each Sprite2D
 * frame. A few methods call _animatedSprite3D directly, so they apply only in the 3D mode.
 * DestroyAnimation tears down the controller, the 3D component and the group object.
 */
using UnityEngine;
using System.Collections.Generic;
public class AnimatedSprite
{
	/// <summary>
	/// Created by the field initializer, so every instance, in either mode, owns a new GameObject.
	/// </summary>
	private GameObject _Animation = new GameObject();
	private AnimatedSpriteController _controller;
	private List<Sprite2D> _sprites;
	public AnimatedSprite3D _animatedSprite3D;
	/// <summary>
	/// Per-frame offsets indexed in parallel with _sprites; FlipHorizontally reads them.
	/// </summary>
	public List<Vector2> _centers=new List<Vector2>();
	/// <summary>
	/// Frame mode: each frame is reparented under the group, and the controller is added to that
	/// same group and drives the list.
	/// </summary>
	public AnimatedSprite(string name,List<Sprite2D> sprites)
	{
		_Animation.name = name;

		foreach(Sprite2D sprite in sprites)
		{
			sprite.GetGameObject().transform.parent = _Animation.transform;
		}

		_controller = _Animation.AddComponent<AnimatedSpriteController>();
		_controller.Initialize(sprites);
		_sprites = sprites;
	}

    /// <summary>
    /// 3D mode: _sprites is left empty, so loops over frames do nothing and only the 3D component
    /// is used.
    /// </summary>
    public AnimatedSprite(string name, string pngfilePath, GameObject parent = null)
    {
        _Animation.name = name;
        if (_animatedSprite3D == null)
        {
            _animatedSprite3D = _Animation.AddComponent<AnimatedSprite3D>();
            Assertion.AssertNotNull(_animatedSprite3D, "AnimatedSprite(name) is null");
        }
        _animatedSprite3D.Initialize(name, pngfilePath);
        _animatedSprite3D.SetPosition(-500, 0, 0);
        _sprites = new List<Sprite2D>();
        if (parent != null)
        {
            SetParent(parent);
        }
    }

    public AnimatedSpriteController GetAnimationController()
    {
    	return _controller;
    }

    public void SetVisible(bool val)
    {
    	if(_Animation!=null)
    		_Animation.SetActiveRecursively(val);
    }

    public bool GetVisibility()
    {
        return _animatedSprite3D.GetVisible();
    }

    public GameObject GetAnimationGroup()
    {
    	return _Animation;
    }

    /// <summary>
    /// In 3D mode only z is forwarded.
    /// </summary>
    public void Set3DWorldPosition(float x, float y, float z)
    {
        foreach (Sprite2D sprite in _sprites)
        {
            sprite.Set3DWorldPosition(x, y, z);
        }
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.SetZPosition(z);
        }
    }

    public void SetZPosition(float z)
    {
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.SetZPosition(z);
        }
        else
        {
            foreach (Sprite2D sprite in _sprites)
            {
                sprite.SetZPosition(z);
            }
        }
    }

    /// <summary>
    /// Returns 0 in frame mode.
    /// </summary>
    public float GetZPosition()
    {
        if (_animatedSprite3D != null)
        {
            return _animatedSprite3D.GetSprite().GetZPosition();
        }
        return 0;
    }
    public float AdjustLayering()
    {
        return _animatedSprite3D._sprite.AdjustLayering();
    }
    public void SetSpriteBase(float f)
    {
        _animatedSprite3D._sprite._spriteBase = f;
    }

    /// <summary>
    /// Moves each frame's pixel inset so that its corner, or its center when center is true, sits
    /// at px,py. For example, a 100x50 frame centered at (200,300) gets x 150 and y 275.
    /// </summary>
    public void SetPositionPixelInset(float px,float py, bool center = false)
    {
        foreach (Sprite2D sprite in _sprites)
        {
            float x = px;
            float y = py;
            Rect insetrect = sprite.GetTextureRect();
            if (center)
            {
                x = x - (insetrect.width / 2);
                y = y - (insetrect.height / 2);
            }
            insetrect.x = x;
            insetrect.y = y;
            sprite.SetPixelInset(insetrect);
            sprite.UpdateBoundingBoxByPixelInset();
        }
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.SetPosition(px, py, center);
        }
    }

    /// <summary>
    /// w and h are multipliers applied to the rect returned by RemoveScaleFromRect.
    /// </summary>
    public void SetSize(float w, float h)
    {
        for (int i = 0; i < _sprites.Count; i++)
        {
            Sprite2D sprite = _sprites[i];
            Rect insetrect = sprite.RemoveScaleFromRect(sprite.GetPixelInset());
            insetrect.width *= w;
            insetrect.height *= h;

            sprite.SetPixelInset(insetrect);
        }
    }

    public void SetPosition(float x, float y, bool center = false)
    {
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.SetPosition(x, y, center);
        }
        else
        {
            // Frames are offset by how far their anchor differs from the first frame's anchor. For
            // example, with a first anchor of (10,0), a frame anchor of (14,2) and a target of
            // (100,50), that frame is placed at (96,48).
            Vector2 deltaAnchor = new Vector2(0, 0);

            for (int i = 0; i < _sprites.Count; i++)
            {
                Sprite2D sprite = _sprites[i];
                if (i == 0)
                {
                    deltaAnchor = sprite._anchor;
                }
                float _x = x;
                float _y = y;
                _x -= sprite._anchor.x - deltaAnchor.x;
                _y -= sprite._anchor.y - deltaAnchor.y;
                sprite.SetPosition(_x, _y, center);
            }
        }
    }
    public void SetBottomPosition(float x, float y, bool center = false)
    {
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.SetBottomPosition(x, y, center);
        }
        else
        {
            // The first frame's size stands for the whole strip. For example, with a 40x60 frame
            // and (100,200), x becomes 80 and y becomes 140, or 170 when center is true, before
            // SetPosition runs.
            Vector2 size = _sprites[0].GetSize();
            if (!center)
            {
                y -= size.y;
            }
            else
            {
                y -= size.y / 2;
            }
            x -= size.x / 2;

            SetPosition(x, y, center);
        }
    }
    public Vector2 GetBottomPosition(bool center = false)
    {
        if (_animatedSprite3D != null)
        {
            return _animatedSprite3D.GetBottomPosition(center);
        }
        // Frame mode reports the first frame's position.
        return _sprites[0].GetBottomPosition(center);
    }

    public Vector2 GetPosition(bool center = false)
    {
        if (_animatedSprite3D != null)
        {
            return _animatedSprite3D.GetPosition(center);
        }
        return _sprites[0].GetPosition(center);
    }

    public bool HitTest(float x, float y)
    {
        if (_animatedSprite3D == null)
        {
            bool iHit = false;
            // Returns true as soon as any frame is hit.
            foreach (Sprite2D sprite in _sprites)
            {
                iHit = sprite.HitTest(x, y);
                if (iHit)
                {
                    break;
                }
            }
            return iHit;
        }
        return _animatedSprite3D._sprite.HitTest(x, y);
    }

    public Rect GetRect()
    {
        if (_animatedSprite3D == null)
        {
            Rect rect = new Rect();
            // Each pass overwrites rect, so the result is the last frame's unscaled inset, or a
            // zero Rect when there are no frames.
            foreach (Sprite2D sprite in _sprites)
            {
                rect = sprite.RemoveScaleFromRect(sprite.GetPixelInset());
            }
            return rect;
        }
        return _animatedSprite3D.GetRect();
    }

    public Sprite2D GetSprite2D(int idx)
    {
        // An out-of-range index returns null instead of throwing.
        if (idx >= 0 && idx < _sprites.Count)
        {
            return _sprites[idx];
        }
        return null;
    }

    public Sprite GetSprite(int idx = 0)
    {
        // Frame mode has no single Sprite, so this returns null.
        if (_animatedSprite3D == null)
        {
            return null;
        }
        return _animatedSprite3D.GetSprite(); 
    }

    public void SetAlpha(float alpha)
    {
        foreach (Sprite2D sprite in _sprites)
        {
            sprite.SetAlpha(alpha);
        }
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.SetAlpha(alpha);
        }
    }

    public void SetColor(Color col)
    {
        foreach (Sprite2D sprite in _sprites)
        {
            sprite.SetColor(col);
        }
        if (_animatedSprite3D != null)
        {
                _animatedSprite3D.GetSprite().SetColor(col);
        }
    }

    public void SetCallBack(string cback, object parent, object[] param = null)
    {
        // Frame mode has no callback here, so the call does nothing.
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.SetCallBack(cback, parent, param);
        }
    }
    public void RemoveCallBack()
    {
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.RemoveCallBack();
        }
    }
    public void DeactivateMe()
    {
        _animatedSprite3D.DeactivateMe();
    }
    public void DestroyAnimation()
    {
        // The controller was added to _Animation, so destroying its gameObject also destroys the
        // group; RemoveFromSingle runs first.
        if (_controller != null)
        {
            _controller.RemoveFromSingle();
            GameObject.Destroy(_controller.gameObject);
            GameObject.Destroy(_controller);
        }
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.DestroyAnimation();
        }
        _animatedSprite3D = null;
        
        GameObject.Destroy(_Animation);
	}

    public void SetDefaultColor()
    {
        // Opaque white.
        Color _col = new Color();
        _col.r = 1;
        _col.g = 1;
        _col.b = 1;
        _col.a = 1;
        foreach (Sprite2D sprite in _sprites)
        {
            sprite.SetColor(_col);
        }
        if (_animatedSprite3D != null)
        {
                _animatedSprite3D.GetSprite().SetColor(_col);
        }
    }

    public void FlipSprites()
    {
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.FlipSprites();
        }
        else
        {
            // The bottom position is captured before flipping and restored afterwards, so the
            // strip flips in place.
            Vector2 position = _sprites[0].GetBottomPosition();
            foreach (Sprite2D sprite in _sprites)
            {
                sprite.FlipSprite();
            }
            SetBottomPosition(position.x, position.y);
        }
    }

    public void Play(bool loop = true, float updateframe = 0.06f, string playAt = "main", int atframe = 0, bool random = false)
    {
        // Frame mode does not play here; its controller is reached through GetAnimationController.
        if (_animatedSprite3D == null)
        {
            return;
        }
        _animatedSprite3D.Play(loop, updateframe, playAt, atframe, random);
    }

    public void DisplayFrame(int framdIdx)
    {
        _animatedSprite3D.ShowFrame(framdIdx);
    }

    public void Pause()
    {
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.Pause();
        }
    }

    public void UnPause()
    {
        _animatedSprite3D.UnPause();
    }

    public void SetParent(GameObject parent)
    {
        // A null parent leaves the current parent unchanged.
        if (parent == null)
        {
            return;
        }
        _Animation.transform.parent = parent.transform;
    }

    public void FlipHorizontally()
    {
        if (_animatedSprite3D != null)
        {
            _animatedSprite3D.FlipSprites();
        }
        else
        {
            for (int i = 0; i < _sprites.Count; i++)
            {
                Sprite2D actsprite = _sprites[i];
                Rect sprect = actsprite.GetPixelInset();
                // A negative width mirrors the frame; when an offset exists, x is shifted by that
                // frame's center x.
                sprect.width *= -1;
                if (i < _centers.Count)
                {
                    sprect.x = sprect.x - _centers[i].x;
                }
                actsprite.SetPixelInset(sprect);

            }
        }
    }
}
