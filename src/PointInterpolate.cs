/*
 * Moves a sprite in a straight line from a start point to an end point over a set time, driven by
 * Unity's per-frame Update. A caller first runs one of the Initialize overloads and may register a
 * method to call by name when the move ends. Each frame, the elapsed time becomes a ratio from 0
 * to 1. That ratio sets the position, the fade-in and fade-out alpha, and whether the run ends,
 * loops or bounces back. The last Update calls the callback, which may chain a new one. The
 * component adds itself to a shared interpolation list in Start and leaves that list when its
 * object is disabled.
 */
using UnityEngine;
using System.Reflection; 
using System.Collections.Generic;

public class PointInterpolate : MonoBehaviour, Interpolate
{
	
	/// <summary>
	/// The callback target, method name and arguments are set by SetCallback, and ProcessCallBack
	/// reads them through reflection.
	/// </summary>
	private object _parent;
	private string _callback;
	private object[] _param;
	
	private Sprite sprcopy; //Original generic sprite
	private AnimatedSprite animated; //Animated sprite
	
	private Vector2 startpt,endpt,currentPosition; //start
	private float polled; //Running time
	private float totaltime = 1; //Total time

	public bool _update = false; //Turns on/off updated
	
	public float fadeInAt=0; //When Sprite begins fadein
	public float fadeInAtTill = 0; //Until when sprite should fadein
	/// <summary>
	/// This is set when SetCallback is given the same target again, so that ProcessCallBack keeps
	/// the target for a chained callback.
	/// </summary>
	private bool reused;
	
	public bool toCenter = false;
public bool _loop; //Reloop the same interpolation
	
	public int _bounceCount; //Bounce back number
	public float fadeOutAt=1;
	public float fadeOutAtTill=1;

	public bool _keepVisible;
	public bool _reverseAfterLoop;
	
	public Vector2 _randomizeRange = new Vector2(0,0);
	public Vector2 _randomize = new Vector2(0,0);
	public bool _flipNeeded;
	public bool _layeringNeeded = false;
	
	/// <summary>
	/// After the first bounce this is set, so later bounce legs skip the fade-in and keep their
	/// current alpha.
	/// </summary>
	private bool _stopfade;
	
	private Vector2 _interpolatingStart = new Vector2(0,0);
	private Vector2 _interpolatingEnd = new Vector2(0,0);
	/// <summary>
	/// This holds the screen position from the last Interpolate call without the offset, and Update
	/// uses it to place an animated sprite.
	/// </summary>
	private Vector2 returnVec = new Vector2();

	public Vector2 _offset = new Vector2 (0, 0);
	
	void Start(){
		useGUILayout = false;
		Singleton.GetInstance()._interpolationList.Add(this);
	}
	
	//Restart the interpolation with a different start/end, and a different time , same callback
	public void ReInitialize( Vector2 start, Vector2 end,float time){
		polled = 0;
		_update = true;
        totaltime = time;
        startpt = start;
        endpt = end;
		// sprcopy must already be set by an Initialize overload, or this line fails.
		sprcopy.SetVisible(true);
		
		_offset = new Vector2(0,0);
	}
	
	public void Initialize(Vector2 start, Vector2 end,float time, Sprite p){
		polled = 0;
		_update = true;
        totaltime = time;
        startpt = start;
        endpt = end;
        sprcopy = p;
		sprcopy.SetVisible(true);
		
		_offset = new Vector2(0,0);
	}
	
   	public void Initialize(Vector2 start, Vector2 end,float time, AnimatedSprite anim){
		polled = 0;
		_update = true;
        totaltime = time;
        startpt = start;
        endpt = end;
		animated = anim;
		
        sprcopy =  anim.GetSprite(0);
		sprcopy.SetVisible(true);
		
		_offset = new Vector2(0,0);
	}
	
	
	public void Reset(){
		_update = true;
		polled = 0;
		sprcopy.SetVisible(true);
	}
	public void Finish(){
		// The next Update then sees a ratio of at least 1, so it runs the end logic on that frame.
		polled = totaltime;
	}
	
	public void ForceUpdate(){
		Update ();
	}
	
	public float GetRatio(){
		// totaltime must not be zero; for example 0.5 seconds polled out of 2 gives a ratio of
		// 0.25.
		float ratio = polled/totaltime;
		return ratio;
	}
	
	void Update(){
		if (!_update){return;}
		polled += Time.deltaTime;
		float ratio = polled/totaltime;
		
		//Last part
		if (ratio >= 1f){
			if (sprcopy != null){
				// This runs before the loop or bounce check, so a sprite that is not kept visible
				// is hidden here and then shown again by Reset.
				sprcopy.SetVisible(_keepVisible);
			}
			//Loop
			if (_loop){
				Reset();
				if (_reverseAfterLoop){
					Vector2 temp = startpt;
					startpt = endpt;
					endpt = temp;
					FlipHorizontally();
					_randomize.y = Random.Range(-_randomizeRange.y,_randomizeRange.y);
					_randomize.x = Random.Range(-_randomizeRange.x,_randomizeRange.x);
				}
				return;
			}
			//Bounce Repeat
			else if (_bounceCount >0){
				_bounceCount--;
				_stopfade = true;
				Reset();
				if (_reverseAfterLoop){
					// Worked example: start y 100 and end y 300 give the swapped leg 300→100
					// unchanged. On the next bounce, differenceheight is 120, and after the swap
					// 100<300 holds. That leg then becomes 100→220 and runs in 40% of the time.
					float differenceheight = -1 *(endpt.y -startpt.y)*0.6f;
					Vector2 temp = startpt;
					startpt = endpt;
					endpt = temp;
					if (startpt.y < endpt.y){
						totaltime *=0.4f;
						endpt.y = startpt.y+differenceheight;
					}
					_randomize.y = Random.Range(-_randomizeRange.y,_randomizeRange.y);
					_randomize.x = Random.Range(-_randomizeRange.x,_randomizeRange.x);
				}
				return;
			}
			//normal
			else{
				// Without this the move stops, and the flow falls through with the ratio clamped
				// to 1 so the sprite snaps exactly to the end point on this last frame.
				_update = false;
				ratio = 1;
				ProcessCallBack();
			}
		
		}
		//Alpha
		//Fade in
		if (!_stopfade && ratio>fadeInAt && ratio < fadeInAtTill){
			float totalrange = fadeInAtTill - fadeInAt;
			float current = ratio-fadeInAt;
			// For example, fadeInAt 0.2, fadeInAtTill 0.7 and ratio 0.5 give an alpha of 0.3/0.5 =
			// 0.6.
			float r = current /totalrange;
			
			sprcopy.SetAlpha(r);
		}
		
		//Fadeout
		if (!_keepVisible && ratio>fadeOutAt && ratio < fadeOutAtTill){
			float totalrange = fadeOutAtTill - fadeOutAt;
			float current = ratio-fadeOutAt;
			float r = current /totalrange;
			
			sprcopy.SetAlpha(1-r);
		}
		
        this.Interpolate( ratio,sprcopy); //Calls interpolate
        
		if (animated!=null){
			animated.SetPosition( returnVec.x + _offset.x, returnVec.y+ _offset.y, false);
		}
		
	}
	
	public void FlipHorizontally(){
		if (_flipNeeded){
				Rect rect = sprcopy.GetRect();
				// The sprite faces the direction of travel: a positive width when moving right and
				// a negative width when moving left.
				bool facestarttoend = startpt.x < endpt.x;
				if (facestarttoend){
					if (rect.width < 0){rect.width*=-1;}
				}
				else{
					if (rect.width > 0){rect.width*=-1;}
				}
				
				sprcopy.SetPixelInset(rect);
			}
	}
	
	public void Interpolate( float ratio, Sprite spr){
		//Ratio -> real ratio of how much area (0-1) has been covered
		_interpolatingStart.x = startpt.x + _randomize.x;
		_interpolatingStart.y = startpt.y + _randomize.y;
		
		_interpolatingEnd.x = endpt.x + _randomize.x;
		_interpolatingEnd.y = endpt.y + _randomize.y;
		
		currentPosition = Vector2.Lerp(_interpolatingStart,_interpolatingEnd,ratio);
		
		Rect rect = spr.GetPixelInset();
		
		//Change rect
		rect.x = (!toCenter)? currentPosition.x : currentPosition.x-rect.width/2f;
		rect.y = (!toCenter)? currentPosition.y : currentPosition.y-rect.height/2f;
		
		
		// Positions are given with y measured from the top. Here y is turned into a bottom-based
		// value by subtracting the sprite's top edge from the screen height, so rect.y 100 with
		// height 50 becomes SCREEN_HEIGHT − 150.
		float y = ConsVariable.SCREEN_HEIGHT - (rect.y + spr.GetPixelInset().height) ;
		
		spr.SetPosition( rect.x+ _offset.x, y + _offset.y, false, false);
		
		returnVec.x = rect.x;
		returnVec.y = y;
		
		if (_layeringNeeded){
			spr.AdjustLayering();
		}
		
		FlipHorizontally();
	}
	
	public void ProcessCallBack(){ 
		if (_parent == null){
			return;
		}
		sprcopy.SetVisible(_keepVisible);
		
        // The method is looked up by its public name on the target's runtime type. If no method of
        // that name exists, nothing is called, but the target is still cleared below.
        MethodInfo method = _parent.GetType().GetMethod(_callback); 
        object invokedParent = _parent;
        if(method != null){ 
            method.Invoke(_parent, _param); 
        } 
        
		//Not allow to maintain (Chaining possible) 
        if (!reused && _parent == invokedParent){ 
            _parent = null; 
        } 
        reused = false; 
    }
    
	//Callback 
	public void SetCallback(object parent, string callbackfunction, object[] param = null){ 
        //Same, just reset _parent ref 
        if (_parent == parent){ 
            reused = true; 
        } 
        _param = param; 
        _parent = parent; 
        _callback = callbackfunction; 
    } 
    
	public void SetOffset( float x, float y){
		Vector2 add = new Vector2(x,y);
		
		startpt += add;
		endpt += add;
		// All points shift together, so a move in progress keeps its shape and goes on from the
		// same ratio.
		currentPosition += add;
		
	}
    
	public Vector2 GetStart(){ 
        return startpt; 
    } 
	
	void OnDisable(){
		// The component leaves the shared list only when its whole GameObject goes inactive, not
		// when only this component is disabled.
		if (!gameObject.active){
			Singleton.GetInstance()._interpolationList.Remove(this);
		}
	}
}
