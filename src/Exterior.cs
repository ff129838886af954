/*
 * Runs the graveyard whack mini-game scene. Awake registers this object on the MAINGAME input
 * layer and adds a loading layer. While that loading layer exists, each Update calls LoadByPercent
 * once and then advances the step index, so the scene is built one piece per frame: XML constants,
 * scene elements, UI, map, stations, customers in three parts, the main character, then timers and
 * powerups. Each piece is also stored on the Singleton. After loading, Update drives input,
 * tutorials, stations, customers, the chasing character and the runaway check; MouseMove,
 * MouseDown and MouseUp are the InputHandler entry points for the registered layer. StartBurn sets
 * _alreadyBurning, which stops mouse handling and station and customer updates, and a delayed
 * timer then calls EndLevel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Globalization;


class Exterior : MonoBehaviour, InputHandler
{
    /// <summary>
    /// Screen height used to flip the mouse y coordinate before IdleMovement; Unity's mouse origin
    /// is bottom-left, so a click at y=200 becomes 768-200=568.
    /// </summary>
    const int SCREEN_HEIGHT = 768;

    UIManager _uiManager;
    StationManager _stationManager;
    SceneElementManager _sceneElementManager;
    LevelCustomerManager _levelCustomerManager;
    InputManager _inputmanager;
    MainCharacter _mainCharacter;
    CursorManager _cursorManager;
    Map _map;

    /// <summary>
    /// Station hit when Fire1 or Fire2 was pressed. CharacterMouseUp compares it with the station
    /// under the cursor, and it is cleared after that check and on Fire2 release.
    /// </summary>
    Station mouseDownStation;
    /// <summary>
    /// lastHitStation is the station under a dragged zombie, or null when there is none or it is
    /// messed. prevHitStation holds last move's value so MoveZombieAtStation can tell when the
    /// station under the zombie changed.
    /// </summary>
    Station lastHitStation,
            prevHitStation;

    /// <summary>
    /// Customer grabbed on a Fire1 press; only zombies with no _atStation are kept here, and the
    /// field is cleared on Fire1 release.
    /// </summary>
    Customer holdZombie;

    /// <summary>
    /// Filled by LoadPowerups with shovel at index 0 and boots at index 1; DoUps picks the effect
    /// by sprite name, not by index.
    /// </summary>
    List<Sprite> _powerUpsSprite = new List<Sprite>();
    /// <summary>
    /// Pickup effect played at the click point when a powerup is collected, hidden again through
    /// the HidePickup callback.
    /// </summary>
    AnimatedSprite _pickup;
    GameObject powerups;
    Sprite _shadow;

    Customer hoveredZombie;

    /// <summary>
    /// Counts frames after the game starts with no in-game tutorial layer. It is reset to 0 while
    /// that layer exists, and PlayAfterTutorial runs on the frame it reaches exactly 10.
    /// </summary>
    int _tutorialIteration;

    /// <summary>
    /// Set once the main character finishes walking in; until then UpdateTutorials does nothing.
    /// </summary>
    bool _startGame;

    /// <summary>
    /// Current loading step from 0 to 9; -1 means loading is finished and LoadByPercent returns at
    /// once.
    /// </summary>
    int _loadIdx;
    /// <summary>
    /// Keeps Update from running gameplay until step 9 has built everything.
    /// </summary>
    bool _needLoad = true;

    /// <summary>
    /// One-way flag set by StartBurn; it blocks mouse handlers, station and customer updates, and a
    /// second burn.
    /// </summary>
    bool _alreadyBurning;

    /// <summary>
    /// Each step checks the index with its own if, and only one matches per call. Later steps read
    /// what earlier ones stored: the map uses the scene's active level, stations use its layer
    /// number, customers use the stations, and step 9 uses all of them.
    /// </summary>
    void LoadByPercent()
    {
        if (_loadIdx == -1)
            return;

        if (_loadIdx == 0)
        {
            // Created in the first step because LoadPowerups at step 9 parents the powerup sprites
            // to it.
            powerups = new GameObject();
            powerups.name = "powerups";

            Singleton.GetInstance()._Interior = false;
            Singleton.GetInstance()._sceneType = sceneType.WHACK;
            Application.targetFrameRate = 60;

            if(Singleton.GetInstance()._tutorialManager == null) {
                    Singleton.GetInstance()._tutorialManager = new TutorialManager();
            }
            Singleton.GetInstance()._tutorialManager.ResetTutorialObjects();

            List<XmlNode> nodes = new List<XmlNode>();
            // Only the Level element whose index attribute equals the loaded mini-game level sets
            // the ConsVariable values; if none matches, they keep whatever they held.
            nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/whackzombiedata", "WhackData", "Level");
            foreach (XmlNode node in nodes)
            {
                XmlAttributeCollection xmlAttributeCollection = node.Attributes;
                // The comparison is on strings, so an attribute "3" matches level 3 but "03" does
                // not. Every attribute read below must exist on the matching element, since .Value
                // is taken directly from GetNamedItem.
                if (xmlAttributeCollection.GetNamedItem("index").Value == Singleton.GetInstance()._loadedMiniGameLevel.ToString())
                {
                    Debug.Log("Loading DATA CONSTANTS - ZombieWhack level " + xmlAttributeCollection.GetNamedItem("index").Value);

                    // Floats are parsed with the invariant culture so "0.5" reads the same on any
                    // device locale.
                    ConsVariable.GraveyardBonus = float.Parse(xmlAttributeCollection.GetNamedItem("GraveyardBonus").Value, CultureInfo.InvariantCulture);
                    ConsVariable.GraveyardWhackWalkingPoints = int.Parse(xmlAttributeCollection.GetNamedItem("WhackWalkPoints").Value);
                    ConsVariable.GraveyardWhackPopupPoints = int.Parse(xmlAttributeCollection.GetNamedItem("WhackPopPoints").Value);
                    ConsVariable.GraveyardGameTime = float.Parse(xmlAttributeCollection.GetNamedItem("GraveyardTime").Value, CultureInfo.InvariantCulture);
                    ConsVariable.GraveyardPatienceRateMultiplier = float.Parse(xmlAttributeCollection.GetNamedItem("GravePatienceMultiplier").Value, CultureInfo.InvariantCulture);
                    ConsVariable.whackZombieWalkSpeed = float.Parse(xmlAttributeCollection.GetNamedItem("WhackSpeedAdjust").Value, CultureInfo.InvariantCulture);
                }
            }
            
            // The text names the step that runs on the next frame, not the one just finished.
            SetLoadLayerText("loading images");
        }
        if (_loadIdx == 1)
        {
            _sceneElementManager = new SceneElementManager();
            Singleton.GetInstance()._sceneElementManager = _sceneElementManager;

            SetLoadLayerText("loading UI manager");
        }
        if (_loadIdx == 2)
        { 
            _uiManager = new UIManager(false);
            Singleton.GetInstance()._uiManager = _uiManager;

            SetLoadLayerText("loading waypoints");
        }
        if (_loadIdx == 3)
        {
            _map = new Map();
            // Needs _sceneElementManager from step 1 for the active level.
            _map.SetMap(ConsVariable.DebugAabbZ, _sceneElementManager._activeLevel);
            Singleton.GetInstance()._map = _map;

            SetLoadLayerText("loading graves");
        }
        if (_loadIdx == 4)
        {
            _stationManager = new StationManager();
            // Built from the scene's layer number set up in step 1.
            _stationManager.SetupStationManager(_sceneElementManager._layerNumber);
            Singleton.GetInstance()._stationManager = _stationManager;

            SetLoadLayerText("loading zombies 1/3");
        }
        if (_loadIdx == 5)
        {
            Debug.Log(Singleton.GetInstance()._activeLevel);
            // SetMaxLoads(3) pairs with the three LoadPart calls in steps 5, 6 and 7. The manager
            // is only published on the Singleton after the third part.
            _levelCustomerManager = new LevelCustomerManager(_stationManager._layerNumber,
                _stationManager._seatStation, string.Empty);
            _levelCustomerManager.SetMaxLoads(3);
            _levelCustomerManager.LoadPart();

            SetLoadLayerText("loading zombies 2/3");
        }
        if (_loadIdx == 6)
        {
            _levelCustomerManager.LoadPart();

            SetLoadLayerText("loading zombies 3/3");
        }
        if (_loadIdx == 7)
        {
            _levelCustomerManager.LoadPart();
            Singleton.GetInstance()._customerManager = _levelCustomerManager;

            SetLoadLayerText("loading Johnny");
        }
        if (_loadIdx == 8)
        {
            _mainCharacter = new MainCharacter(ConsVariable.CharacterZ);
            Singleton.GetInstance()._mainCharacter = _mainCharacter;
            // Same toggle the W cheat key flips.
            _map.ToggleWaypointView();

            SetLoadLayerText("loading timers");
        }
        if (_loadIdx == 9)
        {
            GameObject theGameObject = new GameObject();
            theGameObject.name = "graveyard timer";
            Countdowntimer CD = theGameObject.AddComponent<Countdowntimer>();
            // The graveyard timer calls StartBurn after GraveyardGameTime seconds; the callback is
            // named by string, so the method must keep that name. It is not started here;
            // PlayAfterTutorial starts it.
            CD.Initialize(ConsVariable.GraveyardGameTime, "StartBurn", theGameObject, this, null);
            _uiManager._ctimer = CD;

            // zombies will start popping up on an interval
            for (int i = _levelCustomerManager._entryZombiesTimer.Count - 1; i >= 0; i--) 
            {
                // Each callback removes its own timer from _entryZombiesTimer, so the loop runs
                // from the end. Assumes GetAllCustomers lines up index for index with
                // _entryZombiesTimer and holds at least as many entries.
                _levelCustomerManager._entryZombiesTimer[i].GetComponent<Countdowntimer>().InvokeCallBack();
                _levelCustomerManager.GetAllCustomers()[i].SetAnimationPatienceLevel();
            }

            // Every zombie gets its burn and dust effects ready in advance and starts hidden.
            foreach (Customer anotherActiveZombie in _levelCustomerManager.GetAllCustomers())
            {
                anotherActiveZombie.SetupBurnAnimation();
                anotherActiveZombie.SetupDustParticles();
                anotherActiveZombie._entity._as.SetVisible(false);
            }

            // Graves with no occupying zombie start open.
            foreach (Station sp in _stationManager.GetStationList())
            {
                if (sp.GetOccupyingZombie() == null)
                    sp.SetGraveState(GRAVE_states.OPENED);
            }

            // The character's dust is set up from the first station, and only when a station
            // exists.
            if (_stationManager.GetStationList().Count > 0)
                _mainCharacter.SetupDustParticles(_stationManager.GetStationList()[0]);
			
			// Runs here because it needs the powerups container from step 0 and is part of the
			// last step.
			LoadPowerups();

            _cursorManager = Singleton.GetInstance()._cursorManager;

            //Play BGM
            Singleton.GetInstance()._soundManagerGameobject.PlaySFX("outdoor3", true);
            Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/loca_ingame", true);

            // Loading ends here; Update's increment leaves -1 unchanged, so LoadByPercent is never
            // re-entered.
            _needLoad = false;
            _loadIdx = -1;
        }
    }
    /// <summary>
    /// just to make the LoadingLayer Display a message based on these
    /// </summary>
    /// <param name="s"></param>
    void SetLoadLayerText(string s)
    {
        // Does nothing if the loading layer component is gone. With cheats on, the real step text
        // is shown; otherwise a random message is shown.
        CLoadingLayer ll = this.gameObject.GetComponent<CLoadingLayer>();
        if (ll != null)
        {
            if (ConsVariable.AllowCheats == true)
                ll.SetText(s);
            else
                ll.SetRandomText();
        }
    }

    /// <summary>
    /// With AutoPause on, losing focus opens the pause window, except while loading, on the recap
    /// screen, or when the Singleton disallows it. The window is created and initialized the first
    /// time and reshown afterwards; regaining focus does nothing here.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!ConsVariable.AutoPause)
            return;

        // if loading or on recap screen, disable pause
        if (Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.LOADING) ||
            Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.RECAP))
            return;

        if (!focus)
        {
            if (!Singleton.GetInstance().AllowPauseDisplay())
                return;

            if (Singleton.GetInstance()._pauseWindow == null)
            {
                Singleton.GetInstance()._pauseWindow = new PauseWindow();
                Singleton.GetInstance()._pauseWindow.Initialize();
            }
            else
            {
                Singleton.GetInstance()._pauseWindow.ShowPause();
            }
        }
    }     
   
   
    #region Mono callback events
    /// <summary>
    /// PROCESS_BELOW_LAYERS lets layers under MAINGAME still receive input. The CLoadingLayer added
    /// here is the component SetLoadLayerText looks up, and setting _loadIdx to 0 starts the
    /// per-frame loader.
    /// </summary>
    void Awake()
    {
        Singleton.GetInstance()._loadedMiniGame = "WHACKA";
        _inputmanager = Singleton.GetInstance()._inputManager;

        _inputmanager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);

        this.gameObject.AddComponent<CLoadingLayer>();

        Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();

		_loadIdx = 0;
        _needLoad = true;
    }

    /// <summary>
    /// Add to tutorial stack if we're not yet playing the tutorials yet
    /// Then start playing the game itself.
    /// </summary>
    void UpdateTutorials()
    {
        // Does nothing until the character has walked in.
        if (!_startGame)
            return;

        if (Singleton.GetInstance()._tutorialManager._tutorialToplay != string.Empty)
            Singleton.GetInstance()._tutorialManager.ActivateTutorial(null, this);

        // Counts up every call; the check below resets it while a tutorial layer is on.
        if (_tutorialIteration != -1)
            _tutorialIteration++;

        // if tutorial layering exists, reset the iteration
        if (Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
        {
            _tutorialIteration = 0;
        }

        // Ten calls without a tutorial layer are needed before play starts; for example, a
        // tutorial closing leaves the count at 0, and the tenth later frame starts the timer.
        if (_tutorialIteration == 10)
            PlayAfterTutorial();
    }

    /// <summary>
    /// Runs after the tutorials are done.
    /// </summary>
    void PlayAfterTutorial()
    {
        // start the main the games :)
        _uiManager._ctimer.StartTimer();
        // adjust the zombies' walking speed
        foreach (Customer z in _levelCustomerManager.GetAllCustomers())
        {
            // Scales each zombie's current speed, so a speed of 2 with a multiplier of 1.5 becomes
            // 3; calling this again would compound it.
            z._entity.ChangeSpeed(ConsVariable.whackZombieWalkSpeed * z._entity.GetSpeed());
        }

        // Records the level load as complete on the active profile.
        ProfileManager.GetInstance().GetActiveProfile().AddLoadLevelComplete(
            townLevelState.UNDEFINED, "exterior");
    }

    void LoadPowerups()
    {
        // Builds the two hidden powerup sprites with texture-based bounding boxes for HitTest, one
        // shadow shared by both parked off-screen at (-50,-50), and the hidden pickup animation.
        Sprite sprite = new Sprite();
        sprite.InitSprite("shovel", "Images/powerups/shovel", null);
        sprite.SetZPosition(15f);
        sprite.SetVisible(false);
        sprite.AddBoundingBoxBasedTexture();
        sprite.GetGameObject().transform.parent = powerups.transform;
        _powerUpsSprite.Add(sprite);

        sprite = new Sprite();
        sprite.InitSprite("boots", "Images/powerups/boots", null);
        sprite.SetZPosition(15f);
        sprite.SetVisible(false);
        sprite.AddBoundingBoxBasedTexture();
        sprite.GetGameObject().transform.parent = powerups.transform;
        _powerUpsSprite.Add(sprite);

        _shadow = new Sprite();
        _shadow.InitSprite("shadow", "Images/LevelDetails/Exterior/stonedef/item_shadow", powerups);
        _shadow.SetZPosition(ConsVariable.BulletZLayer - 1f);
        _shadow.SetPosition(-50f, -50f, true, true);
        _shadow.SetVisible(false);

        _pickup = new AnimatedSprite("pickup", "Images/Effects/mg_pickup", null);        
        _pickup.SetZPosition(ConsVariable.EffectsLayer);
        _pickup.SetVisible(false);
    }

    /// <summary>
    /// Order matters: loading steps come first, then input dispatch, then blocking layers,
    /// tutorials, game start, timer, cheats, world updates, movement, right-button handling and the
    /// runaway check.
    /// </summary>
    void Update()
    {
        if (_inputmanager.LayerExist(eInputLayers.LOADING))
        {
            LoadByPercent();
            // Advances one step per frame after the step has run; -1 stays -1.
            _loadIdx = _loadIdx != -1 ? _loadIdx + 1 : _loadIdx;
            return;
        }

        if (Singleton.GetInstance()._transitioning || _needLoad)
            return;

        // Mouse position is captured before dispatch and used for the right-button handlers below.
        Vector3 mpos = Input.mousePosition;

        Singleton.GetInstance()._inputManager.MouseMove();
        Singleton.GetInstance()._inputManager.MouseDown();
        Singleton.GetInstance()._inputManager.MouseUp();

        // The recap tally keeps counting even though the blocking check right after returns early.
        if (_inputmanager.LayerExist(eInputLayers.RECAP))
            _uiManager.UpdateTally();
        
        // Pause, mini-game, recap or in-game tutorial layers freeze all gameplay below this point.
        if (_inputmanager.LayerExist(eInputLayers.PAUSE) || _inputmanager.LayerExist(eInputLayers.MINIGAME) || 
            _inputmanager.LayerExist(eInputLayers.RECAP) || Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
        {
            return;
        }

        UpdateTutorials();
        Singleton.GetInstance()._tutorialManager.Update();

        // start the game after the walk-in is done
        if (_mainCharacter._finishedEntering)
        {
            // Cleared so the walk-in completion triggers the tutorial request and game start only
            // once.
            _mainCharacter._finishedEntering = false;

            Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial("WhackATutorial");
            _startGame = true;
        }

        _uiManager.UpdateTimer();
        CheckKeyInput();

        if (!_alreadyBurning)
        {
            // Entry timers resume only when the station update reports true and stretcher movement
            // is allowed.
            if (_stationManager.Update() && _stationManager.AllowStretcherMovement())
            {
                _levelCustomerManager.ResumeTimerEntry();
            }

            _levelCustomerManager.Update();
        }

        // Runs even after burning starts, so the character can finish a chase or keep moving.
        UpdateMovables();

        #region mouse events
        // The right button records the station on press and clears all character tasks on release.
        MouseDown2(mpos);
        MouseUp2(mpos);
        #endregion 

        // Checked every frame; StartBurn's guard makes repeats return early.
        CheckZombiesLeft();
    }
    
    void UpdateMovables()
    {
        if (_mainCharacter == null)
            return;
        
        // While chasing an existing zombie, the chase logic replaces the character's normal Update
        // for that frame. If the chased zombie is not found, the normal Update runs.
        bool move = true;
        if (_mainCharacter.IsChasing())
        {
            Customer zombie = _levelCustomerManager.GetCustomerbyId(_mainCharacter._chasedZombieID);
            if (zombie != null)
            {
                if (_mainCharacter.UpdateChase(zombie.IsWalking(), zombie._entity.GetPosition()))
                {
                    // A successful attack scores the walking-whack points, with or without a
                    // powerup drop.
                    if (_mainCharacter.Attack(zombie))
                    {
                        // 2014-10-07 added: POWERUP if you click a walking zombie
                        int powerup = UnityEngine.Random.Range(0, _powerUpsSprite.Count);
                        // True for values above 0.65, about a 35% chance. A drop happens only if
                        // the chosen sprite is not already on screen.
                        bool droppedpowerup = UnityEngine.Random.Range(0f, 1f) > 0.65f;
                        if (droppedpowerup && _powerUpsSprite[powerup].GetVisibility() == false)
                        {
                            // The powerup starts at the character's feet and moves to 80 units
                            // lower in 0.3 s, bouncing 4 times. For example, from (300,400) it
                            // lands at (300,320).
                            float fromx = _mainCharacter._entity._as.GetBottomPosition(true).x, fromy = _mainCharacter._entity._as.GetBottomPosition(true).y;
                            _powerUpsSprite[powerup].SetPosition(_mainCharacter._entity._as.GetBottomPosition(false).x,
                                _mainCharacter._entity._as.GetBottomPosition(false).y, false, true);
                            _powerUpsSprite[powerup].SetAlpha(1f);
                            _powerUpsSprite[powerup].SetVisible(true);
                            PointInterpolate pi = _powerUpsSprite[powerup].GetGameObject().GetComponent<PointInterpolate>();
                            if (pi == null)
                            {
                                pi = (_powerUpsSprite[powerup]).GetGameObject().AddComponent<PointInterpolate>();
                            }
                            pi.Initialize(new Vector2(fromx, fromy), new Vector2(fromx, fromy - 80f), 0.3f, _powerUpsSprite[powerup]);
                            pi.fadeInAt = 0.05f;
                            pi.fadeInAtTill = 0.5f;
                            pi._bounceCount = 4;
                            pi._reverseAfterLoop = true;
                            pi._keepVisible = true;

                            // The shadow waits at the landing point; its start and end points are
                            // equal, so it stays in place while fading in.
                            float _shadowY = fromy - 80f;
                            _shadow.SetPosition(fromx, _shadowY, true, true);
                            _shadow.SetZPosition(_powerUpsSprite[powerup].GetZPosition());
                            _shadow.SetVisible(true);
                            PointInterpolate si = _shadow.GetGameObject().GetComponent<PointInterpolate>();
                            if (si == null)
                            {
                                si = (_shadow).GetGameObject().AddComponent<PointInterpolate>();
                            }
                            si.Initialize(new Vector2(fromx, _shadowY), new Vector2(fromx, _shadowY), 1.5f, _shadow);
                            si.fadeInAt = 0.05f;
                            si.fadeInAtTill = 0.5f;
                            si._bounceCount = 4;
                            si._reverseAfterLoop = true;
                            si._keepVisible = true;
                        }

                        Singleton.GetInstance()._currentLevel._score += ConsVariable.GraveyardWhackWalkingPoints;
                        Debug.Log("Added score: " + ConsVariable.GraveyardWhackWalkingPoints);
                        Singleton.GetInstance()._uiManager.UpdateMoneyText();
                    }
                }

                move = false;
            }
        }

        if (move) _mainCharacter.Update();
    }

    /// <summary>
    /// 2014-05-13 Modified cursorwave(animation) into CursorManager(to optimize process)
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public void MouseMove(float x, float y)
    {
        if (_alreadyBurning)
            return;

        // Saved before UpdateHoldZombie replaces lastHitStation, so station changes can be
        // detected.
        prevHitStation = lastHitStation;
        // While dragging, hover cursor logic is skipped.
        if (UpdateHoldZombie(x, y))
            return;

        hoveredZombie = _levelCustomerManager.CustomerHoverTest(x, y);
        if (hoveredZombie != null)
        {
            // Walking zombies and zombies at a station show the whack cursor; any other hovered
            // zombie shows the drag cursor.
            if (hoveredZombie.IsWalking() == true || hoveredZombie._atStation != null)
                _cursorManager.SetCursor(CursorType.WHACK);
            else
                _cursorManager.SetCursor(CursorType.DRAG);
            return;
        }

        _cursorManager.SetCursor(CursorType.NORMAL);
    }

    public bool MouseDown(float x, float y)
    {
        if (_alreadyBurning)
            return false;

        // Only the press frame of the left button acts here.
        if (Input.GetButtonDown("Fire1"))
        {
            // added: 2014-10-07 Powerup pickup
            foreach (Sprite s in _powerUpsSprite)
            {
                // A press on a powerup is consumed so nothing else happens; the pickup itself
                // happens on release in MouseUp.
                if (s.HitTest(x, y) == true)
                    return true;
            }

            // hook onto a zombie.
            holdZombie = _levelCustomerManager.CustomerClickTest(x, y);

            // Zombies already placed on a station cannot be grabbed.
            if (holdZombie != null && holdZombie._atStation != null)
                holdZombie = null;

            if (holdZombie != null && holdZombie._atStation == null)
            {
                holdZombie.HoldZombie();
            }

            // check if the station is "clickabled"
            mouseDownStation = _stationManager.StationsHitTest(x, y, true);

            // if we're not dragging, check if we're not clicking on a zombie, then move character
            if (holdZombie == null)
            {
                // Runs on the press, with the same coordinates as mouseDownStation, so any station
                // hit here is the same station.
                CharacterMouseUp(x, y);
            }
        }

        return true;
    }
    private void MouseDown2(Vector3 mpos)
    {
        if (Input.GetButtonDown("Fire2"))
        {
            // see which station has been clicked.
            mouseDownStation = _stationManager.StationsHitTest(mpos.x, mpos.y, true);
        }
    }
    private void MouseUp2(Vector3 mpos)
    {
        if (Input.GetButtonUp("Fire2"))
        {
            // Releasing the right button drops every queued character task.
            _mainCharacter.RemoveAllTasks();
            mouseDownStation = null;
        }
    }

    /// <summary>
    /// 2014-10-07 Created: Do Powerups for ZombieWhack
    /// </summary>
    /// <param name="name"></param>
    public void DoUps(string name)
    {
        // The name's position in this list picks the effect; any other name gives -1 and does
        // nothing.
        List<string> ups = new List<string>() { "boots", "shovel" };
        switch (ups.IndexOf(name))
        {
            case 0: // boots - faster speed
                // Speed is set from the base walk speed times the boost, so picking up boots again
                // does not compound it.
                _mainCharacter._entity.ChangeSpeed(_mainCharacter.getPlayerStats().walkspeed * ConsVariable.whackAwalkSpeed);
                break;
            case 1: // shovel - more dams
                // Damage is replaced with the powerup value, not added to it.
                _mainCharacter.getPlayerStats().damage = ConsVariable.whackAPowDmg;
                break;
        }
    }

    // added: 2014-04-03: cheat
    void CheckKeyInput()
    {
        // All hotkeys work only with cheats on. F is checked on its own; the keys from W on form
        // an else-if chain, so at most one of them acts per frame.
        if (ConsVariable.AllowCheats == false)
            return;

        if (Input.GetKeyUp(KeyCode.F))
        {
            EndLevel();
        }

        if (Input.GetKeyUp(KeyCode.W))
        {
            _map.ToggleWaypointView();
            
            // toggle waypoints view
            foreach (GameObject bbs in Singleton.GetInstance()._debugGameObjects) {
                GUITexture b          = bbs.GetComponent<GUITexture>();
                if (bbs.GetComponent<GUITexture>() != null)
                {
                    Color c = bbs.GetComponent<GUITexture>().color;
                    // Toggles debug textures between invisible and half transparent.
                    if (c.a != 0f) 
                        c.a = 0f;
                    else               
                        c.a = 0.5f;

                    bbs.GetComponent<GUITexture>().color = c;
                }
            }
        }
        // hotkey debug character state (X)
        else if (Input.GetKeyUp(KeyCode.X))
        {
            _mainCharacter.Debug_PrintState();
        }
        // hotkey start burn (R)
        else if (Input.GetKeyUp(KeyCode.R))
        {
            StartBurn();
        }
        // display the pathline of the current zombie (Z)
        else if (Input.GetKeyUp(KeyCode.Z))
        {
            _levelCustomerManager.Debug_InspectZombies();
        }
        // speed up time
        else if (Input.GetKeyUp(KeyCode.S))
        {
            // Toggles game speed between normal and 2.5x.
            if (Time.timeScale == 2.5f)
                Time.timeScale = 1.0f;
            else
                Time.timeScale = 2.5f;
        }
        // show zombie names
        else if (Input.GetKeyUp(KeyCode.Space))
        {
            foreach (Customer zombie in _levelCustomerManager.GetAllCustomers())
            {
                // Name labels are created the first time they are toggled.
                if (zombie._text == null) zombie.CreateText();
                zombie._text.SetVisible(zombie._text.GetVisible() == false);
            }
        }
    }

    /// <summary>
    /// 2014-05-13 modified: Whacking is now instant on mousedown and not on mouseup this takes into account NAT latency
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public bool MouseUp(float x, float y)
    {
        if (_alreadyBurning)
            return false;

        // Only the release frame of the left button acts here.
        if (Input.GetButtonUp("Fire1"))
        {
            // added: 2014-10-07 Powerup pickup
            foreach (Sprite s in _powerUpsSprite)
            {
                // The first powerup under the cursor applies its effect, fades out over 0.5 s and
                // plays the pickup effect.
                if (s.HitTest(x, y) == true)
                {
                    DoUps(s._name);

                    Fadeout f = s.GetGameObject().AddComponent<Fadeout>();
                    f._maxtimer = 0.5f;
                    f.Initialize(s, 0f);

                    PlayPickup(x, y);
                    Singleton.GetInstance().PlaySFX("powerup_pickup", false);

                    return true;
                }
            }

            // A release with no grabbed zombie ends here.
            if (holdZombie == null)
                return true;

            // return the zombie
            if (holdZombie.IsHeld() && lastHitStation != null)
            {
                // Dropping a held zombie on a valid station seats it there. Setting _atStation
                // stops it from being grabbed again, and its own sprite is hidden.
                lastHitStation.SetZombieOnStation(holdZombie);
                holdZombie._atStation = lastHitStation;

                if (holdZombie != null)
                {
                    holdZombie.ReleaseZombie(false);
                    holdZombie.GetAnimatedSprite().DisplayFrame(1);
                    holdZombie._entity._as.SetVisible(false);
                }
            }
            // added: 2014-10-07
            // we click release on mouse up just in case the network latency too much
            else if (holdZombie.IsWalking()) // if we dropped the zombie on the character
            {
                // Releasing a zombie that is walking sends the character after it instead.
                ChaseZombie(holdZombie);
            }
            lastHitStation = null;
            holdZombie = null;
        }

        return true;
    }

    /// <summary>
    /// Test if holding a zombie, then move the zombie.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    private bool UpdateHoldZombie(float x, float y)
    {
        if (holdZombie != null && holdZombie.IsHeld())
        {            
            // The zombie follows the cursor, with screen coordinates divided by the scale factors.
            // Messed stations are rejected as drop targets.
            holdZombie.SetPositionPixelInset(x / ConsVariable._ScaleX, y / ConsVariable._ScaleY, true);
            //test what station hits.
            lastHitStation = _stationManager.StationsHitTest(x, y);
            // test if the station is fire occupied or not.
            if (lastHitStation != null && lastHitStation._isMessed)
                lastHitStation = null;

            MoveZombieAtStation();
            // Returning true tells MouseMove to skip the hover cursor.
            return true;
        }

        return false;
    }
    /// <summary>
    /// Over a station, the zombie snaps to the station sprite's centre plus the seat offset from
    /// the station details. A centre of (400,300) with a seat of (10,-20) gives (410,280).
    /// </summary>
    private void MoveZombieAtStation(bool mouseUp = false)
    {
        if (lastHitStation != null)
        {
            // get me the steering for the station, put that to HoldZombie
            StationDetails sd = Singleton.GetInstance()._qdsManager.GetStation(lastHitStation._StationIndexInQDS);
            
            // from the center of the hit station
            Vector2 pos = lastHitStation.GetStationSprite().GetBoundingBox().GetCenter();
            // add the seat amount in it         
            pos.x += sd._seat.x;
            pos.y += sd._seat.y;

            // check if station changed, then play appropriate sprite.
            if (lastHitStation != prevHitStation)
            {
                // Graves show the casket animation on its first frame; other stations use the held
                // animation.
                if (sd._name == "Grave")
                {
                    holdZombie.UpdateCurrentAnimation("casket");
                    holdZombie.GetAnimatedSprite().DisplayFrame(0);
                }
                else
                    holdZombie.PlayAnimation("statea", "state4", true, false);
            }
            
            // update his position
            holdZombie.SetPositionPixelInset(pos.x, pos.y, true);
            // Depth comes from the station's start z plus its zombie offset, so the zombie sorts
            // with that station.
            holdZombie.PositionZombieZAtStation(lastHitStation._zStart + lastHitStation._zombieZ);
        }
        else
        { // if we're floating
            // A floating zombie uses the held animation and is drawn at z 50.
            holdZombie.PlayAnimation("statea", "state4", true, false);
            holdZombie.GetAnimatedSprite().GetSprite(0).SetZPosition(50f);
        }
    }
    private bool TestZombieWithStation()
    {
        // True only when a station is hit, a zombie is held with a queue, and the station's QDS
        // index equals that queue's station.
        return lastHitStation != null &&
            holdZombie != null &&
            holdZombie.GetCurrentQueue() != null && 
            lastHitStation._StationIndexInQDS == holdZombie.GetCurrentQueue()._station;
    }

    /// <summary>
    /// Run when character mouse up.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    private void CharacterMouseUp(float x, float y)
    {
        // Clicks are ignored while the character is still walking in.
        if (_mainCharacter.IsEntering())
            return;

        string debug = "CharacterMouseUp ";
        Station temp = _stationManager.StationsHitTest(x, y, true);
        
        // if the mouse down and the mouse up isn't the same station, do a clean move
        // else, ignore mouseup checks below
        bool cleanmove = true;
        // Extra actions apply only when the press and the current hit are the same station.
        if (temp != null && mouseDownStation != null && temp == mouseDownStation) {
            
            // lift up, unbroken, stretcher
            if
                (
                mouseDownStation.GetGraveStationState() == GRAVE_states.WITHSAND &&
                mouseDownStation.GetOccupyingZombie() != null &&
                mouseDownStation.GetOccupyingZombie().GetPatienceLevel() <= 2 &&
                mouseDownStation.GetOccupyingZombie()._state != CustomerState.HIT)
            {
                _mainCharacter.AddTask(temp._stationID);
                cleanmove = false;
                debug += " ADD TASK -";
            }

            // lift up, closed, gravestone
            if (mouseDownStation.GetGraveStationState() == GRAVE_states.CLOSED)
            {
                _mainCharacter.AddTask(temp._stationID);
                cleanmove = false;
                debug += " ADD TASK -";
            }
        }

        if (cleanmove)
        {
            // Otherwise the character walks to the click with y flipped; a click at (500,200)
            // moves it to (500,568).
            _mainCharacter.IdleMovement((int)x, SCREEN_HEIGHT - (int)y);
            debug += " IDLE MOVEMENT -";
        }

        mouseDownStation = null;
        temp = null;
    }

    /// <summary>
    /// Has a zombie asking for help, chase it, kill it.
    /// </summary>
    /// <param name="zombie"></param>
    private void ChaseZombie(Customer zombie)
    {
        // The chase targets the zombie's current position and id; UpdateMovables then follows it
        // each frame.
        _mainCharacter.ChaseZombie(zombie._entity.GetPosition(), zombie._zombieId, false);
    }

    /// <summary>
    /// To count the in game occurances of "runaway" zombies
    /// when sum reaches 3, game ends
    /// </summary>
    public void CheckZombiesLeft()
    {
        // 2014-09-30 modified: To count the in game occurances of "runaway" zombies

        int ctrawayargh = _levelCustomerManager.CountRunawayZombiesExterior();

        // Three or more runaway zombies end the round in a burn.
        if (ctrawayargh >= 3)
        {
            StartBurn();
            return;
        }
    }

    void OnDisable()
    {
        // Drops station references and resets the Singleton's shared objects when the scene object
        // is disabled.
        Debug.Log(" CLEARING SPACE ");
        mouseDownStation = null;
        lastHitStation = null;
        prevHitStation = null;
        Singleton.GetInstance().SinglesReset();
    }

    /// <summary>
    /// Start burning.
    /// </summary>
    public void StartBurn()
    {
        // Also reached from the graveyard timer, the R cheat and the runaway check; the flag makes
        // it run once.
        if (_alreadyBurning)
            return;

        _alreadyBurning = true;

        Singleton.GetInstance()._customerManager.SetZombiesOnFire();
        _mainCharacter.RemoveAllTasks();

        GameObject theGameObject = new GameObject();
        theGameObject.name = "timer_delay";
        Countdowntimer CD = theGameObject.AddComponent<Countdowntimer>();
        // The recap waits 2.3 s so the fire can play; EndLevel is named by string as the timer
        // callback.
        CD.Initialize(2.3f, "EndLevel", theGameObject, this, null);
        CD.StartTimer();        
    }

    /// <summary>
    /// End the level.
    /// </summary>
    public void EndLevel()
    {
        // The recap count is all customers minus inactive ones, for example 12-4=8.
        _uiManager.CreateLevelRecap(_levelCustomerManager.GetAllCustomers().Count - _levelCustomerManager.GetInactiveZombies().Count, 0);
        // The town and level are restored from the temporary values for the return trip.
        Singleton.GetInstance()._currentLevelInTown = Singleton.GetInstance()._tempLevel;
        Singleton.GetInstance()._currentTown = Singleton.GetInstance()._tempTown;
    }
    void PlayPickup(float x, float y)
    {
        // Converts the click to the pickup effect's space: x is scaled, and y is scaled and
        // flipped against ConsVariable.SCREEN_HEIGHT.
        _pickup.SetPosition(x / ConsVariable._ScaleX, ConsVariable.SCREEN_HEIGHT - y / ConsVariable._ScaleY, true);
        _pickup.Play(false, 0.06f, "main", 0, false);
        _pickup.SetVisible(true);
        // HidePickup is registered by name as the animation's callback. The shared shadow is
        // hidden because the powerup has been collected.
        _pickup.SetCallBack("HidePickup", this, null);
        _mainCharacter.PlayPowerUp();
        _shadow.SetVisible(false);
    }
    public void HidePickup()
    {
        _pickup.SetVisible(false);
    }
    #endregion 
}
