using UnityEngine;

/// <summary>
/// A mouse pointer drawn as an image from Images/Cursors/, with an optional second image shown
/// while the button is held. The image's top-left corner follows the mouse.
/// </summary>
public class CustomCursor
{
	private const float CURSOR_LAYER = 1000f;	// in front of every window layer

	private Sprite2D _cursor;
	private Sprite2D _clickCursor;			// null when the cursor has no held image
	private bool _active;
	private bool _clicked;

	public CustomCursor(string image, GameObject parent)
	{
		_cursor = CreateSprite(image, parent);
		_clickCursor = null;
		_active = false;
		_clicked = false;
	}

	public CustomCursor(string image, string clickImage, GameObject parent)
	{
		_cursor = CreateSprite(image, parent);
		_clickCursor = CreateSprite(clickImage, parent);
		_active = false;
		_clicked = false;
	}

	/// <summary>
	/// Shows the normal image at the mouse.
	/// </summary>
	public void Show()
	{
		_active = true;
		_clicked = false;
		ShowImage();
		MouseMove();
	}

	public void Hide()
	{
		_active = false;
		_cursor.SetVisible(false);
		if (_clickCursor != null)
		{
			_clickCursor.SetVisible(false);
		}
	}

	public bool IsActive()
	{
		return _active;
	}

	/// <summary>
	/// Puts the images at Input.mousePosition, converted to layout pixels.
	/// </summary>
	public void MouseMove()
	{
		Vector3 mouse = Input.mousePosition;
		float x = mouse.x / ConsVariable._ScaleX;
		float y = ConsVariable.SCREEN_HEIGHT - mouse.y / ConsVariable._ScaleY;

		_cursor.SetPosition(x, y, false, true);
		if (_clickCursor != null)
		{
			_clickCursor.SetPosition(x, y, false, true);
		}
	}

	/// <summary>
	/// Switches a shown cursor to its held image, when it has one.
	/// </summary>
	public void MouseDown()
	{
		_clicked = true;
		if (_active)
		{
			ShowImage();
		}
	}

	public void MouseUp()
	{
		_clicked = false;
		if (_active)
		{
			ShowImage();
		}
	}

	private void ShowImage()
	{
		bool held = _clicked && _clickCursor != null;
		_cursor.SetVisible(!held);
		if (_clickCursor != null)
		{
			_clickCursor.SetVisible(held);
		}
	}

	private Sprite2D CreateSprite(string image, GameObject parent)
	{
		Sprite2D sprite = new Sprite2D();
		sprite.InitSprite("cursor " + image, "Images/Cursors/" + image, parent);
		sprite.SetPosition(0f, 0f, false, true);
		sprite.SetZPosition(CURSOR_LAYER);
		sprite.SetVisible(false);
		return sprite;
	}
}
