/*
 * Builds a level's background scene from XML layout rectangles and then drives its moving parts at
 * runtime. The constructor picks a layout file from the singleton's town, level and interior flag,
 * then passes each rectangle through CreateSprite, which makes a static layer or diverts doors and
 * filmstrip animations, and then through ProcessSprites, which assigns roles and depth from
 * substrings of the node name. The shared _layerNumber counter advances as layers are created, so
 * each one sits 0.001 further forward in z than the one before. Afterwards, callers drive
 * UpdateDoor, UpdateMorning and HideGates, and DestroySceneManager tears down the tracked sprites
 * and the root object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

class SceneElementManager
{
	/// <summary>
	/// Filled from the singleton's _qlsManager._levels and indexed by the current town number.
	/// </summary>
	private List<string> _levelFileNames = new List<string> {};
	public GameObject 		_backgroundGroup;
	private List<Sprite> _layersAll = new List<Sprite> {};
	private List<Sprite> _layersBackground = new List<Sprite> {};
	private List<AnimatedSprite> _ambientSprites = new List<AnimatedSprite> {};
	private List<AnimatedSprite> _lightSprites = new List<AnimatedSprite> {};
	public int				_layerNumber;
	/// <summary>
	/// Highest z returned by AdjustLayering for exterior fence, gate and wall_left sprites seen so
	/// far; wall_main goes just behind it and _objects just in front of it.
	/// </summary>
	private float	_lastfenceZ = 0.001f;
	private List<Sprite> _gateSprites = new List<Sprite> {};
	private List<Sprite> _gateBaseSprites = new List<Sprite> {};
	private List<Sprite> _wallSprites = new List<Sprite> {};
	private bool _raiseLights = true;
	/// <summary>
	/// Lights queued during creation, pushed forward by 0.5 in HideGates outside town 3, then
	/// cleared.
	/// </summary>
	private List<AnimatedSprite> _lightsToRaise = new List<AnimatedSprite>{};

	public string _activeLevel;
	private Sprite _overlay;
	private string _levelFile;
	private XMLNodeDetails _rail1;
	private XMLNodeDetails _rail2;
	private XMLNodeDetails _fence2;
	private AnimatedSprite _door;
	/// <summary>
	/// _doorOpen tracks the open/close animation pair, and _doorOpen2 tracks the open2/close2 pair.
	/// </summary>
	private bool _doorOpen;
	private bool _doorOpen2;
	private Sprite _morning;
	private Sprite _rail1Sprite;
	/// <summary>
	/// Inner x edge of the last wall_right sprite, set in ProcessSprites.
	/// </summary>
	public float _wallx;
	/// <summary>
	/// Set in town 3 once a gateway node is seen; after that, cover_base sprites are collected so
	/// HideGates can hide the base that shares a gate's index.
	/// </summary>
	private bool _expectGateBase;

	public SceneElementManager ()
	{
		_backgroundGroup = new UnityEngine.GameObject ();
		_backgroundGroup.name = "backgrounds";

		_expectGateBase = false;

		// Chooses the Interior/ or Exterior/ asset subfolder used in every path built below.
		string interiorPrefix = Singleton.GetInstance ()._Interior ? "Interior/" : "Exterior/";

		int curLevel = Singleton.GetInstance ()._currentTown;
		List<XmlNode> resourceList = XMLParser.ParseXMLByElementName ("Images/LevelDetails/"+interiorPrefix+"levelsets", "Levels", "LevelData");
		
		_levelFileNames = Singleton.GetInstance ()._qlsManager._levels;
		string levelName = _levelFileNames[curLevel];

		// The town's name with the level number appended; for example, a name "foo_" at level 2
		// gives "foo_2". Outside interiors the switch below replaces it.
		_activeLevel = levelName + Singleton.GetInstance ()._currentLevelInTown.ToString ();
	
		// Must run before the layout is parsed, because CreateAnimatedSprite reads _raiseLights
		// while it places lights.
		CheckRaiseLights ();

		if (!Singleton.GetInstance()._Interior)
		{
			// Town 0 uses "grave_" on its own; other towns append "grave_" to their name. This
			// only changes the layout file, not _activeLevel.
			if (curLevel > 0)
				levelName += "grave_";
			else
				levelName = "grave_";

			switch (Singleton.GetInstance()._sceneType)
			{
			case sceneType.ARRANGE_A:
				_activeLevel = "arrangement_1";
				break;
			case sceneType.ARRANGE_B:
				_activeLevel = "arrangement_2";
				break;
			case sceneType.WHACK:
                    _activeLevel = "grave_" + Singleton.GetInstance()._loadedMiniGameLevel.ToString();
				break;
			case sceneType.STONEDEF_A:
                _activeLevel = "stonedef_" + Singleton.GetInstance()._loadedMiniGameLevel.ToString();
				break;
			case sceneType.STONEDEF_B:
                _activeLevel = "stonedef_" + Singleton.GetInstance()._loadedMiniGameLevel.ToString();
				break;
			default:
				_activeLevel = "default";
				break;

			}
            Singleton.GetInstance()._floorY = ConsVariable.SCREEN_HEIGHT;
            Singleton.GetInstance()._floorLayer = 0.0f;

        }


        // Each Rectangle node under Canvas describes one layer, read in document order; later
        // nodes depend on state left by earlier ones.
        resourceList = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + interiorPrefix + "levelData/" + levelName, "Canvas", "Rectangle");
		// Must be set before any sprite is created, since every asset path includes it.
		_levelFile =  levelName;
		
		_layerNumber = 0;
		foreach(XmlNode node in resourceList) 
		{
			XMLNodeDetails det = XMLParser.GetNodeDetails(node);
			
			// CreateSprite returns null for door, filmstrip and filler nodes, but ProcessSprites
			// still sees their details.
			Sprite spr = CreateSprite(det);
			ProcessSprites(det, spr);

			if (spr == null)
				continue;

			// Only static sprites are parented here; the door and animated sprites attach
			// themselves through SetParent.
			spr.GetGameObject().transform.parent = _backgroundGroup.transform;
		}
		
		Singleton.GetInstance ()._activeLevel = _activeLevel;
		Singleton.GetInstance ()._activeTown = _levelFileNames[curLevel];

		// Starts the repeating light-blink timer and then the ambient loops.
		PlayRandomLight ();
		PlayRandomSprite ();
	}

	/// <summary>
	/// Interiors always raise lights; exteriors raise them only in towns 1 and 2.
	/// </summary>
	public void CheckRaiseLights()
	{
		_raiseLights = true;

		if (!Singleton.GetInstance()._Interior)
		{
			_raiseLights = false;
			
			if (Singleton.GetInstance()._currentTown == 1 || Singleton.GetInstance()._currentTown == 2)
				_raiseLights = true;

		}
	
	}

	/// <summary>
	/// The substring checks are ordered, so a name containing both "door" and "filmstrip" becomes a
	/// door. A static layer gets z = _layerNumber × 0.001, so the fifth layer created (number 4)
	/// sits at 0.004.
	/// </summary>
	private Sprite CreateSprite(XMLNodeDetails det)
	{
		if (det._name.Contains ("door"))
		{
			CreateDoor (det);
			return null;

		}
		if (det._name.Contains ("filmstrip"))
		{   
			CreateAnimatedSprite (det);
			return null;

		}
		if (det._name.Contains ("filler"))
		{
			return null;

		}
		Sprite tempSprite = new Sprite ();

		string interiorPrefix = Singleton.GetInstance ()._Interior ? "Interior/" : "Exterior/";

		tempSprite.InitSprite (det._name, "Images/LevelDetails/"+interiorPrefix+"backgrounds/"+_levelFile+"/"+det._filename, new Rect (det._x, det._y, det._width, det._height));
		tempSprite.SetZPosition (_layerNumber * 0.001f);
		_layerNumber++;
		
		_layersAll.Add (tempSprite);
		
		return tempSprite;
	}

	/// <summary>
	/// The else-if chain lets only the first matching name rule apply. The exterior block
	/// afterwards runs separately, so a "gateway" node is handled in both places.
	/// </summary>
	private void ProcessSprites(XMLNodeDetails det, Sprite spr)
	{
		if (det._name.Contains("overlay"))
		{
			_overlay = spr;
			// Moves the overlay onto the UI layer so that it draws above the scene.
			_overlay.SetZPosition (ConsVariable.UILayerNumer);
		}
		else if (det._name.Contains("door"))
		{
			if (spr != null)
				spr.SetVisible(false);
		}
		else if (det._name.Contains("gateway"))
		{
			// The bounding box is needed later, when HideGates compares gate extents against
			// stations.
			spr.AddBoundingBoxBasedTexture();
			_gateSprites.Add(spr);

			if (Singleton.GetInstance()._currentTown == 3)
				_expectGateBase = true;
		}
		else if (_expectGateBase && det._name.Contains("cover_base"))
        {
			_gateBaseSprites.Add(spr);
		}

		else if (det._name.Contains("bg_main"))
		{
			// A z of -1 puts the main background behind every layer counted up from 0.
			spr.SetZPosition (-1f);

		}
		else if (det._name.Contains("wall_main"))
		{

			// Indoors, the wall spends an extra layer step and records it as the floor depth; for
			// example, _layerNumber 6 becomes 7 and the floor becomes 0.007.
			if (Singleton.GetInstance()._Interior)
            {
				_layerNumber++;
                Singleton.GetInstance()._floorLayer = _layerNumber * 0.001f;
                spr._spriteBase = 0.9f;
            }
			else
            {
				spr.SetZPosition (_lastfenceZ-0.001f);
			}

		}
		else if (det._name.Contains("wall_right"))
		{
            spr._spriteBase = 0.1f;


            _wallSprites.Add(spr);
			// Picks whichever vertical edge faces the screen centre. With a screen width of 1024,
			// a wall at x 100 with width 200 has edge 300 < 512, so 300 is used; a wall at x 700
			// uses 700.
			float start = spr.GetPosition(false).x;
			float x = spr.GetPosition(false).x	+ spr.GetSize(true).x;
			
			if (x < ConsVariable.SCREEN_WIDTH/2)
				_wallx = x;
			else
				_wallx = start;

		}

		else if (det._name.Contains("morning"))
		{
			_morning = spr;
			_morning.SetAlpha(0.0f);
		}
		else if (det._name.Contains("railing_1") || det._name.Contains("_gate_"))
		{
			// Stored so that SetupRailings and SetupFences can position copies relative to it.
			// Indoors, the sprite is kept and placed just in front of the floor layer.
			_rail1 = det;


            if (Singleton.GetInstance()._Interior)
            {

                _rail1Sprite = spr;
				
                spr._spriteBase = 1.3f;

                if (det._name.Contains("belt"))
                    spr._spriteBase = 2.0f;

                spr.SetZPosition(Singleton.GetInstance()._floorLayer+0.0001f);
            }

		}
		else if (det._name.Contains("railing_2") || det._name.Contains("fence"))
		{
			_rail2 = det;

			// SetupRailings reads _rail1._x, so a railing_1 node must come before railing_2 in the
			// layout.
			if (det._name.Contains("railing_2"))
				SetupRailings();
			
		}

		
		if (!Singleton.GetInstance()._Interior)
		{
			// "fenc" matches fence and fences, and "gate" also matches gateway and _gate_. Each
			// match gets a sprite base, and the resulting z raises _lastfenceZ if it is higher.
			if (det._name.Contains("fenc") || det._name.Contains("gate") || det._name.Contains("wall_left"))
			{
				if (det._name.Contains("gate"))
                {
					spr._spriteBase = 0.3f;

					// In towns 2 and 3, gates take a near-zero base instead of 0.3.
					if (Singleton.GetInstance()._currentTown == 3 || Singleton.GetInstance()._currentTown == 2)
                    {
						spr._spriteBase = 0.001f;
                    }
				}
				else if (det._name.Contains("wall_left"))
				{
					spr._spriteBase = 0.75f;
				}
				else 
					spr._spriteBase = 0.1f;

				float z = spr.AdjustLayering();

				if (z > _lastfenceZ)
					_lastfenceZ = z;
			}
			
			else if (det._name.Contains("_objects"))
			{
				// Only fences that appear earlier in the layout affect this depth.
				spr.SetZPosition (_lastfenceZ+0.001f);
			}
		}
	
	}

	/// <summary>
	/// Each filler is sized from its data, layered with base 0.5 and tracked in _layersAll so that
	/// DestroySceneManager removes it. Fillers are not parented to _backgroundGroup.
	/// </summary>
	public void AddFillers(List<FillerData> dataList) {
		foreach (FillerData data in dataList) {

			Sprite tempSprite = new Sprite();
			string interiorPrefix = Singleton.GetInstance()._Interior ? "Interior/" : "Exterior/";
			tempSprite.InitSprite(data._file, "Images/LevelDetails/" + interiorPrefix + "backgrounds/" + _levelFile + "/" + data._file, null);
			tempSprite.SetPosition (data._x, data._y, data._w, data._h);
			tempSprite._spriteBase = 0.5f;
			tempSprite.AdjustLayering();

			_layersAll.Add(tempSprite);
		}

	}

	/// <summary>
	/// Null sprites are ignored.
	/// </summary>
	public void SetSpriteZ(Sprite spr)
	{
		if (spr == null)
			return;
		spr.AdjustLayering();
	}

	/// <summary>
	/// Places num2 copies of _rail2 to its left and num copies to the right of _rail1's right edge
	/// plus offset. Copies step by 0.9 of their width, so each overlaps the next by 10%.
	/// </summary>
	private void SetupFences()
	{
		int num = 2;
		int num2 = 2;
		float offset = 0.0f;
		if (_levelFile.Contains("hollywood"))
		{
			num = 3;
		}
		else if (_levelFile.Contains ("arizona"))
		{
			num2 = 6;
			num = 5;
			
		}
		else if (_levelFile.Contains ("mexican"))
		{
			num2 = 0;
			num = 2;
			
		}
		else if (_levelFile.Contains ("chinatown"))
		{
			num2 = 3;
			num = 3;
			offset = 7.0f;
			
		}
		else if (_levelFile.Contains ("factory"))
		{
			num2 = 3;
			num = 2;
			offset = 180.0f;
			
		}

		// Checked outside the chain, so an old_west offset replaces any offset set above.
		if (_levelFile.Contains("old_west"))
		{
			offset = -23f;
		}



		for (int i = 0; i < num2; i++)
			
		{
			Sprite temp2 = CreateSprite (_rail2);
			
			// With _rail2 at x 500 and width 100, copy 0 lands at 410 and copy 1 at 320.
			temp2.SetPosition (_rail2._x-_rail2._width*0.9f*(i+1), _rail2._y, _rail2._width, _rail2._height);
			temp2.GetGameObject ().transform.parent = _backgroundGroup.transform;
		}
		for (int i = 0; i < num; i++)
			
		{
			XMLNodeDetails item = _rail2;
			
			if (_fence2 != null)
			{
				Debug.Log("Using fenc2, w="+_fence2._width);
				item = _fence2;
			}
			
			// Each copy goes through CreateSprite, so it takes a new layer number and joins
			// _layersAll.
			Sprite temp = CreateSprite (item);
			
			temp.SetPosition (_rail1._x+_rail1._width + offset + item._width*0.9f*i, item._y, item._width, item._height);
			temp.GetGameObject ().transform.parent = _backgroundGroup.transform;
		}

	}

	private void SetupRailings()
	{
		// If railing_1 sits to the right of railing_2, the copies extend leftward.
		int mod = 1;
		
		if (_rail1._x > _rail2._x)
			mod = -1;

		int num = 3;
		for (int i = 0; i < num; i++)
		
		{
			
			Sprite temp2 = CreateSprite (_rail2);
			// Copies are spaced by the full width; for example, x 200 with width 50 gives copies
			// at 250, 300 and 350.
			temp2.SetPosition (_rail2._x + mod*_rail2._width*(i+1), _rail2._y, _rail2._width, _rail2._height);
			temp2.GetGameObject ().transform.parent = _backgroundGroup.transform;
		}
	}


	public void CreateDoor(XMLNodeDetails det)
	{			
		
		string interiorPrefix = Singleton.GetInstance ()._Interior ? "Interior/" : "Exterior/";
		// The door always loads from the fixed "door" path in the level folder, not from the
		// node's filename.
		_door = new AnimatedSprite ("door", "Images/LevelDetails/"+interiorPrefix+"backgrounds/"+_levelFile+"/door", null);
		_door.SetParent(_backgroundGroup);

		_door.SetZPosition (_layerNumber * 0.001f);

		float x = det._x ;
		float y = det._y;

		_door.SetPosition(x, y, false);
		
		// The "main" clip is played here, and _doorOpen starts false.
		_door.Play(false, 0.1f, "main", 0, false);
		_doorOpen = false;
		_layerNumber++;

		// Before town 3, the door is widened by 0.17% along x.
		if (Singleton.GetInstance()._currentTown < 3)
        {
			Vector3 temp = _door._animatedSprite3D.transform.localScale;
			temp.x *= 1.0017f;
			_door._animatedSprite3D.transform.localScale = temp;
        }

		// The floor line is the screen height minus the door's bottom; for example, 768 − (400 +
		// 300) = 68.
		Singleton.GetInstance ()._floorY = ConsVariable.SCREEN_HEIGHT - (det._y + det._height);

		//adjust the first layer to the floor by default
		if (_layersAll.Count > 0)
		{
			_layersAll [0]._spriteBase = 1;
			_layersAll [0].AdjustLayering ();
		}
	}

	/// <summary>
	/// Creates looping scenery animations. Lights, lamps and bulbs go to _lightSprites for blinking
	/// and depth fixes, and everything else goes to _ambientSprites. Each call uses exactly one
	/// layer number.
	/// </summary>
	private void CreateAnimatedSprite(XMLNodeDetails det)
	{		
		string name = "_ambientSprites_" + det._name;

		string interiorPrefix = Singleton.GetInstance ()._Interior ? "Interior/" : "Exterior/";

		AnimatedSprite tempSprite = new AnimatedSprite (name, "Images/LevelDetails/"+interiorPrefix+"backgrounds/"+_levelFile+"/"+det._filename, null);
		
		tempSprite.SetParent(_backgroundGroup);

		tempSprite.SetZPosition (_layerNumber * 0.001f);

		float speed = 0.06f;
		bool isRope = false;

		if (det._name.Contains("ropes"))
        {
			isRope = true;
			// Rope animations use a shorter 0.033 speed value instead of 0.06.
			speed = 0.033f;
		}

		tempSprite.Play (false, speed, "main", 0, false);

		if (det._name.Contains("light") || det._name.Contains("lamp") || det._name.Contains("bulb"))
        {
			_lightSprites.Add(tempSprite);

			float offsetAmount = 1.0f;

			// Towns 0 and 1 anchor the light's bottom at twice its height below its y.
			if (Singleton.GetInstance()._currentTown < 2)
				offsetAmount = 2.0f;

			tempSprite.SetBottomPosition(det._x + det._width / 2, det._y + det._height*offsetAmount, true);

			if (_raiseLights)
			{
				// Raised lights move 10 units forward in z; for example, layer 12 goes to 10.012.
				if (det._y > 200 || !Singleton.GetInstance()._Interior )
					tempSprite.SetZPosition(10.0f + _layerNumber * 0.001f);
			}

			if (!Singleton.GetInstance ()._Interior)
			{
				// In town 5, lights starting above the top edge (negative y) get base -1 before
				// relayering. In town 6, lights are relayered and then pushed 1 unit forward.
				if (Singleton.GetInstance ()._currentTown == 5 && det._y < 0)
				{
					tempSprite.SetSpriteBase(-1.0f);
					tempSprite.AdjustLayering();
				}
				else if (Singleton.GetInstance ()._currentTown == 6)
				{
					tempSprite.AdjustLayering();
					tempSprite.SetZPosition(tempSprite.GetZPosition()+1.0f);
				}
			}
			else
			{
				// Only this exactly named lamp in interior town 7 is queued for the later 0.5
				// raise.
				if (Singleton.GetInstance()._currentTown == 7 && det._name == "filmstrip_lamp3_23")
				{
					_lightsToRaise.Add(tempSprite);
				}
			}

		}
		else
        {

			// Towns 4, 6 and 7 pass true as the third SetBottomPosition argument, and there smoke
			// is relayered with base 0.
			if (Singleton.GetInstance()._currentTown == 7 || Singleton.GetInstance()._currentTown == 6 || Singleton.GetInstance()._currentTown == 4)
            {
				tempSprite.SetBottomPosition(det._x + det._width / 2, det._y + det._height, true);

				if (det._name.Contains("smoke"))
                {
					tempSprite.SetSpriteBase(0f);
					tempSprite.AdjustLayering();
				}
			}
            else
            {
				tempSprite.SetBottomPosition(det._x + det._width / 2, det._y + det._height, false);
			}


			if (isRope)
				tempSprite.SetZPosition(ConsVariable.EffectsLayer);
			_ambientSprites.Add(tempSprite);
        }
        _layerNumber ++;

	}

	/// <summary>
	/// Loads from the level's static/ subfolder. Lights before town 4 are re-anchored by their
	/// bottom, and raised lights get the same 10-unit lift as animated ones.
	/// </summary>
	private void CreateStaticSprite(XMLNodeDetails det)
	{
		Sprite tempSprite = new Sprite ();
		string interiorPrefix = Singleton.GetInstance ()._Interior ? "Interior/" : "Exterior/";
		tempSprite.InitSprite (det._name, "Images/LevelDetails/"+interiorPrefix+"backgrounds/"+_levelFile+"/static/"+det._filename, null);
		tempSprite.SetPosition(det._x, det._y, det._width, det._height);
		tempSprite.SetZPosition (_layerNumber * 0.001f);
		
		if (det._name.Contains("light") || det._name.Contains("lamp") || det._name.Contains("bulb"))
		{
			float offsetAmount = 1.0f;

			if (Singleton.GetInstance()._currentTown < 2)
            {
				offsetAmount = 2.0f;
				tempSprite.SetBottomPosition(det._x - det._width/2, det._y + det._height*offsetAmount, false, true);
			}
			else if (Singleton.GetInstance()._currentTown < 4)
            {
				offsetAmount = 2.0f;
				tempSprite.SetBottomPosition(det._x, det._y + det._height * offsetAmount, false, true);
			}



			if (_raiseLights)
			{
				if (det._y > 200 || !Singleton.GetInstance()._Interior )
					tempSprite.SetZPosition(10.0f + _layerNumber * 0.001f);
			}
		}
		
		tempSprite.GetGameObject ().transform.parent = _backgroundGroup.transform;
		
		_layerNumber++;	
		
		_layersAll.Add (tempSprite);
	}

	public void HideOverlay()
	{
		if (_overlay != null)
			_overlay.SetVisible (false);
	}

	public void ShowOverlay()
	{
		if (_overlay != null)
			_overlay.SetVisible (true);
	}

	/// <summary>
	/// The flag guard stops the animation and sound from restarting while the door is already open.
	/// </summary>
	public void OpenDoor()
	{
		if (_doorOpen)
			return;

		float speed = 0.033f;
		_door.Play (false, speed, "open", 0, false);
		_doorOpen = true;
		Singleton.GetInstance().PlaySFX("door_open", false);

	}

	/// <summary>
	/// Closing resets both door flags, whichever pair had been open.
	/// </summary>
	public void CloseDoor()
	{
		if (!_doorOpen)
			return;

		
		_doorOpen = false;
		_doorOpen2 = false;
		float speed = 0.033f;
		_door.Play (false, speed, "close", 0, false);

	}

	public void OpenDoor2()
	{
		if (_doorOpen2)
			return;
		
		float speed = 0.033f;
		_door.Play (false, speed, "open2", 0, false);
		_doorOpen2 = true;
		Singleton.GetInstance().PlaySFX("door_open", false);

	}
	
	public void CloseDoor2()
	{
		if (!_doorOpen2)
			return;

		_doorOpen = false;
		_doorOpen2 = false;
		float speed = 0.033f;
		_door.Play (false, speed, "close2", 0, false);
		
	}

	/// <summary>
	/// Sources are checked in priority order: main character, customer manager, station manager,
	/// assistant manager. Only the customer manager's _entryDoor chooses the second door; otherwise
	/// firstdoor stays true.
	/// </summary>
	public void UpdateDoor()
	{
		bool open = false;
		bool firstdoor = true;


		if (Singleton.GetInstance()._mainCharacter._entity._doorOpen)
		{
			open = true;
		}
		if (!open)
		{
			open = Singleton.GetInstance ()._customerManager._updateDoor;
			firstdoor = Singleton.GetInstance ()._customerManager._entryDoor;
		}
		
		if (!open)
			open = Singleton.GetInstance ()._stationManager._NeedDoorOpen;

		if (!open)
			open = Singleton.GetInstance ()._assistantManager._updateDoorOpen;
		
		// Runs whenever either flag differs from the wanted state. The guards in the open and
		// close methods turn repeat calls into no-ops.
		if (open != _doorOpen || open != _doorOpen2)
		{
			if (open)
			{
                if (firstdoor)
				    OpenDoor();
				else
					OpenDoor2();
			}
			else
			{
                // When neither door is open, CloseDoor2 returns at its own guard.
                if (_doorOpen)
				    CloseDoor();
				else
					CloseDoor2();
			}
		}
	}

	/// <summary>
	/// The morning layer starts at alpha 0, and ratio is applied directly as its alpha.
	/// </summary>
	public void UpdateMorning(float ratio)
	{
		if (_morning != null)
        {
			_morning.SetAlpha(ratio);
		}
	}
	
	/// <summary>
	/// First maps each right wall to the ambient sprites, lights and gates that overlap it. Then,
	/// for each casket station, it hides the gate whose vertical span contains the station, and
	/// brings forward walls below the station's launcher along with their overlapping objects.
	/// </summary>
	public void HideGates(List<Station> stationList)
	{
		Dictionary<Sprite, List<AnimatedSprite>> objectsToRaise = new Dictionary<Sprite, List<AnimatedSprite>>();
		Dictionary<Sprite, List<Sprite>> gatesToRaise = new Dictionary<Sprite, List<Sprite>>();
		
		foreach (var wall in _wallSprites)
        {
			// Dictionary.Add throws if the same wall sprite appears twice in _wallSprites.
			objectsToRaise.Add(wall, new List<AnimatedSprite>{});
			gatesToRaise.Add(wall, new List<Sprite>{});
			
			foreach (var anim in _ambientSprites)
            {
				if (Utils.CheckRectIntersection(wall.GetRect(), anim.GetRect()))
					objectsToRaise[wall].Add(anim);
				
			}
			foreach (var light in _lightSprites)
            {
				
				if (Utils.CheckRectIntersection(wall.GetRect(), light.GetRect()))
					objectsToRaise[wall].Add(light);
				
			}
			
			foreach (var gate in _gateSprites)
            {
				
				//check collision
				if (Utils.CheckRectIntersection(wall.GetRect(), gate.GetRect()))
					gatesToRaise[wall].Add(gate);
				
			}
		}
		
		foreach (var station in stationList)
        {
			if (station._type != stationType.STATION_CASKET)
				continue;
			
			float top = station.GetStationSprite().GetBoundingBox().GetTopLeft().y;
			float bottom = station.GetStationSprite().GetBoundingBox().GetBottomRight().y;
			
			int i=0;
			foreach (var gate in _gateSprites)
            {
				float gt = gate.GetBoundingBox().GetTopLeft().y;
				float gb = gate.GetBoundingBox().GetBottomRight().y;
				
				// The gate is hidden only if both the station's top and bottom lie strictly
				// between the gate's bottom and top. The first such gate wins.
				if (gb < top && top < gt && gb < bottom && bottom < gt)
				{
					gate.SetVisible(false);
					
					if (_expectGateBase)
						if (i < _gateBaseSprites.Count)
							_gateBaseSprites[i].SetVisible(false);
					
					break;
				}
				i++;
				
			}
			
			//next, look for appropriate wall
			float launcherBottom = station.GetLauncher().GetBottomPosition(false).y;
			
			foreach (var wall in _wallSprites)
            {
				if (launcherBottom < wall.GetBottomPosition(false).y)
				{
					float zWall = wall.GetZPosition();
					float zLauncher = station.GetZLauncher() + 0.1f;
					// Depth only increases. With a launcher z of 2.0, the wall goes to 2.1, and
					// overlapping objects and every gate below 2.101 move up to 2.101.
					if (zLauncher > zWall)
					{
						wall.SetZPosition (zLauncher);
						zLauncher += 0.001f;
						if (objectsToRaise.ContainsKey(wall))
                        {
							
							foreach (var anim in objectsToRaise[wall])
                            {
								
								
								if (zLauncher > anim._animatedSprite3D._sprite.GetZPosition())
								{
									anim.SetZPosition (zLauncher);
								}
							}
							
							foreach (var gateToRaise in _gateSprites)
                            {
								if (zLauncher > gateToRaise.GetZPosition())
									gateToRaise.SetZPosition (zLauncher);
								
							}
							
						}
					}
					
				}
			}
		}
		
		if (Singleton.GetInstance ()._currentTown == 3) {
			
			foreach (var light in _lightSprites) {
				
				Vector2 lightPosition = light.GetBottomPosition (true);
				bool otherwise = true; 
				
				foreach (var gate in _gateSprites) {
					if (!gate.GetVisibility ())
						continue;
					
					Vector2 gatePosition = gate.GetPosition (true);
					// A light whose bottom lies between a visible gate's position and half the
					// gate's raw height below it is put just behind that gate.
					if (lightPosition.y < gatePosition.y && lightPosition.y > gatePosition.y - gate._rawSize.y / 2) {
						otherwise = false;
						light.SetZPosition (gate.GetZPosition () - 0.00001f);					
					}
				}
				
				// Lights that match no gate move 0.5 forward; this repeats on every call in town
				// 3.
				if (otherwise) {
					light.SetZPosition (light.GetZPosition () + 0.5f);
					
				}
			}
		}
		else
		{
			foreach (var light in _lightsToRaise)
			{
				light.SetZPosition (light.GetZPosition() + 0.5f);
			}

		}

		// Clearing the queue means later calls do not raise the same lights again.
		_lightsToRaise.Clear ();

		objectsToRaise.Clear ();


	}

	/// <summary>
	/// The timer is given this method's name and this instance, with a delay of 2 to 5 seconds. The
	/// blink picks come from CreateRandomListFromRange; with 7 lights its arguments are 6 and 3.
	/// </summary>
	public void PlayRandomLight()
	{
		if (_lightSprites.Count <= 0)
			return;

		GameObject timer = new GameObject();
		timer.name = "BG light timer";

		Countdowntimer countdownClockTimer = timer.AddComponent<Countdowntimer>();
		countdownClockTimer.Initialize( UnityEngine.Random.Range(2.0f, 5.0f), "PlayRandomLight", timer, this, null);
		countdownClockTimer.StartTimer();

		List<int> indexes = Utils.CreateRandomListFromRange (_lightSprites.Count-1, _lightSprites.Count/3+1);

		for (var i = 0; i < indexes.Count; i++)
		{
			_lightSprites [indexes [i]].Play (false, 0.033f, "blink", 0, false);
        }
	}
	
	/// <summary>
	/// Starts the "main" clip on every ambient sprite, passing true as the first Play argument.
	/// </summary>
	public void PlayRandomSprite()
	{
		if (_ambientSprites.Count <= 0)
			return;
		
		foreach (AnimatedSprite sprite in _ambientSprites)
		{
			sprite.Play(true, 0.03f, "main", 0, false);
		}
	}
	
	/// <summary>
	/// Gate, gate-base and wall lists are only cleared, because their sprites also sit in
	/// _layersAll and are destroyed there. Destroying _backgroundGroup last also removes anything
	/// parented under it, including the door.
	/// </summary>
	public void DestroySceneManager ()
	{

		_gateBaseSprites.Clear ();
		if (_rail1Sprite != null)
			_rail1Sprite.DestroySprite ();

		_wallSprites.Clear ();

		foreach (Sprite spr in _layersAll)
        {
			if (spr != null)
				spr.DestroySprite();
		}
		_layersAll.Clear ();
		
		foreach (Sprite spr in _layersBackground)
        {
			if (spr != null)
				spr.DestroySprite();
		}
		_layersBackground.Clear ();
		
		foreach (AnimatedSprite sprite in _ambientSprites)
        {
			if (sprite != null)
				sprite.DestroyAnimation();
		}
		_ambientSprites.Clear ();
		
		foreach (AnimatedSprite sprite in _lightSprites)
        {
			if (sprite != null)
				sprite.DestroyAnimation();
		}
		_lightSprites.Clear ();
		_gateSprites.Clear ();
		
		_rail1 = null;
		_rail2 = null;
		_rail1Sprite = null;
		_fence2 = null;

		UnityEngine.Object.Destroy (_backgroundGroup);

	}
}
