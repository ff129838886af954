/*
 * Fades a black Sprite2D between alpha 0 and MAX_ALPHA over FADE_TIME seconds, or switches it at
 * once when the singleton's _useEffects is off. Show and Hide set only the direction, and Update
 * steps _currentTime by the frame time until it reaches an end.
 */
using UnityEngine;

public class BlackMonoObject2D : MonoBehaviour
{
	private const float FADE_TIME = 0.2f;
	
	public Sprite2D _blackSprite;
	private bool _fading = false;
	private float _currentTime = 0f;
	private bool _isShowing = true;
	public float MAX_ALPHA = 0.5f;
	
	public void Show()
	{
		_blackSprite.SetVisible(true);
		
		if(!Singleton.GetInstance()._useEffects)
		{
			_blackSprite.SetVisible(true);
			_blackSprite.SetAlpha(MAX_ALPHA);
			return;
		}
		
		_fading = true;
		_isShowing = true;
	}
	
	public void Hide()
	{
		if(!Singleton.GetInstance()._useEffects)
		{
			_blackSprite.SetVisible(false);
			return;
		}
		
		_fading = true;
		_isShowing = false;
	}
	
	
	void Update() {
		if(_fading == false)
		{
			return;
		}

		if(_isShowing == true)
		{
			_currentTime += Time.deltaTime;
			if(_currentTime > FADE_TIME)
			{
				_currentTime = FADE_TIME;
				_fading = false;
			}
		}
		else
		{
			_currentTime -= Time.deltaTime;
			
			if(_currentTime < 0f)
			{
				_currentTime = 0f;
				_fading = false;
				
				_blackSprite.SetVisible(false);
			}
		}
		
		// Alpha is linear in time. For example, MAX_ALPHA 0.5 and _currentTime 0.1 give 0.1 / 0.2
		// * 0.5 = 0.25. A fade that reverses midway resumes from the current value.
		_blackSprite.SetAlpha(_currentTime / FADE_TIME * MAX_ALPHA);
	}
}
