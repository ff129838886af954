using System;
using UnityEngine;
using System.Collections.Generic;

public class StationDetails
{
    public string _name;
    public activityType _type;
    public float _time;
    public string _action;
    public String _description;
    public int _cost;
    public Vector2 _look;
    public Vector2 _seat;
    public string _sound;
    public List<Vector2> _vectorswaypoints = new List<Vector2>();
    public String _imagefilename;           //the graph that we will use
    public String _messimagefilename;             //image of the messed up middle thinggy
    public int _index;

    /// <summary>
    /// Strings start null, not empty, so readers must expect null until loaded. _index -1 marks a
    /// station with no index set.
    /// </summary>
    public StationDetails()
    {
        _index = -1;
        _name = null;
        _action = null;
        _description = null;
        _type = activityType.NONE;
        _time = 0;
        _cost = 0;
        _look = new Vector2(0, 0);
        _seat = new Vector2(0, 0);
        _sound = null;
        _imagefilename = null;
        _messimagefilename = null;
    }

    // convert the int from the xml into the correct data type
    public void SetType(int ptype)
    {
        // The integer is cast directly with no range check, so unknown values become unnamed
        // activityType values.
        _type = (activityType)ptype;
    }
}
