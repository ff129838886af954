/*
 * Slides a group of UI elements on and off the screen together, as one window. The Add methods
 * register each element and record its start position, and the Set*Position methods refresh that
 * record. Every movement redraws each element at its start position shifted by one shared offset.
 * StartEntry and StartLeave fill a list of target offsets, and Update then steps through a timed
 * drop, bounce and settle, or a lift and exit. When a move ends, the window can call a method,
 * found by name, on another object. MoveLeft and MoveRight shift the whole group sideways by one
 * screen width.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

public class WindowMovement : MonoBehaviour {

    /// <summary>
    /// Each element list is paired by index with the start-position list of the same kind below it,
    /// so an element and its start must always be added and removed together.
    /// </summary>
    private List<Sprite> _sprites = new List<Sprite>();
    private List<Sprite2D> _sprites2D = new List<Sprite2D>();
	private List<Text> _texts = new List<Text>();
	private List<Button> _buttons = new List<Button>();
	private List<Panel> _panels = new List<Panel>();
    private List<Slider> _sliders = new List<Slider>();
    private List<CheckButton> _checkButtons = new List<CheckButton>();
    private List<PointInterpolate> _pointInterpolations = new List<PointInterpolate>();
    private List<AnimatedSprite> _animatedSprites = new List<AnimatedSprite>();
    private List<AnimatedSprite3D> _animatedSprites3D = new List<AnimatedSprite3D>();

    /// <summary>
    /// Each entry is the base position that SetPositions shifts by the current offset.
    /// </summary>
    private List<Vector2> _sprites2DStart = new List<Vector2>();
    private List<Vector2> _spritesStart = new List<Vector2>();
	private List<Vector2> _textsStart = new List<Vector2>();
	private List<Vector2> _buttonsStart = new List<Vector2>();
	private List<Vector2> _panelStart = new List<Vector2>();
    private List<Vector2> _sliderStart = new List<Vector2>();
    private List<Vector2> _checkButtonStart = new List<Vector2>();
    private List<Vector2> _pointInterpolateStart = new List<Vector2>();
    private List<Vector2> _animatedSpritesStart = new List<Vector2>();
    private List<Vector2> _animatedSprites3DStart = new List<Vector2>();

	private float _travelTime = 0.0f;
	/// <summary>
	/// These are fractions of a movement cycle. Start overwrites them with 0.75, 0.15 and 0.3, and
	/// StartEntry or StartLeave set them to 1.0 when _noBounce is on.
	/// </summary>
	private float _entertime1 = 0.9f, _entertime2 = 0.05f, _leavetime1 = 0.2f;
	private float _enterCycle = ConsVariable.WindowDropTime;
	private float _leaveCycle = ConsVariable.WindowLeaveTime;
	/// <summary>
	/// The value the first entry phase interpolates from.
	/// </summary>
	private float _startY;
	/// <summary>
	/// Holds the current vertical offset during entry. It also holds the horizontal offset used by
	/// MoveLeft and MoveRight, which is 0 when centred and -SCREEN_WIDTH when shifted left.
	/// </summary>
	private float _startOffset = 0.0f;
    /// <summary>
    /// Starts at 0 and only the Add methods lower it, so it stays at or below 0 unless a
    /// Set*Position call overrides it. Animated sprites, check buttons and point interpolations
    /// never change it.
    /// </summary>
    private float _lowestPoint = 0.0f;

	/// <summary>
	/// The offsets that successive phases of the current entry or leave move towards, in order.
	/// </summary>
	private List<float> _targets = new List<float>();

	/// <summary>
	/// Target, argument array and method name for the callback run when leaving finishes.
	/// </summary>
	private object _parent;
	private object[] _parameters;
	private bool _hasCallback = false;
	private string _callbackFunction = string.Empty;

	/// <summary>
	/// The same three values for the callback run when entry finishes.
	/// </summary>
	private object _parentEntrance;
	private object[] _parametersEntrance;
	private string _callbackFunctionEntrance = string.Empty;

    public windowState _state = windowState.HIDDEN;
    public bool _fromBottom = false;
    public bool _noBounce = false;
	
	public void AddSpriteToWindow(Sprite spr) {
        _sprites.Add(spr);

        // For Sprite, Sprite2D, Slider and CheckButton, GetPosition is called with true, the same
        // flag SetPositions passes back when it places them.
        Vector2 s = spr.GetPosition(true);
        _spritesStart.Add(s);

        if (s.y < _lowestPoint)
            _lowestPoint = s.y;
    }

    public void AddSprite2DToWindow(Sprite2D spr) {
        _sprites2D.Add(spr);

        Vector2 s = spr.GetPosition(true);
        _sprites2DStart.Add(s);

        if (s.y < _lowestPoint)
            _lowestPoint = s.y;
    }

    public void AddAnimatedSpriteToWindow(AnimatedSprite aspr) {
        _animatedSprites.Add(aspr);

        // Animated sprites are tracked by their bottom position, and SetPositions restores them
        // with SetBottomPosition.
        Vector2 s = aspr.GetBottomPosition(true);
        _animatedSpritesStart.Add(s);

    }

    public void AddAnimatedSprite3DToWindow(AnimatedSprite3D aspr) {
        _animatedSprites3D.Add(aspr);

        Vector2 s = aspr.GetSprite().GetBottomPosition(true);
        _animatedSprites3DStart.Add(s);

    }

	public void AddTextToWindow(Text txt) {
		_texts.Add(txt);

        Vector2 s = txt.GetPosition();
		_textsStart.Add(s);

        if (s.y < _lowestPoint)
            _lowestPoint = s.y;
	}
	
	public void AddButtonToWindow(Button btn) {
		_buttons.Add(btn);

        Vector2 s = btn.GetPosition();
		_buttonsStart.Add(s);

        if (s.y < _lowestPoint)
            _lowestPoint = s.y;
    }

    public void AddPanelToWindow(Panel pnl) {
        _panels.Add(pnl);

        Vector2 s = pnl.GetPosition();
        _panelStart.Add(s);

        if (s.y < _lowestPoint)
            _lowestPoint = s.y;
    }

    public void AddSliderToWindow(Slider slider) {
        _sliders.Add(slider);

        Vector2 s = slider.GetPosition(true);
        _sliderStart.Add(s);

        if (s.y < _lowestPoint)
            _lowestPoint = s.y;
    }

    public void AddCheckButtonToWindow(CheckButton cbutton) {
        _checkButtons.Add(cbutton);

        Vector2 s = cbutton.GetPosition(true);
        _checkButtonStart.Add(s);
    }

    /// <summary>
    /// Only the start point is stored. SetPositions writes the offset into the interpolation's
    /// _offset rather than moving it.
    /// </summary>
    public void AddPointInterpolate(PointInterpolate pinterpolate) {
        _pointInterpolations.Add(pinterpolate);
        _pointInterpolateStart.Add(pinterpolate.GetStart());
    }

	/// <summary>
	/// Re-reads the sprite's current position as its new base, so later offsets apply from there.
	/// With overrideLowestPoint, the new y replaces _lowestPoint outright, even if it is higher. A
	/// sprite that was never added is ignored.
	/// </summary>
	public void SetSpritePosition(Sprite spr, bool overrideLowestPoint = false) {
		for(int i = 0;i < _sprites.Count;i++) {
			if(_sprites[i] == spr) {
				Vector2 s = spr.GetPosition(true);
				_spritesStart[i] = s;
                if (overrideLowestPoint)
                    _lowestPoint = s.y;

				break;
			}
		}
	}

    public void SetSprite2DPosition(Sprite2D spr, bool overrideLowestPoint = false) {
        for (int i = 0; i < _sprites2D.Count; i++) {
            if (_sprites2D[i] == spr) {
                Vector2 s = spr.GetPosition(true);
                _sprites2DStart[i] = s;
                if (overrideLowestPoint)
                    _lowestPoint = s.y;

                break;
            }
        }
    }

	/// <summary>
	/// Unlike the sprite versions, this keeps scanning after a match, so every entry holding the
	/// same Text is refreshed.
	/// </summary>
	public void SetTextPosition(Text txt, bool overrideLowestPoint = false) { 
		for(int i = 0;i < _texts.Count;i++) {
			if(_texts[i] == txt) {
				Vector2 s = txt.GetPosition();
				_textsStart[i] = s;
                if (overrideLowestPoint)
                    _lowestPoint = s.y;
			}
		}
	}
	
	/// <summary>
	/// Sets the phase fractions that Update uses for the bounce timing.
	/// </summary>
	public void Start() {
        _entertime1 = 0.75f;
        _entertime2 = 0.15f;
        _leavetime1 = 0.3f;
        if (_state == windowState.ENTER)
            StartEntry();
        else if (_state == windowState.LEAVE)
            StartLeave();
	}
	
	/// <summary>
	/// Does nothing if the window is already shown or entering. This places the group at its start
	/// offset right away so it does not flash at its final spot.
	/// </summary>
	public void StartEntry() {
		if(_state == windowState.NORMAL || _state == windowState.ENTER)
			return;

        PrepareForMovement();

		_travelTime = 0.0f;
        
		_targets.Clear();

        // When rising from below, the targets are 10 and -20, then 0. The rise time replaces the
        // entry cycle and stays in effect for later entries.
        if (_fromBottom) {
            _startY = -60.0f;
            _startOffset = _startY;
            if (!_noBounce) {
                _targets.Add(10.0f);
                _targets.Add(-20.0f);
            }
            _enterCycle = ConsVariable.WindowRiseTime;
        }
        else {
            // When dropping from above, the offset must move the lowest element just past the
            // screen top. Subtracting _lowestPoint, which is at most 0, adds the window's depth
            // below its origin.
            _startY = ConsVariable.SCREEN_HEIGHT + 10;
            _startOffset = _startY - _lowestPoint;

            if (!_noBounce) {
                _targets.Add(-80.0f);
                _targets.Add(30.0f);
            }
        }
		// The final target is always 0, so the element ends at its recorded start. With _noBounce
		// it is the only target.
		_targets.Add(0.0f);

        if (_noBounce) {
            _entertime1 = 1.0f;
            _entertime2 = 0.0f;
        }

		SetPositions(0.0f, _startOffset);

        _state = windowState.ENTER;
	}
	
	/// <summary>
	/// Returns false without moving if the window is already hidden or leaving. Otherwise it starts
	/// from offset 0.
	/// </summary>
	public bool StartLeave() {
		if(_state == windowState.HIDDEN || _state == windowState.LEAVE)
			return false;

        PrepareForMovement();

        _startY = _lowestPoint;
		_startOffset = 0.0f;
		_travelTime = 0.0f;

		_targets.Clear();
        if (_fromBottom) {
            if (!_noBounce)
                _targets.Add(10.0f);

            // When the singleton's _Interior flag is set, the exit distance is a fixed -100
            // instead of a full screen height.
            if (Singleton.GetInstance()._Interior)
                _targets.Add(-100.0f);
            else
                _targets.Add(-(ConsVariable.SCREEN_HEIGHT - _lowestPoint));
        }
        else {
            if (!_noBounce)
                _targets.Add(-80.0f);
            _targets.Add(100.0f + (ConsVariable.SCREEN_HEIGHT - _lowestPoint));
        }

        if (_noBounce)
            _leavetime1 = 1.0f;

		_state = windowState.LEAVE;
        return true;
	}
	
	/// <summary>
	/// Most elements are placed at start.y - offsetY, but texts use start.y + offsetY. For windows
	/// that come from the bottom, the horizontal offset is mirrored.
	/// </summary>
	public void SetPositions(float offsetX = 0.0f, float offsetY = 0.0f) {
        if (_fromBottom) {
            offsetX = -offsetX;
        }

		for(int i = 0;i < _sprites.Count;i++) {
			_sprites[i].SetPosition(_spritesStart[i].x + offsetX, _spritesStart[i].y - offsetY, true, false);
		}
        for (int i = 0; i < _sprites2D.Count; i++) {
            _sprites2D[i].SetPosition(_sprites2DStart[i].x + offsetX, _sprites2DStart[i].y - offsetY, true, false);
        }

        // Point interpolations get the raw offsets rather than a position, so whatever applies
        // _offset decides their placement.
        for (int i = 0; i < _pointInterpolations.Count; i++) {
            _pointInterpolations[i]._offset.x = offsetX;
            _pointInterpolations[i]._offset.y = offsetY;
        }

        for (int i = 0; i < _animatedSprites.Count; i++)
            _animatedSprites[i].SetBottomPosition(_animatedSpritesStart[i].x + offsetX, _animatedSpritesStart[i].y - offsetY, true);

        for (int i = 0; i < _animatedSprites3D.Count; i++)
            _animatedSprites3D[i].SetBottomPosition(_animatedSprites3DStart[i].x + offsetX, _animatedSprites3DStart[i].y - offsetY, false, true);

		for(int i = 0;i < _texts.Count;i++) {
			_texts[i].SetPosition(_textsStart[i].x + offsetX, _textsStart[i].y + offsetY);
		}
		
		for(int i = 0;i < _buttons.Count;i++) {
			_buttons[i].MoveSetPosition(_buttonsStart[i].x + offsetX, _buttonsStart[i].y - offsetY, true);
		}

        for (int i = 0; i < _panels.Count; i++) {
            _panels[i].MoveSetPosition(_panelStart[i].x + offsetX, _panelStart[i].y - offsetY, true);
        }

        for (int i = 0; i < _sliders.Count; i++) {
            _sliders[i].SetPosition(_sliderStart[i].x + offsetX, _sliderStart[i].y - offsetY, true);
        }

        for (int i = 0; i < _checkButtons.Count; i++) {
            _checkButtons[i].SetPosition(_checkButtonStart[i].x + offsetX, _checkButtonStart[i].y - offsetY, true);
        }
	}
	
	/// <summary>
	/// Entry has up to three linear phases over _enterCycle C. With the fractions set by Start, the
	/// first covers 0 to 0.75C and goes from _startY to targets[0]. The second covers 0.75C to 0.9C
	/// and goes to targets[1]. The last covers 0.9C to C and goes back to 0.
	/// </summary>
	void Update() {
		float offsetY = _startOffset;
		
		if(_state == windowState.ENTER) {
			_travelTime += Time.deltaTime;
			
			if(_travelTime < _entertime1 * _enterCycle) {
				offsetY = (_startY - _targets[0])*(1.0f - _travelTime / (_entertime1 * _enterCycle)) + _targets[0];
				
				SetPositions(0.0f, offsetY);
			}
			else if(_travelTime < (_entertime2 + _entertime1) * _enterCycle && !_noBounce) {
				// For example, halfway through this phase the fraction is 0.5, so the offset is
				// midway between targets[0] and targets[1].
				offsetY = (_targets[1] - _targets[0])*((_travelTime - (_entertime1 * _enterCycle))/(_entertime2 * _enterCycle)) + _targets[0];
				
				SetPositions(0.0f, offsetY);
			}
			else if(_travelTime < _enterCycle && !_noBounce) {
				// Since targets[2] is 0, this reduces to targets[1] times the time left in the
				// phase, which shrinks to 0 as the phase ends.
				offsetY = -(_targets[2] - _targets[1])*(1.0f - ((_travelTime - ((_entertime1 + _entertime2) * _enterCycle))/((1.0f - _entertime1 - _entertime2)* _enterCycle)));
				
				SetPositions(0.0f, offsetY);
			}
			else {
				offsetY = 0.0f;
				_startOffset = 0.0f;
				_state = windowState.NORMAL;
				
				SetPositions(0.0f, offsetY);
				
				InvokeCallbackEntrance();
			}
		}
		
		if(_state == windowState.LEAVE) {
			_travelTime += Time.deltaTime;
			
			if(_travelTime < _leavetime1 * _leaveCycle) {
                // Moves linearly from 0 to targets[0] over the first _leavetime1 part of
                // _leaveCycle.
                offsetY = _targets[0] * (_travelTime) / (_leavetime1 * _leaveCycle);
			}
			else if(_travelTime < _leaveCycle && !_noBounce) {
				offsetY = (_targets[1] - _targets[0])*((_travelTime - (_leavetime1 * _leaveCycle))/((1 - _leavetime1)* _leaveCycle)) + _targets[0];
			}
			else {

                // Snaps to the last target, so an exit lands exactly on its target regardless of
                // frame timing.
                if (!_noBounce)
                    offsetY = _targets[1];
                else
                    offsetY = _targets[0];

                _state = windowState.HIDDEN;

                InvokeCallback();
			}
			
			// Runs after HIDDEN is set as well, so the final frame places the group at its end
			// offset after the callback.
			SetPositions(0.0f, offsetY);
		}

        // Passing -1 makes horizontal movement use this frame's Time.deltaTime.
        UpdateHorizontalMovement(-1.0f);
	}

    /// <summary>
    /// A negative delta means use Time.deltaTime. The offset moves at MapSpeed until it reaches
    /// -SCREEN_WIDTH (left) or 0 (right), then it is clamped and the state returns to NORMAL.
    /// </summary>
    public void UpdateHorizontalMovement(float delta = -1.0f) {
        if (delta < 0.0f)
            delta = Time.deltaTime;
        if (_state == windowState.MOVELEFT) {
            _startOffset -= delta * ConsVariable.MapSpeed;
            if (_startOffset < -ConsVariable.SCREEN_WIDTH) {
                _startOffset = -ConsVariable.SCREEN_WIDTH;
                _state = windowState.NORMAL;
                SetPositions(_startOffset);
            }
            else {
                SetPositions(_startOffset);
            }
        }
        else if (_state == windowState.MOVERIGHT) {
            _startOffset += delta * ConsVariable.MapSpeed;
            if (_startOffset > 0.0f) {
                _startOffset = 0.0f;
                _state = windowState.NORMAL;
                SetPositions(_startOffset);
            }
            else {
                SetPositions(_startOffset);
            }
        }
    }
	
	/// <summary>
	/// The method is looked up by name on the parent's runtime type only when the callback fires.
	/// Both setters raise the single shared _hasCallback flag.
	/// </summary>
	public void SetCallbackOnLeave(string cback, object parent, object[] param = null) {
		_callbackFunction = cback;
		_parent = parent;
		_parameters = param;
		
		_hasCallback = true;
	}
	
	public void SetCallbackOnEntrance(string cback, object parent, object[] param = null) {
		_callbackFunctionEntrance = cback;
		_parentEntrance = parent;
		_parametersEntrance = param;
		
		_hasCallback = true;
	}
	
	/// <summary>
	/// The shared flag is recomputed from whether the other callback's name is null.
	/// </summary>
	public void RemoveCallbackOnEntrance() {
		_callbackFunctionEntrance = string.Empty;
		_parentEntrance = null;
		
        _hasCallback = (_callbackFunction == null) ? false : true;
	}
	
	public void RemoveCallbackOnExit() {
		_callbackFunction = string.Empty;
		_parent = null;
		
		_hasCallback = (_callbackFunctionEntrance == null) ? false : true;
	}
	
	/// <summary>
	/// Uses Type.GetMethod with the name alone, so only a public method is found. A name with
	/// several overloads makes the lookup throw. A missing method is logged, and the entrance
	/// version skips it silently.
	/// </summary>
	public void InvokeCallback() {
		if(_hasCallback && _parent != null) {
			MethodInfo mInfo = _parent.GetType().GetMethod(_callbackFunction);
			if(mInfo != null) {
				mInfo.Invoke(_parent, _parameters);
			}
			else {
                Debug.Log("ERROR: NULL METHOD IN CALLBACK");
			}
		}
	}
	
	public void InvokeCallbackEntrance() {
		if(_hasCallback && _parentEntrance != null) {
			MethodInfo mInfo = _parentEntrance.GetType().GetMethod(_callbackFunctionEntrance);
			if(mInfo != null) {
				mInfo.Invoke(_parentEntrance, _parametersEntrance);		
			}
		}
	}

	/// <summary>
	/// Input is allowed only while the window is at rest, not while it is entering, leaving or
	/// sliding.
	/// </summary>
	public bool AllowInput() {
		if(_state == windowState.NORMAL)
			return true;
		return false;
	}

    /// <summary>
    /// Starts only from the centred offset 0, so a slide can't begin partway or go past one screen
    /// width.
    /// </summary>
    public void MoveLeft() {
        // prevent being able to move beyond screen width.
        if (_startOffset != 0.0f)
            return;

        PrepareForMovement();
        _state = windowState.MOVELEFT;
    }

    /// <summary>
    /// Starts only from the fully shifted offset -SCREEN_WIDTH.
    /// </summary>
    public void MoveRight() {
        // prevent being able to move beyond screen width.
        if (_startOffset != -ConsVariable.SCREEN_WIDTH)
            return;
        PrepareForMovement();
        _state = windowState.MOVERIGHT;
    }

    /// <summary>
    /// Stops the IScale effect on buttons, panels and sliders before any entry, leave or slide
    /// begins.
    /// </summary>
    public void PrepareForMovement() {
        for (int i = 0; i < _buttons.Count; i++) {
            _buttons[i].StopIScale();
        }
        for (int i = 0; i < _panels.Count; i++) {
            _panels[i].StopIScale();
        }
        for (int i = 0; i < _sliders.Count; i++) {
            _sliders[i].StopIScale();
        }
    }

	/// <summary>
	/// Shortens both cycles to 70 percent of the defaults. SetEntryTime and SetLeaveTime set them
	/// directly instead.
	/// </summary>
	public void SetTutorialWindowTime() {
        _enterCycle = ConsVariable.WindowDropTime * 0.7f;
        _leaveCycle = ConsVariable.WindowLeaveTime * 0.7f;
    }

    public void SetEntryTime(float f) {
        _enterCycle = f;
    }

    public void SetLeaveTime(float f) {
        _leaveCycle = f;
    }

    /// <summary>
    /// An index outside the sprite list is ignored.
    /// </summary>
    public void ChangeSpriteTexture(string file, int index = 0) {
        if (index >= 0 && index < _sprites.Count)
            _sprites[index].ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture(file));
    }

    public void SetSpriteVisibility(int index, bool val) {
        if (index >= 0 && index < _sprites.Count)
            _sprites[index].SetVisible(val);
    }

    /// <summary>
    /// Drops the callback targets and empties six element lists. Start-position lists and the other
    /// element lists keep their contents.
    /// </summary>
    public void DestroyMovement() {
        _parent = null;
        _parameters = null;

        _parentEntrance = null;
        _parametersEntrance = null;

        _sprites.Clear();
        _sliders.Clear();
        _buttons.Clear();
        _checkButtons.Clear();
        _animatedSprites.Clear();
        _pointInterpolations.Clear();
    }

}
