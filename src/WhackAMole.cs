/*
 * Runs a timed graveyard whack scene. While the LOADING input layer exists, Update calls
 * LoadByPercent once per frame; steps 0–10 build the managers in dependency order and register
 * them on the Singleton. After the main character has entered and the tutorial layer is gone,
 * PlayAfterTutorial starts the countdown and gives each zombie a timer. These timers drive a loop:
 * ShowHalfBodyZombie raises the zombie, Shuffle and HideHalfBodyZombie send it back, and the loop
 * repeats. MouseDown whacks a hittable zombie, adds its name to the UI pattern and shows a check
 * or a cross. When the countdown ends it calls StartBurn, which freezes play and calls EndLevel
 * for the recap 2.3 seconds later.
 */
using UnityEngine;
using System.Xml;

using System.Collections.Generic;

class WhackAMole : MonoBehaviour, InputHandler
{
	const int				SCREEN_HEIGHT = 768;
	//ManagerObjects
	UIManager 				_uiManager;
	StationManager 			_stationManager;
	SceneElementManager 	_sceneElementManager;
	LevelCustomerManager 	_levelCustomerManager;
	MainCharacter			_mainCharacter;
	Map						_map;
	List<Customer> 			_customers;
	//Common Objects
	InputManager 			_inputmanager;
	/// <summary>
	/// Stays true until the last load step, which keeps Update from running gameplay.
	/// </summary>
	bool 					_needLoad = true;
	/// <summary>
	/// Counts frames after _startGame, and resets to 0 whenever the in-game tutorial layer exists.
	/// PlayAfterTutorial fires only on the frame the count reaches exactly 10.
	/// </summary>
	int _tutorialIteration;
	bool _startGame;
	
	/// <summary>
	/// Current load step, from 0 to 10. A value of -1 means loading has finished.
	/// </summary>
	int 					_loadIdx;

	Sprite					_checkSprite;
	Sprite					_xSprite;
	/// <summary>
	/// Seconds left to show the cross or the check. Each fades out over its final 0.3 seconds.
	/// </summary>
	float 					_checkTimer;
	float					_xTimer;
	/// <summary>
	/// Set once by StartBurn. It blocks clicks, Shuffle and most of Update until the recap.
	/// </summary>
	bool 					_alreadyBurning;

	void LoadByPercent()
	{
		if (_loadIdx == -1)
		{
			return;
		}
		// Step 0 resets scene state and reads the whack constants for the loaded minigame level.
		if(_loadIdx == 0)
		{
			Singleton.GetInstance()._Interior = false;
			Singleton.GetInstance()._sceneType = sceneType.WHACK;
			Singleton.GetInstance()._currentLevelInTown = 2;
			UnityEngine.Application.targetFrameRate = 60;

			if (Singleton.GetInstance()._tutorialManager == null)
			{
				Singleton.GetInstance()._tutorialManager = new TutorialManager();
			}
			Singleton.GetInstance()._tutorialManager.ResetTutorialObjects();

			_alreadyBurning = false;

			//load data constants for the loaded whack level
			List<XmlNode> wordList = new List<XmlNode>();
			wordList = XMLParser.ParseXMLByElementName("Images/LevelDetails/whackzombiedata", "WhackData", "Level");

			// If no level matches, the ConsVariable whack values keep whatever they held before.
			foreach (XmlNode level in wordList) 
			{
				XmlAttributeCollection at = level.Attributes;
				// Compares index strings, so an attribute "02" would not match level 2.
				if(at.GetNamedItem("index").Value == Singleton.GetInstance()._loadedMiniGameLevel.ToString())
				{ 
					UnityEngine.Debug.Log("Loading DATA CONSTANTS - ZombieWhack level "+at.GetNamedItem("index").Value) ;

					ConsVariable.whackBZombieTypes = int.Parse(at.GetNamedItem("WhackBZombieTypes").Value);
					ConsVariable.PatternWhackBCount = int.Parse(at.GetNamedItem("PatternCount").Value);
					// Clamps PatternCount into the min–max range. Zombie types are then raised to
					// at least that count, so a level asking for 3 types with a clamped pattern
					// count of 4 ends up with 4 types.
					if(ConsVariable.PatternWhackBCount > ConsVariable.PatternWhackBMax){
						ConsVariable.PatternWhackBCount = ConsVariable.PatternWhackBMax;}
					else if(ConsVariable.PatternWhackBCount < ConsVariable.PatternWhackBMin){
						ConsVariable.PatternWhackBCount = ConsVariable.PatternWhackBMin;}
					
					if(ConsVariable.whackBZombieTypes < ConsVariable.PatternWhackBCount){
						ConsVariable.whackBZombieTypes = ConsVariable.PatternWhackBCount;}	
				}

			}

			SetLoadLayerText("loading UI manager");

		}
		if (_loadIdx == 1)
		{
			_sceneElementManager = new SceneElementManager();
			Singleton.GetInstance()._sceneElementManager = _sceneElementManager;
			
			_uiManager = new UIManager(false);
			Singleton.GetInstance()._uiManager = _uiManager;
			
			SetLoadLayerText("loading waypoints");
		}
		if(_loadIdx == 2)
		{
			_map = new Map();
			Debug.Log("ACTIVE LEVEL: " + _sceneElementManager._activeLevel);
			// The map needs _activeLevel from the scene element manager built in step 1.
			_map.SetMap(ConsVariable.DebugAabbZ,_sceneElementManager._activeLevel);
			Singleton.GetInstance()._map = _map;
			
			SetLoadLayerText("loading graves");
		}
		if(_loadIdx==3)
		{
			_stationManager = new StationManager();
			_stationManager.SetupStationManager(_sceneElementManager._layerNumber);
			Singleton.GetInstance()._stationManager = _stationManager;
			
			SetLoadLayerText("loading zombies 1/4");
		}
		if(_loadIdx == 4)
		{
			// Uses the station manager's layer and seat station, so step 3 must run first.
			_levelCustomerManager = new LevelCustomerManager(_stationManager._layerNumber, _stationManager._seatStation, string.Empty);
			// Four parts match the LoadPart calls in steps 4 through 7.
			_levelCustomerManager.SetMaxLoads(4);
			_levelCustomerManager.LoadPart();
			
			SetLoadLayerText("loading zombies 2/4");
		}
		if(_loadIdx == 5)
		{
			_levelCustomerManager.LoadPart();
			
			SetLoadLayerText("loading zombies 3/4");
		}
		if(_loadIdx == 6)
		{
			_levelCustomerManager.LoadPart();
			
			SetLoadLayerText("loading zombies 4/4");
		}
		if(_loadIdx == 7)
		{
			_levelCustomerManager.LoadPart();
			// The customer manager is registered only after its last part has loaded.
			Singleton.GetInstance()._customerManager = _levelCustomerManager;
			
			SetLoadLayerText("loading Johnny");
		}
		if(_loadIdx == 8)
		{
			_mainCharacter = new MainCharacter(ConsVariable.CharacterZ);
			Singleton.GetInstance()._mainCharacter = _mainCharacter;
			
			_map.ToggleWaypointView();
			
			SetLoadLayerText("loading timers");
		}
		if (_loadIdx == 9)
		{			
			_customers = _levelCustomerManager.GetAllCustomers();
			
			GameObject go = new GameObject();
			go.name = "graveyard timer";
			Countdowntimer timer =  go.AddComponent<Countdowntimer>();
			// The graveyard countdown calls StartBurn when it runs out. It is started later, by
			// PlayAfterTutorial.
			timer.Initialize(ConsVariable.GraveyardGameTime, "StartBurn", go, this, null);
			_uiManager._ctimer = timer;
			
			foreach(Station station in _stationManager.GetStationList())
			{
				station.SetGraveState(GRAVE_states.WITHSAND);
			}
			
			// Zombies start hidden and without shadows until a timer raises them.
			foreach(Customer customer in _levelCustomerManager.GetAllCustomers())
			{
				customer._entity.HideShadow();
				customer.SetupBurnAnimation();
				customer._entity._as.SetVisible(false);
			}
		}
		if(_loadIdx == 10)
		{
			_needLoad = false;
			// Setting -1 ends loading. Update's increment leaves -1 unchanged, and later calls
			// return at once.
			_loadIdx=-1;

			_checkSprite = new Sprite();
			_checkSprite.InitSprite("checksprite","Images/LevelDetails/Exterior/UILevels/icon_correct", null);
			// The feedback icons start hidden off-screen until a hit moves them into place.
			_checkSprite.SetPosition(-100,-100,61,49);
			_checkSprite.SetVisible(false);
			_checkSprite.SetZPosition(ConsVariable.EffectsLayer+1);

			_xSprite = new Sprite();
			_xSprite.InitSprite("checksprite","Images/LevelDetails/Exterior/UILevels/icon_wrong", null);
			_xSprite.SetPosition(-100,-100,61,49);
			_xSprite.SetVisible(false);
			_xSprite.SetZPosition(ConsVariable.EffectsLayer+1);

			Singleton.GetInstance()._cursorManager.SetCursor(CursorType.WHACK);

			ProfileManager.GetInstance().GetActiveProfile().AddLoadLevelComplete(townLevelState.UNDEFINED, "whack");
			Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/loca_ingame", true);
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("outdoor3", true);
		}
	}

	/// <summary>
	/// On focus loss, shows the pause window unless auto-pause is off, loading or recap is showing,
	/// or the Singleton disallows it. The window is created and initialized the first time, and
	/// reused with ShowPause after that.
	/// </summary>
	void OnApplicationFocus(bool focus) {
		if(!ConsVariable.AutoPause) {
			return;
		}
		if(Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.LOADING) || Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.RECAP)) {
			return;
		}

		if(!focus) {
			if(!Singleton.GetInstance().AllowPauseDisplay()) {
				return;
			}
			if(Singleton.GetInstance()._pauseWindow == null) {
				Singleton.GetInstance()._pauseWindow = new PauseWindow();
				Singleton.GetInstance()._pauseWindow.Initialize();
			}
			else {
				Singleton.GetInstance()._pauseWindow.ShowPause();
			}
		}
	}

	/// <summary>
	/// Shows the step text only when cheats are allowed, and random loading text otherwise.
	/// </summary>
	void SetLoadLayerText(string s){
		CLoadingLayer loadWindow = this.gameObject.GetComponent<CLoadingLayer>();
		if( loadWindow != null ){

			if(ConsVariable.AllowCheats){
				loadWindow.SetText(s);}
			else
				loadWindow.SetRandomText();
		}
	}

	void Awake()
	{
		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);
		_inputmanager = Singleton.GetInstance()._inputManager;

		gameObject.AddComponent<CLoadingLayer>();

		// Defaults the minigame to "WHACKB" when none was set before the scene loaded.
		if (Singleton.GetInstance()._loadedMiniGame == string.Empty)
		{
			Singleton.GetInstance()._loadedMiniGame = "WHACKB";
		}
		Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
	}

	public void ShowHalfBodyZombie(Customer cs)
	{
		// Skips rising once the timer ratio falls below 2 / GraveyardGameTime, for example 0.05
		// when GraveyardGameTime is 40.
		if (_uiManager._ctimer.GetTimeRatio() < 2.0f / ConsVariable.GraveyardGameTime)
		{
			return;
		}
		cs.SetPatienceLevel(1);
		cs.SetState(CustomerState.ATGRAVE);
		Vector2 position = cs._entity.GetPosition();
		cs._entity.SetPosition(position.x + 55, position.y);

		cs.PlayAnimation("rise","rise4_loop",true , true);
		cs.PlayAwakeSound();
		cs.PositionZombieZAtStation(cs._atStation.GetStationSprite().GetZPosition()+0.1f);

		Countdowntimer ct = cs._customerAnimations.GetComponent<Countdowntimer>();
		// After 3–4 seconds this timer calls Shuffle with this zombie, unless a hit pauses it
		// first.
		ct.Initialize(UnityEngine.Random.Range(3f, 4f), "Shuffle", ct.gameObject, this, cs);
		ct.StartTimer();
	}
	
	/// <summary>
	/// Returns a risen zombie from its grave to its seat, frees the station and re-enables hits.
	/// HideHalfBodyZombie re-arms the same timer to call ShowHalfBodyZombie.
	/// </summary>
	public void Shuffle(Customer cs)
	{
		if (_alreadyBurning)
		{
			//dont bother
			return;
		}
		Countdowntimer ct = cs._customerAnimations.GetComponent<Countdowntimer>();
		ct.StartTimer();
		HideHalfBodyZombie(cs);
		cs._atStation._isOccupied = false;
		cs._entity.StopMoving();
		cs.AttachZombieToSeat();
		cs.ReleaseZombie(true);
		cs._allowHit = true;
		cs.PositionZombieZAtStation(cs._atStation._zombieZ);
	}

	/// <summary>
	/// Called through the whack animation callback with the object array that MouseDown builds. The
	/// burning effect plays only when effects are on, and then the zombie goes back as in Shuffle.
	/// </summary>
	public void BlowUp(Customer cs, float x, float y)
	{
		if (Singleton.GetInstance()._useEffects)
		{
			cs.PlayBurningAnimation(x,y);
		}
		cs._entity._pauseMovement = false;
		Shuffle(cs);
	}
	
	public void HideHalfBodyZombie(Customer cs)
	{
		cs.SetPatienceLevel(3);
		cs.SetState(CustomerState.ATGRAVE);
		cs._entity._as.SetVisible(false);

		cs.PlayAnimation("rise","rise5_grave",true , true);
		cs._entity._as.SetVisible(false);
		// Uses the same cut-off as ShowHalfBodyZombie, so no new rise is scheduled near the end.
		if (_uiManager._ctimer.GetTimeRatio() < 2.0f / ConsVariable.GraveyardGameTime)
		{
			return;
		}
		Countdowntimer ct = cs._customerAnimations.GetComponent<Countdowntimer>();
		// The next rise comes 3–8 seconds later.
		ct.Initialize(UnityEngine.Random.Range(3f, 8f), "ShowHalfBodyZombie", ct.gameObject, this, cs);
		ct.StartTimer();

	}

	public bool MouseDown(float x, float y)
	{
		bool retVal = false;
		// Clicks are ignored once the game is ending. The method always returns false.
		if (_alreadyBurning)
		{
			return retVal;
		}
		// The loop stops at the first hittable zombie under the pointer, so one click whacks at
		// most one zombie.
		foreach (Customer cs in _customers)
		{
			if (cs.HitTest(x, y))
			{
				if (cs._allowHit)
				{
					int idInQDS = cs.GetIdInQDS();
					
					//CUSTOMER: get customer details via id
					CustomerDetails cd = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(idInQDS);

					Vector2 pos = cs._entity.GetPosition();

					cs.PlayWhackEffectGrave((int)pos.x-50, (int)pos.y-35);
					
					cs._allowHit = false;

					// Packs the zombie and the effect position to match BlowUp(Customer, float,
					// float).
					object[] obj = new object[3];

					obj[0] = cs;
					obj[1] = pos.x - 100;
					obj[2] = pos.y;

					Countdowntimer ct = cs._customerAnimations.GetComponent<Countdowntimer>();
					// Pausing stops the pending Shuffle from firing during the whack animation.
					// BlowUp then calls Shuffle, which restarts the timer.
					ct.Pause(true);

					cs._animationWhack.SetCallBack("BlowUp", this, obj);

					cs.PlayHitSound();

					// Appends the zombie's lower-cased name to the pattern, and CheckPattern
					// decides between a check and a cross.
					string s = cd._name.ToLower();
					_uiManager._pattern.Add(s);
					bool result = _uiManager.CheckPattern();
					if (result)
					{
						_checkSprite.SetPosition(pos.x - 60,pos.y - 20, true, true);
						_checkSprite.SetAlpha(1);
						_checkSprite.SetVisible(true);
						_checkTimer = 0.5f;

						// The sound name follows the pattern length, so a third entry plays
						// "pattern_3".
						Singleton.GetInstance().PlaySFX("pattern_" + _uiManager._pattern.Count, false);						
					}
					else
					{
						_xSprite.SetPosition(pos.x - 60,pos.y - 20, true, true);
						_xSprite.SetAlpha(1);
						_xSprite.SetVisible(true);
						_xTimer = 0.5f;
						Singleton.GetInstance().PlaySFX("hit", false);			
					}
					break;
				}
			}
		}
		return retVal;
	}
	
	public bool MouseUp(float x, float y)
	{
		bool retVal = false;
		return retVal;
	}

	public void MouseMove(float x, float y)
	{
		_uiManager.MouseMove(x,y);
	}

	/// <summary>
	/// While the main character is chasing a zombie that still exists, only the chase updates. The
	/// zombie is whacked when UpdateChase reports success.
	/// </summary>
	void UpdateMovables()
	{
		if (_mainCharacter == null)
		{
			return;
		}
		bool canMove = true;
		if (_mainCharacter.IsChasing())
		{
			Customer cs = _levelCustomerManager.GetCustomerbyId(_mainCharacter._chasedZombieID);
			if(cs != null)
			{
				if (_mainCharacter.UpdateChase(cs.IsWalking(), cs._entity.GetPosition()))
				{
					cs.ZombieIsWhacked(1);
				}
				canMove = false;
			}
		}
		if (canMove)
		{
			_mainCharacter.Update();
		}
		
	}

	void UpdateTutorials()
	{
		if (!_startGame)
		{
			return;
		}
		if (Singleton.GetInstance()._tutorialManager._tutorialToplay != string.Empty)
		{
			Singleton.GetInstance()._tutorialManager.ActivateTutorial(null, this);
		}
		if (_tutorialIteration != -1)
		{
			_tutorialIteration ++;
		}
		if (Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
		{
			_tutorialIteration = 0;
		}
		
		if (_tutorialIteration == 10)
		{
			PlayAfterTutorial();
		}
	}

	/// <summary>
	/// Starts the entry timers and the game countdown. Each zombie gets a new reusable timer
	/// (_destroy false) for its first rise in 1–5 seconds, and its speed is scaled by
	/// whackZombieWalkSpeed.
	/// </summary>
	void PlayAfterTutorial()
	{
		for (int i = 0; i < _levelCustomerManager._entryZombiesTimer.Count; ++i)
		{
			_levelCustomerManager._entryZombiesTimer[i].GetComponent<Countdowntimer>().StartTimer();
		}
			
		_uiManager._ctimer.StartTimer();

		foreach (Customer customer in _customers)
		{
			Countdowntimer ct2 = customer._customerAnimations.AddComponent<Countdowntimer>();
			ct2._destroy = false;
			ct2.Initialize(UnityEngine.Random.Range(1f, 5f), "ShowHalfBodyZombie", customer._customerAnimations, this, customer);
			ct2.StartTimer();
			customer._entity.ChangeSpeed(ConsVariable.whackZombieWalkSpeed * customer._entity.GetSpeed());
		}
	}
	
	void Update()
	{
		CheckKeyInput();

		// While loading, each frame runs one load step and then advances the index, unless loading
		// has finished.
		if (_inputmanager.LayerExist(eInputLayers.LOADING))
		{
			LoadByPercent();
			_loadIdx = (_loadIdx != -1)?_loadIdx+1:_loadIdx;
			return;
		}
		if (Singleton.GetInstance()._transitioning || _needLoad)
		{
			return;
		}
		Singleton.GetInstance()._inputManager.MouseMove();
		Singleton.GetInstance()._inputManager.MouseDown();
		Singleton.GetInstance()._inputManager.MouseUp();
		if (_inputmanager.LayerExist(eInputLayers.RECAP))
		{
			_uiManager.UpdateTally();
		}
		// Input and the recap tally still run, but gameplay stops while any of these overlay
		// layers exist.
		if (_inputmanager.LayerExist(eInputLayers.PAUSE) ||
		    _inputmanager.LayerExist(eInputLayers.MINIGAME) ||
		    _inputmanager.LayerExist(eInputLayers.RECAP) ||
		    _inputmanager.LayerExist(eInputLayers.TUTORIAL_INGAME))
		{
			return;
		}
		
		UpdateTutorials();
		Singleton.GetInstance()._tutorialManager.Update();
		
		// Runs once after the main character has entered: it queues the tutorial and starts the
		// tutorial frame counter.
		if (_mainCharacter._finishedEntering)
		{
			Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial("WhackBTutorial");
			_mainCharacter._finishedEntering = false;
			_startGame = true;
		}

		if (_alreadyBurning)
		{
			//already burning still ending the game, pause
			return;
		}

		UpdateMovables();
		
		_uiManager.UpdateTimer();

		// The icon fades linearly over the last 0.3 seconds. At 0.15 seconds left its alpha is
		// 0.5.
		if (_xTimer > 0)
		{
			_xTimer -= UnityEngine.Time.deltaTime;
			
			if (_xTimer < 0)
			{
				_xTimer = 0;
				_xSprite.SetVisible(false);
			}
			else if (_xTimer < 0.3f)
			{
				_xSprite.SetAlpha(_xTimer/0.3f);
			}
		}
		
		if (_checkTimer > 0)
		{
			_checkTimer -= UnityEngine.Time.deltaTime;
			
			if (_checkTimer < 0)
			{
				_checkTimer = 0;
				_checkSprite.SetVisible(false);
			}
			else if (_checkTimer < 0.3f)
			{
				_checkSprite.SetAlpha(_checkTimer/0.3f);
			}
		}
	}

	private void CheckKeyInput() {		
		// With cheats on, S toggles the time scale between 1 and 3. Any other scale, such as 0.5,
		// becomes 1.
		if (!ConsVariable.AllowCheats) { return; }
		
		if (Input.GetKeyUp(KeyCode.S)) {
			float t = Time.timeScale;
			Time.timeScale = 1.0f;
			if (t == 1.0f) { Time.timeScale = 3.0f; }
		}
	}


	/// <summary>
	/// Guarded so it runs once. It ends the whack play, clears the character's tasks, hides the
	/// feedback and calls EndLevel after 2.3 seconds.
	/// </summary>
	public void StartBurn()
	{
		UnityEngine.Debug.Log("StartBurn()");
		if (_alreadyBurning)
		{
			return;
		}
		_alreadyBurning = true;
		Singleton.GetInstance()._customerManager.EndWhackB();
		_mainCharacter.RemoveAllTasks();
		GameObject go = new GameObject();
		go.name = "timer_delay";
		Countdowntimer timer = go.AddComponent<Countdowntimer>();
		timer.Initialize(2.3f, "EndLevel", go, this, null);
		timer.StartTimer();
		_checkSprite.SetVisible(false);
		_xSprite.SetVisible(false);
		_uiManager.HidePattern();
	}
	
	public void EndLevel()
	{
		_uiManager.CreateLevelRecap(_levelCustomerManager.GetAllCustomers().Count, 2);
	}

	/// <summary>
	/// Restores the town and level from the temp values, then resets the Singleton's scene objects.
	/// </summary>
	void OnDisable()
	{
		UnityEngine.Debug.Log(" CLEARING SPACE ");
		
		Singleton.GetInstance()._currentLevelInTown = Singleton.GetInstance()._tempLevel;
		Singleton.GetInstance()._currentTown = Singleton.GetInstance()._tempTown;
		Singleton.GetInstance().SinglesReset();
	}
}
