/*
 * Walks one sprite through a list of QMPath stops. Each stop's _speed is the seconds taken to
 * reach it from the previous stop, and the first stop is only the starting point. Play starts the
 * walk, and the owner calls Update with the frame delta; each leg lerps the position and flips the
 * sprite to face its horizontal direction. A walking sound plays every 0.3 seconds, and when the
 * last stop is reached, an optional callback set by SetCallBack is invoked by reflection.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using Object = System.Object;

public struct QMPath {
	public Vector2 _location;
	public float _speed;

	public QMPath(Vector2 location, float speed) {
		_location = location;
		_speed = speed;
	}
}

/// <summary>
/// This class contains information to queue up movements
/// for a single object.
/// </summary>
public class QueuedMovement {
	private const float SFX_DELAY = 0.3f;	// In Seconds
	private Sprite _sprite;
	private List<QMPath> _path;							// locations and their respective speeds (duration) in seconds

	private Vector2 _currentPosition;
	private Vector2 _targetPosition;
	private int _currentPositionIndex;

	public bool _moving;
	private float _movetime;
	private float _currentDuration;

	private string _callbackFunction = "";
	private Object _parent = null;
	private Object[] _parameters = null;

	private float sfxDelayCount;

	public QueuedMovement(Sprite sp, List<QMPath> paths) {
		_sprite = sp;
		_path = paths;
	}

	public void ChangePath(List<QMPath> newPath) {
		// The current index is kept, so a change mid-walk continues at the same index of the new
		// list.
		_path = newPath;
	}

	public void Play() {
		// Index 1 is the first real target. With fewer than two stops, SetNextPosition ends the
		// walk at once and runs the callback, and the 3.0 duration is never used.
		_currentPositionIndex = 1;
		_currentDuration = 3.0f;
		_currentPosition = _path[0]._location;
		_targetPosition = _path[0]._location;
		SetNextPosition();
		// Update(0) draws the sprite at the first stop right away.
		Update(0.0f);
		// Starting the counter at the full delay makes the first Update play the sound.
		sfxDelayCount = SFX_DELAY;
	}

	private void SetNextPosition() {
		if (_path.Count <= _currentPositionIndex) {
			_moving = false;

			if (_parent != null && _callbackFunction != null) {
				// GetMethod with only a name finds public methods on the parent's runtime type,
				// and _parameters must match that method's parameters.
				MethodInfo method = this._parent.GetType().GetMethod (_callbackFunction);
				if (method != null) {
					method.Invoke (_parent, _parameters);
				}
			}

			Debug.Log("Queued Movement ended");
			return;
		}

		_currentPosition = _targetPosition;
		_currentDuration = _path[_currentPositionIndex]._speed;
		_targetPosition = _path[_currentPositionIndex]._location;

		_movetime = 0.0f;
		_moving = true;
		_currentPositionIndex++;

		// Moving right leaves the sprite unflipped; moving left, or straight up or down, flips it.
		if (_currentPosition.x < _targetPosition.x) {
			if (_sprite.GetFlipped())
				_sprite.FlipSprite();
		}
		else {
			if (!_sprite.GetFlipped())
				_sprite.FlipSprite();
		}
	}

	public void Update(float delta) {
		if (!_moving)
			return;
		_movetime += delta;

		// Vector2.Lerp clamps its ratio to 0..1, so a frame that overshoots lands exactly on the
		// target. The leftover time is dropped when the next leg starts from 0.
		Vector2 currPos = Vector2.Lerp(_currentPosition, _targetPosition, _movetime / _currentDuration);
		_sprite.SetPosition(currPos.x, currPos.y, false, true);

		if (_movetime >= _currentDuration) {
			SetNextPosition();
		}

		sfxDelayCount += delta;
		if (sfxDelayCount >= SFX_DELAY) {
			Singleton.GetInstance().PlaySFX("couple_walk", false);
			sfxDelayCount = 0;
		}
	}

	public void SetCallBack(string cback, Object parent, Object[] param = null) {
		_parameters = param;
		_callbackFunction = cback;
		_parent = parent;
	}

	public void RemoveCallBack() {
		// Only the name is cleared; the parent and parameters stay.
		_callbackFunction = "";
	}
}
