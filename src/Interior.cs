/*
 * Runs one interior level as a Unity component. While a loading input layer exists, Update calls
 * LoadByPercent once per frame, and an advancing step index builds the managers, map, characters,
 * popups and preloaded textures, publishing each manager on the shared Singleton. After loading,
 * the stage moves ENTRY → STARTPOPUP → PLAY through CheckStateTransition and SetState, and each
 * frame at or before PLAY updates stations, customers, assistants, the main character, hook and
 * map. The input manager, pumped from Update, calls MouseDown, MouseMove and MouseUp to drag a
 * held zombie onto the station its current queue names, chase a walking zombie or assistant, or
 * queue station tasks. CheckZombiesLeft decides when the level ends, and ShowLevelEnd records
 * metrics and picks the end popup or a recap.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;


class Interior : MonoBehaviour, InputHandler
{
	const int SCREEN_HEIGHT = 768;
	
	/// <summary>
	/// Managers built during the loading steps; each is also stored on the Singleton so other code
	/// can reach it, and OnDisable releases most of them.
	/// </summary>
	private UIManager				_uiManager;
	private ProtectFromZombieManager _protectFromZombieManager;
	private StationManager			_stationManager;
	private SceneElementManager		_sceneElementManager;
	private LevelCustomerManager	_levelCustomerManager;
	private AssistantManager		_assistantManager;
	private PowerUpManager			_powerupManager;
	private RepairManager			_repairManager;
	private CollectiblesManager		_collectibleManager;
	
	/// <summary>
	/// Cached in Awake; Update reads it from the first frame, so Awake must run first.
	/// </summary>
	private InputManager			_inputmanager;
	/// <summary>
	/// Added as a component in loading step 9; it calls ShowLevelEnd by name when its no-mess
	/// display finishes.
	/// </summary>
	private NoMessWindow			_nomessWindow;
	
	/// <summary>
	/// Station under the cursor when Fire1 or Fire2 was pressed; CharacterMouseUp only adds a task
	/// if the release hits this same station, and it is cleared on every release.
	/// </summary>
	private Station mouseDownStation = null;
	/// <summary>
	/// Station under a dragged zombie, refreshed on every mouse move; messed stations are replaced
	/// by null so a zombie cannot be dropped on them. Reset after each MouseUp.
	/// </summary>
	private Station lastHitStation = null;
	/// <summary>
	/// Customer grabbed on the last Fire1 press, null between clicks; it is also copied to the
	/// Singleton's _preTutorialZombie when a tutorial starts.
	/// </summary>
	private Customer holdZombie = null;
	/// <summary>
	/// Customer under the cursor, or the held one while dragging; the minus and equals cheat keys
	/// change its patience.
	/// </summary>
	private Customer _hoveredZombie = null;

	private MainCharacter _mainCharacter = null;
	private Map			_map;

	/// <summary>
	/// Set in loading step 0; a zombie released inside it without hitting a station keeps the
	/// position it was dropped at.
	/// </summary>
	private Rect draggableArea;
	private Hook _hook;
	
	/// <summary>
	/// Press position, compared with the release position in CharacterMouseUp to tell a click from
	/// a drag.
	/// </summary>
	private Vector2 mouseDownPoint;
	/// <summary>
	/// Frame counter for the in-game tutorial: -1 means idle, it is held at 0 while the
	/// TUTORIAL_INGAME layer exists, then counts up once per frame and starts the zombie timers
	/// when it reaches 10, ten frames after the layer is popped.
	/// </summary>
	private int _tutorialIteration = -1;

	/// <summary>
	/// Set by SceneClosed when the countdown ends; passed to CountProcessedZombies so the level can
	/// end even though not every zombie is done.
	/// </summary>
	private bool _timerUp = false;
	
	//visual stuff
	private Popup			_popup;
	private AnimatedPopup	_startPopup;
	private AnimatedPopup	_endPopup;

	/// <summary>
	/// Stage state, changed only through SetState so that entering a state also runs its side
	/// effects.
	/// </summary>
	private stageState	_state;
	/// <summary>
	/// _loadIdx picks the loading step; -1 means loading is finished and Update no longer advances
	/// it.
	/// </summary>
	private bool		_needLoad = true;
	private int			_loadIdx = 0;
	
	
	private bool showEffects = true;
	/// <summary>
	/// Set while the end-of-first-level tutorial bubble is shown; the next MouseUp calls
	/// ShowLevelEnd.
	/// </summary>
	private bool _showLevelEnd_afterclick = false;
	/// <summary>
	/// Set when the level ends while the character is still working; it blocks mouse input and
	/// makes CheckZombiesLeft wait until the work stops.
	/// </summary>
	private bool _showLevelEnd_aftertasks = false;

	/// <summary>
	/// Keeps the end popup from playing twice if ENDPOPUP is set again.
	/// </summary>
	private bool	_endPopupPlayed = false;
	
	//cached singleton references
	private CursorManager _cursorManager;
	
	/// <summary>
	/// Both are recomputed at the start of every gameplay Update from the input layers.
	/// </summary>
	private bool donotUpdate;
	private bool minigameLayerExists;
	
	// FOR DEBUG:
	private Text _debugText = null;

	/// <summary>
	/// Runs one loading step per call, chosen by _loadIdx, and Update increments the index after
	/// each call, so the steps run on consecutive frames. The order matters: later steps use
	/// earlier results, such as the layer numbers handed from manager to manager, the station
	/// manager's seat station given to the customer manager, and the main character's entity used
	/// as the zombie target.
	/// </summary>
	private void LoadByPercent()
	{
		
		// Update never advances from -1, so every call after the final step returns here.
		if(_loadIdx == -1)
		{    
			//for tutorials - should load after sceneelement manager has loaded and set first level:
			return;
		}
		else if(_loadIdx == 0)
		{
			// Step 0 sets up the session: tutorials, cursor, level indices, scene elements, the
			// prompt window, UI, map and metrics.
			Singleton.GetInstance().CheckCutSceneSave();

			// The tutorial manager is created only once, but its objects are reset and rebuilt for
			// every level.
			if(Singleton.GetInstance()._tutorialManager == null)
			{
				Singleton.GetInstance()._tutorialManager = new TutorialManager();
			}
			Singleton.GetInstance()._tutorialManager.ResetTutorialObjects();
			Singleton.GetInstance()._tutorialManager.CreateTutorialObjects();
	
			showEffects = Singleton.GetInstance()._useEffects;
			_cursorManager = Singleton.GetInstance()._cursorManager;
			
			
			//use sand casket pngs:

			if(Singleton.GetInstance()._currentTown == 3 || Singleton.GetInstance()._currentTown == 5 ||
				Singleton.GetInstance()._currentTown == 7)
					Singleton.GetInstance()._flipCaskets = true;
			

			// On the first town's first level this decides whether to run the tutorial level. If
			// any of the four tutorials is still needed, or a repeat was requested, the level
			// index becomes 0; otherwise it becomes 1. For example, a player who has finished all
			// four and did not ask for a repeat gets _currentLevelInTown 1 and _tutorialLevel
			// false.
			if(Singleton.GetInstance()._currentLevelInTown <= 1 && Singleton.GetInstance()._currentTown ==0)
			{
				//IF at start of game - will show tutorial - need to decrement _currentleveInTown here:
				bool isTutorialFirstLevel = Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("funeraria_level_0") ||
					Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("when_zombie_did_wake") || 
						Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("end_first_level") || Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("tutorial28") || 
							Singleton.GetInstance()._repeatTutorial;
				
				Singleton.GetInstance()._tutorialLevel = isTutorialFirstLevel;
				Singleton.GetInstance()._currentLevelInTown = isTutorialFirstLevel ? 0 : 1;					
				
				// The repeat request is consumed here, so it applies to a single load.
				Singleton.GetInstance()._repeatTutorial = false;
				
				// Marks the three opening tutorials as needed, so they run even when only
				// tutorial28 or the repeat flag chose the tutorial level.
				if(isTutorialFirstLevel)
				{
					Singleton.GetInstance()._tutorialManager.ForceTutorialNeeded("funeraria_level_0");
					Singleton.GetInstance()._tutorialManager.ForceTutorialNeeded("when_zombie_did_wake");
					Singleton.GetInstance()._tutorialManager.ForceTutorialNeeded("end_first_level");
				}
			}								

			Singleton.GetInstance()._fromInterior = true;
			Singleton.GetInstance()._Interior = true;
			Singleton.GetInstance()._sceneType = sceneType.INTERIOR;
			// Sixty frames per second also sets the pace of the loading steps, since each one
			// takes a frame.
			Application.targetFrameRate = 60;

#region SceneElementSetup
			_sceneElementManager = new SceneElementManager();
			Singleton.GetInstance()._sceneElementManager = _sceneElementManager;
			
			
			//Setup draggable area:
			//Anyhting above y:145 is plot
			//Anything right of wall is casket warmer
			if(_sceneElementManager._wallx < ConsVariable.SCREEN_WIDTH/2)
			{
				// The wall splits the floor. If the wall is in the left half, the draggable area
				// runs from the wall to the right edge; otherwise it runs from 0 to the wall. With
				// the wall at x 300, the area is Rect(300, 145, SCREEN_WIDTH - 300, 400).
				draggableArea = new Rect(_sceneElementManager._wallx, 145, ConsVariable.SCREEN_WIDTH - _sceneElementManager._wallx , 400);	
			}
			else
			{
				draggableArea = new Rect(0,145, _sceneElementManager._wallx, 400);	
			}

			// Needs to be placed before UI is initialized!!
			PromptWindow promptWindow = new PromptWindow();
			promptWindow.Initialize();
			Singleton.GetInstance()._promptWindow = promptWindow;				

			
#endregion
#region UISetup
			_uiManager = new UIManager(false);
			Singleton.GetInstance()._uiManager = _uiManager;
			
			
#endregion
#region CreateObjects
			_map = new Map();
			// The map is built for the scene element manager's active level, so the scene elements
			// must already exist.
			_map.SetMap(ConsVariable.DebugAabbZ, _sceneElementManager._activeLevel);
			Singleton.GetInstance()._map = _map;

			//Set the score to 0 at start of level
			Singleton.GetInstance()._metricsManager.ResetLevelScores();
			
			// The metrics record carries the level indices as they stand after the tutorial
			// adjustment above.
			Singleton.GetInstance()._metricsManager._activeLevelData.town = Singleton.GetInstance()._currentTown;
			Singleton.GetInstance()._metricsManager._activeLevelData.level = Singleton.GetInstance()._currentLevelInTown;
			
			SetLoadLayerText("Loading STATIONS");									
#endregion			
			
		}
		else if(_loadIdx == 1)
		{
			// Steps 1 to 6 chain drawing layers. Collectibles take the scene element manager's
			// current layer, the station manager starts one above it, and the customer and
			// assistant managers start from the previous manager's counter, so layers stack in
			// creation order.
			_stationManager = new StationManager();
			
			ConsVariable.CollectiblesLayer = _sceneElementManager._layerNumber;
			_sceneElementManager._layerNumber++;
			
			_stationManager.SetupStationManager( _sceneElementManager._layerNumber);
			_stationManager._layerNumber++;
			
			SetLoadLayerText("Loading ZOMBIES part 1/3");
			
		}
		else if(_loadIdx == 2)
		{
			// Customers load in thirds over three frames. The manager must be constructed here
			// with the station manager's seat station before parts 2 and 3 can run.
			_levelCustomerManager = new LevelCustomerManager( _stationManager._layerNumber, _stationManager._seatStation, string.Empty );
			_levelCustomerManager.LoadPart(1, 3);
			SetLoadLayerText("Loading ZOMBIES part 2/3");
			
		}
		else if(_loadIdx == 3)
		{
			_levelCustomerManager.LoadPart(2, 3);
			SetLoadLayerText("Loading ZOMBIES part 3/3");
			
		}
		else if(_loadIdx == 4)
		{
			_levelCustomerManager.LoadPart(3, 3);
			// The station manager is published only after all customers are loaded.
			Singleton.GetInstance()._stationManager = _stationManager;	
			
			
			SetLoadLayerText("Loading MAIN CHARACTER");			
		}
		else if(_loadIdx == 5)
		{
			// The main character is placed at the CharacterZ depth.
			_mainCharacter = new MainCharacter(ConsVariable.CharacterZ);
			
			SetLoadLayerText("Loading ASSISTANT and set timing");			
		}
		else if(_loadIdx == 6)
		{
			Singleton.GetInstance()._mainCharacter = _mainCharacter;
			Singleton.GetInstance()._customerManager = _levelCustomerManager;
			
			// The active level's details give the assistant manager its level index and supply the
			// level time for the countdown below.
			LevelDetails level = Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);					
			_assistantManager = new AssistantManager( _levelCustomerManager._layerNumber, level._index, true );
			Singleton.GetInstance()._assistantManager = _assistantManager;
			
			_map.ToggleWaypointView();
			
			// The timer object is always created, but it is only initialized and given to the UI
			// when the level has a positive time and is neither the tutorial level nor relaxed
			// mode. When it expires it calls SceneClosed on this component by name. For example,
			// with _leveltime 0 no countdown is set here, and PlayAfterTutorial has no timer to
			// start unless _ctimer was set elsewhere.
			GameObject sptimer = new GameObject();
			sptimer.name = "stage timer";
			Countdowntimer timer = sptimer.AddComponent<Countdowntimer>();
			if(level._leveltime > 0 && !Singleton.GetInstance()._tutorialLevel && !Singleton.GetInstance()._relaxedMode)
			{
				timer.Initialize(level._leveltime, "SceneClosed", sptimer, this, null);
				_uiManager._ctimer = timer;				
			}	
			
			SetLoadLayerText("Loading animated popups");	
		}
		else if(_loadIdx == 7)
		{
			//create the animated popups start + end:
			_startPopup = new AnimatedPopup();
			// Step 7 builds the start and end popups that CheckStateTransition and ShowLevelEnd
			// drive later.
			_startPopup.Initialize("levelstart", true);
			_endPopup = new AnimatedPopup();
			_endPopup.Initialize("level_end", true);

			//Pre-initializing for transitioning popups later
			Singleton.GetInstance()._animatedPopupManager.InitializePopup("ultra_loca", false);
			Singleton.GetInstance()._animatedPopupManager.InitializePopup("grave_job", false);
			Singleton.GetInstance()._animatedPopupManager.InitializePopup("omz", false);

			SetLoadLayerText("Loading POWER UPS");	
		}
		else if(_loadIdx == 8)
		{
			// Step 8 creates the zombie window, the protection manager, powerups and collectibles.
			ZombieWindow zombieWindow = new ZombieWindow();
			zombieWindow.Initialize();
			Singleton.GetInstance()._zombieWindow = zombieWindow;

			//powerups 
			_protectFromZombieManager = new ProtectFromZombieManager();
			Singleton.GetInstance()._protectFromZombieManager = _protectFromZombieManager;
			_protectFromZombieManager.Setup(_sceneElementManager._activeLevel);

			// Zombies chase the protection manager's VIP when the level has one, and the main
			// character otherwise.
			MoveableEntity mainTarget = _mainCharacter._entity;
			if(Singleton.GetInstance()._protectFromZombieManager._vip != null)
				mainTarget = Singleton.GetInstance()._protectFromZombieManager._vip._entity;

			_levelCustomerManager.SetZombieTargets( mainTarget );
			
			_powerupManager = new PowerUpManager(_stationManager, _levelCustomerManager);
			_powerupManager.SetInitialValues(1,1,1);
			Singleton.GetInstance()._powerupManager = _powerupManager;
			
			_collectibleManager = new CollectiblesManager();
			Singleton.GetInstance()._collectibleManager = _collectibleManager;
			
			SetLoadLayerText("preloading caskets, tutorials, clapping, and microgames");	
		}
		else if(_loadIdx == 9)
		{
			// Step 9 creates repair and the hook, hides caskets and gates, sets the tutorial
			// hitboxes and preloads audio and microgame textures.
			_repairManager = new RepairManager();
			_repairManager.Setup(_sceneElementManager._activeLevel);
			Singleton.GetInstance()._repairManager = _repairManager;
			
			_hook = new Hook();
			Singleton.GetInstance()._hook = _hook;
			
			// Gates are hidden using the station list, so stations must exist before this call.
			_stationManager.HideCaskets();
			_sceneElementManager.HideGates( _stationManager.GetStationList() );
			
			// Only the tutorial level gets its own hitboxes.
			if(_sceneElementManager._activeLevel == "funeraria_level_0")
			{
				_stationManager.SetTutorialHitboxes("funeraria_level_0");
			}

			// The no-mess window is added to this game object, so its lifetime follows the scene.
			_nomessWindow = gameObject.AddComponent<NoMessWindow>();
			_nomessWindow.SetCallback("ShowLevelEnd", this);
			Singleton.GetInstance()._noMessWindow = _nomessWindow;
	
			Singleton.GetInstance()._upgradeManager.CheckAchievementTrigger();

			Singleton.GetInstance()._clapManager.PreloadClap();

			PreloadMicrogameTextures();
			SetLoadLayerText("end");
		}
		else if(_loadIdx == 10)
		{
			//before starting - transition state:
			SetState(stageState.ENTRY);

			//all is loaded -
			_needLoad = false;
			// Step 10 sets the ENTRY state above, clears _needLoad so gameplay Update can run, and
			// sets -1 here so loading never repeats.
			_loadIdx = -1;

			//Start playing BGM here:
			string bgmName = Singleton.GetInstance()._qlsManager.GetBGM(Singleton.GetInstance()._currentTown);
			// The background music path is built from the town's BGM name.
			Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/"+bgmName, true);
			
			Singleton.GetInstance()._metricsManager._activeLevelData.timeStarted = Time.realtimeSinceStartup;

			//some things can be enabled now:
			foreach (Station station in _stationManager.GetStationList())
			{
				// Every other station is opened now. Seats, caskets and tonic stations stay closed
				// at this point.
				if( !station.IsSeat() && !station.IsCasket() && station._type != stationType.STATION_TONIC)
				{
					station.Open();
				}
			}
			
			//  FOR DEBUG:			
			if( _debugText == null && ConsVariable.AllowCheats)
			{
				// The on-screen debug text exists only when cheats are allowed; it is centred
				// horizontally at 92% of screen height and shared through the Singleton.
				GameObject guiObject = new GameObject();
				guiObject.name = "debug_text";
				_debugText = new Text();
				_debugText.TextWithOutline("", guiObject, "FontChizz22", TextWrapMode.NEWLINE, (int)(ConsVariable.SCREEN_WIDTH*0.8f), 1.0f);
				
				foreach(GUIText text in _debugText.GetAllGuiText())
				{
					text.anchor = TextAnchor.UpperCenter; 	
				}

				_debugText.SetPosition(ConsVariable.SCREEN_WIDTH/2, ConsVariable.SCREEN_HEIGHT*0.92f, 500); 
				_debugText.SetColor(ConsVariable.lightyellow, ConsVariable.darkbrown);
				
				Singleton.GetInstance()._debugText = _debugText;
			}

		}

	}
	

	/// <summary>
	/// When auto-pause is on and no loading, recap or minigame layer is active, losing focus brings
	/// up the pause window, if the Singleton allows a pause display. On the first loss the window
	/// is created and initialized without setting _autoPaused; on later losses it is shown again
	/// and _autoPaused is set. Regaining focus does nothing here.
	/// </summary>
	void OnApplicationFocus( bool focus )
	{
		Debug.Log ("OnApplicationFocus() - " + focus);
		 
		if (ConsVariable.AutoPause == false)
		{
			return;
		}
		
		if( Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.LOADING) || Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.RECAP) ||
			Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.MINIGAME) )
			return;

					
		if(!focus)
		{
			if(!Singleton.GetInstance().AllowPauseDisplay())
				return;

			if(Singleton.GetInstance()._pauseWindow == null)
			{
				Singleton.GetInstance()._pauseWindow = new PauseWindow();
				Singleton.GetInstance()._pauseWindow.Initialize();
			}
			else
			{
				Singleton.GetInstance()._pauseWindow.ShowPause();
				Singleton.GetInstance()._autoPaused = true;
			}
		}
		
	}

	/// <summary>
	/// With cheats on, the step label is shown; otherwise the loading layer shows random text.
	/// Nothing happens if the CLoadingLayer component is missing.
	/// </summary>
	private void SetLoadLayerText(string s)
	{
		CLoadingLayer loadLayer = gameObject.GetComponent<CLoadingLayer>();
		if (loadLayer != null)
		{
			if(ConsVariable.AllowCheats)
				loadLayer.SetText(s);
			else
				loadLayer.SetRandomText();
		}		
	}

	/// <summary>
	/// Runs before the first Update. It pushes the MAINGAME input layer with PROCESS_BELOW_LAYERS
	/// and registers this component, so the input manager dispatches mouse events to MouseDown,
	/// MouseMove and MouseUp. It also adds the loading layer component that SetLoadLayerText writes
	/// to.
	/// </summary>
	void Awake()
	{
		Singleton.GetInstance()._Interior = true;
		Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();

		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);
		_inputmanager = Singleton.GetInstance()._inputManager;
		
		gameObject.AddComponent<CLoadingLayer>();

		_showLevelEnd_afterclick = false;
	}
	

	/// <summary>
	/// Called by the countdown timer by name, and by the F cheat. It marks time as up, so
	/// CountProcessedZombies can report the level as finished, stops zombies still waiting, and
	/// tells the UI.
	/// </summary>
	public void SceneClosed()
	{
		_timerUp = true;
		_levelCustomerManager._timesUp = true;
		_levelCustomerManager.InactivateWaitingZombies();
		_uiManager.TimerUp();
	}
	
	/// <summary>
	/// Each frame, the loading step runs first. Then popups, cheat keys and the input pump run,
	/// then meters and tutorials, which update even while paused. Game logic runs only when there
	/// is no pause, recap, minigame or Singleton pause.
	/// </summary>
	void Update()
	{
		// Loading owns the frame: one step runs and the index advances unless it is -1.
		if( _inputmanager.LayerExist(eInputLayers.LOADING) )
		{
			LoadByPercent();
			_loadIdx = (_loadIdx != -1) ? ++_loadIdx : _loadIdx;
			return;
		}

		// Nothing runs during scene transitions or before loading has finished.
		if(Singleton.GetInstance()._transitioning || _needLoad)
			return;
		
		//update the popups regardless of time:
		if(_endPopup._active)
		{
			// Only one popup updates per frame, and the end popup takes precedence.
			_endPopup.Update();
		}
		else if(_startPopup._active)
		{
			_startPopup.Update();
		}

		CheckKeyInput();
		
		// Pause and recap layers stop game logic but still receive clicks through the input pump
		// below.
		donotUpdate = _inputmanager.LayerExist(eInputLayers.PAUSE) || _inputmanager.LayerExist(eInputLayers.RECAP);
		minigameLayerExists = _inputmanager.LayerExist(eInputLayers.MINIGAME);
		
		if ( !minigameLayerExists )
		{
			// clicking in the game should still work
			if (_state == stageState.PLAY ||  donotUpdate )
			{
				// These calls make the input manager dispatch the mouse events, including to this
				// component's handler methods, in the order move, down, up. There is no pumping
				// during a minigame, or outside PLAY unless a pause or recap window is up.
				Singleton.GetInstance()._inputManager.MouseMove();
				Singleton.GetInstance()._inputManager.MouseDown();
				Singleton.GetInstance()._inputManager.MouseUp();				
			}
		}

		// Powerups are switched on once the customer manager leaves its pre-zombie time, and only
		// while they are not yet enabled.
		if(!_powerupManager._enabled && !_levelCustomerManager._preZombieTime)
		{
			_powerupManager.ActivateUps();
		}
		
		Singleton.GetInstance()._uiManager.UpdateMeter();
		Singleton.GetInstance()._uiManager.UpdateTally();
		
		
		
		//Tutorial system needs to call this regardless if the timeScale = 0 (pause):
		Singleton.GetInstance()._tutorialManager.Update();
		
		// This early return skips the state machine, entity updates and Fire2 handling, while the
		// meter, tally and tutorials above have already been updated.
		if( donotUpdate || minigameLayerExists )//if pause, recap, etc:
		{

			return;
		}
		else if(Singleton.GetInstance().CheckPause())
		{
			return;
		}
		
		// State changes come before entity updates, so the frame that enters PLAY also updates
		// entities.
		CheckStateTransition();
		UpdateGameEntities();
		
		UpdateTutorials();
		
		MouseDown2(Input.mousePosition);
		MouseUp2(Input.mousePosition);
		
		_sceneElementManager.UpdateDoor();
		
		_collectibleManager.Update ();
		_powerupManager.Update(Time.deltaTime);
		
	}
	
	/// <summary>
	/// Runs only for states ordered at or before PLAY in stageState, so entities also move during
	/// entry and the start popup. When the protection manager reports the level over, the level end
	/// is shown.
	/// </summary>
	private void UpdateGameEntities()
	{
		if(_state <= stageState.PLAY)
		{
			
			_uiManager.UpdateTimer();	//progress bar		
			_stationManager.Update();
			_levelCustomerManager.Update();
			_assistantManager.Update();
			UpdateMovables();
			CheckZombiesLeft();
			_hook.Update();
			_map.Update();
			
			if(_protectFromZombieManager._endLevel)
				ShowLevelEnd();
			
		}
		
	}
	

	/// <summary>
	/// Starts any tutorial the tutorial manager has queued, passing the held zombie on through the
	/// Singleton, then advances the frame counter that starts the zombie timers ten frames after
	/// the in-game tutorial layer is gone.
	/// </summary>
	private void UpdateTutorials()
	{
		//check if tutorial manager is requesting to play a tutorial for a specific id - show it:
		string tutorialId = Singleton.GetInstance()._tutorialManager._tutorialToplay;
		// An empty id means no tutorial is waiting.
		if( tutorialId != string.Empty)
		{
			Singleton.GetInstance()._preTutorialZombie = holdZombie;
			Singleton.GetInstance()._tutorialManager.ActivateTutorial(null, this);
		}
				
		
		// The counter keeps rising after 10, so PlayAfterTutorial runs once per reset.
		if(_tutorialIteration != -1)
		{
			_tutorialIteration++;			
		}
		
		if(Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
		{
			_tutorialIteration = 0;
		}
		if(_tutorialIteration == 10)
		{
			PlayAfterTutorial(); //call the zombie timers:
		}
	
	}

	
	/// <summary>
	/// ENTRY moves on only when the main character and every assistant have entered; STARTPOPUP
	/// moves on as soon as the start popup stops being active.
	/// </summary>
	private void CheckStateTransition()
	{
		
		
		if(_state == stageState.ENTRY)
		{
			if(_mainCharacter._finishedEntering && _assistantManager._allAssistantsEntered)
			{
				SetState(stageState.STARTPOPUP);
			}
		}
		else if(_state == stageState.STARTPOPUP)
		{
			if(!_startPopup._active)
			{
				SetState(stageState.PLAY);
			}				
		}
		
	}
	
	/// <summary>
	/// Called when PLAY is entered. Zombie timers start at once on a level that needs no tutorial,
	/// and on the tutorial level when its tutorial is needed. On other levels that need a tutorial,
	/// the timers wait for _tutorialIteration to reach 10. Repair, collectibles and protection are
	/// told of the character's entry on every path.
	/// </summary>
	void StartLevel()
	{
		// Entering PLAY before the character has finished entering starts nothing.
		if(!_mainCharacter._finishedEntering)
		{
			return;	
		}
	
		_sceneElementManager.HideOverlay();	
		// Clearing the flag makes any later call return at the guard above, so the level starts
		// once.
		_mainCharacter._finishedEntering = false;
		_stationManager.StartStations();
		
		_collectibleManager.ActivateThisLayer ();
		
		// Fire the tutorial for the first time per level - the active node bubbles appear automatically.
		bool tutorialNeeded = Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded(Singleton.GetInstance()._activeLevel);
		// The activation call uses the level id even when no tutorial is needed; tutorialNeeded
		// was read first so it reflects the state before activation.
		Singleton.GetInstance()._tutorialManager.ActivateTutorial(Singleton.GetInstance()._activeLevel, this);

		//Timing is tricky sometimes - testing hacks might need to be here:
		TutorialHacks(tutorialNeeded);
		
		// The tutorial level runs its zombie timers during its scripted tutorial.
		if(Singleton.GetInstance()._tutorialLevel)
		{
			if(tutorialNeeded)
			{
				PlayAfterTutorial();
				_repairManager.OnBonnieEntry();
				_collectibleManager.OnBonnieEntry();
				_protectFromZombieManager.OnBonnieEntry();
				return;
			}
		}
		
		// Non-tutorial levels hold their zombie timers until UpdateTutorials counts past the
		// tutorial.
		if(tutorialNeeded)
		{
			//make zombies not show up until the bubbles are cleared
			//pausing doesn't count - it won't advance
			_repairManager.OnBonnieEntry();
			_collectibleManager.OnBonnieEntry();
			_protectFromZombieManager.OnBonnieEntry();
			return;	
		}
		

		PlayAfterTutorial();
		
		//start with a yawn!
		int idleID = UnityEngine.Random.Range(4,6);
		// Random.Range with integers excludes the upper bound, so the yawn clip is idle4 or idle5.
		_mainCharacter.PlayAnimation( "idle_front", "idle"+idleID.ToString(), 0.033f, false, true);
		_mainCharacter.PlayIdleLater();

		_repairManager.OnBonnieEntry();
		_collectibleManager.OnBonnieEntry();
		_protectFromZombieManager.OnBonnieEntry();
		

	}
	

	/// <summary>
	/// Adjusts customers for scripted tutorials. It assumes the level has at least two customers,
	/// because it indexes the first two directly. On the tutorial level it also starts the first
	/// entry timer and sets the frame counter to 0.
	/// </summary>
	public void TutorialHacks(bool tutorialNeeded)
	{
		if(Singleton.GetInstance()._tutorialLevel)
		{
			if(tutorialNeeded)
			{
				// Setting 0 here means PlayAfterTutorial also fires ten frames later, once the
				// in-game tutorial layer is gone.
				_tutorialIteration = 0;
				_levelCustomerManager._entryZombiesTimer[0].GetComponent<Countdowntimer>().StartTimer();
				_levelCustomerManager.GetAllCustomers()[0].SetMessingChance(0);
				_levelCustomerManager.GetAllCustomers()[1].SetMessingChance(0);
			}

			if(Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("when_zombie_did_wake"))
			{
				_levelCustomerManager.GetAllCustomers()[0].SetMessingChance(0);
				_levelCustomerManager.GetAllCustomers()[1].SetPatienceLevel(1);
				_levelCustomerManager.GetAllCustomers()[1].SetPatienceRate(0.5f);
				_levelCustomerManager.GetAllCustomers()[1].SetMessingChance(0);
			}
			
		}
		
		// In town 0, level 1, the first customer's messing chance is set to -1 while the messy
		// tutorial is still needed.
		if(Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("messy") && 
			Singleton.GetInstance()._currentTown == 0 && Singleton.GetInstance()._currentLevelInTown == 1)
		{
			_levelCustomerManager.GetAllCustomers()[0].SetMessingChance(-1);
		}

	}
	
	/// <summary>
	/// Starts every entry zombie timer and the level countdown if one was set; this can run both
	/// from StartLevel and from the frame counter.
	/// </summary>
	public void PlayAfterTutorial()
	{
		//call the zombie timers:
		for(int i=0; i<_levelCustomerManager._entryZombiesTimer.Count; i++)
		{
			_levelCustomerManager._entryZombiesTimer[i].GetComponent<Countdowntimer>().StartTimer();
		}
		if(_uiManager._ctimer != null)
		{
			_uiManager._ctimer.StartTimer();
		}
		
	}

	/// <summary>
	/// A chase replaces the character's normal update for that frame; zombie chases and assistant
	/// chases are checked in that order.
	/// </summary>
	private void UpdateMovables()
	{
		if (_mainCharacter == null)
		{
			return;
		}
		
		if (_mainCharacter.IsChasing())
		{
			ContinueZombieChase();
		}
		else if (_mainCharacter.IsChasingAsst())
		{
			ContinueAsstChase();
			return;
		}
		else
		{
			_mainCharacter.Update();
		}	
	}
	
	/// <summary>
	/// Steps the character toward the chased zombie using its current position and whether it is
	/// walking, and attacks on arrival. It returns true only when the chased id no longer matches a
	/// customer.
	/// </summary>
	private bool ContinueZombieChase()
	{
		Customer zombie = _levelCustomerManager.GetCustomerbyId(_mainCharacter._chasedZombieID);
		if ( zombie != null)
		{
			bool arrived = _mainCharacter.UpdateChase(zombie.IsWalking(),zombie._entity.GetPosition());
			if (arrived == true)
			{
				_mainCharacter.Attack(zombie);
			}
			return false;
		}
		else
		{
			return true;
		}
	}
	
	
	private bool ContinueAsstChase()
	{
		// The chase id holds the assistant's index here, because ChaseAssistant was given
		// asst._index.
		Assistant asst = _assistantManager.GetAssistantFromIndex(_mainCharacter._chasedZombieID);
		if (asst != null)
		{
			bool arrived = _mainCharacter.UpdateChase(asst.IsWalking(),asst._entity.GetPosition());
			if (arrived == true)
			{
				asst.WhackAssistant();
			}
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Input handler for presses; it always returns true. It is ignored while waiting for the
	/// end-of-level tasks or during a microgame. On the Fire1 press frame it records the point,
	/// tries to grab a customer and remembers the station under the cursor.
	/// </summary>
	public bool MouseDown (float x, float y)
	{
		if(_showLevelEnd_aftertasks)
			return true;

		if(Singleton.GetInstance()._microgameActive)
		{
			return true;
		}
		
		if ( Input.GetButtonDown("Fire1") )
		{
			mouseDownPoint.x = x;
			mouseDownPoint.y = y;
			
			holdZombie = _levelCustomerManager.CustomerClickTest(x, y);
			
			if(holdZombie != null)
			{
				holdZombie.HoldZombie();
				// The tutorial hears about the hit only if holding actually put the zombie in the
				// HELD state.
				if(holdZombie._state == CustomerState.HELD)
				{
					Singleton.GetInstance()._tutorialManager.SetEventAccept("ZombieHit");
				}
				
			}
			// The station is tested even when a zombie was grabbed; MouseUp decides later what to
			// do with it.
			mouseDownStation = _stationManager.StationsHitTest(x, y, true);												
		}
		
		return true;
	}
	
	
	/// Character can move around - it can cut a zombie, it can cure a zombie, it can repair a station
	void MouseDown2(Vector3 mpos)
	{
		// Called once per gameplay frame with the raw mouse position. A Fire2 press records the
		// station, and nothing happens while the character is entering or the level is waiting to
		// end.
		if(_showLevelEnd_aftertasks)
			return;
		
		if(_mainCharacter.IsEntering())
			return;
		
		// Fire2 is read from Input directly, not through the input manager's pump.
		if(Input.GetButtonDown("Fire2") )
		{
			mouseDownStation = _stationManager.StationsHitTest(mpos.x, mpos.y, true);		 				
		}
	}
	
	void MouseUp2(Vector3 mpos)
	{		
		// Releasing Fire2 during PLAY cancels the character's chase and every queued task, and
		// forgets the pressed station.
		if(_state < stageState.PLAY )
			return;
		
		if(_showLevelEnd_aftertasks)
			return;
		
		if(Input.GetButtonUp("Fire2") && _state == stageState.PLAY)
		{
			_mainCharacter.StopChaseThenIdle();
			_mainCharacter.RemoveAllTasks();
			
			mouseDownStation = null;
		}
	}
	
	private void CheckKeyInput()
	{
		// Cheat keys work only when cheats are allowed; the else-if chain handles at most one key
		// per frame, in this order.
		if( !ConsVariable.AllowCheats )
		{
			return;
		}
		else if(Input.GetKeyUp(KeyCode.A))
		{
			_assistantManager.PrintAssistantStates();
		}	
		else if(Input.GetKeyUp(KeyCode.B))
		{
			_mainCharacter.Debug_PrintState();
		}	
			
		else if(Input.GetKeyUp(KeyCode.C))
		{
			_sceneElementManager.CloseDoor();	
		}
		else if(Input.GetKeyUp(KeyCode.E))
		{
			Singleton.GetInstance()._currentLevel._score += 150;
			Singleton.GetInstance()._uiManager.UpdateMoneyText();	
		}
		else if(Input.GetKeyUp(KeyCode.F))
		{
			if(Singleton.GetInstance()._zombieWindowActive && Singleton.GetInstance()._zombieWindow!=null)
			{
				Singleton.GetInstance()._zombieWindow.Hide();
			}	
			
			// Ends the level early only when neither popup is active, by running the timer-expiry
			// path and then finishing every zombie.
			if(_startPopup == null || !_startPopup._active)
			{
				if(_endPopup == null || !_endPopup._active )
				{
					SceneClosed();
					_levelCustomerManager.FinishAllZombies();
				}	
			}				
		}
		else if(Input.GetKeyUp(KeyCode.H))
		{
			_debugText.SetVisible(false);	
		}
		else if(Input.GetKeyUp(KeyCode.I))
		{
			Singleton.GetInstance()._inputManager.PrintLayers();
			Debug.Log("Play state: " + _state);
		}
		else if(Input.GetKeyUp(KeyCode.L))
		{
			foreach(Station st in _stationManager.GetStationList())
			{
				if(st.IsCasket())
				{
					st.PlayCasket();
				}
			}
		}
		else if(Input.GetKeyUp(KeyCode.M))
		{
			_map.DebugStretcherPoints();
			_stationManager.PrintStates();
		}
		else if(Input.GetKeyUp(KeyCode.O))
		{
			_sceneElementManager.OpenDoor();	
		}
		else if(Input.GetKeyUp(KeyCode.P))
		{
			_mainCharacter.PoisonedState(true);	
		}
		else if(Input.GetKeyUp(KeyCode.S))
		{
			// Toggles speed: a time scale of exactly 1 becomes 2.5, and any other value, including
			// 2.5, goes back to 1.
			float trueTimeScale = Time.timeScale;
			Time.timeScale = 1.0f;
			if(trueTimeScale == 1)
				Time.timeScale = 2.5f;
		}
		else if(Input.GetKeyUp(KeyCode.T))
		{
			Singleton.GetInstance()._cheatTasks = !Singleton.GetInstance()._cheatTasks;
		}
		else if(Input.GetKeyUp(KeyCode.U))
		{
			_uiManager.Hide();	
		}
		else if(Input.GetKeyUp(KeyCode.V))
		{
			_uiManager.Show();	
		}
		else if(Input.GetKeyUp(KeyCode.W))
		{
			_map.ToggleWaypointView();	
		}
		else if(Input.GetKeyUp(KeyCode.X))
		{
			_mainCharacter.Debug_PrintState();	
		}		
		else if(Input.GetKeyUp(KeyCode.Z))
		{	
			_levelCustomerManager.Debug_InspectZombies();
			Station station = _stationManager.StationsHitTest(Input.mousePosition.x, Input.mousePosition.y, true);
			if(station != null)
			{
				if(station.GetOccupyingZombie()!= null)
				{
					Debug.Log("Station with zombie: " + station.GetOccupyingZombie()._zombieId + "   state: "+station.GetOccupyingZombie()._state);
				}
				else
				{
					Debug.Log("Station has no zombie");
				}
			}
		}
		else if(Input.GetKeyUp(KeyCode.Minus))
		{
			if(_hoveredZombie != null)
			{
				_hoveredZombie.DecrementPatienceLevel(false);
			}
		}
		else if(Input.GetKeyUp(KeyCode.Equals))
		{
			if(_hoveredZombie != null)
			{
				_hoveredZombie.IncrementPatienceLevel(1);
			}
		}
		else if(Input.GetKeyUp(KeyCode.Space))
		{
			// Text labels are created on first use, then every zombie's label is toggled.
			foreach(Customer zombie in _levelCustomerManager.GetAllCustomers())
			{
				if(zombie._text == null)
					zombie.CreateText();
				
				zombie._text.SetVisible(!zombie._text.GetVisible());
			}
		}
		

	}
	
	
	
	/// <summary>
	/// Every mouse move drives the drag and hover logic.
	/// </summary>
	public void MouseMove(float x, float y)
	{		
		UpdateHoldZombie(x,y);

	}
		
	/// <summary>
	/// Handles a release in one of three ways: with no zombie held, a character or assistant click;
	/// with a held zombie, a drop onto a station or a return to its current one; with a zombie that
	/// is walking, a chase. The drag state is then cleared and any queued level end or microgame is
	/// started.
	/// </summary>
	public bool MouseUp (float x, float y)
	{
		bool inputLayerClear = true;
		if(_showLevelEnd_aftertasks)
			return inputLayerClear;
		

		if(holdZombie == null)
		{
			CharacterMouseUp(x, y);	
			CheckAssistantMouseUp(x, y);
			inputLayerClear = true;
		}
		else if(holdZombie.IsHeld())
		{
			// The microgame queue is cleared before the character's callback, so only a request
			// raised during this release starts a microgame task at the end.
			Singleton.GetInstance()._queueMinigame = false;
			
			_mainCharacter.ProcessCallBack();
			
			
			// The && order matters: TestZombieWithStation checks lastHitStation for null before
			// _isOccupied is read.
			bool addable = TestZombieWithStation() && lastHitStation._isOccupied == false;

			//if it was the empty casket - do not allow to move the zombie
			if(lastHitStation != null && lastHitStation.IsCasket())
			{
				// A casket whose sprite is hidden cannot take a zombie.
				if(addable)
				{
					addable = lastHitStation.GetStationSprite().GetVisibility();
				}
			}

			//zombie lands on a station
			if(addable)
			{
				// A zombie moved between stations is removed from its old one first; the mess
				// tutorial reads that old station's mess flag.
				if(holdZombie._atStation != null) //zombie is moving from station to station, remove zombie from current station
				{
					holdZombie._atStation.RemoveZombies();
					CheckMessTutorial(holdZombie);
				}
				
				lastHitStation.SetZombieOnStation(holdZombie);
				
				holdZombie._atStation = lastHitStation;
				holdZombie.AttachedToStation();
			}
			else
			{
				// A rejected drop sends the zombie back to the station it came from; if it had
				// none, the draggable-area rules in MoveZombieAtStation apply.
				lastHitStation = holdZombie._atStation;
				MoveZombieAtStation(true);
			}
			
			// The held zombie is released on both the accepted and the rejected path.
			if(holdZombie != null)
			{
				holdZombie.ReleaseZombie();
			}
		}
		else if(holdZombie.IsWalking())
		{
			// holdZombie released while walking
			ChaseZombie(holdZombie);
			
		}
		
		// Station highlight scaling is undone and the drag state cleared after every release.
		_stationManager.ApplyScalingOnStations(true);
		lastHitStation = null;
		
		holdZombie = null;
		Singleton.GetInstance()._preTutorialZombie = holdZombie;
		
		//Special case if you just brush and want to change level - show popup after brushing:
		if(_showLevelEnd_afterclick)
		{
			// The end-of-first-level bubble delayed the level end until this click.
			ShowLevelEnd();
		}
		
		if(Singleton.GetInstance()._queueMinigame)
		{
			Singleton.GetInstance()._queueMinigame = false;
			_mainCharacter.StartMicrogameTask();
		}
		

		return inputLayerClear;
	}
	
	//shows the mess tutorial when a zombie leaves a messed station - first level of the first town only
	public void CheckMessTutorial(Customer zombie)
	{
		// Only in town 0, level index 1, for a zombie leaving a messed station while the messy
		// tutorial is still needed.
		if(Singleton.GetInstance()._currentTown != 0 || Singleton.GetInstance()._currentLevelInTown != 1)
			return;
		
		if(zombie == null || zombie._atStation == null)
			return;
		
		if(!zombie._atStation._isMessed || !Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded("messy"))
			return;
		
		Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial("messy");
		UpdateTutorials();
		
		Debug.Log("CheckMessTutorial() - " + Singleton.GetInstance()._tutorialManager.GetActiveTutorial());
		// The arrow points at the zombie unless a messed formalin station exists; with several,
		// the last one in the station list wins.
		Vector2 targetPos = zombie._entity.GetPosition();
		
		foreach(Station st in _stationManager.GetStationList())
		{
			if(st._type == stationType.STATION_FORMALIN && st._isMessed)
			{
				targetPos = st.GetStationSprite().GetPosition(true);
			}							
		}

		// The arrow is offset from the target. For a target at (600, 300) it sits at (550, 230).
		Singleton.GetInstance()._tutorialManager.SetArrowPosition(targetPos.x - 50, targetPos.y - 70);
		
		// When the target's x is past half of ConsVariable.SCREEN_HEIGHT, the active node moves
		// 250 pixels left and its y is flipped against the screen height.
		if(targetPos.x >  ConsVariable.SCREEN_HEIGHT/2) //180 degrees rotate the mask in this case:
		{
			Singleton.GetInstance()._tutorialManager.SetActiveNodePosition(targetPos.x - 250, ConsVariable.SCREEN_HEIGHT - targetPos.y);
		}
		
		// Popping the in-game tutorial layer lets the frame counter in UpdateTutorials start
		// running.
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.TUTORIAL_INGAME);	
	}
	
	/// <summary>
	/// A release over an assistant starts a chase toward it, keyed by its index.
	/// </summary>
	private void CheckAssistantMouseUp(float x, float y)
	{
		Assistant asst = _assistantManager.GetHitAssistant(x, y);
		if(asst == null)
		{
			return;
		}
		_mainCharacter.ChaseAssistant(asst._entity.GetPosition(),asst._index);
	}
	
	
	/// <summary>
	/// With nothing held, this picks the cursor: normal while a tutorial waits for a continue, then
	/// the hovered zombie's own cursor, then whack over an assistant, otherwise normal. With a held
	/// zombie, it moves the zombie with the mouse and updates the hovered station.
	/// </summary>
	private void UpdateHoldZombie(float x, float y)
	{		
		if(_mainCharacter != null)
		{
			//flag to start repair tasks if nothing held:
			_mainCharacter._startTaskImmediately = (holdZombie == null) ? true : false;
		}
		
		if(holdZombie == null)
		{
			_hoveredZombie = _levelCustomerManager.CustomerHoverTest(x, y);
			
			// The tutorial check comes first, so a waiting tutorial overrides every hover cursor.
			if(Singleton.GetInstance()._tutorialManager != null && Singleton.GetInstance()._tutorialManager._hasContinue)
			{
				_cursorManager.SetCursor(CursorType.NORMAL);
			}
			
			else if ( _hoveredZombie != null )
			{
				_cursorManager.SetCursor(_hoveredZombie._cursorState);
			}
			else if( _assistantManager.GetHitAssistantTest(x, y))		
			{
				_cursorManager.SetCursor(CursorType.WHACK);
			}
			else
			{
				_cursorManager.SetCursor(CursorType.NORMAL);
			}
		}
		else
		{
			if(holdZombie.IsHeld())
			{
				_hoveredZombie = holdZombie;
				// Stations are scaled for the station type the zombie's current queue asks for.
				_stationManager.ApplyScalingOnStations(false, (stationType)holdZombie.GetCurrentQueue()._station);
				// Screen pixels are divided by the Singleton's scale factors before the zombie is
				// positioned.
				holdZombie.SetPositionPixelInset(x / Singleton.GetInstance()._ScaleX, y/Singleton.GetInstance()._ScaleY, true);
				
				// Messed stations are treated as no hit, so the zombie does not snap onto them.
				lastHitStation = _stationManager.StationsHitTest(x,y);
				if(lastHitStation != null && lastHitStation._isMessed)
					lastHitStation = null;
				MoveZombieAtStation(false);		//hover station logic:			
			}
		}
	}
	
	/// <summary>
	/// Places the held zombie against lastHitStation or in free drag. While dragging, it snaps only
	/// to a station that passes TestZombieWithStation; on release it uses lastHitStation as set by
	/// MouseUp and puts the zombie at its station's depth.
	/// </summary>
	private void MoveZombieAtStation(bool mouseUp = false)
	{
		
		if(lastHitStation != null)
		{
			if(!mouseUp && !TestZombieWithStation())
				return;
				
			StationDetails station = Singleton.GetInstance()._qdsManager.GetStation(lastHitStation._StationIndexInQDS);
			Vector2 position = lastHitStation.GetStationSprite().GetCenter();
			// The sprite centre's y is flipped against the screen height before the seat and
			// positioning offsets are added.
			position.y = ConsVariable.SCREEN_HEIGHT - position.y;
			
			//Move the zombie to proper spot on casket:
			if(station._name == "Casket")
			{		
				holdZombie.UpdateCurrentAnimation("casket");
				
				
				// On a casket the zombie sits at the seat offset plus a per-zombie,
				// per-station-level offset, with that offset's y subtracted, and is drawn above
				// the lid.
				position += station._seat;
				Vector2 offset = Singleton.GetInstance()._positioningManager.GetOffset(
					holdZombie.GetIdInQDS(), lastHitStation.GetStationDetailIndex(), lastHitStation.GetStationLevel());
				
				holdZombie.SetPositionPixelInset(position.x + offset.x, position.y - offset.y, true);
				
				holdZombie.PositionZombieZAtStation( lastHitStation._zStart + lastHitStation._zombieZ );	//need to set zombie z - so it shows over casket lid				
				if(Singleton.GetInstance()._tutorialLevel)
				{
					if(mouseUp)
						Singleton.GetInstance()._tutorialManager.SetEventAccept("ZombieOnCasket");	
				}
				
			}
			else	//drop the zombie onto other stations:
			{
				holdZombie.UpdateStationAnimation(lastHitStation);
			}
		}
		else
		{
			// Without a station the zombie uses its drag animation at depth 50.
			holdZombie.UpdateDragAnimation();	//bring to the front:
			holdZombie.GetAnimatedSprite().GetSprite(0).SetZPosition(50);

			Vector3 mpos = Input.mousePosition;
			
			if(mouseUp)
			{				
				Station hitStation = _stationManager.StationsHitTest(mpos.x, mpos.y);

				// On release, hitting a station here, or dropping outside the draggable area, puts
				// the zombie back at _positionAfterWhacked.
				if(hitStation != null || draggableArea.Contains( new Vector2(mpos.x, mpos.y)) == false )
				{
					holdZombie.SetPositionPixelInset(holdZombie._positionAfterWhacked.x, holdZombie._positionAfterWhacked.y, false);					
				}					
			}					
		}
		
		// Once the zombie is settled on a station, it takes that station's z and its shadow is
		// hidden.
		if(mouseUp && holdZombie != null)
		{
			if(holdZombie._atStation != null)
			{
				holdZombie._entity._as.SetZPosition(holdZombie._atStation._zombieZ);
				holdZombie._entity.HideShadow();
			}
		}
	}
	
	/// <summary>
	/// True only if a station and a zombie with a current queue are both present, the station's QDS
	/// index equals the queue's station, and the station needs no repair. A zombie queued for
	/// station 2 over station 2 passes; the same station needing repair fails.
	/// </summary>
	private bool TestZombieWithStation()
	{
		
		return
				lastHitStation != null && holdZombie != null &&
				holdZombie.GetCurrentQueue()!= null && lastHitStation._StationIndexInQDS == holdZombie.GetCurrentQueue()._station &&
				lastHitStation.NeedsRepair() == false;
	}
	
	/// if the character clicks on one of the stations - add the task to the character
	private void CharacterMouseUp(float x, float y)
	{
		// Adds a task only when the press and release hit the same station, and only if that
		// station allows a task or the tonic can cure a poisoned character. A short click may also
		// add the item table task or move the character.
		if(_mainCharacter.IsEntering())
			return;
		
		_mainCharacter.StopRepairs();

		string error = "CharacterMouseUp ";
		Station station = _stationManager.StationsHitTest(x, y, true);		 //x and y are in screen pixels 
		
		
		//only the station that was mouse Downed on are valid
		bool playMoveSound = true;
		bool addSound = false;
		
		//add task
		if(station != null && station == this.mouseDownStation)
		{
			// A usable, unmessed tonic station accepts a task while the character is poisoned,
			// even if AllowCharacterTask says no.
			bool removesMess = mouseDownStation._isMessed == false && 
				mouseDownStation.GetStationType() == stationType.STATION_TONIC && _mainCharacter._poisoned && mouseDownStation._useable > 0;

			
			if(mouseDownStation.AllowCharacterTask() || removesMess )			
			{
				_mainCharacter.AddTask(station._stationID);
				playMoveSound = false; //Microgames will play the custom sound:
				error += " ADD TASK -";
				addSound = true;
			}				
		}
		
		//test for movement away from click - if click are far apart - idle movement is allowed to happen 
		double distance =  Math.Sqrt( Math.Pow(mouseDownPoint.x - x, 2) + Math.Pow(mouseDownPoint.y - y, 2));
		// A press at (100, 200) and a release at (103, 204) are 5 pixels apart. Beyond
		// radiusHitTest the release counts as a drag, and neither the item table task nor idle
		// movement happens.
		if(distance > ConsVariable.radiusHitTest)
		{
			playMoveSound = false;
		}
		
		// check the itemtable
		if(playMoveSound && Singleton.GetInstance()._repairManager.RepairItemTable() && 
		   Singleton.GetInstance()._repairManager._targetSprite.HitTest(x,y)) 
		{
			// The item table task is added only for a click with no station task, while repair
			// reports the item table and its sprite is hit.
			_mainCharacter.AddTask(ConsVariable.ITEMTABLE_TASK);
		}

		// Idle movement happens only above 90 scaled pixels, and y is flipped into texture
		// coordinates.
		if(playMoveSound && y > (90 * ConsVariable._ScaleX) ) //for upscale = true scale
		{
			//this should be based on the Y position and always play - anywhere in the play area - this is the actual click spot (not adjusted)		 	
			_mainCharacter.IdleMovement( (int)x, ConsVariable.SCREEN_HEIGHT - (int)y );	//convert to texture coordination to y
			error += " IDLE MOVEMENT - + " + y + " ";
		}
		
		// The queue sound plays only when a station task was added.
		if(addSound)
		{
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("queue",  false);		
		}
		
		mouseDownStation = null;
		station = null;
	
	}
	
	private void ChaseZombie(Customer zombie)
	{
		_mainCharacter.ChaseZombie(zombie._entity.GetPosition() ,zombie._zombieId, false); 		
	}
	
	public void CheckZombiesLeft()
	{
		// Level end is checked only during PLAY and while no no-mess or perfect window is open.
		if(_state != stageState.PLAY)
			return;
		
		if(_nomessWindow.IsActive())
			return;

		if(Singleton.GetInstance()._perfectWindowActive)
			return;


		int noMessBonus;
		
		//Level is over after all tasks are done:
		if(_showLevelEnd_aftertasks)
		{			
			// A deferred end waits until the character stops working, then shows the perfect
			// notice, the no-mess bonus or the end screen.
			if(_mainCharacter.IsWorking() == false)
			{
				noMessBonus =  _stationManager.GetCleanStationsBonus();
				
				// The perfect window takes precedence and the end is retried on a later frame,
				// since this method returns early while that window is active.
				if( ShowPerfectNotification(noMessBonus) )
				{
					return;	
				}
				
				if(noMessBonus > 0)
				{
					_nomessWindow.ShowNoMess(noMessBonus);
					_stationManager.PlayNoMessBonus();
				}
				else
				{
					ShowLevelEnd();
				}
			}			
			return;
		}
		
		//NORMAL ONE IF STATE PLAY:
		List<int> zombiesProc = _levelCustomerManager.CountProcessedZombies( _timerUp );
		
		//at state PLAY - showlevelend is false
		if(zombiesProc.Count > 0 && zombiesProc[0] > 0 && !_uiManager.IsRecapLoaded() && _showLevelEnd_afterclick == false) 		//if all done
		{			
			// A positive first element from CountProcessedZombies marks all zombies as handled. On
			// the tutorial level, until end_first_level is completed, the bubble is shown instead
			// and the end waits for the next click.
			if( _sceneElementManager._activeLevel == "funeraria_level_0" && !ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Contains("end_first_level"))
			{
				Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial("end_first_level");
				UpdateTutorials();
				//show the endfirstlevel bubble first:
				_showLevelEnd_afterclick = true;
				
				return;	
			}
			
			//Protect From Zombie end at noMoreZombies:
			_protectFromZombieManager.EndLevel();
			
			_mainCharacter.RemoveAllTasks();
			_powerupManager.HideHypnoticEffets();
			
			// If the character is mid-task, the end is deferred through _showLevelEnd_aftertasks;
			// otherwise the perfect notice, no-mess bonus or level end is shown right away.
			if( _mainCharacter.IsWorking() )
			{
				_showLevelEnd_aftertasks = true;
			}
			else
			{
				noMessBonus =  _stationManager.GetCleanStationsBonus();

				if( ShowPerfectNotification(noMessBonus) )
				{
					return;	
				}
				
				if(noMessBonus > 0)
				{
					_nomessWindow.ShowNoMess(noMessBonus);
					_stationManager.PlayNoMessBonus();
					Singleton.GetInstance()._metricsManager._activeLevelData.noMessBonus = true;
				}
				else
				{
					ShowLevelEnd();
				}
			}
		}
	}
	
	//should only be called at showlevel end state
	public bool ShowPerfectNotification(int bonus)
	{
		// Returns true when it shows the perfect window, which happens at most once per profile.
		// The condition is met when the total plus the bonus reaches the level's perfect score, or
		// when every customer was perfect. A total of 900 with a bonus of 150 against a perfect
		// score of 1000 gives 1050, so it qualifies.
		LevelDetails thisLevel = Singleton.GetInstance()._qlsManager.GetLevelDetails( Singleton.GetInstance()._activeLevel );
		
		if( Singleton.GetInstance()._currentLevel.GetTotal() + bonus >= thisLevel._perfect || _levelCustomerManager._allPerfect )
		{			
			if(ProfileManager.GetInstance().GetActiveProfile().HasSeenPerfectNotification())
			{
				Debug.Log ("HasSeenPerfectNotification");
				return false;
			}
			
			// The record is saved before the window opens, so it is never offered again.
			ProfileManager.GetInstance().GetActiveProfile().SavePerfectNotificationRecord();
			
			if(Singleton.GetInstance()._perfectWindow == null)
			{
				Singleton.GetInstance()._perfectWindow = new PerfectNotificationWindow();
			}

			Singleton.GetInstance()._perfectWindow.Initialize();
			Singleton.GetInstance()._perfectWindow.ShowPerfectNotification();
			
			return true;						
		}
		
		return false;
	}
	
	public void ShowLevelEnd()
	{
		// Metrics come first, so they are recorded whichever end screen follows.
		Singleton.GetInstance()._metricsManager._activeLevelData.score = Singleton.GetInstance()._currentLevel.GetTotal();
		int launchedCount = Singleton.GetInstance()._customerManager.CountProcessedZombies();
		// Escaped zombies are all customers minus those the parameterless count reports as
		// processed.
		int escapedCount = Singleton.GetInstance()._customerManager.GetAllCustomers().Count - launchedCount;
		Singleton.GetInstance()._metricsManager._activeLevelData.launchedZombies = launchedCount;
		Singleton.GetInstance()._metricsManager._activeLevelData.escapedZombies =  escapedCount;
		Singleton.GetInstance()._metricsManager._activeLevelData.timeEnd = Time.realtimeSinceStartup;
		
		_showLevelEnd_aftertasks = false;

		List<int> zombiesProc = _levelCustomerManager.CountProcessedZombies(_timerUp);
		LevelDetails thisLevel = Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
		
		
		//All good - show the end popup:
		if(Singleton.GetInstance()._currentLevel.GetTotal() >= thisLevel._goal)
		{
			// Reaching the goal schedules SetState(ENDPOPUP) by name after a one-second timer, and
			// sets ENDDELAY meanwhile; missing the goal shows a recap instead.
			_endPopup.SetEndData(zombiesProc[1], zombiesProc[2], true);

			//delay the running of endpopup by 1s
			GameObject gotimer = new GameObject();
			gotimer.name = "levelEnd timer";
			Countdowntimer timer = gotimer.AddComponent<Countdowntimer>();
			object[] param = new object[1];
			param[0] = stageState.ENDPOPUP;

			timer.Initialize(1.0f, "SetState", gotimer, this, param);
			timer.StartTimer();
			SetState(stageState.ENDDELAY);
			
			_sceneElementManager.ShowOverlay();
			_showLevelEnd_afterclick = false;
		}
		else
		{
			_sceneElementManager.ShowOverlay();
			_showLevelEnd_afterclick = false;
			
			// When protection failed, its own recap replaces the normal failure recap.
			bool spawnRecap = true;
			//Conclusion screen - that the player failed to protect the target:
			if(Singleton.GetInstance()._protectFromZombieManager != null && Singleton.GetInstance()._protectFromZombieManager._endLevel)
			{
				spawnRecap = false;
				Singleton.GetInstance()._uiManager.ProtectionFailedRecap();
			}
			
			if(spawnRecap)
				Singleton.GetInstance()._uiManager.CreateLevelRecap(zombiesProc[1], zombiesProc[2]); 			//createrecap - failed
		}
		
		int expert = 0, perfect = 0;
		string town = Singleton.GetInstance()._playerData.GetLevelNames()[Singleton.GetInstance()._currentTown];
		// The score saved for this level is read at index _currentLevelInTown - 1; expert and
		// perfect count only when that score is at most 0.
		int scoreAtLevel = Singleton.GetInstance()._playerData.GetScoreAtLevel(town, Singleton.GetInstance()._currentLevelInTown - 1);

		if(scoreAtLevel <= 0 && Singleton.GetInstance()._currentLevel.GetTotal() >= thisLevel._expert) 
		{
			expert = 1;
			if(Singleton.GetInstance()._customerManager._allPerfect)
				perfect = 1;
		}
		
		// An achievement increments when the saved count plus this level reaches the level count.
		// For example, 19 expert levels plus this one against 20 levels gives specialist.
		if(Singleton.GetInstance()._playerData.GetLevelsInExpert() + expert >= Singleton.GetInstance()._qlsManager.GetLevelCount())
			Singleton.GetInstance()._achievementManager.IncrementAchievement("specialist");

		if(Singleton.GetInstance()._playerData.GetLevelsPerfect() + perfect >= Singleton.GetInstance()._qlsManager.GetLevelCount())
			Singleton.GetInstance()._achievementManager.IncrementAchievement("saviour");
		
		Singleton.GetInstance().PlaySFX("game_end");
		
		Singleton.GetInstance()._metricsManager.SaveLevelScores();
	}
	
	public void ActivePowerUps()
	{
		
	}
	
	void OnDisable()
	{
		// Destroys the hook and the repair, collectibles and protection managers, drops the other
		// references, then clears listed textures and resets the Singleton's per-scene state.
		holdZombie = null;
		_hoveredZombie = null;

		if(_hook != null)
		{			
			_hook.DestroyHook();
		}

		_mainCharacter = null;
		_map = null;

		if(_protectFromZombieManager != null)
		{			
			_protectFromZombieManager.Destroy();
		}
		_protectFromZombieManager = null;
		
		if(_repairManager != null)
		{			
			_repairManager.Destroy();
		}
		_repairManager = null;
		
		
		if(_collectibleManager != null)
		{			
			_collectibleManager.Destroy();
		}

		_collectibleManager = null;
		_sceneElementManager = null;
		_levelCustomerManager = null;
		_stationManager = null;
		_mainCharacter = null;
		_assistantManager = null;
		Singleton.GetInstance()._noMessWindow = null;
		
		Singleton.GetInstance()._textureManager.DestroyListedTextures();
		Singleton.GetInstance().SinglesReset();
	}
	
	public void SetState(stageState s)
	{
		// The state is stored first, so code run inside each case sees the new value. States
		// without a case are only stored.
		_state = s;
		switch(_state)
		{
			
		case stageState.STARTPOPUP:
			
			// The cadaver achievement is counted when the start popup plays in town 0, level index
			// 1.
			if(Singleton.GetInstance()._currentLevelInTown ==1 && Singleton.GetInstance()._currentTown == 0)
			{
				Singleton.GetInstance()._achievementManager.IncrementAchievement("cadaver");
			}			

			_startPopup.Play();

			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("gamestart",  false);		
			
			break;
		

		case stageState.PLAY:
			
			StartLevel();
			break;
			
		case stageState.ENDPOPUP:
			// The flag stops the end popup from replaying if the timer or other code sets ENDPOPUP
			// again.
			if(!_endPopupPlayed)
			{
				_endPopup.Play();
				_endPopupPlayed = true;
			}
			break;
		
		}//end switch
	}
	
	public void SetDebugText(string text)
	{
		// Forwards only when cheats are allowed and the debug text was created in loading step 10.
		if(!ConsVariable.AllowCheats)
			return;
		
		if(_debugText == null)
		{
			return;
		}
		Singleton.GetInstance().SetDebugText(text);
		
	}
	
	
	/// <summary>
	/// Loads textures into the texture manager ahead of time: the shared microgame backgrounds, the
	/// face layout without the zombie, then the layouts of the microgames for the stations that
	/// this level's customers queue for.
	/// </summary>
	void PreloadMicrogameTextures()
	{
		//Preload the shared microgame backgrounds:
		List<XmlNode> list = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/MicroBG", "Canvas", "Rectangle");
		
		// Each Rectangle node's file name is requested from the MicroBG folder.
		foreach (XmlNode node in list)
		{
			XMLNodeDetails nd = XMLParser.GetNodeDetails(node);
			Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Interior/Micro/MicroBG/"+nd._filename);
		}
		
		//Preload the face layout, without the zombie itself:
		List<XmlNode> faceList = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/MicroBG/facelayout", "Canvas", "Rectangle");
		
		foreach (XmlNode node in faceList)
		{
			XMLNodeDetails nd = XMLParser.GetNodeDetails(node);
			// Face layout nodes whose name contains mg_zombie are not loaded.
			if(nd._name.Contains("mg_zombie"))
			{
				continue;
			}
			Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Interior/Micro/MicroBG/"+nd._filename);
		}
		
		//Preload all textures for the types used in this level - up to 3 slots (7 limit)
		LevelDetails level = Singleton.GetInstance()._qlsManager.GetLevelDetails( Singleton.GetInstance()._activeLevel );
		List<LevelCustomerDetails> zombies = level.GetLevelCustomerDetails();
		
		// Collects distinct station ids from queues of type 1, in customer order, leaving a
		// customer's queue list once three ids are gathered.
		List<int> stations = new List<int>();
		for(int i=0; i < zombies.Count; i++)
		{
			LevelCustomerDetails zomb = zombies[i];
			
			foreach(MoveQueue queue in zomb.GetQueues())
			{
				if(queue._type == 1) //Station only
				{
					if(!stations.Contains(queue._station))
					{
						stations.Add(queue._station);
						if(stations.Count >= 3)
							break;
					}
				}
			}
		}
		
		//preload the textures for the 3 types:
		List<string> exceptions = new List<string>();

		for(int i=0; i < stations.Count; i++)
		{
			// Each station id is cast directly to eMinigamesType to pick the microgame layout.
			eMinigamesType st = (eMinigamesType)stations[i];
			string path = string.Empty;
			string quads = string.Empty;
			int maxID = -1;
			
			exceptions.Clear();
			exceptions.Add("button");
			exceptions.Add("header_bubble");
			exceptions.Add("moodframe");
			exceptions.Add("holder");

			
			// Each case sets the layout file to parse, the folder prefix for textures, and extra
			// name substrings to skip.
			switch(st)
			{
				case eMinigamesType.CASKET:
				
					path = "Images/LevelDetails/Interior/Micro/Casket/base";
					quads = "Images/LevelDetails/Interior/Micro/Casket/";
					break;
				
				case eMinigamesType.ZOMBIFIX:
				
					path = "Images/LevelDetails/Interior/Micro/FixBody/fix";
					quads = "Images/LevelDetails/Interior/Micro/FixBody/";
					
					exceptions.Add("hover");
					exceptions.Add("zombie");
					break;
				
				case eMinigamesType.SUITUP:
				
					path = "Images/LevelDetails/Interior/Micro/SuitUp/fashion";
					quads = "Images/LevelDetails/Interior/Micro/SuitUp/";
					// With maxID 14, only the first 14 layout nodes are considered.
					maxID = 14;
					break;
				
				
				case eMinigamesType.FORMALIN:
				
					path = "Images/LevelDetails/Interior/Micro/Formalin/viallayout";
					quads = "Images/LevelDetails/Interior/Micro/Formalin/";
					break;
				
				
				case eMinigamesType.FACEFIX:			//the retouch one
				
					path = "Images/LevelDetails/Interior/Micro/Retouch/makeup";
					quads = "Images/LevelDetails/Interior/Micro/Retouch/";
					exceptions.Add("icon");
					break;

				
				case eMinigamesType.VOODOO:			//the initial template
				
					path = "Images/LevelDetails/Interior/Micro/Voodoo/voodoo";
					quads = "Images/LevelDetails/Interior/Micro/Voodoo/";
					
					exceptions.Add("zombie");
					break;
				

				case eMinigamesType.FEEDING:			//the initial template
				
					path = "Images/LevelDetails/Interior/Micro/Feeding/feeding";
					quads = "Images/LevelDetails/Interior/Micro/Feeding/";
					exceptions.Add("zombie");
					exceptions.Add("food");
					break;
				
			
				case eMinigamesType.PHOTO:			//the initial template
				
					path = "ges/LevelDetails/Interior/Micro/Photo/photo";
					quads = string.Empty;
					break;



			}//end switch
			
			// Types without a case, and PHOTO with its empty prefix, load nothing.
			if(path == string.Empty || quads == string.Empty)
				continue;
			
			//make List of textures that started with path and are not exceptions, preload unique elements from there
			List<XmlNode> nodeList = XMLParser.ParseXMLByElementName(path, "Canvas", "Rectangle");
				
			// subIndex counts every node, including skipped ones, so maxID limits layout nodes and
			// not loaded textures.
			int subIndex = 0;
			foreach (XmlNode node in nodeList)
			{
				XMLNodeDetails nd = XMLParser.GetNodeDetails(node);
				subIndex++;
				if(maxID > 0 && subIndex > maxID)
					break;
				
				// A node is skipped when its name contains any exception substring, for example a
				// name containing button.
				bool skip = false;
				foreach(string exception in exceptions)
				{
					if(nd._name.Contains(exception))
					{
						skip = true;
						break;
					}
					
				}
				
				if(skip)
				{
					continue;
				}
				
				//totally awkward - fixing this "00notX2" issue
				string newfilename = nd._filename;
				// For FORMALIN, the first three nodes load two variants instead of the plain name:
				// a file named vial loads vial1 and vial2.
				if(st == eMinigamesType.FORMALIN)
				{
					if(subIndex == 1 || subIndex == 2 || subIndex ==3)
						newfilename +="1";
				}
				Singleton.GetInstance()._textureManager.GetTexture(quads + newfilename);
				
				//Have to insert the other exceptional names here:
				if(st == eMinigamesType.FORMALIN)
				{
					if(subIndex == 1 || subIndex == 2 || subIndex ==3)
						Singleton.GetInstance()._textureManager.GetTexture(quads + nd._filename+"2");
				}
			}
			
		}//end stations loop		
		
		
	}//end preload

	
	
}
