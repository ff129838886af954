/*
 * Moves a scarab sprite between grave-digging stations in two legs: a path to the target station,
 * then a straight run to that station's center. Update advances the MoveableEntity only while
 * moving and mirrors its position onto the sprite, and SetState hides the sprite whenever the
 * scarab is IDLE. The station fields _scarabTargeted and _occupyingScarab are set and cleared here
 * to record which station the scarab is heading for or sitting on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Scarab 
{

	public MoveableEntity 	_entity;
	
	public Station 			_targetStation;
	
	public Sprite 			_scarabSprite;
	public int 	   			_index = -1;
	
	public ScarabState		_state = ScarabState.IDLE;
	
	public GameObject 		_scarabObject = new GameObject();

	public Scarab (int idx, GameObject parent)
	{

		_index = idx;
		// Indices are shown one-based, so index 0 loads the texture named "scarab1".
		string dstr = (_index+1).ToString();
		string name = "scarab" + dstr;
		_scarabObject.name = name;
		_scarabObject.transform.parent = parent.transform;

		_scarabSprite = new Sprite();
		_scarabSprite.InitSprite (name, "Images/LevelDetails/Exterior/gravedigging/"+name);
		_scarabSprite.Set3DWorldPosition(0f,0f,Singleton.GetInstance()._floorLayer +.001f);
		// The sprite starts off-screen just above the floor layer until a path places it.
		_scarabSprite.SetPosition(-100f,-100f);
		
		Rect rect = _scarabSprite.GetRect();
		
		rect.width = (float)_scarabSprite.GetTexture().width;
		rect.height = (float)_scarabSprite.GetTexture().height;
		
		// The entity's rect takes the texture's pixel size so movement matches the drawn sprite.
		_entity = new MoveableEntity (rect, ConsVariable.GraveDigging_ScarabSpeed, 800f,0f);
		

	}
	
	
	public void Update()
	{

		if (_state == ScarabState.MOVING || _state == ScarabState.MOVING_TO_CENTER) {

			bool wasMoving = _entity.CheckMoving();

			_entity.Update();
			
			if(wasMoving && !_entity.CheckMoving() )
			{

				// Arriving from the center leg, or with no target, ends the trip; otherwise the
				// second leg heads straight to the station center and claims the station.
				if(_state == ScarabState.MOVING_TO_CENTER || _targetStation == null){
					SetState(ScarabState.IDLE);
				}else{
					SetState(ScarabState.MOVING_TO_CENTER);
					Vector2 pos =  _targetStation.GetStationSprite().GetBoundingBox().GetCenter();
					// Station centers are flipped against SCREEN_HEIGHT to match the entity's
					// coordinate space; the same flip is used in SetPath and GoToStation.
					pos.y = ConsVariable.SCREEN_HEIGHT - pos.y;
					_entity.GoStraightToPoint(pos.x,pos.y);

					_targetStation._occupyingScarab = this;
				}
			}
			
			Vector2 movepos = _entity.GetPosition();
			
			_scarabSprite.SetPosition(movepos.x, movepos.y, true,true);
			
			
		}
		
	}

	
	public void SetPath(Station startStation, Station targetStation)
	{
		
		SetState (ScarabState.MOVING);
		
		
		Vector2 startpos = startStation.GetStationSprite().GetBoundingBox().GetCenter();
		startpos.y = ConsVariable.SCREEN_HEIGHT - startpos.y;
		
		_entity.SetPosition( startpos.x, startpos.y);
		
		GoToStation (targetStation);

		targetStation._scarabTargeted = true;
		

	}
	


	public void GoToStation(Station st)
	{
		_targetStation = st;

		Vector2 pos = st.GetStationSprite().GetBoundingBox().GetCenter();
		pos.y = ConsVariable.SCREEN_HEIGHT - pos.y;
		_entity.SetPath((int)pos.x, (int)pos.y,true);
	}
	

	public void SetState(ScarabState state)
	{

		_state = state;
		
		if(_state == ScarabState.IDLE)
		{
			_scarabSprite.SetVisible(false);
		}
		else 
		{
			_scarabSprite.SetVisible(true);
		}
	}
	


	public void LeaveStation()
	{

		List<Station> stations = Singleton.GetInstance()._stationManager.GetEmptyStations();
	
			
		// At least two empty stations are needed, one to start from and one to go to.
		if(stations.Count <2)
	   {
		Debug.Log("No More Stations!");
		return;
	   }

		List<int> rnd = Utils.CreateRandomListFromRange(stations.Count-1,2);


		// The current station is released before SetPath, so _targetStation must already be set by
		// an earlier trip.
		_targetStation._occupyingScarab = null;

		_targetStation._scarabTargeted = false;

		SetPath(stations[rnd[0]],stations[rnd[1]]);

	}






}
