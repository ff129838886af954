/*
 * Pairs a waypoint id with an assistant id as one value.
 */
using UnityEngine;

public struct AssistantPoint
{
    public int _waypointId;
    public int _assistantId;

    public AssistantPoint(int wayPt, int asst)
    {
        _waypointId = wayPt;
        _assistantId = asst;
    }
}
