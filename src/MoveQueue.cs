/*
 * Plain record of one queued move: a type code, a variant, a station and a level.
 */
using UnityEngine;

public class MoveQueue 
{
	public int		_type;  // 0 = put back, -1 = generate new.
    public int		_var;
    public int		_station;
    public int		_level;
    
	public MoveQueue(int type, int var, int station, int level)
    {
    	_type = type;
        _var = var;
        _station = station;
        _level = level;
    }
}
