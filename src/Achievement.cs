/*
 * Declares the modes an achievement can be counted by, and a struct that holds one achievement's
 * name, value, item, count mode and count.
 */
using UnityEngine;

public enum AchievementCountType
{
    NONE,
    VALUE,
    TOWN_MAX,
    STATION_TYPES,
    ZOMBIE_TYPES,
    WEAPON_TYPE,
    EQUIPMENT_TYPE,
    GRAVEYARD_GAMES,
    LEVEL_EXPERT,
    LEVEL_PERFECT,
    MONEY_100K,
}

public struct AchievementDetails
{
	public string name;
    public int value;
    public string item;
    public AchievementCountType countType;
    public int count;
}
