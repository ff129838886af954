/*
 * Drives the player character of a Unity scene, which runs in one of two modes chosen by the
 * Singleton's _Interior flag, and both modes share the same state machine. The constructor builds
 * every sprite under one GameObject group, and Update then moves the entity each frame, turns its
 * arrival into a state change and, while idle, starts the head of the task queue. AddTask fills a
 * queue of station IDs and DoTasks walks to the head entry. SetState turns STOPPED_MOVING into
 * TASK_WORK, which calls StartTask, and stations later call EndTask back by name through
 * reflection. Chasing runs through UpdateChase instead of Update, and _state, _focusedTask,
 * _taskQueue and _activeAnimation are shared by all of these paths.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

/// <summary>
/// Walk directions that UpdateAnimationType stores by casting the entity's eDirection integer, so
/// members are matched by numeric value only; WALK_NONE (0) makes the next walk or work animation
/// replay even if the direction is unchanged.
/// </summary>
public enum walkAnim
{
	WALK_NONE = 0,
    WALK_LEFT,
    WALK_RIGHT,
    WALK_BACK,
    WALK_FRONT
}

/// <summary>
/// Holds the character's sprites, movement entity, task queue, chase target, poison state and
/// upgrades. As an InputHandler it receives mouse events for the upgrade indicator. Everything it
/// creates is parented under _playergroup.
/// </summary>
public class MainCharacter : InputHandler
{
    /// <summary>
    /// One-shot reflection callback set by SetCallback: the target object, the public method name
    /// to look up on it, and the argument array passed to Invoke.
    /// </summary>
    object _parent;
    string _callback;
    object[] _param;

    public MainCharacterStats _playerStats;
    public MoveableEntity _entity;
    /// <summary>
    /// Overwritten in the constructor with ConsVariable.MaxQueue + 1; it sets how many queue badge
    /// sprites exist and, through AddTask, how many tasks fit.
    /// </summary>
    int QUEUE_LIMIT = 6;
    /// <summary>
    /// Covers the sprite's full width but only the bottom tenth of its height, rebuilt every
    /// UpdateSprites call.
    /// </summary>
    public Aabb2     _boundingBox = new Aabb2();
    public int          _layerNumber;
    

    List<string> _animationNames = new List<string>();
    List<string> _attackAnimations = new List<string>();
    List<string> _walkAnimations = new List<string>();

    public AnimatedSprite _activeAnimation;
    public AnimatedSprite _upgradeAnimation;
    /// <summary>
    /// -1 means no chase target. When _chasingAsst is true the value is an assistant index, not a
    /// zombie ID.
    /// </summary>
    public int _chasedZombieID;
    public bool _chasingAsst;
    public bool _poisoned;

    /// <summary>
    /// Keyed by animation name. Names holding "right" (but not "fire") map to null, and
    /// PlayAnimation shows the matching left sprite flipped for them. "upgrade_preview" is added
    /// later by CreateUpgradeIndicator.
    /// </summary>
    private Dictionary<string, AnimatedSprite> _animationDictionary = new Dictionary<string, AnimatedSprite>();
    /// <summary>
    /// Frame time PlayAnimation falls back to when it is passed 0; the constructor replaces it with
    /// ConsVariable.AnimationSpeed.
    /// </summary>
    private float  _animspeed = 0.13f;
    private float _speed = 220;
    /// <summary>
    /// Current health; PoisonedState lowers it by one per hit and refills it from
    /// _playerStats.health on recovery.
    /// </summary>
    private int _playerHealth = 1;
    public string _hoveredString = string.Empty;
    public bool   _hasMinigameTask;

    /// <summary>
    /// Current state. SetState converts STOPPED_MOVING to IDLE or TASK_WORK before storing, so the
    /// stored value is never STOPPED_MOVING when set through it.
    /// </summary>
    public characterState _state;

    /// <summary>
    /// Station IDs (or ConsVariable.ITEMTABLE_TASK) in the order they were clicked; entry 0 is the
    /// one DoTasks walks to.
    /// </summary>
    List<int>        _taskQueue;
    /// <summary>
    /// Task currently being walked to or worked; -1 means none.
    /// </summary>
    int                     _focusedTask;
    /// <summary>
    /// In interior mode this string is also the dictionary key of the weapon attack animation used
    /// by PlayAttackAnimation.
    /// </summary>
    string                  _weapon = "spatula";
    /// <summary>
    /// Parent GameObject for every sprite, effect, timer and component this class creates.
    /// </summary>
    GameObject          _playergroup;
    AnimatedSprite    _animationWhack;
    AnimatedSprite _animationPowerup;
    List<Sprite>      _queueSprites;
    List<TimerSprite> _timerSprites;
    GameObject       activity;
    /// <summary>
    /// Seconds until UpdateChase re-checks and refreshes the chase path; reset by
    /// CheckContinueChase and zeroed by StopChase.
    /// </summary>
    float                     _chaseTimer;
    public SpriteHalo _halo;
    public HealthBar _healthBar;
    /// <summary>
    /// Attack cooldown in seconds. UpdateCountDownAttack clamps it to exactly 0, which is the only
    /// value Attack accepts.
    /// </summary>
    public float _countdownAttack = 1.0f;

    public AnimatedSprite _upgradeIndicator;
    public bool _finishedEntering;
    /// <summary>
    /// True while the upgrade preview idle sprite is shown instead of the normal idle;
    /// UpdateIdleness skips random idles while it is set.
    /// </summary>
    private bool _usingUpgradeImage = false;
    private Sprite _tonicBubble;
    /// <summary>
    /// Parallel lists of the type and ID of the last two stations passed to UpdatePastStations,
    /// oldest first; GetChainBonus reads the IDs.
    /// </summary>
    private List<stationType> _previousSations = new List<stationType>();
    private List<int> _previousSationsIDs = new List<int>();
    private DustParticle _dustParticles;
    /// <summary>
    /// Outdoor poison recovery countdown; Update calls PoisonedState(false) when it runs out.
    /// </summary>
    private float _timeToNormalize;
    /// <summary>
    /// Direction of the last walk or work animation played, used so the same animation is not
    /// restarted every frame.
    /// </summary>
    private walkAnim _lastwalk;
    public float _idleTimer;
    public bool _startTaskImmediately = true;

    /// <summary>
    /// Last value GetChainBonus returned, kept only for its log line.
    /// </summary>
    private int _lastChainbonus;

    // ------------------------------------------------------------------------
    //  Main Character instantiation and setup
    // ------------------------------------------------------------------------
    public	MainCharacter(int layerNumber)
    {
        // Outdoor mode uses a fixed character asset folder and the "main" weapon without loading
        // stats. Interior mode loads stats, switches to the upgraded asset folder at equipment
        // level 2 or higher, and takes health and weapon from them.
        _playerStats = new MainCharacterStats();
        string playername = "bonnie";
        if (!Singleton.GetInstance()._Interior)
        {
            playername = "johnny";
            _weapon = "main";
        }
        else
        {
            _playerStats.loadStats();
            if (_playerStats.UpgradeEquipmentLevel >= 2)
            {
                playername += "upgrade";
            }
            _playerHealth = (int)_playerStats.health;
            List<string> wstrings = new List<string>();
            wstrings.Add("spatula");
            wstrings.Add("meterstick");
            wstrings.Add("flatiron");
            wstrings.Add("fryingpan");
            // UpgradeWeaponLevel indexes this four-entry list, so it must be 0 to 3; level 2, for
            // example, selects "flatiron".
            _weapon = wstrings[_playerStats.UpgradeWeaponLevel];
        }
       
        // One badge sprite per queue slot plus slot 0, so MaxQueue 5 gives 6 sprites and 5
        // queueable tasks.
        QUEUE_LIMIT = ConsVariable.MaxQueue + 1;
        
        _playergroup = new GameObject();
        _playergroup.name = playername;
        
        // Both lists are ordered left, right, back, front, because PlayAttackAnimation and
        // UpdateAnimationType index them with the entity direction minus one.
        _attackAnimations.Add("attack_left");
        _attackAnimations.Add("attack_right");
        _attackAnimations.Add("attack_back");
        _attackAnimations.Add("attack_front");

        _walkAnimations.Add("walk_left");
        _walkAnimations.Add("walk_right");
        _walkAnimations.Add("walk_back");
        _walkAnimations.Add("walk_front");

        _animationNames.Add("idle_front");
        _animationNames.Add("work_left");
        _animationNames.Add("work_right");
        _animationNames.Add("hit");
        // Outdoor mode adds the attack, aim and fire sets; interior mode adds the walk sheet, the
        // weapon sheet named by _weapon and the front work animation.
        if (!Singleton.GetInstance()._Interior)
        {
            _animationNames.Add("walk_attack");
            _animationNames.Add("aim");
            _animationNames.Add("fire_left");
            _animationNames.Add("fire_right");
        }
        else
        {
            _animationNames.Add("walk");
            _animationNames.Add(_weapon);
            _animationNames.Add("work_front");
        }

        for (int x = 0; x < _animationNames.Count; x++)
        {
            // No sprite is loaded for right-facing names such as "work_right", which get a null
            // entry. "fire_right" is excluded from this and gets its own sprite, so the stone
            // defence fire animation is never flipped.
            if (_animationNames[x].Contains("right") && !_animationNames[x].Contains("fire"))
            {
                _animationDictionary.Add(_animationNames[x], null);
            }
            else
            {
                // Each sprite loads from Images/Characters/<folder>/<name> and stays hidden until
                // PlayAnimation makes it the active one.
                AnimatedSprite animsprite = new AnimatedSprite("animationNames[x]", "Images/Characters/" + playername + "/" + _animationNames[x], null);
                animsprite.SetParent(_playergroup);
                animsprite.SetBottomPosition(1024, 768, false);
                animsprite.SetZPosition(1);
                animsprite.SetSpriteBase(0.01f);
                animsprite.SetVisible(false);

                _animationDictionary.Add(_animationNames[x], animsprite);
            }
        }
		

        _animationWhack = new AnimatedSprite("whack", "Images/Effects/anim_whack", null);
        _animationWhack.SetParent(_playergroup);
        _animationWhack.SetZPosition(ConsVariable.EffectsLayer);
        _animationWhack.SetVisible(false);

        // The same power-up sprite slot plays a different effect sheet in each mode; PlayPowerUp
        // shows it.
        string pname = "Images/Effects/turntozombie";
        if ( !Singleton.GetInstance()._Interior)
        {
            pname = "Images/Effects/mg_powerup";
        }
        _animationPowerup = new AnimatedSprite("powerup", pname, _playergroup);
        _animationPowerup.SetZPosition(ConsVariable.EffectsLayer);
        _animationPowerup.SetVisible(false);

        // Replaces the 220 default; in outdoor mode the stats were not loaded, so this is whatever
        // MainCharacterStats starts with.
        _speed = _playerStats.walkspeed;
        
        
        // The combined sprite sheet that holds the walk clips: "walk_attack" outdoors, "walk"
        // inside.
        string displayAnimation = !Singleton.GetInstance()._Interior ? "walk_attack" : "walk";
        _activeAnimation = _animationDictionary[displayAnimation];

        // The entity moves this sprite at the given speed; _entity._as must always point at
        // _activeAnimation, which PlayAnimation keeps in sync.
        _entity = new MoveableEntity(_activeAnimation, _speed, (float)ConsVariable.CharacterZ);
        _entity.customer = true;
        _entity.SetPosition(1024, 0);
        _entity.CreateShadow(_playergroup, true, 5.0f, -15f);
        _layerNumber = layerNumber + 1;
        // activate the bonnie entity so it calculates correctly
        _entity.Activate();
        _entity._as = _activeAnimation;

       

        // _activeAnimation already equals this dictionary entry, so PlayAnimation only switches
        // because the clip differs from "walk_front", or does nothing if it is already playing.
        PlayAnimation(displayAnimation, "walk_front", 0.033f);

        SetupTimerSprites();

		_taskQueue = new List<int>();
		_taskQueue.Clear();

        // No task is focused until DoTasks picks the head of the queue.
        _focusedTask = -1;

        // Must run after QUEUE_LIMIT is set above, because it creates that many badge sprites.
        SetupQueueSprites();

        // Places the character at the map exit and starts the ENTERING walk; Update later turns
        // the arrival into IDLE and sets _finishedEntering.
        SetEntrance();

		// Bounding box from the first frame: a 100 x 200 rect at (10, 20) gives min (10, 20) and
		// max (110, 40), the bottom tenth only.
		Rect bounds = _activeAnimation.GetSprite(0).GetRect();
        
        Vector2 min;
		min.x = bounds.x;
		min.y = bounds.y;

		Vector2 max;
		max.x = bounds.x + bounds.width;
		max.y = bounds.y + bounds.height/10.0f;

		_boundingBox.AddToContain(min);
		_boundingBox.AddToContain(max);
      
        // Debug overlay for the box. Its y is flipped to a top origin with SCREEN_HEIGHT - (minY +
        // height), and it is parented under the group so it moves and is destroyed with it.
        if (ConsVariable.showDebug)
        {
            _boundingBox._boundingDebug = new Sprite();
            _boundingBox._boundingDebug.InitSprite("bounding debug", "Images/DebugAssets/Bounding", null);
            _boundingBox._boundingDebug.SetColor(Utils.changeColor(_boundingBox._boundingDebug.GetColor(), 0, 0, 1, 0.7f));
            _boundingBox._boundingDebug.SetZPosition(ConsVariable.DebugAabbZ);
            _boundingBox._boundingDebug.SetPosition(
                       (int)(_boundingBox.GetMinimum().x),
                       ConsVariable.SCREEN_HEIGHT - ((int)(_boundingBox.GetMinimum().y) + (int)(_boundingBox.GetSize().y)),
                       (int)(_boundingBox.GetSize().x),
                       (int)(_boundingBox.GetSize().y));

            Singleton.GetInstance()._debugGameObjects.Add(_boundingBox._boundingDebug.GetGameObject());
            _boundingBox._boundingDebug.GetGameObject().transform.parent = _playergroup.transform;
        }

        // Starts with no chase target and no pending path refresh.
        _chasedZombieID = -1;
        _chaseTimer = 0.0f;
        _chasingAsst = false;

        _animspeed = ConsVariable.AnimationSpeed;

        _healthBar = new HealthBar();
        _healthBar.Initialize(_playergroup, true);
        // Dust particles exist only after SetupDustParticles; PlayDustParticles logs instead of
        // playing until then.
        _dustParticles = null;

        // WALK_NONE makes the first UpdateAnimationType call pick a walk animation for whatever
        // direction the entity has.
        _lastwalk = walkAnim.WALK_NONE;
    }

    // ------------------------------------------------------------------------
    // apply spritehalo script to character
    // ------------------------------------------------------------------------
    public void SetHalo()
    {
        // Adds the SpriteHalo component to the character group and starts it with no stars shown;
        // StunCharacter and UpdateHalo only act once this has run.
        _halo = _playergroup.AddComponent<SpriteHalo>();
        _halo.Initialize(_playergroup);
        _halo.ShowStar(0);
    }

    // ------------------------------------------------------------------------
    // Call Back Methods
    // ------------------------------------------------------------------------
    public void SetCallback(object parent, string callbackfunction, object[] param)
    {
        // Stores a callback for ProcessCallBack; a later call overwrites any earlier one that has
        // not fired yet.
        _param = param;
        _parent = parent;
        _callback = callbackfunction;
    }

    public void ProcessCallBack()
    {
        // Nothing happens unless SetCallback stored a target that has not yet fired.
        if (_parent == null)
		{
			return;
		}
        // GetMethod(string) finds public methods only, and the argument array must match the
        // method's parameters or Invoke throws.
        MethodInfo CallMethod = _parent.GetType().GetMethod(_callback);

        if (CallMethod != null)
        {
            CallMethod.Invoke(_parent, _param);
        }

        // Cleared even when no method was found, so each SetCallback fires at most once.
        _parent = null;
    }

    // ------------------------------------------------------------------------
    // return the base of the character
    // ------------------------------------------------------------------------
    public void SetPositionPixelInset(float x, float y, bool center = false)
    {
        // Moves the active sprite's bottom edge to (x, y) and keeps the health bar above it.
        _activeAnimation.SetBottomPosition(x, y, center);
        UpdateHealthBar();
    }

    // ------------------------------------------------------------------------
    // Play Animation by name and animname
    // ------------------------------------------------------------------------
    public void PlayAnimation(string name, string animname = "main", float updateframe = 0.06f, bool loop = true,  bool forced = false)
    {

        // A frame time of 0 means use _animspeed; any other value is kept.
        updateframe = (updateframe != 0.00f) ? updateframe : _animspeed;

        // Name of the clip currently playing inside the active sprite sheet, compared with the
        // requested clip to skip restarting it.
        string curranimname = _activeAnimation._animatedSprite3D.GetCurrentAnimation();
        bool sameanim = (curranimname == animname)? true : false;

        // Unknown sprite names are logged and ignored, leaving the current animation playing.
        if (!_animationDictionary.ContainsKey(name))
		{
			Debug.Log("Animation Dictionary does not  contain: " + name);
			return;
		}
        bool flipanim = false;
        // Outdoors any clip name holding "right" flips the sprite; inside only clips holding
        // "_right" do, for example "walk_right".
        string checker = !Singleton.GetInstance()._Interior ? "right" : "_right";
        // A null entry is a right-facing name with no sprite of its own, so the left sprite is
        // flipped instead.
        if (_animationDictionary[name] == null)
        {
			if (!name.Contains("right"))
			{
				Debug.Log("Animation Dictionary does not  contain: " + name);
				return;
			}
            flipanim = true;
        }
        else if (animname.Contains(checker))
        {
            flipanim = true;
        }

		// The switch runs when the sprite, the clip or the forced flag requires it. For a null
		// entry the dictionary value is null and never equals the active sprite, so a flipped
		// request always re-runs.
		if(_activeAnimation != _animationDictionary[name] || !sameanim || forced)
		{
            // The entity position is saved and restored at the end, because swapping _entity._as
            // to a new sprite would otherwise leave the character at the new sprite's own
            // position.
            Vector2 originpos = _entity.GetPosition();

            // save some of the animation information
            float nextZ = _activeAnimation.GetSprite(0).AdjustLayering();
            Vector3 nextWaypoint = _activeAnimation.GetSprite(0).GetGameObject().transform.position;

            // make this animated sprite invisble again
            _activeAnimation.SetZPosition(nextWaypoint.z);

            _activeAnimation.SetVisible(false);

            if (flipanim == true)
            {
                // For work animations the sprite name itself is mirrored: "work_right" shows the
                // "work_left" sprite flipped.
                if (name.Contains("work"))
                {
                    string[] temp = name.Split('_');
                    string flipname = temp[0] + "_left";
                    _activeAnimation = _animationDictionary[flipname];
                }
                else
                {
                    // For other sheets the clip name is mirrored instead: "walk" with "walk_right"
                    // plays clip "walk_left" on the flipped "walk" sprite.
                    string[] temp = animname.Split('_');
                    animname = temp[0] + "_left";
                    _activeAnimation = _animationDictionary[name];
                }
                
                // FlipSprites toggles, so the flipped state is checked first to avoid flipping
                // back.
                if (!_activeAnimation.GetSprite(0).GetFlipped())
                {
                    _activeAnimation.FlipSprites();
                }
            }
            else
            {
                // change the animated sprite to what we want
                _activeAnimation = _animationDictionary[name];

                // A sprite left flipped by an earlier right-facing request is turned back before
                // use facing left or front.
                if (_activeAnimation.GetSprite(0).GetFlipped())
                {
                    _activeAnimation.FlipSprites();
                }
            }

            _activeAnimation.SetVisible(true);

            // Play must come after the sprite is made visible and the clip name has been mirrored
            // above.
            _activeAnimation.Play(loop, updateframe, animname);
            _activeAnimation.SetZPosition(nextZ);

            // reset the entity's animation
            _entity._as = _activeAnimation;

            // fix the entity's position
            _entity.SetPosition(originpos.x, originpos.y);
		}
    }

    // ------------------------------------------------------------------------
    // Play attack animation
    // ------------------------------------------------------------------------
    public void PlayWhackEffect(float x, float y)
    {
         // Plays the whack effect once, centred on (x, y) at its bottom edge; it is not hidden
         // again here.
         _animationWhack.SetBottomPosition(x, y, true);
        _animationWhack.Play(false, 0.06f);
         _animationWhack.SetVisible(true);
     }

    // ------------------------------------------------------------------------
    // Set Start position
    // ------------------------------------------------------------------------
    public void SetEntrance()
    {
        // The character starts at the map exit at depth 0 in the ENTERING state.
        Vector2 exit = Singleton.GetInstance()._map.GetExitPosition();

        _entity.SetPosition(exit.x, exit.y);
        _entity._as.SetZPosition(0);

        SetState(characterState.ENTERING);

        // Normally walks to the map's start point. The two stone defence scenes instead use the
        // waypoint nearest the horizontal screen centre at y 768.
        int PointID = Singleton.GetInstance()._map.GetStartPointID();
        if (Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A ||
            Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B)
        {
            PointID = Singleton.GetInstance()._map.NearestWayPoint(ConsVariable.SCREEN_WIDTH / 2, 768, true);
        }
        _entity.GoToWaypoint(PointID);
    }

    // ------------------------------------------------------------------------
    // Queue Sprites Setup
    // ------------------------------------------------------------------------
    public void SetupQueueSprites()
    {
        _queueSprites = new List<Sprite>();

        // Creates QUEUE_LIMIT badges from images queue0, queue1 and so on, all hidden. Badge 0
        // sits 0.1 deeper than the others, and UpdateQueueSprites only drives badges from index 1.
        for (int x = 0; x < QUEUE_LIMIT; x++)
        {
            Sprite queuespr = new Sprite();
            queuespr.InitSprite("queue" + x, "Images/Queue/queue" + x, null);
            
            float zpos = ConsVariable.QueueNumbers;
            if(x == 0)
            {
                zpos += 0.1f;
            }
            queuespr.SetZPosition(zpos);
            queuespr.GetGameObject().transform.parent = _playergroup.transform;
            queuespr.SetVisible(false);
            _queueSprites.Add(queuespr);
        }
    }

    // ------------------------------------------------------------------------
    // Main Update
    // ------------------------------------------------------------------------
    public void Update()
    {
        // The cooldown ticks and the current task is validated even while a queue minigame is
        // open; the minigame flag then skips movement and everything after it.
        UpdateCountDownAttack(Time.deltaTime);

        CheckCurrentTask();


        if (Singleton.GetInstance()._queueMinigame)
		{
			return;
		}
        // The moving flag is read before the entity update so that a stop happening during this
        // frame's update can be detected below.
        bool movingstate = _entity.CheckMoving();
        _entity.Update();

        
        if (movingstate)
        {
            // While moving, the layer is recomputed from the new position and the shadow copies
            // the sprite's depth so it stays directly beneath it.
            _entity.AdjustLayering();
            _entity._shadow.SetZPosition(_entity._as._animatedSprite3D._sprite.GetZPosition());
            
            UpdateHealthBar();
            UpdateTonicPosition();
        }
        else
        {
            // Only a standing character counts idle time toward random idle animations.
            UpdateIdleness();
        }

        // stopped moving
        if(movingstate && !_entity.CheckMoving())
        {
		    bool moveToOriginalPosition = true;
		    // Inside, if an assistant is standing on the waypoint just reached and an alternative
		    // waypoint was recorded, the character walks on to it and the stop is ignored.
		    if(Singleton.GetInstance()._Interior)
		    {
		        if(Singleton.GetInstance()._assistantManager.CheckAssistantOnPoint(_entity._lastWaypointID[0]))
		        {
		            if(_entity._lastWaypointID[1] != -1)
		            {
		                _entity.GoToWaypoint(_entity._lastWaypointID[1]);
		                moveToOriginalPosition = false;
		            }
		        }
		    }
            if(moveToOriginalPosition)
            {
		        // STOPPED_MOVING is converted by SetState into IDLE or, after a task walk,
		        // TASK_WORK, which starts the task.
		        SetState(characterState.STOPPED_MOVING);
            }
        }

        // DoTasks runs every idle frame, so a newly queued task or a failed waypoint search is
        // retried until something starts.
        if (_state == characterState.IDLE)
        {
            DoTasks();
        }

        UpdateAnimationType();

        UpdateSprites();
        UpdateTimerSprites();

        // Outdoor poison recovery: ReturnToNormal sets this to 10, so 10 seconds later
        // PoisonedState(false) refills health and clears the tint.
        if(_timeToNormalize > 0.0f)
        {
            _timeToNormalize -= Time.deltaTime;
            if(_timeToNormalize <= 0.0f)
            {
                _timeToNormalize = 0.0f;
                PoisonedState(false);
            }
        }
    }

    // ------------------------------------------------------------------------
    // Update sprites
    // ------------------------------------------------------------------------
    public void UpdateSprites()
    {
        // set the boundabable

        Rect bounds = _activeAnimation.GetSprite(0).GetPixelInset();
        // Rebuilt every call from the sprite's pixel inset, using its full width and the bottom
        // tenth of its height like the constructor.
        Vector2 min;
        min.x = bounds.x;
        min.y = bounds.y;

        Vector2 max;
        max.x = bounds.x + bounds.width;
        max.y = bounds.y + bounds.height / 10.0f;

        _boundingBox.Empty();
        _boundingBox.AddToContain(min);
        _boundingBox.AddToContain(max);

        if (ConsVariable.showDebug)
        {
            _boundingBox._boundingDebug.SetPosition(
                      (int)(_boundingBox.GetMinimum().x),
                      ConsVariable.SCREEN_HEIGHT - ((int)(_boundingBox.GetMinimum().y) + (int)(_boundingBox.GetSize().y)),
                      (int)(_boundingBox.GetSize().x),
                      (int)(_boundingBox.GetSize().y));
        }
    }

    // ------------------------------------------------------------------------
    // Set Path
    // ------------------------------------------------------------------------
    public void GoToPoint(int x, int y)
    {
        // Paths the entity to (x, y) with the true flag; GoToPoint is the route for free clicks
        // and the item table.
        _entity.SetPath(x, y, true);
    }

    #region tasks
    // ------------------------------------------------------------------------
    // Add Task
    // ------------------------------------------------------------------------
    public void AddTask(int id)
    {
		// An ID already in the queue is ignored, so a station is never queued twice.
		foreach(int task in _taskQueue)
		{
			if(task == id)
			{
				return;
			}
		}

		
		Station st = Singleton.GetInstance()._stationManager.GetStationFromID(id);

		// One slot fewer than QUEUE_LIMIT is open. While the head task is being worked it still
		// takes a slot, and the limit stays the same because only QUEUE_LIMIT-1 queue sprites
		// follow slot 0. With QUEUE_LIMIT 6: 5 entries.
		int limiteditter = QUEUE_LIMIT-1;
        // A full queue drops the new ID without notice.
        if (_taskQueue.Count < limiteditter)
        {
            // Inside, adding any task first runs RemoveRepairQueue, which may drop a queued item
            // table or repair task.
            if(Singleton.GetInstance()._Interior)
            {
                RemoveRepairQueue();   
            }
            // New tasks go to the back; badges are renumbered right after.
            _taskQueue.Add(id);
		
			UpdateQueueSprites();
        }
    }

    /// <summary>
    /// Each pass looks up the station of _focusedTask, not of the entry at x. With no focused
    /// station, the first ITEMTABLE_TASK entry is removed and the method stops. If the focused
    /// station needs repair, the head entry equal to it is ended (when being worked) or removed,
    /// and other entries are removed as the loop reaches them. If it does not need repair, nothing
    /// is removed.
    /// </summary>
    public void RemoveRepairQueue()
    {
        // repair task always gets removed, nothing is repair now remove that task
        for (int x = 0; x < _taskQueue.Count; ++x)
        {
            Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);
            if (st == null)
            {
                if (_taskQueue[x] == ConsVariable.ITEMTABLE_TASK)
                {
                    RemoveTask(_taskQueue[x]);
                    return;
                }
            }
            else
            {
                if (!st.NeedsRepair())
                {
                    continue;
                }
                else
                {
                    if (x == 0 && _focusedTask == _taskQueue[x])
                    {
                        if (IsWorking())
                        {
                            EndTask(_focusedTask, true);
                        }
                        else
                        {
                            RemoveTask(_taskQueue[x]);
                        }
                        return;
                    }
                    else
                    {
                        RemoveTask(_taskQueue[x]);
                    }
                }
            }
        }
    }
    // ------------------------------------------------------------------------
    // Remove Task
    // ------------------------------------------------------------------------
    public void RemoveTask(int id)
    {
        // Only the first match is handled. A focused task that is being worked stays in the queue;
        // a focused task still being walked to loses focus and the walk stops.
        bool updatequeue = false;

		foreach (int task in _taskQueue)
        {
            if (task == id)
            {
				bool removeTask = true;
				if(id == _focusedTask)
				{
					if(IsWorking())
					{
						removeTask = false;
					}
					else
					{
						_focusedTask = -1;
						StopTaskMovement();
					}
				}
				if (removeTask)
				{
					// The break right after Remove also keeps the foreach from continuing over a
					// changed list, which would throw.
					_taskQueue.Remove(task);
					updatequeue = true;
				}
				break;
            }
        }

        if (updatequeue == true)
        {
            UpdateQueueSprites();
        }
    }


    public void StopTaskMovement()
    {
		// Only a task walk is cancelled; other movement such as a chase or idle walk continues.
		if(_state == characterState.TASK_WALK)
		{
			_entity.StopMoving();

            SetState(characterState.IDLE);
		}
    }

    public bool CheckInTasks(int id)
    {
        foreach (int task in _taskQueue)
        {
            if (task == id)
            {
                return true;
            }
        }
        return false;
    }

    public bool RemoveAllTasks()
    {
        // Iterates a copy because RemoveTask changes _taskQueue. Returns false when the focused
        // task was being worked and so survived.
        List<int> todelete = new List<int>(_taskQueue);
        foreach (int task in todelete)
        {
            RemoveTask(task);
        }

        return (_focusedTask == -1);
    }

    // ------------------------------------------------------------------------
    // Print Task Queue
    // ------------------------------------------------------------------------
    private void Debug_PrintTaskQueue()
    {
        string temp = "tasks: ";
        foreach (int task in _taskQueue)
        {
            temp += (task) + ", ";
        }
        Debug.Log(temp);
    }
  
    // ------------------------------------------------------------------------
    // Update Queue sprites
    // ------------------------------------------------------------------------
    public void UpdateQueueSprites()
    {

        // Hides badges 1 and up, then shows badge x + 1 for queue entry x. Three tasks, for
        // example, show badges 1, 2 and 3. AddTask caps the queue at QUEUE_LIMIT - 1 entries, so x
        // + 1 stays within the sprites.
        for (int x = 1; x < _queueSprites.Count; x++)
        {
            _queueSprites[x].SetVisible(false);
        }

        int starti = StartQueueSpriteIndex();

        for (int x = starti; x < _taskQueue.Count; x++)
        {
            int index = x + 1 - starti;
            if (x < _taskQueue.Count)
            {
                _queueSprites[index].SetVisible(true);
            }
            else
            {
                _queueSprites[index].SetVisible(false);
                continue;
            }

            // The focused task's badge stays visible but is not moved, so it keeps its last
            // position.
            if (_focusedTask == _taskQueue[x])
            {
                continue;
            }

            Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_taskQueue[x]);
            
            if (st != null)
            {
                // Badges sit 15 pixels past the station's centre after flipping y against 768.
                Vector2 p = st.GetStationSprite().GetBoundingBox().GetCenter();
                _queueSprites[index].SetPosition((int)p.x, (768 - (int)p.y) + 15.0f, true, true);
            }
            else if (_taskQueue[x] == ConsVariable.ITEMTABLE_TASK)
            {
                // The item table has no station, so its badge goes to the centre of the repair
                // manager's target rect.
                Rect pos = Singleton.GetInstance()._repairManager._target;

                _queueSprites[index].SetPosition((int)(pos.x + pos.width / 2.0f), (768 - (int)(pos.y + pos.height / 2.0f + 15.0f)), true, true );
            }
        }
    }

    public int StartQueueSpriteIndex()
    {
        // Always 0, so queue entry 0 uses badge 1.
        return 0;
    }
    #endregion

    #region"Character State"
    public bool IsWorking() 
    {
        // Repairs count as working, so RemoveTask keeps a focused task during a repair until
        // StopRepairs sets IDLE first.
        return _state == characterState.TASK_WORK || _state == characterState.TASK_REPAIR;
    }

    public bool IsEntering()
    {
        return _state == characterState.ENTERING;
    }

    public bool IsWalking()
    {
        return _state == characterState.IDLE_WALK || _state == characterState.TASK_WALK;
    }

    public bool IsIdle()
    {
		return _state == characterState.IDLE || _state == characterState.STOPPED_MOVING;
    }

	public bool IsChasing()
	{
		return _state == characterState.CHASE_ZOMBIE;
	}

    public bool IsChasingAsst()
    {
        return _state == characterState.CHASE_ASSISTANT;
    }

    public void IdleMovement(int x,int y)
    {
        // Free movement is ignored while any task is queued.
        if (_taskQueue.Count > 0)
            return;

        // Removes the unscaled band from the click y: with SCREEN_HEIGHT 768 and _ScaleY 0.75, y
        // 500 gives 308. A result below the entrance y is ignored.
        float posy = y - ((1.0f - ConsVariable._ScaleY) * ConsVariable.SCREEN_HEIGHT);
        if(posy < Singleton.GetInstance()._map.GetEntrancePosition().y)
            return;

        SetState(characterState.IDLE_WALK);
        
        // Scaling down and back up changes x only by truncation. For y the round trip yields
        // SCREEN_HEIGHT*ScaleY - (SCREEN_HEIGHT - y), the same 308 as posy above, so the path
        // target is (x, posy).
        x = (int)(x / ConsVariable._ScaleX);
        y = ConsVariable.SCREEN_HEIGHT - (int)((ConsVariable.SCREEN_HEIGHT - y) / ConsVariable._ScaleY);

        GoToPoint((int)(x * ConsVariable._ScaleX), (int)(y * ConsVariable._ScaleY));
    }

    public void SetState(characterState newState, bool adjustAnimation = true)
    {
        // The requested state can be remapped through temp before being stored. Only IDLE and
        // STOPPED_MOVING have side effects; every other state, chase and stun included, is stored
        // as given.
        characterState temp = newState;

        switch (newState)
        {
            case characterState.CHASE_ZOMBIE:
            case characterState.CHASE_ASSISTANT:
			case characterState.STUNNED:
			case characterState.GRAVE_WHACK:
			break;	

			case characterState.IDLE:
            {
                // Clearing _lastwalk makes the next walk or work animation replay even in an
                // unchanged direction.
                _lastwalk = walkAnim.WALK_NONE;
                if (adjustAnimation)
                {
                    string displayAnimation = "idle_front";
                    PlayAnimation(displayAnimation);
                }
            } break;

			case characterState.STOPPED_MOVING:
			{
				// Arrival resolves by the previous state: an entrance walk or idle walk becomes
				// IDLE (the entrance also sets _finishedEntering), a task walk becomes TASK_WORK,
				// and anything else becomes IDLE.
				if(_state == characterState.ENTERING || _state == characterState.IDLE_WALK)
				{
					if(_state == characterState.ENTERING)
					{
						_finishedEntering = true;
					}
					temp = characterState.IDLE;
				}
				else if(_state == characterState.TASK_WALK)
				{
					temp = characterState.TASK_WORK;
				}
				else
				{
					temp = characterState.IDLE;
				}

                _lastwalk = walkAnim.WALK_NONE;
                if (adjustAnimation)
                {
                    string displayAnimation = "idle_front";
                    PlayAnimation(displayAnimation);
                }
            } break;                
        }
        // Stored before StartTask so it sees TASK_WORK. Any SetState that StartTask makes (IDLE,
        // TASK_REPAIR, TASK_STANDBY) therefore overrides this value.
        _state = temp;

        // run task code
        if (_state == characterState.TASK_WORK)
        {
            StartTask();
        }
    }
    #endregion

    // ------------------------------------------------------------------------
    // Do Tasks
    // ------------------------------------------------------------------------
    public void DoTasks()
    {
		// An active chase target, which HasTargetZombie also re-paths toward, takes priority over
		// tasks.
		if(HasTargetZombie())
		{
			return;
		}

        if (_taskQueue.Count <= 0)
        {
            return;
        }

        _focusedTask = _taskQueue[0];

        Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);

        if (st != null)
        {
            // Picks the nearer of the station's first two usable waypoints. The 100000000
            // sentinels mean one usable waypoint always wins, and A at 50 against B at 30 selects
            // B. The loop stops at the second one found.
            int TargetWayPointA = -1;
            float distA = 100000000;
            int TargetWayPointB = -1;
            float distB = 100000000;

            foreach (int i in st._waypointIdList)
            {
                Waypoint pt = Singleton.GetInstance()._map.GetWayPoint(i);

                if (!Singleton.GetInstance()._map.IsWayPointUsable(pt))
                {
                    continue;
                }

                if (TargetWayPointA == -1)
                {
                    TargetWayPointA = i;
                    distA = Vector2.Distance(_entity.GetPosition(), pt.GetPosition());
                }
                else if (TargetWayPointB == -1)
                {
                    TargetWayPointB = i;
                    distB = Vector2.Distance(_entity.GetPosition(), pt.GetPosition());
                    break;
                }
            }

			int usedWayPoint = TargetWayPointA;
			if(distA > distB)
			{
				usedWayPoint = TargetWayPointB;
			}

			// With no usable waypoint the character stays IDLE and Update retries next frame.
			if(usedWayPoint != -1)
			{
                _entity.GoToWaypoint(usedWayPoint);
                SetState(characterState.TASK_WALK);
            }
        }
        else if(_focusedTask == ConsVariable.ITEMTABLE_TASK)
        {
            // The item table has no waypoints, so the character walks straight to the bottom of
            // the repair target sprite.
            Vector2 pos = Singleton.GetInstance()._repairManager._targetSprite.GetBottomPosition(false);
            GoToPoint((int)pos.x, (int)pos.y);
            SetState(characterState.TASK_WALK);
        }
    }

    #region"Task Checks"

    public void StartTask()
    {
        // Order matters: badges refresh first, and no focus means IDLE. Pending repairs take over
        // the task, a waking zombie turns it into a chase, and only then do the normal start
        // checks run.
        bool taskStartAllowed = false;

        UpdateQueueSprites();
        if (_focusedTask < 0)
        {
            SetState(characterState.IDLE);
            return;
        }

        if(StartRepairs())
        {
            return;
        }

        bool cheatTask = Singleton.GetInstance()._cheatTasks;

        Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);

        if(st != null && CheckWakingZombies(st))
        {
			return;
		}

		if (AllowTaskStart() && st != null)
		{
            // Activity details come from the station's index into the _qdsManager data.
            StationDetails sd = Singleton.GetInstance()._qdsManager.GetStation(st._StationIndexInQDS);

            float time = 0.0f;
            // The work time is the station timer, or the clean-up time when messed. Digging scenes
            // use the dig time, and cheat tasks shorten it to 0.1 s.
            time = !st._isMessed ? st._timer : ConsVariable.MessyCleanTime;

            if (Singleton.GetInstance()._sceneType == sceneType.DIGGING_A || Singleton.GetInstance()._sceneType == sceneType.DIGGING_B)
            {
                time = ConsVariable.GraveDigging_DigTime;
            }

            if(cheatTask)
            {
                time = 0.1f;
            }

            // Non-activity stations get EndTask(id, false) as their finish callback; the task then
            // leaves the queue below while the station keeps processing.
            if (sd._type != activityType.ACTIVITY)
            {
                object[] param = new object[2];
                param[0] = _focusedTask;
                param[1] = false;
                st.SetProcessStation(time, "EndTask", this, param);
                taskStartAllowed = true;
            }

            // Activities and messed stations (not tonic) register EndTask(id, true) instead, which
            // removes the task when the station finishes, and play the processing sound.
            bool hasBChest = sd._type == activityType.ACTIVITY || st._isMessed;
			if(activity == null && hasBChest && st._type != stationType.STATION_TONIC)
            {
                object[] param = new object[2];
                param[0] = _focusedTask;
                param[1] = true;
                st.SetProcessStation(time, "EndTask", this, param);
                Singleton.GetInstance().PlaySFX("casketstationprocess");
            }

			// Starts the zombie's side of the work with the timer hidden.
			ProcessZombieTask(st, time, false);

            if (!st._isMessed)
            {
                st.PlayAnimation(time);
            }
            else
            {
                st.PlayCleaningAnimation(time);
                st.EndMessAnimationIn(time / 2.0f);
            }
            UpdateAnimationType();

            st.UseTonic();

            PlayDustParticles(st);
        }
        else if(_startTaskImmediately)
        {
            if (st != null)
            {
                if (!st._isMessed)
                {
                    EndTask(_focusedTask, true);
                }
            }
        }

        // ProcessRemoveTask sets IDLE first so RemoveTask really drops the task. TASK_STANDBY then
        // blocks DoTasks until the one-shot work animation's 0.4 s timer restores IDLE.
        if (taskStartAllowed)
        {
            ProcessRemoveTask();
            SetState(characterState.TASK_STANDBY);
            PlayWorkAnimation(st, false);
        }
    }

    public void UpdatePastStations(Station st, Customer zombie = null)
    {
        // A null station or a station without a zombie leaves the history unchanged.
        if (st == null)
            return;

        if(zombie == null)
            zombie = st.GetOccupyingZombie();

        if (zombie == null)
        {
            Debug.LogError("UpdatePastStations() - null station zombies");
            return;
        }
        bool hasTwoPastCasketStations = false;
        // Tests only the newest remembered station: with two entries the last one, with one entry
        // the only one.
        if(_previousSations.Count >= 2)
        {
            hasTwoPastCasketStations = (_previousSations[_previousSations.Count - 1] == stationType.STATION_CASKET);
        }
        else if(_previousSations.Count >= 1)
        {
            hasTwoPastCasketStations = (_previousSations[0] == stationType.STATION_CASKET);
        }
		// The bonus applies only when the current station is a casket whose ID differs from the
		// last one. History [GRAVE, CASKET] then gives _ChainBonus2, while a non-casket newest
		// entry gives 0.
		if (st._type == stationType.STATION_CASKET &&
			 _previousSationsIDs.Count > 0 && st._stationID != _previousSationsIDs[_previousSationsIDs.Count - 1])
		{
			if (hasTwoPastCasketStations)
			{
				zombie._chainbonus = ConsVariable._ChainBonus2;
			}
			else if (hasTwoPastCasketStations && _previousSations.Count == 1)
			{
				zombie._chainbonus = ConsVariable._ChainBonus2;
			}
			else
			{
				zombie._chainbonus = 0;
			}
		}

        // Appends the current station and trims to the two newest, so the lists always hold at
        // most two entries.
        _previousSations.Add(st._type);
        _previousSationsIDs.Add(st._stationID);

        // remember last two stations
        if (_previousSations.Count > 2)
        {
            _previousSations.RemoveAt(0);
            _previousSationsIDs.RemoveAt(0);
        }
    }

	/// <summary>
	/// Looks at the zombie's station against the last two visited IDs. When the newest entry
	/// matches, the bonus depends on whether the one before it also matches.
	/// </summary>
	public int GetChainBonus(Customer zombie)
	{
		// Only the last two IDs are read. History [5, 5] checked against station 5 gives
		// _ChainBonus2. History [3, 5] gives 0, as does any single-entry history, because the
		// older match is then false.
		int chainBonus = 0;
        if (zombie == null)
        {
            Debug.LogError("GetChainBonus() - zombie null");
            return chainBonus;
        }
        if (zombie._atStation == null)
        {
            Debug.LogError("GetChainBonus() - st null");
            return chainBonus;
        }
        Station st = zombie._atStation;

        Debug.Log("GetChainBonus()");
        bool presentCStation = false;
        bool pastCStation = false;
        for (int x = _previousSationsIDs.Count-1; x >= 0; x--)
        {
            if (x == _previousSationsIDs.Count - 1)
            {
                presentCStation = (_previousSationsIDs[x] == st._stationID);
            }
            else if (x == _previousSationsIDs.Count - 2)
            {
                pastCStation = (_previousSationsIDs[x] == st._stationID);
            }
        }
        if (presentCStation && (pastCStation == true) && (pastCStation == true) )
        {
            chainBonus = ConsVariable._ChainBonus2;
        }
        else if(presentCStation)
        {
            if(pastCStation)
            {
                chainBonus = ConsVariable._ChainBonus1;
            }
        }
        Debug.Log("_chainbonus ADDED : " + chainBonus + ",  lastbonus " + _lastChainbonus);
        _lastChainbonus = chainBonus;
        return chainBonus;
    }

	#region Start Repairs
	// ------------------------------------------------------------------------
	// StartRepair
	// ------------------------------------------------------------------------
    public bool StartRepairs()
    {
        // Repairs start only inside, with repairs pending, and when the focused task is the item
        // table or a station that needs repair.
        if (!Singleton.GetInstance()._Interior)
        {
            return false;
        }

        if (!Singleton.GetInstance()._repairManager.HasRepairs())
        {
            return false;
        }

        bool startrepairs = false;

        Station st;
        if (_focusedTask == ConsVariable.ITEMTABLE_TASK)
        {
            startrepairs = true;
        }
        else
        {
            st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);
            startrepairs = st != null && st.NeedsRepair();
        }

        if (!startrepairs)
        {
            return false;
        }

        // The repair manager runs from here on through UpdateRepairs, which CheckCurrentTask calls
        // each frame while in TASK_REPAIR.
        Singleton.GetInstance()._repairManager.StartRepairs();

        SetState(characterState.TASK_REPAIR);
        Singleton.GetInstance().PlaySFX("repairing");

        Vector2 pos = Singleton.GetInstance()._repairManager._targetSprite.GetBottomPosition(false);
        // The character faces the repair target: if it stands right of the target it plays the
        // left work animation, otherwise the flipped right one. _lastwalk prevents restarting it.
        if (_entity.GetPosition().x > pos.x)
        {
            if (_lastwalk != walkAnim.WALK_LEFT)
            {
                _lastwalk = walkAnim.WALK_LEFT;
                PlayAnimation("work_left", "main", 0.03f, true, true);
            }

        }
        else
        {
            if (_lastwalk != walkAnim.WALK_RIGHT)
            {
                _lastwalk = walkAnim.WALK_RIGHT;
                PlayAnimation("work_right", "main", 0.03f, true, true);
            }
        }
        return true;
    }
    #endregion

    public void PlayMircoAfterMouseUp(Customer cs, float time, bool willplay, object caller)
    {
        // The microgame is played only when the zombie stands still at its station, but the
        // focused task is ended and removed either way.
        if(!cs.IsWalking())
        {
            if(cs._atStation != null)
            {
                cs.PlayMicrogame(time, willplay, caller);
            }
        }
        EndTask(_focusedTask, true);
        SetState(characterState.IDLE);
    }

    public void CheckTaskZombieAwakened(Customer zombie)
    {
    }

    // ------------------------------------------------------------------------
    // Process the task
    // ------------------------------------------------------------------------
    public void ProcessRemoveTask()
    {

        // IDLE is set before RemoveTask so the task no longer counts as being worked and is
        // actually removed.
        SetState(characterState.IDLE);
        RemoveTask(_focusedTask);
        _focusedTask = -1;
    }

    private void ProcessZombieTask(Station st, float time, bool showTimer)
    {
        // Inside, the zombie starts its own timed activity; outside it just switches to
        // PROCESSING.
        Customer zombie = st.GetOccupyingZombie();

       
        if (zombie != null)
        {
            if(Singleton.GetInstance()._Interior)
            {
                zombie.StationActivityStart(time);
            }
            else
            {
                zombie.SetState(CustomerState.PROCESSING);
            }

            // The timer anchor is the zombie's bubble point inside. Outside it is the station
            // sprite's top centre with y flipped by the map height: rect x 100, width 80, y 200,
            // height 60 and height 768 give (140, 508).
            Vector2 opos;
			if (Singleton.GetInstance()._Interior)
			{
				opos = zombie.GetBubblePos();
			}
			else
			{
				Rect p = zombie._atStation.GetStationSprite().GetRect();
				float x = p.x + zombie._atStation.GetStationSprite().GetRect().width/2.0f;
				Rect p2 = zombie._atStation.GetStationSprite().GetRect();
				float y = p2.y;
				opos = new Vector2(x, ( Singleton.GetInstance()._map.GetScreenHeight() - y -
				                      zombie._atStation.GetStationSprite().GetRect().height) );
			}
			
			
            // StartTask passes false, so from there only the anchor is computed and no timer is
            // shown.
            if (showTimer)
            {
                SetTimerSpritesPosition((int)opos.x, (int)opos.y);
                ShowTimerSprites();
            }
        }
        else if (showTimer)
        {
			SetTimerSpritesPosition(st.GetStationSprite()._rawX + st.GetStationSprite().GetBoundingBox().GetSize().x/2.0f  ,
			                        (st.GetStationSprite()._rawY + st.GetStationSprite().GetBoundingBox().GetSize().y/2.0f) );
            ShowTimerSprites();
        }
    }

    private bool CheckTaskGraveyard(Station st)
    {
        // In digging scenes a grave can be worked only while sand covers it and its gem is hidden.
        if (Singleton.GetInstance()._sceneType == sceneType.DIGGING_A || Singleton.GetInstance()._sceneType == sceneType.DIGGING_B)
        {
            if (st._graveState != GRAVE_states.WITHSAND || st._gem.GetVisibility())
            {
                return false;
            }
            return true;
        }
        if (st.GetStationType() == stationType.STATION_GRAVE)
        {
            // A closed grave with a zombie is always workable and puts the zombie into PROCESSING
            // at once.
            if (st.GetGraveStationState() == GRAVE_states.CLOSED && st.GetOccupyingZombie() != null)
            {
                st.GetOccupyingZombie().SetState(CustomerState.PROCESSING);
                return true;
            }
        }

        if (st.GetOccupyingZombie() != null && st.GetGraveStationState() == GRAVE_states.WITHSAND && st.GetOccupyingZombie().GetPatienceLevel() <= 2)
        {
            return false;
        }

        return false;
    }

    private bool CheckStationTonic(Station st)
    {
        // A tonic station counts as a task only while the character is poisoned and the station is
        // clean.
        bool tonictask = false;
        if (st.GetStationType() == stationType.STATION_TONIC)
        {
            if (_poisoned && !st._isMessed)
            {
                tonictask = true;
            }
        }
        return tonictask;
    }

    public bool AllowTaskStart()
    {
        // Checks in priority order: missing station, messed, tonic, graveyard and digging rules,
        // then the zombie's wait type. Only PROCESSING, mess, tonic or grave cases return true.
        Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);

        if (st == null)
        {
            return false;
        }

        Customer zombie = st.GetOccupyingZombie();

        if (st._isMessed)
        {
            return true;
        }

        if (CheckStationTonic(st))
        {
            return true;
        }

        if (CheckTaskGraveyard(st))
        {
            return true;
        }
        if (Singleton.GetInstance()._sceneType == sceneType.DIGGING_A || Singleton.GetInstance()._sceneType == sceneType.DIGGING_B)
        {
            return false;
        }
        if (zombie == null)
        {
            return false;
        }


        WaitType waittype = zombie.GetWaitType();
        if (waittype == WaitType.NONE)
        {
            return false;
        }
        else if (waittype == WaitType.PROCESSING)
        {
            return true;
        }
        else
        {
			// For any other wait type the task does not start here: a walking zombie ends it when
			// tasks do not start immediately, otherwise a microgame is launched.
			if(!_startTaskImmediately && zombie.IsWalking())
			{
				EndTask(_focusedTask, true);
			}
			else
			{
				StartMicrogameTask();	
			}
            return false;
        }
    }

    public bool CheckWakingZombies(Station st)
    {
        // While the station's zombie is waking up, the character chases whichever other zombie is
        // waking it. True is returned even when none is found, so StartTask stops either way.
        Customer zombie = st.GetOccupyingZombie();
        
        if(zombie == null)
        {
            return false;
        }
        if(zombie._state == CustomerState.WAKINGUP)
        {
            
            foreach(Customer cs in Singleton.GetInstance()._customerManager.GetAllCustomers())
            {
                if(cs == zombie)
                {
                    continue;
                }
                if(cs._targetZombie == zombie._zombieId && cs._state == CustomerState.WAKING_ZOMBIE)
                {
                    Debug.Log("SHOULD CHASE ZOMBIE");
                    ChaseZombie(cs._entity.GetPosition(), cs._zombieId, true);
                    break;
                }
            }
            return true;
        }
        return false;
    }

    public void StartMicrogameTask()
    {
        // The microgame gets its duration from GetMicrogameTime and this character as caller,
        // which PlayMircoAfterMouseUp reports back to.
        Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);
        if(st == null)
        {
            return;
        }

        Customer zombie = st.GetOccupyingZombie();

        if(zombie == null)
        {
            return;
        }

        zombie.PlayMicrogame(GetMicrogameTime(zombie), _startTaskImmediately, this);
    }

    public void CheckCurrentTask()
    {
		// Only interior work is validated. The task is ended and the minigame flag cleared when
		// the station is gone, has no zombie, or its zombie walks off; messed stations are
		// skipped.
		if(!IsWorking() || !Singleton.GetInstance()._Interior)
		{
			return;
		}

		if(_state == characterState.TASK_REPAIR)
		{
			UpdateRepairs();
			return;
		}
		

        Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);	
		if (st == null)
		{
			EndTask(_focusedTask, true);
            Singleton.GetInstance()._queueMinigame = false;
            return;
		}
		else if(st._isMessed)
		{
			// dont check when messing
			return;
		}
		else if(st.GetOccupyingZombie() == null)
		{
			EndTask(_focusedTask, true);
            Singleton.GetInstance()._queueMinigame = false;
            return;
		}
		else if(st.GetOccupyingZombie().IsWalking())
		{
			EndTask(_focusedTask, true);
            Singleton.GetInstance()._queueMinigame = false;
            return;
		}	
    }
    #endregion

	#region repairs
	// ------------------------------------------------------------------------
	// Update Repairs
	// ------------------------------------------------------------------------
    public void UpdateRepairs()
    {
        // Repair ends when the repair manager reports it complete.
        bool complete = Singleton.GetInstance()._repairManager.Update();
        if(complete)
        {
            StopRepairs();
        }
    }

    // ------------------------------------------------------------------------
    // StopRepairs
    // ------------------------------------------------------------------------
    public void StopRepairs()
    {
        // IDLE comes before RemoveTask because TASK_REPAIR counts as working and would keep the
        // task queued.
        if(_state == characterState.TASK_REPAIR)
        {
            Singleton.GetInstance()._repairManager.StopRepairs();
            SetState(characterState.IDLE);
            RemoveTask(_focusedTask);
        }
    }
	#endregion
    
    // ------------------------------------------------------------------------
    // Timer Methods
    // ------------------------------------------------------------------------
    public float GetMicrogameTime(Customer zombie)
    {
        // Cheat tasks use 0.3 s, and a missing zombie or station uses the default duration.
        if (Singleton.GetInstance()._cheatTasks)
        {
            return 0.3f;
        }
        if(zombie == null)
        {
            return ConsVariable.MicrogameDuration;
        }
        if(zombie._atStation == null)
        {
            return ConsVariable.MicrogameDuration;
        }
        
        eMinigamesType stationType = zombie._atStation._mgType;
        int queuelevel = zombie.GetCurrentQueue()._level;
        float retVal = ConsVariable.MicrogameDuration;
        // A negative queue level is clamped to 0, so level -1 reads _gametime[0]; a minigame type
        // without details keeps the default.
        queuelevel =  (queuelevel >= 0) ? queuelevel : 0;
        if (Singleton.GetInstance()._qdsManager._microgameDetailsMap.ContainsKey(stationType)) 
        {
            retVal = Singleton.GetInstance()._qdsManager._microgameDetailsMap[stationType]._gametime[queuelevel];
        }
        return retVal;
    }

    // ------------------------------------------------------------------------
    // End the task
    // ------------------------------------------------------------------------
    public void EndTask(int task, bool removedTask = false)
    {
        // A missing station always ends the call; only whether it is logged differs.
        Station st = Singleton.GetInstance()._stationManager.GetStationFromID(task);  
        
        if(st == null && !_poisoned)
        {
            return;
        }

        if (st != null)
        {
            st.StopAnimationEffects();
        }
        if (st == null)
        {
            Debug.Log("NULL STATION");
            return;
        }
        // Casket stations release their zombies when their task ends.
        if (st.IsCasket())
        {
            st.RemoveZombies();
        }

        // Finishing a clean tonic station while poisoned cures the character.
        if(_poisoned && !st._isMessed && st._type == stationType.STATION_TONIC)
        {
            PoisonedState(false);
        }

        // Finishing a messed station clears the mess and its sound, and reports StationCleaned in
        // the first town's second level.
        if (st != null && st._isMessed == true)
        {
            Singleton.GetInstance()._soundManagerGameobject.StopSFX("casketstationprocess");
            st.StationMessed(false);
            // for tutorial
            if (Singleton.GetInstance()._currentTown == 0 && Singleton.GetInstance()._currentLevelInTown == 1)
            {
                Singleton.GetInstance()._tutorialManager.SetEventAccept("StationCleaned");
            }
        }

        ProcessEndTaskGraveScene(st);

        // IDLE is skipped during a grave whack so its attack animation's callback can restore
        // IDLE; it also comes before RemoveTask so the task is really removed.
        if (removedTask)
        {
            if (_state != characterState.GRAVE_WHACK)
            {
                SetState(characterState.IDLE);
            }
            RemoveTask(task);
            HideTimerSprites();
        }

    }

    private void ProcessEndTaskGraveScene(Station st)
    {
        // Digging scenes toggle the grave. Sand opens it and either releases the scarab and shows
        // the gem or raises a zombie; an opened grave is covered again and adds score.
        if (st == null)
            return;

        if (Singleton.GetInstance()._sceneType == sceneType.DIGGING_A || Singleton.GetInstance()._sceneType == sceneType.DIGGING_B)
        {
            if (st._graveState == GRAVE_states.WITHSAND)
            {
                st.SetGraveState(GRAVE_states.OPENED);
                if (st._occupyingScarab != null && st._gem != null)
                {
                    st._occupyingScarab.LeaveStation();
                    st._gem.SetVisible(true);
                }
                else
                {
                    Singleton.GetInstance()._customerManager.SetZombieRise(st);
                }
                HideDustParticles();
            }
            else
            {
                st._gem.SetVisible(false);
                st.SetGraveState(GRAVE_states.WITHSAND);
                Singleton.GetInstance()._currentLevel._score += ConsVariable.GraveyardWhackWalkingPoints;
                Singleton.GetInstance()._uiManager.UpdateMoneyText();
                Debug.Log("Added score: " + ConsVariable.GraveyardWhackWalkingPoints);
            }
            return;
        }

        // A zombie at a sanded grave with patience 2 or less is hit. A 0.25 s timer calls
        // GraveWhack with the station, and the one-shot attack plays toward the zombie.
        if (st.GetOccupyingZombie() != null && st != null && st.GetGraveStationState() == GRAVE_states.WITHSAND && st.GetOccupyingZombie().GetPatienceLevel() <= 2)
        {
            st.GetOccupyingZombie().SetState(CustomerState.HIT);

            GameObject go = new GameObject();
            go.name = "whackTimer";
            go.transform.parent = _playergroup.transform;
            object[] param = new object[1];
            param[0] = st;
            Countdowntimer timer = go.AddComponent<Countdowntimer>();
            timer.Initialize(0.25f, "GraveWhack", go, this, param);
            timer.StartTimer();

            Vector2 pos = st.GetOccupyingZombie()._entity.GetPosition();
            string dir = (pos.x > _entity.GetPosition().x)? "attack_right" : "attack_left";
            
            PlayAnimation("walk_attack", dir, 0.033f, false);
            object[] param2 = new object[2];
            param2[0] = characterState.IDLE;
            param2[1] = true;
            // When the attack animation ends, its callback invokes SetState(IDLE, true) by
            // reflection, leaving GRAVE_WHACK.
            _activeAnimation.SetCallBack("SetState", this, param2);
            SetState(characterState.GRAVE_WHACK);
        }

        // Finishing a closed grave covers it with sand and resets the zombie's patience and
        // animation before returning it to ATGRAVE.
        if (st != null && st.GetStationType() == stationType.STATION_GRAVE &&
            st.GetGraveStationState() == GRAVE_states.CLOSED)
        {
            st.SetGraveState(GRAVE_states.WITHSAND);
            if (st.GetOccupyingZombie() != null)
            {
                st.GetOccupyingZombie()._entity._as.RemoveCallBack();
                st.GetOccupyingZombie().ResetPatienceTimer();
                st.GetOccupyingZombie().ResetPatienceLevel();
                st.GetOccupyingZombie().SetAnimationPatienceLevel();
                st.GetOccupyingZombie().SetState(CustomerState.ATGRAVE);
            }
            HideDustParticles();
        }
    }

    public void GraveWhack(Station st)
    {
        // The hit lands at the zombie sprite's right edge, 60 % up its height with y flipped to a
        // top origin; with no zombie the station's original position is used.
        Vector2 pos = st.GetOriginalPos();
		if(st.GetOccupyingZombie() != null)
		{
			Rect rect = st.GetOccupyingZombie()._entity._as.GetSprite(0).GetPixelInset();
			pos.x =  rect.x + rect.width;
	       	pos.y = ConsVariable.SCREEN_HEIGHT - (rect.y + (rect.height * 0.6f));
		}
		

		
        PlayWhackEffect(pos.x -35, pos.y + 10);
        Singleton.GetInstance().PlaySFX("poundundead");

        // After 0.5 s HideWhackedGraveZombie is called with the station to send the zombie back
        // down.
        GameObject go = new GameObject();
        go.name = "whackTimerZombie";
        go.transform.parent = _playergroup.transform;
        object[] param = new object[1];
        param[0] = st;
        Countdowntimer timer = go.AddComponent<Countdowntimer>();
        timer.Initialize(0.5f, "HideWhackedGraveZombie", go, this, param);
        timer.StartTimer();
    }
    //-----------------------------------------------------------------------
    //  Hide whacked graveyard zombie
    //-----------------------------------------------------------------------
    public void HideWhackedGraveZombie(Station st)
    {
        // The int overload of Random.Range excludes the upper bound: at patience 2 with default 5
        // it adds 1 to 4, otherwise 2 to 4. Score is added each time.
        if (st == null)
            return;

        if (st.GetOccupyingZombie() == null)
        {
            return;
        }
        st.GetOccupyingZombie().ResetPatienceTimer();
        int val = 2;
        if(st.GetOccupyingZombie().GetPatienceLevel() == 2)
        {
            val = 1;
        }
        int ranlevel = UnityEngine.Random.Range(val, st.GetOccupyingZombie().GetDefaultPatienceLevel());
        st.GetOccupyingZombie()._entity._as.RemoveCallBack();
        st.GetOccupyingZombie().IncrementPatienceLevel(ranlevel);
        st.GetOccupyingZombie().SetAnimationPatienceLevel();
            
        st.GetOccupyingZombie().SetState(CustomerState.ATGRAVE);

        Singleton.GetInstance()._currentLevel._score += ConsVariable.GraveyardWhackPopupPoints;
        Singleton.GetInstance()._uiManager.UpdateMoneyText();

    }



    public void Debug_PrintState()
    {
        Debug.Log("mainchar state = " + _state);

        switch (_state)
        {
            case characterState.ENTERING:
                Debug.Log("ENTERING");
                break;
            case characterState.IDLE:
                Debug.Log("IDLE");
                break;
            case characterState.IDLE_WALK:
                Debug.Log("IDLE_WALK");
                break;
            case characterState.STOPPED_MOVING:
                Debug.Log("STOPPED_MOVING");
                break;
            case characterState.TASK_WALK:
                Debug.Log("TASK_WALK");
                break;
            case characterState.TASK_WORK:
                Debug.Log("TASK_WORK");
                break;
        }

        Debug.Log("Current pos: " + _entity.GetPosition());

        Singleton.GetInstance().SetDebugText("Current pos: " + _entity.GetPosition());
    }

    // ------------------------------------------------------------------------
    // Setup timer sprites
    // ------------------------------------------------------------------------
    private void SetupTimerSprites()
    {
        // One timer segment per Rectangle element in the timer layout XML, each keeping its list
        // index and offset.
        _timerSprites = new List<TimerSprite>();

        _timerSprites.Clear();

        List<XmlNode> xmlNodeList = XMLParser.ParseXMLByElementName("Images/ActivityTimer/timer", "Canvas", "Rectangle");

        foreach (XmlNode node in xmlNodeList)
        {
            XMLNodeDetails nodedetail = XMLParser.GetNodeDetails(node);
            TimerSprite ts = new TimerSprite(nodedetail._filename, nodedetail._x, nodedetail._y, _timerSprites.Count);
            _timerSprites.Add(ts);
            ts._sprite.GetGameObject().transform.parent = _playergroup.transform;
        }
    }

    // ------------------------------------------------------------------------
    // Update timer sprites
    // ------------------------------------------------------------------------
    public void UpdateTimerSprites()
    {
        // Segments light up progressively during TASK_WORK from the activity's countdown and are
        // never hidden here. With 9 segments and ratio 0.5 the index is 8*0.5 + 1 = 5; ratio 0
        // gives 9, which is skipped.
        if (_state != characterState.TASK_WORK)
        {
            return;
        }
        if (activity == null)
        {
            // activity might have been destroyed, timers no longer needed
            return;
        }
        Countdowntimer countdownTimer = activity.GetComponent<Countdowntimer>();
        if(countdownTimer == null)
        {
            // activity timer might have been destroyed, timers no longer needed
            return;
        }
        int index = (int)((_timerSprites.Count -1) * (1.0f - countdownTimer.GetTimeRatio()) );
		index += 1;
        if (index < _timerSprites.Count)
        {
            TimerSprite ts = _timerSprites[index];
            if (!ts._sprite.GetVisibility())
            {
                _timerSprites[index]._sprite.SetVisible(true);
            }
        }
    }
	public void SetTimerSprites(bool forWork)
	{
		// Switches every segment between the work and repair textures.
		for (int x = 0; x < _timerSprites.Count; x++)
		{
			if (forWork)
			{
				TimerSprite ts = _timerSprites[x];
				ts.SetWorkTexture();
			}
			else
			{
				_timerSprites[x].SetRepairTexture();
			}
		}
	}
    public void HideTimerSprites()
    {
        foreach (TimerSprite t in _timerSprites)
        {
            t._sprite.SetVisible(false);
        }
    }
    public void SetTimerSpritesPosition(float x, float y)
    {
        // Each segment is placed at its XML offset from the shared anchor.
        foreach (TimerSprite t in _timerSprites)
        {
            float ox = x + (float)t._offset.x;
            float oy = y + (float)t._offset.y;
            t._sprite.SetPosition(ox, oy, false, true);
        }
    }
    public void ShowTimerSprites()
    {
		// Only segment 0 is shown; UpdateTimerSprites reveals the rest.
		if(_timerSprites.Count > 0)
		{
			_timerSprites[0]._sprite.SetVisible(true);
		}
    }

	public void ChaseZombie(Vector2 target, int id, bool forced = false)
    {
        // Only one target at a time: a different ID is refused while another is set, while the
        // same ID just refreshes the path.
        if (_chasedZombieID != -1 && _chasedZombieID != id)
        {
            Debug.Log("Already chasing: " + _chasedZombieID);
            return;
        }
        _chasedZombieID = id;

		// The ID is kept even when the current state does not allow the chase to start; forced
		// skips the state check.
		if(IsWalking() || IsIdle() || forced)
		{
            _entity.SetPath((int)target.x, (int)target.y);
            SetState(characterState.CHASE_ZOMBIE);
            Singleton.GetInstance()._customerManager.GetCustomerbyId(_chasedZombieID).TargetedByCharacter();
        }
    }

    public void ChaseAssistant(Vector2 target, int id)
    {
        // Assistant indices share _chasedZombieID with _chasingAsst set, and an existing target is
        // kept.
        if (IsWalking() || IsIdle())
        {
            if(_chasedZombieID == -1)
            {
                _chasedZombieID = id;
                _chasingAsst = true;
            }
            _entity.SetPath((int)target.x, (int)target.y);
            SetState(characterState.CHASE_ASSISTANT);
            Singleton.GetInstance()._assistantManager.GetAssistantFromIndex(id).TargetedByCharacter();
        }
    }

    public bool UpdateChase(bool continueChase, Vector2 target)
    {
        // Per-frame chase step run in place of Update's movement. It returns true once in range,
        // whether or not the cooldown allowed an attack that frame.
        UpdateCountDownAttack(Time.deltaTime);
        UpdateAnimationType();

        if (!continueChase)
        {
            StopChase();
            SetState(characterState.IDLE);
			return false;
        }

        _chaseTimer -= Time.deltaTime;

        bool movingstate = _entity.CheckMoving();
        _entity.Update();

        if (movingstate)
        {
            UpdateTonicPosition();
            UpdateHealthBar();
        }

        // The distance is scaled by _ScaleX before it is compared with the margin.
        float distancetotarget = Vector2.Distance(_entity.GetPosition(), target) * ConsVariable._ScaleX;
        if (distancetotarget < ConsVariable.ChaseDistanceMargin)
        {
            if (_countdownAttack <= 0)
            {
                Singleton.GetInstance()._tutorialManager.SetEventAccept("ZombieAttacked");
                // Inside, the whack effect appears at once, offset 80 up, or 35 for vampires.
                // Outside it is delayed 0.3 s through GraveAttackWhack.
                if (Singleton.GetInstance()._Interior)
                {
                    Customer zombie = Singleton.GetInstance()._customerManager.GetCustomerbyId(_chasedZombieID);
                    float hitpos = 80;
                    if (zombie != null)
                    {
                        if (zombie.IsVampire())
                        {
                            hitpos = 35;
                        }
                    }
                    PlayWhackEffect(target.x + 30, target.y - hitpos);
                }
                else
                {
                    GameObject go = new GameObject();
                    go.name = "whackTimer";
                    go.transform.parent = _playergroup.transform;
                    object[] param = new object[2];
                    param[0] = target.x + 45;
                    param[1] = target.y - 75;
                    Countdowntimer timer = go.AddComponent<Countdowntimer>();
                    timer.Initialize(0.3f, "GraveAttackWhack", go, this, param);
                    timer.StartTimer();
                }
                StopChase();
                // IDLE is set without changing the animation so the attack animation that follows
                // is not overridden.
                SetState(characterState.IDLE, false);

                PlayAttackAnimation();
            }
            return true;
        }

        // Precedence groups this as (started moving this frame) || (refresh timer expired).
        if (!movingstate && _entity.CheckMoving() || _chaseTimer <= 0)
        {
            if (!CheckContinueChase(target))
            {
				return false;
            }
        }

        UpdateSprites();
		return false;
    }
    public void UpdateCountDownAttack(float delta)
    {
        // The cooldown is clamped at exactly 0, which Attack requires.
        _countdownAttack -= Time.deltaTime;
        if (_countdownAttack <= 0)
        {
            _countdownAttack = 0.0f;
        }
    }
    public void PlayAttackAnimation()
    {
        // Attack clips are indexed by direction minus one; an out-of-range direction falls back to
        // the front attack.
        eDirection currentdir = _entity.GetDirection();
        int anim = (int)currentdir - 1;
        string animname = "attack_front";
        if (anim >= 0 && anim < _attackAnimations.Count)
        {
            animname = _attackAnimations[anim];
        }

        // Inside, the attack plays on the weapon sprite named by _weapon; outdoors it plays on the
        // combined walk/attack sheet.
        if (Singleton.GetInstance()._Interior)
        {
            anim += 4;
            string aname = _weapon;
            PlayAnimation(aname, animname, 0.033f, false);
        }
        else
        {
            PlayAnimation("walk_attack", animname, 0.033f, false);
        }
		_activeAnimation._animatedSprite3D._loop = false;
		PlayIdleLater();
        ResetChaseZombieID();
    }
    public void PlayIdleLater()
    {
        // Replaces any earlier end-of-animation callback. The five arguments must match
        // PlayAnimation's parameter order because they are passed by reflection; forced makes idle
        // replay.
        _activeAnimation.RemoveCallBack();

        object[] param = new object[5];
        param[0] = "idle_front";
        param[1] = "main";
        param[2] = 0.033f;
        param[3] = true;
        param[4] = true;
        _activeAnimation.SetCallBack("PlayAnimation", this, param);
    }
    public void GraveAttackWhack(float x, float y)
    {
        PlayWhackEffect(x - 35, y + 10);
    }
    public bool CheckContinueChase(Vector2 target)
    {
       
      
        // A walkable target resets the refresh timer and re-paths. Otherwise the chase ends in
        // IDLE with the target cleared.
        if (Singleton.GetInstance()._map.CheckWalkablePosition(target))
        {
            // update path by changing target position
            _chaseTimer = ConsVariable.ChasePathUpdateRate;
            _entity.UpdatePath((int)target.x, (int)target.y, false);
            return true;
        }
        else
        {
            StopChase();
            SetState(characterState.IDLE);
            ResetChaseZombieID();
			return false;
        }
    }
    #region Poison state
    public void PoisonedState(bool val)
    {
        // Each hit lowers health by one and returns early unless it reaches 0, so health 3 needs
        // three hits before the poison effect starts. Recovery refills health.
        int maxHealth = (int)_playerStats.health;

        if (val)
        {
            _playerHealth--;
            UpdateHealthBar();

            this._healthBar.SetHealthBar((float)_playerHealth / (float)maxHealth);
            if (_playerHealth != 0)
            {
                return;
            }
        }
        else
        {
            _playerHealth = maxHealth;
            this._healthBar.SetHealthBar((float)_playerHealth / (float)maxHealth);
        }

        _poisoned = val;

        // Poison halves the walk speed; recovery restores _speed.
        float speed = (val == false) ? _speed : _speed / 2;
        _entity.ChangeSpeed(speed);

        ShowPoisonedBubble();

        // Right-facing entries are null and skipped, since they reuse the left sprites. The tint
        // applies to every other loaded sprite, and recovery restores their default colour.
        for (int x = 0; x < _animationNames.Count; x++)
        {
            if (_animationDictionary.ContainsKey(_animationNames[x]))
            {
                if(_animationDictionary[_animationNames[x]] ==  null)
                {
                    continue;
                }
                if (val)
                {
                    Color temp;
                    temp.r = 0.35f;
                    temp.g = 0.7f;
                    temp.b = 0.3f;
                    temp.a = 1;
                    _animationDictionary[_animationNames[x]].SetColor(temp);

                    // Outdoors this starts the 10 second recovery countdown; inside ReturnToNormal
                    // does nothing.
                    ReturnToNormal();
                }
                else
                {
                    _animationDictionary[_animationNames[x]].SetDefaultColor();
                }
            }
        }

        PlayPowerUp();
        PlayAnimation("hit", "main", 0.03f, false);
    }

    public void ShowPoisonedBubble()
    {
        // Inside only; the tonic bubble is created on first use and hidden on recovery.
        if(!Singleton.GetInstance()._Interior)
        {
            return;
        }
        if (_poisoned == false)
        {
            HideBubble();
            return;
        }
        if (_tonicBubble == null)
        {
            _tonicBubble = new Sprite();
            _tonicBubble.InitSprite("tonic bubble", "Images/Bubble/icon_tonic", null);
            _tonicBubble.SetZPosition(ConsVariable.EffectsLayer);
            _tonicBubble.GetGameObject().transform.parent = _playergroup.transform;
        }
       
        UpdateTonicPosition();
        _tonicBubble.SetVisible(true);
    }

    public void HideBubble()
    {
        if (_tonicBubble != null)
        {
            _tonicBubble.SetVisible(false);
        }
    }

    public void UpdateTonicPosition()
    {
        if(_poisoned && _tonicBubble != null)
        {
            // The bubble sits 88 above the character: 10 right when facing down, with no direction
            // or standing, otherwise 5 right.
            Vector2 pos = _entity.GetPosition();
            pos.y -= 88;
            if (_entity._currentDirection == eDirection.DOWN || (int)_entity._currentDirection == 0 || !_entity._isMoving)
            {
                pos.x += 10f;
            }
            else
            {
                pos.x += 5f;

            }
            _tonicBubble.SetBottomPosition(pos.x, pos.y, true, true);
        }
    }

    public void ReturnToNormal()
    {
        // Inside, recovery comes only from finishing a tonic station in EndTask.
        if (Singleton.GetInstance()._Interior)
        {
            return;
        }
        _timeToNormalize = 10;
    }

    public int GetHealth()
    {
        return _playerHealth;
    }

    #endregion
    public MainCharacterStats getPlayerStats()
    {
        return _playerStats;
    }
    public void StopChase()
    {
        // Zeroing the timer makes the next UpdateChase check the path straight away.
        _entity.StopMoving();
        UpdateSprites();
        _chaseTimer = 0;
    }

    public void StopChaseThenIdle()
    {
        // The current target is released on the matching manager before the ID is cleared; IDLE is
        // set only when not working.
        if (_state == characterState.CHASE_ASSISTANT)
        {
            Assistant asst = Singleton.GetInstance()._assistantManager.GetAssistantFromIndex(_chasedZombieID);
            if (asst != null)
            {
                asst.UnTargetedByCharacter();
            }
        }
        else
        {
            Customer zombie = Singleton.GetInstance()._customerManager.GetCustomerbyId(_chasedZombieID);
            if (zombie != null)
            {
                zombie.UnTargetedByCharacter();
            }
        }
        _chasedZombieID = -1;
        StopChase();
        if (!IsWorking())
        {
            SetState(characterState.IDLE);    
        }
    }

    public List<int> GetTaskQueue()
    {
        // Returns the list itself, so callers see and can change the live queue.
        return _taskQueue;
    }

    public void UpdateAnimationType()
    {
        // While moving, the walk animation changes only when the direction differs from _lastwalk.
        // Direction minus one indexes _walkAnimations, and anything out of range plays
        // "walk_front".
        if(_entity.CheckMoving())
        {
            eDirection currentdir = _entity.GetDirection();

            if((int)_lastwalk != (int)currentdir)
            {
                _lastwalk = (walkAnim)((int)currentdir);
                string animname = "walk_front";
                int anim = (int)currentdir - 1;
                if (anim >= 0 && anim < _walkAnimations.Count)
                {
                    animname = _walkAnimations[anim];
                }
                string animatedname = !Singleton.GetInstance()._Interior ? "walk_attack" : "walk";
                PlayAnimation(animatedname, animname, 0.08f, true, true);
            }
        }
        else if(IsWorking())
        {
            // While working, the work animation is re-checked every frame, and _lastwalk or
            // PlayAnimation's same-clip check stop it restarting.
            Station st = Singleton.GetInstance()._stationManager.GetStationFromID(_focusedTask);
            PlayWorkAnimation(st);
        }
    }

	public void PlayWorkAnimation(Station st, bool playloop = true)
	{
		// check if the character is in the bottom of the queue
		if(st == null)
		{
			return;
		}

        // Caskets use the front work animation. Other stations use left or right, depending on
        // whether the character stands right of the station's original x.
        if (st.IsCasket())
        {
            PlayAnimation("work_front", "main", 0.03f, playloop);
        }
        else
        {
            Vector2 po = _entity.GetPosition();
            if (po.x > st.GetOriginalPos().x)
            {
                if (_lastwalk != walkAnim.WALK_LEFT)
                {
                    _lastwalk = walkAnim.WALK_LEFT;
                    PlayAnimation("work_left", "main", 0.03f, playloop, true);
                }
            }
            else
            {
                if (_lastwalk != walkAnim.WALK_RIGHT)
                {
                    _lastwalk = walkAnim.WALK_RIGHT;
                    PlayAnimation("work_right", "main", 0.03f, playloop, true);
                }
            }
        }

		// A one-shot work animation is followed by a 0.4 s timer that calls SetState(IDLE, true),
		// ending TASK_STANDBY.
		if (!playloop)
		{
			GameObject go = new GameObject();
			go.name = "Bonnie Timer";
			Countdowntimer timer = go.AddComponent<Countdowntimer>();

			object[] param = new object[2];
			param[0] = characterState.IDLE;
			param[1] = true;
			timer.Initialize(0.4f, "SetState", go, this, param);
			timer.StartTimer();
		}
	}

	public void StunCharacter()
	{
        // The star halo goes above the sprite's bottom point with y flipped plus 100, shifted 20
        // left when the mouse is right of the character.
        SetState(characterState.STUNNED);
        if (_halo != null)
        {
            Vector2 pos = _activeAnimation._animatedSprite3D.GetBottomPosition(true);
            pos.y = ConsVariable.SCREEN_HEIGHT + 100 - pos.y;
            if(Input.mousePosition.x > _entity.GetPosition().x)
            {
                pos.x -= 20;
            }
            _halo.UpdatePoints(pos);
            _halo.ShowStar(5);
        }
    }

    public void UpdateHalo(int num)
    {
        if (_halo == null || num == _halo.CountStars())
        {
            return;
        }
        if (_halo != null)
        {
            _halo.ShowStar(num);
        }
    }

    #region "Upgrade Character"
    public void CreateUpgradeIndicator(float x, float y, float z)
    {
        // The indicator is hidden at the last equipment level or in the first town. Otherwise it
        // shows once the current level's limit is reached: limits [3, 8] at equipment level 1 need
        // level index 8 or more.
        _upgradeIndicator = new AnimatedSprite("upgradearrow", "Images/Stations/upgrade", _playergroup);
        _upgradeIndicator.SetZPosition(z);
        _upgradeIndicator.SetPosition(x, y, false);

        int levellimit = Singleton.GetInstance()._upgradeManager.GetCallBackFunction("BonnieEquipment").Count;

        if (_playerStats.UpgradeEquipmentLevel + 1 >= levellimit || Singleton.GetInstance()._currentTown == 0)
        {
            _upgradeIndicator.SetVisible(false);
        }
        else
        {
            List<int> levellimits = Singleton.GetInstance()._upgradeManager.GetUpgradeLevelLimits("BonnieEquipment");
			LevelDetails ldetail = Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
            Debug.Log("Level is : " + ldetail._index + " and upgradeEquiplevel is " + _playerStats.UpgradeEquipmentLevel);
            if (_playerStats.UpgradeEquipmentLevel < levellimits.Count)
            {
                Debug.Log("allow upgrade " + levellimits[_playerStats.UpgradeEquipmentLevel]);
                _upgradeIndicator.SetVisible(levellimits[_playerStats.UpgradeEquipmentLevel] <= ldetail._index);
            }
        }

        if (_playerStats.UpgradeEquipmentLevel == 1)
        {
            // At equipment level 1 the upgraded idle sprite is loaded for previews. It is not in
            // _animationNames, so poison tinting and the destroy loop skip it;
            // DestroyMainCharacter frees it separately.
            _upgradeAnimation = new AnimatedSprite("bonnie idle_front", "Images/Characters/bonnieupgrade/idle_front", _playergroup);
            float nextZ = _activeAnimation.AdjustLayering();

            _upgradeAnimation.SetZPosition(nextZ);
            _upgradeAnimation.SetSpriteBase(0.05f);
            _upgradeAnimation.SetBottomPosition(1024, 768, false);

            _animationDictionary.Add("upgrade_preview", _upgradeAnimation);
        }
    }

    public MainCharacterStats GetStats()
    {
        return _playerStats;
    }
    public void ProcessUpgrade(string p, float value)
    {
        List<string> l = new List<string>();
        l.Add("attackSpeed");
        l.Add("attackDamage");
        l.Add("moveSpeed");
        l.Add("health");
        // The name's position in this list picks the stat. Move speed is replaced, the others are
        // increased, and unknown names change nothing.
        int index = l.IndexOf(p);
        switch (index)
        {
            case 0: _playerStats.aspeed += value; break;
            case 1: 
                _playerStats.damage += (int)value;
                Debug.Log(_playerStats.damage);
                break;
            case 2: _playerStats.walkspeed = value; break;
            case 3: _playerStats.health += value; break;
            default: break;
        }
    }
    public bool Attack(Customer zombie)
    {
		// Only a cooldown of exactly 0 allows an attack. The new cooldown is 1 - aspeed, so aspeed
		// 0.25 waits 0.75 s.
		if(_countdownAttack != 0)
		{
            return false;
        }
        Singleton.GetInstance()._achievementManager.IncrementAchievement("lightout");

        _countdownAttack = 1 - _playerStats.aspeed;
        bool killedZombie = zombie.ZombieIsWhacked(_playerStats.damage); // destroys zombie, returns true if killed
        if (killedZombie)
        {
            ResetChaseZombieID();
        }
        return killedZombie;
    }
    public bool MouseDown(float x, float y)
    {
        bool handled = false;
        // Requires CreateUpgradeIndicator to have run, since the indicator is read
        // unconditionally. A hit opens the upgrade window only below level 3 with the indicator
        // visible.
        if (_upgradeIndicator.HitTest(x, y) || _entity.GetAnimatedSprite().HitTest(x, y))
        {
            handled = false;
            if (_playerStats.UpgradeEquipmentLevel < 3 && _upgradeIndicator.GetVisibility())
            {
                Singleton.GetInstance()._upgradeWindow.SetupWindowChar(this, true);
                handled = true;
            }
        }
        return handled;
    }
    public void MouseMove(float x, float y)
    {
        // Hovering the character or indicator sets the hover text and, with the indicator visible,
        // shows the hover panel and the upgrade preview sprite.
        _hoveredString = string.Empty;
        bool hoverUpgrade = false;

		if (_upgradeIndicator.HitTest(x, y) || _entity.GetAnimatedSprite().HitTest(x, y))
		{
			_hoveredString = "UPGRADE BONNIE " + _playerStats.UpgradeEquipmentLevel;
			if (_upgradeIndicator.GetSprite(0).GetVisibility())
			{
				Singleton.GetInstance()._upgradehover.HoverCharacter(this, true, -1f, -1f);
				hoverUpgrade = true;
			}
			
		}
		else
		{
		    Singleton.GetInstance()._upgradehover.NotHoveringCharacter(true);
		}
        UseUpgradeSprite(hoverUpgrade);
    }
    public bool MouseUp(float x, float y)
    {
        bool handled = false;
        return handled;
    }
    public bool UpgradeCharacter(string tag)
    {
        // The description, value and cost lists are all indexed by the current level of the tag:
        // weapon level 1 uses values[1] and costs[1].
        List<string> upgrades = Singleton.GetInstance()._upgradeManager.GetCallBackFunction(tag);
        int lengthLimit = upgrades.Count;
        int currentLevel = _playerStats.UpgradeEquipmentLevel;

        if (tag == "BonnieWeapon")
        {
            currentLevel = _playerStats.UpgradeWeaponLevel;
        }

        List<float> values = Singleton.GetInstance()._upgradeManager.GetCallBackFunctionParameters(tag);
        float value = values[currentLevel];

        List<float> costs = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(tag);
        float UpgradeCost = costs[currentLevel];

        bool upgraded = false;
        string upgradeDescription = upgrades[currentLevel];

        if (UpgradeCost <= ProfileManager.GetInstance().GetActiveProfile().money)
        {
            // The equipment path applies the stat, raises the level, hides the indicator and shows
            // the upgraded idle preview.
            if (tag == "BonnieEquipment" && _playerStats.UpgradeEquipmentLevel < lengthLimit)
            {
                ProcessUpgrade(upgradeDescription, value);
                _playerStats.UpgradeEquipmentLevel++;
                _upgradeIndicator.SetVisible(false);

                // this sets the different character idle animation
                _usingUpgradeImage = true;
                PlayAnimation("upgrade_preview");

				if (_playerStats.UpgradeEquipmentLevel == lengthLimit -1)
				{
					Singleton.GetInstance()._achievementManager.IncrementAchievement("accace");
				}
            }
            else if (_playerStats.UpgradeWeaponLevel < lengthLimit)
            {
                // The weapon path raises the weapon level and passes it to the weapons manager,
                // hiding and locking its indicator.
                ProcessUpgrade(upgradeDescription, value);
                _playerStats.UpgradeWeaponLevel++;
                Singleton.GetInstance()._weaponsManager.SetWeaponUpgrade(_playerStats.UpgradeWeaponLevel);
                Singleton.GetInstance()._weaponsManager._upgradeIndicator.SetVisible(false);
                Singleton.GetInstance()._weaponsManager._lock = true;
                if (_playerStats.UpgradeWeaponLevel == lengthLimit)
                {
                    Singleton.GetInstance()._achievementManager.IncrementAchievement("materialg");
                }
            }
            // Money is deducted once the cost is affordable.
            ProfileManager.GetInstance().GetActiveProfile().money -= UpgradeCost;
            upgraded = true;
        }
        return upgraded;
    }

	public bool CanUpgrade(string tag)
	{
        // A level beyond the price list logs and refuses before the price is read, so the index is
        // always valid.
        int currentLevel = _playerStats.UpgradeEquipmentLevel;

        if (tag == "BonnieWeapon")
        {
            currentLevel = _playerStats.UpgradeWeaponLevel;
        }

        if(currentLevel >= Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(tag).Count)
        {
            Debug.Log("CANNOT UPGRADE, WRONG INDEX : " + tag + " has level: " + currentLevel);
            return false;
        }
		
		float upgradecost = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(tag)[currentLevel];
		return  (upgradecost <= ProfileManager.GetInstance().GetActiveProfile().money);
	}
    #endregion

    #region "Chase and Flee"
    public void CheckAwakenedZombie(Customer zombie)
    {
        // Drops the task of the station the awakened zombie was at.
        if (zombie == null)
            return;

        if (zombie._atStation == null)
            return;
        
        if(zombie._atStation != null)
        {
            RemoveTask(zombie._atStation._stationID);
        }
    }

    public bool HasTargetZombie()
    {
		// An assistant target is checked separately. A zombie target is dropped when it is gone,
		// running away, or in any state but waking, walking to target, leaving or walking;
		// otherwise the chase path is refreshed.
		if(_chasedZombieID == -1)
		{
			return false;
		}
        if (_chasingAsst)
        {
            return HasTargetAssistant();
        }

        Customer st = Singleton.GetInstance()._customerManager.GetCustomerbyId(_chasedZombieID);

        if (st == null)
        {
            ResetChaseZombieID();
            return false;
        }

        if (st._state == CustomerState.RUNAWAY)
        {
            ResetChaseZombieID();
            return false;
        }

        if (st._state != CustomerState.WAKING_ZOMBIE && st._state != CustomerState.WALKING_TO_TARGET && st._state != CustomerState.LEAVING
            && st._state != CustomerState.WALKING)
        {
            ResetChaseZombieID();
            return false;
        }

        ChaseZombie(st._entity.GetPosition(), st._zombieId);
        return true;
    }
    public bool HasTargetAssistant()
    {
        // An assistant stays a target only while it walks at random.
        Assistant ast = Singleton.GetInstance()._assistantManager.GetAssistantFromIndex(_chasedZombieID);
        if(ast == null)
        {
            ResetChaseZombieID();
            return false;
        }
        if(ast._state == AssistantState.RANDOM_WALK)
        {
            return true;
        }
        else
        {
            ResetChaseZombieID();
            return false;
        }
    }
    private void ResetChaseZombieID()
    {
        // Clears the assistant flag and releases the zombie with this ID, if any, before the ID is
        // cleared.
        _chasingAsst = false;
        Customer cust = Singleton.GetInstance()._customerManager.GetCustomerbyId(_chasedZombieID);
        if (cust != null)
        {
            cust.UnTargetedByCharacter();
        }
        _chasedZombieID = -1;
    }
    #endregion
    #region "Stone Defense"
    public void StoneDefFire(float x)
    {
        // Fires toward x: left unless x is right of the character.
        Vector2 mypos = _entity.GetPosition();
        string dir = "left";
        if (mypos.x < x)
        {
            dir = "right";
        }
        PlayAnimation("fire_" + dir, "main", 0.07f, false);
    }

    public void StoneDefAim(float x, float y)
    {
		// Stunned characters do not aim.
		if(_state == characterState.STUNNED)
		{
			return;
		}
        string dir = "l";
        Vector2 mypos = _entity.GetPosition();
        if (mypos.x < x)
        {
            dir = "r";
        }
        // fy is the cursor's height above a point 100 above the character, clamped at 0. The angle
        // bucket is floor(atan(fy/fx)/0.3927)+1, clamped to 1..4: fy 0 gives 1, while fy = 2*fx
        // gives floor(2.82)+1 = 3, so clip "r3" on the right.
        float fy = y - (ConsVariable.SCREEN_HEIGHT - _entity.GetPosition().y + 100);
        fy = fy > 0 ? fy : 0;
        float fx = Mathf.Abs(x - _entity.GetPosition().x);
        float tan = Mathf.Atan(fy / fx);
        int angleenum = (int)Mathf.Floor(tan / 0.3927f) + 1;
        angleenum = angleenum >= 1 ? angleenum : 1;
        angleenum = angleenum <= 4 ? angleenum : 4;
        PlayAnimation("aim", dir + angleenum.ToString(), 0.01f, true);
    }
    #endregion

    private void UpdateHealthBar()
    {
        if (_healthBar != null)
        {
            // The bar sits 20 left and 110 above the character, a further 20 left when facing
            // sideways.
            Vector2 point = _entity.GetPosition();
            point.x -= 20;
            point.y -= 110;
            if (_entity.GetDirection() == eDirection.LEFT || _entity.GetDirection() == eDirection.RIGHT)
            {
                point.x -= 20;
            }
            _healthBar.UpdatePosition(point.x, point.y);
        }
    }

    public void PlayPowerUp()
    {
        // Plays the power-up effect once at the character's feet, slower inside, and hides it
        // through its end callback.
        Vector2 pos = _entity.GetPosition();
        _animationPowerup.SetBottomPosition(pos.x, pos.y, true);
        _animationPowerup.SetVisible(true);
        float speed = 0.033f;
        if (Singleton.GetInstance()._Interior)
        {
            speed = 0.066f;
        }
        _animationPowerup.Play(false, speed);
        _animationPowerup.SetCallBack("HidePowerUpAnimation", this, null);
    }

    public void HidePowerUpAnimation()
    {
        _animationPowerup.SetVisible(false);
    }
    public void SetupDustParticles(Station st)
    {
        if (st == null)
            return;

        // Adds the particle component with 35 particles in a 130 x 50 area at the station sprite's
        // top-left, hidden until played.
        _dustParticles = _playergroup.AddComponent<DustParticle>();

        Aabb2 box = st.GetStationSprite().GetBoundingBox();

        Rect pos;
        Vector2 topleft = box.GetTopLeft();
        pos = new Rect(topleft.x, box.GetTopLeft().y, box.GetSize().x, box.GetSize().y);
        pos.height = 50;
        pos.width = 130;
        _dustParticles.Initialize(35, pos, _playergroup, false);
        

        HideDustParticles();
    }

    public void PlayDustParticles(Station st)
    {
        // Outdoors only; the station position is scaled, and y is flipped with a 33 offset.
        if (st == null || Singleton.GetInstance()._Interior)
            return;

        if (_dustParticles != null)
        {
            Vector2 pos = st.GetStationSprite().GetPosition(true);
            _dustParticles.SetPosition((pos.x) * ConsVariable._ScaleX, ConsVariable.SCREEN_HEIGHT - (pos.y - 33) * ConsVariable._ScaleY);
            _dustParticles.ShowParticles();
        }
        else
        {
            Debug.Log("DUST NULL!!!!!!!!!!!");
        }
    }

    public void HideDustParticles()
    {
        if (_dustParticles != null)
        {
            _dustParticles.HideParticles();
        }
    }

    public void UseUpgradeSprite(bool use)
    {
        // Previews are toggled only when the preview sprite exists, the indicator is visible and
        // health is 2 or less.
        if (_upgradeAnimation == null)
        {
            return;
        }
        if (_upgradeIndicator.GetVisibility() == false)
        {
            return;
        }
        if (_playerHealth > 2)
        {
            return;
        }

        if (!_usingUpgradeImage && use != false)
        {
            _usingUpgradeImage = true;
            PlayAnimation("upgrade_preview");

        }
        else if(!use && _usingUpgradeImage )
        {
            _usingUpgradeImage = false;
            PlayAnimation("idle_front");
        }
    }

    public void UpdateIdleness(bool upgrade = false)
    {
        // Random idles run inside or when upgrade is set, and only while idle and not previewing.
        if (!Singleton.GetInstance()._Interior && !upgrade)
        {
            return;
        }
        if (!IsIdle() && !upgrade)
        {
            return;
        }

        if ( _usingUpgradeImage )
        {
            return;
        }
        _idleTimer += Time.deltaTime;
        // Every 3 seconds Range(1, 49) gives 1..48, and % 6 + 1 maps it to 1..6: 17 gives "idle6".
        // PlayIdleLater returns to the plain idle afterwards.
        if (_idleTimer > 3.0f)
        {
            _idleTimer = 0;
            int ran = UnityEngine.Random.Range(1, 49);
            ran = ran % 6 + 1;
            PlayAnimation("idle_front", "idle" + ran, 0.033f, false, true);
            PlayIdleLater();
        }
    }

    public void DestroyMainCharacter()
	{
        // Frees the effect, entity, health bar, preview and timer sprites, then every named
        // animation. Null right-facing entries are only removed from the dictionary.
        _activeAnimation = null;
        _animationWhack.DestroyAnimation();
        if (_entity != null)
        {
            _entity.DestroyEntity();
        }
        _entity = null;
        if (_healthBar != null)
        {
            _healthBar.Destroy();
        }
        _healthBar = null;
        if (_upgradeAnimation != null)
        {
            _upgradeAnimation.DestroyAnimation();
        }

        foreach (TimerSprite ts in _timerSprites)
        {
            if(ts._sprite != null)
            {
                ts._sprite.DestroySprite();
            }
        }

		foreach (string animName in _animationNames)
		{
			if (_animationDictionary.ContainsKey(animName))
			{
				if (_animationDictionary[animName] != null)
				{
					_animationDictionary[animName].DestroyAnimation();
				}
				_animationDictionary.Remove(animName);
			}
		}
        _animationDictionary.Clear();
        _animationDictionary = null;

        _animationNames.Clear();               
		
    }
}
