/*
 * Keeps per-player gameplay statistics in memory and persists them through the PlayerMetrics
 * singleton, under keys that start with the player name and a pipe. The constructor loads total
 * play time and the completed-level list, then reads stored stat strings for each completed level.
 * SaveLevelData records one level attempt by appending each stat to a pipe-joined string for that
 * level. SaveData writes play time, settings, the level list and every level's stats, then calls
 * WriteToFile.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProfileMetrics {
    public string _playername;
	private float _playTime = 0;
	/// <summary>
	/// Holds the Time.realtimeSinceStartup value from the last save; it starts at 0, so the first
	/// save counts all real time since the application started.
	/// </summary>
	private float _timeSinceLastSave = 0;
	
	/// <summary>
	/// Maps each town to its completed level indices, with no duplicates within a town; only these
	/// levels have their stats loaded back.
	/// </summary>
	private Dictionary<int, List<int>> _levelsCompleted = new Dictionary<int, List<int>>();
	
	/// <summary>
	/// Each stat dictionary is keyed by LevelDataID and holds every attempt for that level joined
	/// with "|", e.g. "1200|1500" after two saves of the same level.
	/// </summary>
	private Dictionary<string, string> _score = new Dictionary<string, string>();
	private Dictionary<string, string> _ultraLocaCount = new Dictionary<string, string>();
	private Dictionary<string, string> _graveJobCount = new Dictionary<string, string>();
	private Dictionary<string, string> _omzCount = new Dictionary<string, string>();
	private Dictionary<string, string> _noMessBonus = new Dictionary<string, string>();
	private Dictionary<string, string> _launchedZombies = new Dictionary<string, string>();
	private Dictionary<string, string> _escapedZombies = new Dictionary<string, string>();
	private Dictionary<string, string> _usedChamomile = new Dictionary<string, string>();
	private Dictionary<string, string> _usedHolyWater = new Dictionary<string, string>();
	private Dictionary<string, string> _usedHypnoticPill = new Dictionary<string, string>();
	
	private Dictionary<string, string> _levelPlayTime = new Dictionary<string, string>();
		
	public ProfileMetrics(string name) {
		_playername = name;
		LoadData();
	}
	
	private void AddToLevelCompletedList(int town, int level) {
		List<int> levelList;
		if (_levelsCompleted.ContainsKey(town) == false) {
			levelList = new List<int>();
			_levelsCompleted.Add(town, levelList);
		}
		else {
			levelList = _levelsCompleted[town];
		}
			
		// Completing a level again keeps a single entry in the list.
		if (levelList.Contains(level) == false) {
			levelList.Add(level);
		}
	}
	
	private string LevelDataID(int town, int level) {
		// For example, town 2 and level 3 give "Town_2_Level_3", which is both the dictionary key
		// and the middle part of the storage key.
		return "Town_" + town + "_Level_" + level;
	}
	
	private void AddStringDictionary(string key, string value, Dictionary<string, string> dictionary) {
		if (dictionary.ContainsKey(key) == true) {
			// Appends rather than overwrites, so each saved attempt adds one more pipe-separated
			// value.
			dictionary[key] += "|" + value;
		}
		else {
			dictionary.Add(key, value);
		}
	}
	
	private void AddStringDictionary(string key, bool value, Dictionary<string, string> dictionary) {
		// Booleans are stored as the words "Yes" or "No".
		AddStringDictionary(key, value == true ? "Yes" : "No", dictionary);
	}
	
	private void AddStringDictionary(string key, int value, Dictionary<string, string> dictionary) {
		AddStringDictionary(key, value.ToString(), dictionary);
	}
	
	private void AddStringDictionary(string key, float value, Dictionary<string, string> dictionary) {
		AddStringDictionary(key, value.ToString(), dictionary);
	}
	
	public void LoadData() {		
		// Falls back to 0 when no play time has been stored for this player.
		_playTime = PlayerMetrics.GetInstance().GetFloat(_playername + "|Play Time", 0);
		LoadLevelsCompleted();
		
		LoadLevelScores();
	}
	
	private void LoadLevelsCompleted() {
        PlayerMetrics instance = PlayerMetrics.GetInstance();        
        string levels = instance.GetString(_playername + "|levelscompleted", string.Empty);
		
		// With no stored list, _levelsCompleted stays empty, so LoadLevelScores reads nothing.
		if (levels == string.Empty) {
			return;
		}
		
		// The stored format is "town:level|" repeated, e.g. "1:2|1:3|"; the trailing pipe yields
		// an empty last token, which the length check skips.
		string[] levelTokens = levels.Split('|');
		string[] temp;
		int town;
		int levelIdx;
		
		foreach (string s in levelTokens) {
			temp = s.Split(':');
			
			if (temp.Length != 2) {
				continue;
			}
			
			// int.Parse throws if either part is not an integer.
			town = int.Parse(temp[0]);
			levelIdx = int.Parse(temp[1]);
			AddToLevelCompletedList(town, levelIdx);
		}
	}
	
	private void LoadLevelScores() {
		// Reads only levels already in _levelsCompleted, so LoadData must call LoadLevelsCompleted
		// first.
		foreach (int town in _levelsCompleted.Keys) {
			foreach (int level in _levelsCompleted[town]) {
				string levelTag = LevelDataID(town, level);
				
				LoadDictionary("Score", levelTag, _score);
				LoadDictionary("Ultra Loca Count", levelTag, _ultraLocaCount);
				LoadDictionary("Grave Job Count", levelTag, _graveJobCount);
				LoadDictionary("OMZ Count", levelTag, _omzCount);
				LoadDictionary("No Mess Bonus", levelTag, _noMessBonus);
				LoadDictionary("Launched Zombies", levelTag, _launchedZombies);
				LoadDictionary("Escaped Zombies", levelTag, _escapedZombies);
				LoadDictionary("Used Chamomile", levelTag, _usedChamomile);
				LoadDictionary("Used Holy Water", levelTag, _usedHolyWater);
				LoadDictionary("Used Hypnotic Pill", levelTag, _usedHypnoticPill);
				
				LoadDictionary("Level Play Time", levelTag, _levelPlayTime);
			}
		}
	}
	
	private void LoadDictionary(string suffix, string key, Dictionary<string, string> dictionary) {
		PlayerMetrics instance = PlayerMetrics.GetInstance();
		// Builds keys such as "<player>|Town_2_Level_3|Score", the same pattern SaveDictionary
		// writes.
		string values = instance.GetString(_playername + "|" + key + "|" + suffix, string.Empty);
		if (values == string.Empty) {
			return;
		}
		
		// Replaces rather than appends, because the stored string already contains every earlier
		// attempt.
		if (dictionary.ContainsKey(key)) {
			dictionary[key] = values;
		}
		else {
			dictionary.Add(key, values);
		}
	}
	
	public void SaveLevelData(LevelScores scoreData) {
		// Registers the level so SaveLevelsCompleted lists it and a later load reads its stats.
		AddToLevelCompletedList(scoreData.town, scoreData.level);
		
		string levelTag = LevelDataID(scoreData.town, scoreData.level);
		AddStringDictionary(levelTag, scoreData.score, _score);
		AddStringDictionary(levelTag, scoreData.ultraLocaCount, _ultraLocaCount);
		AddStringDictionary(levelTag, scoreData.graveJobCount, _graveJobCount);
		AddStringDictionary(levelTag, scoreData.omzCount, _omzCount);
		AddStringDictionary(levelTag, scoreData.noMessBonus, _noMessBonus);
		AddStringDictionary(levelTag, scoreData.launchedZombies, _launchedZombies);
		AddStringDictionary(levelTag, scoreData.escapedZombies, _escapedZombies);
		AddStringDictionary(levelTag, scoreData.usedChamomile, _usedChamomile);
		AddStringDictionary(levelTag, scoreData.usedHolyWater, _usedHolyWater);
		AddStringDictionary(levelTag, scoreData.usedHypnoticPill, _usedHypnoticPill);
		// Records the level's duration as end time minus start time.
		AddStringDictionary(levelTag, scoreData.timeEnd - scoreData.timeStarted, _levelPlayTime);
	}
	
	public void SaveData(ProfileData profileData) {
		// Runs first so the accumulated play time is included in this save.
		SavePlayTime();
		
		PlayerMetrics instance = PlayerMetrics.GetInstance();
		instance.SetFloat(_playername + "|Earned Money", profileData.GetEarnedMoney());
		// Spent cash is derived as total earned minus current money, e.g. 500 earned with 120 left
		// gives 380.
		instance.SetFloat(_playername + "|Spent Cash", profileData.GetEarnedMoney() - profileData.money);
		
		string temp = profileData._relaxMode == false ? "Normal" : "Relaxed";
		instance.SetString(_playername + "|Difficulty", temp);
		
		instance.SetFloat(_playername + "|SFX Volume", Singleton.GetInstance()._SFXvolume);
		instance.SetFloat(_playername + "|Music Volume", Singleton.GetInstance()._BGMvolume);
		temp = Singleton.GetInstance()._customcursor == false ? "Off" : "On";
		instance.SetString(_playername + "|Custom Cursor", temp);
		temp = Singleton.GetInstance()._useEffects == false ? "Off" : "On";
		instance.SetString(_playername + "|Effects", temp);
		temp = Singleton.GetInstance()._fullscreen == false ? "Off" : "On";
		instance.SetString(_playername + "|Full Screen", temp);
		
		instance.SetInt(_playername + "|Achievement Collected", Singleton.GetInstance()._achievementManager.GetUnlockedAchievementsCount());
		
		SaveLevelsCompleted();
		
		SaveLevelScores();
		
		PlayerMetrics.GetInstance().WriteToFile();
	}
	
	private void SavePlayTime() {
		// Adds only the real time elapsed since the previous save, so repeated saves do not count
		// the same time twice.
		_playTime += Time.realtimeSinceStartup - _timeSinceLastSave;
		_timeSinceLastSave = Time.realtimeSinceStartup;
		
		PlayerMetrics instance = PlayerMetrics.GetInstance();
		instance.SetFloat(_playername + "|Play Time", _playTime);
	}
	
	private void SaveLevelsCompleted() {
		string levels = string.Empty;
		
		foreach (int town in _levelsCompleted.Keys) {
			foreach (int level in _levelsCompleted[town]) {
				// Every entry ends with a pipe, matching the format LoadLevelsCompleted splits.
				levels += town + ":" + level + "|";
			}
		}
		
		PlayerMetrics.GetInstance().SetString(_playername + "|levelscompleted", levels);
	}
	
	private void SaveLevelScores() {
		// Indexes every other dictionary with the keys of _score, so it relies on all eleven
		// holding the same keys, which SaveLevelData ensures by filling them together.
		foreach (string key in _score.Keys) {
			SaveDictionary("Score", key, _score[key]);
			SaveDictionary("Ultra Loca Count", key, _ultraLocaCount[key]);
			SaveDictionary("Grave Job Count", key, _graveJobCount[key]);
			SaveDictionary("OMZ Count", key, _omzCount[key]);
			SaveDictionary("No Mess Bonus", key, _noMessBonus[key]);
			SaveDictionary("Launched Zombies", key, _launchedZombies[key]);
			SaveDictionary("Escaped Zombies", key, _escapedZombies[key]);
			SaveDictionary("Used Chamomile", key, _usedChamomile[key]);
			SaveDictionary("Used Holy Water", key, _usedHolyWater[key]);
			SaveDictionary("Used Hypnotic Pill", key, _usedHypnoticPill[key]);
			
			SaveDictionary("Level Play Time", key, _levelPlayTime[key]);
		}
	}
	
	private void SaveDictionary(string suffix, string key, string value) {
		// Writes the whole joined string, overwriting the previously stored value.
		PlayerMetrics.GetInstance().SetString(_playername + "|" + key + "|" + suffix, value);
	}
	
	/// <summary>
	/// Removes the profile-wide keys written by SaveData and SavePlayTime; the in-memory fields are
	/// left unchanged.
	/// </summary>
	public void DeleteData() {
		PlayerMetrics instance = PlayerMetrics.GetInstance();
		instance.DeleteKey(_playername + "|Play Time");
		instance.DeleteKey(_playername + "|Earned Money");
		instance.DeleteKey(_playername + "|Spent Cash");
		instance.DeleteKey(_playername + "|Difficulty");
		instance.DeleteKey(_playername + "|SFX Volume");
		instance.DeleteKey(_playername + "|Music Volume");
		instance.DeleteKey(_playername + "|Custom Cursor");
		instance.DeleteKey(_playername + "|Effects");
		instance.DeleteKey(_playername + "|Full Screen");
		instance.DeleteKey(_playername + "|Achievement Collected");
		instance.DeleteKey(_playername + "|levelscompleted");
	}
}
