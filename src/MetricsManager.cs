/*
 * Holds the score record for the level in progress. It is zeroed on creation and again after each
 * save to the active profile's player metrics.
 */
using UnityEngine;

class MetricsManager
{
	public LevelScores _activeLevelData;
	
	public MetricsManager()
	{
		_activeLevelData = new LevelScores();
		ResetLevelScores();
	}
	
	public void ResetLevelScores()
	{
		_activeLevelData.town = 0;
		_activeLevelData.level = 0;
		_activeLevelData.score = 0;
		_activeLevelData.ultraLocaCount = 0;
		_activeLevelData.graveJobCount = 0;
		_activeLevelData.omzCount = 0;
		_activeLevelData.noMessBonus = false;
		_activeLevelData.launchedZombies = 0;
		_activeLevelData.escapedZombies = 0;
		_activeLevelData.usedChamomile = false;
		_activeLevelData.usedHolyWater = false;
		_activeLevelData.usedHypnoticPill = false;
		_activeLevelData.timeStarted = 0;
		_activeLevelData.timeEnd = 0;
	}
	
	public void SaveLevelScores()
	{
		// The save happens before the reset. The same LevelScores object is then reused for the
		// next level rather than replaced.
		ProfileManager.GetInstance().GetActiveProfile()._playerMetrics.SaveLevelData(_activeLevelData);
		ResetLevelScores();
	}
	
	public void Clear()
	{
		
	}
}
