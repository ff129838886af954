/*
 * One level's results: town and level, score, several counters, a no-mess bonus, power-up use
 * flags, and float start and end times.
 */
using UnityEngine;

public struct LevelScores{
	public int town;
	public int level;
    public int score;
	public int ultraLocaCount;
	public int graveJobCount;
	public int omzCount;
	public bool noMessBonus;
	public int launchedZombies;
	public int escapedZombies;
    public bool usedChamomile;
    public bool usedHolyWater;
    public bool usedHypnoticPill;
    public float timeStarted;
    public float timeEnd;
}
