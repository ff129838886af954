/*
 * Loads a level's waypoint graph and its markers from XML, finds routes across the graph, and
 * manages a queue of stretcher points with matching light bulbs. SetMap reloads waypoints,
 * stretcher and assistant points, fillers and table points, draws debug sprites, then derives a
 * front-door position from the exit and entrance. CreateRoute snaps both ends to nearby waypoints,
 * runs a best-first search over the adjacency lists using the shared OpenList and ClosedList, and
 * trims the visited chain into a list of waypoint ids. Callers occupy and free stretcher points by
 * index, and Update moves occupants toward index 0 while an adjustment is pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

class Map
{
	private const int SCREEN_WIDTH = 1024;
	private const int SCREEN_HEIGHT = 768;
	/// <summary>
	/// Scales a running sprite counter into a z position, so counter 12 gives z 0.012.
	/// </summary>
	private const float SCREEN_LAYER_MULTIPLIER = 0.001f; 
	
	public string _activeLevel;
	
	private List<Waypoint> _waypointList = new List<Waypoint>();
	
	/// <summary>
	/// Running sprite counter, advanced once per waypoint sprite and once per adjacency marker in
	/// SetPathSprites.
	/// </summary>
	public int _layerNumber;
	/// <summary>
	/// Parent object for the adjacency markers, toggled together with _waypointGroup.
	/// </summary>
	private GameObject _groupdebug;
	private GameObject _waypointGroup;
	private int _exitID;
	private int _entranceID;
	private int _mainStartPointID;
	
	private List<StretcherPoint> _stretcherPointList;
	private List<LightBulb> _bulbList;
	/// <summary>
	/// Set when the stretcher queue must be compacted, and consumed by Update.
	/// </summary>
	private bool _needStretcherAdjustment;
	
	/// <summary>
	/// Stay -1 until a table point names them, and keep their earlier value if a reload finds no
	/// such point.
	/// </summary>
	public int _itemTableID = -1;
	public int _weaponTableID = -1;
	
	private List<AssistantPoint> _assistantPointList;
	
	public Map() 
	{
		_activeLevel = string.Empty;
		_layerNumber = 0;
		_stretcherPointList = new List<StretcherPoint>();
		_assistantPointList = new List<AssistantPoint>();
		
		// These two objects are the parents of every debug sprite and are destroyed in Destroy,
		// after which no further sprites can be attached.
		_groupdebug = new GameObject();
		_waypointGroup = new GameObject();
		_groupdebug.name = "debug";
		_waypointGroup.name = "waypoints";
    }
	
	/// <summary>
	/// Order matters: SetFrontDoorWaypoint reads exit and entrance positions, so it must follow
	/// LoadLevelWaypoints.
	/// </summary>
	public void SetMap(int layerNumber, string activeLevel)
	{
		_activeLevel = activeLevel;
		_layerNumber = layerNumber;
		LoadLevelWaypoints();
		SetPathSprites();
		_needStretcherAdjustment = false;
		SetFrontDoorWaypoint();
	}
	
    public void LoadLevelWaypoints()
	{
		// Waypoints from a previous level are dropped, but their sprites are released only by
		// Destroy.
		_waypointList.Clear();
		// The folder is chosen from the global interior flag, so that flag must be set before a
		// level is loaded.
		string floor = Singleton.GetInstance()._Interior ? "Interior/" : "Exterior/";
        List<XmlNode> waypoints = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "WaypointData", "Waypoint");

        foreach (XmlNode node in waypoints)
		{
            XmlAttributeCollection attbs = node.Attributes;
            // Every waypoint needs id, x, y and walk attributes; a missing one makes GetNamedItem
            // return null and the parse fail.
            int id = int.Parse(attbs.GetNamedItem("id").Value);
            int x = int.Parse(attbs.GetNamedItem("x").Value);
            int y = int.Parse(attbs.GetNamedItem("y").Value);
			bool walkable = bool.Parse(attbs.GetNamedItem("walk").Value);
			
			Vector2 position = new Vector2(x, y);
			List<int> adjacentList = new List<int>();
			
            // Only Adjacent children are read; their ids are neighbour waypoint ids and may point
            // to ids that are never loaded.
            foreach (XmlNode subnode in node)
			{
				if(subnode.Name.Equals("Adjacent"))
				{
					XmlAttributeCollection adjattbs = subnode.Attributes;
					int adjacentTileid = int.Parse(adjattbs.GetNamedItem("id").Value);
					adjacentList.Add(adjacentTileid);
				}
            }
			
			Waypoint img = new Waypoint(id, position, adjacentList);
			img._walkable = walkable;
            _waypointList.Add(img);
        }
		
		List<XmlNode> exitWayPoint = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "ExitData", "ExitPointID");
        // With several exit entries the last id wins, yet every listed exit waypoint gets its
        // horizontal offset.
        foreach (XmlNode node in exitWayPoint)
		{
            XmlAttributeCollection attbs = node.Attributes;
            _exitID = int.Parse(attbs.GetNamedItem("wayPointID").Value);
			Waypoint wayPt = GetWayPoint(_exitID);
			if(Singleton.GetInstance()._Interior)
			{	
				// For towns 3, 5 and 7 inside, and for every exterior level, the exit moves 50
				// units left; other interiors move it 50 units right.
				if(Singleton.GetInstance()._currentTown == 3 || 
					Singleton.GetInstance()._currentTown == 5 ||   
					Singleton.GetInstance()._currentTown == 7 )
				{
					wayPt.AddOffset(-50, 0);
				}
				else
				{
					wayPt.AddOffset(50, 0);	
				}
			}
			else
			{
				wayPt.AddOffset(-50, 0);
			}
        }


        List<XmlNode> entranceWayPoint = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "EntranceData", "EntrancePointID");
        // As with the exit, the last entrance entry decides _entranceID.
        foreach (XmlNode node in entranceWayPoint)
		{
            XmlAttributeCollection attbs = node.Attributes;
            _entranceID = int.Parse(attbs.GetNamedItem("wayPointID").Value);
        }

        List<XmlNode> startWayPoint = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "FunerariaPoints", "BonniePoint");
		Debug.Log(_activeLevel);
        foreach (XmlNode node in startWayPoint)
		{
            XmlAttributeCollection attbs = node.Attributes;
            _mainStartPointID = int.Parse(attbs.GetNamedItem("id").Value);
        }

        // These must follow the waypoint load because they look up waypoints by id and mark
        // stretcher waypoints unwalkable.
        LoadStretcherPoints();
        LoadAssistantPoints();
		
		List<XmlNode> fillerList = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "FillerData", "Filler");
		List<FillerData> fillers = new List<FillerData>();
		
		foreach (XmlNode node in fillerList)
		{
            XmlAttributeCollection attbs = node.Attributes;
            string name = attbs.GetNamedItem("name").Value;
			// Drops the last four characters of the name, so a name shorter than four characters
			// makes Substring throw.
			name = name.Substring(0, name.Length - 4);
            int x = int.Parse(attbs.GetNamedItem("x").Value);
            int y = int.Parse(attbs.GetNamedItem("y").Value); 
            int w = int.Parse(attbs.GetNamedItem("w").Value);
            int h = int.Parse(attbs.GetNamedItem("h").Value);
			
			FillerData data = new FillerData(name, x, y, w, h);
			fillers.Add(data);
        }
		
		List<XmlNode> tableWayPoints = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "TablePoints", "tablePoint");
        foreach (XmlNode node in tableWayPoints)
		{
            XmlAttributeCollection attbs = node.Attributes;
			string name = attbs.GetNamedItem("name").Value;
			int tableId = int.Parse(attbs.GetNamedItem("waypoint").Value);
			// A name containing both words counts as the item table, since "item" is tested first.
			if(name.Contains("item"))
			{
				_itemTableID = tableId;
			}
			else if(name.Contains("weapon"))
			{
				_weaponTableID = tableId;
			}
		}
		
		Singleton.GetInstance()._sceneElementManager.AddFillers(fillers);
		fillers.Clear();
    }
	
	public void LoadStretcherPoints()
	{
		_stretcherPointList.Clear();
		string floor = Singleton.GetInstance()._Interior ? "Interior/" : "Exterior/";
        // Reads every Station element but uses only those whose index attribute is 0.
        List<XmlNode> stations = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "StationData", "Station");
        foreach (XmlNode node in stations)
		{
            XmlAttributeCollection attbs = node.Attributes;
            int index = int.Parse(attbs.GetNamedItem("index").Value);
			
			if(index != 0)
				continue;
			
			if(node.HasChildNodes)
			{
				for(int k = 0 ; k < node.ChildNodes.Count ; k++)
				{
					if(node.ChildNodes[k].Name == "StWaypoint")
					{
						XmlAttributeCollection attbschild = node.ChildNodes[k].Attributes;
						int id = int.Parse(attbschild.GetNamedItem("id").Value);
           
						Waypoint wp = GetWayPoint(id);
						if(wp != null)
						{
							// A stretcher waypoint is made unwalkable even when it becomes no
							// stretcher point, which keeps walkable-only routes from passing
							// through it.
							wp._walkable = false;
							if(wp.HasAdjacentPoints()){
								// The new point's number is the list size at that moment, so
								// numbers run 0, 1, 2 before sorting.
								StretcherPoint stPnt = new StretcherPoint(_stretcherPointList.Count, id);
								_stretcherPointList.Add(stPnt);
							}
						}
					}
				}
			}	
        }
        ArrangeStretcherPoints();
	}
	
	public void LoadAssistantPoints()
	{
		_assistantPointList.Clear();
		
		// Exterior levels have no assistant points, so the list stays empty and every lookup
		// misses.
		if(!Singleton.GetInstance()._Interior)
		{
			return;
		}
		
		string floor = Singleton.GetInstance()._Interior ? "Interior/" : "Exterior/";
        List<XmlNode> assistants = XMLParser.ParseXMLByElementName("Images/LevelDetails/" + floor + "levelData/" + _activeLevel, "AssistantPointData", "AssistantPoint");
        foreach (XmlNode node in assistants)
		{
            XmlAttributeCollection attbs = node.Attributes;
            int waypointid = int.Parse(attbs.GetNamedItem("waypointID").Value);
			int assistantid = int.Parse(attbs.GetNamedItem("queueAsstID").Value);
			
			AssistantPoint assistant = new AssistantPoint(waypointid, assistantid);
			_assistantPointList.Add(assistant);
        }
	}
	
	/// <summary>
	/// Starts from the entrance with its y halfway between exit and entrance, then moves to any
	/// other waypoint whose y lies in [exit y, entrance y) and is nearer the exit. Example: exit y
	/// 100, entrance y 300 gives y 200; a waypoint at y 150 replaces it, then one at 120 replaces
	/// that, so the result is the lowest such waypoint below the midpoint.
	/// </summary>
	public void SetFrontDoorWaypoint()
	{
		Vector2 exitPosition = GetExitPosition();
		Vector2 entrancePosition = GetEntrancePosition();
		_frontDoor = entrancePosition;
		_frontDoor.y = exitPosition.y + (entrancePosition.y - exitPosition.y)/2;
		
		foreach(Waypoint wayPt in _waypointList)
		{
			if(wayPt.GetID() == _exitID || wayPt.GetID() == _entranceID)
			{	
				continue;
			}
			
			float yWayPt = wayPt.GetPosition().y;
			if((entrancePosition.y > yWayPt) && (yWayPt >= exitPosition.y))
			{
				if((_frontDoor.y - exitPosition.y) > (yWayPt - exitPosition.y))
				{
					_frontDoor = wayPt.GetPosition();
				}
			}	
		}
	}
	
    /// <summary>
    /// Linear search returning the first waypoint with that id, or null.
    /// </summary>
    public Waypoint GetWayPoint(int id)
	{
		Waypoint wayPt = null;
		foreach(Waypoint tempWayPt in _waypointList)
		{
			if(tempWayPt.GetID() == id)
			{
				wayPt = tempWayPt;
				break;
			}
		}
		return wayPt;
	}
	
	public void OffsetWaypoint(int id, float x, float y)
	{
		Waypoint wayPt = GetWayPoint(id);
		if(wayPt == null)
		{
			return;
		}
		wayPt.AddOffset(x, y);
	}
	
	public Vector2 _frontDoor = new Vector2(0, 0);
	
	/// <summary>
	/// An unknown id yields (0,0), which cannot be told apart from a real waypoint at the origin.
	/// </summary>
	public Vector2 GetPositionFromID(int id)
	{
		Waypoint wayPt = GetWayPoint(id);	
		Vector2 point = new Vector2(0, 0);
		if( wayPt != null)
		{
			point = wayPt.GetPosition();
		}
		return point;
	}

//------- setting sprites ------------------------------------------    
	public void SetPathSprites()
	{
		// Each waypoint sprite takes the current counter value, and each adjacency marker takes
		// the next one. Example: counter 10 and two neighbours give the waypoint layer 10, markers
		// z 0.011 and 0.012, and a counter of 13 afterwards.
		foreach(Waypoint node in _waypointList)
		{
			List<int> adjacentList = node.GetAdjacentList();
			
			node.SetWaypointSprite(_layerNumber);
			node.GetSprite().GetGameObject().transform.parent = _waypointGroup.transform;
			_layerNumber++;
			
			foreach(int pt in adjacentList)
			{
				Vector2 start = node.GetPosition();
				Vector2 end = GetPositionFromID(pt);
				// The marker sits 35% of the way toward the neighbour, so the pair of markers on a
				// two-way edge shows both directions; an unknown neighbour id lerps toward (0,0).
				Vector2 mid = Vector2.Lerp(start, end, 0.35f);
				Sprite adjacent = new Sprite();
				adjacent.InitSprite("adj_" +node.GetID()+"_"+pt, "Images/DebugAssets/waypoint2", null);
				adjacent.SetPosition((int)mid.x, (int)mid.y, true, true);
				adjacent.SetZPosition(_layerNumber * SCREEN_LAYER_MULTIPLIER);
				_layerNumber++;
				adjacent.GetGameObject().transform.parent = _groupdebug.transform;
			}
		}
	}
	
	public void ToggleWaypointView()
	{
		// Each group flips its own state, so if the two ever differ they stay out of step.
		_groupdebug.SetActiveRecursively( !_groupdebug.active );
		_waypointGroup.SetActiveRecursively( !_waypointGroup.active );
	}
	
	public int NearestWayPoint(Vector2 point, bool walkablecheck = false)
	{
		return NearestWayPoint((int)point.x, (int)point.y, walkablecheck);
	}
	
	/// <summary>
	/// Returns the id of the closest waypoint that has at least one neighbour and, when asked, is
	/// walkable; ties keep the earlier waypoint and -1 means none qualified.
	/// </summary>
	public int NearestWayPoint(int x, int y, bool walkablecheck = false)
	{	
		int id = -1;
		float shorestDist = 9999999.0f;
		Vector2 nearestOffset = new Vector2(x, y);
		
		foreach(Waypoint node in _waypointList)
		{
			float tempDist = Vector2.Distance( nearestOffset, node.GetPosition() );
			if( tempDist < shorestDist && node.GetAdjacentList().Count > 0)
			{
				bool check = true;
				if(walkablecheck)
				{
					check = node._walkable;
				}
					
				if(check)
				{
					shorestDist = tempDist;
					id = node.GetID();
				}
			}
		}
		
		return id;
	}
	
	/// <summary>
	/// Shared by every CreateRoute call and cleared at its start, so only one search can use them
	/// at a time.
	/// </summary>
	private List<AStarPoint> OpenList = new List<AStarPoint>();
	private List<AStarPoint> ClosedList = new List<AStarPoint>();
	
	// compares in the aStar list if the focusPoint wayPoint ID exists and if that costs less than the focusPoint
	// returns true if focusPoint's wayPoint ID does not exist in the list nor less cost
	public bool CheckInAstarList(AStarPoint focusPoint, List<AStarPoint> aStarList)
	{
		bool cost = true;
		foreach(AStarPoint pt in aStarList)
		{
			if( ( focusPoint._waypointID == pt._waypointID  ) && ( pt._costDistance <= focusPoint._costDistance ) )
			{
				cost = false;
				break;
			}
		}		
		return cost;
	}
	
	// out of a aStar list, gets the point with the lowest total cost
	public AStarPoint GetLowestCost(List<AStarPoint> aStarList)
	{
		AStarPoint nextPoint = null;
		float lowestCost = 10000000.0f;
		foreach(AStarPoint cost in aStarList) 
		{
			if( cost._totalCost < lowestCost) 
			{
				nextPoint = cost;
				lowestCost =  cost._totalCost;
			}	
		}
		return nextPoint; 
	}
	
	public List<int> CreateRoute(int startX, int startY, int goalX, int goalY, bool onlyWalkable = true)
	{
		Vector2 start = new Vector2(startX, startY);
		Vector2 goal = new Vector2(goalX, goalY);
		// A non-empty pre-check result, either [-1] or one shared nearest id, ends the search at
		// once.
		List<int> pre = PreCheckRoute(start, goal);
		
		if(pre.Count > 0)
		{
			return pre;
		}
		
		int startID = NearestWayPoint(start, onlyWalkable);
		int goalID = NearestWayPoint(goal, onlyWalkable);
		
		Vector2 startWayPointPos = GetPositionFromID(startID);
		Vector2 goalWayPointPos = GetPositionFromID(goalID);
		
		OpenList.Clear();
		ClosedList.Clear();
		
		// The start node is closed from the outset, so ClosedList[0] always holds startID.
		AStarPoint startNode = new AStarPoint(startID);
			startNode._goalDistance = Vector2.Distance( start, startWayPointPos );
			startNode._totalCost = startNode._goalDistance;
		
		ClosedList.Add(startNode);	
		
		int infiniteLoopCheck = 0;
		int currentPoint = startID;
		float currentCost = Vector2.Distance(start, startWayPointPos);
		// Each pass expands the current waypoint's neighbours into open candidates with travel
		// cost so far plus edge length and a straight-line estimate to the goal waypoint, and then
		// picks the next waypoint to close.
		while( currentPoint != goalID )
		{
			infiniteLoopCheck++;
			float nextCheck = 100000000.0f;
			Waypoint waypt = GetWayPoint(currentPoint);
			
			if(waypt == null)
			{
				Debug.Log("A* SEARCH PROBLEM: NULL focused waypoint");
				break;
			}
			
			List<int> wayPointAdjacentIDList = new List<int>();
			wayPointAdjacentIDList = waypt.GetAdjacentList();
			
			if(onlyWalkable)
			{
				wayPointAdjacentIDList = FilterWalkablePoints(wayPointAdjacentIDList);
			}
			
			// If no neighbour is left, for example when every adjacent point is unwalkable and was
			// filtered out, the next step is taken from the open list.
			int next = wayPointAdjacentIDList.Count > 0 ? wayPointAdjacentIDList[0] : currentPoint;
			bool comeBack = false;
			foreach(int pt in wayPointAdjacentIDList)
			{
				Waypoint waypt1 = GetWayPoint(pt);
				if(waypt1  == null)
				{
					continue;
				}
				
				AStarPoint aStarPt = new AStarPoint(pt);
				aStarPt._prevWaypointID = currentPoint;
				
				// Distances are measured to the goal waypoint, not to the raw goal position.
				float goalDist = Vector2.Distance( waypt1.GetPosition(), goalWayPointPos );
				float costFcurrent = Vector2.Distance(waypt.GetPosition(), waypt1.GetPosition() );
				
				float goalPath = currentCost + costFcurrent + goalDist;
				
				aStarPt._costDistance = currentCost + costFcurrent;
				aStarPt._goalDistance = goalDist;
				aStarPt._totalCost = goalPath;
			
				bool sameExistInOpen = false;
				bool sameExistInClosed = false;
				sameExistInOpen = CheckInAstarList(aStarPt, OpenList);
				sameExistInClosed = CheckInAstarList(aStarPt, ClosedList);
				// comeBack is reset for every neighbour, so after the loop it reflects only the
				// last neighbour handled.
				if(sameExistInOpen && sameExistInClosed)
				{
					comeBack = true;
				}
				else
				{
					comeBack = false;
				}
					
				// A candidate is opened only when neither list already holds its id at an equal or
				// lower cost.
				AddToOpen(aStarPt, comeBack);
				
				// next tracks the neighbour with the smallest total, which is used only when
				// comeBack is still true.
				if(goalPath < nextCheck)
				{
					next = waypt1.GetID();
					nextCheck = goalPath;
				}
			}
			
			if(comeBack)
			{
				// Moves the entry for next from open to closed; if no open entry has that id,
				// nothing moves and the cost becomes 0.
				currentCost = GetPointFromOpenToClosed(next);
			}
			else
			{
				// Otherwise the best total anywhere in the open list is closed next, which may
				// jump to a branch away from the current waypoint.
				AStarPoint nextPoint = GetLowestCost(OpenList);
				if(nextPoint != null)
				{
					ClosedList.Add(nextPoint);
					currentCost = nextPoint._costDistance;
					next = nextPoint._waypointID;
					OpenList.Remove(nextPoint);
				}
				else
				{
					Debug.Log("A* SEARCH PROBLEM: Empty Open List");
					Debug.Log("Closed list has size of " + ClosedList.Count);
					break;
				}
			}
			currentPoint = next;
			// More than 500 passes abandon the search and return the short fallback list.
			if(infiniteLoopCheck > 500)
			{
				Debug.Log("A* SEARCH PROBLEM: Algo taking to long");
				Debug.Log("Open list has size of " + OpenList.Count);
				Debug.Log("Closed list has size of " + ClosedList.Count);
				return FailedReturnList(startID);
			}
		}	
			
		// The null-waypoint and empty-open-list breaks also reach this line, so the route then
		// ends at the last closed point instead of the goal.
		List<int> summarizedClosedList = SummarizeClosedList(ClosedList);	
		Vector2 originalStart = new Vector2(startX, startY);
		List<int> result = RemoveUnNeededStart(originalStart, goalWayPointPos, summarizedClosedList);
		return result;
	}
		
	public void DebugAStarList (string header, List<AStarPoint> list)
	{
		foreach(AStarPoint pts in list)
		{
			header += pts._waypointID.ToString() + ", " ;
		}	
		Debug.Log(header);
	}
	
	public void DebugList (string header, List<int> list)
	{
		foreach(int pts in list)
		{
			header += pts.ToString() + ", " ;
		}	
		Debug.Log(header);
	}
	
	/// <summary>
	/// Keeps the order of the input and only ids whose waypoint is walkable.
	/// </summary>
	private List<int> FilterWalkablePoints(List<int> points)
	{
		List<int> result = new List<int>();
		foreach(int id in points)
		{
			if( GetWayPoint(id)._walkable )
				result.Add(id);
		}
		return result;
	}
	
	/// <summary>
	/// Uses NearestWayPoint without the walkable check, so this match can differ from the one
	/// CreateRoute would pick.
	/// </summary>
	private List<int> PreCheckRoute(Vector2 start, Vector2 goal)
	{
		if(_waypointList.Count == 0)
		{
			Debug.Log("A* SEARCH PROBLEM: No Waypoints Loaded");	
			List<int> result = new List<int>();
			result.Add(-1);
			return result;
		}
		
		int debugStart = NearestWayPoint(start);
		int debugGoal = NearestWayPoint(goal);
		
		if(debugStart == debugGoal)
		{
			List<int> result = new List<int>();
			result.Add(debugStart);
			return result;				
		}
		return new List<int> ();
	}
	
	/// <summary>
	/// The flag decides whether the point is added; when false the candidate is simply dropped.
	/// </summary>
	private void AddToOpen(AStarPoint aStarPt, bool newPoint)
	{
		if(newPoint)
		{
			OpenList.Add(aStarPt);
		}
	}
	
	/// <summary>
	/// Because ClosedList[0] is the start node, this returns startID twice.
	/// </summary>
	private List<int> FailedReturnList(int startID)
	{
		List<int> result = new List<int>();
		result.Add(startID);
		if(ClosedList.Count > 0)
		{
			result.Add(ClosedList[0]._waypointID);
		}
		return result;
	}
	
	private float GetPointFromOpenToClosed(int nextID)
	{
		float currentCost = 0;
		foreach(AStarPoint pt in OpenList)
		{
			if(pt._waypointID == nextID)
			{
				ClosedList.Add(pt);
				currentCost = pt._costDistance;
				OpenList.Remove(pt);
				break;
			}
		}
		return currentCost;
	}
	
	/// <summary>
	/// Walks back from the last closed point, keeping each entry that is the previous waypoint of
	/// the last one kept, and always keeping the first and last entries; the result is then
	/// reversed. Example: closed A, B(prev A), C(prev A), D(prev C) gives D, C, A and finally A, C,
	/// D.
	/// </summary>
	private List<int> SummarizeClosedList(List<AStarPoint> ClosedList)
	{
		List<int> result = new List<int>();
		
		AStarPoint whichWayPoint = ClosedList[ClosedList.Count - 1];
		for(int i = ClosedList.Count - 1; i >= 0; i--)
		{
			bool include = (i == 0) || (i == ClosedList.Count - 1);
			if(!include)
			{
				if(whichWayPoint._prevWaypointID == ClosedList[i]._waypointID)
				{
					include = true;
					whichWayPoint = ClosedList[i];
				}
			}
				
			if(include)
			{
				result.Add( ClosedList[i]._waypointID );
			}
		}
		
		List<int> final = new List<int>();
		// Reverses result into start-to-end order.
		int size = result.Count - 1;
		for(int i = 0; i< result.Count; i++)
		{
			final.Add(result[size - i]);
		}
			
		return final;
	}
	
	public int GetExitID()
	{
		return _exitID;
	}
	public Vector2 GetExitPosition()
	{
		return GetPositionFromID(_exitID);
	}
	
	public int GetEntranceID()
	{
		return _entranceID;
	}
	
	public Vector2 GetEntrancePosition()
	{
		return GetPositionFromID(_entranceID);
	}
	
	public int GetStartPointID()
	{
		return _mainStartPointID;
	}
	
	public Vector2 GetStartPosition()
	{
		return GetPositionFromID(_mainStartPointID);
	}
	
	public int GetScreenHeight()
	{
		return SCREEN_HEIGHT;
	}
	
	public int GetScreenWidth()
	{
		return SCREEN_WIDTH;
	}
	
//Stretcher management-------------------------------------------------
	public void ArrangeStretcherPoints()
	{
		// Sorts by horizontal distance from the entrance, farthest first; a swap happens only when
		// the earlier point is nearer, so ties keep their order. Example: entrance x 500 and
		// points at x 100, 450, 900 give 100, 900, 450.
		Vector2 funeraria = GetEntrancePosition();
		for(int i = 0 ; i < _stretcherPointList.Count ; i++)
		{
			for(int j = i + 1 ; j < _stretcherPointList.Count ; j++)
			{
				float disti = Mathf.Abs(funeraria.x - GetPositionFromID(_stretcherPointList[i]._waypointId).x);
				float distj = Mathf.Abs(funeraria.x - GetPositionFromID(_stretcherPointList[j]._waypointId).x);
				if(disti < distj)
				{
					StretcherPoint st = _stretcherPointList[j];
					_stretcherPointList[j] = _stretcherPointList[i];
					_stretcherPointList[i] = st;
					continue;
				}
			}
		}
		
		// Each element is read, given its sorted index as _order, and stored back into the list.
		for(int i = 0 ; i < _stretcherPointList.Count ; i++)
		{
			StretcherPoint st = _stretcherPointList[i];
			st._order = i;
			_stretcherPointList[i] = st;
		}
	}
	
	/// <summary>
	/// Returns the first free index only if every later point is also free, else -1. Example:
	/// occupancy [taken, free, free] gives 1, [taken, free, taken] gives -1, and an empty or full
	/// list gives -1.
	/// </summary>
	public int GetAvailableStretcherPoint()
	{
		int idPoint = -1;
		
		for(int i = 0 ; i < _stretcherPointList.Count ; i ++)
		{
			StretcherPoint st = _stretcherPointList[i];
			if(st._isOccupied == true)
			{
				continue;
			}
			idPoint = i;
			break;
		}
		
		for(int i = idPoint+1 ; i < _stretcherPointList.Count ; i ++)
		{
			if(_stretcherPointList[i]._isOccupied)
				idPoint = -1;
		}
		
		return idPoint;
	}
	
	public Vector2 GetStretcherPointPosition(int index)
	{
		if(index < 0 || index >= _stretcherPointList.Count)
		{
			// An out-of-range index gives (0, -150) instead of throwing.
			return new Vector2(0, -150);
		}
		return GetPositionFromID(_stretcherPointList[index]._waypointId);
	}
	
	public void OccupyStretcherPoint(int index, Station st)
	{
		if(index < 0 || index >= _stretcherPointList.Count)
		{
			return;
		}
		
		if(st == null)
		{
			return;
		}
		
		// A station holds at most one point: any point it already held is freed without compacting
		// the queue, and the flag set below compacts it on the next Update.
		for(int i = 0 ; i < _stretcherPointList.Count ; i++)
		{
			if(_stretcherPointList[i]._assignedStation == st)
			{
				FreeStretcherPoint(i, false);
			}
		}
		
		StretcherPoint stretcherPoint = _stretcherPointList[index];
		stretcherPoint._isOccupied = true;
		stretcherPoint._assignedStation = st;
		_stretcherPointList[index] = stretcherPoint;
		_needStretcherAdjustment = true;
	}
	
	public void FreeStretcherPoint(int index, bool needUpdate = true)
	{
		if(index < 0 || index >= _stretcherPointList.Count)
		{
			return;
		}
		
		StretcherPoint stretcherPoint = _stretcherPointList[index];
		stretcherPoint._isOccupied = false;
		// Requires CreateBulbs to have run, since _bulbList is read here; bulbs share indices with
		// stretcher points.
		if(index >= 0 && index < _bulbList.Count)
		{
			_bulbList[index].SwitchOff();
		}
		stretcherPoint._assignedStation = null;
		_stretcherPointList[index] = stretcherPoint;
		
		if(needUpdate)
		{
			UpdateStretcherQueue();
		}
	}
	
	public void SwitchOffBulb(int index)
	{
		if(index >= 0 && index < _bulbList.Count)
		{
			_bulbList[index].SwitchOff();
		}
	}
	
	public void UpdateStretcherQueue()
	{
		// When the station manager forbids movement, compaction waits for a later Update.
		if(!Singleton.GetInstance()._stationManager.AllowStretcherMovement())
		{
			_needStretcherAdjustment = true;
			return;
		}
		
		// Moves the occupant of point i down to i-1 whenever i-1 is free and point i is occupied
		// or still has a station. Example: [free, held by S] frees point 1 and tells S to target
		// point 0.
		for(int i = 1 ; i < _stretcherPointList.Count ; i++)
		{
			StretcherPoint st = _stretcherPointList[i-1];
			if(st._isOccupied)
			{
				continue;
			}
			StretcherPoint next = _stretcherPointList[i];
			if(next._isOccupied == false)
			{
				StretcherPoint fut = _stretcherPointList[i];
				if(fut._assignedStation == null)
				{
					continue;
				}
			}
			
			Station stAssigned = _stretcherPointList[i]._assignedStation;
			// With its default argument this call runs UpdateStretcherQueue again before the
			// station is retargeted.
			FreeStretcherPoint(i);
			stAssigned.SetNewStretcherTarget(i-1);
		}
		
		_needStretcherAdjustment = false;
	}
	
	public void Update()
	{
		if(_needStretcherAdjustment)
		{
			UpdateStretcherQueue();
		}
	}
	
	public List<int> RandomRoute(int currentX, int currentY)
	{
		// The float overload of Random.Range is used, so the ranges include both ends.
		float initialx = UnityEngine.Random.Range(400, 700);
		float initialy = UnityEngine.Random.Range(400, 600);
		
		// 512 and 384 are half of SCREEN_WIDTH and SCREEN_HEIGHT; the values are used as absolute
		// target coordinates, not as offsets from the current position.
		if(currentX > 512)
		{
			initialx *= -1.0f;
		}
		
		if(currentY > 384)
		{
			initialy *= -1.0f;
		}
		
		int stretcherYPosition = 200;
		// Only the first stretcher point's y is read; with no points the floor stays at 200.
		foreach(StretcherPoint st in _stretcherPointList)
		{
			stretcherYPosition = (int)GetPositionFromID(st._waypointId).y;
			break;
		}
		
		if(initialy < stretcherYPosition)
		{
			initialy = stretcherYPosition + 50;
		}
		
		// Any negated x falls below 100 and becomes 100. Example: currentX 600 and a roll of 550
		// gives -550, then 100.
		if(initialx < 100)
		{
			initialx = 100;
		}
		
		return CreateRoute(currentX, currentY, (int)initialx, (int)initialy);
	}
	
	public bool HasAssistantPoint(int assistantId)
	{
		foreach(AssistantPoint ptAssistant in _assistantPointList)
		{
			if(ptAssistant._assistantId == assistantId)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// With several matches the last one wins; with none the result is (0,0).
	/// </summary>
	public Vector2 GetAssistantPosition(int assistantId)
	{
		Vector2 assPosition = new Vector2();
		foreach(AssistantPoint ptAssistant in _assistantPointList)
		{
			if(ptAssistant._assistantId == assistantId)
			{
				assPosition = GetPositionFromID(ptAssistant._waypointId);
			}
		}
		return assPosition;
	}
	
	/// <summary>
	/// Returns the first match, or -1 when the id has no assistant point.
	/// </summary>
	public int GetAssistantWaypoint(int assistantId)
	{
		foreach(AssistantPoint ptAssistant in _assistantPointList)
		{
			if(ptAssistant._assistantId == assistantId)
			{
				return ptAssistant._waypointId;
			}
		}
		return -1;
	}
	
	public bool IsWayPointUsable(Waypoint wayPt)
	{
		if(wayPt == null)
			return false;
		
		if(!wayPt.HasAdjacentPoints())
			return false;
		
		return true;
	}
	
	public bool IsWayPointUsable(int wayPtID)
	{
		return IsWayPointUsable( GetWayPoint( wayPtID ) );
	}
	
	/// <summary>
	/// A position is walkable only when its y is at least the entrance y and strictly above the
	/// exit y.
	/// </summary>
	public bool CheckWalkablePosition(Vector2 target)
	{
		return (target.y >= GetEntrancePosition().y) && (target.y > GetExitPosition().y);
	}
	
	/// <summary>
	/// Drops the first waypoint when the real start is nearer the second waypoint than the first
	/// one is, then collapses loops. Example: waypoint 5 at (0,0), 9 at (100,0) and start (60,0)
	/// give 40 &lt; 100, so 5 is removed.
	/// </summary>
	public List<int> RemoveUnNeededStart(Vector2 start, Vector2 goal, List<int> closedList)
	{
		// This is the caller's list itself, so RemoveAt changes the list that was passed in.
		List<int> original = closedList;
		if(closedList.Count >= 2)
		{
			Vector2 initial = GetPositionFromID(closedList[0]);
			Vector2 final = GetPositionFromID(closedList[1]);
			float distanceInitialFinal = Vector2.Distance(initial, final);
			float distanceStartFinal = Vector2.Distance(start, final);
			
			if(distanceStartFinal < distanceInitialFinal)
			{
				original.RemoveAt(0);
			}
		}
		
		List<int> result = new List<int>();
		for(int i = 0 ; i < original.Count ; i++)
		{
			int id = original[i];
			// When a later entry repeats the id, i jumps to its last repeat, cutting out the loop
			// between. Example: 1, 2, 3, 2, 4 becomes 1, 2, 4.
			for(int j = i + 1 ; j < original.Count ; j++)
			{
				int forw = original[j];
				if(id == forw)
				{
					i = j;
				}
			}
			result.Add(original[i]);
		}
		
		return result;
	}
	
	public void DebugStretcherPoints()
	{
		for(int i = 0 ; i < _stretcherPointList.Count ; i++)
		{
			string msg = string.Empty;
			StretcherPoint st = _stretcherPointList[i];
			if(st._isOccupied)
			{
				Debug.Log("stretcher " + i + " is occupied" + msg );
				msg = "STRETCHER PT " + i + " OCCUPIED";
				Station station = _stretcherPointList[i]._assignedStation;
				if(station != null)
				{	
					msg += "  ===> station " + station._stationID.ToString() + " has state: " + station._state.ToString();
					if(station.GetOccupyingZombie() != null)
					{
						msg += " ===> zombie " + station.GetOccupyingZombie()._zombieId + " has state: " + station.GetOccupyingZombie()._state.ToString();
					}
					if(station._entityRect.CheckMoving())
					{
						msg += ", is MOVING, NO ZOMBIE";
					}
				}
			}
			else
			{
				msg = "STRETCHER PT " + i + " EMPTY";
			}
			Debug.Log(i + " " + msg);
		}
	}
	
	public void CreateBulbs(GameObject parent)
	{
		float layer = Singleton.GetInstance()._floorLayer;
		_bulbList = new List<LightBulb>();
		// One bulb per stretcher point, placed 20 left and 10 below it, so this must run after the
		// points are loaded and sorted to keep indices aligned.
		for(int i = 0 ; i < _stretcherPointList.Count ; i++)
		{
			StretcherPoint stretcher = _stretcherPointList[i];
			Vector2 pos = GetPositionFromID(stretcher._waypointId);
			LightBulb bulb = new LightBulb(layer, pos.x - 20, pos.y - 10, parent);
			_bulbList.Add(bulb);
		}
	}
	
	public void LightOn(Station st)
	{
		if(st == null)
		{
			return;
		}
		
		for(int i = 0 ; i < _stretcherPointList.Count ; i++)
		{
			// Lights the bulb of every point assigned to the station, skipping indices without a
			// bulb.
			if(_stretcherPointList[i]._assignedStation == st && i < _bulbList.Count)
			{
				_bulbList[i].SwitchOn();
			}
		}
	}
	
	public void Destroy()
	{
		foreach(StretcherPoint stPt in _stretcherPointList)
		{
			stPt.Reset();
		}
		_stretcherPointList.Clear();
		
		OpenList.Clear();
		ClosedList.Clear();
		
		if(_waypointList != null)
		{
			foreach(Waypoint wayPt in _waypointList)
			{
				wayPt.Destroy();
			}
			_waypointList.Clear();
		}
		
		if(_bulbList != null)
		{
			foreach(LightBulb bulb in _bulbList)
			{
				bulb.DestroySprite();
			}
			_bulbList.Clear();
		}
		
		// After this the Map cannot draw sprites again, since both parent groups are gone.
		GameObject.Destroy(_waypointGroup);
		GameObject.Destroy(_groupdebug);
	}
}
