using UnityEngine;

/// <summary>
/// Axis-aligned bounding box in bottom-up screen pixels: y grows upward, so the minimum corner is
/// the bottom left and the maximum corner the top right. A new or emptied box holds no point: it
/// contains nothing, overlaps nothing, and reports zero for its corners, centre and size until
/// AddToContain or SetRect gives it one.
/// </summary>
public class Aabb2
{
	/// <summary>
	/// Optional blue sprite drawn over the box when ConsVariable.showDebug is on. Sprite2D boxes
	/// build it in the constructor; characters build and place their own.
	/// </summary>
	public Sprite _boundingDebug = null;

	private Vector2 _minimum = new Vector2(0f, 0f);
	private Vector2 _maximum = new Vector2(0f, 0f);
	private bool _isEmpty = true;

	public Aabb2()
	{
	}

	/// <summary>
	/// A box spanning min to max. With debug set and ConsVariable.showDebug on, it also builds the
	/// debug sprite over itself; the corners are then taken as device pixels, as Sprite2D keeps
	/// them (see DrawDebug).
	/// </summary>
	public Aabb2(Vector2 min, Vector2 max, bool debug)
	{
		AddToContain(min);
		AddToContain(max);

		if (debug && ConsVariable.showDebug)
		{
			_boundingDebug = new Sprite();
			_boundingDebug.InitSprite("bounding debug", "Images/DebugAssets/Bounding");
			_boundingDebug.SetColor(Utils.changeColor(_boundingDebug.GetColor(), 0f, 0f, 1f, 0.7f));
			DrawDebug(false);
		}
	}

	/// <summary>
	/// Forgets every point, so the next AddToContain starts the box afresh.
	/// </summary>
	public void Empty()
	{
		_minimum = new Vector2(0f, 0f);
		_maximum = new Vector2(0f, 0f);
		_isEmpty = true;
	}

	/// <summary>
	/// Grows the box just enough to hold the point; on an empty box the point becomes both corners.
	/// </summary>
	public void AddToContain(Vector2 point)
	{
		if (_isEmpty)
		{
			_minimum = point;
			_maximum = point;
			_isEmpty = false;
			return;
		}

		_minimum.x = System.Math.Min(_minimum.x, point.x);
		_minimum.y = System.Math.Min(_minimum.y, point.y);
		_maximum.x = System.Math.Max(_maximum.x, point.x);
		_maximum.y = System.Math.Max(_maximum.y, point.y);
	}

	/// <summary>
	/// Edges count as inside. An empty box contains nothing.
	/// </summary>
	public bool Contains(Vector2 point)
	{
		if (_isEmpty)
			return false;

		return point.x >= _minimum.x && point.x <= _maximum.x
			&& point.y >= _minimum.y && point.y <= _maximum.y;
	}

	/// <summary>
	/// True when the two boxes share at least one point, touching edges included. An empty box
	/// overlaps nothing.
	/// </summary>
	public bool IsOverlapping(Aabb2 other)
	{
		if (_isEmpty || other._isEmpty)
			return false;

		return _minimum.x <= other._maximum.x && other._minimum.x <= _maximum.x
			&& _minimum.y <= other._maximum.y && other._minimum.y <= _maximum.y;
	}

	/// <summary>
	/// Replaces the box with a rect whose x,y is the bottom-left corner. A mirrored rect (negative
	/// width, as a flipped Sprite2D inset has) keeps its unmirrored extent to the right of x;
	/// Sprite2D.HitTest shifts the test point by the box width to match.
	/// </summary>
	public void SetRect(Rect rect)
	{
		Empty();
		AddToContain(new Vector2(rect.x, rect.y));
		AddToContain(new Vector2(rect.x + Mathf.Abs(rect.width), rect.y + Mathf.Abs(rect.height)));
	}

	public Vector2 GetCenter()
	{
		return new Vector2((_minimum.x + _maximum.x) * 0.5f, (_minimum.y + _maximum.y) * 0.5f);
	}

	public Vector2 GetSize()
	{
		return _maximum - _minimum;
	}

	public Vector2 GetMinimum()
	{
		return _minimum;
	}

	public Vector2 GetMaximum()
	{
		return _maximum;
	}

	/// <summary>
	/// Top is the larger y in this bottom-up frame.
	/// </summary>
	public Vector2 GetTopLeft()
	{
		return new Vector2(_minimum.x, _maximum.y);
	}

	public Vector2 GetBottomLeft()
	{
		return _minimum;
	}

	public Vector2 GetBottomRight()
	{
		return new Vector2(_maximum.x, _minimum.y);
	}

	/// <summary>
	/// Moves and sizes the debug sprite, if there is one, to cover the box. The sprite is placed in
	/// layout pixels from its top-left corner, so with inLayoutPixels false the corners are first
	/// divided by ConsVariable._ScaleX/_ScaleY (Sprite2D keeps its box in device pixels).
	/// </summary>
	public void DrawDebug(bool inLayoutPixels)
	{
		if (_boundingDebug == null)
			return;

		Vector2 min = _minimum;
		Vector2 size = GetSize();
		if (!inLayoutPixels)
		{
			min.x /= ConsVariable._ScaleX;
			min.y /= ConsVariable._ScaleY;
			size.x /= ConsVariable._ScaleX;
			size.y /= ConsVariable._ScaleY;
		}

		_boundingDebug.SetPosition(min.x, ConsVariable.SCREEN_HEIGHT - (min.y + size.y), size.x, size.y);
	}

	/// <summary>
	/// Removes the debug sprite; the box itself stays usable.
	/// </summary>
	public void Destroy()
	{
		if (_boundingDebug != null)
		{
			_boundingDebug.DestroySprite();
			_boundingDebug = null;
		}
	}
}
