/*
 * WaitType starts at 0, but ZombieAwakeType starts at 1, so default(ZombieAwakeType) matches no
 * named value.
 */
using UnityEngine;

public enum WaitType
{
    NONE = 0,
    PROCESSING = 1,
    MINIGAME = 2,
}

public enum ZombieAwakeType
{
    AWAKE_ESCAPE = 1,
    AWAKE_ATTACK = 2,
    AWAKE_AFFECTZOMBIES = 3,
}
