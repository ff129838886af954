using UnityEngine;

/// <summary>
/// Small bar drawn over a character: a background strip with a fill strip on top whose width
/// follows the ratio given to SetHealthBar, anchored at its left end.
/// </summary>
public class HealthBar
{
	private const float WIDTH = 40f;		// bar size in pixels; callers centre it by passing x - 20
	private const float HEIGHT = 6f;

	/// <summary>
	/// Set when what the bar measures is over (the zombie is knocked out); while it is set,
	/// SetHealthBar updates the fill and hides the bar instead of showing it.
	/// </summary>
	public bool _healthBar;

	private Sprite _background;
	private Sprite _fill;
	private float _ratio = 1f;
	private float _x;
	private float _y;

	public HealthBar()
	{
		_healthBar = false;
	}

	/// <summary>
	/// Builds both strips under parent. With hidden set the bar starts hidden and first shows
	/// when a ratio is set or Show or SetVisible(true) is called.
	/// </summary>
	public void Initialize(GameObject parent, bool hidden)
	{
		_background = new Sprite();
		_background.InitSprite("healthbar_bg", "Images/HealthBar/bar_bg", parent);
		_background.SetZPosition(ConsVariable.EffectsLayer);

		_fill = new Sprite();
		_fill.InitSprite("healthbar_fill", "Images/HealthBar/bar_fill", parent);
		// Just in front of the background.
		_fill.SetZPosition(ConsVariable.EffectsLayer + 0.01f);

		_ratio = 1f;
		UpdatePosition(0f, 0f);
		SetVisible(!hidden);
	}

	/// <summary>
	/// Sets the fill to ratio of the full width, clamped to 0..1, so 0.5 fills half the bar. The
	/// bar is then shown, or hidden while _healthBar is set.
	/// </summary>
	public void SetHealthBar(float ratio)
	{
		_ratio = Mathf.Clamp01(ratio);
		PlaceFill();
		SetVisible(!_healthBar);
	}

	/// <summary>
	/// Puts the bar's top-left corner at x, y in screen pixels, y measured from the top as sprite
	/// positions are.
	/// </summary>
	public void UpdatePosition(float x, float y)
	{
		_x = x;
		_y = y;
		_background.SetPosition(_x, _y, WIDTH, HEIGHT);
		PlaceFill();
	}

	public void SetVisible(bool visible)
	{
		_background.SetVisible(visible);
		_fill.SetVisible(visible);
	}

	public void Show()
	{
		SetVisible(true);
	}

	public void Destroy()
	{
		_background.DestroySprite();
		_fill.DestroySprite();
	}

	private void PlaceFill()
	{
		_fill.SetPosition(_x, _y, WIDTH * _ratio, HEIGHT);
	}
}
