/*
 * Lists the states an assistant can be in, from entering to leaving.
 */
using UnityEngine;

public enum AssistantState
{
    INACTIVE,
    ENTERING,
    RANDOM_WALK,
    LEAVING,
    WHACKED,
    WHACKED_LEAVING,
    WAITING_START,
    IDLE,
    PROCESSING,
    WALKING,
    TASK_STANDBY
}
