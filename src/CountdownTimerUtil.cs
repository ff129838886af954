using UnityEngine;

/// <summary>
/// A plain countdown polled by its owner: each Update adds one frame's time, and the timer has
/// elapsed once the polled time reaches the duration. For example, a 2 s timer after 30 updates
/// at 1/60 s has polled 0.5 s and a ratio of 0.25.
/// </summary>
public class CountdownTimerUtil
{
	private float _duration;
	private float _polled;

	public CountdownTimerUtil(float duration)
	{
		_duration = duration;
		_polled = 0f;
	}

	/// <summary>
	/// Adds this frame's time. The polled time stops at the duration, so the ratio never passes 1.
	/// </summary>
	public void Update()
	{
		_polled += Time.deltaTime;
		if (_polled > _duration)
		{
			_polled = _duration;
		}
	}

	public bool HasElapsed()
	{
		return _polled >= _duration;
	}

	/// <summary>
	/// Elapsed share of the duration, 0 to 1. A zero duration counts as already elapsed.
	/// </summary>
	public float GetRatio()
	{
		if (_duration <= 0f)
		{
			return 1f;
		}
		return _polled / _duration;
	}

	public float GetPolledTime()
	{
		return _polled;
	}

	/// <summary>
	/// Starts the same duration again from zero.
	/// </summary>
	public void Reset()
	{
		_polled = 0f;
	}

	/// <summary>
	/// Jumps to the end, so HasElapsed is true at once.
	/// </summary>
	public void EndTimer()
	{
		_polled = _duration;
	}
}
