using UnityEngine;
using System.Reflection;

/// <summary>
/// Scales one sprite between a start and an end scale over a time, as a hover effect: while
/// WillPlay(true) holds it grows towards the end scale, and after WillPlay(false) it shrinks back
/// to the start scale. Scales are relative to the sprite's own size (a Sprite's raw size, a
/// Sprite2D's size as last set) and keep the sprite's centre where it is now, or its top-left
/// corner when _center is cleared; a mirrored Sprite stays mirrored. With _pulsate set the sprite
/// keeps growing and shrinking while playing. The callback runs each time the end scale is
/// reached. Nothing is applied while the scale is at rest, so a sprite moved by its owner is only
/// rescaled, at its new place, when the scale next changes (or UpdateStartPos is called).
/// For example, 1 to 1.1 over 0.2 s gives a scale of 1.05 after 0.1 s of hovering.
/// </summary>
public class InterpolatedScale : MonoBehaviour
{
	public bool _pulsate = false;
	public bool _center = true;

	private Sprite _sprite;
	private Sprite2D _sprite2D;
	private Vector2 _startScale = new Vector2(1f, 1f);
	private Vector2 _endScale = new Vector2(1f, 1f);
	private Vector2 _mirror = new Vector2(1f, 1f);
	private float _time = 1f;

	private float _ratio;			//0 at the start scale, 1 at the end scale
	private bool _play;
	private bool _growing = true;

	private object _parent;
	private string _callback;
	private object[] _param;

	public void Initialize(Vector2 startScale, Vector2 endScale, float time, Sprite sprite)
	{
		_sprite = sprite;
		_sprite2D = null;
		// The sign of the sprite's scale is kept, so a sprite mirrored by a negative size stays so.
		_mirror = new Vector2(sprite._scale.x < 0f ? -1f : 1f, sprite._scale.y < 0f ? -1f : 1f);
		SetUp(startScale, endScale, time);
	}

	public void Initialize(Vector2 startScale, Vector2 endScale, float time, Sprite2D sprite)
	{
		_sprite = null;
		_sprite2D = sprite;
		_mirror = new Vector2(1f, 1f);
		SetUp(startScale, endScale, time);
	}

	private void SetUp(Vector2 startScale, Vector2 endScale, float time)
	{
		_startScale = startScale;
		_endScale = endScale;
		_time = time;
		_ratio = 0f;
		_growing = true;
	}

	/// <summary>
	/// true grows towards the end scale (or pulsates), false shrinks back to the start scale.
	/// </summary>
	public void WillPlay(bool play)
	{
		if (play && !_play)
		{
			_growing = true;
		}
		_play = play;
	}

	/// <summary>
	/// Jumps back to the start scale at once.
	/// </summary>
	public void Reset()
	{
		_ratio = 0f;
		_growing = true;
		ApplyScale();
	}

	/// <summary>
	/// Applies the current scale again at the sprite's present place, for owners that have just
	/// moved or resized the sprite.
	/// </summary>
	public void UpdateStartPos()
	{
		ApplyScale();
	}

	/// <summary>
	/// The named public method of parent is called with param each time the end scale is reached.
	/// </summary>
	public void SetCallback(object parent, string callbackfunction, object[] param)
	{
		_parent = parent;
		_callback = callbackfunction;
		_param = param;
	}

	public void Destroy()
	{
		Object.Destroy(this);
	}

	void Update()
	{
		float step = Time.deltaTime / _time;

		if (_play)
		{
			if (_growing)
			{
				if (_ratio >= 1f)
				{
					return;
				}
				_ratio += step;
				if (_ratio >= 1f)
				{
					_ratio = 1f;
					ApplyScale();
					if (_pulsate)
					{
						_growing = false;
					}
					ProcessCallBack();
					return;
				}
			}
			else
			{
				_ratio -= step;
				if (_ratio <= 0f)
				{
					_ratio = 0f;
					_growing = true;
				}
			}
		}
		else
		{
			if (_ratio <= 0f)
			{
				return;
			}
			_ratio -= step;
			if (_ratio < 0f)
			{
				_ratio = 0f;
			}
		}

		ApplyScale();
	}

	private void ApplyScale()
	{
		Vector2 scale = Vector2.Lerp(_startScale, _endScale, _ratio);

		if (_sprite != null)
		{
			// ScaleSprite keeps the centre; the top-left corner is put back when it is the anchor.
			Vector2 topLeft = _sprite.GetPosition();
			_sprite.ScaleSprite(scale.x * _mirror.x, scale.y * _mirror.y);
			if (!_center)
			{
				_sprite.SetPosition(topLeft.x, topLeft.y, false);
			}
		}
		else if (_sprite2D != null)
		{
			// The inset is bottom-up: the centre or the top edge of the present inset is kept.
			Rect inset = _sprite2D.GetPixelInset();
			float width = _sprite2D._rSize.x * scale.x;
			float height = _sprite2D._rSize.y * scale.y;
			Rect scaled = new Rect(inset.x, inset.y + inset.height - height, width, height);
			if (_center)
			{
				scaled.x = inset.x + (inset.width - width) / 2f;
				scaled.y = inset.y + (inset.height - height) / 2f;
			}
			_sprite2D.SetPixelInset(scaled);
		}
	}

	private void ProcessCallBack()
	{
		if (_parent == null)
		{
			return;
		}

		MethodInfo method = _parent.GetType().GetMethod(_callback);
		if (method != null)
		{
			method.Invoke(_parent, _param);
		}
	}
}
