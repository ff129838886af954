/*
 * Runs the upgrade screen. The scene is loaded in eight steps, one per frame, then updated each
 * frame. While the loading input layer exists, Update calls LoadByPercent once per frame and
 * advances _loadIdx from 0 to 7. Each step builds a manager and registers it on the Singleton, and
 * later steps use objects made by earlier ones. Step 7 ends loading and starts two loops:
 * PlayArrows replays every upgrade indicator on a timer, and CheckForNoUpgrades shows a stock
 * sprite when nothing can be upgraded. After loading, Update plays the start popup, starts the
 * tutorial once, pumps input, refreshes the money text and reads cheat keys. OnDisable saves
 * upgrades and the profile, then resets the Singleton.
 */
using UnityEngine;

class Upgrade : MonoBehaviour {
	
	/// <summary>
	/// Stays true until loading step 7 finishes. While it is true, Update does nothing past the
	/// loading branch.
	/// </summary>
	private bool _needLoad = true;
	private const int SCREEN_HEIGHT = 768;

	private UIManager _uiManager;
	private StationManager _stationManager;
	private SceneElementManager _sceneElementManager;
	private Map _map;
	private AssistantManager _assistantManager;
	private UpgradeWindow _upgradeWindow;
	private MainCharacter _mainCharacter;
	private AnimatedPopup _startPopup;
	private WeaponsManager _weaponsManager;
	
	private UpgradeHover _upgradehover;
	
	private InputManager _inputmanager;
	private bool triggeredTutorial;
	/// <summary>
	/// Loading step to run next. It starts at 0, and -1 means loading is done.
	/// </summary>
	private int _loadIdx;
	private Sprite2D _noUpgradeSprite;
	/// <summary>
	/// True until the start popup has been played on the first frame after loading.
	/// </summary>
	private bool _popupWait = true;
	
	/// <summary>
	/// Runs only the block whose number matches _loadIdx, and Update advances the index afterwards.
	/// The order matters: the map reads the scene element manager from step 0, the assistants read
	/// the station manager from step 2, and the weapons read the character from step 5.
	/// </summary>
	private void LoadByPercent()
	{
		if (_loadIdx == -1)
			return;
		
		
		if (_loadIdx == 0)
		{
			Singleton.GetInstance()._sceneType = sceneType.UPGRADE;
			Singleton.GetInstance().CheckCutSceneSave();
			
			// The tutorial manager is created only if the Singleton lacks one, but its tutorial
			// objects are reset and rebuilt on every load.
			if (Singleton.GetInstance()._tutorialManager == null)
			{
				Singleton.GetInstance()._tutorialManager = new TutorialManager();
			}
			Singleton.GetInstance()._tutorialManager.ResetTutorialObjects();
			Singleton.GetInstance()._tutorialManager.CreateTutorialObjects();
			
			_sceneElementManager = new SceneElementManager();
			Singleton.GetInstance()._sceneElementManager = _sceneElementManager;
			
			_uiManager = new UIManager(true);
			_uiManager.AddDebugText();
			_uiManager.LoadMoneySparkAnimation();
			Singleton.GetInstance()._uiManager = _uiManager;
			SetLoadLayerText("Loading Map");
		}
		
		
		if (_loadIdx == 1)
		{
			_map = new Map();
			_map.SetMap(ConsVariable.DebugAabbZ, _sceneElementManager._activeLevel);
			_map.ToggleWaypointView();
			Singleton.GetInstance()._map = _map;
			SetLoadLayerText("Loading Stations");
		}

		if (_loadIdx == 2)
		{
			_stationManager = new StationManager();
			// The upgrade flag is set before SetupStationManager runs.
			_stationManager._upgrade = true;
			_stationManager.SetupStationManager(_sceneElementManager._layerNumber);
			Singleton.GetInstance()._stationManager = _stationManager;
			SetLoadLayerText("Loading Assistants");

		}

		if (_loadIdx == 3)
		{
			LevelDetails datLevelDetails = Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
			_assistantManager = new AssistantManager(_stationManager._layerNumber, datLevelDetails._index, false);
			_assistantManager.SetupForUpgrades();
			Singleton.GetInstance()._assistantManager = _assistantManager;
			SetLoadLayerText("Loading Windows");
		}
			
		if (_loadIdx == 4)
		{
			_upgradeWindow = new UpgradeWindow();
			_upgradeWindow.Initialize();
			Singleton.GetInstance()._upgradeWindow = _upgradeWindow;
			// Registers CheckForNoUpgrades by name on this object, so the no-upgrade sprite is
			// rechecked after an upgrade.
			_upgradeWindow.SetActionUponUpgrade( "CheckForNoUpgrades", this , null);
			
			_upgradehover = new UpgradeHover();
			_upgradehover.Initialize();
			Singleton.GetInstance()._upgradehover = _upgradehover;
			SetLoadLayerText("Loading Bonnie");
		}
		
		if (_loadIdx == 5)
		{
			_mainCharacter = new MainCharacter(ConsVariable.CharacterZ);
			Vector2 pos = Singleton.GetInstance()._map.GetStartPosition();
			_mainCharacter._entity.SetPosition(pos.x, pos.y);
			// The indicator sits 10 left of and 145 off the start position, one z step above the
			// character.
			_mainCharacter.CreateUpgradeIndicator(pos.x - 10, pos.y - 145, ConsVariable.CharacterZ + 1);
			_mainCharacter._entity._as.SetZPosition(ConsVariable.CharacterZ);
			
			_mainCharacter.PlayAnimation("idle_front", "main", .06f, true, false);
			Singleton.GetInstance()._mainCharacter = _mainCharacter;
			
			// The character is pushed as its own input layer with PROCESS_THIS_LAYER_IF_HIT, and
			// the weapons manager gets the same treatment in step 6.
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.PLAYERUPGRADE, _mainCharacter, LayerControl.PROCESS_THIS_LAYER_IF_HIT);
			
			SetLoadLayerText("Loading Bonnie's Equipment");
			_mainCharacter._idleTimer = .8f;
		}
		
		if (_loadIdx == 6)
		{
			// The weapons z is taken from the character's first sprite layering minus .05.
			_weaponsManager = new WeaponsManager(_mainCharacter._entity.GetAnimatedSprite().GetSprite(0).AdjustLayering() - .05f);
			_weaponsManager.SetWeaponUpgrade(_mainCharacter._playerStats.UpgradeWeaponLevel);
			Singleton.GetInstance()._weaponsManager = _weaponsManager;
			
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.PLAYERITEMUPGRADE, _weaponsManager, LayerControl.PROCESS_THIS_LAYER_IF_HIT);

			SetLoadLayerText("Loading Animated Popup");
		}
			
		if (_loadIdx == 7)
		{
			_sceneElementManager.HideGates(_stationManager.GetStationList());
			
			_startPopup = new AnimatedPopup();
			_startPopup.Initialize("shopping_time", true);
			SetLoadLayerText("Finishing");
			
			// Loading ends here. Update stops incrementing once _loadIdx is -1, and _needLoad
			// false lets the rest of Update run.
			_needLoad = false;
			_loadIdx = -1;
			
			Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/upgrade_screen", true);
			
			_popupWait = true;
			GameObject e = new GameObject();
			e.name = "hide overlay timer";				
			// Schedules HideOverlay on the scene element manager through a Countdowntimer on a new
			// GameObject, set to 3.8.
			Countdowntimer f = e.AddComponent<Countdowntimer>();
			f.Initialize(3.8f, "HideOverlay", e, Singleton.GetInstance()._sceneElementManager,null);
			f.StartTimer();
			
			PlayArrows();
			CheckForNoUpgrades();
		}
	
	}
	
	void Awake()
	{
		Debug.Log(" Upgrade AWAKE()");
		Singleton.GetInstance()._Interior = true;
		Application.targetFrameRate = 60;
  	    _inputmanager = Singleton.GetInstance()._inputManager;
		// SetLoadLayerText looks up this component. Without it, the text calls do nothing.
		gameObject.AddComponent<CLoadingLayer>();
	}
	
	private void SetLoadLayerText(string s)
	{
		CLoadingLayer load = gameObject.GetComponent(typeof(CLoadingLayer)) as CLoadingLayer;
		if (load != null)
		{
			// With cheats on, the step label is shown; otherwise random text is shown.
			if (ConsVariable.AllowCheats)
			{
				load.SetText(s);
			}
			else
			{
				load.SetRandomText();
			}
		}
	}
	
	void Update()
	{
		// Loading runs only while the LOADING layer exists. If that layer goes away before step 7,
		// _needLoad stays true and Update returns early every frame.
		if (_inputmanager.LayerExist(eInputLayers.LOADING))
		{
			LoadByPercent();
			if (_loadIdx != -1)
				_loadIdx++;
			
			return;
		}
		
		if (Singleton.GetInstance()._transitioning)
			return;
		
		if (_needLoad)
		{
			return;
		}
		
		if (_popupWait)
		{
			_popupWait = false;
			_startPopup.Play();
		}
		
		// While the start popup is active, only the popup updates, so the tutorial, input and
		// money text wait for it.
		if (_startPopup != null && _startPopup._active == true)
		{
			_startPopup.Update();
			return;
		}
		
		// The tutorial starts once, on the first frame after the popup ends.
		if (triggeredTutorial == false)
		{
			triggeredTutorial = true;
			Singleton.GetInstance()._tutorialManager.ActivateTutorial("Upgrade", _stationManager);
		}
		
		Singleton.GetInstance()._tutorialManager.Update();

		if (_upgradehover != null)
		_upgradehover.Update();
		
		

		Singleton.GetInstance()._inputManager.MouseMove();
		Singleton.GetInstance()._inputManager.MouseDown();
		Singleton.GetInstance()._inputManager.MouseUp();
		
		Singleton.GetInstance()._tutorialManager.Update();
		
		// "$#,0" adds thousands separators, for example 12345 becomes $12,345 and -50 becomes
		// -$50.
		_uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
		
		// While the in-game tutorial layer exists, idle updates and cheat keys are skipped.
		if (Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
		{
			return;
		}
		
		_mainCharacter.UpdateIdleness(true);
		
		CheckKeyInput();
	}
	
	/// <summary>
	/// Saves station upgrades first, then the upgrade and buyable managers, profile data and
	/// character stats. Windows are destroyed next, and SinglesReset runs last. It dereferences
	/// _stationManager and _mainCharacter, so it relies on loading having reached step 5.
	/// </summary>
	private void OnDisable()
	{
		_stationManager.ProcessSavingUpgrades();
		
		Singleton.GetInstance()._upgradeManager.SaveToProfileManager();
		Singleton.GetInstance()._buyableManager.SaveToProfileManager();
		ProfileManager.GetInstance().GetActiveProfile().SaveData();
		ProfileManager.GetInstance().GetActiveProfile().SaveMainCharacterStats(_mainCharacter.GetStats().toString());
		Debug.Log("SAVING");
		Debug.Log(" OnDisable() - AWAKE");
		if( _upgradeWindow != null)
		_upgradeWindow.Destroy();
		
		
		if( _upgradehover != null)
		_upgradehover.Destroy();
		
		Singleton.GetInstance().SinglesReset();
	}
	
	/// <summary>
	/// Plays every indicator that exists once, then creates a new timer GameObject that calls
	/// PlayArrows again after 1.5. Each call schedules the next one.
	/// </summary>
	public void PlayArrows()
	{
		if( _mainCharacter._upgradeIndicator != null)
		_mainCharacter._upgradeIndicator.Play(false, .1f, "main", 0, false);
		
		foreach(Station station in _stationManager.GetStationList())
		{
			if (station._upgradeIndicator != null)
			station._upgradeIndicator.Play(false, .1f, "main", 0, false);
		}
		foreach(Assistant assistant in _assistantManager.GetAssistantList())
		{
			if (assistant._upgradeIndicator != null)
			assistant._upgradeIndicator.Play(false, .1f, "main", 0, false);
			
		}
		if( Singleton.GetInstance()._weaponsManager != null && Singleton.GetInstance()._weaponsManager._upgradeIndicator != null)
			Singleton.GetInstance()._weaponsManager._upgradeIndicator.Play(false, .1f, "main", 0, false);
		
		GameObject play = new GameObject();
		play.name = "playtimer";				
		Countdowntimer playtimer = play.AddComponent<Countdowntimer>();
		playtimer.Initialize(1.5f, "PlayArrows", play, this, null);
		playtimer.StartTimer();
	}
	
	/// <summary>
	/// nothing stays true only if the character indicator is hidden, no station shows an indicator
	/// or is buyable, the weapons indicator is null or hidden, and no assistant shows an indicator.
	/// The character and station indicators are read without null checks. The sprite is created on
	/// the first call and has its visibility set on every call.
	/// </summary>
	public void CheckForNoUpgrades()
	{
		bool nothing = true;
		
		if(_mainCharacter._upgradeIndicator.GetVisibility())
			nothing = false;
		
		if (nothing)
		foreach (Station station in _stationManager.GetStationList())
		{
			if (station._upgradeIndicator.GetVisibility() || station._isBuyable)
			{
				nothing = false;
				break;
			}
		}
		if (nothing)
			if (Singleton.GetInstance()._weaponsManager._upgradeIndicator != null && Singleton.GetInstance()._weaponsManager._upgradeIndicator.GetVisibility())
				nothing = false;
		
		if (nothing)
		foreach (Assistant assistant in _assistantManager.GetAssistantList())
		{
			if (assistant._upgradeIndicator != null && assistant._upgradeIndicator.GetVisibility())
			{
				nothing = false;
				break;
			}
		}
		
		
		if (_noUpgradeSprite == null)
		{
			_noUpgradeSprite = new Sprite2D();
			_noUpgradeSprite.InitSprite("no upgrade", "Images/LevelDetails/Interior/UILevels/icon_stock");
			_noUpgradeSprite.SetPosition(380f, 670f, 260f, 78f, false);
			_noUpgradeSprite.SetZPosition(ConsVariable.UILayerNumer + 10);
		}
		_noUpgradeSprite.SetVisible(nothing);
	}
	
	private void CheckKeyInput()
    {
        // Cheat keys only. Each pair adds or takes money (7 and 6 by 50, U and Y by 100, J and H
        // by 500, M and N by 1000), and 0 sets money to zero. The money text is refreshed at once.
        if (ConsVariable.AllowCheats == false)
            return;

        if (Input.GetKeyUp(KeyCode.A))
        {
            _assistantManager.PrintAssistantStates();
        }
        else if (Input.GetKeyUp(KeyCode.Alpha0))
        {
            ProfileManager.GetInstance().GetActiveProfile().money = 0;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.Alpha7))
        {
            ProfileManager.GetInstance().GetActiveProfile().money += 50;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.Alpha6))
        {
            ProfileManager.GetInstance().GetActiveProfile().money -= 50;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.U))
        {
            ProfileManager.GetInstance().GetActiveProfile().money += 100;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.Y))
        {
            ProfileManager.GetInstance().GetActiveProfile().money -= 100;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.J))
        {
            ProfileManager.GetInstance().GetActiveProfile().money += 500;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.H))
        {
            ProfileManager.GetInstance().GetActiveProfile().money -= 500;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.M))
        {
            ProfileManager.GetInstance().GetActiveProfile().money += 1000;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.N))
        {
            ProfileManager.GetInstance().GetActiveProfile().money -= 1000;
            _uiManager._moneyText.SetText(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"), Color.black);
        }
        else if (Input.GetKeyUp(KeyCode.X))
        {
            // X replays the start popup.
            _startPopup.Play();
        }
    }
}
