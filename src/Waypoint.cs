/*
 * Holds one node of a waypoint graph: its ID, its position, the IDs of adjacent nodes, a walkable
 * flag, and an optional debug sprite drawn at its position.
 */
using UnityEngine;
using System.Collections.Generic;

public class Waypoint {
	private int _id;
	private Vector2 _position;
	private List<int> _adjacentList;
	public Sprite _waypointSprite;
	public bool _walkable;		// enable further customized walk paths

	public Waypoint(int id, Vector2 pt, List<int> adjacentPoints) {
		_id = id;
		_position = pt;
		// Stored by reference: the caller's list and GetAdjacentList share this object, and
		// Destroy clears it for all of them.
		_adjacentList = adjacentPoints;
		_walkable = true;
	}

	public Vector2 GetPosition() {
		return _position;
	}

	public int GetID() {
		return _id;
	}

	public List<int> GetAdjacentList() {
		return _adjacentList;
	}

	public bool HasAdjacentPoints() {
		return _adjacentList.Count > 0;
	}

	public void SetWaypointSprite(int layerNumber) {
		string name = "wp_"+_id;
		_waypointSprite = new Sprite();
		_waypointSprite.InitSprite(name, "Images/DebugAssets/waypoint");
		_waypointSprite.SetPosition((int)_position.x, (int)_position.y);
		// Uses the same 0.001-per-layer z scale as MoveableEntity shadows.
		_waypointSprite.SetZPosition(layerNumber * 0.001f);
	}

	public Sprite GetSprite() {
		return _waypointSprite;
	}

	public void AddOffset(float x, float y) {
		// Moves only the stored position; an existing sprite stays where it was drawn.
		_position.x += x;
		_position.y += y;
	}

	public void Destroy() {
		if (_waypointSprite != null)
			_waypointSprite.DestroySprite();
		_adjacentList.Clear();
	}
}
