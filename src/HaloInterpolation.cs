using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves one halo star round a loop of _time seconds. The shared point list holds the loop as two
/// halves of equal length (for a halo of six points: right, bottom, left for the front half and
/// left, top, right for the back half); each half is a Bezier curve over its points and takes
/// half the loop. The points are bottom-up screen pixels, and the star's bottom-left corner follows
/// the curve. The owner may move the points every frame, as they are read where they are.
/// _polled is the time into the current half, _overallpolled the time into the whole loop.
/// </summary>
public class HaloInterpolation : MonoBehaviour
{
	public float _time = 1f;			//seconds for the whole loop
	public float _polled = 0f;			//seconds into the current half
	public float _overallpolled = 0f;	//seconds into the whole loop
	public bool _play = true;

	private List<Vector2> _points;
	private Sprite _sprite;
	private int _index;					//first point of the current half
	private List<int> _pascalTriangle;
	private List<Vector2> _halfPoints = new List<Vector2>();

	public void Initialize(List<Vector2> points, Sprite spr)
	{
		_points = points;
		_sprite = spr;
		_index = 0;
		// Each half has half the points, e.g. 3 of 6 give a quadratic curve (row 1,2,1).
		_pascalTriangle = Utils.GetPascalTriangle(_points.Count / 2 - 1);
	}

	/// <summary>
	/// Back to the first half of the loop.
	/// </summary>
	public void ResetIndex()
	{
		_index = 0;
	}

	/// <summary>
	/// On to the next half of the loop, wrapping after the last.
	/// </summary>
	public void UpdateIndex()
	{
		_index += _points.Count / 2;
		if (_index >= _points.Count)
		{
			_index = 0;
		}
	}

	/// <summary>
	/// Sets the loop time. The star keeps its place on the loop: the times already run are scaled
	/// with it, so 3 s into a 12 s loop becomes 9 s into a 36 s loop.
	/// </summary>
	public void SetSpeed(float time)
	{
		if (_time > 0f)
		{
			float change = time / _time;
			_polled *= change;
			_overallpolled *= change;
		}
		_time = time;
	}

	void Update()
	{
		if (!_play || _sprite == null)
		{
			return;
		}

		float half = _time / 2f;

		_polled += Time.deltaTime;
		_overallpolled += Time.deltaTime;

		if (_polled >= half)
		{
			_polled -= half;
			UpdateIndex();
		}
		if (_overallpolled >= _time)
		{
			_overallpolled -= _time;
		}

		int count = _points.Count / 2;
		_halfPoints.Clear();
		for (int i = 0; i < count; i++)
		{
			_halfPoints.Add(_points[_index + i]);
		}

		Vector2 pos = Utils.ApplyBezier(_polled / half, _pascalTriangle, _halfPoints);

		// Sprite positions are top-left and top-down, so the curve's bottom-up point is turned
		// into the top edge of the star.
		float top = ConsVariable.SCREEN_HEIGHT - (pos.y + _sprite.GetSize().y);
		_sprite.SetPosition(pos.x, top, false, false);
	}
}
