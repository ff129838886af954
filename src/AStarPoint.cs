using UnityEngine;

/// <summary>
/// Node record for path finding. Ids of -1 mean no waypoint or no predecessor.
/// </summary>
public class AStarPoint 
{
		public int		_waypointID;
		public int		_prevWaypointID;
		public float	_costDistance	= 0f;	//the distance that this particular node is away from start point
		public float	_goalDistance	= 0f;	//the expected distance that this node is away from the goal point
		/// <summary>
		/// Expected to hold _costDistance + _goalDistance; nothing here computes it.
		/// </summary>
		public float 	_totalCost 	= 0f;	//the combination of the two distances.

		public AStarPoint()
		{
				_waypointID			= -1;
				_prevWaypointID		= -1;
				_costDistance 		= 0f;
				_goalDistance 		= 0f;
				_totalCost			= 0f;
		}

		public AStarPoint(int id)
		{
				_waypointID 		= id;
				_prevWaypointID 	= -1;
				_costDistance 		= 0f;
				_goalDistance 		= 0f;
				_totalCost			= 0f;
		}
}
