using UnityEngine;

/// <summary>
/// Stretcher point. Tells where in the map the stretchers should be.
/// </summary>
struct StretcherPoint
{
	public int _order;
	public int _waypointId;
	public bool _isOccupied;
	/// <summary>
	/// Stays null until assigned; Reset clears only the station and leaves _isOccupied as it is.
	/// </summary>
	public Station _assignedStation;
	
	/// <summary>
	/// Starts unoccupied with no station assigned.
	/// </summary>
	public StretcherPoint(int order, int waypointId)
	{
		_order = order;
		_waypointId = waypointId;
		_isOccupied = false;
		_assignedStation = null;
	}

	public void Reset()
	{
		_assignedStation = null;
	}
}
