/*
 * Models one zombie customer. The constructor loads its per-type attributes and animation set from
 * the customer-details table. It then moves through CustomerState values as it is seated, held,
 * dragged to stations, processed, whacked, woken or sent out. SetState is the hub that picks the
 * animation and cursor for each state, while Update and UpdateMovements drive walking, leaving,
 * chasing and waking every frame. Patience is a star level plus a countdown: UpdatePatience spends
 * the countdown, and DecrementPatienceLevel lowers the level and, on reaching zero, wakes the
 * zombie so it escapes, attacks or searches for other zombies. Station work follows the movement
 * queue through TaskCompleted and UpdateCurrentQueue, and multi-step animation sequences are
 * chained with named sprite callbacks, so the order of RemoveCallBack and SetCallBack calls
 * matters.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain class rather than a MonoBehaviour: its owner must call Update or Update_StoneDef each
/// frame, and all Unity objects it creates hang under _customerAnimations so DestroyZombie can take
/// them down together.
/// </summary>
public class Customer {
    #region Public variables
    /// <summary>
    /// Station the zombie currently occupies, or null. RemoveFromStation frees the station and
    /// clears this, and many methods return early or take a different branch when it is null.
    /// </summary>
    public Station _atStation;
    /// <summary>
    /// Candidate seats scanned by GetFreeSeatStation; it must be assigned before
    /// AttachZombieToSeat, ActiveThisCustomer or ResetZombieStoneDef run.
    /// </summary>
    public List<Station> _seatStation;
    /// <summary>
    /// Moves the zombie on screen. Its _as field is swapped every time the active animation
    /// changes, so callers read the position before a swap and set it again afterwards.
    /// </summary>
    public MoveableEntity _entity;
    /// <summary>
    /// Entity chased while in WALKING_TO_TARGET. It is set by SetAttackTarget,
    /// SetZombieAttackTarget or GraveDigWakeup, and GoToTarget sends the zombie to the exit when it
    /// is null.
    /// </summary>
    public MoveableEntity _targetEntity;

    /// <summary>
    /// Root GameObject that groups every sprite, text, timer and component created for this zombie;
    /// DestroyZombie destroys it last.
    /// </summary>
    public GameObject _customerAnimations;

    /// <summary>
    /// Names of the animation folders loaded by the constructor; DestroyZombie also walks this list
    /// to find dictionary entries to destroy.
    /// </summary>
    public List<string> _customerAnimationsName = new List<string>();

    /// <summary>
    /// Change this through SetState so that the animation, the cursor and the vampire offset follow
    /// the new value.
    /// </summary>
    public CustomerState _state;

    /// <summary>
    /// Rebuilt from the active sprite's rect every frame by UpdateSprites.
    /// </summary>
    public Aabb2 _boundingBox = new Aabb2();

    public ZombieAwakeType _awakeType;

    /// <summary>
    /// Index used by the customer manager's lookups and stored in other zombies' target lists. The
    /// tutorial logic special-cases ids 0 and 1.
    /// </summary>
    public int _zombieId;

    // HYPNOTIC effect
    public float _hypnotic;

    /// <summary>
    /// _bill accumulates station money and _lastbill is the part already shown, so each popup shows
    /// only the new amount. _billbonus is the tip, and _chainbonus is added to the score at payout.
    /// </summary>
    public float _bill, _billbonus, _chainbonus, _lastbill;

    /// <summary>
    /// Hits still needed before a whack counts. ResetHitCount refills it from the "Stone Def"
    /// attribute, and HitZombie spends it.
    /// </summary>
    public int _hitCounter;

    public AnimatedSprite _animationWhack, _animationBurn;

    /// <summary>
    /// Counted in UpdateLeave on the frame an exterior zombie crosses the entrance line.
    /// </summary>
    public int _timesRunaway;

    /// <summary>
    /// Customer-manager id of the zombie being attacked or woken; -1 means none.
    /// </summary>
    public int _targetZombie;

    public HealthBar _healthBar;

    /// <summary>
    /// Reset to NORMAL on every SetState, then raised to DRAG or WHACK for the states that allow
    /// it.
    /// </summary>
    public CursorType _cursorState;

    public Text _text;
    #endregion

    #region Private variables
    /// <summary>
    /// Group object of the starting animation; the constructor deactivates it, and
    /// ActiveThisCustomer or GraveDigActivate reactivate it.
    /// </summary>
    private GameObject _customerCurrentGameObject;
    /// <summary>
    /// Animation currently shown; PlayAnimation and UpdateCurrentAnimation replace it and copy it
    /// into _entity._as.
    /// </summary>
    private AnimatedSprite _as;
    /// <summary>
    /// Animation name to sprite. Names containing "right" are stored as null, because PlayAnimation
    /// shows right-facing timelines by flipping the left ones.
    /// </summary>
    private Dictionary<string, AnimatedSprite> _animationDictionary = new Dictionary<string, AnimatedSprite>();

    /// <summary>
    /// Thought bubble, created lazily by UpdateCurrentQueue or SetRivalIcon; most methods check it
    /// for null first.
    /// </summary>
    private Sprite _bubble;

    /// <summary>
    /// Ordered station visits for this zombie. _currentQueueIndex points into it, and _currentQueue
    /// is the entry being worked on, or null once the list is exhausted.
    /// </summary>
    private List<MoveQueue> _movementQueue;
    private MoveQueue _currentQueue;
    private int _currentQueueIndex;

    /// <summary>
    /// Timeline last played by UpdateCurrentAnimation, used to skip replaying the same timeline on
    /// the same sprite.
    /// </summary>
    private string _lastAnimation = string.Empty;

    /// <summary>
    /// True from StationActivityStart until TaskCompleted; AllowHold refuses pickup while it is
    /// set.
    /// </summary>
    private bool _activity;

    /// <summary>
    /// Recomputed on every DecrementPatienceLevel; in interior levels it is false while the zzz
    /// overlay is visible.
    /// </summary>
    private bool allowPatienceDecrement = true;
    /// <summary>
    /// Seconds until GoToTarget recomputes the path to a moving target.
    /// </summary>
    private float _chaseTimer;
    /// <summary>
    /// Current and starting star counts. The decrement path clamps the level at 0 and the increment
    /// path clamps it at MaxPatience.
    /// </summary>
    private int _patienceLevel, _patienceLevelDefault;
    /// <summary>
    /// Seconds until the next star is lost; ResetPatienceTimer refills it after each loss.
    /// </summary>
    private float _patienceTimer;
    /// <summary>
    /// Offset set when the zombie is placed on a casket in AttachedToStation.
    /// </summary>
    private Vector2 _patienceOffset;
    /// <summary>
    /// Seconds of random walking left before the zombie heads for the exit.
    /// </summary>
    private float _walkTimer;

    // Detail ID from xml QDS
    private int _detailsID;

    // allow animation change or not
    private bool _prevAnimationProcessing;

    // attack animations
    private List<string> _attackAnimations = new List<string>();

    // walk loop animation
    private List<string> _walkAnimations = new List<string>();
    /// <summary>
    /// Walk direction whose animation is playing. WALK_NONE forces the next non-stop direction to
    /// replay the walk animation.
    /// </summary>
    private walkAnim _lastwalk;
    /// <summary>
    /// Probability that a finished station counts as messed up. The value -1 forces one messed
    /// result and is then replaced by 0.
    /// </summary>
    private float _messingChance;
    /// <summary>
    /// Patience countdown restored when an increment caps the level at MaxPatience.
    /// </summary>
    private float _patienceRateDefault;
    /// <summary>
    /// Ids this zombie has already chosen as targets; SetZombieAttackTarget ranks them after
    /// untargeted zombies.
    /// </summary>
    private List<int> _targetedZombieList = new List<int>();
    /// <summary>
    /// Name passed to the last UpdateCurrentAnimation; UpdateHaloPosition shifts the halo when it
    /// is "casket".
    /// </summary>
    private string _activeAnimationName = string.Empty;
    /// <summary>
    /// Seconds until the next wake-up hit on the target zombie in UpdateWakingZombie.
    /// </summary>
    private float _targetTimer;
    /// <summary>
    /// Processing sound started in StationActivityStart and stopped in TaskCompleted.
    /// </summary>
    public string _sound = string.Empty;

    // tipRate
    private float _tipRate;

    // halo
    public SpriteHalo halo;       // star halo around the zombie

    /// <summary>
    /// Details index of the rival, read by SetRivalIcon; -1 until then.
    /// </summary>
    public int _rivalID = -1;


    // Bouncy
    public bool _allowHit = true;

    // Interpolation text
    public List<InterpolationText> _textList = new List<InterpolationText>();

    /// <summary>
    /// Sprite centre recorded when the zombie is whacked, woken or starts a stone-defence rise.
    /// </summary>
    public Vector2 _positionAfterWhacked;

    /// <summary>
    /// Vertical lift applied to the bubble and halo; the constructor sets it to nonzero only for id
    /// 7.
    /// </summary>
    private float _haloOffset;

    /// <summary>
    /// Horizontal halo shift; the constructor sets it to nonzero only for id 7.
    /// </summary>
    private float _haloXOffset;

    /// <summary>
    /// While set, UpdatePatience and DecrementPatienceLevel (outside minigames) cannot take stars.
    /// UpdatePatienceSprite clears it once the level is below maximum.
    /// </summary>
    private bool _sleepyState;

    // For zzzz animation
    private AnimatedSprite _zzzAnimation;

    // For Zombieescape when running away
    private AnimatedSprite _escapeAnim;

    // For dust animation
    DustParticle _dustParticles;

    // For zombies dropped successfully
    public Text _moneyText, _chainBonusText;

    // For combo text
    private Text _comboText;

    /// <summary>
    /// Offset added in WakeUpZombie after a grave rise in the whack scene; WakeFromGrave changes x
    /// to -60.
    /// </summary>
    private Vector2 _offsetAfterRise = new Vector2(-50f, -5f);

    // Customer randomization
    public List<Station> _stationProcessedRevivalUpgrades = new List<Station>();
    /// <summary>
    /// Station lists exposed to callers, which record stations that already applied their upgrades
    /// to this zombie.
    /// </summary>
    public List<Station> _stationProcessedPatienceUpgrades = new List<Station>();
    /// <summary>
    /// Prefix of the casket timeline ("dress-frame"). It also decides whether the sprite is made
    /// visible before or after Play in UpdateCurrentAnimation.
    /// </summary>
    public int _dressCode = 1;
    /// <summary>
    /// States in which UpdateMovementAnimation picks walk animations from the entity's direction.
    /// </summary>
    List<CustomerState> _statesWalking = new List<CustomerState>();

    // Initialization
    private bool _initialize = false;
    /// <summary>
    /// Direction recorded each walking frame; the digging-scene attack uses it to choose an entry
    /// of _attackMap.
    /// </summary>
    private eDirection _lastDirection;
    /// <summary>
    /// Direction to attack timeline, filled in the constructor.
    /// </summary>
    private Dictionary<eDirection, string> _attackMap = new Dictionary<eDirection, string>();

    #endregion

    #region Constructor

    /// <summary>
    /// Customer constructor
    /// </summary>
    /// <param name="name"></param>
    /// <param name="filename"></param>
    /// <param name="queues"></param>
    /// <param name="id"></param>
    public Customer(string name, string filename, List<MoveQueue> queues, int id) {
        // The starting animation key depends on the level type: "statea" indoors, "rise" outdoors.
        // Both keys are loaded below.
        var startCustomerAnimation = Singleton.GetInstance()._Interior ? "statea" : "rise";
        // Effect file played by PlayWhackEffect, which also differs between interior and exterior
        // levels.
        var bubbleWhackAnimation = Singleton.GetInstance()._Interior ? "anim_zombie attack" : "anim_whack";

        _detailsID = id;
        // Attributes come from the details-table row for this id; ResetHitCount at the end of the
        // constructor also reads that row.
        var details = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);
        _messingChance = details.GetAttributes("Chance of Messing Up");
        _tipRate = details.GetAttributes("Tip Rate");

        // Awake behaviour: interior levels read it from the table, digging scenes always attack,
        // and every other exterior scene escapes.
        if (Singleton.GetInstance()._Interior)
            _awakeType = (ZombieAwakeType)(int)details.GetAttributes("Awake Type");
        else if (Singleton.GetInstance()._sceneType == sceneType.DIGGING_A || Singleton.GetInstance()._sceneType == sceneType.DIGGING_B) {
            _awakeType = ZombieAwakeType.AWAKE_ATTACK;
        }
        else {
            _awakeType = ZombieAwakeType.AWAKE_ESCAPE;
        }

        // WALKING_TO_TARGET is listed twice; List.Contains gives the same answer with one entry or
        // two.
        _statesWalking.Add(CustomerState.WALKING);
        _statesWalking.Add(CustomerState.WALKING_TO_TARGET);
        _statesWalking.Add(CustomerState.WALKING_TO_TARGET);
        _statesWalking.Add(CustomerState.LEAVING);

        // Attack and walk timeline names are ordered left, right, back, front.
        // UpdateMovementAnimation indexes _walkAnimations by that order.
        _attackAnimations.Add("attack_left");
        _attackAnimations.Add("attack_right");
        _attackAnimations.Add("attack_back");
        _attackAnimations.Add("attack_front");

        _walkAnimations.Add("walk_left");
        _walkAnimations.Add("walk_right");
        _walkAnimations.Add("walk_back");
        _walkAnimations.Add("walk_front");

        // Every sprite below is parented under this group, named after the customer.
        _customerAnimations = new GameObject();
        _customerAnimations.name = "Group Customer " + name;

        _customerAnimationsName.Add("statea");
        _customerAnimationsName.Add("walk_attack");

        _customerAnimationsName.Add("casket");
        _customerAnimationsName.Add("hit");
        _customerAnimationsName.Add("dazed");

        // Ids 4, 7 and 8 (IsSpecial) do not load a "stateb" folder.
        if (!IsSpecial())
        _customerAnimationsName.Add("stateb");

        // The last folder is "casket_drag" indoors and "rise" outdoors, which matches the start
        // key chosen at the top.
        _customerAnimationsName.Add(Singleton.GetInstance()._Interior ? "casket_drag" : "rise");

        _attackMap.Add(eDirection.LEFT, "attack_left");
        _attackMap.Add(eDirection.RIGHT, "attack_right");
        _attackMap.Add(eDirection.UP, "attack_back");
        _attackMap.Add(eDirection.DOWN, "attack_front");
        // The zzz and escape overlays sit one layer above the halo and start hidden.
        _zzzAnimation = new AnimatedSprite("zzzState", "Images/Effects/anim_zzz", _customerAnimations);
        _zzzAnimation.SetZPosition(ConsVariable.Halolayer + 1);
        _zzzAnimation.SetVisible(false);

        _escapeAnim = new AnimatedSprite("animEscape", "Images/Effects/anim_zombie escape", _customerAnimations);
        _escapeAnim.SetZPosition(ConsVariable.Halolayer + 1);
        _escapeAnim.SetVisible(false);

        // Loads one AnimatedSprite per name from "Images/Zombies/<filename>/<name>". Each is
        // anchored at its bottom, given a sprite base and hidden until it is chosen.
        for (var i = 0; i < _customerAnimationsName.Count; i++) {
            if (_customerAnimationsName[i].Contains("right")) {
                _animationDictionary.Add(_customerAnimationsName[i], null);
                continue;
            }

            var anim = new AnimatedSprite(filename, "Images/Zombies/" + filename + "/" + _customerAnimationsName[i], _customerAnimations);

            anim.SetBottomPosition(1024f, 768f, false);
            anim.GetSprite(0)._spriteBase = 0.05f;
            anim.SetVisible(false);
            _animationDictionary.Add(_customerAnimationsName[i], anim);
        }


        // The start animation becomes both the active sprite and the source of the group that is
        // toggled active and inactive.
        _as = _animationDictionary[startCustomerAnimation];
        _customerCurrentGameObject = _as.GetAnimationGroup();

        // Speed falls back to 100 when the details row is missing.
        float speed = 100;
        if (details != null) {
            speed = details.GetAttributes("Speed");
        }
        
        // The moving entity wraps the active sprite and gets a shadow under the group, hidden
        // until the zombie walks.
        _entity = new MoveableEntity(_as, speed, 1);
        _entity.customer = true;
        _entity.SetPosition(1024f, 0f);
        _entity.CreateShadow(_customerAnimations, true, 5, -15, -1);
        _entity.HideShadow();
        // The whole animation group stays inactive until ActiveThisCustomer or GraveDigActivate
        // switches it on.
        _customerCurrentGameObject.SetActiveRecursively(false);

        _movementQueue = queues;
        _currentQueueIndex = 0;
        // Interior zombies wait INACTIVE for a seat; exterior zombies begin in a grave.
        _state = Singleton.GetInstance()._Interior ? CustomerState.INACTIVE : CustomerState.ATGRAVE;

        // This runs before the halo exists, so the star update inside SetupPatience is skipped.
        // ActivateFromSeat shows the star later.
        SetupPatience(name);

        _walkTimer = ConsVariable.WalkTime;

        // The initial bounding box spans the sprite's full width and half its height. For example,
        // rect x 100, y 200, w 80, h 120 gives a box from (100,200) to (180,260).
        var p = default(Vector2);
        var r = default(Vector2);
        var s = _as.GetSprite(0).GetRect();
        p.x = s.x;
        p.y = s.y;
        r.x = (s.x + s.width);
        r.y = (s.y + s.height / 2);

        _boundingBox.AddToContain(p);
        _boundingBox.AddToContain(r);

        // The debug rectangle converts the box to screen space by flipping y: top = SCREEN_HEIGHT
        // − (minY + sizeY).
        if (ConsVariable.showDebug) {
            _boundingBox._boundingDebug = new Sprite();
            _boundingBox._boundingDebug.InitSprite("bounding debug", "Images/DebugAssets/Bounding", null);
            _boundingBox._boundingDebug.SetColor(
                Utils.changeColor(_boundingBox._boundingDebug.GetColor(), 0f, 0f, 1, 0.7f)
            );

            // For debug
            _boundingBox._boundingDebug.SetZPosition((float)ConsVariable.DebugAabbZ);
            _boundingBox._boundingDebug.SetPosition((float)((int)_boundingBox.GetMinimum().x),
                ((int)ConsVariable.SCREEN_HEIGHT - ((int)_boundingBox.GetMinimum().y + (int)_boundingBox.GetSize().y)),
                (float)((int)_boundingBox.GetSize().x),
                (float)((int)_boundingBox.GetSize().y));
            Singleton.GetInstance()._debugGameObjects.Add(_boundingBox._boundingDebug.GetGameObject());

            // added to customer group
            _boundingBox._boundingDebug.GetGameObject().transform.parent = _customerAnimations.transform;
        }

        // Whack effect shown by PlayWhackEffect and PlayWhackEffectGrave, drawn on the effects
        // layer.
        _animationWhack = new AnimatedSprite("whackz", "Images/Effects/" + bubbleWhackAnimation, _customerAnimations);
        _animationWhack.SetZPosition(ConsVariable.EffectsLayer);
        _animationWhack.SetVisible(false);

        // Clears chase and target state; -1 is the "no target zombie" value.
        _chaseTimer = 0;
        _targetZombie = -1;
        _targetedZombieList.Clear();
        _targetTimer = 0;
        _hitCounter = 0;

        // Animation Interior only
        if (Singleton.GetInstance()._Interior) {
            // Setup Halo
            halo = _customerAnimations.AddComponent<SpriteHalo>();
            halo.Initialize(_customerAnimations);
            halo.ShowStar(0);
            halo.SetHaloVisible(false);
            
            // Interior zombies are parked at x 500, 50 past SCREEN_HEIGHT, until
            // AttachZombieToSeat moves them.
            _entity.SetPosition(500, ConsVariable.SCREEN_HEIGHT + 50);
        }
        #region dialogs
        _moneyText = new Text();
        _chainBonusText = new Text();
        _comboText = new Text();

        // With effects on, the texts get outlines and two-colour fills; otherwise plain text with
        // a single fill colour.
        if (Singleton.GetInstance()._useEffects) {
            _moneyText.TextWithOutline("+0", _customerAnimations, "FontChizz28", TextWrapMode.NONE, 100, 2f);
            _chainBonusText.TextWithOutline(string.Empty, _customerAnimations, "FontChizz28", TextWrapMode.NONE, 100, 2f);
            _chainBonusText.SetColor(ConsVariable.greenfill, ConsVariable.greenline);

            _comboText.TextWithOutline(string.Empty, _customerAnimations, "FontChizz28", TextWrapMode.NONE, 100, 2f);
            _comboText.SetColor(ConsVariable.combofill, ConsVariable.comboline);
        }
        else {
            _moneyText.NormalText("+0", _customerAnimations, "FontChizz30", TextWrapMode.NONE, 100);
            _chainBonusText.NormalText(string.Empty, _customerAnimations, "FontChizz30", TextWrapMode.NONE, 100);
            _chainBonusText.SetColor(ConsVariable.greenfill);

            _comboText.NormalText(string.Empty, _customerAnimations, "FontChizz30", TextWrapMode.NONE, 100);
            _comboText.SetColor(ConsVariable.combofill);
        }

        // All three popups start at the sprite's bottom position; the chain and combo texts sit 50
        // to the right. UpdateCurrentQueue and ShowMoneyText move them again before showing them.
        var moneyPos = _as.GetBottomPosition(false);
        _moneyText.SetPosition(moneyPos.x, moneyPos.y, ConsVariable.ZombieBubble);
        _chainBonusText.SetPosition(moneyPos.x + 50, moneyPos.y, ConsVariable.ZombieBubble);
        _comboText.SetPosition(moneyPos.x + 50, moneyPos.y, ConsVariable.ZombieBubble);
        #endregion

        // Fills _hitCounter from the "Stone Def" attribute.
        ResetHitCount();

        _timesRunaway = 0;

        _lastwalk = walkAnim.WALK_NONE;

        // play outside level rising animation
        if (!Singleton.GetInstance()._Interior) {
            _as.Play(true, 0.06f, "rise5_grave", 0, false);
            _as.SetVisible(false);
            _as.SetVisible(false);
        }

        // The health bar gets its own child object under the group so it moves and is destroyed
        // with the zombie.
        var v = new GameObject();
        v.name = "healthbar";
        v.transform.parent = _customerAnimations.transform;
        _healthBar = new HealthBar();
        _healthBar.Initialize(v, true);

        // Id 7 shifts its halo and bubble: 8 px right and 15 px extra lift.
        if (_detailsID == 7) {
            _haloXOffset = 8f;
            _haloOffset = 15f;
        }
    }
    #endregion

    /// <summary>
    /// True for ids 4, 7 and 8. The constructor skips their "stateb" folder when this is true.
    /// </summary>
    public bool IsSpecial() {
        return _detailsID == 4 ||
               _detailsID == 7 ||
               _detailsID == 8;
    }

    public int GetIdInQDS() {
        return _detailsID;
    }

    /// <summary>
    /// Runs every frame from UpdateMovements and UpdateArrangementGame. It rebuilds the bounding
    /// box from only the bottom tenth of the sprite rect: a rect at y 200 with height 120 gives y
    /// from 200 to 212.
    /// </summary>
    public void UpdateSprites() {
        var currentSprite = _as.GetSprite(0);
        Vector2 newMin, newMax;

        //Update bounding box
        var r = _as.GetSprite(0).GetRect();
        newMin.x = r.x;
        newMin.y = r.y;
        newMax.x = (r.x + r.width);
        newMax.y = (r.y + (r.height / 10));

        _boundingBox.Empty();
        _boundingBox.AddToContain(newMin);
        _boundingBox.AddToContain(newMax);

        // Keeps the debug rectangle on the box, with y flipped to screen space the same way as in
        // the constructor.
        if (ConsVariable.showDebug) {
            _boundingBox._boundingDebug.SetPosition(((int)_boundingBox.GetMinimum().x),
                ((int)ConsVariable.SCREEN_HEIGHT - ((int)_boundingBox.GetMinimum().y + (int)_boundingBox.GetSize().y)),
                ((int)_boundingBox.GetSize().x),
                ((int)_boundingBox.GetSize().y));
        }
    }


    #region Start and End of state/animation functions
    /// <summary>
    /// When zombie wake's up from the casket
    /// </summary>
    public void ActiveThisCustomer() {
        // Seats the zombie first, so _atStation is set before the queue and bubble logic below
        // run.
        AttachZombieToSeat();

        _customerCurrentGameObject.SetActiveRecursively(true);

        if (Singleton.GetInstance()._Interior) {
            // Interior zombies freeze on frame 0 until they are activated from the seat; exterior
            // ones go back to ATGRAVE.
            _as.DisplayFrame(0);
        }
        else {
            SetState(CustomerState.ATGRAVE);
        }

        // Restarts the movement queue from its first entry. UpdateCurrentQueue does nothing
        // outside interior levels.
        _currentQueueIndex = 0;
        if (_movementQueue.Count == 0) Debug.LogError("ZERO QUEUE!!!");
        UpdateCurrentQueue();

        HideBubble();

        // Set healthbar visible to false since zombie just woke up
        if (_healthBar != null)
            _healthBar.SetVisible(false);
    }

    /// <summary>
    /// Plays animation
    /// </summary>
    /// <param name="name"></param>
    /// <param name="animname"></param>
    /// <param name="loop"></param>
    /// <param name="forceAnimation"></param>
    public void PlayAnimation(string name, string animname = "main", bool loop = true, bool forceAnimation = false) {
        // Unless forced, the call is ignored when the name is unknown or that sprite is already
        // active. A forced call therefore replays the timeline even on the same sprite.
        if (!forceAnimation &&
            (!_animationDictionary.ContainsKey(name) ||
            (object)_as == (object)_animationDictionary[name])) return;

        // Position and depth are captured before the swap, because the new sprite has its own
        // transform. Walking zombies recompute depth from their screen position instead.
        var position = _entity.GetPosition();
        var layerPosition = _as.GetSprite(0).GetZPosition();

        if (IsWalking()) {
            layerPosition = _as.GetSprite(0).AdjustLayering();
        }
        var resetAnimPos = true;

        if (resetAnimPos) {
            _as.SetVisible(false);
        }

        // Right-facing timelines are played as the left timeline on a flipped sprite. For example,
        // "walk_right" becomes "walk_left" with the sprites flipped, while any other name unflips
        // a sprite left flipped earlier.
        if (animname.Contains("right")) {
            var splitStr = animname.Split('_');
            var newanimname = splitStr[0] + "_left";

            animname = newanimname;
            _as = _animationDictionary[name];

            if (!_as.GetSprite(0).GetFlipped()) {
                _as.FlipSprites();
            }
        }
        else {
            _as = _animationDictionary[name];

            if (_as.GetSprite(0).GetFlipped()) {
                _as.FlipSprites();
            }
        }

        // The new timeline always plays at 0.06 s per frame. The entity then adopts the new sprite
        // and is put back at the captured position.
        _as.Play(loop, 0.06f, animname);
        _as.SetVisible(true);
        _as._animatedSprite3D.SetZPosition(layerPosition);
        _entity._as = _as;

        _entity.SetPosition(position.x, position.y);
    }

    /// <summary>
    /// Updates the state and animation playback
    /// </summary>
    /// <param name="name"></param>
    public void UpdateCurrentAnimation(string name) {
        // Unknown names are ignored.
        if (!_animationDictionary.ContainsKey(name)) return;

        var prefixAnimFilename = string.Empty;

        //state of patience level switch stament
        var frame = 0;

        // Maps the patience level to a timeline prefix and a casket frame: 1 → "alive"/3, 2 →
        // "halfdead"/2, 5 → no prefix/4, and any other value → "dead"/1.
        switch (_patienceLevel) {
            case 5:
                frame = 4;
                break;
            case 1:
                prefixAnimFilename = "alive";
                frame = 3;
                break;
            case 2:
                prefixAnimFilename = "halfdead";
                frame = 2;
                break;
            default:
                prefixAnimFilename = "dead";
                frame = 1;
                break;
        }

        var newas = _animationDictionary[name];
        // Falls back to the "main" timeline when the sprite has no timeline with that prefix.
        prefixAnimFilename = newas._animatedSprite3D.TimelineExist(prefixAnimFilename) ? prefixAnimFilename : "main";

        // Casket sprites use "<dressCode>-<frame>" instead, so dress code 1 at level 2 plays
        // timeline "1-2".
        if (name.Contains("casket")) {
            prefixAnimFilename = _dressCode + "-" + frame;
        }

        // Fix for dragged zombies
        if (_entity._as == newas && prefixAnimFilename == _lastAnimation) return;

        _activeAnimationName = name;

        var lastposition = _entity.GetPosition();
        // The previous sprite's local z is carried over to the new sprite with its sign flipped,
        // so the zombie keeps its depth.
        var prevLayerPos = _as.GetSprite(0).GetGameObject().transform.localPosition;
        _as.SetVisible(false);
        _as = newas;

        _as.SetZPosition(prevLayerPos.z * -1);

        // With dress code 1 the sprite is shown before Play; with any other code it is shown after
        // Play.
        if (_dressCode == 1)
            _as.SetVisible(true);

        _lastAnimation = prefixAnimFilename;

        _as.Play(true, .15f, prefixAnimFilename);

        if (_dressCode != 1)
            _as.SetVisible(true);

        // The entity adopts the new sprite and returns to its old position. Idle interior zombies
        // are then snapped back onto their station.
        _entity._as = _as;
        _entity.SetPosition(lastposition.x, lastposition.y);

        CheckRepositioning();
    }

    /// <summary>
    /// Dragging uses the "casket_drag" sprite indoors and the statea/"state4" timeline outdoors.
    /// </summary>
    public void UpdateDragAnimation() {
        if (Singleton.GetInstance()._Interior) {
            var name = "casket_drag";
            UpdateCurrentAnimation(name);
        }
        else {
            PlayAnimation("statea", "state4");
        }
    }

    /// <summary>
    /// Coz the interior misplaces the zombie animation if the station didn't took place
    /// </summary>
    public void CheckRepositioning() {
        // Only idle zombies in an interior level that sit on a non-casket station are re-centred;
        // all other cases are left as they are.
        if (_atStation == null)
            return;

        if (_atStation._type == stationType.STATION_CASKET)
            return;

        if (Singleton.GetInstance()._Interior && _state == CustomerState.IDLE) {
            RepositionOnStation();
        }
    }

    /// <summary>
    /// Plays animation based on station type
    /// </summary>
    /// <param name="st"></param>
    /// <param name="processing"></param>
    public void UpdateStationAnimation(Station st, bool processing = false) {
        // Returns without change for a null station, for a grave whose grave state is not 0, and
        // for caskets.
        if (st == null) {
            Debug.Log("NULL station in UpdateStationAnimation");
            return;
        }

        if (st._type == stationType.STATION_GRAVE && st._graveState != 0) {    // skip playing animations if not in desired state, if its station
            return;
        }

        if (st.IsCasket()) {
            return;
        }

        var a = "statea";
        var b = "state4";
        var stationOffset = 0f;

        //switch state of patience level. if 0, dead. if 1, alive and if 2, tired
        switch (_patienceLevel) {
            case 5:
                b = "state4";
                break;
            case 1:
                b = "state3";
                break;
            case 2:    // Tired state
                b = "state2";
                break;
            default:
                b = "state1";
                break;
        }

        // The restart is forced while processing, on the call right after processing, and always
        // on seats. Otherwise PlayAnimation would keep a timeline that is already playing.
        var forceAnimRestart = processing || _prevAnimationProcessing || st._type == stationType.STATION_SEAT;
        PlayAnimation(a, b, true, forceAnimRestart);

        // Seats place the zombie at the seat rect plus the positioning manager's offset, converted
        // to screen y with 50 added. Other stations use the sprite's bounding-box centre, with the
        // offset's y subtracted.
        var nextLocation = st.GetStationSprite().GetBoundingBox().GetCenter();

        Vector2 v = Singleton.GetInstance()._positioningManager.GetOffset(this, st);

        if (st._type == stationType.STATION_SEAT) {
            nextLocation = st._entityRect.GetPosition() + v;
            nextLocation.y = ConsVariable.SCREEN_HEIGHT - nextLocation.y + 50;
        }
        else {
            nextLocation.x += v.x;
            nextLocation.y -= v.y;
        }

        // Depth comes from the station's z start plus its zombie z, and the processing flag is
        // remembered so that the next call also forces a restart.
        SetPositionPixelInset(nextLocation.x, nextLocation.y + stationOffset, true);

        PositionZombieZAtStation(st._zStart + st._zombieZ);

        _prevAnimationProcessing = processing;
    }

    /// <summary>
    /// Use this for the idle animation and force is set to true when it arrives on the target station
    /// </summary>
    /// <param name="force"></param>
    public void PlayIdleAnimation(bool force = false) {
        // Same level-to-timeline mapping as UpdateStationAnimation, but without moving the zombie.
        // "force" restarts the timeline even if it is already playing.
        var a = "statea";
        var b = "state4";

        //switch state of patience level. if 0, dead. if 1, alive and if 2, tired
        switch (_patienceLevel) {
            case 5:
                b = "state4";
                break;
            case 1:
                b = "state3";
                break;
            case 2: // Tired state
                b = "state2";
                break;
            default:
                b = "state1";
                break;
        }

        PlayAnimation(a, b, true, force);
    }
    #endregion
    #region Collision detection

    /// <summary>
    /// Hit test based on the sprite inset size
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public bool HitTest(float x, float y) {
        // Hit test on the active sprite only, so a hidden or swapped sprite changes what can be
        // clicked.
        return _as.HitTest(x, y);
    }

    /// <summary>
    /// Returns true from the HitTest(), otherwise false
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public Customer HitTestZombie(float x, float y) {
        // Returns this customer only when it may be picked up and the point hits its sprite;
        // otherwise null.
        var zombie = (Customer)null;
        if (AllowHold()) {
            zombie = _as.HitTest(x, y) ? this : null;
        }
        else zombie = null;

        return zombie;
    }
    #endregion

    #region Animation
    /// <summary>
    /// Checks "IDLE" and "WAKINGUP" state
    /// </summary>
    /// <returns></returns>
    public bool AllowHold() {
        // Pickup is refused while a station task runs, while inactive, waking up or entering, and
        // while the zombie already sits on the station its current queue entry asks for.
        if (_activity) return false;
        if (_state == CustomerState.INACTIVE || _state == CustomerState.WAKINGUP || _state == CustomerState.ENTERING) return false;
        if (_atStation != null && GetCurrentQueue() != null) {
            if (_atStation._StationIndexInQDS == GetCurrentQueue()._station) {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region Getter
    /// <summary>
    /// Returns the animatedsprite
    /// </summary>
    /// <returns></returns>
    public AnimatedSprite GetAnimatedSprite() {
        return _as;
    }

    /// <summary>
    /// Returns null both for unknown names and for the "right" names stored as null.
    /// </summary>
    public AnimatedSprite GetInDictionaryAnimatedSprite(string name) {
        var sprite = (AnimatedSprite)null;
        if (_animationDictionary.ContainsKey(name)) {
            sprite = _animationDictionary[name];
        }

        return sprite;
    }

    /// <summary>
    /// Sets the entity position from a pixel inset position
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="center"></param>
    public void SetPositionPixelInset(float x, float y, bool center = false) {
        // Converts a top-left screen y into entity space and lifts it by half the sprite's
        // pixel-inset height. With SCREEN_HEIGHT 768, y 300 and an inset height of 120, the entity
        // goes to y 468 + 60 = 528.
        var yz = ConsVariable.SCREEN_HEIGHT - y;
        yz += (_entity._as.GetSprite(0).GetPixelInset()).height / 2;

        _entity.SetPosition(x, yz);

        // Overlays that follow the entity are moved in the same call. The zzz sits at +40, −80,
        // and the bubble, halo and health bar recompute their own offsets.
        _zzzAnimation.SetPosition(x + 40, yz - 80, false);
        moveBubble();
        UpdateHaloPosition();
        UpdateHealthBar();
    }

    public MoveQueue GetCurrentQueue() {
        return _currentQueue;
    }
    #endregion


    #region Customer Tasks
    /// <summary>
    /// Starts a timed station task. A countdown object under the group calls TaskCompleted on this
    /// customer after ptimer seconds, and until then _activity blocks pickup.
    /// </summary>
    public void StationActivityStart(float ptimer) {
        _activity = true;
        var activityTimer = new GameObject();
        activityTimer.name = "timer activity";
        activityTimer.transform.parent = _customerAnimations.transform;
        var activityCountdown = activityTimer.AddComponent<Countdowntimer>();
        activityCountdown.Initialize(ptimer,
            "TaskCompleted",
            activityTimer,
            this);
        activityCountdown.StartTimer();
        // PROCESSING forces the station animation to restart. The sprite is then paused on its
        // first frame while the timer runs, and TaskCompleted unpauses it.
        SetState(CustomerState.PROCESSING);

        HideBubble();
        _entity._as.Pause();

        //play corresponding station sound
        if (_currentQueue._type == 0) {
            if (_atStation != null) {
                _sound = "casketstationprocess";

                if (_atStation._type == stationType.STATION_FORMALIN) {
                    _sound = "preservingstationprocess";
                }
                else if (_atStation._type == stationType.STATION_MAKEUP) {
                    _sound = "makeupstationprocess";
                }
                else if (_atStation._type == stationType.STATION_DRESS) {
                    _sound = "clothingstationprocess";
                }
                else if (_atStation._type == stationType.STATION_BONE) {
                    _sound = "looseningstationprocess";
                }
                else if (_atStation._type == stationType.STATION_MAKEUP) {
                    _sound = "fixfacestationprocess";
                }
                else if (_atStation._type == stationType.STATION_PICTURE) {
                    _sound = "photoprocess";
                }

                Singleton.GetInstance()._soundManagerGameobject.PlaySFX(_sound, false);
            }
        }
    }

    /// <summary>
    /// Called by the countdown from StationActivityStart or by the minigame background's callback.
    /// It unpauses the sprite and grants extra patience time of DelayAfterProcessing.
    /// </summary>
    public void TaskCompleted() {
        _entity._as.UnPause();

        _patienceTimer += ConsVariable.DelayAfterProcessing;

        // IDLE is set before _activity is cleared, so SetState picks the station animation and
        // drag cursor while the zombie is still marked busy.
        SetState(CustomerState.IDLE);
        _activity = false;

        // The type is read from the entry just finished, before the index advances below.
        var type = (eStationType)GetCurrentQueue()._type;

        switch (type) {
            case eStationType.MICROGAME:
                // Microgame stations always credit the main character. Other stations credit it
                // only when no assistant runs that station or when there is no assistant manager.
                Singleton.GetInstance()._mainCharacter.UpdatePastStations(_atStation, this);
                break;
            default:
                if (_atStation != null) {
                    if (Singleton.GetInstance()._assistantManager != null) {
                        if (!Singleton.GetInstance()._assistantManager.HasAssistant(_atStation))
                            Singleton.GetInstance()._mainCharacter.UpdatePastStations(_atStation, this);
                    }
                    else {
                        Singleton.GetInstance()._mainCharacter.UpdatePastStations(_atStation, this);
                    }
                }
                else {
                    Debug.LogError("TaskCompleted() - NULL STATION - ");
                }
                break;
        }

        // Advancing the index lets UpdateCurrentQueue bill the finished station and pick the next
        // entry. Past the last entry it pays out instead, and _currentQueue becomes null, so no
        // bubble is shown.
        _currentQueueIndex++;
        UpdateCurrentQueue();
        if (_currentQueue != null)
            ShowBubble();


        // Unlock claw if level idx == 0 and zombie idx == 1
        if (Singleton.GetInstance()._tutorialLevel) {
            // In the tutorial the first zombie's completion at node 3 jumps the tutorial to node
            // 5.
            Singleton.GetInstance()._tutorialManager.SetEventAccept("CustomerTaskComplete");
            if (_zombieId == 0 && Singleton.GetInstance()._tutorialManager.GetNodeIdx() == 3) {
                Singleton.GetInstance()._tutorialManager.SetNode(5, true);
                Debug.Log("set node to 5");
            }
        }

        // Plays entrance and pickup cues for the next step, then stops this task's processing
        // sound if one was started.
        if (Singleton.GetInstance()._stationManager.CheckSeatsEntering()) {
            Singleton.GetInstance().PlaySFX("corpsentrance", false);
        }

        if (Singleton.GetInstance()._hook._state == HookState.IDLE || Singleton.GetInstance()._hook._state == HookState.LEAVING) {
            Singleton.GetInstance().PlaySFX("stretcherzombiepickup", true);
        }

        if (_sound != string.Empty) {
            Singleton.GetInstance().StopSFX(_sound);
        }
    }
    #endregion

    /// <summary>
    /// Needs both _bubble and _currentQueue to be set. Microgame entries show
    /// "microgame/&lt;station action&gt;" and plain entries show "lesson".
    /// </summary>
    public void AttachedToStation() {
        var bubbleFile = "Images/Bubble/";

        bubbleFile += (_currentQueue._type != 0 ? "microgame/" + Singleton.GetInstance()._qdsManager.GetStation(_currentQueue._station)._action : "lesson");

        _bubble.SetTexture(Singleton.GetInstance()._textureManager.GetTexture(bubbleFile));

        if (_atStation != null) {
            // On a casket only the bubble offset changes and the zombie is not re-centred. Other
            // stations set the interior depth and re-centre through RepositionOnStation.
            if (_atStation.IsCasket()) {
                _patienceOffset.x = 50f;
                _patienceOffset.y = -15f;
                moveBubble();
                return;
            }
            else {
                if (Singleton.GetInstance()._tutorialLevel && _atStation._type == stationType.STATION_BONE) {
                    Singleton.GetInstance()._tutorialManager.SetEventAccept("OnBoneFix");
                }

                if (Singleton.GetInstance()._Interior)
                    _entity._as.SetZPosition(_atStation._zombieZ);
            }
        }

        RepositionOnStation();
    }

    /// <summary>
    /// Repositions the zombie animation based on the stationsprite position
    /// </summary>
    /// <param name="offsetX"></param>
    /// <param name="offsetY"></param>
    public void RepositionOnStation(float offsetX = 0, float offsetY = 0) {
        // Re-centres the zombie on its station sprite's bounding-box centre plus an optional
        // offset; it does nothing when there is no station.
        if (_atStation == null) {
            Debug.Log("RepositionOnStation _atStation is null");
            return;
        }

        Vector2 newLoc = _atStation.GetStationSprite().GetBoundingBox().GetCenter();

        newLoc.x += offsetX;
        newLoc.y += offsetY;

        SetPositionPixelInset(newLoc.x, newLoc.y);
    }

    /// <summary>
    /// Places the bubble above the sprite's bounding-box centre: y = SCREEN_HEIGHT − centre.y − 70
    /// − halo offset, with an extra −30 x shift outdoors. The debug text goes to the raw centre.
    /// </summary>
    public void moveBubble() {
        var newLoc = _as.GetSprite(0).GetBoundingBox().GetCenter();

        if (_bubble != null) {
            var bubbleOffsetX = 0f;
            if (!Singleton.GetInstance()._Interior) {
                bubbleOffsetX = -30f;
            }

            _bubble.SetPosition(newLoc.x + bubbleOffsetX, ConsVariable.SCREEN_HEIGHT - newLoc.y - 70f - _haloOffset, true, false);

            // Arrangement scenes narrow the bubble's x scale to 0.079 each time it is moved.
            if (Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A ||
                Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B) {
                var scale = _bubble.GetGameObject().transform.localScale;
                scale.x = 0.079f;
                _bubble.GetGameObject().transform.localScale = scale;
            }
        }

        if (_text != null) {
            _text.SetPosition(newLoc.x, newLoc.y);

        }
    }

    /// <summary>
    /// Minigame message is triggered from here
    /// </summary>
    /// <param name="time"></param>
    /// <param name="willplay"></param>
    /// <param name="caller"></param>
    public void PlayMicrogame(float time, bool willplay = true, object caller = null) {
        // Only type 1 queue entries start a minigame. When the game cannot start yet, the main
        // character stores a callback "PlayMircoAfterMouseUp" with this customer, the time and a
        // true flag, and _queueMinigame marks it pending.
        if (_currentQueue._type == 1) {
            if (!willplay) {
                object[] parameters = new object[4];
                parameters[0] = this;
                parameters[1] = time;
                parameters[2] = true; // Even if mini-game pase, checker will be true
                parameters[3] = null;
                ((MainCharacter)caller).SetCallback((MainCharacter)caller, "PlayMircoAfterMouseUp", parameters);
                Singleton.GetInstance()._queueMinigame = true;
                return;
            }

            // Every active countdown is copied into the live list and paused, so other stations'
            // timers stop while the minigame runs.
            SetState(CustomerState.PROCESSING);
            foreach (Countdowntimer countdowntimer in Singleton.GetInstance()._countdowntimerList) {
                if (countdowntimer.IsActive()) {
                    Singleton.GetInstance()._countdowntimerListLive.Add(countdowntimer);
                }
            }

            foreach (Countdowntimer countdowntimer in Singleton.GetInstance()._countdowntimerListLive) {
                countdowntimer.Pause(true);
            }
            //play microgame based on type
            Singleton.GetInstance()._isMinigame = true;
            // The minigame background is added to the scene root and calls TaskCompleted when it
            // ends.
            var defbg = _customerCurrentGameObject.transform.root.gameObject.AddComponent<DefaultBG>();
            defbg.customer = this;

            CustomerDetails cd = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);
            // The queue level becomes 1-based and is clamped to at least 1: stored 0 becomes 1, 2
            // becomes 3, and −1 stays −1 before the clamp lifts it to 1.
            int level = GetCurrentQueue()._level;
            if (level != -1) {
                level++;
            }
            level = level >= 1 ? (level) : 1;
            defbg.Initialize(_atStation._mgType, cd, level);

            defbg.SetCallback(this, "TaskCompleted");
            defbg._timer = time;
            Singleton.GetInstance()._mainCharacter.ProcessRemoveTask();
            Singleton.GetInstance().StopSFX("corpsentrance");
            Singleton.GetInstance().StopSFX("stretcherzombiepickup");
        }
    }

    /// <summary>
    /// Use this to edit the messing chance of the station, invoke this function
    /// with the caller function of "DeactivatePotion"
    /// </summary>
    /// <param name="value"></param>
    public void SetMessingChance(float value) {
        _messingChance = value;
    }

    /// <summary>
    /// What happens next to the Zombie.
    /// </summary>
    private void UpdateCurrentQueue() {
        // Queue handling and billing apply only to interior levels.
        if (!Singleton.GetInstance()._Interior) return;

        if (_currentQueueIndex < _movementQueue.Count) {
            // Leaving a non-seat station rolls for a mess-up. A roll at or below the chance counts
            // as messed; for example, a chance of 0.25 messes roughly one station in four.
            if (_atStation != null && !_atStation.IsSeat()) {
                var roll = Random.Range(0f, 1f);

                var messed = roll <= _messingChance ? true : false;
                if (_messingChance == -1f) {
                    _messingChance = 0f;
                    messed = true;
                }

                _atStation.StationMessed(messed);

                var pos = _as.GetBottomPosition(false);

                // Each finished station adds MoneyPerStation to the bill. The popup shows only
                // _bill − _lastbill, so after two stations it shows one station's worth, not the
                // running total.
                _bill += ConsVariable.MoneyPerStation;

                _moneyText.SetPosition(pos.x + 25, ConsVariable.SCREEN_HEIGHT - pos.y + 130, ConsVariable.ZombieBillDisplay);

                // One InterpolationText component on the group is reused for every popup. It is
                // added and recorded in _textList only the first time.
                var interpolateText = _customerAnimations.GetComponent<InterpolationText>();

                if (interpolateText == null) {
                    interpolateText = _customerAnimations.AddComponent<InterpolationText>();
                    _textList.Add(interpolateText);
                }

                interpolateText.fadeOutAt = .8f;
                interpolateText.fadeOutAtTill = 1f;

                // Positions are converted to scaled GUI pixels, and the text rises 30 px over 2
                // seconds before fading from 0.8 to 1.
                pos.y = (ConsVariable.SCREEN_HEIGHT - pos.y + 130) * ConsVariable._ScaleY;
                pos.x = (pos.x + 30) * ConsVariable._ScaleX;

                var endPos = new Vector2();
                endPos.y = pos.y + 30;
                endPos.x = pos.x;

                _moneyText.GetGuiText().pixelOffset = pos;
                _moneyText.SetText(" $" + (_bill - _lastbill));

                if (!Singleton.GetInstance()._useEffects) {
                    _moneyText.SetColor(Color.green);
                    interpolateText.Initialize(pos, endPos, 2.0f, _moneyText.GetGuiText());
                }
                else {
                    _moneyText.SetColor(Color.green, ConsVariable.darkbrown);
                    interpolateText.Initialize(pos, endPos, 2.0f, _moneyText.GetAllGuiText());
                }

                _lastbill = _bill;
            }

            // Takes the next entry, shows the drag cursor and points the bubble at that station's
            // action image, creating the bubble on first use.
            _currentQueue = _movementQueue[_currentQueueIndex];
            _cursorState = CursorType.DRAG;

            //gets the target station to be maintained
            //displays bubble based on action
            if (_bubble == null) {
                _bubble = new Sprite();
                _bubble.InitSprite("thought bubble", "Images/Bubble/" + Singleton.GetInstance()._qdsManager.GetStation(_currentQueue._station)._action);
                _bubble.AddBoundingBoxBasedTexture();
                _bubble.SetZPosition(ConsVariable.ZombieBubble);
                _bubble.GetGameObject().transform.parent = _customerAnimations.transform;
            }
            else {
                _bubble.SetTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Bubble/" + Singleton.GetInstance()._qdsManager.GetStation(_currentQueue._station)._action));
            }

            moveBubble();
        }
        else {
            // Past the last entry the zombie is paid out. A full-patience finish counts toward the
            // "chaching" achievement.
            if (_patienceLevel == ConsVariable.MaxPatience) {
                Singleton.GetInstance()._achievementManager.IncrementAchievement("chaching");
            }

            _currentQueue = null;

            _bill += ConsVariable.MoneyPerStation;

            // The tip scales with the remaining patience: tip rate 20 at level 3 of 5 gives 12.
            _billbonus = (_tipRate * ((float)_patienceLevel / ConsVariable.MaxPatience));

            if (halo != null)
                halo.DeactivateHalo();
            _zzzAnimation.SetVisible(false);

            // With a chain bonus, effects on and a station, the station sparkles, and the payout
            // text waits 0.5 s on a countdown. Otherwise it is shown at once.
            if (_chainbonus > 0 && _atStation != null && Singleton.GetInstance()._useEffects) {
                _atStation.PlaySparkleAnimation(false);
                _atStation.PlayComboEffect();

                var counterTimer = new GameObject();
                counterTimer.name = "show money timer";
                counterTimer.transform.parent = _customerAnimations.transform;
                var counterTimerObj = counterTimer.AddComponent<Countdowntimer>();
                counterTimerObj.Initialize(.5f, "ShowMoneyText", counterTimer, this);
                counterTimerObj.StartTimer();
            }
            else
                ShowMoneyText();

            // Every loaded sprite is hidden; entries stored as null are skipped.
            foreach (AnimatedSprite anim in _animationDictionary.Values) {
                if (anim == null) continue;

                anim.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Adds this zombie's money to the level score, shows the payout popup and coin particles, and
    /// finally deactivates the zombie.
    /// </summary>
    public void ShowMoneyText() {
        // At full patience the bill is rebuilt from scratch as MoneyPerStation per queue entry,
        // plus the minigame cash for each type 1 entry, and the whole tip rate is paid. Any lower
        // level clears the level-wide all-perfect flag.
        if (_patienceLevel == ConsVariable.MaxPatience) {
            _bill = 0;
            _billbonus = (_tipRate);

            //assemble customer bill
            foreach (MoveQueue mq in _movementQueue) {
                _bill += ConsVariable.MoneyPerStation;
                if (mq._type == 1) {
                    _bill += Singleton.GetInstance()._minigameManager.GetCash((eMinigamesType)mq._station);
                }
            }
        }
        else {
            //Turn off achievement for this round
            Singleton.GetInstance()._customerManager._allPerfect = false;
        }

        // The score receives bill, tip and chain bonus, while the popup shows only bill plus tip.
        Singleton.GetInstance()._currentLevel._score += _bill + _billbonus + _chainbonus;

        Singleton.GetInstance()._uiManager.UpdateMoneyText();

        var pos = _as.GetBottomPosition(false);

        pos.x += 25f;
        pos.y = (ConsVariable.SCREEN_HEIGHT - pos.y + 130);

        _moneyText.SetPosition(pos.x, pos.y, ConsVariable.ZombieBillDisplay);

        _moneyText.SetText("  $" + (_bill + _billbonus));

        if (!Singleton.GetInstance()._useEffects) {
            _moneyText.SetColor(ConsVariable.yellowfill);
        }
        else {
            _moneyText.SetColor(ConsVariable.yellowfill, ConsVariable.yellowline);
        }

        // Reuses the group's InterpolationText component, creating it only when missing, as
        // UpdateCurrentQueue does.
        var interpolateText = _customerAnimations.GetComponent<InterpolationText>();

        if (interpolateText == null) {
            interpolateText = _customerAnimations.AddComponent<InterpolationText>();
            _textList.Add(interpolateText);
        }

        // To follow correct index
        if (interpolateText != null) {
            interpolateText.fadeOutAt = .8f;
            interpolateText.fadeOutAtTill = 1f;
        }

        // The popup starts 40 px above the billing text in scaled pixels and moves 30 px left when
        // a chain bonus text is shown beside it.
        pos.y = (pos.y - 40) * ConsVariable._ScaleY;
        pos.x *= ConsVariable._ScaleX;
        if (_chainbonus > 0) {
            pos.x -= 30f;
        }
        var endPos = new Vector2();
        endPos.y = pos.y + 30;
        endPos.x = pos.x;

        _moneyText.GetGuiText().pixelOffset = pos;
        interpolateText.Initialize(pos, endPos, 2.0f, _moneyText.GetAllGuiText());

        // The chain bonus rides as a third line of the same popup. The combo text gets its own
        // component, rising from 100 to 40 px above the popup at 40 px to the right.
        if (_chainbonus > 0) {
            _chainBonusText.SetText("  +$" + _chainbonus);
            interpolateText.AddThirdText(_chainBonusText.GetAllGuiText(), 60);

            _comboText.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("chaincombo"));
            var tempGO = new GameObject();
            tempGO.transform.parent = _customerAnimations.transform;
            var comboText = tempGO.AddComponent<InterpolationText>();
            _textList.Add(comboText);
            comboText.fadeOutAt = .8f;
            comboText.fadeOutAtTill = 1f;

            var endPos2 = new Vector2();
            endPos2.y = pos.y - 40;
            endPos2.x = pos.x + 40;

            var startPos2 = new Vector2();
            startPos2.x = pos.x + 40;
            startPos2.y = pos.y - 100;

            comboText.Initialize(startPos2, endPos2, 2.0f, _comboText.GetAllGuiText());
            comboText._textOffset = _comboText._offset;
        }

        //play casket animation
        _atStation.PlayCasket();

        //particles for money
        for (int i = 0; i <= 5; i++) {
            Sprite sprite = Singleton.GetInstance()._particleManager.GetMovingSprite("Coin" + i);

            sprite.SetAlpha(1f);

            BezierInterpolation bezier = sprite.GetGameObject().GetComponent<BezierInterpolation>();
            bezier._points[0] = _atStation.GetStationSprite().GetBoundingBox().GetCenter();
            Vector2 newCoord = bezier._points[2];
            newCoord.x = 600;
            newCoord.y = -20;
            bezier._points[2] = newCoord;
            bezier._delay = .1f * i;
            bezier._delayed = (i == 0 ? false : true);
            bezier.Reset();
            bezier._play = true;

            sprite.GetGameObject().SetActiveRecursively(true);
        }
        DeactivateZombie();
    }
    #region Functions of Zombie traversal in casket
    /// <summary>
    /// Returns the free seat (unoccupied, state NONE) furthest left by posXML.x, or furthest right
    /// when caskets are flipped. Returns null when none is free; on ties the earlier seat in the
    /// list wins.
    /// </summary>
    private Station GetFreeSeatStation() {
        Station room = null;
        if (Singleton.GetInstance()._flipCaskets) {
            for (int i = 0; i < _seatStation.Count; i++) {
                // Changed since left and right sit reversed
                if (!_seatStation[i]._isOccupied && _seatStation[i]._state == stationState.NONE) {
                    if (room == null)
                        room = _seatStation[i];
                    else if (_seatStation[i].posXML.x > room.posXML.x)
                        room = _seatStation[i];
                }
            }
        }
        else {
            for (int i = 0; i < _seatStation.Count; i++) {
                // Changed since left and right sit reversed
                if (!_seatStation[i]._isOccupied && _seatStation[i]._state == stationState.NONE) {
                    if (room == null)
                        room = _seatStation[i];
                    else if (_seatStation[i].posXML.x < room.posXML.x)
                        room = _seatStation[i];
                }
            }
        }

        return room;
    }
    #endregion

    /// <summary>
    /// Attaches the customer to the first free seat station
    /// </summary>
    public void AttachZombieToSeat() {
        // Without a free seat the zombie stays where it is and nothing else changes.
        Station emptyRoom = GetFreeSeatStation();
        if (emptyRoom == null) return;
        Vector2 seatPos = emptyRoom.GetStationSprite().GetPosition(true);

        // Outdoors the seat position is lowered by 10 px; indoors only id 7 gets that shift.
        if (!Singleton.GetInstance()._Interior) {
            seatPos.x = seatPos.x;
            seatPos.y += 10;
        }
        else {
            if (GetIdInQDS() == 7) {
                seatPos.y += 10;
            }
        }
        _entity.SetPosition(seatPos.x, seatPos.y);
        PositionZombieZAtStation(emptyRoom._zStart + emptyRoom._zombieZ);
        // Marks the seat taken, links both directions, starts the stretcher and caches the
        // positioning offset the seat will use for this zombie.
        emptyRoom._isOccupied = true;
        _atStation = emptyRoom;
        emptyRoom.SetZombieOnStation(this);
        emptyRoom.StartStretcher();
        emptyRoom._seatOffset = Singleton.GetInstance()._positioningManager.GetOffset(this, emptyRoom);

        _entity.HideShadow();

        // Interior zombies get the statea/"state3" timeline on the seat, forced to restart.
        if (Singleton.GetInstance()._Interior) {
            if (GetIdInQDS() == 7) {
                emptyRoom._seatOffset.y += 10;
            }

            PlayAnimation("statea", "state3", true, true);
        }

    }

    public void PositionZombieZAtStation(float z) {
        _as.SetZPosition(z);
    }

    /// <summary>
    /// Top-right corner of the sprite rect converted to screen space: screen height − (y + height)
    /// − bubble height. The bubble must already exist.
    /// </summary>
    public Vector2 GetBubblePos() {
        var newLoc = _as.GetSprite(0).GetRect();
        var x = newLoc.x + _as.GetSprite(0).GetRect().width;
        var newLoc2 = _as.GetSprite(0).GetRect();
        var y = newLoc2.y + _as.GetSprite(0).GetRect().height;
        var desired = _bubble.GetRect();
        return new UnityEngine.Vector2(x, (Singleton.GetInstance()._map.GetScreenHeight() - y - desired.height));
    }

    public void HideBubble() {
        if (_bubble != null)
            _bubble.SetVisible(false);
    }

    public void ShowBubble() {
        if (_bubble != null)
            _bubble.SetVisible(true);
    }


    #region Release functions

    /// <summary>
    /// Ignored while the zombie walks. HELD switches to the drag animation and cursor and hides the
    /// shadow.
    /// </summary>
    public void HoldZombie() {
        if (IsWalking()) {
            return;
        }

        SetState(CustomerState.HELD);

        Singleton.GetInstance().PlaySFX("corpsedrop");
        _entity.HideShadow();
    }

    /// <summary>
    /// When the user took the zombie from the seat, they need to setstate to idle
    /// Unless it is on top of the casket
    /// </summary>
    /// <param name="stoneDef"></param>
    public void ReleaseZombie(bool stoneDef = false) {
        // Prevent state to idle if walking
        if (IsWalking() || !IsActive()) {
            return;
        }

        // In the whack scene the drop sound only plays while the timer ratio is above 2 /
        // GraveyardGameTime.
        if (Singleton.GetInstance()._sceneType != sceneType.WHACK) {
            Singleton.GetInstance().PlaySFX("corpsedrop");
        }
        else if (Singleton.GetInstance()._uiManager._ctimer.GetTimeRatio() > 2f / ConsVariable.GraveyardGameTime) {
            Singleton.GetInstance().PlaySFX("corpsedrop");
        }

        // The state after release depends on where the zombie lands: casket → ATCASKET, grave →
        // ATGRAVE, anything else → IDLE. The shadow shows only when it is not on a station.
        if (_atStation != null && _atStation._type == stationType.STATION_CASKET) {
            SetState(CustomerState.ATCASKET);
        }
        else if (_atStation != null && _atStation._type == stationType.STATION_GRAVE) {
            SetState(CustomerState.ATGRAVE);
            // Added for interior state
            if (Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A ||
                Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B) {
                UpdateCurrentAnimation("casket");
            }
            else {
                //Rise 3/4 from grave here
                var state = stoneDef ? GRAVE_states.WITHSAND_MID : GRAVE_states.WITHSAND;
                _atStation.SetGraveState(state);
            }
        }
        else {
            SetState(CustomerState.IDLE);
            if (_atStation == null)
                _entity.ShowShadow();
        }
    }


    #region Get State functions

    public bool IsHeld() {
        return _state == CustomerState.HELD;
    }

    public bool IsIdle() {
        // A zombie resting on a casket also counts as idle.
        return (_state == CustomerState.IDLE || _state == CustomerState.ATCASKET);
    }

    #endregion

    #endregion

    #region State functions
    /// <summary>
    /// Entire state switch statement
    /// </summary>
    /// <param name="state"></param>
    public void SetState(CustomerState state) {
        // The previous state is kept so IDLE can tell a recovery from a hit apart from other
        // arrivals.
        CustomerState prev = _state;
        _state = state;
        _cursorState = CursorType.NORMAL;

        // The vampire's 40 px walking lift is cleared on every state change and set again only for
        // the walking states.
        if (IsVampire()) {
            _entity._positionOffset.y = 0f;
        }

        switch (_state) {
            case CustomerState.ATGRAVE:
                break;
            case CustomerState.ATCASKET:
                // Update its animation based on the patience level
                UpdateCurrentAnimation("casket");
                break;
            case CustomerState.HELD:
                UpdateDragAnimation();
                _cursorState = CursorType.DRAG;
                break;
            case CustomerState.IDLE:
                _lastwalk = walkAnim.WALK_NONE;

                // Idle on a station replays the station animation, except on caskets. Off a
                // station the idle animation plays, or "dazed" when coming straight from HIT.
                if (!IsOnCasket() && _atStation != null) {
                    UpdateStationAnimation(_atStation);
                }
                else if (prev != CustomerState.HIT) {
                    // Only call this if playing on station
                    PlayIdleAnimation();
                }
                else {
                    PlayAnimation("dazed");
                }

                if (_currentQueue == null) {
                    break;
                }

                // The drag cursor appears only while the current queue entry still needs a
                // different station than the one the zombie occupies.
                if (_atStation == null || _currentQueue._station != _atStation._StationIndexInQDS) {
                    _cursorState = CursorType.DRAG;
                }

                break;
            case CustomerState.PROCESSING:
                UpdateStationAnimation(_atStation, true);
                break;
            case CustomerState.WALKING:
            case CustomerState.WALKING_TO_TARGET:
            case CustomerState.LEAVING:
                _cursorState = CursorType.WHACK;
                if (IsVampire()) {
                    _entity._positionOffset.y = -40f;
                }
                break;
            case CustomerState.INACTIVE:
                Debug.Log("Inactivating zombie " + _zombieId);
                break;
            case CustomerState.FINISHED:
                if (!Singleton.GetInstance()._Interior) {
                    _entity._as.SetVisible(false);
                }
                break;
        }
    }
    #endregion

    #region Patience
    /// <summary>
    /// Fills in the details variable based on the type from the QDS
    /// </summary>
    /// <param name="name"></param>
    public void SetupPatience(string name) {
        // Reads starting patience and patience rate from the table. Without a row the zombie
        // starts at MaxPatience with a 100 s countdown.
        var details = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);

        // Score calculations
        if (details != null) {
            _patienceLevel = (int)details.GetAttributes("Starting Patience");
            _patienceTimer = details.GetAttributes("Patience Rate");

            // Outdoors the first countdown is random, between 3 and 8 s. With 40% odds it is under
            // 0.01 s instead, so those zombies lose their first star almost at once.
            if (!Singleton.GetInstance()._Interior) {
                _patienceTimer = Random.Range(3f, 8f);
                float initializeRoll = Random.Range(0f, 1f);
                if (initializeRoll < 0.4f) {
                    _patienceTimer = Random.Range(0f, 0.01f);
                }
            }

            _patienceRateDefault = _patienceTimer;
        }
        else {
            _patienceLevel = ConsVariable.MaxPatience;
            _patienceTimer = 100;
        }
        _patienceLevelDefault = _patienceLevel;

        _patienceOffset = new Vector2(0, 0);

        UpdatePatienceSprite();
    }

    /// <summary>
    /// Initializes the patience based on the QDS of the customer details
    /// </summary>
    public void ActivateFromSeat() {
        // Called when a seated zombie wakes: it becomes idle unless the player is holding it.
        if (!IsHeld()) SetState(CustomerState.IDLE);

        // Zombie id 1 shows its bubble only when no tutorial is running or the tutorial does not
        // need the wake step; every other zombie shows it at once.
        if (_zombieId != 1) ShowBubble();
        else {

            if (Singleton.GetInstance()._tutorialLevel && Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("when_zombie_did_wake")
                && Singleton.GetInstance()._tutorialManager.GetActiveTutorial() != "funeraria_level_0") {
                WakeUpTutorialZombie();
            }

            //stops zombie from showing questionmark bubble if tutorial level 0 is at "when_zombie_did_wake"
            if (!Singleton.GetInstance()._tutorialLevel || !Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("when_zombie_did_wake")) {
                ShowBubble();
            }
        }

        // In the first tutorial at node 2, an arrow is placed 50 px left and 140 px above zombie
        // 0.
        if (_zombieId == 0 && Singleton.GetInstance()._tutorialLevel
            && Singleton.GetInstance()._tutorialManager.GetActiveTutorial() == "funeraria_level_0" &&
            Singleton.GetInstance()._tutorialManager.GetNodeIdx() == 2) {
            Vector2 pos = _entity.GetPosition();
            Singleton.GetInstance()._tutorialManager.SetArrowPosition(pos.x - 50, pos.y - 140);
            Singleton.GetInstance()._tutorialManager._arrow.SetVisible(true);
        }

        // Uses the halo the constructor creates for interior levels.
        halo.ShowStar(_patienceLevel);
        halo.SetHaloVisible(true);

        // if last floating zombie for mission mode, end level
        if (!Singleton.GetInstance()._tutorialLevel &&
            Singleton.GetInstance()._relaxedMode &&
            _zombieId == Singleton.GetInstance()._customerManager.GetAllCustomers().Count - 1) {
            Singleton.GetInstance()._uiManager.TimerUp();
        }

        CheckIfInfoNeeded();
    }

    /// <summary>
    /// For the tutorial only after you take the embalm minigame
    /// You don't need to update the halo here since it is already been called on UpdateState()
    /// </summary>
    public void WakeUpTutorialZombie() {
        // Drops this zombie straight to zero patience. It shows the escape overlay and a full
        // health bar, then runs the normal WakeUpZombie path.
        if (IsWalking())
            return;

        _patienceLevel = 0;
        _escapeAnim.SetVisible(true);
        _escapeAnim.Play(false, .033f);
        var pos = _as.GetSprite(0).GetCenter();
        _escapeAnim.SetPosition(pos.x, pos.y, false);

        _healthBar._healthBar = false;
        _healthBar.SetHealthBar(1f);
        _healthBar.Show();
        UpdateHealthBar();
        WakeUpZombie();

        UpdatePatienceSprite();
    }

    /// <summary>
    /// Checks if a new user started, a zombie appears and show his info if this is the first time we meet him
    /// </summary>
    public bool CheckIfInfoNeeded() {
        // Shows the zombie window only for the type the customer manager marks as new (details
        // index + 1). The mark is then reset to −1, so each new type is introduced once.
        if (Singleton.GetInstance()._tutorialLevel)
            return false;

        var id = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID)._index + 1;
        if (id == Singleton.GetInstance()._customerManager._newZombie && Singleton.GetInstance()._zombieWindow != null) {
            Singleton.GetInstance()._zombieWindow.SetZombie(id);
            Singleton.GetInstance()._customerManager._newZombie = -1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Used for updating the patience and when the timer hits 0, this
    /// triggers the DecrementPatienceLevel() function
    /// </summary>
    /// <param name="delta"></param>
    public void UpdatePatience(float delta) {
        // Patience is frozen while the zombie's station is in its ENTER state.
        if (_atStation != null && _atStation._state == stationState.ENTER) return;
        //Halo update
        if (halo != null) {
            halo.StopHalo(_hypnotic != 0);
        }

        //Hypnotized by werewolf scarf, can't lose patience
        if (_hypnotic > 0) {
            _hypnotic -= delta;
            return;
        }

        //if sleepy then patience cannot be decremented
        if (_sleepyState) return;

        // Only active zombies that are not held lose patience, and the countdown stops while the
        // in-game tutorial input layer exists. When it goes below zero one star is lost and the
        // countdown refills.
        if (IsActive() && !IsHeld()) {
            _hypnotic = 0;
            _patienceTimer -= !Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME) ? delta : 0;

            if (_patienceTimer < 0) {
                DecrementPatienceLevel();
                ResetPatienceTimer();
            }

            if (_text != null)
                _text.SetText(_patienceLevel + " : " + _patienceTimer);
        }
    }

    /// <summary>
    /// Adds time to the countdown before the next star is lost.
    /// </summary>
    public void addPatienceRate(float value) {
        _patienceTimer += value;
    }


    /// <summary>
    /// Restores only the level; the countdown keeps its current value.
    /// </summary>
    public void ResetPatienceLevel() {
        var details = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);
        _patienceLevel = (int)details.GetAttributes("Starting Patience");
        UpdatePatienceSprite();
    }

    /// <summary>
    /// Function for updating the patience timer level. When this reaches 0, the patience's level for
    /// the zombie gets reduced by 1.
    /// </summary>
    public void ResetPatienceTimer() {
        // Interior zombies refill from the table's patience rate, or 100 s without a row.
        var details = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);
        if (details != null) {
            _patienceTimer = details.GetAttributes("Patience Rate");
        }
        else {
            _patienceTimer = 100;
        }

        // Outdoors the refill is random, between 4 and 8 s. Only the first refill can, with 60%
        // odds, be shortened to 1–2 s; _initialize blocks it afterwards.
        if (!Singleton.GetInstance()._Interior) {
            _patienceTimer = Random.Range(4f, 8f);
            float initializeRoll = Random.Range(0f, 1f);
            if (initializeRoll < 0.6f && !_initialize) {
                _initialize = true;
                _patienceTimer = Random.Range(1f, 2f);
            }
        }
    }
    #endregion

    #region Update
    /// <summary>
    /// Does nothing for inactive, finished, run-away or processing zombies.
    /// </summary>
    public void Update(float delta) {
        if (IsActive()) UpdateMovements(delta);
    }

    public void UpdateMovements(float delta) {
        // The bounding box is refreshed even while movement is paused, so hit tests follow the
        // sprite during rise animations.
        UpdateSprites();

        if (_entity._pauseMovement) return;

        // Dispatches the per-frame movement for the current state, then updates the walk or attack
        // animation to match the direction.
        if (_state == CustomerState.WALKING) {
            UpdateWalk(delta);
        }
        else if (_state == CustomerState.LEAVING) {
            UpdateLeave();
        }
        else if (_state == CustomerState.WALKING_TO_TARGET) {
            UpdateWalkToTarget(delta);
        }
        else if (_state == CustomerState.WAKING_ZOMBIE) {
            UpdateWakingZombie(delta);
        }

        UpdateMovementAnimation();
    }

    /// <summary>
    /// Checks the direction of the zombie and changes the animation based on its direction
    /// </summary>
    public void UpdateMovementAnimation(bool forceUpdate = false) {
        // Record last direction
        if (_statesWalking.Contains(_state) && !_entity._pauseMovement) {
            eDirection dir = _entity.GetDirection();
            _lastDirection = dir;

            if (dir == eDirection.STOP) {
                _lastwalk = walkAnim.WALK_NONE;
                PlayIdleAnimation();
            }
            else if (_lastwalk != (walkAnim)dir || forceUpdate) {
                // The walk animation restarts only when the direction changes or the update is
                // forced. Vampires moving sideways use the left or right entry directly.
                _lastwalk = (walkAnim)dir;
                if (IsVampire() && (_lastwalk == walkAnim.WALK_LEFT || _lastwalk == walkAnim.WALK_RIGHT)) {
                    PlayAnimation("walk_attack", _lastwalk == walkAnim.WALK_RIGHT ? _walkAnimations[1] : _walkAnimations[0], true, true);
                }
                else {
                    // Casts the direction to walkAnim and subtracts one to index walk_left,
                    // walk_right, walk_back, walk_front, clamping below zero to 0.
                    var alow = (int)_lastwalk - 1;
                    alow = alow < 0 ? 0 : alow;
                    PlayAnimation("walk_attack", _walkAnimations[alow], true, true);
                }
            }
        }

        // Moving entities re-sort their depth each frame, and the shadow is placed 0.001 behind
        // the sprite.
        if (_entity._isMoving) {
            _entity.AdjustLayering();

            _entity._shadow.SetZPosition(_entity._as._animatedSprite3D._sprite.GetZPosition() - 0.001f);
        }
    }

    /// <summary>
    /// Anchors the halo at the sprite bottom, shifted 15 px right plus the id offset and converted
    /// as SCREEN_HEIGHT + 100 − y. A casket sprite adds (45, 40) first: a bottom at (200, 500) on a
    /// 768 screen gives (260, 328) for a casket.
    /// </summary>
    public void UpdateHaloPosition() {
        if (halo != null) {
            var l = _as.GetBottomPosition(false);

            if (_activeAnimationName == "casket") {
                l.x += 45;
                l.y += 40;
            }

            l.x = l.x + 15 + _haloXOffset;
            l.y = ConsVariable.SCREEN_HEIGHT + 100 - l.y + _haloOffset;
            halo.UpdatePoints(l);

            // With a bubble, the halo sorts itself against the bubble's box and depth.
            if (_bubble != null) {
                halo.UpdateLayering(_bubble.GetBoundingBox(), _bubble.GetZPosition());
            }

        }
    }

    /// <summary>
    /// Interior update for stone def level
    /// </summary>
    /// <param name="delta"></param>
    public void Update_StoneDef(float delta) {
        // Same per-frame step as Update, used by the stone-defence scene.
        if (IsActive()) UpdateMovements(delta);
    }
    #endregion

    #region Traversal functions

    /// <summary>
    /// Checks the inactive and runaway status of the zombie
    /// </summary>
    /// <returns></returns>
    public bool IsActive() {
        // PROCESSING counts as inactive, so processing zombies neither move nor lose patience.
        return _state != CustomerState.INACTIVE && _state != CustomerState.FINISHED && _state != CustomerState.RUNAWAY && _state != CustomerState.PROCESSING;
    }

    /// <summary>
    /// Updates the animation and position after the patience level changed
    /// </summary>
    public void SetAnimationPatienceLevel() {
        // Added to determine if a zombie can transform on a station to its higher patience level
        var isAtGrave = false;
        // Lets the grave-specific rise stages below run only when the zombie sits in a grave.
        if (_atStation != null && _atStation.GetStationType() == stationType.STATION_GRAVE) {
            isAtGrave = true;
        }

        UpdatePatienceChangedAnimation(isAtGrave);

        // Determine if the standing zombies would reposition or not
        var repositionZombie = true;

        switch (_patienceLevel) {
            // At level 1 in a sand-covered grave, outside stone-defence scenes, the zombie shows
            // the looping half-risen pose 51 px right and 10 px up from the grave centre, with
            // dust and a sound.
            case 1:

                if (isAtGrave) {
                    // In +game mode, do not show rise and just allow it on mouse up
                    if (_atStation.GetGraveStationState() == GRAVE_states.WITHSAND &&
                        Singleton.GetInstance()._sceneType != sceneType.STONEDEF_A &&
                        Singleton.GetInstance()._sceneType != sceneType.STONEDEF_B) {
                        _as.SetVisible(true);
                        Vector2 newloc = _atStation.GetStationSprite().GetBoundingBox().GetCenter();
                        newloc.x += 51f;
                        newloc.y -= 10f;
                        repositionZombie = false;

                        PlayAnimation("rise", "rise4_loop", true, true);
                        Singleton.GetInstance().PlaySFX("rise");

                        _entity.SetPosition(newloc.x, ConsVariable.SCREEN_HEIGHT - newloc.y);
                        PlayDustParticles(_atStation);
                    }
                }
                break;
            // At level 2 in the same situation outdoors it plays "rise2" once; the PlayState2
            // callback then continues with "rise3".
            case 2:
                if (!Singleton.GetInstance()._Interior) {
                    if (isAtGrave &&
                        Singleton.GetInstance()._sceneType != sceneType.STONEDEF_A &&
                        Singleton.GetInstance()._sceneType != sceneType.STONEDEF_B &&
                        _atStation._graveState == GRAVE_states.WITHSAND) {
                        Vector2 newloc = _atStation.GetStationSprite().GetBoundingBox().GetCenter();
                        newloc.x += 51f;
                        newloc.y -= 10f;
                        repositionZombie = false;
                        _entity._as.RemoveCallBack();
                        PlayAnimation("rise", "rise2", false, true);
                        PlayDustParticles(_atStation);
                        Singleton.GetInstance().PlaySFX("rise");
                        _entity._as.SetCallBack("PlayState2", this);

                        _entity.SetPosition(newloc.x, ConsVariable.SCREEN_HEIGHT - newloc.y);
                    }
                }
                break;
            // Levels 3 to 5 stay hidden underground outdoors.
            case 3:
            case 4:
            case 5:
                if (!Singleton.GetInstance()._Interior) {
                    _as.SetVisible(false);
                }
                break;
        }

        // Any grave case not handled above snaps the zombie back to the grave centre.
        if (isAtGrave) {
            if (repositionZombie) {
                Vector2 newloc = _atStation.GetStationSprite().GetBoundingBox().GetCenter();
                SetPositionPixelInset(newloc.x, newloc.y);
            }
        }
    }

    /// <summary>
    /// Forces an idle zombie on a non-casket, non-grave station to replay its station animation for
    /// the new patience level. Setting _prevAnimationProcessing makes PlayAnimation restart it.
    /// </summary>
    public void UpdatePatienceChangedAnimation(bool graveStation) {
        // Must be last thing to do here
        if (!graveStation &&
            _atStation != null &&
            _state == CustomerState.IDLE &&
            !IsOnCasket()) {
            // Forced animation to update
            _prevAnimationProcessing = true;
            UpdateStationAnimation(_atStation);
        }
    }

    /// <summary>
    /// Animation callback: drops the previous callback and loops the half-risen pose.
    /// </summary>
    public void PlayGraveHalfLoop() {
        _entity._as.RemoveCallBack();
        PlayAnimation("rise", "rise4_loop", true, true);
    }

    /// <summary>
    /// Callback set after "rise2": plays "rise3" once with no further callback.
    /// </summary>
    public void PlayState2() {
        _entity._as.RemoveCallBack();
        PlayAnimation("rise", "rise3", false, true);
    }

    /// <summary>
    /// Places the zombie 55 px right and 10 px up from the grave centre, then loops the half-risen
    /// pose there.
    /// </summary>
    public void PlayState3Loop() {
        var newloc = _atStation.GetStationSprite().GetBoundingBox().GetCenter();
        newloc.x += 55f;
        newloc.y -= 10f;

        SetPositionPixelInset(newloc.x, newloc.y);
        PlayAnimation("rise", "rise4_loop", true, true);

        _entity.SetPosition(newloc.x, ConsVariable.SCREEN_HEIGHT - newloc.y);
    }

    /// <summary>
    /// fromminigame bypasses the sleepy block and the interior checks, so minigame damage always
    /// removes a star.
    /// </summary>
    public void DecrementPatienceLevel(bool fromminigame = false) {
        // Cannot decrement patience level if sleepy state is true
        if (_sleepyState && !fromminigame) return;

        var temppatiencelevel = _patienceLevel;
        allowPatienceDecrement = true;

        if (Singleton.GetInstance()._Interior) {
            // Indoors a star is only taken while the level is within MaxPatience and the zzz
            // overlay is hidden.
            allowPatienceDecrement = _patienceLevel <= ConsVariable.MaxPatience && !_zzzAnimation.GetSprite(0).GetVisibility();
        }

        if (allowPatienceDecrement || fromminigame) {
            _patienceLevel--;
            // The destroyed-star effect plays only when there was a star to lose, and the level is
            // clamped at 0.
            if (temppatiencelevel > 0 && halo != null) {
                halo.PlayDestroyedStar();
            }
        }

        if (_patienceLevel < 0)
            _patienceLevel = 0;

        SetAnimationPatienceLevel();

        // Reaching zero from a positive level wakes the zombie, except when it sits on a casket
        // and the loss came from a minigame.
        if (temppatiencelevel > 0 && _patienceLevel == 0) {
            _dressCode = 1;

            var shouldRunAway = _atStation != null && _atStation.GetStationType() != stationType.STATION_CASKET;
            var atCasketNotFromMinigame = _atStation != null && _atStation.GetStationType() == stationType.STATION_CASKET && !fromminigame;
            var noStation = _atStation == null;

            // From minigame runs from the seat, if went to minigame runs away here
            if (atCasketNotFromMinigame || shouldRunAway || noStation) {
                _entity._as.RemoveCallBack();

                // Interior zombies show the escape overlay and full health bar, then wake.
                // Exterior ones wake directly when off a station, or rise from their grave first.
                if (Singleton.GetInstance()._Interior) {
                    _escapeAnim.SetVisible(true);
                    _escapeAnim.Play(false, .033f);
                    var pos = _as.GetSprite(0).GetCenter();
                    _escapeAnim.SetPosition(pos.x, pos.y, false);

                    _healthBar._healthBar = false;
                    _healthBar.SetHealthBar(1f);
                    _healthBar.Show();
                    UpdateHealthBar();
                    WakeUpZombie();
                }
                else {
                    if (_atStation == null) WakeUpZombie();
                    else WakeFromGrave();
                }
            }
        }

        UpdatePatienceSprite();
    }

    /// <summary>
    /// Use this if the zombie is hit and is on grave create delay before it goes out
    /// </summary>
    public void WakeStoneDef() {
        // Stone-defence rise: it resets the walk time, shows dust and sounds, and places the
        // entity at the grave centre.
        _walkTimer = ConsVariable.WalkTime;
        PlayDustParticles(_atStation);
        _positionAfterWhacked.x = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().x;
        _positionAfterWhacked.y = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().y;
        Singleton.GetInstance().PlaySFX("rise");
        int idx1 = Random.Range(1, 2);
        Singleton.GetInstance().PlaySFX("undead" + idx1);

        Vector2 pos = _entity.GetPosition();

        Rect r;
        if (_atStation != null) {
            r = _atStation.GetStationSprite().GetPixelInset();
            pos.x = r.x + r.width / 2;
            pos.y = ConsVariable.SCREEN_HEIGHT - (r.y + r.height / 2);
            _entity.SetPosition(pos.x, pos.y);
        }

        // The random walk is set up first; the rise animation then replaces the walk sprite.
        // Movement stays paused until StoneDefStartMovement runs after the rise.
        StartRandomWalk();
        _targetZombie = -1;

        PlayRiseFromGrave();

        _as.SetCallBack("StoneDefStartMovement", this);

        _entity.HideShadow();
        _entity._pauseMovement = true;
    }

    /// <summary>
    /// Callback after the stone-defence rise: unpauses, picks a fresh path, and resets _lastwalk so
    /// the walk animation is chosen on the immediate update.
    /// </summary>
    public void StoneDefStartMovement() {
        _entity._pauseMovement = false;
        StartRandomWalk();
        _lastwalk = walkAnim.WALK_NONE;
        UpdateMovements(0.001f);
    }

    /// <summary>
    /// Unpauses movement, drops any pending callback and frees the station.
    /// </summary>
    public void ResumeMovement() {
        _entity._pauseMovement = false;
        _as.RemoveCallBack();
        RemoveFromStation();
    }

    /// <summary>
    /// Opens the grave if a zombie reaches END state
    /// </summary>
    public void WakeFromGrave() {
        // Dust only plays when the grave still has sand on it.
        if (_atStation != null) {
            if (_atStation._graveState == GRAVE_states.WITHSAND) {
                PlayDustParticles(_atStation);
            }
        }
        else {
            Debug.Log("NULL STATION - wakeup from grave");
        }

        // Stone-defence scenes play the full rise and wake in its callback.
        if (Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A ||
            Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B
        ) {
            PlayRiseFromGrave();
            _as.SetCallBack("WakeUpZombie", this);
        }
        else if (_atStation != null) {
            // A closed grave (or state 0) is opened first: the zombie plays "rise1" at the grave
            // position, 20 px lower, and wakes in its callback. WakeUpZombie then applies the −60
            // x offset.
            if (_atStation._graveState == GRAVE_states.CLOSED || _atStation._graveState == 0) {
                _atStation.SetGraveState(GRAVE_states.OPENED);
                Vector2 pos = _atStation.GetStationSprite().GetPosition(true);
                PlayAnimation("rise", "rise1", false, true);
                Singleton.GetInstance().PlaySFX("comeoutgroundundead2");
                // Reposition and remove the adjusted yz position earlier since it has already belong to the track
                _entity.SetPosition(pos.x, (pos.y + 20f));
                _as.RemoveCallBack();
                _as.SetCallBack("WakeUpZombie", this);
                _offsetAfterRise.x = -60;
            }
            else {
                // An already open grave wakes the zombie at once.
                Singleton.GetInstance().PlaySFX("comeoutgroundundead1");
                WakeUpZombie();
                return;
            }
        }
        else {
            WakeUpZombie();
        }
    }

    /// <summary>
    /// Removes any callback first, so callers must set theirs after this call.
    /// </summary>
    public void PlayRiseFromGrave() {
        _as.RemoveCallBack();
        var newLoc = _as.GetSprite(0).GetBoundingBox().GetCenter();

        newLoc.y -= 40f;

        // because of daytime mode its position became offset
        if (_atStation != null) {
            var r2 = _atStation.GetStationSprite().GetPixelInset();
            newLoc.x = r2.x + r2.width / 2;
            newLoc.y = ConsVariable.SCREEN_HEIGHT - (r2.y + r2.height / 2 - 20f);

            if (_detailsID == 1) {
                newLoc.x -= 5f;
                newLoc.y += 15f;
            }
        }

        newLoc.x += 52f;

        PlayAnimation("rise", "rise6", false, true);

        // need to do this, for positioning bubble on idle state, update it again
        _entity.SetPosition(newLoc.x, newLoc.y);

    }
    #endregion

    #region Patience Setter functions
    /// <summary>
    /// Returns the patience level of the zombie based on the type
    /// </summary>
    /// <returns></returns>
    public int GetPatienceLevel() {
        return _patienceLevel;
    }

    /// <summary>
    /// Returns the default patience level with respect to the zombie's type
    /// </summary>
    /// <returns></returns>
    public int GetDefaultPatienceLevel() {
        return _patienceLevelDefault;
    }

    public void SetPatienceLevel(int val) {
        _patienceLevel = val;
    }

    public void SetPatienceRate(float val) {
        _patienceTimer = val;
    }

    public void IncrementPatienceLevel(int amount) {
        // Processing zombies may still gain patience, although IsActive excludes them.
        if (!IsActive() && _state != CustomerState.PROCESSING) {
            return;
        }

        _patienceLevel += amount;
        // A level pushed above MaxPatience is capped, and the countdown restarts at its default
        // rate.
        if (_patienceLevel > ConsVariable.MaxPatience) {
            _patienceLevel = ConsVariable.MaxPatience;
            _patienceTimer = _patienceRateDefault;
        }

        UpdatePatienceSprite();
    }

    public void UpdatePatienceSprite() {
        // Any level below maximum ends the sleepy state: the halo reactivates and the zzz overlay
        // hides.
        if (_sleepyState && _patienceLevel < ConsVariable.MaxPatience) {
            _sleepyState = false;
            halo.ActivateHalo();
            _zzzAnimation.SetVisible(false);
        }

        if (halo != null) {
            halo.ShowStar(_patienceLevel);
        }
    }
    #endregion

    #region Awaking Process
    /// <summary>
    /// WakeUpZombie() function is usually called when the zombie is awaken for the first time
    /// </summary>
    public void WakeUpZombie() {
        Debug.Log("WakeUpZombie()  type: " + _zombieId);
        // In the tutorial, waking zombie id 1 starts the wake tutorial, points the arrow at it and
        // removes the in-game tutorial input layer.
        if (Singleton.GetInstance()._tutorialLevel && _zombieId == 1)// for now only first zombie wakeup works
        {
            Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial("when_zombie_did_wake");
            Singleton.GetInstance()._stationManager.SetTutorialHitboxes("when_zombie_did_wake");
            Singleton.GetInstance()._tutorialManager.SetArrowTarget(_entity);
            Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.TUTORIAL_INGAME);
        }

        // Interior zombies jump to 10 px below their station's bottom before leaving it.
        if (_atStation != null && Singleton.GetInstance()._Interior) {
            Vector2 pos = _atStation.GetStationSprite().GetBottomPosition(true);
            _entity.SetPosition(pos.x, pos.y + 10f);

        }

        // In the whack scene, a zombie still in a closed grave is moved by _offsetAfterRise.
        if (Singleton.GetInstance()._sceneType == sceneType.WHACK) {
            if (_atStation != null) {
                if (_atStation._graveState == GRAVE_states.CLOSED || _atStation._graveState == 0) {
                    Vector2 risePos = _entity.GetPosition();
                    risePos.x += _offsetAfterRise.x;
                    risePos.y += _offsetAfterRise.y;
                    _entity.SetPosition(risePos.x, risePos.y);
                }
            }
        }

        // The main character is told first, then the station is freed (opening graves outside
        // stone defence), and walk time, position and sound are reset for the walk.
        Singleton.GetInstance()._mainCharacter.CheckAwakenedZombie(this);

        RemoveFromStation();
        HideBubble();

        bool startRandomWalk = false;
        _walkTimer = ConsVariable.WalkTime;

        _positionAfterWhacked.x = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().x;
        _positionAfterWhacked.y = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().y;
        PlayAwakeSound();

        _entity.ShowShadow();

        // Stone-defence zombies always wander and never target anything.
        if (Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A ||
            Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B) {
            StartRandomWalk();
            _targetZombie = -1;
            return;
        }
        else if (_awakeType == ZombieAwakeType.AWAKE_ATTACK && HasValidTarget()) {
            GoToTarget();
            startRandomWalk = true;
        }
        else if (_awakeType == ZombieAwakeType.AWAKE_AFFECTZOMBIES) {
            startRandomWalk = StartAwakeningSearch();
        }

        // Escapers, and any type left without a target, start a random walk with the walk
        // animation forced.
        if (_awakeType == ZombieAwakeType.AWAKE_ESCAPE || !startRandomWalk) {
            _entity._pauseMovement = false;
            StartRandomWalk();
            UpdateMovementAnimation(true);
        }
    }

    public void PlayAwakeSound() {
        // Finished zombies stay silent.
        if (_state == CustomerState.FINISHED) {
            return;
        }

        var sound = "undead2";
        // Picks 1 to 9. Ids 1 and 4 and ids 7 and 8 choose between their "a" and "b" sounds on an
        // even roll. Other ids use the roll modulo 4: a roll of 6 gives 2, which selects
        // "undead1c".
        var idxa = Random.Range(1, 10);

        if (_detailsID == 1 || _detailsID == 4) {
            sound = "undead2_woman_a";

            if (idxa % 2 == 0) {
                sound = "undead2_woman_b";
            }
        }
        else if (_detailsID == 7 || _detailsID == 8) {
            sound = "undead2_big_a";

            if (idxa % 2 == 0) {
                sound = "undead2_big_b";
            }
        }
        else {
            idxa = idxa % 4;
            sound = "undead1a";

            if (idxa == 1) {
                sound = "undead1b";
            }
            else if (idxa == 2) {
                sound = "undead1c";
            }
            else if (idxa == 3) {
                sound = "undead1d";
            }
        }

        Singleton.GetInstance().PlaySFX(sound);
    }

    public void PlayHitSound() {
        // Ids 1 and 4 use the female hit sound; every other id uses the male one.
        string sound = "stonehit_male";
        if (_detailsID == 1 || _detailsID == 4) {
            sound = "stonehit_female";
        }

        Singleton.GetInstance().PlaySFX(sound);
    }

    /// <summary>
    /// Returns true and starts the chase when a target zombie is found; otherwise starts a random
    /// walk and returns false.
    /// </summary>
    public bool StartAwakeningSearch() {
        if (SetZombieAttackTarget()) {
            GoToTarget();
            return true;
        }
        StartRandomWalk();
        return false;
    }
    #endregion

    #region Walk and Target Update
    /// <summary>
    /// Walk time resets only when the zombie was not already walking, so repeated calls do not
    /// extend a walk in progress.
    /// </summary>
    public void StartRandomWalk() {
        if (_state != CustomerState.WALKING && _state != CustomerState.WALKING)
            _walkTimer = ConsVariable.WalkTime;

        _entity.SetRandomPath();
        _entity.ShowShadow();

        SetState(CustomerState.WALKING);
        // The tiny update applies the walk animation on the same frame the walk starts.
        UpdateMovements(0.001f);
    }

    public void UpdateWalk(float delta) {
        // Walk time does not run out in tutorial levels.
        _walkTimer -= !Singleton.GetInstance()._tutorialLevel ? delta : 0;

        // Moving is sampled before the update, so arrival is detected on the frame movement stops.
        // Arrival picks a new random path, and an expired walk time sends the zombie to the exit.
        var moving = _entity.CheckMoving();
        _entity.Update();
        moveBubble();

        if (_walkTimer < 0) {
            GoToExit();
        }
        else if (moving && !_entity.CheckMoving()) {
            _entity.SetRandomPath();
        }
        UpdateHealthBar();
    }

    public void UpdateLeave() {
        var prevy = _entity.GetPosition().y;
        var moving = _entity.CheckMoving();

        _entity.Update();
        moveBubble();

        UpdateHealthBar();
        // Arriving at the exit plays the type's escape sound. Stone-defence zombies return to
        // their grave without a whack, and all others are deactivated and marked RUNAWAY.
        if (moving && !_entity.CheckMoving()) {
            var details = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);

            Singleton.GetInstance().PlaySFX(details._soundEscape);

            if (Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B ||
                Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A
            ) {
                ResetZombieStoneDef(true);
            }
            else {
                // DeactivateZombie sets FINISHED first; RUNAWAY then replaces it as the final
                // state.
                DeactivateZombie();
                SetState(CustomerState.RUNAWAY);
                //play escape sound
                var sound = Singleton.GetInstance()._Interior ? "escape_normal" : "undead2escape";
                if (_detailsID == 1 || _detailsID == 4) {
                    sound = "escape_woman";
                }
                else if (_detailsID == 7 || _detailsID == 8) {
                    sound = "escape_big";
                }

                Singleton.GetInstance().PlaySFX(sound);
            }
        }

        // Outdoors the runaway head appears only on the frame the zombie crosses from above the
        // entrance line to at or below it, so it is counted once per crossing.
        if (moving && !Singleton.GetInstance()._Interior) {
            var entrance = Singleton.GetInstance()._map.GetEntrancePosition();
            var leavey = entrance.y;

            if (prevy > leavey) {
                if (_entity.GetPosition().y <= leavey) {
                    Singleton.GetInstance()._uiManager.ShowZombieHead(_detailsID);
                    _timesRunaway++;
                }
            }
        }
    }

    /// <summary>
    /// Hides the zombie, frees its station and marks it FINISHED; in the tutorial the next tutorial
    /// zombie is activated.
    /// </summary>
    public void DeactivateZombie() {
        HideBubble();
        RemoveFromStation();

        _entity.GetAnimatedSprite().SetVisible(false);
        SetState(CustomerState.FINISHED);
        _entity.HideShadow();

        if (Singleton.GetInstance()._tutorialLevel)
            Singleton.GetInstance()._customerManager.ActivateNextTutorialZombie();
    }

    /// <summary>
    /// Hides the zombie like DeactivateZombie but keeps its state and station.
    /// </summary>
    public void DisableZombie() {
        HideBubble();

        _entity.GetAnimatedSprite().SetVisible(false);
        _entity.HideShadow();

        if (Singleton.GetInstance()._tutorialLevel)
            Singleton.GetInstance()._customerManager.ActivateNextTutorialZombie();
    }

    public void RemoveFromStation() {
        if (_atStation == null) return;
        // Outside stone defence, leaving a grave leaves it opened.
        if (_atStation.GetStationType() == stationType.STATION_GRAVE &&
            Singleton.GetInstance()._sceneType != sceneType.STONEDEF_A &&
            Singleton.GetInstance()._sceneType != sceneType.STONEDEF_B
        ) {
            _atStation.SetGraveState(GRAVE_states.OPENED);
        }
        _atStation.RemoveZombies();
        _atStation = null;
    }

    public bool IsWalking() {
        // Waking another zombie counts as walking, so holding and releasing are ignored then.
        return _state == CustomerState.LEAVING || _state == CustomerState.WALKING || _state == CustomerState.WALKING_TO_TARGET || _state == CustomerState.WAKING_ZOMBIE;
    }

    public bool IsOnCasket() {
        if (_atStation == null) return false;

        if (_atStation.IsCasket()) return true;

        return false;
    }

    /// <summary>
    /// Arrangement scenes use their own whack handling. Elsewhere the pound sound plays on every
    /// hit, but nothing else happens until HitZombie reports the hit counter used up.
    /// </summary>
    public bool ZombieIsWhacked(int dmg = 1) {
        if (Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A ||
            Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B) {
            ShowBubble();
            return WhackArrangementGame(dmg);
        }

        if (Singleton.GetInstance()._tutorialLevel) {

            Singleton.GetInstance()._tutorialManager.SetEventAccept("ZombieWhacked");
            Singleton.GetInstance()._tutorialManager.RemoveArrowTarget();
        }

        UnTargetedByCharacter();

        Singleton.GetInstance().PlaySFX("poundundead");
        if (!HitZombie(dmg)) return false;

        moveBubble();
        if (_bubble != null) {
            _bubble.SetTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Bubble/" + Singleton.GetInstance()._qdsManager.GetStation(_currentQueue._station)._action));
        }

        // A successful whack restarts the countdown and returns stars. Outdoors the amount is
        // random, from 1 up to the default level minus 2, so a default of 5 gives 1–3; indoors it
        // is PatienceAfterWhack.
        ResetPatienceTimer();
        var amount = !Singleton.GetInstance()._Interior ? Random.Range(1, _patienceLevelDefault - 1) : ConsVariable.PatienceAfterWhack;
        IncrementPatienceLevel(amount);

        _positionAfterWhacked.x = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().x;
        _positionAfterWhacked.y = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().y;

        // The hit animation plays once and calls ReturnToIdle at its end, while the entity stops
        // moving.
        PlayAnimation("hit", "main", true, false);
        _entity._as._animatedSprite3D._loop = false;
        _entity.StopMoving();
        _entity._as.SetCallBack("ReturnToIdle", this);

        // Vampires lose their walking lift and are moved 40 px down; ReturnToIdle moves them 43 px
        // back up.
        if (IsVampire()) {
            _entity._positionOffset.y = 0f;
            var offsetAnim = _entity.GetPosition();
            _entity.SetPosition(offsetAnim.x, offsetAnim.y - 40f);
        }

        SetState(CustomerState.HIT);

        // Any zombie this one was waking drops back to idle, and the target is cleared.
        var waking = Singleton.GetInstance()._customerManager.GetCustomerbyId(_targetZombie);
        if (waking != null && waking._state == CustomerState.WAKINGUP) {
            waking.SetState(CustomerState.IDLE);
        }

        _targetZombie = -1;

        ResetHitCount();
        moveBubble();
        ShowBubble();
        UpdateHaloPosition();
        UpdateHealthBar();
        return true;
    }

    /// <summary>
    /// Returning from HIT makes SetState play "dazed" when the zombie is off a station.
    /// </summary>
    public void ReturnToIdle() {
        var prevstate = _state;
        SetState(CustomerState.IDLE);

        if (IsVampire() && prevstate == CustomerState.HIT) {
            _entity._positionOffset.y = 0f;
            var offsetAnim = _entity.GetPosition();
            _entity.SetPosition(offsetAnim.x, offsetAnim.y + 43f);
            moveBubble();
            UpdateHaloPosition();
        }
    }
    #endregion

    #region Zombie Moving Functions
    public void SetAttackTarget(MoveableEntity entity) {
        _targetEntity = entity;
    }
    /// <summary>
    /// Use this when AWAKE_ATTACK is dominant attribute. Go to target and the attack zombie if target exists. 
    /// Otherwise, go to exit. However, using AWAKE_AFFECTZOMBIES is still preferable for the game's result to be 
    /// similar to the concept. Remember that this doesn't factor the focused function
    /// </summary>
    public void GoToTarget() {
        // Without a target the zombie simply leaves.
        if (_targetEntity == null) {
            GoToExit();
            return;
        }

        // Walk time resets only when starting a chase, not on each re-path. The chase timer makes
        // UpdateWalkToTarget re-path toward a moving target.
        if (_state != CustomerState.WALKING_TO_TARGET) _walkTimer = ConsVariable.WalkTime;

        _chaseTimer = ConsVariable.ChasePathUpdateRate;


        var zombiePos = _targetEntity.GetPosition();
        _entity.SetPath((int)zombiePos.x, (int)zombiePos.y);

        _entity._pauseMovement = false;
        SetState(CustomerState.WALKING_TO_TARGET);
    }

    /// <summary>
    /// Sends the zombie to the exit
    /// </summary>
    public void GoToExit() {
        // Zeroing the walk time keeps the walk timer from firing again while the zombie leaves.
        _walkTimer = 0;
        _entity.SetExitPath();
        _entity._pauseMovement = false;
        SetState(CustomerState.LEAVING);
    }

    /// <summary>
    /// Zombie walks straight through target up until the end of the exit or reaches target
    /// </summary>
    /// <param name="delta"></param>
    public void UpdateWalkToTarget(float delta) {
        // Decides each frame, in order: give up when walk time runs out, attack when within the
        // scaled chase margin, and so on down the branches below.
        _walkTimer -= delta;
        _chaseTimer -= delta;

        var moving = _entity.CheckMoving();
        _entity.Update();

        moveBubble();

        // Distance is scaled by _ScaleX before comparing with ChaseDistanceMargin.
        var distance = Vector2.Distance(_entity.GetPosition(), _targetEntity.GetPosition()) * ConsVariable._ScaleX;
        if (_walkTimer < 0) {
            GoToExit();
        }
        else if (distance < ConsVariable.ChaseDistanceMargin) {
            if (Singleton.GetInstance()._sceneType == sceneType.DIGGING_A
                || Singleton.GetInstance()._sceneType == sceneType.DIGGING_B
            ) {
                ApproachJohnny();
            }
            else {
                ApproachedTarget();
            }
        }
        else if (_awakeType == ZombieAwakeType.AWAKE_AFFECTZOMBIES && _entity.IsPathEmpty()) {
            // Fix for AWAKE_AFFECTZOMBIES with zombies moving fast that could not detect target
            var zombieAttackTarget = Singleton.GetInstance()._customerManager.GetCustomerbyId(_targetZombie);
            var nextPosition = zombieAttackTarget._entity.GetPosition();
            _entity.GoStraightToPoint(nextPosition.x, nextPosition.y + 15);
        }
        else if ((moving && !_entity.CheckMoving()) || _chaseTimer < 0) {
            GoToTarget();
        }
        if (Singleton.GetInstance()._Interior) {
            UpdateHealthBar();
        }
    }

    /// <summary>
    /// The function being called from the zombie when they's touch the target and is on touch
    /// For AWAKE_ESCAPE: They will resume their random movement
    /// For AWAKE_ATTACK: They will play the attack animation to the main character
    /// For AWAKE_AFFECTZOMBIES: They will play the whack animation effect to allow some affect on zombies
    /// </summary>
    public void ApproachedTarget() {
        var zombiepos = _targetEntity.GetPosition();
        var resumerandomwalk = true;

        // For zombie-waking types, an idle target is hit once, moved to WAKINGUP and loses a star.
        // If that star loss already woke it, the target is dropped and the walker resumes
        // wandering; otherwise the walker stays in WAKING_ZOMBIE.
        if (_awakeType == ZombieAwakeType.AWAKE_AFFECTZOMBIES && _targetZombie != -1) {
            var targetzombie = Singleton.GetInstance()._customerManager.GetCustomerbyId(_targetZombie);
            if (targetzombie != null) {
                if (targetzombie.AllowZombieInteraction()) {
                    PlayWhackEffect(zombiepos.x, zombiepos.y);
                    SetState(CustomerState.WAKING_ZOMBIE);
                    _targetTimer = ConsVariable.WakeZombieRate;

                    // Call WAKINGUP
                    targetzombie.SetState(CustomerState.WAKINGUP);
                    targetzombie.DecrementPatienceLevel();

                    if (targetzombie._state != CustomerState.WAKINGUP) {
                        resumerandomwalk = true;
                        _targetZombie = -1;
                    }
                    else {
                        resumerandomwalk = false;
                    }

                    PlayAttackAnimation();
                }
                else {
                    // Restart search when zombie runs to the exit
                    StartAwakeningSearch();
                }
            }
        }
        else if (_targetZombie == -1) {
            // Attacking the player or a VIP plays a one-shot attack facing the target's side.
            // While a VIP is alive the attack repeats; id 4 then leaves, and others resume
            // walking.
            string attackAnimation = "attack_left";
            var pos = _entity.GetPosition();
            if (pos.x < _targetEntity.GetPosition().x) {
                attackAnimation = "attack_right";
            }
            
            PlayAnimation("walk_attack", attackAnimation, false, true);
            _as._animatedSprite3D._loop = false;
            _as.RemoveCallBack();

            if (Singleton.GetInstance()._protectFromZombieManager != null &&
                Singleton.GetInstance()._protectFromZombieManager._vip != null &&
                _targetEntity == Singleton.GetInstance()._protectFromZombieManager._vip._entity &&
                Singleton.GetInstance()._protectFromZombieManager._vip._life > 0)
                _as.SetCallBack("ContinueAttack", this);
            else if (_detailsID == 4)
                _as.SetCallBack("GoToExit", this);
            else
                _as.SetCallBack("ResumeWalking", this);

            // Movement stays paused until the attack's callback runs, which keeps the final
            // random-walk check below from firing.
            _entity._pauseMovement = true;
            PlayWhackEffect(zombiepos.x + 60f, zombiepos.y);
        }

        if (resumerandomwalk && !_entity._pauseMovement) {
            StartRandomWalk();
        }
    }

    /// <summary>
    /// Handles the continous attack animation and with respect to the caller
    /// </summary>
    public void ContinueAttack() {
        // Keeps attacking while the VIP still has life; otherwise leaves.
        if (_targetEntity == Singleton.GetInstance()._protectFromZombieManager._vip._entity &&
            Singleton.GetInstance()._protectFromZombieManager._vip._life > 0
        ) {
            ApproachedTarget();
            Debug.Log("ContinueAttack() - ApproachedTarget");
        }
        else {
            GoToExit();
            Debug.Log("ContinueAttack() - GoToExit");
        }


    }

    /// <summary>
    /// Call a new function to make the zombie approach the target
    /// </summary>
    public void ApproachJohnny() {
        // Digging-scene attack: plays the attack for the last recorded direction once, pauses
        // movement, and leaves through the GoToExit callback.
        var zombiepos = _targetEntity.GetPosition();
        PlayAnimation("walk_attack", _attackMap[_lastDirection], false, true);
        Debug.Log("attacking " + _attackMap[_lastDirection]);
        _as._animatedSprite3D._loop = false;
        _as.SetCallBack("GoToExit", this);
        _entity._pauseMovement = true;
        PlayWhackEffect(zombiepos.x, zombiepos.y);
    }

    /// <summary>
    /// Handles the head bob effect of the continous attack animation of zombies
    /// </summary>
    public void PlayAttackAnimation() {
        // Faces the attack toward the target's side. It loops while a target zombie is set and
        // plays once otherwise.
        var anim = (int)_entity.GetDirection() - 1;
        if (anim < 0) anim = 0;
        var f = _targetZombie >= 0 ? true : false;
        string attackAnimation = "attack_left";
        var pos = _entity.GetPosition();
        if (pos.x < _targetEntity.GetPosition().x) {
            attackAnimation = "attack_right";
        }
        PlayAnimation("walk_attack", attackAnimation, f, true);
    }

    /// <summary>
    /// Continue the random walk
    /// </summary>
    public void ResumeWalking() {
        // Callback after an attack: unpauses and starts a fresh random walk.
        _entity._pauseMovement = false;
        StartRandomWalk();
    }
    #endregion
    #region Animation effect update
    public void PlayWhackEffect(float x, float y) {
        // The effect is drawn 20 px left and 80 px up from the given point.
        _animationWhack.SetBottomPosition(x - 20, y - 80, true);
        _animationWhack.Play(false, .06f);
        _animationWhack.SetVisible(true);

        // Indoors, hitting the main character poisons it, and hitting the VIP damages the VIP.
        if (Singleton.GetInstance()._mainCharacter != null && Singleton.GetInstance()._Interior) {
            // Check if whacked by zombie
            if (_targetEntity == Singleton.GetInstance()._mainCharacter._entity) {
                Singleton.GetInstance()._mainCharacter.PoisonedState(true);
            }
            else if (Singleton.GetInstance()._protectFromZombieManager.HasVIP() &&
                _targetEntity == Singleton.GetInstance()._protectFromZombieManager._vip._entity) {
                Singleton.GetInstance()._protectFromZombieManager.HitVIP();
            }
        }

        Singleton.GetInstance().PlaySFX("poundundead");

        // Zombies not on a station re-sort their depth after the effect.
        if (_atStation == null) {
            _entity._as.GetSprite(0).AdjustLayering();
        }
    }

    public void PlayWhackEffectGrave(float x, float y) {
        _animationWhack.SetBottomPosition(x, y, true);
        _animationWhack.Play(false, .06f);
        _animationWhack.SetVisible(true);
    }
    #endregion

    #region Auxiliary patience functions
    /// <summary>
    /// If the main character is poisoned or not. Only applies for AWAKE_ATTACK
    /// </summary>
    /// <returns></returns>
    public bool HasValidTarget() {
        // A main-character target stops counting once the character is poisoned; any other
        // non-null target counts.
        if (_targetEntity == null) {
            return false;
        }

        if (Singleton.GetInstance()._mainCharacter != null) {
            if (_targetEntity == Singleton.GetInstance()._mainCharacter._entity) {
                return !Singleton.GetInstance()._mainCharacter._poisoned;
            }
        }
        else {
            Debug.Log("Singleton mainCharacter is NULL");
        }

        return true;

    }

    public bool AllowZombieInteraction() {
        // Only idle zombies with patience left, not on an entering station, can be targeted.
        return (_state == CustomerState.IDLE && _patienceLevel > 0 && (_atStation == null || _atStation._state != stationState.ENTER));
    }

    /// <summary>
    /// Sets the zombie's target zombie if possible
    /// </summary>
    /// <returns></returns>
    public bool SetZombieAttackTarget() {
        // Splits eligible zombies into those this zombie has not targeted before and those it has.
        // The closest new one is preferred and recorded; otherwise the closest old one is used
        // without being recorded again.
        var unprioritizedZombieList = new List<Customer>();
        List<Customer> zombieList = new List<Customer>();
        //Get unprioritized and other zombies' lists
        foreach (Customer zombie in Singleton.GetInstance()._customerManager.GetAllCustomers()) {
            if (!zombie.AllowZombieInteraction() || zombie == this) {
                continue;
            }

            if (ZombieAlreadyTargeted(zombie)) {
                unprioritizedZombieList.Add(zombie);
                continue;
            }
            zombieList.Add(zombie);
        }
        //First try to find closest unprioritized zombie, oif there are no - take closest not checked
        Customer attackTarget = GetClosestZombie(zombieList);
        if (attackTarget == null) {
            attackTarget = GetClosestZombie(unprioritizedZombieList);
        }
        //oif no zombies were found to attack - return false, else add to targeted lists
        else {
            AddToTargetZombieList(attackTarget);
        }

        bool found = attackTarget != null;
        if (found) {
            //Store found target
            _targetZombie = attackTarget._zombieId;
            _targetEntity = attackTarget._entity;
        }

        return found;
    }

    /// <summary>
    /// Linear scan for the nearest zombie. It returns null for an empty list, keeps the first on
    /// ties, and ignores anything beyond 10,000,000 units.
    /// </summary>
    public Customer GetClosestZombie(List<Customer> zombieList) {
        Customer minTarget = null;
        float mindist = 10000000f;
        foreach (Customer zombieInList in zombieList) {
            float distance = Vector2.Distance(_entity.GetPosition(), zombieInList._entity.GetPosition());
            if (distance < mindist) {
                mindist = distance;
                minTarget = zombieInList;
            }
        }

        return minTarget;
    }

    /// <summary>
    /// Adds to the target zombie list the zombie that this zombie is about to attack
    /// </summary>
    /// <param name="zombie"></param>
    public void AddToTargetZombieList(Customer zombie) {
        // Adds each id at most once.
        if (!ZombieAlreadyTargeted(zombie)) _targetedZombieList.Add(zombie._zombieId);
    }

    /// <summary>
    /// Check if the zombie is in the targeted list
    /// </summary>
    /// <param name="zombie"></param>
    /// <returns></returns>
    public bool ZombieAlreadyTargeted(Customer zombie) {
        foreach (int zid in _targetedZombieList) {
            if (zid == zombie._zombieId) {
                return true;
            }
        }

        return false;
    }
    #endregion
    #region Awakening zombie functions
    /// <summary>
    /// Handles the counter update on zombie that are about to get woken up
    /// </summary>
    /// <param name="delta"></param>
    public void UpdateWakingZombie(float delta) {
        // The target is hit every WakeZombieRate seconds. The walker gives up and wanders once the
        // target is gone or no longer WAKINGUP.
        _targetTimer -= delta;

        var target = Singleton.GetInstance()._customerManager.GetCustomerbyId(_targetZombie);

        if (target == null) {
            StartRandomWalk();
            return;
        }

        if (target._state != CustomerState.WAKINGUP) {
            StartRandomWalk();
            return;
        }

        if (_targetTimer > 0) return;

        _targetTimer = ConsVariable.WakeZombieRate;
        // fromminigame = true bypasses the target's sleepy and interior checks, so each hit takes
        // a star. At zero the target wakes and leaves WAKINGUP, which ends the loop below.
        target.DecrementPatienceLevel(true);
        var zpos = target._entity.GetPosition();

        PlayWhackEffect((int)zpos.x, (int)zpos.y);

        if (target._state != CustomerState.WAKINGUP) {
            StartRandomWalk();
            _targetZombie = -1;
        }
    }

    public WaitType GetWaitType() {
        var result = WaitType.NONE;
        var queue = GetCurrentQueue();

        // Only an idle zombie sitting on the station its current entry names is waiting: type 0
        // entries wait for processing and others for a minigame.
        if (IsIdle() &&
            queue != null &&
            _atStation != null &&
            _atStation._StationIndexInQDS == queue._station) {
            if (queue._type == 0) {
                result = WaitType.PROCESSING;
            }
            else {
                result = WaitType.MINIGAME;
            }
        }
        return result;
    }

    /// <summary>
    /// Used for Assistant AI
    /// </summary>
    /// <returns></returns>
    public bool AllowAssistantProcessing() {
        // Assistants handle only plain processing waits, never minigames.
        if (GetWaitType() == WaitType.PROCESSING)
            return true;
        return false;
    }

    public void ResetHitCount() {
        var details = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);
        // Requires the details row; the attribute is truncated to an int.
        _hitCounter = (int)details.GetAttributes("Stone Def");
    }

    /// <summary>
    /// Reduces hitcounters
    /// Used to dent zombie
    /// </summary>
    /// <returns></returns>
    public bool HitZombie(int dmg = 1) {
        bool hitResult = false;

        // Returns true once the counter reaches zero or below. With Stone Def 3 and damage 1, the
        // health bar shows 2/3, then 1/3, and the third hit returns true.
        _hitCounter -= dmg;

        if (_hitCounter <= 0) {
            hitResult = true;
        }

        // Indoors the bar's flag mirrors the result, and the fill is the remaining counter over
        // the full Stone Def value.
        if (Singleton.GetInstance()._Interior) {
            _healthBar._healthBar = hitResult;
            _healthBar.SetHealthBar(_hitCounter / (float)Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID).GetAttributes("Stone Def"));
        }

        return hitResult;
    }

    public void StoneDefHit() {
        // The effect plays on every stone-defence hit; the rest runs only when the hit counter is
        // used up.
        Vector2 pos = _entity._as.GetSprite(0).GetBottomPosition(true);
        PlayWhackEffect(pos.x + 50, pos.y + 40);

        if (!HitZombie()) return;

        if (_detailsID == 1 || _detailsID == 4) {
            Singleton.GetInstance().PlaySFX("stonehit_female");
        }
        else {
            Singleton.GetInstance().PlaySFX("stonehit_male");
        }

        // If the zombie was still paused in its rise, it is snapped to where the hit landed. The
        // hit animation plays once and ends in StoneDefSmokeZombie.
        var paused = _entity._pauseMovement;
        SetState(CustomerState.HIT);
        _entity._as.RemoveCallBack();
        PlayAnimation("hit", "main");
        _entity._as._animatedSprite3D._loop = false;
        _entity.StopMoving();

        if (paused) _entity.SetPosition(pos.x, pos.y);

        _entity._as.SetCallBack("StoneDefSmokeZombie", this);
    }

    /// <summary>
    /// reset state of the zombie back to grave after it dents is being hit
    /// </summary>
    public void StoneDefSmokeZombie() {
        // Burns the zombie when effects are on, then sends it back to its grave.
        if (Singleton.GetInstance()._useEffects)
            PlayBurningAnimation();
        ResetZombieStoneDef();
    }

    /// <summary>
    /// Puts a stone-defence zombie back in a grave with one more star. Unless it ran away,
    /// ZombieIsWhacked first spends one hit of the refilled counter and only goes further when that
    /// empties it.
    /// </summary>
    public void ResetZombieStoneDef(bool runAway = false) {
        _entity._as.RemoveCallBack();
        ResetHitCount();

        if (!runAway) ZombieIsWhacked(1);

        // ReleaseZombie does nothing while the state still counts as walking, as it does on the
        // run-away path from UpdateLeave. The closing ATGRAVE state is set in every case.
        AttachZombieToSeat();
        ReleaseZombie(true);

        IncrementPatienceLevel(1);
        PlayAnimation("rise", "rise5_grave", true, true);
        _as.SetVisible(false);
        _entity.HideShadow();

        SetState(CustomerState.ATGRAVE);
    }

    /// <summary>
    /// Must run before PlayBurningAnimation, which does nothing without it; the burn ends by hiding
    /// itself, the shadow and the sprite.
    /// </summary>
    public void SetupBurnAnimation() {
        _animationBurn = new AnimatedSprite("burning", "Images/Effects/mg_burning");
        _animationBurn.SetCallBack("EndBurnAnimation", this);
        _animationBurn.SetZPosition(ConsVariable.EffectsLayer);
        _animationBurn.SetVisible(false);
    }

    public void PlayBurningAnimation() {
        if (_animationBurn == null) return;

        var pos = _entity._as.GetBottomPosition(true);

        // The burn is drawn 30 px left of the zombie's bottom position.
        PlayBurningAnimation(pos.x - 30, pos.y);
    }

    public void PlayBurningAnimation(float x, float y) {
        if (_animationBurn == null) return;

        _animationBurn.SetVisible(true);
        _animationBurn.Play(false, .06f);
        _animationBurn.SetBottomPosition(x, y);
    }

    /// <summary>
    /// Hide the burning animation and the shadow
    /// </summary>
    public void EndBurnAnimation() {
        _animationBurn.SetVisible(false);
        _entity._shadow.SetVisible(false);
        _entity._as.SetVisible(false);
    }
    #endregion

    #region Dust Particle special effect for stone
    public void SetupDustParticles() {
        // Creates 20 dust particles in a 100×50 area centred near the sprite, hidden until used.
        _dustParticles = _customerAnimations.AddComponent<DustParticle>();
        var pos = _entity._as.GetSprite(0).GetBoundingBox().GetCenter();
        var d = new Rect(pos.x - 50, pos.y - 50, 100, 30);
        d.height = 50;
        d.width = 100;

        _dustParticles.Initialize(20, d, _customerAnimations, true);

        HideDustParticles();
    }

    public void HideDustParticles() {
        if (_dustParticles != null) {
            _dustParticles.HideParticles();
        }
    }

    public void PlayDustParticles(Station st) {
        // Dust only plays outdoors and only after SetupDustParticles. It appears 40 px above the
        // station centre and a countdown hides it after one second.
        if (st == null) return;

        // if it is interior it shoudn't play this
        if (Singleton.GetInstance()._Interior) return;

        if (_dustParticles != null) {
            var pos = st.GetStationSprite().GetCenter();
            pos.y -= 40f;
            _dustParticles.SetPosition(pos.x, ConsVariable.SCREEN_HEIGHT - pos.y);
            _dustParticles.ShowParticles();

            var g = new GameObject();
            g.name = "zombie dust timer";
            g.transform.parent = _customerAnimations.transform;
            var c = g.AddComponent<Countdowntimer>();
            c.Initialize(1f, "HideDustParticles", g, this);
            c.StartTimer();
        }
    }
    #endregion

    #region Arrangement functions
    /// <summary>
    /// during arrangement mode, zombies idle on the track in random sheffles
    /// then on drag they are off station (separate function)
    /// take zombie and move it to a given station
    /// </summary>
    /// <param name="st"></param>
    public void GoToStation(Station st) {
        // Arrangement mode: puts an idle zombie on the station's first waypoint and fixes its
        // depth, using the station's zombie z or on-screen layering when it is off a station.
        SetState(CustomerState.IDLE);
        Vector2 newLoc = Singleton.GetInstance()._map.GetPositionFromID(st._waypointIdList[0]);
        _entity.SetPosition(newLoc.x, newLoc.y);
        moveBubble();
        UpdateCurrentAnimation("drag");

        if (_atStation != null)
            PositionZombieZAtStation(_atStation._zombieZ);
        else
            _entity._as.AdjustLayering();
    }

    /// <summary>
    /// Modified update on the arrangement mode where the zombies randomly walk towards the target
    /// </summary>
    /// <param name="delta"></param>
    public void UpdateArrangementGame(float delta) {
        // Only walking zombies move. When a path ends, random walkers pick a new path and target
        // walkers become idle; otherwise the walk animation follows the direction.
        UpdateSprites();

        bool moving = false;

        if (_state == CustomerState.WALKING || _state == CustomerState.WALKING_TO_TARGET) {
            moving = _entity.CheckMoving();
            _entity.Update();
        }

        if (moving) {
            moveBubble();
            if (!_entity.CheckMoving()) {
                if (_state == CustomerState.WALKING) {
                    _entity.SetRandomPath();
                }
                else {
                    SetState(CustomerState.IDLE);
                }
            }
            else {
                UpdateMovementAnimation();
            }
        }
    }

    public CustomerDetails GetDetails() {
        return Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_detailsID);
    }

    public void SetRivalIcon() {
        // The rival's lower-cased name selects the icon. The bubble is only created here when none
        // exists yet.
        _rivalID = (int)GetDetails().GetAttributes("Rivals");
        CustomerDetails rivalDetails = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(_rivalID);
        string icons = "Images/LevelDetails/Exterior/arrange/icon_" + rivalDetails._name.ToLower();
        if (_bubble == null) {
            _bubble = new Sprite();
            _bubble.InitSprite("Rival bubble", icons);
            _bubble.AddBoundingBoxBasedTexture();
            _bubble.SetZPosition(ConsVariable.ZombieBubble);
            _bubble.GetGameObject().transform.parent = _customerAnimations.transform;
            _bubble.SetVisible(true);
        }
    }

    /// <summary>
    /// Makes the drifting zombie in the arrangement mode rise and disappear
    /// </summary>
    public void RiseFromArrangement() {
        // The zombie leaves its station, plays "rise1" once and starts wandering in the callback.
        HideBubble();
        PlayAnimation("rise", "rise1", false);
        PlayAwakeSound();
        _atStation.RemoveZombies();
        _atStation = null;
        _as.SetCallBack("StartRandomWalk", this);
    }

    /// <summary>
    /// Opposite of RiseFromArrangement, when zombie risew from the ground and walk to the target
    /// </summary>
    public void RiseFromArrangementToIdle() {
        PlayAnimation("rise", "rise1", false);
        Singleton.GetInstance().PlaySFX("comeoutgroundundead2");

        // The station is passed to the callback before _atStation is cleared, so WalkToStation
        // still knows where to go.
        _entity._as.SetCallBack("WalkToStation", this, new object[] { _atStation });
        _atStation.RemoveZombies();
        _atStation = null;
    }

    public void WalkToStation(Station st) {
        // Walks straight to the station's first waypoint in WALKING_TO_TARGET;
        // UpdateArrangementGame makes it idle on arrival.
        Vector2 newLoc = Singleton.GetInstance()._map.GetPositionFromID(st._waypointIdList[0]);
        SetState(CustomerState.WALKING_TO_TARGET);
        _entity.GoStraightToPoint(newLoc.x, newLoc.y);
        _entity.ShowShadow();
    }

    public bool WhackArrangementGame(int dmg) {
        // Same pattern as ZombieIsWhacked without any patience change: once the counter is used
        // up, the hit animation plays once and its callback calls SetState(IDLE).
        if (!HitZombie(dmg)) return false;

        moveBubble();
        ShowBubble();

        _positionAfterWhacked.x = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().x;
        _positionAfterWhacked.y = GetAnimatedSprite().GetSprite(0).GetBoundingBox().GetCenter().y;

        PlayAnimation("hit", "main", true, false);
        _entity._as._animatedSprite3D._loop = false;
        _entity._as.SetCallBack("SetState", this, new object[] { CustomerState.IDLE });

        SetState(CustomerState.HIT);

        var waking = Singleton.GetInstance()._customerManager.GetCustomerbyId(_targetZombie);
        if (waking != null && waking._state == CustomerState.WAKINGUP) {
            waking.SetState(CustomerState.IDLE);
        }

        _targetZombie = -1;

        Singleton.GetInstance().PlaySFX("poundundead");

        ResetHitCount();

        return true;
    }
    #endregion

    #region Grave digging game functions
    public void GraveDigActivate(Station st) {
        // Grave-digging start: the zombie appears in the casket pose at the station centre plus
        // the station's seat offset, then plays "rise1" 15 px higher.
        _customerCurrentGameObject.SetActiveRecursively(true);
        SetState(CustomerState.IDLE);
        StationDetails stdet = Singleton.GetInstance()._qdsManager.GetStation(st._StationIndexInQDS);
        Vector2 newLoc = st.GetStationSprite().GetBoundingBox().GetCenter();
        newLoc.x += stdet._seat.x;
        newLoc.y += stdet._seat.y;
        UpdateCurrentAnimation("casket");
        SetPositionPixelInset(newLoc.x, newLoc.y);
        PositionZombieZAtStation(st._zStart + st._zombieZ);
        Vector2 posit = _as.GetSprite(0).GetBoundingBox().GetCenter();
        this.PlayAnimation("rise", "rise1", false);
        Singleton.GetInstance().PlaySFX("comeoutgroundundead2");
        SetPositionPixelInset(posit.x, posit.y - 15, false);
        // When the rise ends, the zombie targets the main character and chases it.
        _as.SetCallBack("GraveDigWakeup", this);
    }

    public void GraveDigWakeup() {
        this.SetAttackTarget(Singleton.GetInstance()._mainCharacter._entity);
        GoToTarget();
    }
    #endregion
    /// <summary>
    /// Check customer type
    /// </summary>
    /// <returns></returns>
    public bool IsVampire() {
        // Id 8 gets the vampire walking lift and sideways walk handling; id 7 gets the extra
        // health-bar and halo offsets.
        return _detailsID == 8;
    }

    public bool IsWarewolf() {
        return _detailsID == 7;
    }

    /// <summary>
    /// Update healthbar's position
    /// </summary>
    public void UpdateHealthBar() {
        // The bar sits 20 px left of and 110 px above the entity. Id 7 and sideways movement each
        // add another 20 px to the left, so a sideways id 7 is 60 px left.
        if (_healthBar != null) {
            var pos = _entity.GetPosition();
            pos.x -= 20f;
            pos.y -= 110f;
            if (IsWarewolf()) {
                pos.x -= 20f;
            }

            if (_entity.GetDirection() == eDirection.LEFT || _entity.GetDirection() == eDirection.RIGHT) {
                pos.x -= 20f;
            }
            _healthBar.UpdatePosition(pos.x, pos.y);
        }
    }

    /// <summary>
    /// Update zombie's shadow when character is holding your zombie
    /// </summary>
    public void TargetedByCharacter() {
        // The shadow texture marks whether the player has this zombie targeted; a whack restores
        // the normal shadow.
        _entity._shadow.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Zombies/shadow_target"));
    }

    public void UnTargetedByCharacter() {
        _entity._shadow.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Zombies/shadow"));
    }

    /// <summary>
    /// Destroys and makes pointer null to the customer variables
    /// </summary>
    public void DestroyZombie() {
        // Tears down everything the zombie created and nulls the references; the instance cannot
        // be updated after this.
        _textList.Clear();
        _currentQueue = null;

        if (_moneyText != null) {
            _moneyText.DestroyText();
        }
        _moneyText = null;

        if (_healthBar != null) {
            _healthBar.Destroy();
        }
        
        if (_dustParticles != null) {
            _dustParticles.Destroy();
        }
        _dustParticles = null;

        if (_bubble != null) {
            _bubble.DestroySprite();
        }
        _bubble = null;

        if (_animationWhack != null) {
            _animationWhack.DestroyAnimation();
        }
        if (_animationBurn != null) {
            _animationBurn.DestroyAnimation();
        }

        _as = null;
        _targetEntity = null;

        if (_entity != null) {
            _entity.DestroyEntity();
        }
        _entity = null;

        if (_boundingBox != null) {
            _boundingBox.Destroy();
        }
        _boundingBox = null;

        // Only non-null dictionary entries are destroyed; flipped "right" slots hold null.
        foreach (string s in _customerAnimationsName) {
            if (_animationDictionary.ContainsKey(s)) {
                if (_animationDictionary[s] != null)
                    _animationDictionary[s].DestroyAnimation();
            }
        }

        _animationDictionary.Clear();
        _walkAnimations.Clear();
        _attackAnimations.Clear();

        if(_zzzAnimation != null)
            _zzzAnimation.DestroyAnimation();
        _zzzAnimation = null;

        if (_escapeAnim != null)
            _escapeAnim.DestroyAnimation();
        _escapeAnim = null;

        _stationProcessedRevivalUpgrades.Clear();
        _stationProcessedPatienceUpgrades.Clear();

        // The two group objects go last, taking any remaining child objects with them.
        UnityEngine.Object.Destroy(_customerCurrentGameObject);
        UnityEngine.Object.Destroy(_customerAnimations);
    }

    /// <summary>
    /// Creates the patience text
    /// Only used in debug mode, also show zombie's state
    /// </summary>
    public void CreateText() {
        // Debug patience label under the start animation's group, created hidden; UpdatePatience
        // writes "level : timer" into it.
        _text = new Text();
        _text.NormalText("patience", _customerCurrentGameObject, "FontChizz28", TextWrapMode.NONE, 100);
        _text.SetVisible(false);
        _text.SetColor(Color.white);

        Vector2 pos = _entity.GetPosition();
        _text.SetPosition(pos.x, ConsVariable.SCREEN_HEIGHT - pos.y, ConsVariable.EffectsLayer);
    }
}
