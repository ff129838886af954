/*
 * Builds and runs the set of stations for the active level. Station entries are read from the
 * level XML and filtered by purchase state. Each one gets its saved upgrade level, is depth-sorted
 * by Y and is parented under one scene object. SetupStationManager must follow construction to do
 * this loading; after that, Update drives station and anvil state each frame, and the mouse
 * handlers and hover test serve the upgrade screen while _upgrade is set. Stations are found by
 * list index (their _stationID), type, hit test or at random, and ProcessSavingUpgrades writes
 * levels back per name in the same list order used when loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;

public class StationManager : InputHandler 
{
	/// <summary>
	/// Next z layer to hand out; it is set by SetupStationManager and advanced once per station
	/// during depth sorting.
	/// </summary>
	public int _layerNumber;
	/// <summary>
	/// When true, stations are built for the upgrade screen: every XML entry is created,
	/// unavailable ones are marked buyable, and seat, mess, particle and scaling setup is skipped.
	/// </summary>
	public bool _upgrade;
	GameObject _stations = new GameObject();
	/// <summary>
	/// Default stations come first, then bought ones; a station's position here is its _stationID
	/// and also the order in which saved upgrade levels are matched per name.
	/// </summary>
	List<Station> _stationList = new List<Station>();
	/// <summary>
	/// Stations whose name contains "Seat" (interior) or "Grave" (exterior); each entry is also in
	/// _stationList.
	/// </summary>
	public List<Station> _seatStation = new List<Station>();
	public List<Anvil> _anvils = new List<Anvil>();
	public string _hoveredString = string.Empty;
	/// <summary>
	/// Y of each created station, added in step with _stationList so that index i pairs with
	/// _stationList[i] for depth sorting.
	/// </summary>
	List<float> Ys = new List<float>();
	/// <summary>
	/// Per station type, a count of the XML entries of that type seen so far, starting at 0; it
	/// gives each station its _indexPerType.
	/// </summary>
	Dictionary<stationType,int> indexesPerStation = new Dictionary<stationType, int>();
	/// <summary>
	/// Last station described by the hover test; with _selectedStationString it lets the message be
	/// rebuilt only when the hovered station changes.
	/// </summary>
	Station _selectedStation;
	string _selectedStationString;
	float _StretcherLayer = 1;
	/// <summary>
	/// Per station name, a count of the entries seen so far, starting at 0; it is the index into
	/// that name's saved upgrade levels.
	/// </summary>
	Dictionary<string,int> stationsLevel = new Dictionary<string, int>();
	/// <summary>
	/// Set by Update when any entering station reports its door open.
	/// </summary>
	public bool _NeedDoorOpen;
	
	/// <summary>
	/// Number of stations made visible by SetupArrangeA.
	/// </summary>
	public int _stationsVisible;
	
	public StationManager ()  
	{
		// Registers this manager on the STATION input layer so the mouse handlers below are
		// called, then creates the station particle parent object before the particle manager is
		// initialized.
		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.STATION, this, LayerControl.PROCESS_BELOW_LAYERS);
		_stations.name = "stations";
		Singleton.GetInstance()._particleManager._stationAnimationEffects = new GameObject();
		Singleton.GetInstance()._particleManager._stationAnimationEffects.name = "StationsParticles";
		Singleton.GetInstance()._particleManager.Initialize();
		_NeedDoorOpen = false;
	}

	/// <summary>
	/// Call this after construction: it fixes the first z layer, then loads, sorts and numbers all
	/// stations.
	/// </summary>
	public void SetupStationManager(int startLayer)
	{
		_layerNumber = startLayer;
		LoadLevelStation();
	}

	public List<Station> GetStationList()
	{
		return _stationList;
	}	

	/// <summary>
	/// Second loading pass. It takes only XML entries with min 0, which are created only when the
	/// buyable manager reports them available, or always in upgrade mode; the folder and level file
	/// match LoadDefaultStations, so both passes walk the same list.
	/// </summary>
	void LoadAllBuyedStations()
	{
		string folder;
		if( Singleton.GetInstance()._Interior == false)
		{
			folder = "Exterior/";
		}
		else
		{
			folder = "Interior/";
		}
		List<XmlNode> stations = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + folder + "levelData/"+Singleton.GetInstance()._activeLevel, "StationData","Station");

		foreach (XmlNode node in stations)
	  	{
			XmlAttributeCollection attributes = node.Attributes;
			// The index, x, y, min, max and messy attributes are required: a missing one makes
			// GetNamedItem return null and the Value access throws. Only recommend is optional,
			// and it defaults to false.
			int idx = int.Parse(attributes.GetNamedItem("index").Value);
			int xpos = int.Parse(attributes.GetNamedItem("x").Value);
			int ypos = int.Parse(attributes.GetNamedItem("y").Value);
			int minLevel = int.Parse(attributes.GetNamedItem("min").Value);
			int maxLevel = int.Parse(attributes.GetNamedItem("max").Value);
			bool messy = bool.Parse(attributes.GetNamedItem("messy").Value);
			bool recommend = false;
			if(attributes.GetNamedItem("recommend") != null)
			{
				recommend = bool.Parse(attributes.GetNamedItem("recommend").Value);
			}

			// Entries with a nonzero min were already handled by LoadDefaultStations.
			if(minLevel != 0)
			{
				continue;
			}
			
			StationDetails sdd = Singleton.GetInstance()._qdsManager.GetStation(idx);
			// The entry is counted for its type before the availability check, so unavailable
			// copies still use up an index per type.
			CheckStationIndex(idx);
			
			// An unavailable station still advances its name's level counter, so the next copy of
			// the same name reads the following saved level: if the first copy is skipped it uses
			// slot 0, and a second, created copy uses slot 1.
			if ( CreateStation(minLevel, sdd._name, indexesPerStation[(stationType)idx]) == false )
			{
				if( stationsLevel.ContainsKey(sdd._name) == false)
				{
					stationsLevel.Add(sdd._name,0);
				}
				else
				{
					stationsLevel[sdd._name] = stationsLevel[sdd._name] + 1;
				}
				continue;
			}
			
			Station station = new Station();
			
			if( stationsLevel.ContainsKey(sdd._name) == false)
			{
				stationsLevel.Add(sdd._name,0);
			}
			else
			{
				stationsLevel[sdd._name] = stationsLevel[sdd._name] + 1;
			}			
			
			// Level slot for this copy of the name: 0 for the first copy, 1 for the second, and so
			// on, with default stations counted before bought ones.
			int level = stationsLevel[sdd._name];
			
			if(Singleton.GetInstance()._upgradeManager.GetUpgradeDetails(sdd._name) != null)
			{
				// Upgrade details are indexed by copy number, so a name needs at least as many
				// saved levels as it has copies.
				station._stationLevel = Singleton.GetInstance()._upgradeManager.GetUpgradeDetails(sdd._name)[level];
			}

			station.CreateStation(sdd._name,sdd._imagefilename,idx,sdd._time);
			station._mgType = (eMinigamesType)sdd._index;
			station.posXML.x = xpos;
			station.posXML.y = ypos;
			station._maxUpgrade = maxLevel;
			
			// A station is recommended only while it can still be upgraded; for example, level 2
			// with max 2 is never recommended.
			station._recommended = recommend && (int)station._stationLevel < maxLevel;
			
			// Added in step with _stationList.Add below, which keeps Ys index-aligned with the
			// list.
			Ys.Add(ypos);
			station.SetOriginalPosition(xpos,ypos);
			station.CreateTimerSprite();
			
			station._indexPerType = indexesPerStation[station.GetStationType()];
			
			// Seats may be moved to y -150 here, but Ys already holds the XML y, so depth sorting
			// still uses the XML position.
			ProcessSeat(station, sdd, xpos);
			
			ProcessChildNodes(node,station, xpos);

			_stationList.Add(station);				
			
			// Station groups are gathered under the shared stations object, so they go with it
			// when DestroyStationManager destroys it.
			station.GetGroupStation().transform.parent = _stations.transform;

			MessyStationCheck(station, messy);
			
			// Adds either the upgrade indicator or the particles and scaling, depending on
			// _upgrade.
			DoUpgradeThings(station,xpos,ypos,minLevel);	
	  	}
	}
	
	/// <summary>
	/// The first sighting of a type stores 0 and each later one adds 1, so the third entry of a
	/// type gets index 2.
	/// </summary>
	void CheckStationIndex(int idx)
	{
		if(indexesPerStation.ContainsKey((stationType)idx))
		{
			indexesPerStation[(stationType)idx] = indexesPerStation[(stationType)idx]+1;
		}			
		else
		{
			indexesPerStation.Add((stationType)idx,0); 
		}		
	}
	
	void MessyStationCheck(Station st, bool messy)
	{
		if(_upgrade == false)
		{
			st.StationMessed(messy);
		}		
	}

	/// <summary>
	/// Outside upgrade mode, seat stations start at y -150 with a padlock. Membership in
	/// _seatStation depends only on the name containing the query word, independent of IsSeat.
	/// </summary>
	void ProcessSeat(Station st, StationDetails sdd, int x)
	{
		string query;
		query  = (Singleton.GetInstance()._Interior == true) ? "Seat" : "Grave";

		if(st.IsSeat() && _upgrade == false)
		{
			st.SetOriginalPosition(x,-150);
			st.AddPadlock();
		}
		
		if(sdd._name.Contains(query))
		{
			_seatStation.Add(st);
		}		
	}

	/// <summary>
	/// First loading pass, for entries with a nonzero min. It runs before LoadAllBuyedStations, so
	/// these entries take the lower list positions, IDs and per-name level slots.
	/// </summary>
	void LoadDefaultStations()
	{
		string folder;
		if( Singleton.GetInstance()._Interior == false)
		{
			folder = "Exterior/";
		}
		else
		{
			folder = "Interior/";
		}
		List<XmlNode> stations = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + folder + "levelData/"+Singleton.GetInstance()._activeLevel, "StationData","Station");
		
		foreach (XmlNode node in stations)
	  	{
			XmlAttributeCollection attributes = node.Attributes;
			int idx = int.Parse(attributes.GetNamedItem("index").Value);
			int xpos = int.Parse(attributes.GetNamedItem("x").Value);
			int ypos = int.Parse(attributes.GetNamedItem("y").Value);
			int minLevel = int.Parse(attributes.GetNamedItem("min").Value);
			int maxLevel = int.Parse(attributes.GetNamedItem("max").Value);
			bool messy = bool.Parse(attributes.GetNamedItem("messy").Value);
			
			bool recommend = false;
			if(attributes.GetNamedItem("recommend") != null)
			{
				recommend = bool.Parse(attributes.GetNamedItem("recommend").Value);
			}
			
			if(minLevel != 0) //inizialmente attive
			{
				StationDetails sdd = Singleton.GetInstance()._qdsManager.GetStation(idx);
				CheckStationIndex(idx);
				
				if ( CreateStation(minLevel, sdd._name, indexesPerStation[(stationType)idx]) == false )
	  			{
	  				continue;
	  			}
	  			
	  			Station station = new Station();

				if( stationsLevel.ContainsKey(sdd._name) == false)
				{
					stationsLevel.Add(sdd._name,0);
				}
				else
				{
					stationsLevel[sdd._name] = stationsLevel[sdd._name] + 1;
				}	  			
	  			
				int level = stationsLevel[sdd._name];
				
				if(Singleton.GetInstance()._upgradeManager.GetUpgradeDetails(sdd._name) != null)
				{
					station._stationLevel = Singleton.GetInstance()._upgradeManager.GetUpgradeDetails(sdd._name)[level];
				}

				station.CreateStation(sdd._name,sdd._imagefilename,idx,sdd._time);
				station._mgType = (eMinigamesType)sdd._index;
				station.SetOriginalPosition(xpos,ypos);
				station.posXML.x = xpos;
				station.posXML.y = ypos;
				station._maxUpgrade = maxLevel;
			
				station._recommended = recommend && (int)station._stationLevel < maxLevel;
				
				Ys.Add(ypos);
				station.CreateTimerSprite();
								
				station._indexPerType = indexesPerStation[station.GetStationType()];
				
				ProcessSeat(station, sdd, xpos);
				
				ProcessChildNodes(node,station, xpos);
				
				_stationList.Add(station);	
				
				station.GetGroupStation().transform.parent = _stations.transform;
				
				MessyStationCheck(station, messy);
				DoUpgradeThings(station,xpos,ypos,minLevel);
			}
	  	}
	}

	void LoadLevelStation()
	{
		_stationList.Clear();
		_seatStation.Clear();
		
		LoadDefaultStations();
		LoadAllBuyedStations();		
		
		//Ordinare la stationList in ordine crescente secondo _Ystart
		List<int> layerIndex = new List<int>();
		// Sorts Ys in ascending order and permutes layerIndex alongside, so layerIndex[q] becomes
		// the list index of the station with the q-th smallest Y. Example: Ys [3,1,2] ends as
		// [1,2,3], with layerIndex [1,2,0].
		int i;
		for (i = 0; i < Ys.Count; i++)
		{
			layerIndex.Add(i);
		}
		for (int j = 0; j < Ys.Count; j++)
		{
			for (int k = 0; k < Ys.Count; k++)
			{
				if (Ys[j] < Ys[k])
				{
					float tmp = Ys[j];
					Ys[j] = Ys[k];
					Ys[k] = tmp;
					int ttmp = layerIndex[j];
					layerIndex[j] = layerIndex[k];
					layerIndex[k] = ttmp;
				}
			}
		}

		// Level text and upgrade actions are applied to every station before z layers are
		// assigned.
		ProcessCallBackUpgrades();

		for(int q = 0;q<_stationList.Count;q++)
		{
			// Stations with a smaller Y get lower z layers, and _layerNumber ends one past the
			// last layer used; starting at 10 with 5 stations, it ends at 15.
			_stationList[layerIndex[q]].SetZPosition(_layerNumber);
			_layerNumber = _layerNumber + 1;
			
			// When the station at list position q is a seat and the stretcher layer still holds
			// its initial 1, the stretcher layer is set 0.1 under the just-incremented counter
			// (for example 12.9 once the counter reaches 13); later seats leave it unchanged.
			if((_stationList[q].IsSeat() && (_StretcherLayer == 1)))
			{
				_StretcherLayer = _layerNumber-0.1f;
			}
		}		

		// IDs follow list order, not depth order, so GetStationFromID(id) is a direct list index.
		int id = 0;
		foreach(Station st in _stationList)
		{
			st._stationID = id;
			id++;
		}

		LoadAnvils();
		
		if(Singleton.GetInstance()._Interior)
		Singleton.GetInstance()._map.CreateBulbs(_stations);
		
	}

	/// <summary>
	/// Builds one anvil per seat station, only on interior levels outside upgrade mode; each anvil
	/// gets its creation index 0, 1, 2 and so on. The list is cleared first, so repeated calls
	/// don't stack anvils.
	/// </summary>
	public void LoadAnvils()
	{
		_anvils.Clear();
		
		if(!Singleton.GetInstance()._Interior || _upgrade)
		{
			return;
		}
		
		for (int k = 0; k < _seatStation.Count; k++)
		{
			Anvil anvil = new Anvil(_anvils.Count);
			_anvils.Add(anvil);
		}
	}
	
	/// <summary>
	/// Only a min-0 entry outside upgrade mode can be refused, and only when the buyable manager
	/// reports it unavailable for that per-type index; every other entry is created.
	/// </summary>
	public bool CreateStation(int min, string name, int idx)
	{
		bool ret = true;
		if( min == 0 && _upgrade == false && Singleton.GetInstance()._buyableManager.GetStationAvailable(name,idx) == false)
		{
			ret = false;
		}
		return ret;
	}
	
	public void DoUpgradeThings(Station st, int x, int y, int min)
	{
		if(_upgrade)
		{
			// The post-decrement passes the current layer and the next line restores it, so the
			// indicator uses _layerNumber without changing it; the indicator is placed at -20 in x
			// and -70 in y from the XML position.
			st.CreateUpgradeIndicator((float)(x-20), (float)(y-70), _layerNumber--);
			_layerNumber++;
			if((int)st._stationLevel >= st._maxUpgrade)
			{
				st._upgradeIndicator.SetVisible(false);
			}			
		}
		else
		{
			st.CreateParticles();
			st.AddScalingOnStations();
		}
		
		// In upgrade mode an unavailable min-0 station is still built but marked buyable; the hit
		// and hover tests rely on that flag to offer it for purchase.
		if( min == 0 && _upgrade == true && Singleton.GetInstance()._buyableManager.GetStationAvailable(st.GetStationName(),	st._indexPerType) == false)
		{
			st.SetBuyable();
		}
	}

	/// <summary>
	/// Groups current levels per name in _stationList order, which matches the copy order used when
	/// loading, so each copy's level returns to the same slot. Example: if a name's first copy is
	/// at level 2 and its second at level 0, that name's list is [2,0].
	/// </summary>
	public void ProcessSavingUpgrades()
	{
		Dictionary<string,List<int>> updateValues = new Dictionary<string, List<int>>();
		
		foreach(Station st in _stationList)
		{
			string name = st.GetStationName();
			if(updateValues. ContainsKey(name))
			{
				updateValues[name].Add(((int)st._stationLevel));
			}
			else
			{
				updateValues[name] = new List<int>();
				updateValues[name].Add(((int)st._stationLevel));
			}
		}
		
		foreach(string key in updateValues.Keys)
		{
			Singleton.GetInstance()._upgradeManager.UpdateUpgradeDetails(key, updateValues[key]);
		}
		
		// Achievements are checked only after all levels are written.
		Singleton.GetInstance()._upgradeManager.CheckUpgradeAchievements(_stationList);
	}
	
	void ProcessCallBackUpgrades()
	{
		foreach(Station st in _stationList)
		{
			st._upgradeLevel.SetText(((int)st._stationLevel).ToString(), Color.black);
			st.SetActionsUpgrade();
		}		
	}
	
	/// <summary>
	/// Reads StWaypoint children into the station's waypoint IDs, so _stationLevel must already be
	/// set, as both loaders do. In WHACK scenes, a level-three station that is neither seat nor
	/// casket pushes each waypoint 20 units horizontally away from its XML x. With x at 300, a
	/// waypoint at 350 moves to 370 and one at 250 moves to 230.
	/// </summary>
	void ProcessChildNodes(XmlNode node, Station st, float posX)
	{
		if(node.HasChildNodes)
		{
			for(int i =0; i< node.ChildNodes.Count; i++)
			{
				 if( node.ChildNodes[i].Name == "StWaypoint")
				 {
					XmlAttributeCollection attributes = node.ChildNodes[i].Attributes;
					int idWaypoint = int.Parse(attributes.GetNamedItem("id").Value);
					st._waypointIdList.Add(idWaypoint);
					
					//Applico l'offset ai waypoint
					if(Singleton.GetInstance()._sceneType == sceneType.WHACK)
					{
						if(st._stationLevel == (UpgradeLevel.THIRD))
						{
							if(!st.IsSeat())
							{
								if(!st.IsCasket())
								{
									Vector2 tmpWayPoint = Singleton.GetInstance()._map.GetPositionFromID(idWaypoint);							
									
									float increaseX = ((tmpWayPoint.x > posX) ? 1 : -1) * 20;						
									
									Singleton.GetInstance()._map.OffsetWaypoint(idWaypoint, increaseX, 0);
								}
							}
						}
					}
				 }
			}
		}
	}
	
	/// <summary>
	/// Acts only in upgrade mode. The upgrade hit test decides the returned input lock, while the
	/// buyable hit test may also open the upgrade window without affecting the return value.
	/// </summary>
	public bool MouseDown(float x, float y)
	{	
		bool lockInput = false;
		
		if(_upgrade)
		{
			lockInput = StationUpgradeHitTest(x,y);
			StationBuyableHitTest(x,y);
		}
		
		return lockInput;
	}
	
	/// <summary>
	/// Always returns false.
	/// </summary>
	public bool MouseUp(float x, float y)
	{
		bool lockInput = false;

		return lockInput;
	}

	/// <summary>
	/// The hover text refreshes only in upgrade mode; otherwise _hoveredString keeps its last
	/// value.
	/// </summary>
	public void MouseMove(float x, float y)
	{
		if(_upgrade)
		{
			_hoveredString = StationUpgradeHoverTest(x,y);
		}
	}
	
	/// <summary>
	/// Turns scaling on only for unoccupied stations of the given type, and only when scaledown is
	/// false; every other station, and every station when scaledown is true, gets scaling turned
	/// off.
	/// </summary>
	public void ApplyScalingOnStations(bool scaledown, stationType type = stationType.STATION_DRESS)
	{
		foreach(Station station in _stationList)
		{
			if(station.GetStationType() == type && station._isOccupied == false && scaledown == false)
			{ 
				station._applyScaling = true;
				station.ApplyScaling(true);
			}
			else
			{
				station._applyScaling = false;
				station.ApplyScaling(false);
			}
			
		}
	}

	/// <summary>
	/// Stops at the first buyable station whose indicator or sprite is hit.
	/// </summary>
	public void StationBuyableHitTest(float x, float y)
	{
		foreach(Station st in _stationList)
		{
			if(st._isBuyable == false)
			{
				continue;
			}
			
			if(st._upgradeIndicator.HitTest(x,y) || st.StationHitTest(x,y))
			{
				Singleton.GetInstance()._upgradeWindow.SetupWindow(st);
				break;
			}
		}
	}

	/// <summary>
	/// Skips buyable stations. The first hit ends the search even at max level, and in that case no
	/// window opens and false is returned.
	/// </summary>
	public bool StationUpgradeHitTest(float x, float y)
	{
		bool ret = false;
		foreach(Station st in _stationList)
		{
			if(st._isBuyable == true)
			{
				continue;
			}
				
			if(st._upgradeIndicator.HitTest(x,y) || st.StationHitTest(x,y)) 
			{
				if((int)st._stationLevel < st._maxUpgrade)
				{
					Singleton.GetInstance()._upgradeWindow.SetupWindow(st);
					ret = true;
				}
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// The price from level L to L+1 is prices[L]. Example: at level 1 with prices [100,250,500]
	/// and money 300, 250 is charged, money becomes 50 and the level becomes 2. Too little money
	/// returns false with nothing changed, and a level past the end of the price list makes the
	/// indexer throw.
	/// </summary>
	public bool UpgradeStation(Station st)
	{		
		List<float> prices = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(st.GetStationName());
		
		bool upgradable = prices[(int)st._stationLevel] <= ProfileManager.GetInstance().GetActiveProfile().money;
		if(upgradable == false)
		{
			return false;
		}
		
		ProfileManager.GetInstance().GetActiveProfile().money -= prices[(int)st._stationLevel];
		
		int tmpLevel = (int) st._stationLevel;
        ++tmpLevel;
        st._stationLevel = (UpgradeLevel) tmpLevel;

		st._upgradeLevel.SetText(((int)st._stationLevel).ToString(), Color.black);

		
		// When the new level has a callback entry, the previous upgrade name is kept in the
		// callback list and the lower-cased name for the new level becomes current.
		List<string> callbacks = Singleton.GetInstance()._upgradeManager.GetCallBackFunction(st.GetStationName());
		
		if(callbacks.Count > (int) st._stationLevel && ((int)st._stationLevel >= 0))
		{
			st._callbackFunctionNames.Add(st._upgradeName);
			st._upgradeName = callbacks[(int)st._stationLevel].ToLower();
		}
		
		// Reaching max level clears the recommendation and stops the indicator animation.
		if((int)st._stationLevel >= st._maxUpgrade)
		{
			st._recommended = false;
			st._upgradeIndicator.GetAnimationGroup().SetActiveRecursively(false);
		}
		
		return true;
	}

	/// <summary>
	/// Uses the same affordability rule as UpgradeStation, without paying.
	/// </summary>
	public bool CheckUpgradable(Station st)
	{		
		List<float> prices = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(st.GetStationName());
		
		bool upgradable = prices[(int)st._stationLevel] <= ProfileManager.GetInstance().GetActiveProfile().money;
		
		return upgradable;
	}


	/// <summary>
	/// Resets every station except the hovered one to its current-level texture; texture files are
	/// numbered from 1, so level L uses suffix L+1. It then previews the hovered station's next
	/// level with suffix L+2 if that station is not buyable and is below max. The message, a level
	/// line plus the price at the current level, is built only when the hovered station changes,
	/// and is reused from _selectedStationString while it stays the same.
	/// </summary>
	public string StationUpgradeHoverTest(float x, float y)
	{
		// This overload ignores occupied stations.
		Station st = StationsHitTest(x, y);
		foreach(Station tmp in _stationList)
		{
			if(tmp == st)
			{
				continue;
			}
			for(int j=0;j<tmp.GetStationSprites().Count;j++)
			{
				tmp.SetTextureBuyable(tmp._isBuyable);
				Texture2D tex =  Singleton.GetInstance()._textureManager.GetTexture( tmp._activeImageFilename +((int)tmp._stationLevel +1)+ tmp._fileextensions[j]);
				if (tex != null)
				{
					tmp.GetStationSprites()[j].ChangeTexture(tex);
				}	
				tmp.HardCodeScaling();
			}
		}
		
		string message = string.Empty;
		if (st != null)
		{
			if (st != _selectedStation)
			{
				_selectedStation = st;
				message = st.GetStationName() + " is at level " + ((int)st._stationLevel).ToString();	
				
				if((int)st._stationLevel < st._maxUpgrade)
				{
					//se non sono al livello massimo do' l'anteprima, altrimenti niente
					for( int i =0 ;i < st.GetStationSprites().Count;i++)
					{
						if(st._isBuyable == true)
						{
							break;
						}
						
						Texture2D tex = Singleton.GetInstance()._textureManager.GetTexture( st._activeImageFilename+((int)st._stationLevel +2)+ st._fileextensions[i]);
						if(tex != null)
						{
							st.GetStationSprites()[i].ChangeTexture(tex);
						}
					}					
					
					List<float> prices = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(st.GetStationName());	
					message = message + "\n" + prices[(int)st._stationLevel] + " to upgrade.";
					_selectedStationString = message;
				}
				else
				{
					// At max level there is no message unless the station is buyable.
					message = string.Empty;
				}
				
				// Buyable stations get the purchase text instead, which replaces the upgrade text.
				if(st._isBuyable == true)
				{
					st.SetTextureBuyable(false);
					message =  "Buy extra "+ st.GetStationName() + " for " + Singleton.GetInstance()._buyableManager.GetPriceStation(st.GetStationName());
					_selectedStationString = message;
				}
				
			}
			else
			{
				message = _selectedStationString;
			}
			
			//tooltip
			bool visibility = false;
			// The tooltip shows when either indicator is visible; otherwise the cached selection
			// is cleared so the next hover rebuilds its message.
			if(st._upgradeIndicator != null)
			{
				visibility = st._upgradeIndicator.GetVisibility();
			}
			
			if(!visibility && st._buyIndicator != null)
			{
				visibility = st._buyIndicator.GetVisibility();
			}
			
			if(visibility)
			{
				Singleton.GetInstance()._upgradehover.HoverOnStation(st);	
			}
			else
			{
				_selectedStationString = string.Empty;
				_selectedStation = null;
				Singleton.GetInstance()._upgradehover.NotHoveringStation();
			}
		}
		else
		{
			_selectedStationString = string.Empty;
			_selectedStation = null;
			Singleton.GetInstance()._upgradehover.NotHoveringStation();
		}
		return message;
	}
	
	public Station StationsHitTest(float x, float y)
	{
		return StationsHitTest(x,y, false);
	}

	/// <summary>
	/// Returns the first station in list order whose sprite contains the point, or null. Occupied
	/// stations are skipped unless ignoreZombie is true.
	/// </summary>
	public Station StationsHitTest(float x, float y, bool ignoreZombie)
	{
		Station st = null;
		foreach(Station tmp in _stationList)
		{
			if(tmp._isOccupied && !ignoreZombie)
				continue;
			
			bool hit = tmp.StationHitTest(x,y);
			if(hit)
			{
				st = tmp;
				break;
			}
		}
		return st;
	}
	
	/// <summary>
	/// Each station's sprite rect is shrunk on both sides by 40 - 10×level in x and by 10 in y;
	/// level 0 trims 40 and level 3 trims 10. Returns true when the point lies strictly inside any
	/// shrunk rect.
	/// </summary>
	public bool CollectiblesHitTest(float x, float y)
	{
		foreach(Station st in _stationList)
		{
			Rect spriteRect = st.GetStationSprite().GetPixelInset();
			float xshrink = 40 - ((int)st._stationLevel * 10);
			float yshrink = 10;
			
			if(x > (spriteRect.x + xshrink) &&
				x < (spriteRect.x + spriteRect.width  - xshrink) &&
				y > (spriteRect.y + yshrink) &&
				y < (spriteRect.y + spriteRect.height  - yshrink) )
			{
				return true;
			}
			
		}
		return false;
	}

	/// <summary>
	/// Tests only stations with a visible gem and returns the first hit in list order, or null.
	/// </summary>
	public Station StationGemHitTest(float x, float y)
	{
		Station st = null;
		foreach(Station tmp in _stationList)
		{
			if(tmp._gem == null || tmp._gem.GetVisibility() == false)
				continue;
			
			bool hit = tmp._gem.HitTest(x,y);
			if(hit)
			{
				st = tmp;
				break;
			}
		}
		return st;
	}

	/// <summary>
	/// id is the list index assigned in LoadLevelStation; an out-of-range id gives null.
	/// </summary>
	public Station GetStationFromID(int id)
	{
		if(id < 0 || id >= _stationList.Count)
		{
			return null;
		}
		
		return _stationList[id];
	}

	/// <summary>
	/// With several stations of the type, one is picked uniformly at random, because the integer
	/// Range excludes its upper bound; no match gives null.
	/// </summary>
	public Station GetStation(stationType type)
	{
		List<Station> stations = new List<Station>();
		foreach( Station st in _stationList)
		{
			if(st._type == type)
			{
				stations.Add(st);
			}
		}
		
		if(stations.Count > 0)
		{
			if(stations.Count == 1)
			{
				return stations[0];
			}
			else
			{
				int pos = UnityEngine.Random.Range(0,stations.Count);
				return stations[pos];
			}
		}
		
		return null;
	}

	/// <summary>
	/// If id has a third '_'-separated part (for "a_b_c" it is "c"), that part is matched against
	/// each station's action and the first match in list order is returned. Otherwise a random
	/// station with details is chosen, excluding tonic, seat and grave types, or null if none
	/// qualifies.
	/// </summary>
	public Station GetRandomActivityStation(string id)
	{
		string[] strsplit = id.Split('_');
		
		if(strsplit.Length >= 3)
		{
			string action = strsplit[2];
			foreach(Station st in _stationList)
			{
				if(st.GetStationDetails() != null && st.GetStationDetails()._action == action)
				{
					return st;
				}
			}
		}
		

		List<Station> validStations = new List<Station>();
		foreach(Station st in _stationList)
		{
			if(st.GetStationDetails() != null && 
			   st._type != stationType.STATION_TONIC && 
			   st._type != stationType.STATION_SEAT && 
			   st._type != stationType.STATION_GRAVE)
			{
				validStations.Add(st);
			}
		}
		
		if(validStations.Count == 0)
		{
			return null;
		}
		
		int pos = UnityEngine.Random.Range(0,validStations.Count);
		return validStations[pos];
	}
	
	/// <summary>
	/// Updates every station and returns true if any seat station's Update returned true.
	/// </summary>
	public bool Update()
	{
		bool ret = false;
		bool DoorOpening = false;
		foreach(Station st in _stationList)
		{
			// The state is captured before Update so that a transition during this frame can be
			// detected.
			stationState sstart = st._state;
			if (st.Update() && _seatStation.Contains(st))
			{
				ret = true;
			}
			Customer z = st.GetOccupyingZombie();
			if (sstart == stationState.ENTER && st._state == stationState.SEAT_IDLE)
				// se era nello stato ENTER, ed ha riprodotto l'idle, vuol dire che ha appena terminato il suo enter
			{
				// On the frame a seat finishes entering, it asks for an anvil only if its occupant
				// is still ENTERING; on later frames a flagged station retries AssignAnvilOnSeat
				// on each update.
				if (z != null && z._state == CustomerState.ENTERING)
				{
					st._needsAnvil = true;	
				}
				else
				{
					st._needsAnvil = false;
				}
			}
			else
			{
				if (st._needsAnvil)
				{
					Boolean assigned = AssignAnvilOnSeat(st);
				}
			}
			// _NeedDoorOpen is recomputed every frame: true if at least one station is in ENTER
			// with its door open, false otherwise.
			if (!DoorOpening && st._entityRect._doorOpen && st._state == stationState.ENTER) DoorOpening = true;
		}
		_NeedDoorOpen = DoorOpening;
		// Anvils update after all stations have updated.
		if (_anvils != null)
		{
			foreach (Anvil _anvil in _anvils)
			{
				_anvil.Update();
			}
		}
		return ret;
	}
	
	/// <summary>
	/// An occupant that is neither ENTERING nor IDLE blocks the assignment. An empty seat, or one
	/// whose occupant is in one of those two states, goes to the first IDLE anvil and that anvil's
	/// SetTargetStation result is returned; the result is false when no anvil is idle.
	/// </summary>
	public Boolean AssignAnvilOnSeat(Station seat)
	{
		Customer z = seat.GetOccupyingZombie();
		if (z != null && z._state != CustomerState.ENTERING && z._state != CustomerState.IDLE)
		{
			return false;
		}
		foreach (Anvil _anvil in _anvils)
		{
			if (_anvil._state == HookState.IDLE)
			{
				return _anvil.SetTargetStation(seat);
			}
		}
		return false;
	}
	
	/// <summary>
	/// The sprite defaults to the character depth. Each station whose box overlaps bb sets it to
	/// _zStart if bb's center Y is greater than the station's center Y, else to _zEnd, so the last
	/// overlapping station in list order decides.
	/// </summary>
	public void ProcessLayerOrdering(AnimatedSprite active, Aabb2 bb)
	{
		Vector2 v = bb.GetCenter();
		active.SetZPosition(ConsVariable.CharacterZ);
		
		foreach(Station st in _stationList)
		{
			Aabb2 bb2 = st.GetStationSprite().GetBoundingBox();
			
			if(bb2.IsOverlapping(bb))
			{
				Vector2 v2 = bb2.GetCenter();
				if(v.y > v2.y)
				{
		       		active.SetZPosition(st._zStart);
				}
				else
				{
					active.SetZPosition(st._zEnd);
				}
			}
		}
	}
	
	/// <summary>
	/// Movement is refused only while some SEAT_IDLE seat holds an occupant that is not idle, not
	/// held and not waking up. Empty seats and other states are ignored, and with no seats the
	/// result is true.
	/// </summary>
	public bool AllowStretcherMovement()
	{
		foreach(Station stat in _seatStation)
		{
			if(stat._state != stationState.SEAT_IDLE)
			{
				continue;
			}

			Customer zomb = stat.GetOccupyingZombie();
			if ( zomb == null) 
			{
				continue;
			}
			if(!zomb.IsIdle() && !zomb.IsHeld() && zomb._state != CustomerState.WAKINGUP )
			{
				return false;
			}
		}
		return true;
	}
	
	public int CountMessyStations()
	{
		int messcounter = 0;
		foreach (Station _item in _stationList)
		{
			if (_item._isMessed)
			{
				messcounter++;
			}
		}
		return messcounter;
	}
	
	/// <summary>
	/// The bonus is all-or-nothing: a single messy station drops it to 0.
	/// </summary>
	public int GetCleanStationsBonus()
	{
		int cleanScore = Singleton.GetInstance()._qdsManager._cleanStationBonus;
		
		if(CountMessyStations() > 0)
		{
			cleanScore = 0;
		}
		
		return cleanScore;
	}

	/// <summary>
	/// Hides only the default casket part of casket stations, whereas HideCaskets hides the whole
	/// station.
	/// </summary>
	public void StartStations()
	{
		foreach (Station _item in _stationList)
		{
			if(_item.IsCasket())
			{
				_item.HideDefaultCasket();
			}
		}
	}
	
	public void HideCaskets()
	{
		foreach (Station _item in _stationList)
		{
			if(_item.IsCasket())
			{
				_item.SetVisible(false);
			}
		}	
	}
	
	/// <summary>
	/// Returns true as soon as any seat is in ENTER.
	/// </summary>
	public bool CheckSeatsEntering()
	{
		bool retVal = false;
		foreach(Station _item in _seatStation)
		{
			if (_item._state == stationState.ENTER)
			{
				retVal = true;
				break;
			}
		}
		return retVal;
	}
	
	public void PrintStates()
	{
		Debug.Log("printing station states:");
		foreach(Station _item in _stationList)
		{
			string statetxt = "no zombie";
			if (_item.GetOccupyingZombie() != null)
			{
				statetxt = "zombie number " + _item.GetOccupyingZombie()._zombieId;
			}
			Debug.Log(_item.GetStationName() + " - " + _item._state + " - " + statetxt);
		}
	}

	/// <summary>
	/// Only "when_zombie_did_wake" changes anything: each formalin station's bounding box is passed
	/// for node 1 of that tutorial.
	/// </summary>
	public void SetTutorialHitboxes(string tutorialname)
	{
		switch(tutorialname)
		{
		case "funeraria_level_0":
			break;
		case "when_zombie_did_wake":
			foreach(Station _item in _stationList)
			{
				if (_item._type == stationType.STATION_FORMALIN)
				{
					Singleton.GetInstance()._tutorialManager.ChangeHitBoxOfNode(tutorialname,1,_item.GetStationSprite().GetBoundingBox());
				}
			}		
			break;
		default:
				break;
		}
	}
	
	public List<Station> GetEmptyStations()
	{
		// empty stations: contain sand and are not taken or targeted by scarabs.
		List<Station> retVal = new List<Station>();
		
		foreach (Station _item in _stationList)
		{
			if (_item._graveState != GRAVE_states.WITHSAND) continue;
			if (_item._occupyingScarab != null) continue;
			if (_item._scarabTargeted) continue;
			
			retVal.Add(_item);
		}
		
		return retVal;
	}

	public void PlayNoMessBonus()
	{
		foreach(Station st in _stationList)
		{
			// Caskets are left out of the sparkle.
			if(st._type != stationType.STATION_CASKET)
				st.PlaySparkleAnimation(true);
		}
	}
	
	/// <summary>
	/// Visibility is taken by list position j from the arrange-level details for the current town.
	/// If no details are found, every station keeps its visibility and the count stays 0.
	/// </summary>
	public void SetupArrangeA()
	{
		if(Singleton.GetInstance()._sceneType != sceneType.ARRANGE_A)
			return;
		
		LevelDetails levelDetails = null;
	
		string town = Singleton.GetInstance()._qlsManager._levels[Singleton.GetInstance()._currentTown];
		levelDetails = Singleton.GetInstance()._qlsManager.GetArrangeLevelDetails(town);
		
		_stationsVisible = 0;
		if(levelDetails != null)
		{
			for(int j=0;j<_stationList.Count;j++)
			{
				_stationList[j].SetVisible(levelDetails.GetStationVisible(j));
				if(_stationList[j]._visible)
					_stationsVisible++;
			}
		}
	}
		
	/// <summary>
	/// The seat list is cleared first because it shares the station objects; each station and anvil
	/// is destroyed before the parent object that holds the station groups.
	/// </summary>
	public void DestroyStationManager()
	{
		_seatStation.Clear();
		foreach(Station _item in _stationList)
		{
			if(_item != null)
			{
				_item.DestroyStation();
			}
		}
		
		_stationList.Clear();
		
		foreach(Anvil _anvil in _anvils)
		{
			_anvil.DestroyAnvil();
		}
		
		GameObject.Destroy(_stations);
	}
}
