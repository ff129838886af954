/*
 * Animates one sprite that rises and fades out over half a second while swaying sideways. Either
 * Initialize overload sets up the sprite and leaves it hidden. SetStartingPosition fixes the
 * anchor, Play shows the sprite at full alpha, and each externally driven Update moves it relative
 * to that anchor until the time is up, then hides it. Calling Play again reruns the animation from
 * the same anchor.
 */
using UnityEngine;

public class FadeUpward {
	private const float X_OFFSET = 50f;
	private const float Y_TRAVEL = 200f;
	private const float ANIMATION_TIME = 0.5f;
	private const float SCALE_TARGET = 2f;

	private Vector2 _startingPosition;
	private Sprite _mainSprite;
	private float _currentRatio;
	private float _polledTime;
	private bool _playing;

	private float x;
	private float y;
	private float targetX;
	private float previousX;
	private float xRatio;

	public void Initialize(string name, string spritePath, GameObject parent, float layer) {
		Sprite sprite = new Sprite();
		sprite.InitSprite(name, spritePath);
		sprite.SetZPosition(layer);
		sprite.SetParentTransform(parent);
		Initialize(sprite);
	}

	public void Initialize(Sprite sprite) {
		_mainSprite = sprite;
		_mainSprite.SetVisible(false);
	}

	public void SetStartingPosition(float startX, float startY) {
		// The anchor is the given point offset by -70 in x and -150 in y; Update measures all
		// movement from it.
		_startingPosition = new Vector2(startX - 70f, startY - 150f);
		_mainSprite.SetPosition(_startingPosition.x, _startingPosition.y, false, true);
	}

	public void Play() {
		_mainSprite.SetVisible(true);
		_mainSprite.SetAlpha(1f);
		_polledTime = 0f;
		_playing = true;
	}

	public void Update() {
		if (!_playing) return;

		_polledTime += Time.deltaTime;
		_currentRatio = _polledTime / ANIMATION_TIME;
		if (_currentRatio > 1f)
			_currentRatio = 1f;

		x = _startingPosition.x;
		y = _startingPosition.y;
		_mainSprite.SetAlpha(1f - _currentRatio);

		// sway left, back, right, back while rising
		if (_currentRatio < 0.25f) {
			targetX = x - X_OFFSET;
			previousX = x;
			// Each quarter of the run moves x between two of the points x, x - 50 and x + 50.
			// Example: ratio 0.6 falls in the third quarter, giving xRatio (0.6 - 0.5) / 0.25 =
			// 0.4, so x is the anchor + 20.
			xRatio = _currentRatio / 0.25f;
		}
		else if (_currentRatio < 0.5f) {
			targetX = x;
			previousX = x - X_OFFSET;
			xRatio = (_currentRatio - 0.25f) / 0.25f;
		}
		else if (_currentRatio < 0.75f) {
			targetX = x + X_OFFSET;
			previousX = x;
			xRatio = (_currentRatio - 0.5f) / 0.25f;
		}
		else {
			targetX = x;
			previousX = x + X_OFFSET;
			xRatio = (_currentRatio - 0.75f) / 0.25f;
		}

		// Both branches compute previousX + (targetX - previousX) * xRatio. At ratio 1 the last
		// quarter puts x back at the anchor.
		if (targetX > previousX)
			x = previousX + (targetX - previousX) * xRatio;
		else
			x = previousX - (previousX - targetX) * xRatio;
		// y moves down by up to 200 from the anchor as the ratio reaches 1.
		y -= Y_TRAVEL * _currentRatio;
		_mainSprite.SetPosition(x, y, false, true);

		if (_polledTime >= ANIMATION_TIME) {
			_playing = false;
			_mainSprite.SetVisible(false);
		}
	}

	public void Destroy() {
		_playing = false;
		// Guards against Destroy being called before any Initialize.
		if (_mainSprite != null)
			_mainSprite.DestroySprite();
	}
}
