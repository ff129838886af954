using UnityEngine;
using System.Reflection;

/// <summary>
/// The game's timer component: after Initialize and StartTimer it counts _countdown down from the
/// given seconds and, at zero, calls the named public method on the target by reflection. When it
/// fires and the callback did not start it again, the timer object given to Initialize is
/// destroyed unless _destroy was cleared (a timer living on an object that must stay, such as a
/// customer's animation group, clears it and is set up again for each use).
/// Every timer is listed in Singleton._countdowntimerList so the global pause can stop it.
/// </summary>
public class Countdowntimer : MonoBehaviour
{
	public bool _allowPause = true;		//false: Pause is ignored, the timer runs through a global pause
	public bool _destroy = true;		//destroy the timer object once the timer has fired
	public float _countdown;			//seconds left

	private float _time;
	private string _callback;
	private GameObject _timerObject;
	private object _parent;
	private object[] _param;

	private bool _active;
	private bool _paused;

	void Awake()
	{
		Singleton.GetInstance()._countdowntimerList.Add(this);
	}

	/// <summary>
	/// Sets the timer up without starting it; StartTimer starts it. param is handed to the
	/// callback as its arguments (null for a method without parameters).
	/// </summary>
	public void Initialize(float time, string callback, GameObject timerObject, object parent, object[] param = null)
	{
		_time = time;
		_countdown = time;
		_callback = callback;
		_timerObject = timerObject;
		_parent = parent;
		_param = param;
		_active = false;
		_paused = false;
	}

	/// <summary>
	/// The form for a callback that takes one argument, such as a Customer.
	/// </summary>
	public void Initialize(float time, string callback, GameObject timerObject, object parent, object param)
	{
		Initialize(time, callback, timerObject, parent, new object[] { param });
	}

	/// <summary>
	/// Starts, or starts again, the full countdown; a pause is lifted.
	/// </summary>
	public void StartTimer()
	{
		_countdown = _time;
		_active = true;
		_paused = false;
	}

	/// <summary>
	/// false stops the countdown where it is and true lets it run on; the global pause passes false
	/// and the global resume true. Ignored when _allowPause is false.
	/// </summary>
	public void Pause(bool play)
	{
		if (!_allowPause)
		{
			return;
		}
		_paused = !play;
	}

	/// <summary>
	/// True while the timer counts down: started, not yet fired and not paused.
	/// </summary>
	public bool IsActive()
	{
		return _active && !_paused;
	}

	/// <summary>
	/// Time left as a share of the full time, from 1 at the start down to 0 when it fires. For
	/// example, 15 s left of 60 gives 0.25.
	/// </summary>
	public float GetTimeRatio()
	{
		if (_time <= 0f)
		{
			return 0f;
		}
		return _countdown / _time;
	}

	/// <summary>
	/// Fires the timer now, whether or not it was started: it stops, calls the callback and, unless
	/// the callback started it again, destroys the timer object when _destroy is set.
	/// </summary>
	public void InvokeCallBack()
	{
		_active = false;

		if (_parent != null)
		{
			MethodInfo method = _parent.GetType().GetMethod(_callback);
			if (method != null)
			{
				method.Invoke(_parent, _param);
			}
		}

		// A callback may set this timer up again and restart it; it is kept then.
		if (_destroy && !_active && _timerObject != null)
		{
			Object.Destroy(_timerObject);
		}
	}

	void Update()
	{
		if (!_active || _paused)
		{
			return;
		}

		_countdown -= Time.deltaTime;
		if (_countdown <= 0f)
		{
			_countdown = 0f;
			InvokeCallBack();
		}
	}

	void OnDestroy()
	{
		Singleton.GetInstance()._countdowntimerList.Remove(this);
		// A timer can be recorded twice in the live list (a minigame start records the running
		// timers before the global pause records them again).
		while (Singleton.GetInstance()._countdowntimerListLive.Remove(this))
		{
		}
	}
}
