/*
 * Runs a stone-throwing minigame in two variants, A and B, as a Unity behaviour that also takes
 * the game's mouse input. Update first spreads scene construction over eleven frames by stepping
 * LoadByPercent while the LOADING input layer exists. After that it forwards input, advances
 * bullets, zombies, the main character and, in variant B only, passers-by, and resolves hits.
 * Power-ups drop from hit zombies and are picked up by clicking. Zombies wake in timed waves. The
 * level ends through EndLevel when the countdown calls it, when three zombies have finished, or by
 * cheat key, and EndLevel's flag then freezes most gameplay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

/// <summary>
/// Scene controller registered as the MAINGAME input handler; most of its state is shared with
/// other systems through Singleton.GetInstance() fields that the loading steps fill in.
/// </summary>
class StoneDef : MonoBehaviour, InputHandler{
    const int SCREEN_HEIGHT = 768;
    /// <summary>
    /// Name of the tutorial to request once the character has finished entering; set per variant in
    /// loading step 1.
    /// </summary>
    private string tutorial = string.Empty;
    /// <summary>
    /// Stays true until the last loading step, so Update skips gameplay until every manager exists.
    /// </summary>
    private bool _needLoad = true;
    /// <summary>
    /// The bullet list is fetched once at load and reused by ProcessBulletForCollision each frame.
    /// </summary>
    List<Bullet> _cachedBullets;
    BulletManager _bulletManager;
    UIManager _uiManager;
    StationManager _stationManager;
    SceneElementManager _sceneElementManager;
    LevelCustomerManager _levelCustomerManager;
    MainCharacter _mainCharacter;
    Map _map;

    Sprite _bulletbg;
    Sprite _bulleticon;
    WindowMovement _movement;

    Sprite _dualSprite;
    Sprite _tripleSprite;
    Sprite _scatterSprite;
    Sprite _displayedBullet;
    Sprite _shadow;
    
    AnimatedSprite _pickup;

    InputManager _inputmanager;

    /// <summary>
    /// True for variant A, false for STONEDEFB; only variant B creates and updates the passer-by
    /// PersonManager.
    /// </summary>
    bool _variationA;

    PersonManager _people;
    /// <summary>
    /// Remaining stun time in seconds, counted down in Update while the previous frame's state was
    /// STUNNED.
    /// </summary>
    float _characterStunDelay;
    /// <summary>
    /// Character state from the previous frame, compared with the current one to detect the moment
    /// a stun begins.
    /// </summary>
    characterState _pastCharState;

    GameObject stonedefGameObject;
    Text _bulletsCount;
    /// <summary>
    /// Shot count from the previous frame, used to detect the frame on which powered shots run out.
    /// </summary>
    int _prevBulletCount;

    /// <summary>
    /// Set once the main character has finished entering; MouseMove only aims and shows the trail
    /// after this.
    /// </summary>
    bool _ingame;
    /// <summary>
    /// Frames counted after the game starts; PlayAfterTutorial fires when it reaches 10, and an
    /// active in-game tutorial layer resets it to 0.
    /// </summary>
    int _tutorialIteration;
    bool _startGame;
    /// <summary>
    /// Loading step index. It starts at 0, Update adds one after each step, and -1 marks loading as
    /// done and stops further steps.
    /// </summary>
    int _loadIdx;
    /// <summary>
    /// Set by EndLevel; it blocks clicks, aiming, collisions, zombie updates and wake-ups so the
    /// end sequence runs only once.
    /// </summary>
    bool _alreadyBurning;

    CursorManager _cursorManager;

    /// <summary>
    /// Runs the single loading step matching _loadIdx, one per frame. Later steps read fields set
    /// by earlier ones, for example the map needs _sceneElementManager from step 1 and the
    /// customers need _stationManager from step 3, so the steps must stay in this order.
    /// </summary>
    void LoadByPercent(){
        if(_loadIdx == -1)
            return;
        if (_loadIdx == 0)
        {
            _cursorManager = Singleton.GetInstance()._cursorManager;
            if (Singleton.GetInstance()._tutorialManager == null)
                Singleton.GetInstance()._tutorialManager = new TutorialManager();
            _bulletManager = new BulletManager(3);
            _bulletManager.HideTargetTrail();
            _cachedBullets = _bulletManager.GetBullets();

            // Without a selected minigame the scene defaults to variant B.
            if (Singleton.GetInstance()._loadedMiniGame == string.Empty)
                Singleton.GetInstance()._loadedMiniGame = "STONEDEFB";

            //Parse XML, get all variables given the level. Var ConsVariable.* 
            List<XmlNode> stoneDefData = new List<XmlNode>();
            // Each Level node's index attribute is matched against the current minigame level.
            // Tuning values go into static ConsVariable fields, so when no node matches, the
            // values from the previous load stay in force. When several nodes match, the last one
            // wins.
            stoneDefData = XMLParser.ParseXMLByElementName("Images/LevelDetails/stonedefdata", "StoneDef", "Level");
            foreach (XmlNode node in stoneDefData)
            {
                XmlAttributeCollection colls = node.Attributes;
                if (colls.GetNamedItem("index").Value == Singleton.GetInstance()._loadedMiniGameLevel.ToString())
                {
                    //Max shots for powerupos
                    ConsVariable.StoneDef_MaxPowerShots = int.Parse(colls.GetNamedItem("MaxPowerShots").Value);

                    //Chance of poweruping at all
                    ConsVariable.StoneDef_PowerupChance = float.Parse(colls.GetNamedItem("PowerupChance").Value, CultureInfo.InvariantCulture);
                    // The chances are compared against a roll between 1 and 100 in SetPowerUp, so
                    // they are read as percentages.
                    ConsVariable.StoneDef_DualChance = float.Parse(colls.GetNamedItem("DualChance").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_TripleChance = float.Parse(colls.GetNamedItem("TripleChance").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_ScatterSpread = float.Parse(colls.GetNamedItem("ScatterSpread").Value, CultureInfo.InvariantCulture);

                    //[0] Time for graveyard zombie wakeup
                    ConsVariable.StoneDef_ZombiesTime0 = int.Parse(colls.GetNamedItem("ZombiesTime0").Value);
                    //[50] Time for graveyard zombie wakeup
                    ConsVariable.StoneDef_ZombiesTime50 = int.Parse(colls.GetNamedItem("ZombiesTime50").Value);
                    //[80]Time for graveyard zombie wakeup
                    ConsVariable.StoneDef_ZombiesTime80 = int.Parse(colls.GetNamedItem("ZombiesTime80").Value);

                    //Time between all zombie wakeup
                    ConsVariable.StoneDef_MinRandomTime = float.Parse(colls.GetNamedItem("MinRandomTime").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_MaxRandomTime = float.Parse(colls.GetNamedItem("MaxRandomTime").Value, CultureInfo.InvariantCulture);

                    ConsVariable.StoneDef_GameTime = float.Parse(colls.GetNamedItem("GameTime").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_HitScore = int.Parse(colls.GetNamedItem("HitScore").Value);

                    ConsVariable.StoneDef_WalkSpeedAdjust = float.Parse(colls.GetNamedItem("StoneSpeedAdjust").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_BulletSpeed = float.Parse(colls.GetNamedItem("BulletSpeed").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_StunDelay = float.Parse(colls.GetNamedItem("StunDelay").Value, CultureInfo.InvariantCulture);

                    // Parsed as a float and then truncated, so a value of "2.7" becomes a
                    // tolerance of 2.
                    ConsVariable.StoneDef_BonnieTolerance = (int)float.Parse(colls.GetNamedItem("BonnieTolerance").Value, CultureInfo.InvariantCulture);
                }
            }
            SetLoadLayerText("loading images");
        }
        if(_loadIdx == 1){
            // Defaults are for variant A and are overwritten just below for STONEDEFB.
            Singleton.GetInstance()._Interior = false;
            Singleton.GetInstance()._sceneType = sceneType.STONEDEF_A;
            tutorial = "stonedefATutorial";
            Application.targetFrameRate = 60;
            _variationA = true;

            if (Singleton.GetInstance()._loadedMiniGame == "STONEDEFB")
            {
                _variationA = false;
                tutorial = "stonedefBTutorial";
                Singleton.GetInstance()._sceneType = sceneType.STONEDEF_B;
            }
            // The town level is forced to 1 only while the scene element manager is built and the
            // tutorial objects reset, then put back, so the rest of the game keeps its real level.
            int tempLevel = Singleton.GetInstance()._currentLevelInTown;
            Singleton.GetInstance()._currentLevelInTown = 1;
            _sceneElementManager = new SceneElementManager();
            Singleton.GetInstance()._sceneElementManager = _sceneElementManager;

            Singleton.GetInstance()._tutorialManager.ResetTutorialObjects();
            Singleton.GetInstance()._currentLevelInTown = tempLevel;
            SetLoadLayerText("loading waypoints");
        }
        if(_loadIdx == 2){
            _uiManager = new UIManager(false);
            _map = new Map();
            Debug.Log("Loading map: " + _sceneElementManager._activeLevel);
            // The map is built from the active level that the scene element manager chose in the
            // previous step.
            _map.SetMap(ConsVariable.DebugAabbZ, _sceneElementManager._activeLevel);
            Singleton.GetInstance()._map = _map;
            SetLoadLayerText("loading graves");
        }
        if(_loadIdx == 3){
            _stationManager = new StationManager();
            _stationManager.SetupStationManager(_sceneElementManager._layerNumber);
            Singleton.GetInstance()._stationManager = (_stationManager);
            SetLoadLayerText("loading zombies part 1/4");
        }
        if(_loadIdx == 4){
            // Customer loading is split into four LoadPart calls over steps 4 to 7 to match
            // SetMaxLoads(4). The manager is published to the Singleton only after the fourth
            // part.
            _levelCustomerManager = new LevelCustomerManager(_stationManager._layerNumber, _stationManager._seatStation, string.Empty);
            _levelCustomerManager.SetMaxLoads(4);
            _levelCustomerManager.LoadPart();
            SetLoadLayerText("loading zombies part 2/4");
        }
        if(_loadIdx == 5){
            _levelCustomerManager.LoadPart();
            SetLoadLayerText("loading zombies part 3/4");
        }
        if(_loadIdx == 6){
            _levelCustomerManager.LoadPart();
            SetLoadLayerText("loading zombies part 4/4");
        }
        if(_loadIdx == 7){
            _levelCustomerManager.LoadPart();
            Singleton.GetInstance()._customerManager = _levelCustomerManager;
            SetLoadLayerText("Adjusting speed");
        }
        if(_loadIdx == 8){
            foreach (Customer cust in _levelCustomerManager.GetAllCustomers()) {
                // Scales each zombie's current speed, so with an adjust of 0.8 a speed of 100
                // becomes 80.
                cust._entity.ChangeSpeed(ConsVariable.StoneDef_WalkSpeedAdjust * cust._entity.GetSpeed());
                cust.SetupBurnAnimation();
                cust.SetupDustParticles();
            }
            SetLoadLayerText("loading Johnny");
        }
        if(_loadIdx == 9){
            // Created after the map, whose waypoint view is toggled right after this.
            _mainCharacter = new MainCharacter(ConsVariable.CharacterZ);
            _mainCharacter.SetHalo();
            Singleton.GetInstance()._mainCharacter = _mainCharacter;
            _map.ToggleWaypointView();
            SetLoadLayerText("loading timers and bullets");
        }
        if(_loadIdx == 10){
            GameObject countGO = new GameObject();
            countGO.name = "graveyard timer";
            Countdowntimer countTimer = countGO.AddComponent<Countdowntimer>();
            // The level countdown names EndLevel as its callback but is not started here;
            // PlayAfterTutorial starts it once the tutorial phase is over.
            countTimer.Initialize(ConsVariable.StoneDef_GameTime, "EndLevel", countGO, this, null);

            
            // Every grave starts in the WITHSAND state.
            foreach (Station st in _stationManager.GetStationList())
                st.SetGraveState(GRAVE_states.WITHSAND);
            _uiManager._ctimer = countTimer;

            // The three power-up sprites and their shadow are parked at (-50, -50) and hidden
            // until SetSpriteAsPowerup places one of them at a hit zombie.
            _dualSprite = new Sprite();
            _dualSprite.InitSprite("dual_powerup", "Images/LevelDetails/Exterior/stonedef/dual");
            _dualSprite.SetZPosition(ConsVariable.BulletZLayer);
            _dualSprite.SetPosition(-50f, -50f, true, true);
            _dualSprite.AddBoundingBoxBasedTexture();
            _dualSprite.SetVisible(false);

            _tripleSprite = new Sprite();
            _tripleSprite.InitSprite("triple_powerup", "Images/LevelDetails/Exterior/stonedef/triple");
            _tripleSprite.SetZPosition(ConsVariable.BulletZLayer);
            _tripleSprite.SetPosition(-50f, -50f, true, true);
            _tripleSprite.AddBoundingBoxBasedTexture();
            _tripleSprite.SetVisible(false);

            _scatterSprite = new Sprite();
            _scatterSprite.InitSprite("scatter_powerup", "Images/LevelDetails/Exterior/stonedef/scatter");
            _scatterSprite.SetZPosition(ConsVariable.BulletZLayer);
            _scatterSprite.SetPosition(-50f, -50f, true, true);
            _scatterSprite.AddBoundingBoxBasedTexture();
            _scatterSprite.SetVisible(false);

            _shadow = new Sprite();
            _shadow.InitSprite("shadow", "Images/LevelDetails/Exterior/stonedef/item_shadow");
            _shadow.SetZPosition(ConsVariable.BulletZLayer - 1);
            _shadow.SetPosition(-50f, -50f, true, true);
            _shadow.SetVisible(false);

            // Passers-by exist only in variant B, matching the `_variationA` checks in Update and
            // ProcessBulletForCollision.
            if(!_variationA)
                _people = new PersonManager(1, _levelCustomerManager._layerNumber);

            // Shot counter text for the power-up window, hidden until a power-up is picked up.
            _bulletsCount = new Text();
            _bulletsCount.TextWithOutline("bulletCounter", stonedefGameObject, "FontChizz28");
            _bulletsCount.SetColor(ConsVariable.darkyellow, ConsVariable.darkbrown);
            _bulletsCount.SetPosition(950, 100, ConsVariable.UILayerNumer - 0.5f);
            _bulletsCount.SetText("x 0");
            _bulletsCount.SetVisible(false);

            _bulletbg = new Sprite();
            _bulletbg.InitSprite("buletbg", "Images/LevelDetails/Exterior/stonedef/powerupbg");
            _bulletbg.SetZPosition(ConsVariable.UILayerNumer - 1);
            _bulletbg.SetVisible(false);

            _bulleticon = new Sprite();
            // The icon begins with the dual texture; setBulletType swaps in the texture of
            // whichever power-up was collected.
            _bulleticon.InitSprite("dual_powerup", "Images/LevelDetails/Exterior/stonedef/dual");
            _bulleticon.SetZPosition(ConsVariable.UILayerNumer - 0.5f);
            _bulleticon.SetVisible(false);

            // WindowMovement slides the power-up background, icon and counter together; when it
            // finishes leaving, it calls Hide on this object.
            _movement = stonedefGameObject.AddComponent<WindowMovement>();
            _movement.Start();
            _movement.SetCallbackOnLeave("Hide", this);

            // Layout comes from a canvas file. Rectangles named with "powerup_box" place the
            // background, those with "text" place the counter at the rectangle centre with y
            // flipped against the screen height, and any other rectangle places the icon.
            List<XmlNode> powerupData = XMLParser.ParseXMLByElementName("Images/LevelDetails/Exterior/stonedef/powerup", "Canvas", "Rectangle");
                    foreach (XmlNode node in powerupData) {
                        XMLNodeDetails details = XMLParser.GetNodeDetails(node);
                        if(details._name.Contains("powerup_box")){
                            _bulletbg.SetPosition(details._x, details._y, details._width, details._height);
                            _movement.AddSpriteToWindow(_bulletbg);
                        }
                        else if(details._name.Contains("text")){
                            _bulletsCount.SetPosition(details._x + details._width / 2, ConsVariable.SCREEN_HEIGHT - (details._y + details._height / 2));
                            _movement.AddTextToWindow(_bulletsCount);
                        }else{
                            _bulleticon.SetPosition(details._x, details._y, details._width, details._height);
                            _movement.AddSpriteToWindow(_bulleticon);
                        }
                    }

            // Starting with a leave from the bottom keeps the power-up window off screen until the
            // first pickup calls StartEntry.
            _movement._fromBottom = true;
            _movement.StartLeave();
            // Seeds the previous state so the stun check in the first gameplay frame compares
            // against the real starting state.
            _pastCharState = _mainCharacter._state;
            Singleton.GetInstance()._uiManager = _uiManager;
            
            _pickup = new AnimatedSprite("pickup", "Images/Effects/mg_pickup", stonedefGameObject);
            _pickup.SetZPosition(ConsVariable.EffectsLayer);
            _pickup.SetVisible(false);

            // Last step: gameplay is unlocked and _loadIdx is set to -1, so Update stops advancing
            // it.
            _needLoad = false;
            _loadIdx = -1;
            if(Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A){
                ProfileManager.GetInstance().GetActiveProfile().AddLoadLevelComplete(townLevelState.UNDEFINED, "stonedefa");
            }else if(Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B){
                ProfileManager.GetInstance().GetActiveProfile().AddLoadLevelComplete(townLevelState.UNDEFINED, "stonedefb");
            }
            Singleton.GetInstance()._soundManagerGameobject.PlaySFX("outdoor3", true);
            Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/loca_ingame", true);	
        }
    }
    /// <summary>
    /// With cheats allowed the loading screen shows the step name; otherwise it shows random text.
    /// Nothing happens if the object has no CLoadingLayer.
    /// </summary>
    void SetLoadLayerText(string s){
        CLoadingLayer load = base.gameObject.GetComponent<CLoadingLayer>();
        if(load != null){
            if(ConsVariable.AllowCheats)
                load.SetText(s);
            else
                load.SetRandomText();
        }
    }

    /// <summary>
    /// On losing focus it opens the pause window: it builds it on first use and only re-shows it
    /// afterwards. It does nothing when auto-pause is off, while loading or the recap is up, or
    /// when the Singleton disallows a pause display.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if(!ConsVariable.AutoPause)
            return;
        if(Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.LOADING) || Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.RECAP))
            return;
        if(!focus){
            if(!Singleton.GetInstance().AllowPauseDisplay())
                return;
            if(Singleton.GetInstance()._pauseWindow == null){
                Singleton.GetInstance()._pauseWindow = new PauseWindow();
                Singleton.GetInstance()._pauseWindow.Initialize();
            }else{
                Singleton.GetInstance()._pauseWindow.ShowPause();
            }
        }
    }

    /// <summary>
    /// Pushes this object as the MAINGAME input handler, letting layers below also process input,
    /// and adds the loading screen component before any loading step runs.
    /// </summary>
    void Awake()
    {
        stonedefGameObject = new GameObject();
        stonedefGameObject.name = "Stone Def";

        _inputmanager = Singleton.GetInstance()._inputManager;
        _inputmanager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);
        base.gameObject.AddComponent<CLoadingLayer>();

        Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
    }

    /// <summary>
    /// Input handler for clicks. Returning true marks the click as handled. Power-up pickups are
    /// tested first, and only while no powered shots remain.
    /// </summary>
    public bool MouseDown(float x, float y) 
    {
        if (_alreadyBurning)
            return false;
        // A pickup is possible only once `_maxShots` has dropped to zero, so a new power-up cannot
        // be collected while one is still active.
        if(_bulletManager._maxShots <= 0){
            if(_dualSprite.HitTest(x, y)){
                _dualSprite.SetVisible(false);
                _bulletManager.PowerUp(shotType.DUAL);
                setBulletType(_dualSprite);
                PlayPickup(x, y);
                return true;
            }else if(_tripleSprite.HitTest(x, y)){
                _tripleSprite.SetVisible(false);
                _bulletManager.PowerUp(shotType.TRIPLE);
                setBulletType(_tripleSprite);
                PlayPickup(x, y);
                return true;
            }else if(_scatterSprite.HitTest(x, y)){
                _scatterSprite.SetVisible(false);
                _bulletManager.PowerUp(shotType.SCATTER);
                setBulletType(_scatterSprite);
                PlayPickup(x, y);
                return true;
            }
        }

        //Only fire if main character is idle
        if (_mainCharacter._state == characterState.IDLE)
        {
            // The click y is flipped against the screen height before it is compared with the
            // character's y. With height 768, a click at y = 700 becomes 68, and the shot fires
            // only if the character's y is at least 68.
            if (ConsVariable.SCREEN_HEIGHT - y <= _mainCharacter._entity.GetPosition().y)
            {
                //On fire bullet, bullet handles its own type
                _bulletManager.FireBullet(x, y);
            }
        }
		return true;
	}
    /// <summary>
    /// The click is in screen pixels, so x is divided by the horizontal scale, and y is scaled and
    /// flipped against the screen height before the effect is placed.
    /// </summary>
    void PlayPickup(float x, float y){
        Debug.Log(x + ", " + y);
        _pickup.SetPosition(x / ConsVariable._ScaleX, ConsVariable.SCREEN_HEIGHT - y / ConsVariable._ScaleY, true);
        _pickup.Play(false, 0.06f);
        _pickup.SetVisible(true);
        // HidePickup is registered as the effect's end callback, so the pickup animation hides
        // itself after playing once.
        _pickup.SetCallBack("HidePickup", this);

        Singleton.GetInstance().PlaySFX("powerup_pickup", false);
        _mainCharacter.PlayPowerUp();
        _shadow.SetVisible(false);
    }
    public void HidePickup(){
        _pickup.SetVisible(false);
    }
	public bool MouseUp(float x,float y) 
    {
		return true;
	}
	/// <summary>
	/// The cursor is set to NORMAL over UI and to CROSSHAIR elsewhere, and NORMAL again over a
	/// dropped power-up. The trail follows the same screen-height flip as firing and is hidden
	/// while stunned. The character turns to aim only while a bullet is free.
	/// </summary>
	public void MouseMove(float x, float y) 
    {
        if (_uiManager.MouseMoveWithChecking(x, y))
            _cursorManager.SetCursor(CursorType.NORMAL);
        else
            _cursorManager.SetCursor(CursorType.CROSSHAIR);

        if (_alreadyBurning)
            return;
        if (_ingame)
        {
            if (ConsVariable.SCREEN_HEIGHT - y <= _mainCharacter._entity.GetPosition().y && _mainCharacter._state != characterState.STUNNED)
                _bulletManager.ShowTargetTrail(x, y);
            else
                _bulletManager.HideTargetTrail();

            if(_bulletManager.CheckFreeBullets())
                _mainCharacter.StoneDefAim(x, y);

            if(_dualSprite.HitTest(x, y) || _tripleSprite.HitTest(x, y) || _scatterSprite.HitTest(x, y)){
                _cursorManager.SetCursor(CursorType.NORMAL);
            }
        }
        
	}

    /// <summary>
    /// While the character is chasing a zombie that still exists, UpdateChase replaces the normal
    /// character update for that frame. A chase that lands a hit whacks the zombie and adds the
    /// walking-whack points to the score.
    /// </summary>
    void UpdateMovables()
    {
        if (_mainCharacter == null)
            return;

        bool normalUpdate = true;
        if (_mainCharacter.IsChasing())
        {
            Customer c = _levelCustomerManager.GetCustomerbyId(_mainCharacter._chasedZombieID);
            if (c != null)
            {
                bool alreadyHit = _mainCharacter.UpdateChase(c.IsWalking(), c._entity.GetPosition());
                if (alreadyHit)
                {
                    c.ZombieIsWhacked(1);
                    Singleton.GetInstance()._currentLevel._score += ConsVariable.GraveyardWhackWalkingPoints;
                    Singleton.GetInstance()._uiManager.UpdateMoneyText();
                }
                normalUpdate = false;
            }
        }

        if(normalUpdate)
            _mainCharacter.Update();
    }

    /// <summary>
    /// Runs only after the game has started. Ten frames after the last sign of an in-game tutorial
    /// layer, PlayAfterTutorial starts the round. The counter keeps rising after that, so the round
    /// starts once unless the counter is reset to 0.
    /// </summary>
    void UpdateTutorials()
    {
        if (!_startGame)
            return;
        if (Singleton.GetInstance()._tutorialManager._tutorialToplay != string.Empty)
            Singleton.GetInstance()._tutorialManager.ActivateTutorial(null, this);

        if (_tutorialIteration != -1)
            _tutorialIteration++;
        if (Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
            _tutorialIteration = 0;
        if (_tutorialIteration == 10)
        {
            PlayAfterTutorial();
        }
    }

    /// <summary>
    /// Starts the round: it activates the zombies, starts the level countdown and wakes three
    /// zombies at once. It then begins a chain of single wake-ups at random intervals and schedules
    /// two bursts at half and at four-fifths of the game time, for example at 60 s and 96 s with a
    /// 120 s game.
    /// </summary>
    void PlayAfterTutorial()
    {
        _levelCustomerManager.ActivateAllCustomers();
        _uiManager._ctimer.StartTimer();
        WakeUpZombies(3);
        SetupZombieWakeup(1, 0);

        SetupZombieWakeup(ConsVariable.StoneDef_ZombiesTime50, ConsVariable.StoneDef_GameTime * 0.5f);
        SetupZombieWakeup(ConsVariable.StoneDef_ZombiesTime80, ConsVariable.StoneDef_GameTime * 0.8f);
    }

    /// <summary>
    /// While loading, it runs one step per frame and then stops. During play the order matters:
    /// input is handled first, overlay layers stop the simulation, and then collisions, bullets,
    /// characters and the stun countdown update.
    /// </summary>
    void Update()
    {
        if (_inputmanager.LayerExist(eInputLayers.LOADING)){
            LoadByPercent();
            // Leaves -1 in place so a finished load is not restarted.
            _loadIdx = (_loadIdx == -1) ? _loadIdx : _loadIdx + 1;
            return;
        }else if (Singleton.GetInstance()._transitioning || _needLoad){
            return;
        }

        if (Singleton.GetInstance()._tutorialManager._tutorialToplay != string.Empty)
            Singleton.GetInstance()._tutorialManager.ActivateTutorial(null, this);

        Singleton.GetInstance()._tutorialManager.Update();

        CheckKeyInput();

        // Input is polled every gameplay frame even when an overlay layer stops the simulation
        // below, so pause, recap and tutorial windows still get clicks.
        Singleton.GetInstance()._inputManager.MouseMove();
        Singleton.GetInstance()._inputManager.MouseDown();
        Singleton.GetInstance()._inputManager.MouseUp();

        UpdateBulletDisplay();

        if (_inputmanager.LayerExist(eInputLayers.RECAP)){
            _uiManager.UpdateTally();
        }

        //Don't update if anything is on top of us
        if (_inputmanager.LayerExist(eInputLayers.PAUSE) || _inputmanager.LayerExist(eInputLayers.MINIGAME) ||
            _inputmanager.LayerExist(eInputLayers.RECAP) || _inputmanager.LayerExist(eInputLayers.TUTORIAL_INGAME))
            return;
        
        UpdateTutorials();
        
        Singleton.GetInstance()._tutorialManager.Update();

        // Runs once when the entrance animation ends. It requests the variant's tutorial, records
        // the throw origin 100 units past the flipped character y, and clears `_finishedEntering`
        // so this does not repeat.
        if (_mainCharacter._finishedEntering)
        {
            Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial(tutorial);
            Vector2 pos = _mainCharacter._entity.GetPosition();
            ConsVariable.StoneDef_StartX = pos.x;
            ConsVariable.StoneDef_StartY = ConsVariable.SCREEN_HEIGHT - pos.y + 100;

            _ingame = true;
            _mainCharacter._finishedEntering = false;
            _startGame = true;
            Singleton.GetInstance()._cursorManager.SetCursor(CursorType.CROSSHAIR);
        }

        _uiManager.UpdateTimer();
        // After EndLevel, bullets no longer collide and zombies stop their minigame update, but
        // bullets and characters keep animating.
        if (!_alreadyBurning)
        {
            ProcessBulletForCollision();
            _levelCustomerManager.StoneDef_Update();
        }
        _bulletManager.Update();
        UpdateMovables();

        if(!_variationA)
            _people.Update();

        CheckZombiesLeft();

        // On the frame a stun begins, the countdown is reloaded from the level's stun delay. It
        // then runs down each frame while last frame's state was STUNNED.
        if (_pastCharState != characterState.STUNNED && _mainCharacter._state == characterState.STUNNED)
        {
            _characterStunDelay = ConsVariable.StoneDef_StunDelay;
        }
        else if (_pastCharState == characterState.STUNNED) {
            // The whole seconds before this frame's decrease; a drop in whole seconds below
            // triggers the star-destroyed effect.
            int now = (int)_characterStunDelay;
            _characterStunDelay -= Time.deltaTime;
            if (_characterStunDelay <= 0)
            {
                _characterStunDelay = 0;
                _mainCharacter.UpdateHalo(0);
                // When time runs out the halo is cleared and the character is forced back to IDLE,
                // which also ends the STUNNED branch on the next frame.
                _mainCharacter.SetState(characterState.IDLE, true);
            }
            else {
                //1/5 of whole stun delay per star updated
                _mainCharacter.UpdateHalo((int)(_characterStunDelay / (ConsVariable.StoneDef_StunDelay / 5)) + 1);
            }

            // With 2.01 s left before and 1.99 s after, now is 2 and the new whole part is 1, so
            // one star is destroyed. Nothing plays once now is 0.
            if (now != 0 && now > (int)_characterStunDelay)
                _mainCharacter._halo.PlayDestroyedStar();
        }
        _pastCharState = _mainCharacter._state;
    }
    
    /// <summary>
    /// Tests each cached bullet's sprite centre against out-of-range limits, walking zombies and,
    /// in variant B, passers-by. A bullet hits at most one zombie per frame.
    /// </summary>
    void ProcessBulletForCollision()
    {
        // Limit derived from the map entrance, flipped against the screen height, plus 10; a
        // thrown bullet whose centre passes it while still on screen counts as spent.
        float maxRange = ConsVariable.SCREEN_HEIGHT - Singleton.GetInstance()._map.GetEntrancePosition().y + 10;
        foreach (Bullet b in _cachedBullets)
        {
            Aabb2 bS = b.GetSprite().GetBoundingBox();
            Rect bPos = b.GetSprite().GetPixelInset();
            Vector2 end = new Vector2(bPos.x + bPos.width / 2, bPos.y + bPos.height / 2);
            
            bool objectHit = false;
            if (end.y < ConsVariable.SCREEN_HEIGHT && end.y > maxRange && b._state == bulletState.THROWN)
            {
                b.FadeFX();
                b.DidHit();
                Singleton.GetInstance().PlaySFX("queue");
                // The method returns here, so bullets later in the list are not tested in this
                // frame.
                return;
            }

            foreach (Customer c in _levelCustomerManager.GetAllCustomers())
            {
                Aabb2 cS = c.GetAnimatedSprite()._animatedSprite3D._sprite.GetBoundingBox();

                Vector2 hitPoint = end;
                if (c._entity.GetAnimatedSprite().GetSprite(0).GetFlipped())//flipped
                    hitPoint.x += cS.GetSize().x / 2;//Sprite actual start of texture was modified in editor, so add back the width/2

                // Only walking zombies can be hit. A hit detaches the zombie from its station and
                // clears its animation callback before StoneDefHit, scores HitScore and may drop a
                // power-up.
                if (c.IsWalking() && cS.Contains(hitPoint))
                {
                    c.RemoveFromStation();
                    c._entity._as.RemoveCallBack();
                    c.StoneDefHit();
                    b.DidHit();
                    Singleton.GetInstance()._currentLevel._score += ConsVariable.StoneDef_HitScore;
                    _uiManager.UpdateMoneyText();
                    // The hit point is flipped back against the screen height and raised by 20 so
                    // the drop appears near the zombie.
                    SetPowerUp(hitPoint.x, ConsVariable.SCREEN_HEIGHT - hitPoint.y + 20);//To align
                    objectHit = true;
                    break;
                }
            }
            // A passer-by is tested only when no zombie took the bullet. Each hit lowers the
            // passer-by's tolerance; at zero or below it is reset and the passer-by attacks the
            // main character.
            if (!objectHit && !_variationA)
            {
                Person p = _people.CheckIfBulletHit(bS);
                if(p != null){
                    Vector2 tempCam = b.GetSprite().GetPosition();//World
                    p.PlayWhackEffect(tempCam.x, tempCam.y);
                    p.PersonHit();
                    if(p._tolerance <= 0){
                        p._tolerance = ConsVariable.StoneDef_BonnieTolerance;
                        p.AttackTarget(_mainCharacter._entity);
                    }
                    b.DidHit();
                }
            }
        }
    }

    /// <summary>
    /// Drops only while no other power-up is showing, the bullet manager allows one and the current
    /// shot type is SINGLE. Two rolls between 1 and 100 decide whether a drop happens and which
    /// kind. With DualChance 30 and TripleChance 30, a type roll of 45 gives triple and 70 gives
    /// scatter.
    /// </summary>
    void SetPowerUp(float x, float y){
        if(_dualSprite.GetVisibility() || _tripleSprite.GetVisibility() || _scatterSprite.GetVisibility())//Doesnt drop two at same time
            return;
        if (!_bulletManager.AllowPowerUp())
            return;
        if(_bulletManager._shotType == shotType.SINGLE){
            float drop = Random.Range(1f, 100f);
            if(drop < ConsVariable.StoneDef_PowerupChance){
                float type = Random.Range(1f, 100f);
                if(type < ConsVariable.StoneDef_DualChance){
                    SetSpriteAsPowerup(x, y, _dualSprite);
                }else if (type < ConsVariable.StoneDef_TripleChance + ConsVariable.StoneDef_DualChance){
                    SetSpriteAsPowerup(x, y, _tripleSprite);
                }else{
                    SetSpriteAsPowerup(x, y, _scatterSprite);
                }
            }
        }
    }
    /// <summary>
    /// Places the power-up and bounces it between its spot and 60 units away four times, fading it
    /// in, while the shadow stays 90 units from the flipped y and only fades in. For y = 300 on a
    /// 768 screen, the sprite moves between 468 and 408 and the shadow sits at 378.
    /// </summary>
    public void SetSpriteAsPowerup(float x, float y, Sprite spr){
        spr.SetPosition(x, y, true, true);
        y = ConsVariable.SCREEN_HEIGHT - y;
        PointInterpolate pi = spr.GetGameObject().GetComponent<PointInterpolate>();
        // The interpolator component is added once per sprite and reused on later drops.
        if(pi == null)
            pi = spr.GetGameObject().AddComponent<PointInterpolate>();
        pi.Initialize(new Vector2(x, y), new Vector2(x, y - 60), 0.25f, spr);
        pi.fadeInAt = 0.05f;
        pi.fadeInAtTill = 0.5f;
        pi._bounceCount = 4;
        pi._reverseAfterLoop = true;
        pi._keepVisible = true;

        float yShadow = y - 90;
        _shadow.SetPosition(x, yShadow, true, true);
        PointInterpolate sPi = _shadow.GetGameObject().GetComponent<PointInterpolate>();
        if(sPi == null)
            sPi = _shadow.GetGameObject().AddComponent<PointInterpolate>();
        sPi.Initialize(new Vector2(x, yShadow), new Vector2(x, yShadow), 1.5f, _shadow);
        sPi.fadeInAt = 0.05f;
        sPi.fadeInAtTill = 0.5f;
        sPi._bounceCount = 4;
        sPi._reverseAfterLoop = true;
        sPi._keepVisible = true;
    }
	
    /// <summary>
    /// The level ends as soon as three or more zombies are counted as finished.
    /// </summary>
    public void CheckZombiesLeft()
    {
        int leftZombies =  _levelCustomerManager.CountFinishedZombies();
        if(leftZombies >= 3)
            EndLevel();
    }

    /// <summary>
    /// Called when the scene object is disabled. It destroys the window movement and passers-by and
    /// restores the saved town and level before the Singleton is reset.
    /// </summary>
    void OnDisable()
    {
        //Remove listeners from other objects i.e. timers
        Debug.Log(" CLEARING SPACE ");

        _movement.DestroyMovement();
        Singleton.GetInstance()._currentLevelInTown = Singleton.GetInstance()._tempLevel;
        Singleton.GetInstance()._currentTown = Singleton.GetInstance()._tempTown;
        if(_people != null)
            _people.Destroy();
        _people = null;
        Singleton.GetInstance().SinglesReset();
    }

    /// <summary>
    /// Debug keys, only when cheats are allowed. S switches time scale from 1 to 2.5 and from any
    /// other value back to 1.
    /// </summary>
    void CheckKeyInput()
    {
        if (!ConsVariable.AllowCheats)
            return;
        if (Input.GetKeyUp(KeyCode.S))
        {
            float timeScale = Time.timeScale;
            Time.timeScale = 1;
            if (timeScale == 1)
                Time.timeScale = 2.5f;
        }
        else if (Input.GetKeyUp(KeyCode.X))
        {
            _mainCharacter.Debug_PrintState();
        }
        else if (Input.GetKeyUp(KeyCode.Z))
        {
            _levelCustomerManager.Debug_InspectZombies();
        }
        else if (Input.GetKeyUp(KeyCode.W))
        {
            Singleton.GetInstance()._map.ToggleWaypointView();
        }
        else if (Input.GetKeyUp(KeyCode.F))
        {
            EndLevel();
        }
        else if (Input.GetKeyUp(KeyCode.P))
        {
            SetPowerUp(ConsVariable.SCREEN_WIDTH / 2, ConsVariable.SCREEN_HEIGHT / 2);
        }
    }

    /// <summary>
    /// Schedules a wake-up of count zombies under this scene's object. A time of 0 means a random
    /// delay between the level's minimum and maximum, and any other value is used as the delay in
    /// seconds.
    /// </summary>
    public void SetupZombieWakeup(int count, float time = 0)
    {
        GameObject timerGO = new GameObject();
        timerGO.name = "stoneDefTimer" + time;
        Countdowntimer ctimer = timerGO.AddComponent<Countdowntimer>();
        float timeWake = Random.Range(ConsVariable.StoneDef_MinRandomTime, ConsVariable.StoneDef_MaxRandomTime);
        if (time != 0)
            timeWake = time;
        ctimer.Initialize(timeWake, "WakeUpZombies", timerGO, this, new object[] { count });
        timerGO.transform.parent = stonedefGameObject.transform;
        ctimer.StartTimer();
    }
    /// <summary>
    /// Wakes zombies one at a time and stops early when no zombie can be woken. A call with count 1
    /// schedules the next random single wake-up, which keeps the chain started in PlayAfterTutorial
    /// going until EndLevel.
    /// </summary>
    public void WakeUpZombies(int count)
    {
        if (_alreadyBurning)
            return;
        for (int i = 0; i < count; i++)
        {
            if (!_levelCustomerManager.StoneDef_WakeUpRandom())
                break;
        }

        //Only first one is initialized
        if(count == 1)
            SetupZombieWakeup(1, 0);
    }

    /// <summary>
    /// Refreshes the counter every frame and slides the power-up window out on the frame the shot
    /// count falls from positive to zero.
    /// </summary>
    void UpdateBulletDisplay()
    {
        _bulletsCount.SetText("x " + _bulletManager._maxShots);
        if(_prevBulletCount > 0 && _bulletManager._maxShots == 0){
            _movement.StartLeave();
        }
        _prevBulletCount = _bulletManager._maxShots;
    }

    /// <summary>
    /// Called on pickup. It copies the collected sprite's texture and size into the window icon and
    /// slides the window in. `_displayedBullet` is the same object as spr, so the last line leaves
    /// it hidden after it is positioned.
    /// </summary>
    void setBulletType(Sprite spr)
    {
        if (spr == null)
            return;
        _displayedBullet = spr;
        _displayedBullet.SetPosition(905, 660, true, true);
        _displayedBullet.SetZPosition(ConsVariable.UILayerNumer);
        _displayedBullet.SetVisible(true);
        _bulletsCount.SetText("x " + _bulletManager._maxShots);
        _bulletsCount.SetVisible(true);
        Vector2 spriteSize = spr.GetSize(true);
        _bulleticon.ChangeTexture(spr.GetTexture(), spriteSize.x, spriteSize.y);
        _movement.StartEntry();

        //Show
        _bulletsCount.SetVisible(true);
        _bulleticon.SetVisible(true);
        _bulletbg.SetVisible(true);
        spr.SetVisible(false);
    }

    /// <summary>
    /// Runs only once because of `_alreadyBurning`. It hides the aim trail and the power-up window,
    /// sets every zombie on fire, and after 2.3 s asks the UI manager to create the level recap
    /// with the two values below.
    /// </summary>
    public void EndLevel()
    {
        if (_alreadyBurning)
            return;
        _alreadyBurning = true;
        _bulletManager.HideTargetTrail();
        Debug.Log("End Level");

        _movement.StartLeave();
        
        Singleton.GetInstance()._customerManager.SetZombiesOnFire();
        object[] objs = new object[2];
        objs[0] = 3;
        objs[1] = 2;//count

        GameObject recapLoadTimerGO = new GameObject();
        recapLoadTimerGO.name = "timer_delay";
        Countdowntimer ctimer = recapLoadTimerGO.AddComponent<Countdowntimer>();
        ctimer.Initialize(2.3f, "CreateLevelRecap", recapLoadTimerGO, _uiManager, objs);
        ctimer.StartTimer();
    }
}
