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
			_black = Transition.BlackLayer("fade_black", 0f);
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

		float ratio = Transition.FadeStep(ref _polled);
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
