/*
 * Moves a game entity through the scene, either toward one point or along a route of waypoint IDs
 * built by the shared Map. An AnimatedSprite, an AnimatedSprite3D or neither draws it; with
 * neither, only _rect tracks it. Positions are bottom-center points: _positionOffset is added on
 * the way in and removed on the way out. Route methods store waypoint IDs, GoToPathPoint pops the
 * next one into the target, and Move steps toward it at _speed per second, popping the next ID on
 * arrival. An optional shadow follows the entity, and a door flag is kept from its y.
 */
using UnityEngine;
using System.Collections.Generic;

// handles anything that moves within a scene

public class MoveableEntity {
	/// <summary>
	/// The minimum axis difference, in position units, that SetDirection needs before it changes
	/// facing on that axis when ignoreDist is false.
	/// </summary>
	private const float distanceRange = 30f;
	public AnimatedSprite3D _as3D;

	public AnimatedSprite _as;
	private Map _map;
	public float _layerNumber;
	private float _speed;
	public Sprite _shadow;
	public Vector2 _shadowOffset;
	public Vector2 _positionOffset = new Vector2(0,0);
	public bool _isMoving;
	public bool _pauseMovement;
	private float _targetX;
	private float _targetY;
	private Vector2 _target;
	private Rect _rect;
	public eDirection _currentDirection;
	public bool _useWalkable;
	public bool _doorOpen;
	public bool customer;
	public bool _allowLog;
	/// <summary>
	/// The remaining waypoint IDs of the current route; the first one is the next target.
	/// </summary>
	private List<int> _path = new List<int>();
	/// <summary>
	/// Holds two entries: index 0 is the waypoint most recently made the target and index 1 is the
	/// one before it. GoToPathPoint shifts them and needs both entries to exist.
	/// </summary>
	public List<int> _lastWaypointID = new List<int>();
	public bool _allowLayerAdjust = true;

	/// <summary>
	/// These are defaults only: each constructor replaces both with the map's entrance y and
	/// front-door y for UpdateDoorOpen.
	/// </summary>
	private float _entranceY = 100f;
	private float _exitY = 50f;

	public MoveableEntity(AnimatedSprite aspr, float speed, float layerNumber) {
		_layerNumber = layerNumber;
		_map = Singleton.GetInstance()._map;
		_speed = speed;
		_as = aspr;
		_rect = aspr.GetRect();
		// Runs before any shadow exists, so it only places the sprite and seeds the two
		// waypoint-history entries.
		SetInitialPosition();
		_entranceY = Singleton.GetInstance()._map.GetEntrancePosition().y;
		_exitY = Singleton.GetInstance()._map._frontDoor.y;
	}

	public MoveableEntity(AnimatedSprite3D aspr, float speed, float layerNumber) {
		_layerNumber = layerNumber;
		_map = Singleton.GetInstance()._map;
		_speed = speed;
		_as3D = aspr;
		_rect = _as3D.GetRect();
		SetInitialPosition();
		_entranceY = Singleton.GetInstance()._map.GetEntrancePosition().y;
		_exitY = Singleton.GetInstance()._map._frontDoor.y;
	}

	/// <summary>
	/// An entity with no sprite: only _rect tracks it, and it is placed at (x, y) rather than at a
	/// waypoint.
	/// </summary>
	public MoveableEntity(Rect rect, float speed, float x, float y) {
		_rect = rect;
		_speed = speed;

		_map = Singleton.GetInstance()._map;

		SetPosition(x,y);

		_lastWaypointID.Clear();
		_lastWaypointID.Add(-1); // most recent
		_lastWaypointID.Add(-1); // next ... 

		_entranceY = Singleton.GetInstance()._map.GetEntrancePosition().y;
		_exitY = Singleton.GetInstance()._map._frontDoor.y;
	}

	public void SetInitialPosition() {
		int startWaypoint = 0;
		Vector2 startPos = new Vector2(0,0);
		if (_map != null) {
			// Starts at the waypoint nearest (800, 0); with no map it starts at (0, 0).
			startWaypoint = _map.NearestWayPoint(800, 0, false);
			startPos = _map.GetPositionFromID(startWaypoint);
		}
		SetPosition(startPos.x ,startPos.y);
		_useWalkable = true;
		_doorOpen = false;
		_allowLayerAdjust = true;

		_lastWaypointID.Clear();
		_lastWaypointID.Add(-1); // most recent
		_lastWaypointID.Add(-1); // next ... 
	}

	public void CreateShadow(GameObject parent, bool humanShadow = true, float offsetx=-20, float offsety=0, float layer=-1) {
		if (parent == null) return;

		string filepath = "Images/Zombies/shadow";
		if (!humanShadow)
			filepath = "Images/Stations/shadow";
		_shadowOffset = new Vector2(offsetx, offsety);		

		// A negative layer means none was given. The shadow then sits 0.0001 below the scene
		// element manager's layer, on the 0.001-per-layer scale.
		if (layer < 0)
			layer = (Singleton.GetInstance()._sceneElementManager._layerNumber * 0.001f) - 0.0001f;
		_shadow = new Sprite();
		_shadow.InitSprite("shadow", filepath);
		_shadow.Set3DWorldPosition(0,0,layer);
		_shadow.GetGameObject().transform.parent = parent.transform;
	}

	public void CreateAnimalShadow(GameObject parent, float offsetx=-20, float offsety=0, float layer=-1) {
		if (parent == null) return;

		string filepath = "Images/Collectibles/sq_shadow";
		_shadowOffset = new Vector2(offsetx, offsety);		

		if (layer < 0)
			layer = (Singleton.GetInstance()._sceneElementManager._layerNumber * 0.001f) - 0.0001f;
		_shadow = new Sprite();
		_shadow.InitSprite("shadow", filepath);
		_shadow.SetZPosition(layer);
		_shadow.GetGameObject().transform.parent = parent.transform;
	}

	/// <summary>
	/// These set functions assume a MovableEntity is turned off
	/// in the begining.
	/// </summary>
	public void Activate() {
		if (_as != null) {
			_as.GetAnimationGroup().SetActiveRecursively(true);
			_as.DisplayFrame(0);
		}
		if (_as3D != null) {
			_as3D.Activate();
			_as3D.ShowFrame(0);
		}
	}

	/// <summary>
	/// Forwards the offset-adjusted point to the 2D sprite and, if present, to the 3D sprite. The
	/// center flag applies only to the 3D sprite.
	/// </summary>
	public void SetPositionPixelInset(float x, float y, bool center=false) {
		x += _positionOffset.x;
		y += _positionOffset.y;
		_as.SetPosition(x, y, false);
		if (_as3D != null) {
			_as3D.SetPosition(x, y, center);
		}
	}

	/// <summary>
	/// The inverse of GetPosition: (x, y) is the bottom-center point before _positionOffset is
	/// added. Example with no sprite and zero offset: a rect width of 40 and (100, 30) give _rect.x
	/// 80 and _rect.y SCREEN_HEIGHT - 30.
	/// </summary>
	public void SetPosition(float x, float y) {
		x += _positionOffset.x;
		y += _positionOffset.y;
		if (_as != null) {
			_as.SetBottomPosition(x,y);
			if (_shadow != null) {
				// The shadow takes the sprite's x after placement and the given y. Both already
				// include _positionOffset, which SetShadowPos subtracts again.
				SetShadowPos(_as.GetPosition(false).x, y);
			}
			_rect = _as.GetRect();
		}
		else if (_as3D != null) {
			_as3D.SetBottomPosition(x, y);
			if (_shadow != null) {
				// Here x is treated as the 3D sprite's center, so subtracting half its width gives
				// the shadow its left-edge x.
				float xPos = x - _as3D.GetSize().x / 2;
				SetShadowPos(xPos, y);
			}
			_rect = _as3D.GetRect();
		}
		else {
			_rect.y = ConsVariable.SCREEN_HEIGHT - y;
			_rect.x = x - _rect.width / 2;
		}
	}

	public void SetShadowPos(float x, float y) {
		if (_shadow != null) {
			_shadow.SetPosition(x+_shadowOffset.x - _positionOffset.x, y+_shadowOffset.y - _positionOffset.y, false, true);
		}
	}

	public void ChangeSpeed(float speed) {
		_speed = speed;
	}

	public float GetSpeed() {
		return _speed;
	}

	public Vector2 GetPosition() {
		
		if (_as != null) {
			Vector2 pos = _as.GetBottomPosition(true);
			pos.x -= _positionOffset.x;
			pos.y -= _positionOffset.y;
			return pos;
		}
		else if (_as3D != null) {
			Vector2 pos = _as3D.GetBottomPosition(true);
			pos.x -= _positionOffset.x;
			pos.y -= _positionOffset.y;
			return pos;
		}
		// Without a sprite, this undoes the rect-only conversion in SetPosition: y comes from
		// SCREEN_HEIGHT - _rect.y and x from the rect's center.
		float y = ConsVariable.SCREEN_HEIGHT - _rect.y -_positionOffset.y;
		float x = _rect.x - _positionOffset.x + (_rect.width / 2);
		return new Vector2(x,y);
	}

	public void Update() {
		// While _pauseMovement is set, the target and route are kept but no time is applied, so
		// movement resumes from the same point.
		if (_pauseMovement) return;
		float delta = Time.deltaTime;
		Move(delta);
	}

	/// <summary>
	/// Function to set the destination location of object.  Scalling must
	/// be taken care of externally, or else continual scaling will be introduced
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public void SetTarget(float x, float y) {
		_targetX = x;
		_targetY = y;
		_target.x = x;
		_target.y = y;
		// _isMoving must be set before SetDirection, which ignores calls while the entity is
		// stopped.
		_isMoving = true;
		SetDirection(GetPosition().x, GetPosition().y, x, y);
	}

	public void SetPath(int goalX, int goalY, bool needscale=true) {
		Vector2 startPos = GetPosition();
		// call func to create a path
		if (needscale){
			// Goal coordinates are divided by the global scale and truncated to int. Pass
			// needscale false when they are already in map units, as GoToWaypoint does.
			goalX = (int)(goalX/ConsVariable._ScaleX);
			goalY = (int)(goalY/ConsVariable._ScaleY);
		}
		// An empty route leaves the entity where it is, because GoToPathPoint then returns false
		// without setting a target.
		_path = _map.CreateRoute((int)startPos.x,(int)startPos.y,goalX,goalY, _useWalkable);
		GoToPathPoint();
	}

	public void UpdatePath(int goalX, int goalY, bool needscale=true)
	{
		Vector2 startPos = GetPosition();
		if (needscale){
			goalX = (int)(goalX/ConsVariable._ScaleX);
			goalY = (int)(goalY/ConsVariable._ScaleY);
		}
		List<int> routePath = _map.CreateRoute((int)startPos.x, (int)startPos.y, goalX, goalY, _useWalkable);
		if (routePath.Count == 0)
			return;
		// With no route in progress, the new route starts at once.
		if (_path.Count == 0)
		{
			_path = routePath;
			GoToPathPoint();
		}
		else
		{
			// Keeps the current route when its current target is nearer the goal than the new
			// route's first waypoint. Example: a target 10 units from the goal against a first
			// waypoint 20 away gives 100 < 400, so nothing changes.
			float originalDist = Utils.GetSquaredDistance(_target,new Vector2((float)goalX, (float)goalY));
			float routeDist = Utils.GetSquaredDistance(Singleton.GetInstance()._map.GetPositionFromID(routePath[0]), new Vector2((float)goalX, (float)goalY));
			if (originalDist < routeDist)
			{
				return;
			}
			// Replaces the route. A moving entity keeps its current target and takes up the new
			// route on arrival, when Move calls GoToPathPoint.
			_path = routePath;
			// update path if it is waiting at junction ...
			if (!_isMoving)
				GoToPathPoint();
		}

	}

	public void SetPath(int waypointID) {
		Vector2 waypointPos = _map.GetPositionFromID(waypointID);

		Vector2 startPos = GetPosition();
		_path = _map.CreateRoute((int)startPos.x,(int)startPos.y,(int)waypointPos.x,(int)waypointPos.y, _useWalkable);
		GoToPathPoint();
	}

	public void SetRandomPath() {
		Vector2 startPos = GetPosition();
		_path = _map.RandomRoute((int)startPos.x,(int)startPos.y);
		GoToPathPoint();
	}


	public void SetExitPath() {
		Vector2 startPos = GetPosition();
		Vector2 exitPath = _map.GetExitPosition();
		_path = _map.CreateRoute((int)startPos.x,(int)startPos.y,(int)exitPath.x,(int)exitPath.y, _useWalkable);

		GoToPathPoint();
	}

	public void GoStraightToPoint(float x, float y) {
		// Clearing the route makes Move stop at this point instead of going on to an older
		// waypoint.
		_path.Clear();
		SetTarget(x, y);
	}

	public bool GoToPathPoint() {
		if (_path.Count > 0) {
			Vector2 newGoal = _map.GetPositionFromID(_path[0]);

			// save last waypoint id
			_lastWaypointID[1] = _lastWaypointID[0];
			_lastWaypointID[0] = _path[0];

			// The ID is removed before it becomes the target, so _path never contains the current
			// target.
			_path.RemoveAt(0);
			SetTarget(newGoal.x,newGoal.y);
			Vector2 pos = GetPosition();
			// SetTarget has already chosen a facing using the 30-unit threshold. This second call,
			// which picks by the larger axis, overrides it so that a facing is always set for the
			// new waypoint.
			SetDirection(pos.x, pos.y, newGoal.x, newGoal.y, true);
			return true;
		}
		else {
			return false;
		}
	}

	private float displacement;
	private Vector2 currentPos;
	private float distanceLeft;
	private float slope;
	private float movementX;
	private float movementY;

	public void Move(float delta) {
		if (!_isMoving)
			return;
		// The distance to cover this frame. When it reaches or passes the target, the step is cut
		// to the remaining distance and the entity stops exactly there.
		displacement = _speed * delta;
		currentPos = GetPosition();
		distanceLeft = Vector2.Distance(currentPos, _target);

		if (distanceLeft <= displacement) {
			_isMoving = false;
			displacement = distanceLeft;
		}

		if (displacement != 0) {
			// Utils splits the step along the slope between the entity and its target. The sign
			// checks then turn each axis toward _targetX and _targetY; y is subtracted below,
			// which is why its check is reversed.
			slope = Utils.GetSlope(currentPos.x, currentPos.y, _targetX, _targetY);
			movementX = Utils.GetMovementX(displacement, slope);
			if (currentPos.x > _targetX)
				movementX = movementX * -1;
			movementY = Utils.GetMovementY(displacement, movementX);
			if (currentPos.y < _targetY)
				movementY = movementY * -1;

			currentPos.x += movementX;
			currentPos.y -= movementY;

			SetPosition(currentPos.x, currentPos.y);
			if (customer)
				currentPos = GetPosition();
		}
		// The door state is refreshed only on frames where the entity is moving.
		UpdateDoorOpen();
		if(_isMoving == false)
		{	// go to the next area...
			// Arrival chains straight into the next waypoint; with an empty route the entity stays
			// stopped.
			GoToPathPoint();
		}
	}

	public void AdjustLayering() {
		if (!_allowLayerAdjust) return;
		if (_as != null) {
			_as.AdjustLayering();
		}
		if (_as3D != null) {
			_as3D.AdjustLayering();
		}

		if (_shadow != null && _as != null) {
			// Follows _as only; a shadow on an _as3D-only entity keeps its layer.
			_shadow.SetZPosition(_as.GetZPosition() - 0.0001f);
		}
	}

	public void SetDirection(float x1, float y1, float x2, float y2, bool ignoreDist=false) {
		if (!_isMoving) 
			return;
		float distanceX = x2-x1;
		float distanceY = y2-y1;
		// Each axis must differ by more than 30 to count, and the vertical test runs last, so it
		// wins when both pass. Example: dx 50 and dy -40 first set RIGHT, then UP. Under 30 on
		// both axes keeps the old facing.
		if (!ignoreDist) {
			if (Mathf.Abs(distanceX) > distanceRange)
				_currentDirection = distanceX > 0 ? eDirection.RIGHT : eDirection.LEFT;
			if (Mathf.Abs(distanceY) > distanceRange)
				_currentDirection = distanceY > 0 ? eDirection.DOWN : eDirection.UP;
		}
		else {
			// The larger axis decides; equal distances choose vertical.
			if (Mathf.Abs(distanceX) > Mathf.Abs(distanceY)) {
				_currentDirection = distanceX > 0 ? eDirection.RIGHT : eDirection.LEFT;
			}
			else {
				_currentDirection = distanceY > 0 ? eDirection.DOWN : eDirection.UP;
			}
		}
	}

	public eDirection GetDirection() {
		return _currentDirection;
	}

	public AnimatedSprite GetAnimatedSprite() {
		return _as;
	}

	public Rect GetRect() {
		return _rect;
	}

	public bool CheckMoving() {
		return _isMoving;
	}

	public void StopMoving() {
		_isMoving = false;
	}

	public void GoToWaypoint(int id) {
		Vector2 pos = Singleton.GetInstance()._map.GetPositionFromID(id);
		// Map positions are already unscaled, so needscale is false.
		SetPath((int)pos.x, (int)pos.y, false);
	}

	public void PrintPath() {
		string s = "path: ";
		foreach (int id in _path) {
			s+= id.ToString()+", ";
		}
		Debug.Log(s);
	}

	/// <summary>
	/// Updates if the secondary door is open or not based on Y position.
	/// </summary>
	private void UpdateDoorOpen() {
		// Outside interior scenes, or without a map, _doorOpen keeps its last value.
		if (!Singleton.GetInstance()._Interior || Singleton.GetInstance()._map == null)
			return;

		float ypos = GetPosition().y; 

		// True only while y lies strictly between the front-door y and the entrance y. Example:
		// with entrance 100 and exit 50, y 70 sets it, while y 50 or y 100 does not.
		_doorOpen = (_entranceY > ypos && ypos > _exitY);
	}

	public void HideShadow() {
		// Requires a shadow created by CreateShadow or CreateAnimalShadow.
		_shadow.SetVisible(false);
	}

	public void ShowShadow() {
		if (_as != null) {
			Vector2 ps = _as.GetBottomPosition(false);
			SetShadowPos(ps.x, ps.y);
		}

		_shadow.SetVisible(true);
	}

	public bool IsPathEmpty() {
		return _path.Count == 0;
	}

	public void DestroyEntity() {
		// Only the shadow is destroyed here. The animated sprites are released, not destroyed, so
		// their owner must clean them up.
		_map = null;
		_as = null;
		_as3D = null;
		if (_shadow != null) {
			_shadow.DestroySprite();
		}
		_shadow = null;
	}
}
