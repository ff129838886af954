/*
 * Drives one non-player character who wanders, idles, chases a target entity and strikes it with a
 * weapon animation, reacting when it is hit itself. The constructor loads every animation under
 * one parent GameObject and wraps the active one in a MoveableEntity. Update is meant to be called
 * every frame: it advances the personState machine, then repositions the health bar, picks the
 * walk or idle animation and rebuilds the bounding box. PlayAnimation is the one place that swaps
 * the active AnimatedSprite, and it keeps the entity's sprite reference (_entity._as) pointing at
 * whatever is currently shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public enum personState
{
	RANDOMWALK,
	RANDOMDIG,
	CHASE_ATTACK,
	IDLE,
	HIT,
	ATTACK_CHARACTER,
}



public class Person
{

	public Person (int layerNumber, string filepath)
	{
		// Layers are shifted by one so depth is never zero, e.g. layer 0 becomes 1 and the
		// animations get a Z of 0.001.
		_layerNumber = layerNumber + 1;

		string[] pathsplit = filepath.Split ('/');
		_playergroup = new GameObject ();
		// The group object is named after the last path segment, e.g. "Images/Characters/guard"
		// gives "guard".
		_playergroup.name = pathsplit [pathsplit.Length-1];


		_attackAnimations.Add ("attack_left");
		_attackAnimations.Add ("attack_right");
		_attackAnimations.Add ("attack_back");
		_attackAnimations.Add ("attack_front");

		
		_walkAnimations.Add ("walk_left");
		_walkAnimations.Add ("walk_right");
		_walkAnimations.Add ("walk_back");
		_walkAnimations.Add ("walk_front");
		
		_animationNames.Add ("idle_front");
		_animationNames.Add ("walk");
		_animationNames.Add ("hit");

		string bonniefile = "bonnie";

		MainCharacterStats mcs = new MainCharacterStats ();
		mcs.loadStats ();

		if (mcs.UpgradeEquipmentLevel >= 2)
			bonniefile += "upgrade";


		List<string> weaponlist = new List<string>();
		weaponlist.Add("spatula");
		weaponlist.Add("meterstick");
		weaponlist.Add("flatiron");
		weaponlist.Add("fryingpan");
		// UpgradeWeaponLevel indexes this four-entry list directly, so it must be 0 to 3 or the
		// indexer throws.
		_weapon = weaponlist[mcs.UpgradeWeaponLevel];
		_animationNames.Add(_weapon);
		
		for (int j=0; j<_animationNames.Count; j++) {
			
			// Names containing "right" get no sprite of their own; PlayAnimation treats a null
			// entry as a request to flip the left-facing sprite.
			if(_animationNames[j].Contains("right") && !_animationNames[j].Contains("fire")){
				
				_animationDictionary.Add(_animationNames[j], null);
				
			}else{
				
				// Asset paths are filepath concatenated directly with the animation name, with no
				// separator added.
				AnimatedSprite animation = new AnimatedSprite(_animationNames[j], filepath+_animationNames[j], _playergroup);
			
				animation.SetZPosition(_layerNumber*0.001f);
				animation.SetSpriteBase(0.05f);
				animation.SetBottomPosition(1024f, 768f, false);
				animation.SetVisible(false);
			
				_animationDictionary.Add(_animationNames[j], animation);

				
			}
			
		}
		
		_animspeed = 0.06f;
		// The first animation must be "walk" because the MoveableEntity below is built around
		// whatever _activeAnimation is at this point.
		_activeAnimation = _animationDictionary["walk"];
		_activeAnimation.Play (true, _animspeed, "main", 0, false);

		_animationWhack = new AnimatedSprite("whack", "Images/Effects/whack", _playergroup);
		_animationWhack.SetVisible(false);
		_animationWhack.SetZPosition(ConsVariable.EffectsLayer);

		_speed = 100f;

		_entity = new MoveableEntity (_activeAnimation, _speed, (float)ConsVariable.CharacterZ);
		_entity.customer = true;
		_entity.SetPosition (1024f, 0f);
		_entity.CreateShadow (_playergroup, true);
		_entity.Activate ();
		
		
		Sprite spr = _activeAnimation.GetSprite( 0 );
		
		// Time to build our initial Aabb
		Vector2 bound_min, bound_max;
		bound_min.x = spr.GetRect().x;
		bound_min.y = spr.GetRect().y;
		
		bound_max.x = spr.GetRect().x + spr.GetRect().width;
		// The box covers the full sprite width but only a tenth of its height from the rect's y,
		// e.g. a 100x200 rect at (10,20) gives (10,20) to (110,40).
		bound_max.y = spr.GetRect().y + spr.GetRect().height/10f;
		
		
		
		_boundingBox.AddToContain (bound_min);
		_boundingBox.AddToContain (bound_max);
		
		if(ConsVariable.showDebug)
		{
			_boundingBox._boundingDebug = new Sprite ();
			_boundingBox._boundingDebug.InitSprite ("bounding debug", "Images/DebugAssets/Bounding");
			
			_boundingBox._boundingDebug.SetColor (Utils.changeColor (_boundingBox._boundingDebug.GetColor (), 0f, 0f, 1f, 0.7f));
			
			_boundingBox._boundingDebug.SetZPosition (ConsVariable.DebugAabbZ);
			// The box is converted to a top-left screen origin by subtracting its top edge from
			// SCREEN_HEIGHT, with every value truncated to whole pixels.
			_boundingBox._boundingDebug.SetPosition ((float)(int)( _boundingBox.GetMinimum ().x), (float)(int)( ConsVariable.SCREEN_HEIGHT - ((int)( _boundingBox.GetMinimum ().y) + (int)( _boundingBox.GetSize ().y))), (float)(int)( _boundingBox.GetSize ().x), (float)(int)( _boundingBox.GetSize ().y));
			
			
			Singleton.GetInstance()._debugGameObjects.Add(_boundingBox._boundingDebug.GetGameObject());
			
			_boundingBox._boundingDebug.GetGameObject().transform.parent = _playergroup.transform;
		}
		
		_targetEntity = null;
		
		// Entering IDLE starts the idle timer, so the person waits ConsVariable.Person_Idletime
		// seconds before its first random walk.
		SetState(personState.IDLE);

		_idleTimer = 0;

		_lastwalk = walkAnim.WALK_NONE;


		GameObject g = new GameObject();
		g.name = "healthbar";
		g.transform.parent = _playergroup.transform;
		_healthBar = new HealthBar();
		_healthBar.Initialize( g, true );
		_healthBar._healthBar = false;
		_healthBar.SetHealthBar( 1f );
		_healthBar.Show();

		UpdateHealthBar();
	}

	public void AttackTarget(MoveableEntity target)
	{
		if (target == null)
			return;

		_targetEntity = target;
		SetState (personState.CHASE_ATTACK);
		Vector2 pos = _targetEntity.GetPosition ();
		// The path is aimed at where the target is now; UpdateChase rechecks the distance each
		// frame against the target's current position.
		_entity.SetPath ((int)pos.x, (int)pos.y,true);
		_entity.ChangeSpeed (200f);
		// The health bar stays hidden for the whole chase and is shown again by HitJohnny when the
		// blow lands.
		_healthBar.SetVisible (false);

	}

	public void StartRandomWalk()
	{
		SetState(personState.RANDOMWALK);

		_entity.SetRandomPath ();


	}

	
	/// <summary>
	/// Both IDLE and HIT load a countdown and reset _lastwalk so the next movement always triggers
	/// a fresh walk animation.
	/// </summary>
	private void SetState(personState state)
	{
		Debug.Log (state.ToString ());
		_state = state;

		if (_state == personState.IDLE) {
			_idleTimer = ConsVariable.Person_Idletime;
			_lastwalk = walkAnim.WALK_NONE;
		} else if (_state == personState.HIT) {
			_hitTimer = ConsVariable.Person_Dazzletime;
			_lastwalk = walkAnim.WALK_NONE;
				}
	}
	
	/// <summary>
	/// ATTACK_CHARACTER has no branch here; that state ends only when the attack animation's
	/// ReturnIdleState callback fires.
	/// </summary>
	public void Update()
	{
		
		if (_state == personState. RANDOMWALK)
		{
			bool wasMoving = _entity.CheckMoving ();

			_entity.Update ();
			
			// Only the transition from moving to stopped ends the walk, so a path that never
			// starts moving leaves the person in RANDOMWALK.
			if(wasMoving && !_entity.CheckMoving() )
			{

				SetState(personState.IDLE);
			}
			
		}
		else if (_state == personState.CHASE_ATTACK) {

			UpdateChase();


		}
		else if (_state == personState.IDLE)	{

			_idleTimer -= Time.deltaTime;

			if(_idleTimer < 0f){

				StartRandomWalk();
			}
				
			}
		else if (_state == personState.HIT)			{
			
			_hitTimer -=  Time.deltaTime;
			
			if(_hitTimer < 0f){
				
				StartRandomWalk();
			}
			
		}

		UpdateHealthBar ();
		UpdateAnimationType ();
		UpdateSprites ();
	}

	public void UpdateChase()
	{
		_entity.Update ();

		Vector2 pos = _targetEntity.GetPosition ();

		float dist = Vector2.Distance (_entity.GetPosition (), pos);
		// Once within the chase margin plus 20 pixels, the person stops, restores its normal speed
		// and switches to ATTACK_CHARACTER, which also stops further UpdateChase calls.
		if (dist < ConsVariable.ChaseDistanceMargin + 20) {

			_entity.ChangeSpeed (100f);
			SetState(personState.ATTACK_CHARACTER);
			_entity.StopMoving ();
			GameObject toas = new GameObject ();
			toas.name = "timeattack";
			toas.transform.parent = _playergroup.transform;
			Countdowntimer cd = toas.AddComponent<Countdowntimer>();
			
			// The hit lands half a second later, at the target position captured now, raised 80
			// pixels; the timer finds HitJohnny by its name string.
			cd.Initialize(0.5f, "HitJohnny", toas, this, new object[] {pos.x, pos.y - 80f } );
			cd.StartTimer ();


			PlayAttackAnimation();

		}

	}

	public void HitJohnny(float x, float y)
	{

		// The whack effect is drawn 50 pixels right of the point passed in by the timer.
		PlayWhackEffect (x + 50f, y);
		Singleton.GetInstance()._mainCharacter.StunCharacter ();
		Singleton.GetInstance ().PlaySFX ("hit",false);
		_healthBar.SetVisible (true);
		_healthBar.SetHealthBar (1f);
	}

	public void PlayWhackEffect(float x, float y)
	{
		_animationWhack.SetBottomPosition (x, y, true);
		_animationWhack.Play (false, 0.06f, "main", 0, false);
		_animationWhack.SetVisible (true);
	}
	
	public void UpdateAnimationType()
	{
		//idle walk animations
		if (_state == personState.HIT) {
			return;
		}

		if (_entity.CheckMoving ()) {

			eDirection dir = _entity.GetDirection(); //eDirection.LEFT, eDirection.RIGHT, eDirection.FORWARD, eDirection.BACK
			// The direction value is cast straight to walkAnim and shifted down by one to index
			// _walkAnimations; anything outside 1 to 4 falls back to walk_front.
			walkAnim wa = ((walkAnim)dir); //WALK_LEFT, WALK_RIGHT, WALK_FORWARD, WALK_BACK
			
			// The walk animation is only restarted when the direction changes, and then with
			// forced set so it replays even on the same sprite.
			if( _lastwalk !=  wa ) {
				
				_lastwalk = wa;
				
				string walkstring = "walk_front";
				int waIdx = ((int)wa) -1;
				
				if(waIdx >= 0 && waIdx < _walkAnimations.Count)
				{
					walkstring = _walkAnimations[waIdx];	
				}
				
				string name = "walk";
				
				PlayAnimation(name,walkstring,0.08f, true, true);
			}
			
			
		} else if( _state !=  personState.ATTACK_CHARACTER)	{
			// Not forced, so PlayAnimation does nothing if idle is already showing; an attacking
			// person keeps its weapon animation while standing still.
			PlayAnimation("idle_front","main",0f, true, false);
		}
		
	}
	
	public void PlayAttackAnimation()
	{
		Debug.Log ("Person - PlayAttackAnimation");
		eDirection dir = _entity.GetDirection(); //eDirection.LEFT, eDirection.RIGHT, eDirection.FORWARD, eDirection.BACK
		
		// Uses the same direction-minus-one mapping as the walk animations, falling back to
		// attack_front.
		int idx = (((int)dir)-1); //WALK_LEFT, WALK_RIGHT, WALK_FORWARD, WALK_BACK
		
		string walkstring = "attack_front";
		
		if(idx >= 0 && idx < _attackAnimations.Count)
		{
			walkstring = _attackAnimations[idx];	
		}
		
		PlayAnimation(_weapon,walkstring,0.02f, false, false);

		
		_activeAnimation._animatedSprite3D._loop = false;
		
		_activeAnimation.RemoveCallBack ();
		// The callback is set on _entity._as, which PlayAnimation has just pointed at the weapon
		// animation, so the end of the swing returns the person to IDLE.
		_entity._as.SetCallBack ("ReturnIdleState", this,null);
		
	}
	
	public void ReturnIdleState()
	{
		_entity._as.RemoveCallBack ();
		SetState(personState.IDLE);
		
	}
	
	public void PlayAnimation(string name, string animname="main",float updateframe=0f, bool loop=true, bool forced=false)
	{
		
		// Passing 0 means use the default frame time _animspeed (0.06).
		updateframe = (updateframe == 0f ) ? _animspeed : updateframe;
		
		string curanimname = "main";
		
		if (_activeAnimation._animatedSprite3D.GetTimeline () != null)
			curanimname = _activeAnimation._animatedSprite3D.GetTimeline ().name;

		bool animsame = (curanimname == animname);

		if (!_animationDictionary.ContainsKey (name)) {
			
			Debug.Log ("Animation Dictionary does not  contain: " + name);
			return;
		}

		bool isflipped = false;
		// Interior scenes use "_right" and others "right" when deciding whether a timeline is a
		// right-facing one drawn by flipping.
		string rightname = (Singleton.GetInstance ()._Interior) ? "_right": "right";
		if (_animationDictionary [name] == null) {
			if (name.Contains("right")){
				isflipped = true;
			}else
				{
				Debug.LogWarning ("Animation Dictionary does not  contain: " + name);
				return;
							}

			
		}else if (animname.Contains (rightname)) {
			isflipped = true;
				}
						
		// A swap happens when the sprite object differs, the timeline name differs, or forced is
		// set; otherwise the call is a no-op.
		if( _activeAnimation != _animationDictionary[name] || (!animsame )|| forced){
			
			Vector2 position = _entity.GetPosition();

			// The layer depth is taken from the outgoing sprite and reapplied to the incoming one
			// after Play so the swap does not change draw order.
			float calcLayer = _activeAnimation.GetSprite(0).AdjustLayering();

			Vector3 pos = _activeAnimation.GetSprite(0).GetGameObject().transform.position;

			_activeAnimation.SetZPosition(pos.z);
			
			_activeAnimation.SetVisible(false);

			
			
			if(isflipped){

				if(name.Contains("work")){
					
					string[] tmp = name.Split('_');
					string tmpname = tmp[0] + "_left";
					
					_activeAnimation = _animationDictionary[tmpname];
					
				}else{
					
					string[] tmp = animname.Split('_');
					
					// A right-facing timeline is replaced by its left counterpart and the sprite
					// is flipped, e.g. "walk_right" plays "walk_left" mirrored.
					animname = tmp[0] + "_left";
					_activeAnimation = _animationDictionary[name];
					
				}

				if(!_activeAnimation.GetSprite(0).GetFlipped())
				{
					_activeAnimation.FlipSprites();
				}
				
			}
			
			else
			{
				
				_activeAnimation = _animationDictionary[name];
				
				if(_activeAnimation.GetSprite(0).GetFlipped())
				{
					_activeAnimation.FlipSprites();
				}
				
			}

			_activeAnimation.SetVisible(true);

			_activeAnimation.Play (loop, updateframe, animname, 0, false);


			_activeAnimation.SetZPosition(calcLayer);
			// The entity is repointed at the new sprite and its stored position reapplied so the
			// visible sprite appears where the entity already is.
			_entity._as = _activeAnimation;


			
			_entity.SetPosition(position.x, position.y);
			
			
		}		
		
	}

	
	public void SetPositionPixelInset(float x, float y, bool center=false)
	{

		Sprite entSprite = _entity._as.GetSprite(0);
		
		// Y is flipped against a fixed 768-pixel height before placing the entity's sprite, and
		// the active animation is then placed at that sprite's bounding-box center.
		entSprite.SetPosition (x,768f - y,true,true);
		Vector2 entCen = entSprite.GetBoundingBox().GetCenter();

		_activeAnimation.SetPosition (entCen.x, 768f - entCen.y, center);
	}
	
	public void UpdateSprites()
	{
		Sprite spr = _activeAnimation.GetSprite( 0 );
		
		Vector2 min_, max_;
		
		min_.x = _activeAnimation.GetSprite( 0 ).GetRect().x;
		min_.y = _activeAnimation.GetSprite( 0 ).GetRect().y;
		
		max_.x = min_.x + spr.GetRect().width;
		max_.y = min_.y + spr.GetRect().height/10f;

		// The box is emptied and refilled every frame from the current sprite's rect, using the
		// same tenth-of-height strip as the constructor.
		_boundingBox.Empty ();
		_boundingBox.AddToContain (min_);
		_boundingBox.AddToContain (max_);
		
		if (ConsVariable.showDebug) {
			_boundingBox._boundingDebug.SetPosition ((float)(int)( _boundingBox.GetMinimum ().x), (float)(int)( ConsVariable.SCREEN_HEIGHT - ((int)( _boundingBox.GetMinimum ().y) + (int)( _boundingBox.GetSize ().y))), (float)(int)( _boundingBox.GetSize ().x), (float)(int)( _boundingBox.GetSize ().y));
			
		}

		_entity._as.AdjustLayering();
		
		
	}
	
	public void StartAt( float x, float y )
	{
		
		_entity.SetPosition (x, y);
		StartRandomWalk();
		
		_entity._as.AdjustLayering();
		
		
	}
	
	public AnimatedSprite GetAnimatedSprite()
	{
		return _activeAnimation;
	}

	public void UpdateHealthBar()
	{
		
		if (_healthBar != null)
		{
			Vector2 pos = _entity.GetPosition();
			
			// The bar sits 30 pixels left of and 110 above the entity's position, shifted another
			// 20 left when facing sideways.
			pos.x -= 30f;
			pos.y -= 110f;
			
			if(_entity.GetDirection() == eDirection.LEFT || _entity.GetDirection() == eDirection.RIGHT)
			{
				pos.x -= 20f;
			}
			
			_healthBar.UpdatePosition( pos.x, pos.y);
		}
		
	}

	public void PersonHit()
	{
		_tolerance--;
		Singleton.GetInstance ().PlaySFX ("bonnie_hit",false);
		
		if(_tolerance < 0)
		{
			_tolerance = 0;
		}
		
		// Tolerance is clamped at zero and shown as a fraction of the starting value, e.g. with a
		// starting tolerance of 4 the first hit sets the bar to 0.75.
		_healthBar.SetHealthBar( (float)_tolerance/ (float)ConsVariable.StoneDef_BonnieTolerance );
		
		SetState (personState.HIT);
		PlayAnimation ("hit","main", 0.03f, false, false);
	}
	
	public void Destroy()
	{
		
		_entity.DestroyEntity();
		_entity = null;
		
		_activeAnimation = null;
		
		_animationWhack.DestroyAnimation ();
		_animationWhack = null;
		
		
		_boundingBox.Destroy();
		_boundingBox = null;
		
		foreach (string i in _animationDictionary.Keys) {
			_animationDictionary[i].DestroyAnimation();
		}
		
		_animationDictionary.Clear();
		
		
		_attackAnimations.Clear();
		_walkAnimations.Clear();
		
		// Destroying the group root also removes the child objects parented to it here, such as
		// the health bar and attack timers.
		MonoBehaviour.Destroy (_playergroup);	
		
	}



	public MoveableEntity 	_entity;

	public Aabb2 			_boundingBox = new Aabb2();
	public int 				_layerNumber;

	private List<string>	_animationNames = new List<string>();
	private Dictionary<string,AnimatedSprite> _animationDictionary = new Dictionary<string, AnimatedSprite>();
	private float 			_animspeed = 0.06f;
	
	private float 			_speed = 220f;

	public int				_tolerance = ConsVariable.StoneDef_BonnieTolerance;

	public personState		_state;
	public AnimatedSprite 	_activeAnimation;
	private GameObject 		_playergroup;
	
	private AnimatedSprite 	_animationWhack;	

	private List<string>   	_attackAnimations = new List<string>();	
	private List<string>   	_walkAnimations = new List<string>();
	
	public MoveableEntity _targetEntity;
	
	public HealthBar _healthBar;

	public string _weapon = "spatula";

	private float _idleTimer;
	private float _hitTimer;
	private walkAnim _lastwalk;
	
}
