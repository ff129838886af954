/*
 * Sixteen customer states, numbered 0 to 15 in the order they are listed.
 */
using UnityEngine;

public enum CustomerState
{
    INACTIVE,
    ENTERING,
    IDLE,
    HELD,
    ATCASKET,
    WALKING,
    WALKING_TO_TARGET,
    WAKING_ZOMBIE,
    WAKINGUP,
    LEAVING,
    FINISHED,
    ATGRAVE,
    PROCESSING,
    HIT,
    RUNAWAY,
    WALKING_TO_STATION,
}
