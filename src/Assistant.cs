/*
 * Drives one assistant character in one of two modes, chosen by _isAssistant. In zombie mode it
 * wanders on random paths for a set time. It can be whacked and pulled away by the hook, which
 * marks it UNLOCKED in the active profile; if it is not whacked, it walks to the exit and
 * deactivates. In assistant mode it waits at its base waypoint and polls the stations that match
 * its station type. It then walks to the nearer of a station's first two usable waypoints, starts
 * the station's process with EndTask as the callback, and returns to base. Update runs once per
 * frame: it advances _walkTimer, dispatches on _state, then refreshes the walk animation and the
 * bounding strip.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class Assistant {

    /// <summary>
    /// Filled by AssignStations with every station whose _StationIndexInQDS equals the details'
    /// station type; CheckStations scans it in list order.
    /// </summary>
    public List<Station> _assignedStations = new List<Station>();
	public stationType _stationType;
	/// <summary>
	/// Station being walked to or worked on; null means UpdateWalk settles to IDLE on arrival
	/// instead of starting a task.
	/// </summary>
	public Station _atStation;
	
	public MoveableEntity _entity;
	
	public GameObject _assistantAnimations;
	public List<string> _assistantAnimationNames = new List<string>();
	/// <summary>
	/// Keys are the animation names; every name containing "right" maps to null, and PlayAnimation
	/// shows it by flipping the matching "_left" animation.
	/// </summary>
	private Dictionary<string, AnimatedSprite> _animationDictionary = new Dictionary<string, AnimatedSprite>();
	/// <summary>
	/// Order matters: UpdateAnimationType indexes this list with direction value minus one, so 1 is
	/// left, 2 right, 3 back and 4 front.
	/// </summary>
	private List<string> _walkAnimations = new List<string> ();
	/// <summary>
	/// A strip one tenth of the sprite's height at its rect origin, rebuilt each frame by
	/// UpdateSprites.
	/// </summary>
	public Aabb2 _boundingBox = new Aabb2();
	
	public AssistantState _state;
	private GameObject _assistantGameObject;
	
	/// <summary>
	/// Countdown in seconds, used for the entry stagger, the zombie wander time and the 3-second
	/// whack daze.
	/// </summary>
	private float _walkTimer;
	/// <summary>
	/// Currently shown animation; PlayAnimation also copies it into _entity._as.
	/// </summary>
	private AnimatedSprite _as;
	/// <summary>
	/// One entry per rectangle in the timer layout XML, in file order; index 0 is the first one
	/// shown.
	/// </summary>
	private List<TimerSprite> _timerSprites;
	private GameObject activity;
	/// <summary>
	/// Set when the entry tutorial is scheduled; keeps the zombie wandering even after _walkTimer
	/// runs out.
	/// </summary>
	private bool _tutorialAssistant;
	/// <summary>
	/// Last walk direction played, so UpdateAnimationType restarts a walk animation only when the
	/// direction changes.
	/// </summary>
	private walkAnim _lastwalk;
	public bool _isAssistant;
    /// <summary>
    /// Position in the assistant line-up; SetAsAssistant staggers start times by half a second per
    /// index.
    /// </summary>
    public int _index;
    public int _waypointId;
    private int _detailsId;
	public AnimatedSprite _upgradeIndicator;
	private bool _usingUpgradeImage;
	
	/// <summary>
	/// Rect in bottom-left-origin, unscaled coordinates, tested by HitTestUpgrade.
	/// </summary>
	public Rect _upgradeHitRect;
	public assistantLockState _lockState;
	
	/// <summary>
	/// The lockstate argument only picks the image folder here: LEVELEDUP appends "2" to the
	/// assistant's filepath. The object starts hidden, INACTIVE, 100 units below the exit position
	/// in y, with idle_front as the current animation.
	/// </summary>
	public Assistant(int id, int layerNumber,assistantLockState lockstate)
	{
        AssistantDetails assistant = Singleton.GetInstance()._qdsManager.GetAssistantDetails(id);
        _detailsId = id;
        _stationType = (stationType)assistant._stationType;

		_walkAnimations.Add ("walk_left");
		_walkAnimations.Add ("walk_right");
		_walkAnimations.Add ("walk_back");
		_walkAnimations.Add ("walk_front");
		
		_assistantAnimations = new GameObject ();
		_assistantAnimations.name = "Assistant " + assistant._name;
		
		_assistantAnimationNames.Add ("idle_front");

        _assistantAnimationNames.Add("walk_left");
        _assistantAnimationNames.Add("walk_right");
		_assistantAnimationNames.Add ("walk_back");
		_assistantAnimationNames.Add ("walk_front");

        _assistantAnimationNames.Add("hit");
		_assistantAnimationNames.Add ("dazed");
        _assistantAnimationNames.Add("work_left");
        _assistantAnimationNames.Add("work_right");
		
		// For example, filepath "x" and LEVELEDUP load from "Images/Assistant/x2/idle_front";
		// otherwise from "Images/Assistant/x/idle_front".
		string animFolder = (lockstate == assistantLockState.LEVELEDUP) ? "2" : string.Empty;
		
		for (int i = 0; i < _assistantAnimationNames.Count; ++i)
		{
            // No sprite is loaded for right-facing names; the null entry marks them for flipping
            // in PlayAnimation.
            if (_assistantAnimationNames[i].Contains("right"))
            {
                _animationDictionary.Add(_assistantAnimationNames[i], null);
                continue;
            }

			AnimatedSprite anim = new AnimatedSprite (assistant._filepath, "Images/Assistant/"+assistant._filepath+animFolder+"/" + _assistantAnimationNames[i], _assistantAnimations);
			anim.SetZPosition (layerNumber + 1);
			anim.SetVisible (false);
            anim.SetSpriteBase(0.05f);
			
			_animationDictionary.Add (_assistantAnimationNames[i], anim);
		}
		
		// default to idle
		_as = _animationDictionary["idle_front"];
		_assistantGameObject = _as.GetAnimationGroup ();
		// The entity moves the current animation at the details' walk speed; PlayAnimation swaps
		// in other animations later.
		_entity = new MoveableEntity (_as, (float)assistant._walkSpeed, 1);
		_entity.customer = true;

        // SET THE POSITION
        Vector2 exitPos = Singleton.GetInstance()._map.GetExitPosition();
        _entity.SetPosition((int)exitPos.x, (int)exitPos.y - 100);
        _entity.CreateShadow(_assistantAnimations, true, 0f, -15.0f, -1f);
        _entity.SetShadowPos(exitPos.x, exitPos.y - 100);

		_assistantGameObject.SetActiveRecursively (false);
		
		_state = AssistantState.INACTIVE;
		// add aabb for bounding box sizing test
		Vector2 rawPos;
		Vector2 rawScale;
        // Box spans from the rect origin to origin plus width and one tenth of the height. For
        // example, a 100×200 rect at (10,20) gives (10,20)-(110,40).
        Rect asr = _as.GetSprite(0).GetRect();
		rawPos.x = asr.x;
		rawPos.y = asr.y;
		rawScale.x = asr.x + asr.width;
		rawScale.y = asr.y + asr.height/10.0f;
		_boundingBox.AddToContain(rawPos);
		_boundingBox.AddToContain(rawScale);
		
		if (ConsVariable.showDebug)
		{
			_boundingBox._boundingDebug = new Sprite();
			_boundingBox._boundingDebug.InitSprite( "bounding debug", "Images/DebugAssets/Bounding" );
			_boundingBox._boundingDebug.SetColor(Utils.changeColor(_boundingBox._boundingDebug.GetColor(),0,0,1,0.7f));
			_boundingBox._boundingDebug.SetZPosition( ConsVariable.DebugAabbZ );
			
			// Converts the box to a top-origin screen position: y becomes SCREEN_HEIGHT minus
			// (minimum y plus height).
			_boundingBox._boundingDebug.SetPosition( (int)_boundingBox.GetMinimum().x,ConsVariable.SCREEN_HEIGHT-((int)_boundingBox.GetMinimum().y+(int)_boundingBox.GetSize().y), (int)_boundingBox.GetSize().x ,(int)_boundingBox.GetSize().y );
			Singleton.GetInstance()._debugGameObjects.Add( _boundingBox._boundingDebug.GetGameObject() );
            _boundingBox._boundingDebug.GetGameObject().transform.parent = _assistantAnimations.transform;
		}
		
		_walkTimer = 0.0f;
		_tutorialAssistant = false;
		_lastwalk = walkAnim.WALK_NONE;
	}

    /// <summary>
    /// Rebuilds the list from scratch, so calling it again does not duplicate stations. Missing
    /// details leave it empty, and CheckStations then never targets anything.
    /// </summary>
    public void AssignStations()
    {
        AssistantDetails assistant = Singleton.GetInstance()._qdsManager.GetAssistantDetails(_detailsId);
        _assignedStations.Clear();

        if (assistant == null)
        {
            return;
        }

        foreach (Station st in Singleton.GetInstance()._stationManager.GetStationList())
        {
            if (assistant._stationType == st._StationIndexInQDS)
            {
                _assignedStations.Add(st);
                continue;
            }
        }
    }
	public void SetAsZombie()
	{
		_isAssistant = false;
	}
	
	/// <summary>
	/// Switches to working mode at the assistant's base waypoint. The stagger gives index 0 a timer
	/// of 0.25 s and index 2 a timer of 1.25 s. Timer sprites are built here, so this must run
	/// before StartTask shows or hides them.
	/// </summary>
	public void SetAsAssistant()
	{
		_isAssistant = true;
		_walkTimer = _index * 0.5f + 0.25f;
		Activate ();
		Vector2 pos = Singleton.GetInstance()._map.GetPositionFromID (_waypointId);
		_entity.SetPosition (pos.x, pos.y);
		SetState (AssistantState.IDLE);
        AssignStations();
		
		SetupTimerSprites ();
	}

	/// <summary>
	/// Re-enables the hierarchy the constructor deactivated and shows the first frame of the
	/// current animation.
	/// </summary>
	public void Activate()
	{
		_assistantGameObject.SetActiveRecursively (true);
		_as.SetVisible( true );
		_as.DisplayFrame( 0 );
	}

	private void SetupTimerSprites()
	{
		_timerSprites = new List<TimerSprite>();
		_timerSprites.Clear ();
		
		// Each Rectangle element under Canvas becomes one TimerSprite, using its filename and x/y
		// as that sprite's offset. Each sprite is parented under the assistant's animation object
		// so it shares that object's lifetime.
		List<XmlNode> rectNodes = XMLParser.ParseXMLByElementName("Images/ActivityTimer/timer","Canvas","Rectangle");
        foreach (XmlNode node in rectNodes)
        {
            XMLNodeDetails node_details = XMLParser.GetNodeDetails(node);

            TimerSprite timerSprite = new TimerSprite(node_details._filename, node_details._x, node_details._y, _timerSprites.Count);
            _timerSprites.Add(timerSprite);
            timerSprite._sprite.GetGameObject().transform.parent = _assistantAnimations.transform;
        }
	}

	public bool IsInactive ()
	{
		return (_state == AssistantState.INACTIVE);
	}
	
	public bool IsWalking ()
	{
		return (_state == AssistantState.RANDOM_WALK || _state == AssistantState.WALKING || _state == AssistantState.LEAVING || _state == AssistantState.ENTERING);
	}
	
	public bool IsWorking ()
	{
		return (_state == AssistantState.PROCESSING );
	}
	
	/// <summary>
	/// Zombie entry: wander for AssistantZombieWalkTime at 75% of walk speed, starting toward the
	/// screen centre. For example, walk speed 4 gives speed 3.
	/// </summary>
	public void StartEntryAsZombie()
	{
		Debug.Log ("ASSISTANT : StartEntryAsZombie()");
		Activate ();
		_walkTimer = ConsVariable.AssistantZombieWalkTime;
		SetState (AssistantState.RANDOM_WALK);
		AssistantDetails assistant = Singleton.GetInstance()._qdsManager.GetAssistantDetails(_detailsId);
		_entity.ChangeSpeed (.75f * assistant._walkSpeed);
		_entity.SetPath (Singleton.GetInstance()._map.GetScreenWidth () / 2, Singleton.GetInstance()._map.GetScreenHeight () / 2, true);
		
		// The first time, a countdown object set up with the method name ShowTutorial and this
		// instance is started with 3 seconds.
		if (!ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Contains("AssistantEntry"))
		{
			GameObject temp = new GameObject();
			temp.name = "assistant tutorial";
			
			Countdowntimer timerTemp = temp.AddComponent<Countdowntimer>();
			timerTemp.Initialize(3.0f,"ShowTutorial",temp,this,null);
			timerTemp.StartTimer();
			_tutorialAssistant = true;
		}
		
		Singleton.GetInstance().PlaySFX("undead1", false);
	}
	
	public void ShowTutorial ()
	{
		Singleton.GetInstance()._tutorialManager._tutorialToplay = "AssistantEntry";
        Singleton.GetInstance()._tutorialManager.SetArrowTarget(_entity);
	}
	
	/// <summary>
	/// Setting IDLE always forces idle_front. Resetting _lastwalk makes the next movement replay a
	/// walk animation even if its direction equals the last one.
	/// </summary>
	public void SetState( AssistantState state )
	{
		_state = state;
		if (_state == AssistantState.IDLE)
		{
			PlayAnimation("idle_front", "main", 0.06f, true, true);
			_lastwalk = walkAnim.WALK_NONE;
		}
		
		if (_state == AssistantState.PROCESSING)
		{
			_lastwalk = walkAnim.WALK_NONE;
		}
	}
	
	/// <summary>
	/// _walkTimer advances before dispatch, so a WAITING_START assistant leaves on the first frame
	/// the timer drops below zero. Every state not listed, such as PROCESSING and TASK_STANDBY,
	/// only updates timer sprites.
	/// </summary>
	public void Update (float delta)
	{
		UpdateWalkTimer (delta);
		
		if (!_isAssistant)
		{
			UpdateZombieMode(delta);
		}
		else if (_state == AssistantState.WAITING_START && _walkTimer < 0)
		{
			GoToBasePoint();
			SetState (AssistantState.ENTERING);
		}
		else if (_state == AssistantState.WALKING || _state == AssistantState.ENTERING)
		{
			UpdateWalk();
		}
		else if (_state == AssistantState.IDLE)
		{
			CheckStations();
		}
		else 
		{
			UpdateTimerSprites();
			
		}
		
		UpdateAnimationType(false);
		
		UpdateSprites();
	}
	
	public void UpdateZombieMode(float delta)
	{
		// Movement is sampled before _entity.Update, so a stop is seen exactly on the frame
		// movement goes from true to false.
		bool moving = _entity.CheckMoving();
		if (_state == AssistantState.RANDOM_WALK || _state == AssistantState.LEAVING)
		{
			_entity.Update ();
			_entity.AdjustLayering ();
			
			if (_entity.CheckMoving ()==false)
			{
				if (moving)
				{
					ZombieMovementStopped();
				}
			}
		}
		else if (_state == AssistantState.WHACKED && _walkTimer <= 0)
		{
			WhackLeave();
		}
		else if (_state == AssistantState.WHACKED_LEAVING)
		{
			_entity.Update ();
			if (moving && !_entity.CheckMoving())
			{
				EndZombieMode();
			}
		}
	}

	/// <summary>
	/// Paused while the in-game tutorial input layer exists. It only subtracts while positive, so
	/// it stops at the first value at or below zero; for example, 0.01 minus a 0.016 frame gives
	/// -0.006.
	/// </summary>
	public void UpdateWalkTimer( float delta )
	{
		if (_walkTimer > 0 && !Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
		{
			_walkTimer -= delta;
		}
	}
	
	/// <summary>
	/// Called when a wander or exit path ends. The end of LEAVING hides the zombie. Remaining time
	/// or a pending tutorial picks a new random path, and the forced animation update matches the
	/// new direction. Otherwise it heads to the exit.
	/// </summary>
	public void ZombieMovementStopped()
	{
		if (_state == AssistantState.LEAVING)
		{
			_entity.HideShadow();
			_entity._as.GetAnimationGroup().SetActiveRecursively(false);
			SetState(AssistantState.INACTIVE);
		}
		else if (_walkTimer > 0 || _tutorialAssistant)
		{
			_entity.SetRandomPath();
			_entity.Update();
			UpdateAnimationType(true);
		}
		else
		{
			GoToExit();
		}
	}
	
	public void EndZombieMode()
	{
        // Releases the hook only if it is still holding this entity, so a hook now aimed elsewhere
        // is not cleared.
        if (_entity == Singleton.GetInstance()._hook._targetEntity)
        {
            Singleton.GetInstance()._hook.RemoveTarget();
        }

		SetState( AssistantState.INACTIVE );
		AssistantDetails assistant = Singleton.GetInstance()._qdsManager.GetAssistantDetails(_detailsId);
		ProfileManager.GetInstance().GetActiveProfile().SetAssistantLockState(assistant._name,assistantLockState.UNLOCKED);
	}
	
	/// <summary>
	/// Zeroing the timer lets ZombieMovementStopped hide the zombie at the end of the path. The
	/// single entity update sets a direction before the forced animation choice.
	/// </summary>
	public void GoToExit()
	{
		_walkTimer = 0.0f;
		_entity.SetExitPath();
		SetState( AssistantState.LEAVING );
		_entity.Update();
		UpdateAnimationType(true);
	}

	/// <summary>
	/// The hit animation plays once; its callback then starts the looping dazed animation at 0.033
	/// s per frame. The 3-second timer is read by UpdateZombieMode to start WhackLeave.
	/// </summary>
	public void WhackAssistant()
	{
		SetState( AssistantState.WHACKED );
		_entity.StopMoving();
		_walkTimer = 3;
		PlayAnimation("hit", "main", 0, true, false);
		_as._animatedSprite3D._loop = false;
		_as.SetCallBack("PlayAnimation", this, new object[]{"dazed", "main", 0.033f, true, true});
		Singleton.GetInstance().PlaySFX("poundundead", false);
		Singleton.GetInstance()._tutorialManager.RemoveArrowTarget(null);
		Singleton.GetInstance()._tutorialManager.SetEventAccept("AssistantHit");
        Singleton.GetInstance()._achievementManager.IncrementAchievement("footwork");
        UnTargetedByCharacter();
	}
	
	public void UpdateSprites()
	{
		Sprite sp = _as.GetSprite(0);
		
		Vector2 rawPos;
        Vector2 rawScale;
        Rect spr = sp.GetRect();
        rawPos.x = spr.x;
        Rect spr2 = sp.GetRect();
        rawPos.y = spr2.y;
        rawScale.x = rawPos.x + sp.GetRect().width;
        rawScale.y = rawPos.y + sp.GetRect().height / 10.0f;

		// Emptying first keeps the box from growing to cover every earlier frame's position.
		_boundingBox.Empty();
		_boundingBox.AddToContain(rawPos);
		_boundingBox.AddToContain(rawScale);
		
		if (ConsVariable.showDebug)
		{
			_boundingBox._boundingDebug.SetPosition( (float)(int)_boundingBox.GetMinimum().x,(float)(ConsVariable.SCREEN_HEIGHT-((int)_boundingBox.GetMinimum().y+(int)_boundingBox.GetSize().y)), (float)(int)_boundingBox.GetSize().x ,(float)(int)_boundingBox.GetSize().y );
		}
		
		// Layering follows movement except while leaving or being pulled away; the shadow takes
		// the sprite's z so it stays with it.
		if (_entity._isMoving &&_state != AssistantState.LEAVING && _state != AssistantState.WHACKED_LEAVING)
		{
			_entity._as.AdjustLayering();
            _entity._shadow.SetZPosition(_entity._as.GetZPosition());
		}
		
	}

    public bool HitTest(float x, float y)
    {
        return _as.HitTest(x, y);
    }
	
	/// <summary>
	/// Input y is top-origin in scaled screen pixels. For example, with SCREEN_HEIGHT 768 and scale
	/// 1, y 700 becomes 68. The rect edges are scaled the same way. Strict comparisons mean points
	/// on an edge miss.
	/// </summary>
	public bool HitTestUpgrade(float x, float y)
	{
		// screen -> rect(bottom-left origin) space
		y = ConsVariable.SCREEN_HEIGHT * ConsVariable._ScaleY - y;
		if( _upgradeHitRect.yMax*ConsVariable._ScaleY > y && _upgradeHitRect.yMin*ConsVariable._ScaleY < y &&
			x < _upgradeHitRect.xMax*ConsVariable._ScaleX && x > _upgradeHitRect.xMin*ConsVariable._ScaleX )
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns without changing state if the hook rejects the target. On success, the hook is
	/// placed 0.01 in front of the entity's layer and given a reference back to this assistant. The
	/// entity then goes straight to its current x at y -100.
	/// </summary>
	public void WhackLeave()
	{
		bool set = Singleton.GetInstance()._hook.SetTarget(_entity);
		
		if(!set)
		{
			return ;
		}
		
		Singleton.GetInstance()._hook.isAssistant = true;
		
		float zValue = _entity._as.AdjustLayering();
		Singleton.GetInstance()._hook.SetZPosition(zValue-0.01f);
	
		Singleton.GetInstance()._hook._asst = this;
		Singleton.GetInstance()._hook._Yoffset = 0.0f;
		Vector2 pos = _entity.GetPosition();
		_entity.GoStraightToPoint(pos.x, -100);
		
		// Layer adjustment is switched off so the z used for the hook offset stays valid during
		// the pull.
		_entity._allowLayerAdjust = false;
		
		SetState( AssistantState.WHACKED_LEAVING );
	}
	
	/// <summary>
	/// Also reached by name from the countdown in PlayWorkAnimation. If the entity is already at
	/// the base waypoint after one update it becomes IDLE at once; otherwise a walk animation is
	/// forced.
	/// </summary>
	public void GoToBasePoint()
	{
		_entity.SetPath(_waypointId);
		SetState( AssistantState.WALKING );
		_entity.Update();
		if ( !_entity.CheckMoving() )
		{
			SetState(AssistantState.IDLE);
		}
		else
		{
			UpdateAnimationType(true);
		}
	}

	/// <summary>
	/// Arrival is the frame where movement goes from true to false. It starts a task when a station
	/// is targeted, otherwise it goes IDLE.
	/// </summary>
	public void UpdateWalk()
	{
		bool moving = _entity.CheckMoving();
		_entity.Update();
		if (moving && !_entity.CheckMoving() )
		{
			if (_atStation == null)
			{
				SetState(AssistantState.IDLE);
			}
			else
			{
				StartTask();
			}
		}
		if (moving)
		{
			_entity.AdjustLayering();
		}
		
	}

	/// <summary>
	/// Unless leveled up, only stations with an occupying zombie count. The loop stops at the first
	/// counted station that allows processing, even when a mess stops it from being targeted, so
	/// later stations wait for another frame.
	/// </summary>
	public void CheckStations()
	{
		foreach (Station station in _assignedStations)
		{
			if (station.GetOccupyingZombie() == null && _lockState != assistantLockState.LEVELEDUP)
			{
				continue;
			}
			
			if (station.AllowAssistantProcessing())
			{
				bool processstation = true;
                if(station._isMessed && _lockState != assistantLockState.LEVELEDUP)
                {
                    processstation = false;
                }

				if (processstation)
				{
					SetTargetStation(station);
				}
				break;
			}
		}		
	}
	
	/// <summary>
	/// Takes the first two usable waypoints in list order and keeps the nearer one. For example,
	/// distances 300 and 120 pick the second. With one usable waypoint, the second distance stays
	/// 100000000 and the first wins. With none, -1 results and no walk starts, but _atStation stays
	/// set.
	/// </summary>
	public void SetTargetStation(Station st)
	{
		if (st == null)
		{
			return;
		}
		
		_atStation = st;
		int closest_waypointID = -1;
		float closest_waypointDistance = 100000000;
		int secondclosest_waypointID = -1;
        float secondclosest_waypointDistance = 100000000;
		
		foreach (int waypoint in st._waypointIdList)
		{
			Waypoint pointcheck = Singleton.GetInstance()._map.GetWayPoint(waypoint);
			
			if (Singleton.GetInstance()._map.IsWayPointUsable(pointcheck)==false)
			{
				continue;
			}
			
			if (closest_waypointID == -1)
			{
				closest_waypointID = waypoint;
				closest_waypointDistance = Vector2.Distance( _entity.GetPosition(), pointcheck.GetPosition());
			}
			else if (secondclosest_waypointID == -1)
			{
				secondclosest_waypointID = waypoint;
				secondclosest_waypointDistance = Vector2.Distance( _entity.GetPosition(), pointcheck.GetPosition());
                break;
			}
		}
		
		int finalwaypoint = closest_waypointID;
		
		if (closest_waypointDistance > secondclosest_waypointDistance)
		{
			finalwaypoint = secondclosest_waypointID;
		}

		if (finalwaypoint!=-1)
		{
			_entity.GoToWaypoint( finalwaypoint );
			SetState (AssistantState.WALKING);
		}
	}
	
	/// <summary>
	/// Refuses to start when the station sprite and the assistant sprite are more than 150 apart.
	/// It then re-targets the same station if a zombie is still there, or clears the station and
	/// walks home.
	/// </summary>
	public bool AllowTaskStart()
	{
		if (_atStation == null)
		{
			return false;
		}
		Vector2 pos = _atStation.GetStationSprite().GetPosition(true);
		Vector2 pos2 = _entity._as.GetPosition(true);
		float dist = Vector2.Distance(pos, pos2);
		
		if (dist > 150.0f)
		{
			if (_atStation.GetOccupyingZombie() != null)
			{
				SetTargetStation(_atStation);
				Debug.Log ("ASSISTANT TO REROUTE TO STATION");
			}
			else
			{
				_atStation = null;
				GoToBasePoint();
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Normal stations start processing with EndTask as callback and the assistant leaves at once
	/// (justgo). Activity or messed stations run the cleaning path while activity is null, with the
	/// mess ending at half the process time. Cheat mode shortens every process to 0.1 s.
	/// </summary>
	public void StartTask()
	{
		if (!AllowTaskStart())
		{
			return;
		}
		
		if (!_atStation.AllowAssistantProcessing())
		{
			GoToBasePoint();
			return;
		}
		

		StationDetails stationdata = Singleton.GetInstance()._qdsManager.GetStation( _atStation._StationIndexInQDS );
		float procTime = Singleton.GetInstance()._cheatTasks ? .1f : _atStation._timer;
		
		bool justgo = false;
		if ( stationdata._type != activityType.ACTIVITY && !_atStation._isMessed )
		{
			_atStation.SetProcessStation(procTime,"EndTask", this, new object[] { _atStation });
			justgo = true;
		}
		
		bool makeStationMessed = stationdata._type == activityType.ACTIVITY || _atStation._isMessed;
		
		
		if (activity == null)
		{
			if (makeStationMessed)
			{
				_atStation.SetProcessStation(procTime,"EndTask", this, new object[] { _atStation });
				_atStation.EndMessAnimationIn( procTime / 2 );
				Singleton.GetInstance().PlaySFX("casketstationprocess", false);
				
				UpdateAnimationType(false);
				
				_atStation.PlayCleaningAnimation( procTime );
				PlayWorkAnimation( _atStation, true);
			}
		}
	
		ProcessZombieTask( procTime );
		SetState(  AssistantState.PROCESSING );
		// Work animation plays once and schedules the return to base. TASK_STANDBY and the cleared
		// _atStation stop this assistant from tracking the station further.
		if (justgo)
		{
			PlayWorkAnimation( _atStation, false);
			SetState(  AssistantState.TASK_STANDBY );
			_atStation = null;
		}
		
		
	}
	
	/// <summary>
	/// Starts the occupying zombie's processing: StationActivityStart indoors, the PROCESSING state
	/// outdoors. The outdoor bubble position is the station rect's horizontal centre with y
	/// flipped. For example, screen height 768, rect y 100 and height 200 give 468.
	/// </summary>
	private void ProcessZombieTask( float time, bool bonnieStay = false )
	{
		Customer zombie = _atStation.GetOccupyingZombie();
		
		if ( zombie != null )
		{
			if (Singleton.GetInstance()._Interior)
			{
				zombie.StationActivityStart( time );
			}
			else
			{
				zombie.SetState( CustomerState.PROCESSING );
			}
			
			Vector2 pos;
			if (Singleton.GetInstance()._Interior)
			{
				pos = zombie.GetBubblePos();
			}
			else
			{
				float x = zombie._atStation.GetStationSprite().GetRect().x + zombie._atStation.GetStationSprite().GetRect().width/2;
				float y = zombie._atStation.GetStationSprite().GetRect().y;
				pos = new Vector2 (x, Singleton.GetInstance()._map.GetScreenHeight() - y - zombie._atStation.GetStationSprite().GetRect().height );
			}
			
			// Timer sprites are placed and revealed only when bonnieStay is set.
			if (bonnieStay)
			{
				SetTimerSpritesPosition ((int)pos.x, (int)pos.y);
				ShowTimerSprites ();
			}
			
			// A messed station plays its cleaning animation instead, with the mess ending halfway
			// through the time.
			if ( !_atStation._isMessed )
			{
				_atStation.PlayAnimation( time );
			}
			else
			{
				_atStation.PlayCleaningAnimation( time );
				_atStation.EndMessAnimationIn( time / 2 );
			}
		}
		else if (bonnieStay){
			SetTimerSpritesPosition (_atStation.GetStationSprite()._rawX + _atStation.GetStationSprite().GetBoundingBox().GetSize().x/2, _atStation.GetStationSprite()._rawY + _atStation.GetStationSprite().GetBoundingBox().GetSize().y/2);
			ShowTimerSprites ();
		}
		
		zombie = null;
	}
	
	
	/// <summary>
	/// Every timer sprite is placed at the base point plus its own offset from the layout XML.
	/// </summary>
	public void SetTimerSpritesPosition( float x, float y )
	{
		foreach (TimerSprite tm in _timerSprites)
		{
			float xx = x + tm._offset.x;
			float yy = y + tm._offset.y;
			tm._sprite.SetPosition(xx,yy,false,true);
		}
	}
	
	/// <summary>
	/// Only the first sprite is shown; UpdateTimerSprites reveals the rest in turn.
	/// </summary>
	public void ShowTimerSprites()
	{
		if ( _timerSprites.Count > 0 )
		{
			_timerSprites[0]._sprite.SetVisible(true);
		}
	}
	
	public void UpdateTimerSprites()
	{
		if (_state != AssistantState.PROCESSING )
		{
			return ;
		}
		if (activity == null)
		{
			return;
		}
		Countdowntimer timer = activity.GetComponent< Countdowntimer > ();
		if ( timer == null)
		{
			Debug.Log("timer null");
			return;
		}
		// Maps the timer ratio onto sprites 1 to count-1. For example, with 5 sprites and ratio
		// 0.6: 4 × 0.4 = 1.6, truncated to 1, plus 1 gives 2. Ratio 0 gives 5, which is out of
		// range and skipped. Sprites stay visible until HideTimerSprites, so they accumulate.
		int sprIndex = (int)(( _timerSprites.Count - 1)*(1-timer.GetTimeRatio())) + 1 ;
		if ( sprIndex < _timerSprites.Count )
		{
			TimerSprite sp = _timerSprites[sprIndex];
			if ( !sp._sprite.GetVisibility() )
			{
				_timerSprites[sprIndex]._sprite.SetVisible(true);
			}
		}
	}
	
	public void HideTimerSprites()
	{
		foreach (TimerSprite tm in _timerSprites)
		{
			tm._sprite.SetVisible ( false );
		}
	}
	
	/// <summary>
	/// Callback passed by name to SetProcessStation. A casket station loses its zombies. A station
	/// still marked messed with no zombie is cleared and its process sound stopped. The assistant
	/// then returns to base only if the station is empty.
	/// </summary>
	public void EndTask(Station st)
	{
		if (st != null )
		{
			st.StopAnimationEffects();
			if (st.IsCasket() )
			{
				st.RemoveZombies();
			}
			
			if ( st.GetOccupyingZombie() == null && st._isMessed)
			{
				// messed by event
				st.StationMessed(false);
				Singleton.GetInstance()._soundManagerGameobject.StopSFX("casketstationprocess");
			}
		}
		
		if (_atStation == st )
		{
			_atStation = null;
		}
		
		if (st.GetOccupyingZombie() == null )
		{
			GoToBasePoint();
		}
		st = null;
		HideTimerSprites();
	}
	
	/// <summary>
	/// Places the upgrade arrow 130 below the given y. For assistants not leveled up, it also
	/// preloads the leveled-up idle_front as "upgrade_preview". Call this at most once for such an
	/// assistant, because Dictionary.Add throws on an existing key.
	/// </summary>
	public void CreateUpgradeIndicator(float x, float y, float z)
	{
		_upgradeIndicator = new AnimatedSprite("upgradearrow", "Images/Stations/upgrade", _assistantGameObject);
		
		_upgradeIndicator.SetZPosition(z);
		_upgradeIndicator.SetPosition(x, y-130,false);
		
		if (_lockState == assistantLockState.LEVELEDUP)
		{
			_upgradeIndicator.SetVisible(false);
		}
		else 
		{
			AssistantDetails assistant = Singleton.GetInstance()._qdsManager.GetAssistantDetails (_detailsId);
			string animFolder = "2";
			
			AnimatedSprite anim = new AnimatedSprite (assistant._filepath, "Images/Assistant/"+assistant._filepath+animFolder+"/idle_front", _assistantAnimations);
			anim.SetBottomPosition(1024.0f,768.0f,false);
			anim.SetVisible(false);
			anim.SetZPosition(_entity.GetAnimatedSprite().AdjustLayering());
			
			_animationDictionary.Add ("upgrade_preview", anim);
			_usingUpgradeImage = false;
		}
	}

	/// <summary>
	/// Returns 0 when no details exist for this id.
	/// </summary>
	public int GetAssistantCost()
	{
		AssistantDetails assistant = Singleton.GetInstance ()._qdsManager.GetAssistantDetails (_detailsId);
		if(assistant != null)
		{
			return assistant._cost;
		}

		return 0;
	}

	/// <summary>
	/// Falls back to "assistant" when no details exist for this id.
	/// </summary>
	public string GetAssistantName()
	{
		string retVal = "assistant";
		
		AssistantDetails assistant = Singleton.GetInstance ()._qdsManager.GetAssistantDetails (_detailsId);
		if(assistant != null)
		{
			retVal = assistant._name;
		}
		
		return retVal;
	}
	
	public AssistantDetails GetAssistantData()
	{
		AssistantDetails retVal = null;
		
		retVal = Singleton.GetInstance()._qdsManager.GetAssistantDetails (_detailsId);
		
		return retVal;
	}

	/// <summary>
	/// Takes a top-origin position on a 768-high screen. It places the entity's first sprite there,
	/// then moves the current animation to that sprite's bounding-box centre, converted back.
	/// </summary>
	public void SetPositionPixelInset( float x, float y, bool center = false )
	{
		Sprite sp = _entity._as.GetSprite(0);
		sp.SetPosition( x, 768.0f-y, true, true );
		Vector2 pos = sp.GetBoundingBox().GetCenter();
		_as.SetPosition( pos.x, 768.0f-pos.y, center );
	}
	
	/// <summary>
	/// A name missing from the dictionary throws KeyNotFoundException at the first lookup. A zero
	/// frame time becomes 0.033. The swap happens when the target differs from the current
	/// animation or when forced. It keeps the entity position and layer z, so the new animation
	/// replaces the old one in place.
	/// </summary>
	public void PlayAnimation(string name, string animname = "main", float updateframe = 0, bool loop = true, bool forced = false)
	{
		updateframe = updateframe != 0 ? updateframe : 0.033f;
        bool needFlip = false;

        if (_animationDictionary[name] == null)
        {
            if (!name.Contains("right"))
            {
                Debug.Log("Asst Animation Dictionary does not  contain: " + name);
                return;
            }

            needFlip = true;
        }

		// Right-facing names always pass this test, because their null entry never equals the
		// current animation.
		if (_animationDictionary.ContainsKey (name) && _as != _animationDictionary[name] || forced)
		{
			Vector2 pos = _entity.GetPosition();
			
			Vector3 oldPos = _as.GetSprite(0).GetGameObject().transform.position;
			float oldZ  = _as._animatedSprite3D._sprite.GetZPosition();
            if(_state != AssistantState.LEAVING)
            {
			    oldZ = _as.AdjustLayering();
            }
			_as.SetZPosition(oldPos.z);
			
			_as.SetVisible(false);

            if (needFlip)
            {
                // For example, "walk_right" splits to "walk", so "walk_left" is used and flipped.
                // A non-right animation is unflipped if an earlier right use left it flipped.
                string[] splits = name.Split(new char[] { '_' });
                string flipName = splits[0] + "_left";

                _as = _animationDictionary[flipName];
                if(!_as.GetSprite(0).GetFlipped())
                {
                    _as.FlipSprites();
                }
            }
            else
            {
                _as = _animationDictionary[name];
                if (_as.GetSprite(0).GetFlipped())
                {
                    _as.FlipSprites();
                }
            }
			_as.SetVisible(true);
			
			_as.Play(loop, updateframe, animname);
			_entity._as = _as;
			_entity._as.SetZPosition(oldZ);
			_entity.SetPosition(pos.x, pos.y);
		}
	}
	
	/// <summary>
	/// Faces left when the assistant stands to the right of the station's original position. A
	/// one-shot animation schedules GoToBasePoint on a 0.4-second countdown.
	/// </summary>
	public void PlayWorkAnimation( Station st, bool playloop = true)
	{
		if (st == null )
		{
			return;
		}
	
		Vector2 pos = _entity.GetPosition();
		if ( pos.x > st.GetOriginalPos().x )
		{
            PlayAnimation("work_left", "main", 0.0f, playloop);
		}
		else
		{
            PlayAnimation("work_right", "main", 0.0f, playloop);
		}
		
		if (!playloop)
		{
			GameObject temp = new GameObject();
			temp.name = "asst Timer";
			
			Countdowntimer timerTemp = temp.AddComponent<Countdowntimer>();
			timerTemp.Initialize(.4f,"GoToBasePoint",temp,this, null);
			timerTemp.StartTimer();
		}
	}
	
	/// <summary>
	/// Skipped while whacked unless forced. For example, direction 3 selects walk_back. Values
	/// outside 1 to 4 fall back to walk_front.
	/// </summary>
	public void UpdateAnimationType(bool forced = false)
	{
		bool whacked = (_state == AssistantState.WHACKED || _state == AssistantState.WHACKED_LEAVING );
		
		if ((_entity.CheckMoving()&&!whacked) || forced)
		{
			eDirection dir = _entity.GetDirection();
			int report = (int)dir;
			
			if ((int)_lastwalk != report || forced )
			{
				_lastwalk = (walkAnim)report;
				report -= 1;
                string anim = "walk_front";
                if (report >= 0 && report < _walkAnimations.Count) {
                    anim = _walkAnimations[report];
                }

				PlayAnimation(anim, "main", 0.06f, true, true);
			}
		}
	}
	
	/// <summary>
	/// Only for assistants not leveled up that have an indicator. The flag stops the preview or
	/// idle animation from restarting on every call with the same value.
	/// </summary>
	public void UseUpgradeSprite(bool use)
	{
		if (_lockState == assistantLockState.LEVELEDUP)
		{
			return;
		}
		
		if (_upgradeIndicator == null)
		{
			return;
		}
		
		if (!_usingUpgradeImage && use == true)
		{
			_usingUpgradeImage = true;
			PlayAnimation("upgrade_preview", "main", 0.0f,true,false);
		}
		else if (!use && _usingUpgradeImage)
		{
			_usingUpgradeImage = false;
			PlayAnimation("idle_front", "main", 0.0f,true,false);
		}
	}
	
	/// <summary>
	/// The target shadow is not shown on a whacked zombie.
	/// </summary>
	public void TargetedByCharacter()
	{
		if (_state != AssistantState.WHACKED && _state != AssistantState.WHACKED_LEAVING)
			_entity._shadow.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Zombies/shadow_target"));
	}
	
	public void UnTargetedByCharacter()
	{
		_entity._shadow.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Zombies/shadow"));
	}
	
	/// <summary>
	/// Destroys the timer sprites, entity, bounding box, indicator and current animation, and nulls
	/// the lists. The instance must not be updated afterwards.
	/// </summary>
	public void DestroyAssistant()
	{
		if (_timerSprites != null)
		{
			foreach (TimerSprite ts in _timerSprites)
			{
				if (ts._sprite != null)
				{
					ts._sprite.DestroySprite();
				}
			}
			
			_timerSprites.Clear();
			_timerSprites = null;
		}
		
		if (_assignedStations != null)
		{
			_assignedStations.Clear();
			_assignedStations = null;
		}
		
		if (_assistantAnimationNames != null)
		{
			_assistantAnimationNames.Clear();
			_assistantAnimationNames = null;
		}
		
		if (_walkAnimations != null)
		{
			_walkAnimations.Clear();
			_walkAnimations = null;
		}
		
		if (_entity != null)
		{
			_entity.DestroyEntity();
			_entity = null;
		}
		
		if (_boundingBox != null)
		{
			_boundingBox.Destroy();
			_boundingBox = null;
		}
		
		if (_upgradeIndicator != null)
		{
			_upgradeIndicator.DestroyAnimation();
			_upgradeIndicator = null;
		}
		
		if (_as != null)
		{
			_as.DestroyAnimation();
			_as = null;
		}
		
		if (_atStation != null)
		{
			_atStation = null;
		}
	}
}
