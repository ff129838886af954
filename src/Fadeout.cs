using UnityEngine;
using System.Reflection;

/// <summary>
/// Fades a sprite out: the sprite is held at full alpha for the delay given to Initialize, then
/// its alpha falls from 1 to 0 over _maxtimer seconds. At the end the sprite is hidden and set
/// back to full alpha (so it shows normally when its owner shows it again), the callback runs, and
/// the component removes itself unless _destroyAfter was cleared (a kept component is set up again
/// with Initialize and fading for every reuse). The sprite itself is never destroyed here.
/// For example, Initialize(spr, 1) with _maxtimer 0.5 shows the sprite for 1 s, and it is at
/// alpha 0.5 at 1.25 s.
/// </summary>
public class Fadeout : MonoBehaviour
{
	public float _maxtimer = 0.5f;		//seconds the fade itself takes
	public bool fading = true;			//the fade runs only while this is set; it clears at the end
	public bool _destroyAfter = true;	//remove this component when the fade ends

	private Sprite _sprite;
	private float _delay;
	private float _polled;

	private object _parent;
	private string _callback;
	private object[] _param;

	/// <summary>
	/// Starts the fade of sprite after delay seconds.
	/// </summary>
	public void Initialize(Sprite sprite, float delay)
	{
		_sprite = sprite;
		_delay = delay;
		_polled = 0f;
		fading = true;
	}

	/// <summary>
	/// Runs one step now, so the sprite takes its alpha at once instead of on the next frame.
	/// </summary>
	public void ForceUpdate()
	{
		Update();
	}

	/// <summary>
	/// The named public method of parent is called with param when the fade ends.
	/// </summary>
	public void SetCallback(object parent, string callbackfunction, object[] param)
	{
		_parent = parent;
		_callback = callbackfunction;
		_param = param;
	}

	void Update()
	{
		if (!fading || _sprite == null)
		{
			return;
		}

		_polled += Time.deltaTime;

		float ratio = 0f;
		if (_polled > _delay)
		{
			ratio = (_polled - _delay) / _maxtimer;
		}

		if (ratio < 1f)
		{
			_sprite.SetAlpha(1f - ratio);
			return;
		}

		fading = false;
		_sprite.SetVisible(false);
		_sprite.SetAlpha(1f);

		ProcessCallBack();

		if (_destroyAfter)
		{
			Object.Destroy(this);
		}
	}

	private void ProcessCallBack()
	{
		if (_parent == null)
		{
			return;
		}

		MethodInfo method = _parent.GetType().GetMethod(_callback);
		if (method != null)
		{
			method.Invoke(_parent, _param);
		}
	}
}
