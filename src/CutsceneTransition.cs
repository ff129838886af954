/*
 * Runs one timed step of a cutscene frame on a sprite, then hands control back to that frame.
 * process saves the calling CutSceneFrame, marks the step as playing and picks a move, still or
 * fade routine by _type. Each routine sets up a component or timer whose callback is DoCallBack,
 * which clears _inPlay and calls Play on the saved frame. process must run first, because
 * DoCallBack relies on the parent it stored.
 */
using UnityEngine;

internal class CutsceneTransition
{
	public cutsceneTransitions	_type;
	public Vector2				_startposition;
	public Vector2				_endposition;
	/// <summary>
	/// x is the alpha shown at the start; only the still mode uses y, as the alpha applied when the
	/// timer ends.
	/// </summary>
	public Vector2				_alphastart;
	public float				_timer;
	public bool					_loop;
	public Sprite				_spr;
	
	private CutSceneFrame		_parent;
	
	public bool					_inPlay = false;

	public CutsceneTransition()
	{
	}
	
	public void process(CutSceneFrame parent)
	{
		_parent = parent;
		_inPlay = true;
		switch (_type)
		{
		case cutsceneTransitions.MOVE:
			processMove();
			break;
		case cutsceneTransitions.STILL:
			processStill();
			break;
		case cutsceneTransitions.FADE:
			processFade();
			break;
		}
	}
		
	private void processMove()
	{
		Assertion.AssertNotNull(_spr,"expecting image");
		
		PointInterpolate pi = _spr.GetGameObject().GetComponent<PointInterpolate>();
		// Any earlier interpolator is removed first so that a replayed move does not leave two of
		// them on the sprite.
		Object.Destroy(pi);
		pi = _spr.GetGameObject().AddComponent<PointInterpolate>();
		pi.Initialize(_startposition, _endposition, _timer, _spr);
		pi.SetCallback(this, "DoCallBack", null);
	}
	
	private void processStill()
	{
		Assertion.AssertNotNull(_spr,"expecting image " + _spr._file);
		_spr.SetPosition(_startposition.x,_startposition.y,false,true);
		
		//SHOW AND FADE TO THE ALPHA GOAL
		_spr.SetVisible(true);
		_spr.SetAlpha(_alphastart.x);
		
		GameObject timerobj = new GameObject();
		timerobj.name = "timer still image";
		Countdowntimer ct = timerobj.AddComponent<Countdowntimer>();
		// Two separate objects are created with the same _timer: this one applies _alphastart.y to
		// the sprite, and the next one calls back into this transition.
		ct.Initialize(_timer, "SetAlpha", timerobj, _spr, new object[]{_alphastart.y});
		ct.StartTimer();
		
		GameObject timercb = new GameObject();
		timercb.name = "timer still image callback timer";
		Countdowntimer ctcb = timercb.AddComponent<Countdowntimer>();
		ctcb.Initialize(_timer, "DoCallBack", timercb, this, null);
		ctcb.StartTimer();
	}
	
	private void processFade()
	{
		Assertion.AssertNotNull(_spr,"expecting image");
		_spr.SetVisible(true);
		_spr.SetAlpha(_alphastart.x);
		
		Fadeout fo = _spr.GetGameObject().AddComponent<Fadeout>();
		fo.Initialize(_spr,0.0f);
		// The direction comes only from the starting alpha, e.g. _alphastart.x = 1 gives fading
		// true and 0 gives false.
		fo.fading = (_alphastart.x > 0.0f);
		fo._maxtimer = _timer;
		fo.SetCallback(this, "DoCallBack", null);
	}
	
	public void DoCallBack()
	{
		// The flag is cleared before Play so that the frame already sees this step as finished.
		_inPlay = false;
		_parent.Play();
	}
}
