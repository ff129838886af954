/*
 * Runs both variants of a grave-arrangement minigame, A and B, picked by the singleton's loaded
 * minigame name. Loading is spread over frames: while the LOADING input layer exists, Update runs
 * one LoadByPercent step per frame and advances _loadIdx from 0 to 10, after which gameplay
 * updates start. The player drags zombies with MouseDown, MouseMove and MouseUp. In A a zombie can
 * be dropped on any station or free hanger. In B a zombie only moves to a free neighbouring grave
 * in a three-column grid and must end on the station its icon marks. EndLevel runs once, buries or
 * burns the zombies and schedules the recap.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Awake registers this object as the handler of the MAINGAME input layer, which is why it
/// implements InputHandler.
/// </summary>
public class ArrangeZombies : MonoBehaviour, InputHandler 
{

#region Fields
	GameObject _arrangementGameObject;
	UIManager _uiManager;
	StationManager _stationManager;
	/// <summary>
	/// Set in load step 0 to the tutorial for the chosen variant and passed to
	/// NotifyManagerPlayTutorial once the main character has entered and again in
	/// PlayAfterTutorial.
	/// </summary>
	string tutorial = string.Empty;
	SceneElementManager _sceneElementManager; // holds the town layer this lvl is in
	LevelCustomerManager _levelCustomerManager; // spawns all customers 
	Map _map;
	InputManager _inputmanager;
	Customer _heldZombie; //customer to move at the held station
	Station _lastHitStation; // holds the last station hit by the mouse
	Vector2 _lastZombiePos; // helps set the zombie back to their position if they didn't hit a station
	/// <summary>
	/// Load step counter. It holds 0 to 10 while loading and -1 once loading has finished, and
	/// LoadByPercent does nothing at -1.
	/// </summary>
	int _loadIdx = new int();
	MainCharacter _mainCharacter;
	/// <summary>
	/// Stays true until the last load step, and Update skips all gameplay while it is set.
	/// </summary>
	bool _needLoad = true;
	/// <summary>
	/// Set by CheckLevelComplete. It stops the timer, main character and customer updates, but
	/// tutorial updates keep running.
	/// </summary>
	bool _levelComplete;
	
	/// <summary>
	/// Set by EndLevel so that it runs only once. From then on MouseDown and MouseUp return false.
	/// </summary>
	bool _alreadyBurning;
	/// <summary>
	/// Variant B only: _patterns holds one icon per station showing which zombie belongs there, and
	/// _checks holds a hidden tick at the same spot, shown while the right zombie sits on it.
	/// </summary>
	List<PeekingSprite> _patterns = new List<PeekingSprite>();
	List<PeekingSprite> _checks = new List<PeekingSprite>();
	List<Rect> _patternIcons = new List<Rect>(); // holds the coordinates from thes displayed pattern
	/// <summary>
	/// Indexed by station position: the detail index of the zombie wanted there, or -1 where the
	/// station must stay empty.
	/// </summary>
	List<int> _patternZombies = new List<int>();  // Holds zombie indices (-1 for empty)
    /// <summary>
    /// Counts calls to UpdateTutorials and is reset to 0 whenever the in-game tutorial layer exists
    /// at that point. PlayAfterTutorial fires when it reaches exactly 10, so once per reset.
    /// </summary>
    int _tutorialIteration;
    /// <summary>
    /// Set when the main character finishes entering. Until then UpdateTutorials does nothing.
    /// </summary>
    bool _startGame;
	/// <summary>
	/// Set by PlayAfterTutorial. CheckLevelComplete does nothing before it.
	/// </summary>
	bool _tutorialEnd;
	/// <summary>
	/// Variant A only: one hanger per visible station, built by CreateHangers.
	/// </summary>
	List<Hanger> _hangers = new List<Hanger>();
#endregion
	
	/// <summary>
	/// Performs the single load step named by _loadIdx; Update then increments the index. The order
	/// matters: the map needs the scene element manager's active level, customers need the station
	/// manager's layer and seat station, and step 10 needs customers, the UI manager and the main
	/// character.
	/// </summary>
	private void LoadByPercent()
	{
		if(_loadIdx == -1) return;
		
		if(_loadIdx == 0) // Init
		{
			// Reset the interior flag
			Singleton.GetInstance()._Interior = false;
			// Create Tutorial Manager
			if(Singleton.GetInstance()._tutorialManager == null)
			{
				Singleton.GetInstance()._tutorialManager = new TutorialManager();
			}
			// Reset what the manager is playing (and the pause tutorial buttons that can be activated)
			Singleton.GetInstance()._tutorialManager.ResetTutorialObjects();
			Debug.Log("_loadedMiniGame - " + Singleton.GetInstance()._loadedMiniGame);

			// An empty minigame name defaults to variant B, and any name other than ARRANGEA also
			// selects B.
			if(Singleton.GetInstance()._loadedMiniGame == string.Empty)
			{
				Singleton.GetInstance()._loadedMiniGame = "ARRANGEB";
			}
			if(Singleton.GetInstance()._loadedMiniGame == "ARRANGEA")
			{
				Singleton.GetInstance()._sceneType = sceneType.ARRANGE_A;
				Singleton.GetInstance()._currentLevelInTown = 2;
				tutorial = "arrangeATutorial";
			}
			else 
			{
				Singleton.GetInstance()._sceneType = sceneType.ARRANGE_B;
				Singleton.GetInstance()._currentLevelInTown = 1;
				tutorial = "arrangeBTutorial";
			}
	
			Application.targetFrameRate = 60;
			_sceneElementManager = new SceneElementManager();
			Singleton.GetInstance()._sceneElementManager = _sceneElementManager;
			SetLoadLayerText("Loading UI");
		}
		else if(_loadIdx == 1) // Init
		{
			_uiManager = new UIManager( false );
			Singleton.GetInstance()._uiManager = _uiManager;
			_map = new Map();
			// Step 1 uses the active level created by the SceneElementManager in step 0.
			_map.SetMap(ConsVariable.DebugAabbZ, _sceneElementManager._activeLevel);
			Singleton.GetInstance()._map = _map;
	        _map.ToggleWaypointView();
			SetLoadLayerText("Loading Graves");
		}
		else if(_loadIdx == 2) // Stations
		{
			_stationManager = new StationManager();
			// SetupArrangeA is called here for both variants.
			_stationManager.SetupStationManager(_sceneElementManager._layerNumber);
			_stationManager.SetupArrangeA();
			Singleton.GetInstance()._stationManager = _stationManager;
			SetLoadLayerText("Loading Zombies part 1/6");
		}
		else if(_loadIdx == 3) // Customers
		{
			// Each variant reads its own customer XML.
			string xml;
			if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
	            xml = "arrangezombies_1";
			else xml = "arrangezombies_2";
			_levelCustomerManager = new LevelCustomerManager(_stationManager._layerNumber, _stationManager._seatStation, xml);
			// Customers load in six LoadPart calls, steps 3 to 8, to match SetMaxLoads(6). The
			// manager is put into the singleton only after the last part.
			_levelCustomerManager.SetMaxLoads(6);
			_levelCustomerManager.LoadPart();
			SetLoadLayerText("Loading Zombies part 2/6");
		}
		else if(_loadIdx == 4)
		{
			_levelCustomerManager.LoadPart();
			SetLoadLayerText("Loading Zombies part 3/6");
		}
		else if(_loadIdx == 5)
		{
			_levelCustomerManager.LoadPart();
			SetLoadLayerText("Loading Zombies part 4/6");
		}
		else if(_loadIdx == 6)
		{
			_levelCustomerManager.LoadPart();
			SetLoadLayerText("Loading Zombies part 5/6");
		}
		else if(_loadIdx == 7)
		{
			_levelCustomerManager.LoadPart();
			SetLoadLayerText("Loading Zombies part 6/6");
		}
		else if(_loadIdx == 8)
		{
			_levelCustomerManager.LoadPart();
			Singleton.GetInstance()._customerManager = _levelCustomerManager;
			SetLoadLayerText("Loading Johnny");
		}
		else if(_loadIdx == 9)
		{
			_mainCharacter = new MainCharacter( ConsVariable.CharacterZ );
			Singleton.GetInstance()._mainCharacter = _mainCharacter;
			SetLoadLayerText("Arranging zombies");
		}
		else if (_loadIdx == 10)
		{
			// Variant A walks zombies to stations and builds hangers, which hit-test against where
			// customers are at this moment. Variant B places zombies straight onto shuffled
			// stations.
			_levelCustomerManager.StartArrangementGame();

			if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
			{
				_levelCustomerManager.WalkToStations();
				CreateHangers();
				ProfileManager.GetInstance().GetActiveProfile().AddLoadLevelComplete(townLevelState.UNDEFINED, "arrangea");
			}
			else
			{
				// Give them valid locations.
				PositionZombiesOnStations();
				ProfileManager.GetInstance().GetActiveProfile().AddLoadLevelComplete(townLevelState.UNDEFINED, "arrangeb");
			}
			
			#region timers
			// Game timer that is given EndLevel and this object as its target. It is only created
			// here; PlayAfterTutorial starts it through _uiManager._ctimer, so it does not run
			// during the tutorial.
			GameObject gravetimer = new GameObject();
			gravetimer.name = "graveyard timer";
			Countdowntimer dTimer1 = gravetimer.AddComponent<Countdowntimer>();
			dTimer1.Initialize( ConsVariable.Arrangement_GameTime, "EndLevel", gravetimer, this, null );
            _uiManager._ctimer = dTimer1;
			#endregion
			// Marks loading as done. Update's increment leaves -1 unchanged, so no further steps
			// run.
			_needLoad = false;
			_loadIdx = -1;
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("outdoor3",true);
			Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/loca_ingame", true);
			// Stays NOT_FINISHED unless CheckLevelComplete sets FINISHED. Ending through the timer
			// or the F cheat leaves it as it is.
			_uiManager._graveResult = levelState.NOT_FINISHED;
	        Debug.Log("End Loading");
		}
	}
	
	/// <summary>
	/// Opens the pause window when the application loses focus, provided AutoPause is on, no
	/// loading or recap layer exists and the singleton allows it. The window is created on first
	/// use and shown again afterwards; regaining focus does nothing here.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
    	if( !ConsVariable.AutoPause )
	        return;
	    if( Singleton.GetInstance()._inputManager.LayerExist( eInputLayers.LOADING ) || 
			Singleton.GetInstance()._inputManager.LayerExist( eInputLayers.RECAP) )
			return;
		if( focus == false )
        {	
			if(!Singleton.GetInstance().AllowPauseDisplay())
				return;

			if(Singleton.GetInstance()._pauseWindow == null)
			{
				Singleton.GetInstance()._pauseWindow = new PauseWindow();
				Singleton.GetInstance()._pauseWindow.Initialize();
			}else
			{
				Singleton.GetInstance()._pauseWindow.ShowPause();
			}
		}
	}
	
	// Use this for initialization
	void Awake () 
	{
    	// Resets the loading state and creates the parent object for hangers and pattern sprites.
    	// It pushes the MAINGAME layer with PROCESS_BELOW_LAYERS and adds the CLoadingLayer that
    	// SetLoadLayerText updates.
    	_loadIdx = 0;
		_needLoad = true;
		_arrangementGameObject = new GameObject();
		_arrangementGameObject.name = "Arrange Zombies";
		_inputmanager = Singleton.GetInstance()._inputManager;
		_inputmanager.PushLayer(eInputLayers.MAINGAME,this,LayerControl.PROCESS_BELOW_LAYERS);
		
		gameObject.AddComponent<CLoadingLayer>();
    	Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
	}

	/// <summary>
	/// Shows the step label only when cheats are allowed and random text otherwise. It does nothing
	/// if the loading component is missing.
	/// </summary>
	void SetLoadLayerText(string s)
	{
		CLoadingLayer loading = gameObject.GetComponent<CLoadingLayer>(); 
		if(loading != null)
		{
			if(ConsVariable.AllowCheats)
				loading.SetText( s );
			else
				loading.SetRandomText();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
  		// One load step per frame while the loading layer exists. The index stays at -1 once
  		// loading is done.
  		if(_inputmanager.LayerExist( eInputLayers.LOADING ))
  		{
			LoadByPercent();
			_loadIdx = ((_loadIdx != -1) ? _loadIdx+1 : _loadIdx);
			return;
		}
		// Nothing below runs during a scene transition or before the last load step.
		if(Singleton.GetInstance()._transitioning || _needLoad)
			return;
		
		// These run before the pause check, so icons keep bobbing while paused. Both lists stay
		// empty in variant A because CreatePatternDisplay returns early there.
		foreach(PeekingSprite p in _patterns) p.Update(); // affects anim zombies, not cheat
		foreach(PeekingSprite p in _checks) p.Update(); // affects anim zombies, not cheat
		CheckKeyInput();

		Singleton.GetInstance()._inputManager.MouseMove();
		Singleton.GetInstance()._inputManager.MouseDown();
		Singleton.GetInstance()._inputManager.MouseUp();	
		
		// The recap tally keeps updating even though the return below stops everything else.
		if(_inputmanager.LayerExist( eInputLayers.RECAP ))
		{
			_uiManager.UpdateTally();
		}
		
		// Pause, minigame, recap and in-game tutorial layers freeze both tutorial and gameplay
		// updates.
		if(_inputmanager.LayerExist(eInputLayers.PAUSE) || _inputmanager.LayerExist(eInputLayers.MINIGAME) ||
            _inputmanager.LayerExist( eInputLayers.RECAP ) || _inputmanager.LayerExist(eInputLayers.TUTORIAL_INGAME))
			return;
		
		UpdateTutorials();
		Singleton.GetInstance()._tutorialManager.Update();
		
		// After completion only the tutorial updates above keep running.
		if(_levelComplete)
			return;
		
		_uiManager.UpdateTimer();
		
		UpdateMainChar();
		
		// The flag is cleared after use, so the tutorial notice, bubbles and _startGame happen
		// once per entrance.
		if(_mainCharacter._finishedEntering)
		{
			Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial(tutorial);
			_levelCustomerManager.ShowBubbles();
			_startGame = true;
			_mainCharacter._finishedEntering = false;
		}
		
		_levelCustomerManager.UpdateArrangementGame();
		Singleton.GetInstance()._uiManager.UpdateMoneyText();
		CheckLevelComplete();
	}
	
	/// <summary>
	/// Runs when the tutorial counter reaches 10. It starts the game timer, builds the variant B
	/// pattern and enables the completion checks.
	/// </summary>
	void PlayAfterTutorial()
	{
		Singleton.GetInstance()._tutorialManager.NotifyManagerPlayTutorial(tutorial);
        _levelCustomerManager.ShowBubbles();
        _uiManager._ctimer.StartTimer();
        CreatePatternDisplay();
		_tutorialEnd = true;
	}
	
	private void UpdateTutorials()
	{
		if( !_startGame )
			return;
		
	    //Play tutorial if a string was set in the tutorial manager
        if (Singleton.GetInstance()._tutorialManager._tutorialToplay != string.Empty)
        {
            Singleton.GetInstance()._tutorialManager.ActivateTutorial(null, this);
        }
        if( _tutorialIteration != -1 )
            _tutorialIteration++;

        if (Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
            _tutorialIteration = 0;

        if( _tutorialIteration == 10 )
        {
             PlayAfterTutorial();
        }
	}
	

	/// <summary>
	/// While the main character chases a customer that still exists, the chase replaces the normal
	/// update and ends in an attack once UpdateChase returns true. If the chased id finds no
	/// customer, it falls back to Update.
	/// </summary>
	public void UpdateMainChar()
	{
		bool statedefault = true;
		if(_mainCharacter.IsChasing()) 
		{
			Customer c = _levelCustomerManager.GetCustomerbyId(_mainCharacter._chasedZombieID);
			if(c != null)
			{
				bool walkingover = _mainCharacter.UpdateChase(c.IsWalking(), c._entity.GetPosition());
				if(walkingover)
				{
					_mainCharacter.Attack(c);
				}
				statedefault = false;
			}
		}
		if(statedefault) _mainCharacter.Update();
	}
	
	/// <summary>
	/// Acts only in the frame Fire1 is pressed. In variant A both branches pick up any zombie that
	/// is not walking and store its position for a snap back; a walking zombie is not held. In
	/// variant B the zombie is always picked up, and its own grave and free neighbouring graves
	/// glow as drop targets. This relies on the zombie having a station, as
	/// PositionZombiesOnStations gives one to each zombie it places.
	/// </summary>
	public bool MouseDown( float x, float y )
	{
		if(_alreadyBurning)
			return false;
		
		if (Input.GetButtonDown("Fire1"))
		{
			_heldZombie = _levelCustomerManager.CustomerArrangeHitTest(x, y);
			if( _heldZombie != null)
			{	
				// if arrange A
				if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
				{
					if(_heldZombie._atStation == null && !_heldZombie.IsWalking())
					{
						_lastZombiePos = _heldZombie._entity.GetPosition();
						_heldZombie.HoldZombie();
					}
					else if(!_heldZombie.IsWalking())
					{
						_lastZombiePos = _heldZombie._entity.GetPosition();
						_heldZombie.HoldZombie();
					}
					else _heldZombie = null;
				}
				else // if arrange B
				{
					_lastZombiePos = _heldZombie._entity.GetPosition();
					_heldZombie.HoldZombie();
					List<int> adjacents = GetAdjacentStations( _heldZombie._atStation._stationID );
					_heldZombie._atStation._graveGlow.SetVisible(true);
					foreach( int i in adjacents )
					{
						Station st = _stationManager.GetStationFromID(i);
						if(!st._isOccupied)
							st._graveGlow.SetVisible(true);
					}
				}
				
			}
		}
		return true;
	}
	/// <summary>
	/// With nothing held, the cursor shows DRAG over a zombie, that zombie's own cursor state if it
	/// is WHACK, and NORMAL elsewhere. A held zombie follows the mouse, with the position divided
	/// by the scale factors and the depth raised to 50.
	/// </summary>
	public void MouseMove( float x, float y )
	{		
		if (_heldZombie == null)
		{
			Customer occ = _levelCustomerManager.CustomerHoverTest(x, y);
			
			if ( occ != null && occ._cursorState != CursorType.WHACK )
				Singleton.GetInstance()._cursorManager.SetCursor( CursorType.DRAG );
			else if( occ != null )
				Singleton.GetInstance()._cursorManager.SetCursor( occ._cursorState );
			else
				Singleton.GetInstance()._cursorManager.SetCursor( CursorType.NORMAL );
		} 
		else // has held zombie! YAY!
		{
			if(_heldZombie.IsHeld())
			{
				_heldZombie.SetPositionPixelInset(x/ConsVariable._ScaleX, y/ConsVariable._ScaleY, true);
				_heldZombie.GetAnimatedSprite().SetZPosition(50f);
				if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
				{
					// Variant A previews the drop: it snaps to the station under the cursor with
					// the casket animation, or uses the drag animation. CheckHitHanger also moves
					// it to a free hanger spot, and state4 plays only over neither.
					_lastHitStation = _stationManager.StationsHitTest(x, y); 
					MoveZombieAtStation();
					
					if(_lastHitStation == null && !CheckHitHanger(x,y))
					{
						_heldZombie.PlayAnimation("statea","state4",true);
					}
				}
				else
					_lastHitStation = _stationManager.StationsHitTest(x,y,true);
			}
		}
	}
	/// <summary>
	/// Acts only in the frame Fire1 is released, and variant B goes to MouseUpB. In variant A, a
	/// click with nothing held sends the main character to the spot, or to chase the zombie under
	/// the cursor if that zombie is walking.
	/// </summary>
	public bool MouseUp( float x, float y )
	{
		if(_alreadyBurning) // Can be troublesome if left false;
			return false;
		
		if (Input.GetButtonUp("Fire1"))
		{
			if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B)
				return MouseUpB(x,y);
			
			if(_heldZombie == null)
			{
				Customer walkingzombie = _levelCustomerManager.CustomerArrangeHitTest(x, y);
				if(walkingzombie == null)
                {
					CharacterMouseUp( x, y);
                }
                else if(walkingzombie.IsWalking())
                {
                    _mainCharacter.ChaseZombie(walkingzombie._entity.GetPosition(), walkingzombie._zombieId);
                }
				return true;
			}
			
			// Dropping on a station detaches the zombie from its old station, attaches it to the
			// new one, lets rivals next to it rise and frees any hanger it was on.
			if(_lastHitStation != null) 
			{
				// if the zombie had a station, remove the ref to the zombie
				if(_heldZombie._atStation != null)
				{
					_heldZombie._atStation.RemoveZombies();
					_heldZombie._atStation = null;
				}
				
				_lastHitStation.SetZombieOnStation(_heldZombie);
				_heldZombie._atStation = _lastHitStation;
				_heldZombie.ReleaseZombie(false);
				CheckAjdacentZombies(_lastHitStation);
				
				Hanger curHanger = GetHangerWithZombie(_heldZombie);
				if(curHanger != null) curHanger._zombieIndex = -1;
			}
			else 
			{
				_heldZombie.ReleaseZombie(false);
				// Off a station, the zombie lands on a free hanger under the cursor or snaps back
				// to where it was picked up.
				if(!CheckHitHanger(x,y,true))
				{
					_heldZombie._entity.SetPosition(_lastZombiePos.x, _lastZombiePos.y);
				}
				_heldZombie.moveBubble();
			}
			_heldZombie.GetAnimatedSprite().DisplayFrame(1);
			
			// Clears the drag state so the next press starts fresh.
			_lastHitStation = null;
			_heldZombie = null;
		}
		return true;
	}
	/// <summary>
	/// Clears every grave glow. The held zombie only moves if the target is a neighbour of its
	/// current station and empty; in every other case, including a drop on its own station or on an
	/// occupied one, it snaps back to its own grave. A move clears both stations, repoints
	/// _atStation and snaps the zombie with dust before the new station records it.
	/// </summary>
	public bool MouseUpB(float x, float y)
	{
		if(_heldZombie == null) return false;
		foreach( Station st in _stationManager.GetStationList() )
		{
			st._graveGlow.SetVisible(false);
		}
		
		if(_lastHitStation == null || _heldZombie._atStation == null)
		{
			MoveZombieAtStation(false,_heldZombie,_heldZombie._atStation);
		}
		else
		{
			List<int> adjacents = GetAdjacentStations( _heldZombie._atStation._stationID );
			
			if(adjacents.Contains(_lastHitStation._stationID))
			{
				Singleton.GetInstance().PlaySFX("corpsedrop",false);
				Customer z = _lastHitStation.GetOccupyingZombie();
				if(z != null)
				{
					Debug.Log("Last Hit station has no zombie!");
					MoveZombieAtStation(false,_heldZombie,_heldZombie._atStation);
				}
				else
				{
					_lastHitStation.RemoveZombies();
					_heldZombie._atStation.RemoveZombies();
	
					_heldZombie._atStation = _lastHitStation;
					MoveZombieAtStation(true,_heldZombie,_heldZombie._atStation);
					_heldZombie._atStation.SetZombieOnStation(_heldZombie);
				}
			}
			else
			{
				MoveZombieAtStation(false,_heldZombie,_heldZombie._atStation);
			}
		}
		
		_lastHitStation = null;
		_heldZombie = null;
		return true;
	}
    /// <summary>
    /// Only an idle main character walks. The y value is flipped to SCREEN_HEIGHT minus y before
    /// being passed on.
    /// </summary>
    public void CharacterMouseUp(float x, float y)
    {
        if (_mainCharacter._state != characterState.IDLE) return;

        _mainCharacter.IdleMovement((int)x, ConsVariable.SCREEN_HEIGHT - (int)y);
    }

	/// <summary>
	/// Uses the held zombie and the last hit station when no arguments are given. Without a station
	/// it shows the drag animation at depth 60. Otherwise it places the zombie at the centre of the
	/// station sprite's bounding box plus the seat offset from the QDS station details, with depth
	/// _zStart plus _zombieZ. Dust plays only on a drop.
	/// </summary>
	void MoveZombieAtStation(bool mouseUp = false, Customer zombie = null, Station st = null)
	{
		if(zombie == null) 
		{
			zombie = _heldZombie;
			if(_heldZombie == null)
				return;
		}
		if(st == null) st = _lastHitStation;
		if(st == null)
		{
			zombie.UpdateCurrentAnimation("drag");
			zombie.GetAnimatedSprite().SetZPosition(60f);
			return;
		}
		StationDetails qdsStation = Singleton.GetInstance()._qdsManager.GetStation(st._StationIndexInQDS);
		Vector2 pos = st.GetStationSprite().GetBoundingBox().GetCenter();
		pos.x += qdsStation._seat.x;
		pos.y += qdsStation._seat.y;
		zombie.UpdateCurrentAnimation("casket");
		zombie.SetPositionPixelInset(pos.x, pos.y, true);
		zombie.PositionZombieZAtStation(st._zStart + st._zombieZ);
		if(mouseUp)
			zombie.PlayDustParticles( st );
		
	}
	
	/// <summary>
	/// Cheat keys only. F ends the level. S sets time scale 3 when it was 1 and otherwise resets it
	/// to 1. W toggles waypoints and, because of else-if, takes precedence over Z in the same
	/// frame.
	/// </summary>
	void CheckKeyInput()
	{
        if (!ConsVariable.AllowCheats)
            return;

		if (Input.GetKeyUp(KeyCode.F))
		{
			EndLevel();
		}
		if(Input.GetKeyUp(KeyCode.S))
		{
			float currTimeScale = Time.timeScale;
			Time.timeScale = 1.0f;
			if(currTimeScale == 1.0f)
				Time.timeScale = 3.0f;
		}
		
		if(Input.GetKeyUp(KeyCode.W))
		{
			_map.ToggleWaypointView();
		}
		else if(Input.GetKeyUp(KeyCode.Z))
		{
			_levelCustomerManager.Debug_InspectZombies();
		}
	}
	
/// <summary>
/// Use this before dropping a zombie, to get the adjacent stations available to drop
/// </summary>  
	public List<int> GetAdjacentStations(int idx)
	{
		// Stations are taken as numbered row by row in rows of three, and results come in the
		// order up, down, right, left. For idx 4 of 9 the result is 1, 7, 5, 3. For idx 2 the up
		// index is -1 and right is 3, which is in the next row since 3 % 3 == 0, so the result is
		// 5, 1.
		List<Station> stations = _stationManager.GetStationList();
		int stationCount = stations.Count;
		int upSt = idx - 3;
		int downSt = idx + 3;
		int rightSt = idx + 1;
		int leftSt = idx - 1;

		List<int> adjacents = new List<int>();
		String message = string.Empty;
		
		if(upSt >= 0)
		{
			message += upSt + ", ";
			adjacents.Add(upSt);
		}
		if(downSt < stationCount) 
		{
			message += downSt + ", ";
			adjacents.Add(downSt);
		}
		//so we don't get a station in the next column
		if(rightSt < stationCount && (rightSt % 3) != 0) // (rightSt % 3) != 0 means to the right of the first column
		{	
			message += rightSt + ", ";
			adjacents.Add(rightSt);
		}
		//so we don't get a station in the previous column
		if(leftSt >= 0 && (leftSt%3) != 2) // (leftSt%3) != 2 means to the left of the 3rd column
		{
			message += leftSt + ", ";
			adjacents.Add(leftSt);
		}
		
		return adjacents;
	}

	/// <summary>
	/// After a drop, every neighbouring zombie whose _rivalID equals the dropped zombie's QDS id
	/// rises from its grave; the dropped zombie itself stays. Neighbours come from the same
	/// three-column grid used in variant B.
	/// </summary>
	public void CheckAjdacentZombies( Station st )
	{
		if( st.GetOccupyingZombie() == null ) return;
		List<int> indices = GetAdjacentStations( st._stationID );
		List<Station> stations = new List<Station>();
		for(int i = 0; i < indices.Count; i++)
		{
			stations.Add(Singleton.GetInstance()._stationManager.GetStationFromID(indices[i]));
		}
		
		foreach( Station curst in stations)
		{
			if(curst.GetOccupyingZombie() == null) continue;
			
			Customer zombie = curst.GetOccupyingZombie();
			if(zombie._rivalID == st.GetOccupyingZombie().GetIdInQDS())
			{
				zombie.RiseFromArrangement();
			}
		} // end of foreach
	}

	/// <summary>
	/// In variant A the level is complete when every visible station has a zombie; hidden stations
	/// are ignored. In variant B each station i is compared with _patternZombies[i]: an empty
	/// station must hold -1 and an occupied one must match the detail index. The check marks are
	/// updated along the way.
	/// </summary>
	public void CheckLevelComplete()
	{
		if(!_tutorialEnd) return;

		bool allOccupied = true;
		
		if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
		{
			foreach( Station st in Singleton.GetInstance()._stationManager.GetStationList() )
			{
				if(!st._visible) continue;
				if(st.GetOccupyingZombie() == null)
				{
					allOccupied = false;
					break;
				}
			}
		}
		else 
		{
			allOccupied = false;
			bool destinationsReached = true;
			List<Station> stations = _stationManager.GetStationList();
			for(int i = 0; i < stations.Count; i++)
			{
				Station st = stations[i];
				if(st.GetOccupyingZombie() == null) 
				{
					if(_patternZombies[i] != -1)
					{
						destinationsReached = false;
						if(i < _checks.Count)
							_checks[i].SetVisible(false);				
					}
						
				}
				else 
				{
					if(st.GetOccupyingZombie().GetDetails()._index != _patternZombies[i])
						destinationsReached = false;
					if(i < _checks.Count)
							_checks[i].SetVisible( st.GetOccupyingZombie().GetDetails()._index == _patternZombies[i] );
				}
			}
			allOccupied = destinationsReached;
		}
		
		if(allOccupied)
		{
			_levelComplete = true;
			// Score is 500 plus tenths of a second left, rounded down: with 12.34 s remaining it
			// is 500 + 123 = 623.
			Singleton.GetInstance()._currentLevel._score = 500 + Mathf.Floor(_uiManager._ctimer._countdown * 10);
			_uiManager._graveResult = levelState.FINISHED;
			EndLevel();
		}
	}
	
	/// <summary>
	/// Applies only to a zombie that is at a grave and has a station. It rises to idle unless
	/// another idle customer stands within 16 units of the first waypoint of that station.
	/// </summary>
	public void CheckIfZombieWillRise(Customer zombie)
	{
		if(zombie == null) return;
		if(zombie._atStation == null) return; // maybe this would rise zombies that are enter the station. or on their way out =/
		if(zombie._state != CustomerState.ATGRAVE) return;
		
		Vector2 pos = Singleton.GetInstance()._map.GetPositionFromID(zombie._atStation._waypointIdList[0]);
		bool needRiseFromGround = true;
		foreach(Customer c in _levelCustomerManager.GetAllCustomers())
		{
			if(c == zombie) continue;
			if(c._state != CustomerState.IDLE) continue;
			Vector2 current = c._entity.GetPosition();
			float dist = Vector2.Distance(current,pos);
			if(dist < 16)
			{
				needRiseFromGround = false;
				break;
			}
		}
		
		if(needRiseFromGround)
		{
			zombie.RiseFromArrangementToIdle();
		}
	}
	
	/// <summary>
	/// Zombie i normally takes the i-th shuffled station. Once the i-th entry equals
	/// bottomLeftCorner (0 or 1, since Random.Range with ints excludes the upper bound), every
	/// later pick reads one entry further on. With corner 0 and shuffle 4, 0, 7, zombie 0 takes 4
	/// and zombie 1 skips station 0 and takes 7, so station 0 stays empty.
	/// </summary>
	public void PositionZombiesOnStations()
	{
		List<Station> stations = _stationManager.GetStationList();
		List<int> stationIndices = Utils.CreateRandomList(stations.Count);
		List<Customer> zombies = _levelCustomerManager.GetAllCustomers();
		int increment = 0;
		int bottomLeftCorner = UnityEngine.Random.Range(0,2); // The last station in the 3x3 BL Corner
		for(int i = 0; i < zombies.Count; i++)
        {
			if(stationIndices[i] == bottomLeftCorner ||stationIndices[i]+2 == bottomLeftCorner)
				increment++;
			
            if(i < stationIndices.Count)
            {
                int index = stationIndices[i + increment];
                stations[index].SetZombieOnStation(zombies[i]);
                zombies[i]._atStation = stations[index];
                zombies[i].SetState(CustomerState.ATGRAVE);
                MoveZombieAtStation(false,zombies[i],stations[index]);
            }
            else Debug.Log("No more station indices!");
        }
	}

    /// <summary>
    /// Variant B only. Each station i up to the station count gets an icon for zombie i, named
    /// after the lowercased zombie name, that bobs 5 pixels between start and goal. It also gets a
    /// hidden tick scaled 0.7 one layer above. Zombie i's detail index is stored as the target for
    /// station i, so the shuffle in PositionZombiesOnStations is what the player must undo.
    /// </summary>
    public void CreatePatternDisplay()
    {
        if (Singleton.GetInstance()._sceneType != sceneType.ARRANGE_B) return;
        List<XmlNode> xmlNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/Exterior/UILevels/pattern", "Canvas", "Rectangle");
        int depth = ConsVariable.UIConfirmationWindow;
        for (int i = 0; i < xmlNodes.Count; i++)
        {
            XmlNode xNode = xmlNodes[i];
            XMLNodeDetails xNodeDetails = XMLParser.GetNodeDetails(xNode);

            if (i == 0) continue;
            // The first XML rectangle is skipped.
            _patternIcons.Add( new Rect( xNodeDetails._x, xNodeDetails._y, xNodeDetails._width, xNodeDetails._height ) );
        }
        List<Customer> zombies = _levelCustomerManager.GetAllCustomers();
        for (int i = 0; i < zombies.Count; i++)
        {
            // Zombies beyond the station count get no icon and no target entry.
            if(i >= _stationManager.GetStationList().Count)
                continue;

            string iconName = zombies[i].GetDetails()._name.ToLower();

            PeekingSprite ps = new PeekingSprite();
            ps.InitSprite("icon " + i, "Images/LevelDetails/Exterior/arrangeb/icon-" + iconName, null);
            ps.SetParentTransform(_arrangementGameObject);
            ps.SetZPosition(ConsVariable.EffectsLayer);
            Rect stRect = _stationManager.GetStationFromID( i ).GetStationSprite().GetPixelInset();
            ps.SetPosition( stRect.x + stRect.width/2, ConsVariable.SCREEN_HEIGHT - (  stRect.y + stRect.height  ) - 10, true, true );
            ps._start = new Vector2( stRect.x + stRect.width/2, ConsVariable.SCREEN_HEIGHT - (  stRect.y + stRect.height  ) - 10);
            ps._goal = new Vector2 (stRect.x + stRect.width/2, ConsVariable.SCREEN_HEIGHT - (  stRect.y + stRect.height  ) - 15);
            ps._life = 0.5f;
            ps._wait = 3;
            ps.Play();
			depth++;
			
			_patterns.Add(ps);
			_patternZombies.Add(zombies[i].GetDetails()._index);
			
			// create check sprites
			PeekingSprite psc = new PeekingSprite();
			psc.InitSprite("check_" + i, "Images/LevelDetails/Exterior/UILevels/icon_correct", null);
			psc.SetParentTransform(_arrangementGameObject);
			psc.SetZPosition(ConsVariable.EffectsLayer + 1);
			psc.SetPosition( stRect.x + stRect.width/2, ConsVariable.SCREEN_HEIGHT - (  stRect.y + stRect.height  ) - 10, true, true );
			psc.ScaleSprite(0.7f);
			psc.SetVisible(false);
			psc._start = new Vector2( stRect.x + stRect.width/2, ConsVariable.SCREEN_HEIGHT - (  stRect.y + stRect.height  ) - 10);
			psc._goal = new Vector2 (stRect.x + stRect.width/2, ConsVariable.SCREEN_HEIGHT - (  stRect.y + stRect.height  ) - 15);
			psc._life = 0.5f;
			psc._wait = 3;
			psc.Play();
			_checks.Add(psc);
        }
		// Cover right and bottom edges
		_patternZombies.Add(-1); // right edge
		_patternZombies.Add(-1); // bottom edge
		
    }

	/// <summary>
	/// Copies _tempLevel and _tempTown back into the current level and town, replacing what load
	/// step 0 wrote, and then resets the singletons.
	/// </summary>
	void OnDisable()
	{
        Debug.Log(" CLEARING SPACE ");
        Singleton.GetInstance()._currentLevelInTown = Singleton.GetInstance()._tempLevel;
        Singleton.GetInstance()._currentTown = Singleton.GetInstance()._tempTown;
	    Singleton.GetInstance().SinglesReset();
	}

	/// <summary>
	/// One hanger per visible station, placed 45 pixels left of the station sprite at a quarter of
	/// its height, remembering the station index. Its first occupant is the first customer whose
	/// sprite position, with y flipped and offset by 20, hits the hanger sprite. It must therefore
	/// run after customers have been loaded and sent to their stations.
	/// </summary>
	public void CreateHangers()
	{
		_hangers.Clear();
		List<Station> stations = _stationManager.GetStationList();
		for(int i = 0; i < stations.Count; i++)
		{
			Station st = stations[i];
			if(!st._visible) continue;
			Rect r = st.GetStationSprite().GetPixelInset();
			Sprite s = new Sprite();
			s.InitSprite("hanger" + i, "Images/LevelDetails/Exterior/arrange/coat_hanger", _arrangementGameObject);
			s.SetBottomPosition(r.x-45,ConsVariable.SCREEN_HEIGHT - (r.y+r.height/4),false,true);
			s.AddBoundingBoxBasedTexture();
			s._spriteBase = .4f;
			s.AdjustLayering();
			
			Hanger h = new Hanger();
			h._sprite = s;
			h._closestStation = i;
			foreach(Customer c in _levelCustomerManager.GetAllCustomers())
			{
				Vector2 cur = c._entity._as.GetSprite(0).GetPosition(true);
				cur.y = ConsVariable.SCREEN_HEIGHT - cur.y + 20;
				
				if(h._sprite.HitTest(cur.x,cur.y)) // zombies start out on normal (no state4)
				{
					h._zombieIndex = c._zombieId;
					break;
				}
			}
			
			_hangers.Add(h);
		}
	}
	
	/// <summary>
	/// Uses the first hanger under the point and fails if there is none or it is taken, including
	/// by the held zombie itself, in which case MouseUp snaps the zombie back. Otherwise the zombie
	/// moves to the first waypoint of the hanger's station just in front of the hanger. On a drop
	/// it also frees its previous hanger, claims this one and leaves its station.
	/// </summary>
	public bool CheckHitHanger(float x, float y, bool mouseup = false)
	{
		if(_heldZombie == null) return false;
		
		Hanger hanger = null;
		Hanger prevhanger = GetHangerWithZombie(_heldZombie);
		Vector2 pos = new Vector2(x,y);
		
		foreach(Hanger h in _hangers)
		{
			if(h._sprite.HitTest(pos.x,pos.y)) 
			{
				hanger = h;
				break;
			}
		}
		
		if(hanger == null || hanger._zombieIndex != -1)
			return false;
		
		// If the zombie was once on a hanger, set its references to -1 
		if(mouseup && hanger != prevhanger && prevhanger != null) prevhanger._zombieIndex = -1;
		if(hanger != null)
		{
			Station h_st = _stationManager.GetStationFromID(hanger._closestStation);
			Vector2 bl_corner = Singleton.GetInstance()._map.GetPositionFromID(h_st._waypointIdList[0]);
			
			_heldZombie._entity.SetPosition(bl_corner.x,bl_corner.y);
			_heldZombie._entity._as.SetZPosition(hanger._sprite.GetZPosition()+.01f);
			_heldZombie.moveBubble();
			if(mouseup)
			{
				hanger._zombieIndex = _heldZombie._zombieId;
				if(_heldZombie._atStation != null)
				{
					_heldZombie._atStation.RemoveZombies();
					_heldZombie._atStation = null;
				}
				_heldZombie.PlayAnimation("statea","state4",true);
			}
		}
		return hanger != null;
	}
    
	/// <summary>
	/// Returns the first hanger holding this zombie's id, or null.
	/// </summary>
	public Hanger GetHangerWithZombie(Customer zombie)
	{
		foreach(Hanger h in _hangers)
		{
			if(h._zombieIndex == zombie._zombieId)
				return h;
		}
		return null;
	}

	/// <summary>
	/// In variant A, zombies on a station are buried: the grave closes, sand fills, the sprite and
	/// shadow hide and the state becomes FINISHED. Zombies off a station burn. In variant B icons
	/// and ticks are hidden, a zombie on its target station is buried, a wrong one burns and empty
	/// stations are skipped. If the pattern was never built, _patternZombies is empty and nothing
	/// happens.
	/// </summary>
	public void CoverGraves()
	{
		if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A)
		{
			foreach(Customer c in _levelCustomerManager.GetAllCustomers())
			{
				c.HideBubble();
				if(c._atStation != null)
				{
                    c.PlayDustParticles(c._atStation);
					c._atStation.SetGraveState(GRAVE_states.CLOSED);
					c._atStation.SetSand(1.0f);
					c._entity.GetAnimatedSprite().SetVisible(false);
					c.SetState(CustomerState.FINISHED);
					c._entity.HideShadow();
				}
				else 
				{
					c.PlayBurningAnimation();
				}
			}
		}
		else
		{
			for(int i = 0; i < _patternZombies.Count; i++)
			{
				if(i < _patterns.Count) _patterns[i].SetVisible(false);
				if(i < _checks.Count) _checks[i].SetVisible(false);
				
				List<Station> stations = _stationManager.GetStationList();
				Station st = stations[i];
				if(st.GetOccupyingZombie() == null) 
					continue;
				
				if(st.GetOccupyingZombie().GetDetails()._index == _patternZombies[i])
				{
					st.GetOccupyingZombie().PlayDustParticles( st );
					st.GetOccupyingZombie()._atStation.SetGraveState(GRAVE_states.CLOSED);
					st.SetSand(1.0f);
					st.GetOccupyingZombie()._entity.GetAnimatedSprite().SetVisible(false);
					st.GetOccupyingZombie().SetState(CustomerState.FINISHED);
					st.GetOccupyingZombie()._entity.HideShadow();
				}
				else
				{
					st.GetOccupyingZombie().PlayBurningAnimation();
				}
			}
		}
		
	}

	/// <summary>
	/// Only the first call acts. It covers the graves and then, after 2.3 seconds, calls
	/// CreateLevelRecap on the UI manager with the customer count and 2.
	/// </summary>
	public void EndLevel()
	{
		if(_alreadyBurning)
			return;
		_alreadyBurning = true;
		Debug.Log("End Level");
		CoverGraves();
		
		// Create delayed level recap; show it after the graves has covered
		object[] paramz = new object[2];
		paramz[0] = _levelCustomerManager.GetAllCustomers().Count;
		paramz[1] = 2;

		GameObject timergo = new GameObject();
		timergo.name = "timer_delay";
		
		Countdowntimer dTimer1 = timergo.AddComponent<Countdowntimer>();
		dTimer1.Initialize( 2.3f, "CreateLevelRecap", timergo, _uiManager, paramz );
		dTimer1.StartTimer();
	}
}
