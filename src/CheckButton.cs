using UnityEngine;

/// <summary>
/// A check box of a layout window: a ticked and an unticked image at the same spot, one shown at a
/// time. A press on the shown image flips the value and then calls the click action, so the
/// action reads the new value.
/// </summary>
public class CheckButton
{
	private Sprite2D _onSprite;
	private Sprite2D _offSprite;
	private Sprite2D _activeSprite;			// the image now shown, the one hit tests use

	private bool _value;
	private bool _visible = true;
	private checkButtonState _state;

	private string _callbackFunction;
	private object _parent;
	private object[] _parameters;
	private bool _hasCallback;

	private static readonly Color NORMAL_COLOR = new Color(0.5f, 0.5f, 0.5f, 1f);	// untinted
	private static readonly Color HOVER_COLOR = new Color(0.75f, 0.75f, 0.75f, 1f);	// lighter

	/// <summary>
	/// pos and size are the layout rectangle, top-left corner with y from the top; both images
	/// are centred on it, under group, at depth layer. The box starts unticked.
	/// </summary>
	public CheckButton(string name, Vector2 pos, Vector2 size, float layer, GameObject group)
	{
		float x = pos.x + size.x / 2f;
		float y = pos.y + size.y / 2f;
		_offSprite = CreateSprite(name + "-off", "Images/LevelDetails/OptionsWindow/checkbtn_off", x, y, layer, group);
		_onSprite = CreateSprite(name + "-on", "Images/LevelDetails/OptionsWindow/checkbtn_on", x, y, layer, group);

		_hasCallback = false;
		SetValue(false);
	}

	public bool GetValue()
	{
		return _value;
	}

	/// <summary>
	/// Sets the value and shows the matching image; the click action is not called.
	/// </summary>
	public void SetValue(bool value)
	{
		_value = value;
		SetState(_value ? checkButtonState.ON : checkButtonState.OFF);
	}

	public void Toggle()
	{
		SetValue(!_value);
	}

	/// <summary>
	/// Shows the image of the state: ON ticked, OFF unticked, HOVER the current value lightened.
	/// The value itself does not change. A hidden box keeps both images hidden.
	/// </summary>
	public void SetState(checkButtonState state)
	{
		_state = state;

		if (!_visible)
		{
			_onSprite.SetVisible(false);
			_offSprite.SetVisible(false);
			return;
		}

		bool ticked = (_state == checkButtonState.ON) || (_state == checkButtonState.HOVER && _value);
		_activeSprite = ticked ? _onSprite : _offSprite;
		_onSprite.SetVisible(ticked);
		_offSprite.SetVisible(!ticked);
		_activeSprite.SetColor(_state == checkButtonState.HOVER ? HOVER_COLOR : NORMAL_COLOR);
	}

	public void SetVisible(bool visible)
	{
		_visible = visible;
		SetState(_value ? checkButtonState.ON : checkButtonState.OFF);
	}

	public bool GetVisible()
	{
		return _visible;
	}

	/// <summary>
	/// Moves both images to x, y (layout pixels, y from the top); with center the point is their
	/// middle, otherwise their top-left corner.
	/// </summary>
	public void SetPosition(float x, float y, bool center)
	{
		_offSprite.SetPosition(x, y, center, true);
		_onSprite.SetPosition(x, y, center, true);
	}

	public Vector2 GetPosition(bool center)
	{
		return _offSprite.GetPosition(center);
	}

	/// <summary>
	/// x, y are screen pixels. A press on the shown image flips the value, then calls the click
	/// action; returns whether the press hit. A hidden box is never hit.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		if (!HitTest(x, y))
		{
			return false;
		}

		Singleton.GetInstance().PlaySFX("click", false);
		Toggle();
		InvokeCallback();
		return true;
	}

	/// <summary>
	/// Lightens the box while the pointer is over it.
	/// </summary>
	public void MouseMove(float x, float y)
	{
		UpdateHover(x, y);
	}

	/// <summary>
	/// Only updates the look; the value changed on the press. Returns whether the release hit.
	/// </summary>
	public bool MouseUp(float x, float y)
	{
		return UpdateHover(x, y);
	}

	/// <summary>
	/// method is looked up by name among the public methods of target and called with args after
	/// each click.
	/// </summary>
	public void SetActionUponClick(string method, object target, object[] args = null)
	{
		_callbackFunction = method;
		_parent = target;
		_parameters = args;
		_hasCallback = true;
	}

	private Sprite2D CreateSprite(string name, string image, float x, float y, float layer, GameObject group)
	{
		Sprite2D sprite = new Sprite2D();
		sprite.InitSprite(name, image, group);
		sprite.SetPosition(x, y, true, true);
		sprite.SetZPosition(layer);
		sprite.AddBoundingBoxBasedTexture();
		return sprite;
	}

	private bool HitTest(float x, float y)
	{
		return _visible && _activeSprite.HitTest(x, y);
	}

	private bool UpdateHover(float x, float y)
	{
		bool hit = HitTest(x, y);
		if (hit)
		{
			SetState(checkButtonState.HOVER);
		}
		else
		{
			SetState(_value ? checkButtonState.ON : checkButtonState.OFF);
		}

		return hit;
	}

	private void InvokeCallback()
	{
		if (!_hasCallback)
		{
			return;
		}

		System.Reflection.MethodInfo method = _parent.GetType().GetMethod(_callbackFunction);
		if (method != null)
		{
			method.Invoke(_parent, _parameters);
		}
	}
}
