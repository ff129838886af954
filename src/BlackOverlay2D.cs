/*
 * Builds a full-screen black Sprite2D and drives its fades through a BlackMonoObject2D attached to
 * the sprite's GameObject. Initialize must run first, since every other method goes through
 * _updater.
 */
using UnityEngine;

public class BlackOverlay2D 
{
	private BlackMonoObject2D _updater;
	/// <summary>
	/// Records the last Show or Hide request, so GetVisibility turns false as soon as a fade-out
	/// starts, not when it ends.
	/// </summary>
	private bool _visible;
	
	public void Initialize()
	{
		Sprite2D black = new Sprite2D();
		black.InitSprite("black_layer", "Images/black");
		black.SetPosition(0f, 0f, ConsVariable.SCREEN_WIDTH, ConsVariable.SCREEN_HEIGHT, false);
		black.SetVisible(false);
		black.SetAlpha(0f);
		
		_updater = black.GetGameObject().AddComponent<BlackMonoObject2D>();
		_updater._blackSprite = black;
	}
	
	public void SetMaxAlpha(float a)
	{
		// Clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
		if(a > 1f)
		{
			a = 1f;
		}
		else if(a < 0f)
		{
			a = 0f;
		}
		
		_updater.MAX_ALPHA = a;
	}
	
	public void SetZPosition(float z)
	{
		_updater._blackSprite.SetZPosition(z);
	}
	
	public bool GetVisibility()
	{
		return _visible;
	}
	
	public void Show()
	{
		_visible = true;
		_updater.Show();
	}
	
	public void Show(float z)
	{
		_updater._blackSprite.SetZPosition(z);
		Show();
	}
	
	public void Hide()
	{
		_visible = false;
		_updater.Hide();
	}
	
	public void DestroyOverlay()
	{
		_updater._blackSprite.DestroySprite();
	}
}
