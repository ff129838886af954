/*
 * Four upgrade tiers, NORMAL first, with implicit values 0 to 3.
 */
using UnityEngine;

public enum UpgradeLevel
{
    NORMAL,
    FIRST,
    SECOND,
    THIRD
}
