/*
 * Holds one lazily created object that builds and owns the game's managers, the current scene's
 * windows and actors, and shared settings, and it also runs a global pause. On the first call,
 * GetInstance runs the constructor, which checks for corrupted files before creating managers.
 * Pause works through paired lists: running timers, interpolations and animations are copied into
 * "Live" lists and frozen, then GlobalResume restarts only those and clears the lists.
 * SinglesReset tears down scene objects between games. Slider is a draggable knob that fires a
 * reflection callback, and SoundFader ramps both volumes to zero, then stops all sounds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

class Singleton
{
	/// <summary>
	/// Backing field for GetInstance. It stays null until the first call, and IsInitialized reports
	/// whether that call has happened.
	/// </summary>
	private static Singleton _instance;
	public Texture2DManager _textureManager;
	public PrefabManager _prefabManager;
	public QDSManager _qdsManager;
	public QLSManager _qlsManager;
	public StringManager _stringManager;
	public UpgradeManager _upgradeManager;
	public CurrentLevelManager _currentLevel;
	public MinigameManager _minigameManager;
	public StationParticleEffectsManager _particleManager;
	public ProgressionData _playerData;
	public InputManager _inputManager;
	public BuyablesManager _buyableManager;
	public SoundManager _soundManagerGameobject;
	public List<GameObject> _debugGameObjects;
	public OptionsData _optionsData;
	public TutorialManager _tutorialManager;
	public AchievementManager _achievementManager;
	public WeaponsManager _weaponsManager;
	public Browser _browser;
	public PositioningManager _positioningManager;

	/// <summary>
	/// The unsuffixed list of each pair holds every registered object. The Live list holds only
	/// those that were running when the pause began, so resume restarts exactly those and leaves
	/// already stopped ones stopped.
	/// </summary>
	public List<Countdowntimer> _countdowntimerList;
	public List<Countdowntimer> _countdowntimerListLive;
	public List<PointInterpolate> _interpolationList;
	public List<PointInterpolate> _interpolationListLive;
	public List<AnimatedSpriteController> _animatedSpriteController;
	public List<AnimatedSpriteController> _animatedSpriteControllerLive;

	public sceneType _sceneType;

	public bool _handleAppQuit = true;
	public bool _ReScaleAllSprites = false;
	public bool _ShowOptions = false;
	public bool _PrevFullScreen;
	public bool _optionsToggledFullscreen;

	public float _ScaleY = 1f;
	public float _ScaleX = 1f;

	public SceneElementManager _sceneElementManager;
	public StationManager _stationManager;
	public CollectiblesManager _collectibleManager;
	public PowerUpManager _powerupManager;
	public RepairManager _repairManager;
	public ProtectFromZombieManager _protectFromZombieManager;
	public MainCharacter _mainCharacter;
	public LevelCustomerManager _customerManager;
	public AssistantManager _assistantManager;

	public PauseWindow _pauseWindow;
	public ConfirmationWindow _confirmationWindow;
	public PromptWindow _promptWindow;
	public UpgradeWindow _upgradeWindow;
	public UpgradeHover _upgradehover;
	public OptionsWindow _optionsWindow;
	public RelaxedWindow _relaxedWindow;
	public UIManager _uiManager;
	public Map _map;
	public Hook _hook;
	public ProfilesWindow _profileWindow;
	public CreateWindow _createWindow;
	public DeleteWindow _deleteWindow;
	public TutorialWindow _tutorialWindow;
	public ZombieWindow _zombieWindow;
	public bool _zombieWindowActive;
	public PerfectNotificationWindow _perfectWindow;
	public bool _perfectWindowActive;

	public ClappingManager _clapManager;
	public NoMessWindow _noMessWindow;

	/// <summary>
	/// Starts at -1, before any town has been entered. No code in this class changes it.
	/// </summary>
	public int _lastTownEntered = -1;
	public int _currentLevelInTown = 1;
	public string _minigame = "StoneDef";
	public int _loadedMiniGameLevel = 1;
	public int _currentTown = 0;
	public float _floorLayer = 1f;
	public float _floorY = 100f;

	public bool _isMinigame = false;
	public bool _Interior = false;

	public string _activeLevel;
	public string _activeTown;
	public bool _cheatTasks;

	public bool _queueMinigame;
	public bool _fromInterior;

	/// <summary>
	/// Default volumes. They match the 0.33 that SoundFader uses as its default starting level.
	/// </summary>
	public float _BGMvolume = 0.33f;
	public float _SFXvolume = 0.33f;
	public bool _repeatTutorial = false;
	public bool _fullscreen = true;
	public bool _useEffects = true;
	public bool _isReplay = false;
	public string _loadedMiniGame = string.Empty;
	public string _cutsceneXML = string.Empty;
	public bool _isEndCredits = true;

	public Customer _preTutorialZombie;
	public bool _tutorialLevel;

	public bool _autoPaused;

	public CursorManager _cursorManager;

	public AnimatedPopupManager _animatedPopupManager;

	public XMLManager _xmlManager;
	public MetricsManager _metricsManager;

	public bool _microgameActive;
	public bool _relaxedMode;

	//map selected level and town
	public int _tempLevel;
	public int _tempTown;
	public bool _levelselectShowLevels = false;

	public string _applicationToLoad;

	/// <summary>
	/// Backs CheckPause and Paused. GlobalPause sets it, and GlobalResume and SinglesReset clear
	/// it.
	/// </summary>
	private bool _pauseflag = false;
	/// <summary>
	/// PauseMovements sets this, either on its own or through GlobalPause. Only GlobalResume and
	/// SinglesReset clear it.
	/// </summary>
	private bool _movementPause = false;

	//support
	public bool _CheatLevels;
	public BlackOverlay _blackSprite;
	public bool _customcursor;
	public bool _transitioning;

	public bool _flipCaskets = false;
	/// <summary>
	/// One-shot gate: AllowLog arms it, and the next Log call consumes it.
	/// </summary>
	private bool _allowLog = false;
	/// <summary>
	/// Together with _nextPowerUp, this holds a power-up shower that is put off until GlobalResume.
	/// </summary>
	private bool _hasPowerUp =false;
	private POWERUPS _nextPowerUp = POWERUPS.GARLIC;

	//corrputFile handling.
	public  List<string> _corruptedFiles;
	public bool _mainFileCorrupted = false;
	public Text _debugText;
	


	/// <summary>
	/// Private, so the only instance comes from GetInstance.
	/// </summary>
	private Singleton()
	{
		Debug.Log("CREATING singleton");
		// The corruption check runs first, so the flag and the list are filled before any manager
		// below loads data.
		CorruptDataChecker check = new CorruptDataChecker();
		check.CheckFiles();
		_mainFileCorrupted = check.mainFileCorrupted;
		_corruptedFiles = check.corruptList;
		// Create any managers or variables here
		ProfileManager.GetInstance();
		_inputManager = new InputManager();
		_buyableManager = new BuyablesManager();
		_animatedSpriteController = new List<AnimatedSpriteController>();
		_animatedSpriteControllerLive = new List<AnimatedSpriteController>();
		_countdowntimerList = new List<Countdowntimer>();
		_countdowntimerListLive = new List<Countdowntimer>();
		_interpolationList = new List<PointInterpolate>();
		_interpolationListLive = new List<PointInterpolate>();
		_textureManager = new Texture2DManager();
		_prefabManager = new PrefabManager();
		_qdsManager = new QDSManager();
		_qlsManager = new QLSManager();
		_upgradeManager = new UpgradeManager();
		_currentLevel = new CurrentLevelManager();
		_minigameManager = new MinigameManager();
		_debugGameObjects = new List<GameObject>();
		_particleManager = new StationParticleEffectsManager();
		// The levels-per-town count comes from _qlsManager, so that manager must exist before
		// _playerData is built.
		_playerData = new ProgressionData(_qlsManager.GetLevelsPerTown());
		_stringManager = new StringManager("TextBank");

		_optionsData = new OptionsData();

		_tutorialManager = null;
		_achievementManager = new AchievementManager();
		_zombieWindow = null;
		_clapManager = new ClappingManager();
		_animatedPopupManager = new AnimatedPopupManager();
		_positioningManager = new PositioningManager();
		_xmlManager = new XMLManager();
		_xmlManager.LoadCharacterAnimations();
		_xmlManager.LoadZombieAnimations();
		_metricsManager = new MetricsManager();

		_sceneType = sceneType.INTERIOR;

		// SoundManager and CursorManager are MonoBehaviours, so they are added as components to
		// new GameObjects rather than created with new.
		GameObject soundGO = new GameObject();
		_soundManagerGameobject = soundGO.AddComponent<SoundManager>();
		GameObject cursor = new GameObject();
		_cursorManager = cursor.AddComponent<CursorManager>();

		_loadedMiniGame = string.Empty;
		_pauseflag = false;
		_movementPause = false;
		_floorLayer = 1f;
		_floorY = 100f;
		_ReScaleAllSprites = false;
		_ShowOptions = false;

		_browser = new Browser();
		// Captures Unity's fullscreen state at the moment the object is created.
		_PrevFullScreen = Screen.fullScreen;


		_levelselectShowLevels = false;

		// Copies the scale factors, both 1 here, into ConsVariable. Slider reads them there to
		// convert mouse coordinates.
		ConsVariable._ScaleX = _ScaleX;
		ConsVariable._ScaleY = _ScaleY;
	}

	/// <summary>
	/// Resets singletons when the game restarts
	/// </summary>
	public void SinglesReset()
	{
		// Scene objects are destroyed first, while their references are still set. Nulling the
		// fields below first would leave them unreachable.
		DestroyGameAssets();
		_clapManager.Destroy();

		_confirmationWindow = null;
		_promptWindow = null;
		_upgradeWindow = null;
		_upgradehover = null;
		_optionsWindow = null;
		_profileWindow = null;
		_createWindow = null;
		_deleteWindow = null;
		_tutorialWindow = null;
		_weaponsManager = null;
		_protectFromZombieManager = null;
		_sceneElementManager = null;
		_stationManager = null;
		_collectibleManager = null;
		_powerupManager = null;
		_repairManager = null;
		_mainCharacter = null;
		_pauseWindow = null;
		_uiManager = null;
		_hook = null;
		_preTutorialZombie = null;
		_tutorialLevel = false;
		_zombieWindow = null;
		_perfectWindow = null;
		_noMessWindow = null;

		// Clearing the Live lists discards any objects frozen by a pause without resuming them.
		// The pause flags are also reset below.
		_countdowntimerList.Clear();
		_countdowntimerListLive.Clear();
		_interpolationList.Clear();
		_interpolationListLive.Clear();
		_animatedSpriteController.Clear();
		_animatedSpriteControllerLive.Clear();
		_animatedPopupManager.Clear();

		_currentLevel.Reset();
		_inputManager.ClearLayer();
		_buyableManager.ResetStationData();

		// Destroy runs only when a tutorial manager exists, but the field is nulled either way.
		if(_tutorialManager!=null)
			_tutorialManager.Destroy();
		_tutorialManager = null;

		_particleManager.ClearParticleBank();
		_prefabManager.ClearBank();
		_debugGameObjects.Clear();
		_sceneType = sceneType.INTERIOR;

		// The overlay is destroyed and nulled so that the next ShowBlackLayer builds a new one.
		if (_blackSprite != null)
			_blackSprite.DestroyOverlay();
		_blackSprite = null;

		_pauseflag = false;
		_movementPause = false;
		_autoPaused =false;
		_microgameActive=false;
		_queueMinigame = false;
		_hasPowerUp = false;

		_floorLayer = 1f;	
		_floorY = 100f;

		// While the options screen is showing, the rescale flag and the stored options data are
		// left untouched.
		if (!_ShowOptions)
		{
			_ReScaleAllSprites = false;
			_optionsData.LoadData();
		}
		_flipCaskets = false;
		// Relaxed mode follows the active profile. With no active profile, the previous value
		// stays.
		if(ProfileManager.GetInstance().GetActiveProfile() != null)
			_relaxedMode = ProfileManager.GetInstance().GetActiveProfile()._relaxMode;
		
		_textureManager.ClearTextures();
		_metricsManager.Clear();

		_debugText = null;
	}

	/// <summary>
	/// Each destroy call has its own null check, so this works even when only some scene objects
	/// were ever created. Apart from _debugText, the references are nulled afterwards by
	/// SinglesReset.
	/// </summary>
	private void DestroyGameAssets()
	{
		if (_weaponsManager != null)
			_weaponsManager.Destroy();
		if(_map!=null)
			_map.Destroy();
		if (_mainCharacter != null)
			_mainCharacter.DestroyMainCharacter();
		if (_powerupManager != null)
			_powerupManager.DestroyPowerManager();
		if (_sceneElementManager != null)
			_sceneElementManager.DestroySceneManager();
		if (_stationManager != null)
			_stationManager.DestroyStationManager();
		if (_customerManager != null)
			_customerManager.DestroyCustomerManager();
		if (_assistantManager != null)
			_assistantManager.DestroyAssistantManager();
		if (_confirmationWindow != null)
			_confirmationWindow.Destroy();
		if (_uiManager != null)
			_uiManager.DestroyUI();
		if (_promptWindow != null)
			_promptWindow.DestroyWindow();
		if (_zombieWindow != null)
			_zombieWindow.Destroy();
		if (_perfectWindow != null)
			_perfectWindow.Destroy();
		if (_pauseWindow != null)
			_pauseWindow.Destroy();
		if (_debugText != null)
			_debugText.DestroyText();
		_debugText = null;
	}

	/// <summary>
	/// Pauses the game
	/// </summary>
	public void GlobalPause()
	{
		_pauseflag = true;

		// Only active timers are captured, so timers that were already inactive are not restarted
		// on resume. The Live list is emptied only by GlobalResume and SinglesReset.
		foreach(Countdowntimer c in _countdowntimerList)
		{
			if(c.IsActive())
				_countdowntimerListLive.Add( c );
		}

		foreach(Countdowntimer cl in _countdowntimerListLive)
		{
			// Pause(false) here pairs with Pause(true) in GlobalResume.
			cl.Pause(false);
		}

		// Each animation's _play flag is read before it is cleared, so the Live list records
		// exactly which animations were running.
		foreach(AnimatedSpriteController a in _animatedSpriteController)
		{
			if( a._play )
				_animatedSpriteControllerLive.Add( a );
		}

		foreach(AnimatedSpriteController al in  _animatedSpriteControllerLive )
		{
			al._play = false;
		}
		PauseMovements();
	}

	public bool CheckPause()
	{
		return _pauseflag;
	}

	/// <summary>
	/// Freezes only interpolations. GlobalPause calls this, and it can also be called alone, in
	/// which case MovementPaused reports true while Paused stays false.
	/// </summary>
	public void PauseMovements()
	{
		_movementPause = true;
		foreach(PointInterpolate p in _interpolationList)
		{
			if( p._update )
				_interpolationListLive.Add( p );
		}
		
		foreach(PointInterpolate pl in _interpolationListLive)
		{
			pl._update = false;
		}
	}


	/// <summary>
	/// Undoes GlobalPause and PauseMovements. Each object in a Live list is restarted and the list
	/// is then cleared.
	/// </summary>
	public void GlobalResume()
	{
		_pauseflag = false;
		_movementPause = false;
		foreach(Countdowntimer cl in _countdowntimerListLive)
		{
			cl.Pause(true);
		}
		_countdowntimerListLive.Clear();
		
		foreach(PointInterpolate pl in _interpolationListLive)
		{	
			pl._update = true;
		}
		_interpolationListLive.Clear();

		
		foreach(AnimatedSpriteController al in  _animatedSpriteControllerLive )
		{
			al._play = true;
		}
		_animatedSpriteControllerLive.Clear();

		// Restores the whack cursor, but only in the WHACK scene and only when the loaded minigame
		// name contains "WHACKB".
		if(_sceneType == sceneType.WHACK && _loadedMiniGame.Contains("WHACKB"))
		{
			_cursorManager.SetCursor(CursorType.WHACK);
		}

		// A power-up queued by PowerUpAfterPause fires once here. The flag is cleared even when no
		// power-up manager exists, so in that case the request is dropped.
		if(_hasPowerUp)
		{
			_hasPowerUp = false;
			if(_powerupManager!=null)
				_powerupManager.StartShower(_nextPowerUp);
		}
	}

	/// <summary>
	/// The first call builds the instance, which runs the file check and creates every manager.
	/// Later calls return the same object.
	/// </summary>
	public static Singleton GetInstance()
	{
		if(_instance == null)
		{
			_instance = new Singleton();
			Debug.Log("CREATED Singleton INSTANCE");
		}
		return _instance;
	}

	public static bool IsInitialized()
	{
		return _instance != null;
	}

	/// <summary>
	/// Forwards to the SoundManager component created in the constructor.
	/// </summary>
	public void PlaySFX(string sfx, bool loop=false)
	{
		_soundManagerGameobject.PlaySFX(sfx, loop);
	}
	
	public void StopSFX(string sfx)
	{
		_soundManagerGameobject.StopSFX(sfx);
	}

	/// <summary>
	/// Returns if the game is paused
	/// </summary>
	public bool Paused()
	{
		return _pauseflag;
	}

	public bool MovementPaused()
	{
		return _movementPause;
	}


	/// <summary>
	/// Check for cutscene that needs to be added
	/// </summary>
	public void CheckCutSceneSave()
	{
		// Needs an active profile. _cutsceneXML is cleared only when the name is newly added and
		// saved, so a name already recorded stays pending.
		if (_cutsceneXML != string.Empty)
		{
			if (!ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Contains(_cutsceneXML))
			{
				ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Add(_cutsceneXML);
				ProfileManager.GetInstance().GetActiveProfile().SaveCutscenes();
				_cutsceneXML = string.Empty;
			}
		}
	}

	public void EndSurvey()
	{
		// Returns without opening anything when no browser exists or cheats are enabled.
		if (_browser == null || ConsVariable.AllowCheats == true)
			return;
		_browser.OpenNamedURL("endsurvey");
	}

	/// <summary>
	/// use for DEBUG logs
	/// </summary>
	public void AllowLog()
	{
		_allowLog = true;
	}

	/// <summary>
	/// Writes only if AllowLog was called since the last write. For example, AllowLog, then
	/// Log("a"), then Log("b") prints only "a".
	/// </summary>
	public void Log(string s)
	{
		if (_allowLog)
		{
			Debug.Log(s);
			_allowLog = false;
		}
	}

	/// <summary>
	/// Shows the black layer
	/// </summary>
	/// <param name="layerz"></param>
	public void ShowBlackLayer(float layerz = 100f)
	{
		// The overlay is created and initialized on the first show, then reused until SinglesReset
		// destroys it.
		if (_blackSprite == null)
		{
			_blackSprite = new BlackOverlay();
			_blackSprite.Initialize();
		}
		_blackSprite.Show(layerz);
	}

	/// <summary>
	/// Turns off the black layer
	/// </summary>
	public void HideBlackLayer()
	{
		// Relies on ShowBlackLayer having created the overlay since the last SinglesReset.
		_blackSprite.Hide();
	}

	/// <summary>
	/// Sets the singleton to show a powerup after a pause
	/// </summary>
	/// <param name="ups"></param>
	public void PowerUpAfterPause(POWERUPS ups)
	{
		// Only the last queued power-up is kept: a second call before GlobalResume replaces
		// _nextPowerUp.
		_hasPowerUp = true;
		_nextPowerUp = ups;
	}


	/// <summary>
	/// Set a debug message to show on upon screen
	/// </summary>
	/// <param name="text"></param>
	public void SetDebugText(string text)
	{
		// The text is shown only when cheats are allowed and a debug text object has been
		// assigned.
		if (!ConsVariable.AllowCheats)
			return;
		if(_debugText == null)
			return;
		_debugText.SetTextWithResize(text);
		_debugText.SetVisible(true);
	}

	/// <summary>
	/// Test if pause  window is allowed to show
	/// should be done before calling on pause
	/// </summary>
	/// <returns></returns>
	public bool AllowPauseDisplay()
	{
		// A window that is null counts as not shown. Any one visible blocker makes the result
		// false.
		if (_pauseWindow != null && _pauseWindow._shown)
			return false;
		if (_optionsWindow != null && (_optionsWindow.IsVisible()))
			return false;
		if (_confirmationWindow != null && _confirmationWindow.IsVisible())
			return false;
		if (_zombieWindow != null && _zombieWindow.IsVisible())
			return false;

		// The tutorial-background check applies only outside interiors, and only when the tutorial
		// manager and its background both exist.
		if (!GetInstance()._Interior && _tutorialManager != null && _tutorialManager._tutorialbg!=null && _tutorialManager._tutorialbg.GetVisibility())
		{
			return false;
		}
		return true;
	}
}



//slider class
//
public class Slider{
	
	//physical sprites
	private Sprite2D _barSprite;
	private Sprite2D _buttonSprite;
	
	//locations
	private float _width;
	/// <summary>
	/// The inset from each end of the bar that limits the knob's travel. The constructor sets it to
	/// 25 before using it.
	/// </summary>
	private float _offset = 20f;
	private float _y;
	private float _x;
	
	//parent obj
	private GameObject _parentObj;
	
	//slider state
	private sliderState _currentState;
	
	//hover stuff
	private InterpolatedScale iscale;
	
	//bound stuff
	private Vector2 _startPoint;
	
	//callbacks
	private string _callbackFunction;
	/// <summary>
	/// The target object and arguments for the reflection callback set by SetActionUponClick.
	/// </summary>
	private object _parent;
	private object[] _parameters;
	bool _hasCallback;
	
	/// <summary>
	/// Constructor for slider
	/// </summary>
	/// <param name="name"></param>
	/// <param name="pos"></param>
	/// <param name="size"></param>
	/// <param name="layerNumber"></param>
	/// <param name="buttonGroup"></param>
	public Slider(string name, Vector2 pos, Vector2 size, float layerNumber, GameObject buttonGroup){
		
		//set offset
		_offset = 25f;
		
		//init the bar sprite
		_barSprite = new Sprite2D();
		_barSprite.InitSprite(name+"-bar", "Images/LevelDetails/OptionsWindow/slider_bar");
		_barSprite.SetPosition(pos.x, pos.y, false, true);
		_barSprite.SetZPosition(layerNumber);
		_barSprite.AddBoundingBoxBasedTexture();
		_barSprite.GetGameObject().transform.parent = buttonGroup.transform;
		// The knob rides at the bar's vertical center. For example, pos.y 100 and size.y 20 give
		// 110.
		_y = pos.y+(size.y/2f);
		
		//init the button
		_buttonSprite = new Sprite2D();
		_buttonSprite.InitSprite(name+"-knob", "Images/LevelDetails/OptionsWindow/slider_btn");
		_x = pos.x + (_width/2f);
		_buttonSprite.SetPosition(_x, _y, true, true);
		_buttonSprite.SetZPosition(layerNumber + .001f);
		_buttonSprite.AddBoundingBoxBasedTexture();
		_buttonSprite.GetGameObject().transform.parent = buttonGroup.transform;
		_parentObj = buttonGroup;
		
		Vector2 startScale = new Vector2(1f, 1f);
		Vector2 endScale = new Vector2( ConsVariable.ButtonGrowthX, ConsVariable.ButtonGrowthY);
		// The hover-grow effect is a component on the parent group. It scales the knob from 1 up
		// to ConsVariable's button growth values, with a timing argument of 0.2.
		iscale = _parentObj.AddComponent<InterpolatedScale>();
		iscale.Initialize(startScale, endScale, 0.2f, _buttonSprite);
		
		//we need both start and length to know bounds
		_startPoint = new Vector2(pos.x+_offset, pos.y+(size.y/2f));
		// For example, pos.x 100 and size.x 300 with offset 25 give a start of 125 and a width of
		// 250, so the knob travels from x 125 to x 375.
		_width = size.x-(2f*_offset);
		
		//set state
		SetState( sliderState.NONE);
	}
	
	/// <summary>
	/// Set the state
	/// </summary>
	/// <param name="state"></param>
	public void SetState(sliderState state){
		// A repeated state is ignored, so the scale effect is toggled only on a change. It plays
		// only in the HOVER state.
		if(_currentState == state)
			return;
		
		_currentState = state;
		if(iscale != null)
			iscale.WillPlay(_currentState == sliderState.HOVER ? true : false );
	}
	/// <summary>
	/// Allows the slider to call the indicated method when clicked
	/// </summary>
	/// <param name="cback">Cback.</param>
	/// <param name="parent">Parent.</param>
	/// <param name="param">Parameter.</param>
	public void SetActionUponClick(string cback, object parent, object[] param = null){
		_callbackFunction = cback;
		_parent = parent;
		_parameters = param;
		_hasCallback = true;
	}
	
	/// <summary>
	/// Invokes the callback method
	/// </summary>
	public void InvokeCallback(){
		if (!_hasCallback)
			return;
		else
		{
			// Looks up a public method by name on the parent's type. If no such method is found,
			// nothing is invoked.
			var method = _parent.GetType().GetMethod(_callbackFunction);
			if (method != null)
				method.Invoke(_parent, _parameters);
		}
	}
	
	/// <summary>
	/// Mouses down
	/// </summary>
	/// <returns><c>true</c>, if down was moused, <c>false</c> otherwise.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public bool MouseDown(float x, float y){
		
		//if it continues to get called, the slider should inform the parent
		//each change made.
		bool touch = _buttonSprite.HitTest(x, y);
		// Only a press on the knob itself enters HELD, and only in HELD do later MouseMove calls
		// drag it. A press elsewhere on the bar does nothing.
		if(touch){
			SetState(sliderState.HELD);	
			InvokeCallback();
			Singleton.GetInstance().PlaySFX("click");
		}
		return touch;
	}
	
	
	/// <summary>
	/// Mouses move
	/// </summary>
	/// <returns><c>true</c>, if move was moused, <c>false</c> otherwise.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public bool MouseMove(float x, float y){
		bool touch = _buttonSprite.HitTest(x, y);
		// Mouse x is in scaled screen units while the bounds are unscaled. The bounds are
		// multiplied by ConsVariable._ScaleX for the test, and x is divided by it for the new
		// position. With scale 2, start 125 and width 250, a mouse x of 500 puts the knob at 250.
		if(_currentState == sliderState.HELD){
			//if it is within the bounds of the slider bar
			//move to that point
			if(x > _startPoint.x*ConsVariable._ScaleX && x<(_startPoint.x+_width)*ConsVariable._ScaleX){
				_buttonSprite.SetPosition((x/ConsVariable._ScaleX), _y, true, true);
				//upate position
				_x =  x/ConsVariable._ScaleX;
				iscale.UpdateStartPos();
				InvokeCallback();
			}else if(x < _startPoint.x*ConsVariable._ScaleX){
				_buttonSprite.SetPosition(_startPoint.x, _y, true, true);
				//upate position
				_x =  _startPoint.x;
				iscale.UpdateStartPos();
				InvokeCallback();
			}else if(x > (_startPoint.x+_width)*ConsVariable._ScaleX){
				_buttonSprite.SetPosition(_startPoint.x+_width, _y, true, true);
				//upate position
				_x = _startPoint.x+_width;
				iscale.UpdateStartPos();
				InvokeCallback();
			}
		}else if(touch){
			SetState(sliderState.HOVER);
		}else{
			SetState(sliderState.NONE);
		}
		// Returns true whether or not the pointer hit the knob.
		return true;
	}
	
	/// <summary>
	/// Mouses the up
	/// </summary>
	/// <returns><c>true</c>, if up was moused, <c>false</c> otherwise.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public bool MouseUp(float x, float y){
		// Release ends a drag: HELD becomes HOVER if the pointer is on the knob and NONE
		// otherwise.
		bool touch = _buttonSprite.HitTest(x, y);
		if(touch){
			SetState(sliderState.HOVER);
		}else{
			SetState(sliderState.NONE);
		}
		return true;
	}
	
	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <returns>The value.</returns>
	public float GetValue(){
		//get the value based on the length and the position of the knob
		float length = _buttonSprite.GetPosition(true).x - _startPoint.x; 
		if(length < .05f)
			length = 0f;
		return length/_width;
	}
	
	public void SetValue(float value){
		// Values above 1 become 0.999, and values below 0.05 become 0. With start 125 and width
		// 250, a value of 0.5 places the knob at 250.
		if(value>1)
			value = .999f;
		if(value<.05f)
			value = 0f;
		_x = _startPoint.x + (_width*value);
		_buttonSprite.SetPosition(_x, _y, true, true);
		iscale.UpdateStartPos();
	}
	
	/// <summary>
	/// Sets the position.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="center">Center.</param>
	public void SetPosition(float x, float y, bool center=false){
		// Moves the bar, and moves the knob to its stored x at the new y. The knob does not shift
		// sideways with the bar.
		_barSprite.SetPosition(x, y, center, false);
		_buttonSprite.SetPosition(_x, y, true, false);
	}

	public void AfterMovementPositioning(float x, float y)
	{
		// Stores the new y so later drags stay on the new row. It then attaches a fresh
		// InterpolatedScale to the parent group, replaces the iscale reference with it, and
		// rebases it on the knob's new position.
		_y = y;
		SetPosition(x, y, true);
		Vector2 startScale = new Vector2(1f, 1f);
		Vector2 endScale = new Vector2( ConsVariable.ButtonGrowthX, ConsVariable.ButtonGrowthY);
		iscale = _parentObj.AddComponent<InterpolatedScale>();
		iscale.Initialize(startScale, endScale, 0.2f, _buttonSprite);
		iscale.UpdateStartPos();

	}
	
	/// <summary>
	/// Gets the position.
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="center">Center.</param>
	public Vector2 GetPosition(bool center = false){
		return _barSprite.GetPosition(center);
	}
	
	public void StopIScale(){
		// Stops the hover scale effect without changing the slider state.
		if(iscale!=null)
			iscale.WillPlay(false);
	}
}



//SOUND FADER OBJECT

public class SoundFader: MonoBehaviour
{
	/// <summary>
	/// Default levels and duration, which Initialize replaces.
	/// </summary>
	private float _startVolume=0.33f;
	private float _startSFX=0.33f;
	private float _duration=0.5f;	
	private float _timer;
	
	public SoundFader()
	{
	}
	
	void Start(){
		
		
	}
	
	/// <summary>
	/// Initialize the specified volume and duration.
	/// </summary>
	/// <param name="duration">Duration.</param>
	/// <param name="volume">Volume.</param>
	public void Initialize(float duration, float volume, float sfxvolume=0.33f){
		
		// Without a sound manager the component removes itself at once, so Update never reaches a
		// null manager.
		if(Singleton.GetInstance()._soundManagerGameobject == null)
		{
			DestroyImmediate(this);
			return;
		}
		_startVolume = volume;
		_startSFX = sfxvolume;
		_duration = duration;
		
		// The timer counts down from the duration, and each volume is its start level times timer
		// divided by duration.
		_timer = duration;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update(){
		// With duration 0.5 and volume 0.4, the BGM is at 0.2 after 0.25 seconds. Clamping the
		// timer at 0 makes the final volume exactly 0, never negative.
		if(_timer>0){
			_timer-=Time.deltaTime;
			
			if(_timer<0)
				_timer = 0f;
			Singleton.GetInstance()._soundManagerGameobject.SetVolumeBGM(_startVolume * (_timer/_duration));
			Singleton.GetInstance()._soundManagerGameobject.SetVolumeSFX(_startSFX * (_timer/_duration));
			
			// At zero, every sound is stopped and the fader removes itself. If Initialize never
			// ran, the timer stays 0 and Update does nothing.
			if(_timer<=0){
				Singleton.GetInstance()._soundManagerGameobject.StopAllSounds();
				DestroyImmediate(this);
			}
		}
	}
}
