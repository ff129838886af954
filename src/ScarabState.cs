/*
 * Three scarab states with implicit values 0 to 2.
 */
using UnityEngine;

public enum ScarabState
{
    MOVING,
    MOVING_TO_CENTER,
    IDLE,
}
