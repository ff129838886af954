using UnityEngine;
using System;

/// <summary>
/// Fade to black for a cutscene scene: Activate shows a full-screen black layer over everything
/// and raises its alpha from 0 to 1 over half a second (at once with effects off); when it is
/// fully black the callback given to SetAfterFadeCallback runs, once. Activating again while the
/// fade runs carries on from the present alpha.
/// </summary>
public class FadeTransition : MonoBehaviour
{
	private const float FADE_TIME = 0.5f;
	private const float LAYER = 1000f;	//in front of every other 2D layer

	private Sprite2D _black;
	private Action _afterFade;
	private float _polled;
	private bool _fading;

	public void SetAfterFadeCallback(Action callback)
	{
		_afterFade = callback;
	}

	public void Activate()
	{
		if (_black == null)
		{
			_black = new Sprite2D();
			_black.InitSprite("fade_black", "Images/black");
			_black.SetPosition(0f, 0f, ConsVariable.SCREEN_WIDTH, ConsVariable.SCREEN_HEIGHT, true);
			_black.SetZPosition(LAYER);
			_black.SetAlpha(0f);
		}
		_black.SetVisible(true);
		_fading = true;
	}

	void Update()
	{
		if (!_fading)
		{
			return;
		}

		if (Singleton.GetInstance()._useEffects)
		{
			_polled += Time.deltaTime;
		}
		else
		{
			_polled = FADE_TIME;
		}

		float ratio = Mathf.Clamp01(_polled / FADE_TIME);
		_black.SetAlpha(ratio);

		if (ratio < 1f)
		{
			return;
		}

		_fading = false;

		Action callback = _afterFade;
		_afterFade = null;
		if (callback != null)
		{
			callback();
		}
	}
}
