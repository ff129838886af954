/*
 * Models one station in a scene: it builds the station's sprites under one group GameObject,
 * places and layers them, and tracks the Customer occupying it. Seats also drive a MoveableEntity
 * stretcher between map points and the top of the screen. CreateStation must run first because
 * later calls rely on the group, the sprite lists, _upgradeLevel and the entity it creates.
 * SetOriginalPosition and CreateTimerSprite come before SetProcessStation, and SetActionsUpgrade
 * fills the upgrade callback lists that CreateBonusIcon, CreateUpgradeIndicator and
 * DoUpgradesBonuses read. Update runs each frame and returns true once a leaving stretcher has
 * arrived and released its map point. Activity timers, tonic reloads and sand cover call back into
 * this object by method name through Countdowntimer and reflection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

public class Station
{
	/// <summary>
	/// Key used to fetch this station's StationDetails from _qdsManager; HasZombieWithTask also
	/// compares it with a queue's _station. It stays -1 until CreateStation sets it.
	/// </summary>
	public int _StationIndexInQDS=-1;
	public int _stationID=-1;
	/// <summary>
	/// Target object for the method named by _callback. ProcessCallBack invokes that method with
	/// _param once the activity timer ends, then clears this field so the call runs at most once.
	/// </summary>
	private object _parent = null;
	private string _callback = null;
	private object[] _param = null;
	public bool _isOccupied = false;
	public eMinigamesType _mgType;
	public string _upgradeName=string.Empty;
	/// <summary>
	/// Task duration. CreateStation sets it, and a "completetask" upgrade entry overwrites it with
	/// that entry's parameter.
	/// </summary>
	public float _timer;
	/// <summary>
	/// _zombieZ is normally an offset that callers add to _zStart to place the occupant's sprite.
	/// _zStart and _zEnd bound the z range that SetZPosition hands out to this station.
	/// </summary>
	public float _zombieZ = 0f;
	public float _zStart = 0f;
	public float _zEnd = 0f;
	public stationState _state;
	public bool _isMessed = false;
	public stationType _type = stationType.STATION_SEAT;
	public GRAVE_states _graveState=GRAVE_states.CLOSED;
	public UpgradeLevel _stationLevel=UpgradeLevel.NORMAL;

	/// <summary>
	/// Suffixes that AddStationImages appends to the filename to find layered textures. The empty
	/// suffix comes first, so the base image becomes _stationSprite whenever it exists.
	/// </summary>
	public List<string> _fileextensions = new List<string>();
	public AnimatedSprite _upgradeIndicator = null;
	public AnimatedSprite _buyIndicator = null;
	/// <summary>
	/// Index of the map stretcher point this seat has claimed, or -1 when it holds none.
	/// SetStretcherTarget only moves the stretcher when this is not -1.
	/// </summary>
	public int _stretcherTarget = -1;
	public List<int> _waypointIdList;
	public int _yOffset = 0;// determine yoffset to used when moving with a zombie
	public MoveableEntity _entityRect=null;
	
	private Sprite _stationSprite = null;
	private Sprite _backgroundSprite = null;
	private List<Sprite> _stationSprites = new List<Sprite>();
	private List<string> _graveListTextures = new List<string>();
	private GameObject _groupTransform = null;
	public string _stationName;
	private Vector2 _origPos;

	private Sprite _topStationSprite = null;
	private Customer _currentZombie = null;
	private AnimatedSprite _casketLauncher = null;
	private Sprite _padlock = null;

	public List<string> _callbackFunctionNames = new List<string>();
	private List<float> _callbackParameters = new List<float>();
	private AnimatedSprite _messyAnimation = null;
	private Sprite _bonusItem = null;
	public Text _upgradeLevel = null;
	public int 	_indexPerType = -1;
	/// <summary>
	/// Remaining tonic uses; _useableMax is the cap. Each "addtonic" entry in SetActionsUpgrade
	/// raises both by one.
	/// </summary>
	public int  _useable = 1;
	public int  _useableMax = 2;
	public string _activeImageFilename=string.Empty;

	public bool _isBuyable = false;
	public bool _applyScaling = false;
	/// <summary>
	/// Activity timer pieces loaded from XML. Element 0 is the frame shown when a timer starts, and
	/// elements 1 and up are revealed one by one by UpdateTimerSprites.
	/// </summary>
	private List<TimerSprite> _timerActivty = new List<TimerSprite>();
	public GameObject goActivityTimer = null;

	public Vector2 posXML;
	public float _timeReuse = 0f;
	public int _maxUpgrade;
	public bool _needsAnvil = false;
	
	//Task animations
	private List<AnimatedSprite>  _taskAnimation = new List<AnimatedSprite>( );

	//upgrade animation
	private AnimatedSprite _upgradeAnimation = null;
	private AnimatedSprite _newAnimation = null;
	private AnimatedSprite _comboAnimation = null;
	
	public bool _recommended = false;
	
	public Scarab _occupyingScarab = null;
	public bool _scarabTargeted = false;
	public Sprite _gem = null;

	public float _repairTime = 0f;

	public List<Sprite> _bottles = new List<Sprite>();

	public bool _flipped = false;

	public Sprite _graveGlow = null;
	
	/// <summary>
	/// Sprite lists per upgrade level. The NORMAL entry is the _stationSprites list object itself,
	/// so padlocks added to _stationSprites are also positioned and layered through this map.
	/// </summary>
	Dictionary<UpgradeLevel, List<Sprite>> _spritesPerUpgrade = new Dictionary<UpgradeLevel, List<Sprite>>();

	public bool _visible = true;
	public Vector2 _seatOffset = new Vector2(0f, 0f);

	/// <summary>
	/// Builds the group object, station sprites, grave textures, the stretcher entity and the
	/// optional launcher and effect animations. Scene type and the Interior flag choose which parts
	/// are made.
	/// </summary>
	public void CreateStation(string name,string filename,int idx,float time)
	{
		_fileextensions.Add(string.Empty);
		_fileextensions.Add("b");
		_fileextensions.Add("c");

		_timer = time;

		_StationIndexInQDS = idx;

		_groupTransform = new GameObject();
		_groupTransform.name = "group_"+name;
		// The station type is the QDS index cast to stationType, so the index passed in also
		// decides seat, grave, casket and so on.
		_type = (stationType)idx;
		_state = stationState.NONE;
		_useable = _useableMax;
		_visible = true;
		_stationSprite = new Sprite();
		_stationName = name;
		// In interiors, the last character of the filename is swapped for the upgrade level plus
		// one. For example, a name ending in "1" at a level whose int value is 1 becomes the same
		// name ending in "2". _activeImageFilename keeps the path without that digit.
		if(Singleton.GetInstance()._Interior)
		{
			filename = filename.Remove(filename.Length-1);
			_activeImageFilename = "Images/Stations/"+filename;
			filename = filename + ((int)_stationLevel+1).ToString();
		}
		AddStationImages(name,filename);
		if(_type == stationType.STATION_GRAVE)
		{
			// Random.Range on ints excludes the upper bound, so this yields OPENED or CLOSED; the
			// scene checks below may override it.
			_graveState = (GRAVE_states)UnityEngine.Random.Range((int)GRAVE_states.OPENED,(int)GRAVE_states.WITHSAND);
			
			
			// Order must match GRAVE_states: OPENED, CLOSED, WITHSAND and WITHSAND_MID are indexed
			// by the enum value in SetGraveState.
			_graveListTextures.Add("Images/Stations/grave_opened");
			// The last two entries reuse the level-adjusted filename, so sand textures follow the
			// station's upgrade level.
			_graveListTextures.Add("Images/Stations/grave_closed");
			_graveListTextures.Add("Images/Stations/"+filename);
			_graveListTextures.Add("Images/Stations/"+filename+"_mid");
			
			// The scene overrides the random pick: arrange scenes always start with an open grave
			// and digging scenes always start covered in sand.
			if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A ||Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B)
			{
				_graveState =GRAVE_states.OPENED;
			}
			else if(Singleton.GetInstance()._sceneType == sceneType.DIGGING_A ||Singleton.GetInstance()._sceneType == sceneType.DIGGING_B)
			{
				_graveState =GRAVE_states.WITHSAND;
			}

			// Only ARRANGE_B gets the glow. SetPosition and SetZPosition also check the scene
			// before touching it.
			if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B)
			{
				_graveGlow = new Sprite();
				_graveGlow.InitSprite("grave_glow","Images/LevelDetails/Exterior/arrangeb/grave_glow",_groupTransform);
				_graveGlow.SetVisible(false);
				_graveGlow.SetAlpha(0.8f);
			}

			// Applies the texture for the chosen state, so _graveListTextures must be filled
			// before this call.
			SetGraveState(_graveState);
		}
		
		// The collision rect takes the base sprite's inset with the texture's real size. The
		// entity is anchored at the horizontal centre with y flipped from screen height; for
		// example, inset x=100, y=200, width=80 gives (140, SCREEN_HEIGHT-200).
		Rect tempinset=_stationSprite.GetPixelInset();
		tempinset.width = _stationSprite.GetTexture().width;
		tempinset.height = _stationSprite.GetTexture().height;

		_entityRect = new MoveableEntity(tempinset,ConsVariable.StretcherSpeed, tempinset.x + tempinset.width / 2, ConsVariable.SCREEN_HEIGHT - tempinset.y);
		_entityRect._useWalkable = false;
		
		// Seats lift their sprites by the y of the first waypoint while moving, and
		// MoveWithAttachedZombie subtracts this offset.
		StationDetails station_details = GetStationDetails();
		if(station_details!=null && IsSeat())
		{
			_yOffset =(int) (station_details._vectorswaypoints[0].y);
		}


		// Caskets get a launcher overlay named "launcher" plus level+1, with "flip" appended when
		// caskets are flipped. For example, level int 1 with flipping on gives "launcher2flip".
		if(name.Contains("Casket"))
		{
			string overlay = "launcher";
			overlay += (int)_stationLevel+1;
			if (Singleton.GetInstance()._flipCaskets)
			{
				overlay+="flip";
			}
			_casketLauncher = new AnimatedSprite(overlay, "Images/Stations/"+overlay, _groupTransform);

			//create combo effect for caskets
			if(Singleton.GetInstance()._useEffects)
			{
				_comboAnimation = new AnimatedSprite("station_combofx","Images/Effects/anim_money explosion",_groupTransform);
				_comboAnimation.SetZPosition(ConsVariable.EffectsLayer);
				_comboAnimation.SetVisible(false);
				HideComboEffect();
			}
		}


		// Parents every sprite in _spritesPerUpgrade and the launcher group under the station
		// group, so moving or destroying the group carries them along.
		RegroupStation();
		
		_waypointIdList = new List<int>();
		_origPos = new Vector2(0f, 0f);
		// SetZPosition writes into this Text, so SetZPosition must not run before CreateStation.
		_upgradeLevel = new Text();

		_recommended = false;

		//create upgrade animation for stations only
		if(Singleton.GetInstance()._sceneType == sceneType.UPGRADE)
		{
			// Resets tonic uses and colours before the buy animation is made. Every station in the
			// upgrade scene gets this call, not only tonics.
			TonicRecharged();
			_upgradeAnimation = new AnimatedSprite(GetStationName()+"-buy", "Images/Effects/anim_buy",_groupTransform);
			_upgradeAnimation.SetZPosition(ConsVariable.EffectsLayer-0.01f);
			_upgradeAnimation.SetVisible(false);
		}

		if(_type != stationType.STATION_TONIC)
		{
			_newAnimation = new AnimatedSprite(GetStationName()+"-new", "Images/Effects/anim_new", _groupTransform);
			_newAnimation.SetZPosition(_zStart+1f);
			_newAnimation.SetVisible(false);
		}
	}
	
	/// <summary>
	/// Adds a bouncing patience-bonus icon, but only in the upgrade scene, above NORMAL level, and
	/// when an "addpatiencerate" entry has been loaded by SetActionsUpgrade.
	/// </summary>
	public void CreateBonusIcon()
	{
		if(Singleton.GetInstance()._sceneType != sceneType.UPGRADE)
		{
			return;
		}

		if(_stationLevel == UpgradeLevel.NORMAL)
		{
			return;
		}
		
		bool create = false;
		foreach (string func_name in _callbackFunctionNames) {
						if (func_name == "addpatiencerate") {
								create = true;
								break;
						}
				}
		if(!create)
		{
			return;
		}
		
		_bonusItem = new Sprite();
		_bonusItem.InitSprite("bonus icon","Images/LevelDetails/UpgradeWindow/bonus_patience_small",null);
		_bonusItem.Set3DWorldPosition(0f,0f,ConsVariable.EffectsLayer);
		
		Vector2 posStation = GetStationSprite().GetPosition();
		posStation.y = ConsVariable.SCREEN_HEIGHT - posStation.y;
		// The icon sits 55 px right of the station. The bounce then runs from 30 px right, rising
		// 40 px over 2.5 s, once, fading in over the first tenth and out from 60% to 99%.
		_bonusItem.SetBottomPosition(posStation.x+55f,posStation.y,false,true);
		
		PointInterpolate  bounce = _bonusItem.GetGameObject().AddComponent<PointInterpolate>();
		bounce.Initialize(new Vector2(posStation.x+30f,posStation.y),new Vector2(posStation.x+30f,posStation.y+40f),2.5f,_bonusItem);
		bounce._loop = false;
		bounce.fadeInAt = 0f;
				bounce.fadeInAtTill = 0.1f;
				bounce.fadeOutAt = 0.6f;
				bounce.fadeOutAtTill = 0.99f;
		// Starts hidden; HideIcon parks it at z -100 and ShowIcon brings it back and restarts the
		// bounce.
		HideIcon();
	}
	
	/// <summary>
	/// Starts a countdown that calls ProcessCallBack on this station, which in turn calls
	/// parent.callback(param). The call is ignored while goActivityTimer is non-null, so only one
	/// activity runs per station.
	/// </summary>
	public void SetProcessStation(float time,string callback, object parent, object[] param = null)
	{
		if (goActivityTimer != null)
						return;
		if (_type == stationType.STATION_TONIC)
						UnityEngine.Debug.Log("SetProcessStation()");
		goActivityTimer = new GameObject();
		goActivityTimer.name = "station activity";
		
		Countdowntimer tc = goActivityTimer.AddComponent<Countdowntimer>();

		_parent = parent;
		_param = param;
		_callback = callback;

		tc.Initialize(time,"ProcessCallBack",goActivityTimer, this, null);
		tc.StartTimer();

		// Reads element 0 without a count check, so CreateTimerSprite must have run first.
		_timerActivty[0]._sprite.SetVisible(true);
		SetTimerSprites();
		_needsAnvil = false;
	}

	public List<Sprite> GetStationSprites()
	{
		return _stationSprites;
	}

	/// <summary>
	/// Uses one tonic dose and hides the spent bottles. For example, with _useableMax 3, the first
	/// use leaves _useable 2, so bottle 0 is hidden and bottles 1 onward stay visible.
	/// </summary>
	public void UseTonic()
	{
		if(GetStationType() != stationType.STATION_TONIC)
			return;

		_useable--;

		int _idmg = _useableMax - _useable;
		for(int i = 0; i < _bottles.Count; i++)
			_bottles[i].SetVisible(false);
		for(int i = _idmg; i < _bottles.Count; i++)
			_bottles[i].SetVisible(true);

		// The last dose greys the station out and starts a 10 s timer whose callback,
		// TonicRecharged, is looked up by name on this same object.
		if(_useable == 0)
		{
			StationUnUsable(true);
			SetProcessStation(10f,"TonicRecharged",this);
		}

		Singleton.GetInstance()._achievementManager.IncrementAchievement("bottomup");
	}

	/// <summary>
	/// Refills all doses, restores normal colour and shows every bottle. It is also the target of
	/// the 10 s reload timer.
	/// </summary>
	public void TonicRecharged()
	{
		_useable = _useableMax;
		StationUnUsable(false);

		for(int i = 0; i < _bottles.Count; i++)
			_bottles[i].SetVisible(true);
	}
	
	/// <summary>
	/// Countdowntimer calls this by name when an activity finishes. It hides every timer piece and
	/// then runs the stored callback.
	/// </summary>
	public void ProcessCallBack()
	{
		HideTimerSprites(false);
		if(_parent == null)
			return;

		// GetMethod(string) finds only public methods by name, so the callback must be public. A
		// name that matches nothing is skipped silently.
		MethodInfo info = _parent.GetType().GetMethod(_callback);
		
		if(info != null)
		{
			info.Invoke(_parent,_param);
		}
		_parent = null;
	}
	
	/// <summary>
	/// Places every timer piece at (x, y) plus its own XML offset. Element 0's x scale is then
	/// forced to 0.062 after positioning.
	/// </summary>
	public void SetTimerSpritesPosition(float x, float y)
	{
		foreach(TimerSprite ts in _timerActivty)
		{
			float newx = x + (float)ts._offset.x;
			float newy = y + (float)ts._offset.y;

			ts._sprite.SetPosition(newx, newy, false, true);

			if(ts._sprite == _timerActivty[0]._sprite)
			{
				Vector3 locals = ts._sprite.GetGameObject().transform.localScale;
				locals.x = 0.062f;
				ts._sprite.GetGameObject().transform.localScale = locals;
			}
		}
	}
	
	public void HideTimerSprites(bool value)
	{
		foreach(TimerSprite ts in _timerActivty)
		{
			ts._sprite.SetVisible(value);
		}
	}
	/// <summary>
	/// Creates one TimerSprite per Rectangle in the timer XML layout, in document order, and
	/// parents each to the station group.
	/// </summary>
	public void CreateTimerSprite()
	{

		List<XmlNode> images = XMLParser.ParseXMLByElementName("Images/ActivityTimer/timer", "Canvas", "Rectangle");
	

		foreach (XmlNode n in images)
		{
			XMLNodeDetails spr = XMLParser.GetNodeDetails(n);
			TimerSprite ts = new TimerSprite(spr._filename, spr._x, spr._y,_timerActivty.Count);
			_timerActivty.Add(ts);
			ts._sprite.GetGameObject().transform.parent = _groupTransform.transform;		

		}
		
		// The timer sits 100 px above the original position, or 70 px for caskets, and 10 px to
		// the right. SetOriginalPosition must therefore come first.
		int yOffset = 100;
		if(IsCasket())
			yOffset = 70;


		int xOffset = 10;

		SetTimerSpritesPosition(GetOriginalPos().x + xOffset, (int)GetOriginalPos().y - yOffset);
	}

	/// <summary>
	/// Swaps the upgrade arrow for a recommendation tag. If a buy tag was already created, it is
	/// kept and no recommendation tag is made.
	/// </summary>
	public void CreateRecommendedIndicator()
	{
		_upgradeIndicator.SetVisible(false);
		if(_buyIndicator == null)
		{
			//create tag
			_buyIndicator = new AnimatedSprite("recommend", "Images/Stations/reco_tag",_groupTransform);
			_buyIndicator.SetZPosition(_zStart+0.1f);
			Vector2 pos = GetOriginalPos();
			_buyIndicator.SetPosition(pos.x,pos.y-10f,false);
			_buyIndicator.Play(true,0.1f,"main",0,false);
		}
		
		PlaySparkleAnimation(true);
	}
	
	/// <summary>
	/// Shows the sparkle 40 px left of and 38 px above the original position. A one-shot play hides
	/// itself through HideSparkles when it ends.
	/// </summary>
	public void PlaySparkleAnimation(bool loop = true)
	{
		if(_newAnimation!=null && Singleton.GetInstance()._useEffects)
		{
			_newAnimation.SetVisible(true);
			Vector2 pos = GetOriginalPos();
			pos.x-=40f;
			pos.y-=38f;
			_newAnimation.SetPosition(pos.x,pos.y,false);
			_newAnimation.Play(loop,0.066f,"main",0,false);
			
			if(!loop)
				_newAnimation.SetCallBack("HideSparkles",this);
		}
	}
	
	public void HideSparkles()
	{
		_newAnimation.SetVisible(false);
		_newAnimation.RemoveCallBack();
	}

	/// <summary>
	/// Marks the station as purchasable. A recommended station gets the recommendation tag instead
	/// of the plain buy tag.
	/// </summary>
	public void SetBuyable()
	{
		SetTextureBuyable(true);
		_upgradeIndicator.SetVisible(false);
		//change texture to darkish
		_isBuyable = true;
		
		if(_recommended)
		{
			CreateRecommendedIndicator();
			return;
		}
		
		if(_buyIndicator == null)
		{
			_buyIndicator = new AnimatedSprite("buy", "Images/Stations/buy",_groupTransform);
			_buyIndicator.SetZPosition(_zStart + 0.1f);
			Vector2 pos = GetOriginalPos();
			_buyIndicator.SetPosition(pos.x, pos.y - 10f, false);
			_buyIndicator.Play(true, 0.1f, "main", 0, false);
		}
		PlaySparkleAnimation(true);
	}
	
	/// <summary>
	/// Buyable stations turn almost black at 0.1 RGB and 75% alpha, and false restores opaque
	/// white. StationUnUsable writes the same colours, so whichever runs last wins.
	/// </summary>
	public void SetTextureBuyable(bool value)
	{
		Color newcolor;
		newcolor.r = (!value) ? 1f : 0.1f;
		newcolor.g = (!value) ? 1f : 0.1f;
		newcolor.b = (!value) ? 1f : 0.1f;
		newcolor.a = (!value) ? 1f : 0.75f;

		foreach (Sprite s in _stationSprites)
		{
			s.SetColor(newcolor);
		}
		
		if(_casketLauncher!=null)
		{
			_casketLauncher.SetColor(newcolor);
		}


	}

	public void SetBought()
	{
		SetTextureBuyable(false);
		_upgradeIndicator.SetVisible(true);
		_isBuyable = false;
		if(_buyIndicator!=null)
		{
			_buyIndicator.SetVisible(false);
		}
		
		if(_newAnimation!=null)
		{
			_newAnimation.SetVisible(false);
		}
	}
	
	/// <summary>
	/// Turns on or off the hover scale on each sprite that has an InterpolatedScale. Scaling is
	/// always off while the station is occupied or messed.
	/// </summary>
	public void ApplyScaling(bool value)
	{

		foreach (Sprite s in _stationSprites)
		{
			bool setValue = value;
			if(GetOccupyingZombie()!=null || _isMessed)
			{
				setValue = false;
			}

			InterpolatedScale tempis= s.GetGameObject().GetComponent<InterpolatedScale>();
			if(tempis == null)
				continue;
			tempis.WillPlay(setValue);
			if(!setValue)
			{
				// Disabling the scale can leave a scaled sprite behind, so the fixed x scale is
				// put back.
				HardCodeScaling();
			}

		}
	}

	/// <summary>
	/// Seats never get an InterpolatedScale, so ApplyScaling skips their sprites.
	/// </summary>
	public void AddScalingOnStations()
	{
		if(_type!=stationType.STATION_SEAT)
		{
			foreach (Sprite s in _stationSprites)
			{
				InterpolatedScale tempis= s.GetGameObject().AddComponent<InterpolatedScale>();
				tempis.Initialize(new Vector2(1f,1f),new Vector2(1.1f,1.1f),0.2f,s);
			}
		}
	}
	
	/// <summary>
	/// Caskets place the arrow 20 px lower in y. Entries below the current level count as already
	/// applied, so the entry at the level index names the next upgrade, stored lower-cased; tonics
	/// get no name.
	/// </summary>
	public void CreateUpgradeIndicator(float x,float y,float z)
	{
		if(IsCasket())
			y+= 20f;
		_upgradeIndicator = new AnimatedSprite("upgradearrow", "Images/Stations/upgrade",_groupTransform);
		_upgradeIndicator.SetZPosition(z);
		_upgradeIndicator.SetPosition(x,y,false);

		if (_type == stationType.STATION_TONIC)
						return;
		List<string> func_names = Singleton.GetInstance()._upgradeManager.GetCallBackFunction(GetStationName());
		if (func_names.Count > (int)_stationLevel && (int)_stationLevel >= 0) {
						string upgrade_name = func_names [(int)_stationLevel];
						_upgradeName = upgrade_name.ToLower ();
				}
	}

	/// <summary>
	/// Copies the callback names and parameters of every level below the current one and applies
	/// the timer and tonic effects. The manager lists must hold at least that many entries.
	/// </summary>
	public void SetActionsUpgrade()
	{
		List<string> func_names = Singleton.GetInstance()._upgradeManager.GetCallBackFunction(GetStationName());
		List<float> func_params = Singleton.GetInstance()._upgradeManager.GetCallBackFunctionParameters(GetStationName());

				
		for (int i = 0; i < (int)_stationLevel; i++)
		{
			_callbackFunctionNames.Add(func_names[i].ToLower());
			_callbackParameters.Add(func_params[i]);
		}

		// With several "completetask" entries, the last one sets _timer. For example, names
		// ["completetask","addtonic"] with params [2.5, 1] give _timer 2.5 and one extra dose.
		for(int i = 0; i<_callbackFunctionNames.Count;i++)
		{
			if(_callbackFunctionNames[i]=="completetask")
			{
				_timer = _callbackParameters[i];
			}
			if(_callbackFunctionNames[i]=="addtonic")
			{
				_useableMax ++;
				_useable++;
			}
		}
		
		// Tonic bottles are built only outside the upgrade scene. Offsets are looked up by level+1
		// and applied around the station sprite's centre, with y flipped to screen space.
		if(GetStationType() == stationType.STATION_TONIC && Singleton.GetInstance()._sceneType != sceneType.UPGRADE)
		{
			List<Vector2> _offsets;
			_offsets = Singleton.GetInstance()._positioningManager.GetBottleOffsets((int)GetStationLevel()+1);
			Vector2 tonicCenter = GetStationSprite().GetBoundingBox().GetCenter();
			for(int i = 0; i < _offsets.Count; i++)
			{
				Sprite NewSprite = new Sprite();
				NewSprite.InitSprite("bottle" + i, "Images/Stations/tonic bottles/bottle1", null);
				NewSprite.SetPosition(tonicCenter.x+_offsets[i].x,  ConsVariable.SCREEN_HEIGHT - tonicCenter.y+_offsets[i].y, true, true);
				NewSprite.SetParentTransform(_groupTransform);
				NewSprite.SetZPosition(_zEnd + 0.01f);
				_bottles.Add(NewSprite);
			}
		}
		
		CreateBonusIcon();
	}

	/// <summary>
	/// Swaps the station texture to the grave image whose list index equals the enum value.
	/// SetSand's timer also calls this by name with WITHSAND.
	/// </summary>
	public void SetGraveState(GRAVE_states state)
	{
		GetStationSprite().SetTexture(Singleton.GetInstance()._textureManager.GetTexture(_graveListTextures[(int)state]));
		_graveState = state;
	}

	public stationType GetStationType()
	{
		return _type;
	}

	/// <summary>
	/// A messed station is greyed out as unusable and shows the dirt animation; clearing the flag
	/// reverses both.
	/// </summary>
	public void StationMessed(bool value)
	{
		_isMessed = value;
		
		StationUnUsable(value);
		
		if(_isMessed)
		{
			PlayMessyAnimation();
		}
		else
		{
			StopMessyAnimation();
		}
	}
	
	/// <summary>
	/// Unusable stations are tinted 0.3 RGB at 95% alpha. Launchers are tinted too, so caskets look
	/// disabled as one piece.
	/// </summary>
	public void StationUnUsable(bool value)
	{
		Color newcolor;
		newcolor.r = (value)? 0.3f : 1f;
		newcolor.g = (value)? 0.3f : 1f;
		newcolor.b = (value)? 0.3f : 1f;
		newcolor.a = (value)? 0.95f : 1f;
		foreach (Sprite s in _stationSprites)
		{
			s.SetColor(newcolor);
		}
		
		if(_casketLauncher!=null)
		{
			_casketLauncher.SetColor(newcolor);
		}
	}

	/// <summary>
	/// Does nothing when the padlock texture is missing. The padlock joins _stationSprites so it
	/// shares colour and visibility changes, and it starts parked at (-100, -100) until SetPosition
	/// moves it.
	/// </summary>
	public void AddPadlock()
	{
		string path = "Images/Stations/padlock";
		if(!Singleton.GetInstance()._textureManager.isTextureExist(path))
			return;
		Sprite padlock = new Sprite();
		padlock.InitSprite("padlock",path,null);
		_stationSprites.Add(padlock);
		_padlock = padlock;
		_padlock.GetGameObject().transform.parent = _groupTransform.transform;
		_padlock.SetPosition(-100f,-100f,false,true);
	}
	/// <summary>
	/// Loads the base, "b" and "c" layers that exist, skipping missing textures. The first one
	/// found becomes _stationSprite, so a missing base makes the "b" layer the main sprite.
	/// </summary>
	public void AddStationImages(string name,string filename)
	{
		
			for (int i = 0; i < _fileextensions.Count; i++)
			{
				string path = "Images/Stations/" + filename + _fileextensions[i];
				if (!Singleton.GetInstance()._textureManager.isTextureExist(path))
					continue;
				Sprite newSprite = new Sprite();
				newSprite.InitSprite(name + _fileextensions[i], path, null);
				if (_stationSprites.Count == 0)
				{
					//no base station sprite
					_stationSprite = newSprite;
				}
				newSprite.UpdateTextureBoundingBox();

				_stationSprites.Add(newSprite);
				

				// In the upgrade scene, the base layer doubles as the top sprite that Open and
				// Close hide and show.
				if(i == 0 && Singleton.GetInstance()._sceneType == sceneType.UPGRADE)
				{
					_topStationSprite = newSprite;
				}
			}
		

		// Dictionary.Add throws on a repeated key, so this may run only once per station.
		_spritesPerUpgrade.Add(UpgradeLevel.NORMAL,_stationSprites);

		HardCodeScaling();
	}


	/// <summary>
	/// Hides the sprites of every level and shows only the current level's list; that level must
	/// already have an entry in the map.
	/// </summary>
	public void ActivateStationImages()
	{
		//deactivate all
		foreach(List<Sprite> sprite_list in _spritesPerUpgrade.Values)
		{
			foreach(Sprite sprite in sprite_list)
			{
				sprite.SetVisible(false);
			}
		}

		//activate default
		foreach(Sprite sprite in _spritesPerUpgrade[_stationLevel])
		{
			sprite.SetVisible(true);
		}
		

		HardCodeScaling();
	}

	/// <summary>
	/// Always loads the second-tier images and registers them under FIRST. Both name and filename
	/// end in 2; for example, "desk1" loads "desk2", "desk2b" and "desk2c" where they exist.
	/// </summary>
	public void LoadUpgradeSprites(string name,string filename)
	{
		name = name + 2;
		string[] upgradeColors = {string.Empty,"b","c"};
		
		filename = filename.Remove (filename.Length-1);
		filename = filename + 2;
		
		List<Sprite> newList = new List<Sprite>();
		for(int i = 0; i < upgradeColors.Length; i++)
		{
			string path = "Images/Stations/" + filename + upgradeColors[i];
			if(!Singleton.GetInstance()._textureManager.isTextureExist(path))
				continue;
			
			Sprite newSprite = new Sprite();
			newSprite.InitSprite(name+upgradeColors[i],path, null);
			newList.Add(newSprite);
		}

		_spritesPerUpgrade.Add(UpgradeLevel.FIRST,newList);
	}

	public string GetStationName()
	{
		return _stationName;
	}

	/// <summary>
	/// Stores the original position and places the sprites at that top-left point without centring.
	/// With temp at 0, the flipped flag is passed as false.
	/// </summary>
	public void SetOriginalPosition(int x,int y)
	{
		int temp = 0;
		
		_origPos = new Vector2((float)(x-temp), (float)y);
		SetPosition(x+temp,y,true,(temp==0)?false:true);
	}

	public Vector2 GetOriginalPos()
	{
		return _origPos;
	}
	
	/// <summary>
	/// Positions the sprites of every level, not only the visible ones. Centring subtracts half of
	/// each sprite's own size, and the padlock is pushed 25 px further down.
	/// </summary>
	public void SetPosition(int x,int y,bool center=false,bool flipped=false)
	{
		float maxWidth = 80;
		float maxHeight = 150;
		
		foreach(List<Sprite> sprite_list in _spritesPerUpgrade.Values)
		{
			for(int i =0; i<sprite_list.Count; i++)
			{
				Sprite sprite = sprite_list[i];

				if(!Singleton.GetInstance()._Interior)
				{
					sprite._spriteBase = 0.75f;
					sprite.AdjustLayering();
				}
				else if(IsSeat())
				{
					sprite._spriteBase = 0.1f;
				}
				
				
				Vector2 vectorsize = sprite.GetSize();
				int s_width = (int)vectorsize.x;
				int s_height = (int)sprite.GetSize().y;
				
				int actualx = x;
				int actualy = y;
				if(center)
				{
					actualx = x-s_width/2;
					actualy = y-s_height/2;
				}
				
				if(sprite == _padlock)
				{
					actualy+=25;
				}
				
				sprite.SetPosition(actualx,actualy,s_width,s_height);
				// These end up as the size of the last sprite handled. The centred shadow below
				// uses them instead of the 80 and 150 defaults.
				maxWidth = s_width;
				maxHeight = s_height;
				//get the boundingbox of first sprite
				if(i==0)
				{
					if(sprite.GetBoundingBox() == null)
					{
						sprite.AddBoundingBoxBasedTexture();
					}
				}
			}
			
			//position casket launcher
			if(_casketLauncher!=null)
			{
				int launcherOffset = 23;
				if(_stationLevel == UpgradeLevel.FIRST)
				{
					launcherOffset = 25;
				}
				
				if(_stationLevel == UpgradeLevel.SECOND)
				{
					launcherOffset = 26;
				}
				
				// When caskets are flipped, NORMAL and FIRST gain 2 px, while SECOND and THIRD use
				// fixed values. For example, flipped SECOND gives 24 instead of 26.
				if(Singleton.GetInstance()._flipCaskets)
				{
					if(_stationLevel == UpgradeLevel.NORMAL)
					{
						launcherOffset+=2;
					}
					else if(_stationLevel == UpgradeLevel.FIRST)
					{
						launcherOffset+=2;
					}
					else if(_stationLevel == UpgradeLevel.SECOND)
					{
						launcherOffset = 24;
					}
					else if(_stationLevel == UpgradeLevel.THIRD)
					{
						launcherOffset = 21;
					}
				}
				
				Vector2 pos = _stationSprite.GetCenter();
				_casketLauncher.SetPosition(pos.x, pos.y + launcherOffset, true);
			}
		}

		//for arrange b
		if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B && _graveGlow!=null)
		{
			_graveGlow.SetPosition(x+ 32f,y + 59f,center,true);
		}
		
		// Only non-seat stations get a shadow moved here, and not while the stretcher is exiting.
		// Centred placement shifts by half the last sprite's size; other placements use a fixed 80
		// left and 70 down.
		if(_entityRect!=null && _state != stationState.EXIT)
		{
			//change position of collidable
			if(center && !IsSeat())
			{
				x-=(int)maxWidth/2;
				y+=(int)maxHeight/2;
			}
			else
			{
				x-=(int)80;
				y+=(int)70;
			}
			
			if(!IsSeat())
			{
				_entityRect.SetShadowPos(x, y);
			}
		}
		
		HardCodeScaling();
	}

	//a bit hardcoded in scaling so that they all look the same
	public void HardCodeScaling()
	{
		foreach (Sprite s in _stationSprites)
		{
			if(s == _padlock)
				continue;
			Vector3 tempscale = s.GetGameObject().transform.localScale;
			tempscale.x = 0.1935f;
			s.GetGameObject().transform.localScale = tempscale;
		}
	}

	/// <summary>
	/// Assigns z values in the order given by this station's CustomerLayering, stepping 0.0001 per
	/// slot. The z argument is used only when there is no _stationSprite.
	/// </summary>
	public void SetZPosition(float z)
	{
		StationDetails sd = Singleton.GetInstance()._qdsManager.GetStation(_StationIndexInQDS);
		// The dictionary indexer throws when the station's detail name has no layering entry.
		CustomerLayering layering =  Singleton.GetInstance()._qdsManager._zombieStationLayering[sd._name];
		
		
		float mytemp = z*0.001f - 0.0005f;
		if(_stationSprite!=null)
		{
			mytemp = _stationSprite.AdjustLayering();
			_zombieZ = mytemp + 0.01f;
		}
		_zStart = mytemp;
		mytemp += 0.0001f;
		
		float casketz = 0;
		// For example, with order [station, client, extra] and _zStart S: the first sprite of each
		// level sits at S+0.0001 and casketz is S+0.0002. _zombieZ becomes 0.0002, two extra
		// layers take S+0.0003 and S+0.0004, and _zEnd ends at S+0.0006.
		foreach(string layering_item in layering._arrangment)
		{
			Sprite spr = null;
			if(layering_item == "station")
			{
				foreach(List<Sprite> sprite_list in _spritesPerUpgrade.Values)
				{
					spr = sprite_list[0];
					spr.SetZPosition(mytemp);
				}
				mytemp+=0.0001f;
				casketz = mytemp;
			}
			else if(layering_item == "client")
			{
				_zombieZ = mytemp - _zStart;
				mytemp+=0.0001f;
			}
			else if(layering_item == "extra")
			{
				if(GetStationType()  == stationType.STATION_TONIC)
				{
					foreach(Sprite spr2 in _bottles)
						spr2.SetZPosition(mytemp);
					mytemp += 0.0001f;
				}

				foreach(List<Sprite> sprite_list in _spritesPerUpgrade.Values)
				{
					for(int i = 1; i < sprite_list.Count; i++)
					{
						spr = sprite_list[i];
						spr.SetZPosition(mytemp);
						mytemp += 0.0001f;
					}
				}
			}
		}
		mytemp+=0.0001f;
		_zEnd = mytemp;
		
		if(_casketLauncher!=null)
		{
			// The launcher sits 0.0005 below casketz. In the example above that is S-0.0003, which
			// places it behind the station.
			_casketLauncher.SetZPosition(casketz  - 0.0005f);
		}
		
		_upgradeLevel.NormalText(((int)_stationLevel).ToString(),_groupTransform,"upgradeLevel",TextWrapMode.NONE,100);
		_upgradeLevel.SetColor(Color.black);
		_upgradeLevel.SetPosition(GetStationSprite().GetBoundingBox().GetMinimum().x+65f,GetStationSprite().GetBoundingBox().GetMinimum().y,_zEnd+1f);
		_upgradeLevel.SetVisible(false);
		
		if(_buyIndicator!=null)
		{
			_buyIndicator.SetZPosition(_zStart+0.1f);
		}
		
		if(_newAnimation!=null)
		{
			_newAnimation.SetZPosition(_zStart + 0.09f);
		}
		
		if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B && _graveGlow != null)
		{
			_graveGlow.SetZPosition(_zStart + 0.001f);
		}
	}

	/// <summary>
	/// Falls back to the first loaded layer when there is no main sprite; with no layers at all the
	/// index throws.
	/// </summary>
	public Sprite GetStationSprite()
	{
		if (_stationSprite != null)
		{
			return _stationSprite;
		}
		
		return _stationSprites[0];
	}
	
	private void RegroupStation()
	{
		foreach(List<Sprite> sprite_list in _spritesPerUpgrade.Values)
		{
			foreach(Sprite sprite in sprite_list)
			{
				sprite.GetGameObject().transform.parent = _groupTransform.transform;
			}
		}
		
		if(_casketLauncher!=null)
		{
			_casketLauncher.GetAnimationGroup().transform.parent = _groupTransform.transform;
		}
	}

	public GameObject GetGroupStation()
	{
		return _groupTransform;
	}

	/// <summary>
	/// The last link of the launcher chain: it shows the station again and marks it free.
	/// </summary>
	public void ShowCasket()
	{
		SetVisible(true);
		_isOccupied = false;
	}

	/// <summary>
	/// Seats only. The stretcher jumps to the map exit and claims a free stretcher point. If the
	/// hook was holding this entity, the hook lets it go before the path is set.
	/// </summary>
	public void StartStretcher()
	{
		if(_type != stationType.STATION_SEAT)
			return;
		
		if(_entityRect == null)
		{
			UnityEngine.Debug.Log("StartStretcher()   NULL ENTITY!");
			return;
		}

		Vector2 pos = Singleton.GetInstance()._map.GetExitPosition();
		_entityRect.SetPosition(pos.x,pos.y);

		_stretcherTarget = Singleton.GetInstance()._map.GetAvailableStretcherPoint();

		if(_entityRect == Singleton.GetInstance()._hook._targetEntity)
		{
			Singleton.GetInstance()._hook.RemoveTarget();
		}

		if(SetStretcherTarget())
		{
			// Once a path exists, the occupant is marked as entering, so StretcherStopped later
			// seats it.
			if(GetOccupyingZombie()!=null)
				GetOccupyingZombie().SetState(CustomerState.ENTERING);
		}
	}

	/// <summary>
	/// Re-routes the stretcher only while it is entering or idle on a seat; exiting or idle
	/// stations keep their course.
	/// </summary>
	public void SetNewStretcherTarget(int idx)
	{
		if(_state != stationState.ENTER && _state!= stationState.SEAT_IDLE)
			return;
		_stretcherTarget = idx;
		SetStretcherTarget();
	}

	/// <summary>
	/// Claims the stretcher point, sets a path to it and enters the ENTER state with its sound.
	/// Returns false and does nothing when no point is held.
	/// </summary>
	public bool SetStretcherTarget()
	{
		if(_stretcherTarget != -1)
		{
			Singleton.GetInstance()._map.OccupyStretcherPoint(_stretcherTarget,this);

			Vector2 pos = Singleton.GetInstance()._map.GetStretcherPointPosition(_stretcherTarget);
			_entityRect.SetPath((int)pos.x,(int)pos.y,false);
			_state = stationState.ENTER;
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("corpsentrance", true);
			if (GetOccupyingZombie() != null)
			{ if ((GetOccupyingZombie()._state == CustomerState.ENTERING || GetOccupyingZombie()._state == CustomerState.IDLE)) _padlock.SetAlpha(1f); };
			return true;
		}
		else
		{
			UnityEngine.Debug.Log("No stretcher!");
			return false;
		}
	}

	/// <summary>
	/// Reveals timer pieces as the countdown advances. With 5 pieces and a ratio of 0.6, (4 × 0.4)
	/// truncates to 1, plus 1 gives piece 2; a ratio of 0 gives 5, which is out of range, so
	/// nothing changes.
	/// </summary>
	public void UpdateTimerSprites()
	{
		if(goActivityTimer == null)
			return;
		Countdowntimer ct = goActivityTimer.GetComponent<Countdowntimer>();
		if(ct == null)
			return;
		int sprToUpdate = (int)(((float)(_timerActivty.Count-1))* (1f - ct.GetTimeRatio())) + 1;

		// Pieces are only ever shown here, never hidden, so earlier ones stay lit. If the ratio
		// jumps between frames, the skipped indices stay hidden.
		if(sprToUpdate < _timerActivty.Count)
		{
			TimerSprite ts = _timerActivty[sprToUpdate];
			if(!ts._sprite.GetVisibility())
			{
				_timerActivty[sprToUpdate]._sprite.SetVisible(true);
			}
		}
	}
	
	/// <summary>
	/// Element 0 keeps its texture. Other pieces show repair art for messed stations and tonics,
	/// and work art otherwise.
	/// </summary>
	public void SetTimerSprites()
	{
		for(int i=1;i<_timerActivty.Count;i++)
		{
			if(_isMessed || _type == stationType.STATION_TONIC)
			{
				TimerSprite ts = _timerActivty[i];
				ts.SetRepairTexture();
			}
			else
			{
				_timerActivty[i].SetWorkTexture();
			}
		}
	}


	/// <summary>
	/// The moving state is read before the entity update, so the frame in which movement ends is
	/// caught and StretcherStopped runs once.
	/// </summary>
	public bool Update()
	{
		bool exit = false;
		
		bool moved = _entityRect.CheckMoving();
		_entityRect.Update();
		
		if(moved)
		{
			MoveWithAttachedZombie();
			if(!_entityRect.CheckMoving())
			{
				exit = StretcherStopped();
			}
		}
		else
		{
			// A seat that is idle, or entering with no occupant, is sent back up once its occupant
			// is gone.
			if(_state == stationState.SEAT_IDLE || (_state == stationState.ENTER && GetOccupyingZombie()==null) )
			{
				if(CheckZombieLeftSeat())
				{
					GoToTop();
				}
			}
		}
		
		
		
		UpdateTimerSprites();
		return exit;
	}

	/// <summary>
	/// True when there is no occupant, or when the occupant's _atStation points elsewhere; in that
	/// case the reference is cleared here.
	/// </summary>
	public bool CheckZombieLeftSeat()
	{
		if(GetOccupyingZombie()!=null)
		{
			if(GetOccupyingZombie()._atStation!=this)
			{
				_currentZombie = null;
				return true;
			}
		}
		else
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Handles the stretcher's arrival. An entering stretcher seats its occupant or turns back if
	/// empty. An exiting one frees its map point, restores the speed and returns true.
	/// </summary>
	public bool StretcherStopped()
	{
		bool endedMoving = false;
		if(_state == stationState.ENTER)
		{
			//Occupy seat
			
			if(GetOccupyingZombie()!=null)
			{
				_state = stationState.SEAT_IDLE;
				if( (GetOccupyingZombie()._state == CustomerState.IDLE || GetOccupyingZombie()._state == CustomerState.WAKINGUP))
				{
					Singleton.GetInstance()._map.LightOn(this);
				}
				
				// A waking occupant is handed to the first customer in WAKING_ZOMBIE state that
				// targets its id. If there is none, the occupant just goes idle.
				if(GetOccupyingZombie()._state == CustomerState.WAKINGUP)
				{
					//look for waker
					bool foundWaker_tmp = false;
					foreach(Customer customer in Singleton.GetInstance()._customerManager.GetAllCustomers())
					{
						if(customer._targetZombie == GetOccupyingZombie()._zombieId && customer._state == CustomerState.WAKING_ZOMBIE)
						{
							customer.GoToTarget();
							foundWaker_tmp = true;
							break;
						}
					}
					if(!foundWaker_tmp)
					{
						GetOccupyingZombie().SetState(CustomerState.IDLE);
					}
				}
				// The entrance sound is shared, so it stops only when no seat is still entering.
				if(!Singleton.GetInstance()._stationManager.CheckSeatsEntering()){
					Singleton.GetInstance()._soundManagerGameobject.StopSFX("corpsentrance");
				}

			}
			else
			{
				GoToTop();
			}
		}
		else
		{
			//mark end moving for leaving
			if(_entityRect == Singleton.GetInstance()._hook._targetEntity)
			{
				Singleton.GetInstance()._hook.RemoveTarget();
			}
			
			Singleton.GetInstance()._map.FreeStretcherPoint(_stretcherTarget, true);
			_stretcherTarget = -1;
			_entityRect.ChangeSpeed(ConsVariable.StretcherSpeed);
			_state = stationState.NONE;
			endedMoving = true;
		}
		return endedMoving;
	}

	/// <summary>
	/// Activates the seated occupant, lights the bulb, and fades the padlock to alpha 0 if the
	/// occupant was still entering. In interiors it also snaps the occupant to the seat offset and
	/// z.
	/// </summary>
	public void ActivateZombieOnSeat()
	{
		if(GetOccupyingZombie()==null)
		{
			return;
		}

		if (GetOccupyingZombie()._state == CustomerState.ENTERING)
		{
			Fadeout padlock_fadeout  = _padlock.GetGameObject().AddComponent<Fadeout>();
			padlock_fadeout.Initialize(_padlock, 0);
		}
		_needsAnvil = false;
		
		
		
		Singleton.GetInstance()._map.LightOn(this);

		GetOccupyingZombie().ActivateFromSeat();

		if(Singleton.GetInstance()._Interior)
		{
			if(GetOccupyingZombie()!=null)
			{
				Vector2 pos = _entityRect.GetPosition() + _seatOffset;
				GetOccupyingZombie()._entity.SetPosition(pos.x,pos.y);
				GetOccupyingZombie().moveBubble();
				GetOccupyingZombie().UpdateHaloPosition();
				GetOccupyingZombie().UpdateHealthBar();
				GetOccupyingZombie()._entity._as.SetZPosition(_zStart+_zombieZ);
			}
		}
	}

	/// <summary>
	/// Applies occupancy bonuses, but only while occupied in an interior. Each customer's processed
	/// lists make sure the patience and revival bonuses apply at most once per station.
	/// </summary>
	private void DoUpgradesBonuses()
	{
		if(!_isOccupied || !Singleton.GetInstance()._Interior)
		{
			return;
		}

		//do patience and revival upgrades
		bool specialState = false;
		for(int i = 0; i<_callbackFunctionNames.Count;i++)
		{
				if(_callbackFunctionNames[i]=="addpatiencerate" && !_currentZombie._stationProcessedPatienceUpgrades.Contains(this))
				{
					specialState = true;
					_currentZombie.addPatienceRate(_callbackParameters[i]);
					_currentZombie._stationProcessedPatienceUpgrades.Add(this);
				}
				
				if(_callbackFunctionNames[i]=="addrevivalmeter" && !_currentZombie._stationProcessedRevivalUpgrades.Contains(this))
				{
					_currentZombie.IncrementPatienceLevel((int)_callbackParameters[i]);
					_currentZombie._stationProcessedRevivalUpgrades.Add(this);
				}
				
			if(_callbackFunctionNames[i]=="completetask")
			{
				_timer = _callbackParameters[i];
			}
			
			if(_callbackFunctionNames[i]=="addtonic")
			{
				_useableMax ++;
				_useable++;
			}
		}

		// The halo speeds up only when a patience bonus was applied on this call.
		_currentZombie.halo.SetHaloSpeed(specialState);
		
		ShowIcon();
	}

	/// <summary>
	/// Records the occupant, with null meaning empty, and applies upgrade bonuses. A sand-covered
	/// grave adds a patience rate of 5 on each new occupancy. Close then shows the top sprite.
	/// </summary>
	public void SetZombieOnStation(Customer zombie)
	{
		_currentZombie = zombie;
		_isOccupied = (zombie!=null)? true : false;
		
		if(_isOccupied){
			Singleton.GetInstance()._tutorialManager.SetEventAccept("ZombieCorrectStation");
		}

		DoUpgradesBonuses();

		if(_isOccupied && _type == stationType.STATION_GRAVE && GetGraveStationState() == GRAVE_states.WITHSAND)
		{
			_currentZombie.addPatienceRate(5f);
		}

		Close();
	}

	public Customer GetOccupyingZombie()
	{
		return _currentZombie;
	}

	public bool HasZombie()
	{
		return (_currentZombie != null);
	}

	/// <summary>
	/// Clears the occupant. An idle seat sends its stretcher up, and interior stations other than
	/// seats and caskets open.
	/// </summary>
	public void RemoveZombies()
	{
		_currentZombie = null;
		_isOccupied = false;
		
		if(_type == stationType.STATION_SEAT && _state == stationState.SEAT_IDLE)
		{
			GoToTop();
		}
		
		//close if it is a coffin
		if(!IsSeat() && !IsCasket() && Singleton.GetInstance()._Interior)
		{
			Open();
		}
		
		HideIcon();
	}

	/// <summary>
	/// Makes the sprites follow the stretcher, lifted by _yOffset. Unless the stretcher is exiting,
	/// layers are restacked 0.001 apart from the main sprite's z. An occupant that is not being
	/// held is carried along at the seat offset.
	/// </summary>
	public void MoveWithAttachedZombie()
	{
		if(_entityRect == null)
			return;

		Vector2 pos = _entityRect.GetPosition();
		SetPosition((int)pos.x,(int)(pos.y-_yOffset),true);
		
		if(_state != stationState.EXIT)
		{
			_zStart = _stationSprite.AdjustLayering();
			float temp = _zStart;
			foreach (Sprite s in _stationSprites)
			{
				s.SetZPosition(temp);
				temp += 0.001f;
			}
		}

		if(_currentZombie != null)
		{
			if(!_currentZombie.IsHeld())
			{
				pos += _seatOffset;
				
				_currentZombie._entity.SetPosition(pos.x,pos.y);
				_currentZombie.moveBubble();
				_currentZombie.UpdateHaloPosition();
				_currentZombie._entity._as.SetZPosition(_zStart+_zombieZ);
			}
		}
	}
	
	public Vector2 GetEntityPosition()
	{
		Vector2 ret = new Vector2(0f,0f);
		if(_entityRect == null)
			return ret;
		return _entityRect.GetPosition();
	}

	/// <summary>
	/// Only starts if the hook accepts this entity as its target. The hook is layered just behind
	/// the station, and the stretcher flies straight up to y -150 in the EXIT state.
	/// </summary>
	public void GoToTop()
	{
		if(!Singleton.GetInstance()._hook.SetTarget(_entityRect))
			return;
		
		Singleton.GetInstance()._hook.isAssistant = false;
		float sz =  _stationSprite.GetZPosition();
		Singleton.GetInstance()._hook.SetZPosition(sz-0.0001f);
		
		Vector2 pos = _entityRect.GetPosition();
		pos.y = -150f;
		_entityRect.GoStraightToPoint(pos.x,pos.y);
		_state = stationState.EXIT;

		if(!IsSeat())
		{
			_entityRect.HideShadow();
		}

		Singleton.GetInstance()._map.SwitchOffBulb(_stretcherTarget);
	}

	/// <summary>
	/// Plays the launch animation and hides the station. The chain then runs through
	/// HideDefaultCasket and the load animation to ShowCasket, which makes it visible again.
	/// </summary>
	public void PlayCasket()
	{
		if(_casketLauncher!=null)
		{
			Singleton.GetInstance().PlaySFX("collectcash",false);
			Singleton.GetInstance().PlaySFX("corpse_exit",false);
			_casketLauncher.SetCallBack("HideDefaultCasket",this);
			_casketLauncher.Play(false,0.075f,"launch",0,false);
			SetVisible(false);
		}
	}

	public void HideDefaultCasket()
	{
		if(_casketLauncher!=null)
		{
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("casketentrance",false);
			_casketLauncher.SetCallBack("ShowCasket",this);
			_casketLauncher.Play(false,0.075f,"load",0,false);
		}
	}
	
	public bool IsSeat()
	{
		return (_type == stationType.STATION_SEAT);
	}

	/// <summary>
	/// Free means no occupant and no stretcher activity; any state other than NONE counts as busy.
	/// </summary>
	public bool IsSeatAvailable()
	{
		if(_isOccupied)
			return false;

		return _state == stationState.NONE;
	}
	
	public bool IsCasket()
	{
		return (_type == stationType.STATION_CASKET);
	}


	/// <summary>
	/// True only when the occupant is idle and its current queue targets this station's QDS index.
	/// </summary>
	public bool HasZombieWithTask()
	{
		Customer zombie = GetOccupyingZombie();
		if(zombie == null)
			return false;
		MoveQueue queue= zombie.GetCurrentQueue();
		if(queue == null)
			return false;
		if(queue._station == _StationIndexInQDS && zombie.IsIdle())
		{
			return true;
		}
		return false;
	}

	public GRAVE_states GetGraveStationState()
	{
		return _graveState;
	}
	
	
	/// <summary>
	/// An empty station allows assistant work only when it is messed; otherwise the occupant
	/// decides.
	/// </summary>
	public bool AllowAssistantProcessing()
	{
		if(GetOccupyingZombie() == null)
			return _isMessed;
		
		return GetOccupyingZombie().AllowAssistantProcessing();
	}

	/// <summary>
	/// Repairs always count as a task. An empty messed station counts unless its assistant has just
	/// levelled up. An occupant task is left to the assistant when one is assigned here and
	/// processing is allowed.
	/// </summary>
	public bool AllowCharacterTask()
	{
		if(NeedsRepair())
			return true;
		
		//cleaners always like to clean first
		Assistant inhere = Singleton.GetInstance()._assistantManager.GetAssistantofStation(this);
		if(_isMessed && GetOccupyingZombie() == null)
		{
			bool ret = true;
			if(inhere != null && inhere._lockState == assistantLockState.LEVELEDUP)
				ret = false;
			
			return ret;
		}
		
		bool hasZombieWithTask = HasZombieWithTask();
		if(hasZombieWithTask && inhere != null && AllowAssistantProcessing())
			hasZombieWithTask = false;
		
		return hasZombieWithTask;
	}

	/// <summary>
	/// Builds task effects only for types listed by the particle manager, and fills the
	/// casket-close banks for any listed type. The dirt animation is made for every station when
	/// effects are on, without the station group as parent.
	/// </summary>
	public void CreateParticles()
	{
		if(Singleton.GetInstance()._particleManager._stationAvailable.ContainsKey(GetStationType()))
		{
			Singleton.GetInstance()._particleManager.PopulateBank(stationType.STATION_CASKET_CLOSE);
			Singleton.GetInstance()._particleManager.PopulateBank(stationType.STATION_CASKET_CLOSE_MONEY);
			string spinformation = Singleton.GetInstance()._particleManager._stationAvailable[GetStationType()];
			
			
			if(Singleton.GetInstance()._useEffects)
			{
				AnimatedSprite main_part = new AnimatedSprite(spinformation,"Images/Effects/"+spinformation,_groupTransform);
				main_part.SetVisible(false);
				_taskAnimation.Add(main_part);
				if(GetStationType() == stationType.STATION_DRESS)
				{

					// The dress back layer uses the main effect name minus its last two characters
					// and starts parked at (-512, 384).
					string spinformation_back_part = spinformation.Remove(spinformation.Length-2);
					AnimatedSprite back_part = new AnimatedSprite(spinformation_back_part,"Images/Effects/"+spinformation_back_part,_groupTransform);
					back_part.SetZPosition (ConsVariable.EffectsLayer);
					back_part.SetPosition(-512f, 384f, false);
					back_part.SetVisible(false);
					_taskAnimation.Add(back_part);
				}
			}
		}

		if(Singleton.GetInstance()._useEffects)
		{
			_messyAnimation = new AnimatedSprite (GetStationName() + "-dirt", "Images/Effects/dirt_mess");
			_messyAnimation.SetZPosition(ConsVariable.EffectsLayer - 0.01f);
			_messyAnimation.SetVisible(false);
		}
	}

	/// <summary>
	/// Places the task effect at the station's bottom plus the particle offset and a per-type
	/// offset, with the array length checked first. A positive taskTime adds a fade; for example, 3
	/// s gives _maxtimer 0.99 and a fade time of 1.98.
	/// </summary>
	public void PlayAnimation(float taskTime = 3f)
	{
		if(!Singleton.GetInstance()._useEffects)
			return;
		
		if(_taskAnimation.Count <= 0)
			return;
		AnimatedSprite as_fx = _taskAnimation[0];
		Vector2 finalOffset = Singleton.GetInstance()._particleManager.GetOffset(GetStationType()); 
		
		Vector2 posStation = GetStationSprite().GetBottomPosition();

		Vector2 stationOffset = new Vector2(0f,0f);
		if((int)_type<ConsVariable.ParticleStationOffsets.Length)
			stationOffset = ConsVariable.ParticleStationOffsets[(int)_type];
		
		as_fx.SetBottomPosition(posStation.x+finalOffset.x+stationOffset.x,
		                        posStation.y+finalOffset.y+stationOffset.y,
		                        true);
		
		float speed = 0.033f;
		as_fx.SetVisible(true);
		as_fx.Play(true,speed,"main",0,false);
		
		as_fx.SetZPosition(ConsVariable.EffectsLayer);

		if(taskTime>0f)
		{
			Fadeout tempfo = as_fx.GetAnimationGroup().AddComponent<Fadeout>();
			tempfo._maxtimer =  0.33f * taskTime;
			tempfo.Initialize(as_fx.GetSprite(0),0.66f* taskTime);
			tempfo.ForceUpdate();
		}
		
		
		// With a back layer, the main effect moves behind the occupant at _zStart+_zombieZ while
		// the back layer takes the effects layer. The second Fadeout sits on the main group but
		// fades the back layer's sprite.
		if(_taskAnimation.Count==2)
		{
			AnimatedSprite as_fx_back = _taskAnimation[1];
			as_fx_back.SetBottomPosition(posStation.x+finalOffset.x+stationOffset.x + 5f,
			                             posStation.y+finalOffset.y+stationOffset.y + 30f,
			                             true);
			as_fx_back.SetVisible(true);
			as_fx_back.Play(true,speed,"main",0,false);
			
			
			as_fx_back.SetZPosition(ConsVariable.EffectsLayer);
			as_fx.SetZPosition(_zStart+_zombieZ);//temporary level behind zombie

			if(taskTime>0f)
			{
				Fadeout tempfo2 = as_fx.GetAnimationGroup().AddComponent<Fadeout>();
				tempfo2._maxtimer =  0.33f * taskTime;
				tempfo2.Initialize(as_fx_back.GetSprite(0),0.66f* taskTime);
			}
		}
	}
	
	public void PlayMessyAnimation()
	{
		if(_messyAnimation==null)
			return;
		
		// The dirt sits 30 px lower in y and 7 px further left than the task effect would.
		Vector2 finalOffset = Singleton.GetInstance()._particleManager.GetOffset(GetStationType());
		finalOffset.y +=30f;
		finalOffset.x-=7f;
		Vector2 posStation = GetStationSprite().GetBottomPosition();
		
		
		Vector2 stationOffset = new Vector2(0f,0f);
		if((int)_type<ConsVariable.ParticleStationOffsets.Length)
			stationOffset = ConsVariable.ParticleStationOffsets[(int)_type];
		
		_messyAnimation.RemoveCallBack();
		_messyAnimation.SetBottomPosition(posStation.x+finalOffset.x+stationOffset.x,
		                                  posStation.y+finalOffset.y+stationOffset.y,
		                                  true);
		_messyAnimation.SetVisible(true);
		_messyAnimation.Play(true,0.033f,"main",0,false);
		_messyAnimation.SetZPosition(ConsVariable.EffectsLayer);
	}
	
	public void StopMessyAnimation()
	{
		if(_messyAnimation==null)
			return;
		
		_messyAnimation.Pause();
		_messyAnimation.SetVisible(false);
	}
	
	/// <summary>
	/// Hides the dirt animation after a delay; the station's messed flag stays as it is.
	/// </summary>
	public void EndMessAnimationIn(float time)
	{
		GameObject doneTimer = new GameObject();
		doneTimer.name = "end mess";
		Countdowntimer ct = doneTimer.AddComponent<Countdowntimer>();
		ct.Initialize(time,"StopMessyAnimation",doneTimer,this);
		ct.StartTimer();
	}
	
	/// <summary>
	/// The cleaning effect is shared through the particle manager, so an existing Fadeout on it is
	/// reused rather than stacked.
	/// </summary>
	public void PlayCleaningAnimation(float taskTime = 0f)
	{
		if(!Singleton.GetInstance()._useEffects)
			return;
		
		AnimatedSprite as_fx = Singleton.GetInstance()._particleManager.GetCleaningAnimation();
		
		if(as_fx==null)
			return;
		
		Vector2 finalOffset = Singleton.GetInstance()._particleManager.GetOffset(GetStationType());
		
		
		
		Vector2 posStation = GetStationSprite().GetBottomPosition();
		posStation.y+=20f;
		Vector2 stationOffset = new Vector2(0f,0f);
		if((int)_type<ConsVariable.ParticleStationOffsets.Length)
			stationOffset = ConsVariable.ParticleStationOffsets[(int)_type];
		
		as_fx.SetBottomPosition(posStation.x+finalOffset.x+stationOffset.x,
		                        posStation.y+finalOffset.y+stationOffset.y,
		                        true);
		
		float speed = 0.033f;
		
		as_fx.SetVisible(true);
		as_fx.Play(true,speed,"main",0,false);
		as_fx.SetZPosition(ConsVariable.EffectsLayer);
		
		if(taskTime>0f)
		{
			Fadeout tempfo = as_fx.GetAnimationGroup().GetComponent<Fadeout>();
			if(tempfo == null)
				tempfo = as_fx.GetAnimationGroup().AddComponent<Fadeout>();
			
			tempfo._maxtimer =  0.33f * taskTime;
			tempfo.Initialize(as_fx.GetSprite(0),0.66f* taskTime);
		}
	}

	/// <summary>
	/// Stops the cleaning effect if messed, or the task effect otherwise. If that effect is
	/// missing, the method returns before the back layer or casket bursts are touched.
	/// </summary>
	public void StopAnimationEffects()
	{
		AnimatedSprite asfx = null;
		if(_isMessed)
		{
			asfx = Singleton.GetInstance()._particleManager.GetCleaningAnimation();
		}
		else
		{
			if(_taskAnimation.Count>=1)
			{
				asfx =_taskAnimation[0];
			}
		}
		
		if(asfx==null)
			return;
		
		asfx.Pause();
		asfx.SetAlpha(1f);
		asfx.SetVisible(false);

		if(_taskAnimation.Count>=2)
		{
			AnimatedSprite asfx2 = _taskAnimation[1];
			asfx2._animatedSprite3D._play = false;
			asfx2.SetAlpha(1f);
			asfx2.GetAnimationGroup().SetActiveRecursively(false);


		}

		// Caskets play the pooled close and money bursts once; each calls DeactivateMe on itself
		// when done.
		if(GetStationType() == stationType.STATION_CASKET)
		{
			AnimatedSprite asfx3 = Singleton.GetInstance()._particleManager.GetAnimationInPool(stationType.STATION_CASKET_CLOSE_MONEY);
			Vector2 spoffset = Singleton.GetInstance()._particleManager.GetOffset(stationType.STATION_CASKET_CLOSE_MONEY);
			asfx3.SetPosition(GetStationSprite().GetBottomPosition().x + spoffset.x, GetStationSprite().GetBottomPosition().y + spoffset.y,false); 
			asfx3.SetCallBack("DeactivateMe",asfx3);
			asfx3.Play(false, 0.033f, "main", 0 , false);
			asfx3.SetVisible(true);


			AnimatedSprite asfx4 = Singleton.GetInstance()._particleManager.GetAnimationInPool(stationType.STATION_CASKET_CLOSE);
			spoffset	 = Singleton.GetInstance()._particleManager.GetOffset(stationType.STATION_CASKET_CLOSE);
			asfx4.SetPosition(GetStationSprite().GetBottomPosition().x + spoffset.x, GetStationSprite().GetBottomPosition().y + spoffset.y,false); 
			asfx4.SetCallBack("DeactivateMe",asfx4);
			asfx4.Play(false, 0.033f, "main", 0 , false);
			asfx4.SetVisible(true);
		}
	}
	
	public StationDetails GetStationDetails()
	{
		return Singleton.GetInstance()._qdsManager.GetStation(_StationIndexInQDS);
	}

	public int GetStationDetailIndex()
	{
		return _StationIndexInQDS;
	}

	public void SetVisible(bool value)
	{
		foreach (Sprite s in _stationSprites)
		{
			s.SetVisible(value);
		}
		_visible = value;
	}

    public Sprite GetBackgroundSprite()
    {
	    return _backgroundSprite;
    }

	/// <summary>
	/// Interiors test hits even on hidden sprites, except caskets, which must be visible; they are
	/// hidden while launching. Exteriors use the normal visibility-aware test.
	/// </summary>
	public bool StationHitTest(float x,float y)
	{
		bool hitTest = false;
		if(Singleton.GetInstance()._Interior)
		{
			hitTest = _stationSprite.HitTestIgnoreVisibility(x,y);
			if(hitTest && IsCasket())
				hitTest = _stationSprite.GetVisibility();
		}
		else
		{
			hitTest = _stationSprite.HitTest(x,y);
		}
		return hitTest;
	}
	
	public GameObject GetGameObject()
	{
		return _groupTransform;
	}
	
	
	public bool NeedsRepair()
	{
		return (_repairTime>0f);
	}

	/// <summary>
	/// Exists only in the upgrade scene. It plays once, 40 px left of and 28 px above the original
	/// position, then hides itself.
	/// </summary>
	public void PlayBuyAnimation()
	{
		if(_upgradeAnimation!=null)
		{
			Vector2 pos = GetOriginalPos();
			pos.x-=40f;
			pos.y-=28f;
			_upgradeAnimation.SetPosition(pos.x,pos.y,false);
			_upgradeAnimation.SetVisible(true);
			_upgradeAnimation.Play(false,0.03f,"main",0,false);
			_upgradeAnimation.SetCallBack("HideUpgradeAnimation",this);
		}
	}

	public void HideUpgradeAnimation()
	{
		_upgradeAnimation.SetVisible(false);
	}
	
	/// <summary>
	/// Covers the grave with sand after secs. The timer object sits under the station group, so
	/// destroying the station also destroys it.
	/// </summary>
	public void SetSand(float secs)
	{
		GameObject doneTimer = new GameObject();
		doneTimer.transform.parent = _groupTransform.transform;
		doneTimer.name = "sandcover timer";
		Countdowntimer ct = doneTimer.AddComponent<Countdowntimer>();
		object[] param_msg = new object[1];
		param_msg[0] = GRAVE_states.WITHSAND;
		ct.Initialize(secs,"SetGraveState",doneTimer,this,param_msg);
		ct.StartTimer();
	}

	public int GetStationLevel()
	{
		return (int)_stationLevel;
	}
	

	public void PlayComboEffect()
	{
		if(Singleton.GetInstance()._useEffects)
		{
			if(_comboAnimation!=null)
			{
				_comboAnimation.RemoveCallBack();
				_comboAnimation.SetVisible(true);
				_comboAnimation.Play(false,0.05f,"main",0,false);
				_comboAnimation.SetCallBack("HideComboEffect",this);
			}
		}
	}
	
	public void HideComboEffect()
	{
		if(_comboAnimation!=null)
		{
			_comboAnimation.SetVisible(false);
		}
	}
	
	public void HideIcon()
	{
		if(_bonusItem!=null)
		{
			_bonusItem.SetZPosition(-100f);
		}
	}
	
	public void ShowIcon()
	{
		if(_bonusItem!=null)
		{
			_bonusItem.SetZPosition(ConsVariable.EffectsLayer);
			PointInterpolate  bounce = _bonusItem.GetGameObject().GetComponent<PointInterpolate>();
			bounce.Reset();
		}
	}
	
	/// <summary>
	/// Returns 0 for stations without a launcher.
	/// </summary>
	public float GetZLauncher()
	{
		if(_casketLauncher!=null)
		{
			return _casketLauncher._animatedSprite3D._sprite.GetZPosition();
		}
		return 0;
	}

	public AnimatedSprite GetLauncher()
	{
		if(_casketLauncher!=null)
		{
			return _casketLauncher;
		}
		return null;
	}
	
	/// <summary>
	/// The top sprite exists only in the upgrade scene, so Open and Close do nothing elsewhere.
	/// </summary>
	public void Close()
	{
		if(_topStationSprite == null)
		{
			return;
		}
		_topStationSprite.SetVisible(true);
	}

	public void Open()
	{
		if(_topStationSprite == null)
		{
			return;
		}
		_topStationSprite.SetVisible(false);
	}

	/// <summary>
	/// Releases references and destroys the owned sprites, animations, the entity and the Text.
	/// Destroying the group last also removes any remaining children, such as timer objects
	/// parented to it.
	/// </summary>
	public void DestroyStation()
	{
		_parent = null;
		_param = null;
		_currentZombie = null;

		_topStationSprite = null;
		
		if(_upgradeIndicator != null)
			_upgradeIndicator.DestroyAnimation();
		_upgradeIndicator = null;
		if(_buyIndicator != null)
			_buyIndicator.DestroyAnimation();
		_buyIndicator = null;
		
		if(_newAnimation!=null)
			_newAnimation.DestroyAnimation();
		_newAnimation = null;
		if(_upgradeAnimation!=null)
			_upgradeAnimation.DestroyAnimation();
		_upgradeAnimation = null;

		if(_entityRect!=null)
			_entityRect.DestroyEntity();
		_entityRect = null;
		

		if(_comboAnimation!=null)
			_comboAnimation.DestroyAnimation();
		_comboAnimation = null;
		
		


		_stationSprite = null;
		_stationSprites.ForEach(delegate(Sprite obj) {
			if(obj!=null)
				obj.DestroySprite();
		});
		_stationSprites.Clear();
		_backgroundSprite = null;

		_timerActivty.ForEach(delegate(TimerSprite obj) {
			if(obj._sprite!=null)
				obj._sprite.DestroySprite();
		});

		if(_messyAnimation!=null)
			_messyAnimation.DestroyAnimation();

		_taskAnimation.ForEach(delegate(AnimatedSprite obj) {
			if(obj!=null)
				obj.DestroyAnimation();
		});
		_bottles.ForEach(delegate(Sprite obj) {
			obj.DestroySprite();
		});
		
		if(_upgradeLevel!=null)
			_upgradeLevel.DestroyText();
		
		if(_bonusItem!=null)
			_bonusItem.DestroySprite();

		GameObject.Destroy((UnityEngine.Object)_groupTransform);
	}
}
