/*
 * Moves a Sprite along a Bezier curve over _time seconds. It supports an optional start delay,
 * alpha fade windows, looping and a callback invoked by name. Initialize precomputes the binomial
 * coefficients. Update turns elapsed time into a 0..1 ratio, applies fades, places the sprite and
 * fires ProcessCallBack at ratio 1.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

class BezierInterpolation : MonoBehaviour, Interpolate{
	public List<Vector2> _points;
	public float _time = 1.0f;		//How long does it take
	public float fadeInAt = 0.0f;
	public float fadeInAtTill = 0.0f;
	public float fadeOutAt = 1.0f;
	public float fadeOutAtTill = 1.0f;
	public float _maxAlpha = 1.0f;
	public float _delay = 0.0f;
	
	public bool _loop = false;
	public bool _delayed = false;
	public bool _hideAfterPlaying = false;

	public bool _play = true;
	private object _parent;
	private string _callback;
	private object[] _param;
	
	private List<int> _pascalTriangle;
	private float _polled = 0.0f;
	private Sprite _spr;
	
	public void Initialize(List<Vector2> pvec, Sprite spr){
		// A curve with n+1 control points uses row n of Pascal's triangle.
		_pascalTriangle = Utils.GetPascalTriangle(pvec.Count-1); //n+1
		_points = pvec;
		_spr = spr;
	}
	
	public void ProcessCallBack(){
		// Hiding after playing happens even with no callback. With a parent set, the sprite is
		// hidden anyway before invoking.
		if (_hideAfterPlaying) {
			_spr.SetVisible(false);
		}

		if(_parent == null)
			return;

		_spr.SetVisible(false);
		Type t = _parent.GetType();
		
		System.Reflection.MethodInfo m = t.GetMethod(_callback);
		object invokedParent = _parent;
		if(m != null)
			m.Invoke(_parent, _param);

		// If SetCallback registered again, the registered parent survives this one run so a loop or
		// a chained callback can fire.
		if(!reused && _parent == invokedParent)
			_parent = null;

		reused = false;
   } 
	
	private bool reused = false;
	
	/// <summary>
	/// Registering the same parent again sets reused, so ProcessCallBack keeps the parent for
	/// another run.
	/// </summary>
	public void SetCallback(object parent, string callbackfunction, object[] param){
		if(_parent == parent){
			reused = true;
		}
		_param = param;
		_parent = parent;
		_callback = callbackfunction;
	}
	
	public void Reset(){
		_polled = 0.0f;
		Interpolate (0.0f, _spr);
	}

	public float GetRatio(){
		float ratio = _polled / _time;
		return ratio;
	}
	
	public void Interpolate(float ratio, Sprite spr){
		Vector2 newpos = Utils.ApplyBezier(ratio, _pascalTriangle, _points );
		
		Rect rect = spr.GetRect();
		rect.x = newpos.x;
		rect.y = newpos.y;
		
		//Grab Height
		float y = ConsVariable.SCREEN_HEIGHT - (rect.y + spr.GetTexture().height);

		spr.SetPosition(rect.x, y, false, false);
	}

	public void Skip(){
		_polled = _time;
	}
	
	void Update () {
		// The sprite is held at alpha 0 until the delay runs out, then jumps to _maxAlpha;
		// movement starts on the next frame.
		if(_delayed){
			_delay -= Time.deltaTime;
			
			if(_delay <= 0.0f){
				_delayed = false;
				_spr.SetAlpha(_maxAlpha);
			} else {
				_spr.SetAlpha(0);
			}
			return;
		}
		
		if(!_play) return;
		
		_polled += Time.deltaTime;
		float ratio = _polled / _time;
		// The ratio is clamped to exactly 1 at the end, also on each loop wrap, so the callback
		// check below fires once per cycle.
		if(ratio >= 1.0f){
			if(_loop){
				_polled = 0.0f;
			}
			_play = _loop;
			ratio = 1.0f;
		}
		
		//Fade In by Time
		if(ratio > fadeInAt && ratio  < fadeInAtTill){
			// Linear fade: a window from 0 to 0.5 at ratio 0.25 gives alpha 0.5.
			float diff1 = fadeInAtTill	- fadeInAt;
			float diff2 = ratio - fadeInAt;
			float fadeRatio = diff2 / diff1;
			_spr.SetAlpha(fadeRatio);
		}
		//Fade Out By Time
		if( ratio > fadeOutAt && ratio < fadeOutAtTill){
			float diff1 = fadeOutAtTill - fadeOutAt;
			float diff2 = ratio - fadeOutAt;
			
			float fadeRatio = diff2 / diff1;
			_spr.SetAlpha(1.0f -   fadeRatio);
		}
		
		if(_spr.GetAlpha() > _maxAlpha ){
			_spr.SetAlpha(_maxAlpha);
		}
		
		Interpolate (ratio, _spr);
		
		//If is at END Value -> Call function
		if( ratio == 1.0f){
			ProcessCallBack();
		}
	}
}
