/*
 * Plays a one-shot landing effect for a sprite: the sprite is hidden below its placed position,
 * then Play and per-frame Update calls drive a timed state machine through fall, bounce,
 * wait-for-smoke and fade-out. Landing plays a sound and a smoke animation, and the added sprite
 * and animated entities bounce about their remembered rest positions. When the smoke's end
 * callback fires, a mid callback runs and the sprite fades. After the fade the sprite is hidden
 * and an end callback runs. Both callbacks are found by method name through reflection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;


/// <summary>
/// Bouncing Falling Sprite
/// </summary>
public class FallingSprite
{
	// constant vars
	private const float STARTING_YPOS = -200.0f;
	/// <summary>
	/// Bounce distance for the added entities; both bounce phases scale it by the state's time
	/// ratio.
	/// </summary>
	private const float BOUNCE_HEIGHT = 15.0f;
	private const float FALL_SPEED 		= 0.2f;
	private const float BOUNCE_SPEED 	= 0.2f;
	private const float FADEOUT_TIME 	= 0.3f;
	
	// member vars
	private Sprite 						_mainSprite;
	/// <summary>
	/// The entity lists and their position lists are parallel: index i of a position list holds the
	/// rest position of entity i, so they are only appended together.
	/// </summary>
	private List<Sprite> 				_spriteEntities;
	private List<AnimatedSprite> 				_animatedEntities;
	private List<Vector2> 				_spritesOriginalPos;
	private List<Vector2> 				_animatedOriginalPos;
	
	private AnimatedSprite				_animSmoke;
	private Vector2 					_targetPosition;
	
	private FallingSpriteStates			_currentState;
	/// <summary>
	/// Seconds spent in _currentState; SetState zeroes it on every transition.
	/// </summary>
	private float 						_polledTime;
	private bool 						_playing;
	private bool 						_smokePlaying;
	/// <summary>
	/// Per-state durations in seconds. WAIT_FOR_SMOKE has no entry because it ends on the smoke
	/// callback, not on time.
	/// </summary>
	private Dictionary<FallingSpriteStates,float> _stateList;
	
	//callbacks
	private string _midCallbackFunction;
	private object _midCallbackParent;
	private object[] _midCallbackParameters;
	private bool _hasMidCallback;

	private string _endCallbackFunction;
	private object _endCallbackParent;
	private object[] _endCallbackParameters;
	private bool _hasEndCallback;
	
	
	/* INIT
	 */
	public FallingSprite(Sprite mainSprite)
	{
		_mainSprite 				= mainSprite;
		
		_spriteEntities		= new List<Sprite>();
		_animatedEntities		= new List<AnimatedSprite>();
		
		_spritesOriginalPos 		= new List<Vector2>();
		_animatedOriginalPos 		= new List<Vector2>();
		
		_playing = false;
		// Read before the sprite is moved off-screen below, so the fall has its placed position to
		// land on.
		_targetPosition = _mainSprite.GetPosition();
		
		_stateList = new Dictionary<FallingSpriteStates, float>();
		_stateList.Add(FallingSpriteStates.FALL,0.2f);
		_stateList.Add(FallingSpriteStates.BOUNCE_START,0.1f);
		_stateList.Add(FallingSpriteStates.BOUNCE_FALL,0.1f);
		_stateList.Add(FallingSpriteStates.FADE_OUT_COLOR,FADEOUT_TIME);
		
		_animSmoke = new AnimatedSprite("fallSmoke","Images/Effects/anim_smoke", _mainSprite.GetGameObject() );
		// Anchored at the main sprite's bottom while it still sits at its placed position, which
		// is where it will land.
		_animSmoke.SetBottomPosition(_mainSprite.GetBottomPosition(true).x,_mainSprite.GetBottomPosition(true).y,true);
		_animSmoke.SetZPosition(ConsVariable.clappingLayer);
		_animSmoke.SetVisible(false);
		_animSmoke._animatedSprite3D._allowPause = false;
		// The smoke animation calls back by this name, so it must match the public OnSmokeEnd
		// method below.
		_animSmoke.SetCallBack("OnSmokeEnd",this);
		
		_mainSprite.SetPosition(_targetPosition.x,STARTING_YPOS,false,true);
		_mainSprite.SetVisible(false);
	}

	public bool IsPlaying()
	{
		return _playing;
	}
	
	/* ADD ENTITY
	 * populates the corresponding lists
	 */
	public void AddSpriteEntity(Sprite sprite)
	{
		_spriteEntities.Add(sprite);
		_spritesOriginalPos.Add(sprite.GetPosition());
	}
	
	public void AddAnimatedEntity(AnimatedSprite animSprite, bool isOnRightSide)
	{
		_animatedEntities.Add(animSprite);
		_animatedOriginalPos.Add(animSprite.GetPosition());
		
		// The remembered x of a right-side entity is shifted left by one SCREEN_WIDTH, so bouncing
		// places it at that shifted x.
		if(isOnRightSide)
		{
			Vector2 temp = _animatedOriginalPos[_animatedOriginalPos.Count -1];
			temp.x -= ConsVariable.SCREEN_WIDTH;
			_animatedOriginalPos[_animatedOriginalPos.Count -1] = temp;
		}
	}
	
	/* PLAY
	 */
	public void Play()
	{
		_playing = true;
		SetState(FallingSpriteStates.FALL);
		_mainSprite.SetVisible(true);
		_mainSprite.SetAlpha(1f);
	}
	
	/* SET STATE
	 * resets the polled time and set a new state
	 */
	private void SetState(FallingSpriteStates state)
	{
		_polledTime = 0.0f;
		_currentState = state;
	}
	
	/* UPDATE
	 */
	public void Update ()
	{
		if(!_playing)
			return;
		
		// Time.deltaTime makes every duration a span in seconds; the owner must call Update each
		// frame for anything to move.
		_polledTime += Time.deltaTime;
		
		switch(_currentState)
		{
		case FallingSpriteStates.FALL:
			UpdateFall();
			break;
			
		case FallingSpriteStates.BOUNCE_START:
			UpdateBounceStart();
			break;
			
		case FallingSpriteStates.BOUNCE_FALL:
			UpdateBounceEnd();
			break;
			
		case FallingSpriteStates.WAIT_FOR_SMOKE:
			UpdateWaitForSmoke();
			break;
			
		case FallingSpriteStates.FADE_OUT_COLOR:
			UpdateFadeoutColor();
			break;
		}
	}
	
	/* UPDATE STATES
	 */
	private void UpdateFall()
	{
		float ratio = GetStateTimeRatio(_stateList[FallingSpriteStates.FALL]);
		// At ratio 0 this gives -201; at ratio 1 it gives target.y - 1. With target.y 100 and
		// ratio 0.5: -200 - (1 - 150) = -51.
		float yPos =  STARTING_YPOS - (1- ( (_targetPosition.y - STARTING_YPOS) * ratio ) );
		
		_mainSprite.SetPosition(_targetPosition.x, yPos ,false,true);
		
		if(TimePassed())
		{
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("town_fall",false);
			SetState(FallingSpriteStates.BOUNCE_START);
			// Snaps to the exact target, since the formula above stops one unit short.
			_mainSprite.SetPosition(_targetPosition.x, _targetPosition.y,false,true);
			
			_animSmoke.SetVisible(true);
			_animSmoke.Play(false, 0.066f, "main", 0, false);
			_smokePlaying = true;
		}
	}
	
	private void UpdateBounceStart()
	{
		float ratio = GetStateTimeRatio(_stateList[FallingSpriteStates.BOUNCE_START]);
		
		// The offset goes from +1 at ratio 0 to -14 at ratio 1, added to each rest y.
		SetEntityPositions(1f - BOUNCE_HEIGHT * ratio, true);
		
		if(TimePassed())
		{
			SetState(FallingSpriteStates.BOUNCE_FALL);
		}
	}
	
	private void UpdateBounceEnd()
	{
		float ratio = GetStateTimeRatio(_stateList[FallingSpriteStates.BOUNCE_FALL]);
		// Subtracts 15 - 15*ratio, going from -15 at ratio 0 to 0 at ratio 1, which returns
		// entities to their rest positions.
		SetEntityPositions(BOUNCE_HEIGHT * ratio, false);
		
		if(TimePassed())
		{
			SetState(FallingSpriteStates.WAIT_FOR_SMOKE);
		}
	}
	
	private void UpdateWaitForSmoke()
	{
		// The smoke end callback clears this flag; the mid callback runs once, just before the
		// fade starts.
		if(!_smokePlaying)
		{
			SetState(FallingSpriteStates.FADE_OUT_COLOR);
			
			//call the mid callback
			InvokeMidCallback();
		}
	}
	
	private void UpdateFadeoutColor()
	{
		float ratio = GetStateTimeRatio(_stateList[FallingSpriteStates.FADE_OUT_COLOR]);
		_mainSprite.SetAlpha(1 - ratio);
		
		if(TimePassed())
		{
			_mainSprite.SetVisible(false);
			// Cleared before the end callback, so the callback sees IsPlaying as false.
			_playing = false;
			InvokeEndCallback();
		}
	}
	
	/* ANIMATIONS
	 * Animations callbacks
	 */
	public void OnSmokeEnd()
	{
		_smokePlaying = false;
		_animSmoke.SetVisible(false);
	}
	
	/* UTILITIES
	 */
	private bool TimePassed()
	{
		// Only called from states that have an entry in _stateList.
		return _polledTime >= _stateList[_currentState];
	}
	
	private float GetStateTimeRatio(float target)
	{
		// Guards the division; the result is clamped to 0..1, so 0.15 s of 0.2 gives 0.75 and 0.25
		// s gives 1.
		if(target <= 0f)
			return 0f;
		float ratio = _polledTime / target;
		if(ratio > 1f)
			ratio = 1f;
		return ratio;
	}
	
	/// <summary>
	/// Positions are derived from the stored rest positions, which are never changed, so repeated
	/// frames do not drift.
	/// </summary>
	private void SetEntityPositions(float yPosDiff, bool bounceUp)
	{
		for(int i = 0; i < _spriteEntities.Count ; i++)
		{
			Vector2 temp = _spritesOriginalPos[i];
			if(bounceUp)
				temp.y+=yPosDiff;
			else
				temp.y-=(BOUNCE_HEIGHT-yPosDiff);
			_spriteEntities[i].SetPosition(temp.x,temp.y,false,true);
		}
		for(int i = 0; i < _animatedEntities.Count ; i++)
		{
			Vector2 temp = _animatedOriginalPos[i];
			if(bounceUp)
				temp.y+=yPosDiff;
			else
				temp.y-=(BOUNCE_HEIGHT-yPosDiff);
			_animatedEntities[i].SetPosition(temp.x,temp.y);
		}
	}
	
	//CALLBACK FUNCTIONS
	public void SetEndCallBack(string cback, object parent, object[] param = null)
	{
		_hasEndCallback = true;
		_endCallbackParameters = param;
		_endCallbackFunction = cback;
		_endCallbackParent = parent;
	}
	
	public void RemoveEndCallBack()
	{
		_hasEndCallback = false;
		_endCallbackFunction = string.Empty;
	}
	
	private void InvokeEndCallback()
	{
		if(_hasEndCallback)
		{
			// GetMethod(string) looks up public methods by name only; if none is found, nothing is
			// called.
			MethodInfo m = _endCallbackParent.GetType().GetMethod(_endCallbackFunction);
			if(m != null)
			{
				m.Invoke(_endCallbackParent, _endCallbackParameters);
			}
		}
	}

	public void SetMidCallBack(string cback, object parent, object[] param = null)
	{
		_hasMidCallback = true;
		_midCallbackParameters = param;
		_midCallbackFunction = cback;
		_midCallbackParent = parent;
	}
	
	public void RemoveMidCallBack()
	{
		_hasMidCallback = false;
		_midCallbackFunction = string.Empty;
	}
	
	private void InvokeMidCallback()
	{
		if(_hasMidCallback)
		{
			MethodInfo m = _midCallbackParent.GetType().GetMethod(_midCallbackFunction);
			if(m != null)
			{
				m.Invoke(_midCallbackParent, _midCallbackParameters);
			}
		}
	}
	
	//DESTROY FALLING SPRITE
	public void DestroyFallingSprite()
	{
		// The added entities are destroyed here too, so the caller hands ownership of them to this
		// object.
		if (_mainSprite != null)
			_mainSprite.DestroySprite();

		if (_spriteEntities != null) {
			foreach (Sprite sprite in _spriteEntities) {
				sprite.DestroySprite();
			}
			_spriteEntities.Clear();
		}
		
		if (_animatedEntities != null) {
			foreach (AnimatedSprite animSprite in _animatedEntities) {
				animSprite.DestroyAnimation();
			}
			_animatedEntities.Clear();
		}
		
		if (_spritesOriginalPos != null)
			_spritesOriginalPos.Clear();

		if (_animatedOriginalPos != null)
			_animatedOriginalPos.Clear();

		if (_animSmoke != null)
			_animSmoke.DestroyAnimation();

		if (_stateList != null)
			_stateList.Clear();
	}
}
