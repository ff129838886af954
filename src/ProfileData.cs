/*
 * Keeps one player's saved progress in memory and moves it to and from the per-player key-value
 * store reached through PlayerData.GetInstance(), with every key scoped by the player name. The
 * constructor loads the basic values, upgrades and completed levels. Level states, scores, served
 * counts and escaped counts have their own load and save methods. Those methods walk the keys of
 * the shared level dictionary on Singleton.GetInstance()._playerData and push parsed results back
 * into it. Most lists are stored as '|'-joined strings, with ':' splitting a name from its values;
 * completed levels and assistant states reverse the two separators. Most save methods end with
 * WriteToFilePlayer, but SaveScoreData, SaveServedData, SaveTutorialScore, SaveMainCharacterStats
 * and SaveUpgradeAchievement only call the setters.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProfileData{

    /// <summary>
    /// Names of completed tutorials, read from the "tutorial" key with duplicates dropped and
    /// written back by SaveTutorial.
    /// </summary>
    public List<string> _tutorialsComlpleted = new List<string>();

    /// <summary>
    /// Built in the constructor only after LoadPlayerData has run, and saved or deleted together
    /// with this profile by SaveData and DeleteData.
    /// </summary>
    public ProfileMetrics _playerMetrics;

    public List<string> _cutsceneCompleted = new List<string>();

    /// <summary>
    /// Best tutorial score so far; SaveTutorialScore only ever raises it.
    /// </summary>
    float _tutorialscore;
    public string _playername;
    public int _currentTown;
    public bool _relaxMode;
    /// <summary>
    /// Read with a default of 1, so a player with no "newprofile" key counts as new.
    /// </summary>
    public bool _newProfile;

    /// <summary>
    /// Level name to townLevelState, rebuilt from the "levelsCompleted" string on every
    /// AddLoadLevelComplete call that does not return early; GetStateLevelInTown reads it.
    /// </summary>
    private Dictionary<string, townLevelState> _completedLevels = new Dictionary<string, townLevelState>();
    /// <summary>
    /// Upgrade name to its list of levels, filled by LoadUpgrades; a list that loads with fewer
    /// than five entries is padded to five.
    /// </summary>
    private Dictionary<string, List<UpgradeLevel>> _upgradeData = new Dictionary<string, List<UpgradeLevel>>();
    /// <summary>
    /// Within this class it is filled only by AddAssistantLockedData; LoadPlayerData leaves it
    /// empty.
    /// </summary>
    public Dictionary<string, assistantLockState> _assistantLockData = new Dictionary<string, assistantLockState>();

	public List<string> _unlockedPowerups = new List<string>();

    public List<string> _zombiesPlayed = new List<string>();
    public List<string> _graveyardGamesPlayed = new List<string>();

    /// <summary>
    /// Town prefix to stack type to a list of ints, loaded per town from "upgrade_achievement_" +
    /// prefix; towns whose flag in _upgradeMaxTownFlag is true are left out.
    /// </summary>
    public Dictionary<string, Dictionary<string, List<int>>> _townMaxLevels = new Dictionary<string, Dictionary<string, List<int>>>();
    /// <summary>
    /// Town prefix to flag; a true flag makes LoadUpgradeAchievement skip that town's per-town
    /// data.
    /// </summary>
    public Dictionary<string, bool> _upgradeMaxTownFlag = new Dictionary<string, bool>();

    /// <summary>
    /// Always two entries after LoadData: index 0 is the revealed flag, index 1 is the completed
    /// flag, saved together as "x|y".
    /// </summary>
    public List<bool> _levelselectIntro = new List<bool>();
    public ProfileData(string name){
        _playername = name;   
        // Loads before _playerMetrics exists, so nothing reached from LoadPlayerData can use the
        // metrics object.
        LoadPlayerData();

        _playerMetrics = new ProfileMetrics(name);
    }

    public float GetEarnedMoney(){
        return _earnedMoney;
    }

    /// <summary>
    /// Running total of every increase to money; decreases never lower it.
    /// </summary>
    float _earnedMoney;
    float _money;
    public float money{
	    get {
            return _money;
        }
        // Only a rise adds to _earnedMoney. With _money at 50, setting 80 adds 30 and runs the
        // achievement check. Setting 20 afterwards leaves _earnedMoney unchanged.
        set {
            if (_money < value) {
                _earnedMoney += value - _money;
                CheckMoneyAchievement();
            }
            _money = value;
        }
    }

    void CheckMoneyAchievement() {
        // Runs on every money increase, so once the total reaches 100000 each later increase calls
        // IncrementAchievement again.
        if (_earnedMoney >= 100000) {
            Singleton.GetInstance()._achievementManager.IncrementAchievement("zomthemon");
        }
    }

	/// <summary>
	/// Plain values first, then upgrades, which also loads the upgrade achievement data, then
	/// completed levels.
	/// </summary>
	public void LoadPlayerData(){
        LoadData();     
        LoadUpgrades();
        LoadPlayerLevelDetails();
	}

    public void LoadPlayerLevelDetails() {
        // A null level name skips the add branch, so this call only rebuilds _completedLevels from
        // the stored string.
        AddLoadLevelComplete(townLevelState.UNDEFINED);
    }

	public void LoadData(){
        //load current town
        _currentTown = PlayerData.GetInstance().GetPlayerInt(_playername, "town", 0);

        //load money
        _money = PlayerData.GetInstance().GetPlayerFloat(_playername, "money", 0);
        // Restores the lifetime total so the money setter keeps counting from the saved amount
        // instead of from zero.
        _earnedMoney = PlayerData.GetInstance().GetPlayerFloat(_playername, "earnedmoney", 0);

        //load relax mode
        _relaxMode = PlayerData.GetInstance().GetPlayerInt(_playername, "relaxmode", 0) == 1;

        //load new profile data
        _newProfile = PlayerData.GetInstance().GetPlayerInt(_playername, "newprofile", 1) == 1;

        string tutorialsCompleted = PlayerData.GetInstance().GetPlayerString(_playername, "tutorial", string.Empty);
        // A stored string of two characters or fewer is treated as empty, so a single short name
        // is not loaded.
        if (tutorialsCompleted.Length > 2) {
            string[] tutDatas = tutorialsCompleted.Split('|');

            // Only the tutorial list is cleared first; the zombie and graveyard lists below are
            // appended to whatever they already hold.
            _tutorialsComlpleted.Clear();
            foreach (string tutData in tutDatas) {

                if (!_tutorialsComlpleted.Contains(tutData)) {
                    _tutorialsComlpleted.Add(tutData);
                }
            }

        }

        string zombiesPlayed = PlayerData.GetInstance().GetPlayerString(_playername, "zombiesplayed", string.Empty);
        if (zombiesPlayed.Length > 2) {
            string[] zombies = zombiesPlayed.Split('|');

            foreach (string zombiename in zombies) {

                // Names already in the list, whether from storage or from an earlier call, are
                // skipped, so repeated loads do not create duplicates.
                if (!_zombiesPlayed.Contains(zombiename)) {
                    _zombiesPlayed.Add(zombiename);
                }
            }

        }

        string graveyardPlayed = PlayerData.GetInstance().GetPlayerString(_playername, "graveyardplayed", string.Empty);
        if (graveyardPlayed.Length > 2) {
            string[] graveyard = graveyardPlayed.Split('|');

            foreach (string gravename in graveyard) {

                if (!_graveyardGamesPlayed.Contains(gravename)) {
                    _graveyardGamesPlayed.Add(gravename);
                }
            }
        }

        //load tutorial scoring
        _tutorialscore = PlayerData.GetInstance().GetPlayerFloat(_playername, "tutorialscore", 0);


        //load levelselect intro
        {
            // Resets both slots to false so a missing or short stored value leaves the defaults in
            // place.
            _levelselectIntro.Clear();
            _levelselectIntro.Add(false);
            _levelselectIntro.Add(false);

            string levelselectIntro = PlayerData.GetInstance().GetPlayerString(_playername, "levelselectintro", string.Empty);
            {
                // An empty stored value splits into one element, so the Length check below keeps
                // the defaults. A non-integer part makes int.Parse throw FormatException.
                string[] intro = levelselectIntro.Split('|');

                //levelselect orig mode intro
                if (intro.Length > 1) {
                    // Only an exact "1" becomes true; any other integer reads as false.
                    bool isRevealed = (int.Parse(intro[0]) == 1);
                    bool hasComleted = (int.Parse(intro[1]) == 1);
                    _levelselectIntro[0] = isRevealed;
                    _levelselectIntro[1] = hasComleted;
                }
            }

            //powerups
            {
                _unlockedPowerups.Clear();

                string activePowerups = PlayerData.GetInstance().GetPlayerString(_playername, "powerups", string.Empty);
                // Unlike the other lists, stored powerups are added without a duplicate check;
                // ActivePowerup is what keeps new names unique.
                if (activePowerups.Length > 2) {
                    string[] powerUps = activePowerups.Split('|');

                    foreach (string powerUp in powerUps) {
                        _unlockedPowerups.Add(powerUp);
                    }

                }

            }

            // Cutscenes are loaded as part of LoadData, so they are also loaded when the
            // constructor runs.
            LoadCutscenes();
        }
    }

    // level state
    public void LoadLevelStates() {
         // Only keys already present in the shared level dictionary are looked up, so saved data
         // for a level not in that dictionary is never read.
         Dictionary<string,List<levelState>> leveldynamicdata = Singleton.GetInstance()._playerData.GetLevelDictionary();

        Dictionary<string, List<levelState>> temp = new Dictionary<string, List<levelState>>();
        bool hasNewData = false;
        foreach(string key in leveldynamicdata.Keys){
            string levelstates = PlayerData.GetInstance().GetPlayerString(_playername, "leveldata|"+key, string.Empty);
            if(levelstates.Length > 2){
                temp.Add(key,new List<levelState>());
                   
                string[] states = levelstates.Split('|');
                foreach(string state in states){
                    // Each part is parsed as an int and cast to levelState. For a stored "2|0|1"
                    // the list becomes states 2, 0 and 1 in that order.
                    levelState newstate = (levelState) int.Parse(state);
                    temp[key].Add(newstate);
                }
                hasNewData = true;
            }
        }

        // The shared dictionary is updated only when at least one level had stored data; otherwise
        // it is left as it was.
        if(hasNewData){
            Singleton.GetInstance()._playerData.UpdateDictionary(temp);   
        }
    }

    //score data
    public void LoadScoreData() {
        // Same pattern as LoadLevelStates, but the values under "scoredata|" + level stay plain
        // ints.
        Dictionary<string, List<levelState>> leveldynamicdata = Singleton.GetInstance()._playerData.GetLevelDictionary();

        Dictionary<string, List<int>> temp = new Dictionary<string, List<int>>();
        bool hasNewData = false;
        foreach (string key in leveldynamicdata.Keys) {
            string levelstates = PlayerData.GetInstance().GetPlayerString(_playername, "scoredata|" + key, string.Empty);
            if (levelstates.Length > 2) {
                temp.Add(key, new List<int>());

                string[] states = levelstates.Split('|');
                foreach (string state in states) {
                    int newstate = int.Parse(state);
                    temp[key].Add(newstate);
                }
                hasNewData = true;
            }
        }
        // Also refreshes the tutorial score from storage, replacing any value held in memory.
        _tutorialscore = PlayerData.GetInstance().GetPlayerFloat(_playername, "tutorialscore", 0);

        if (hasNewData) {
            Singleton.GetInstance()._playerData.UpdateScoreDictionary(temp);
        }

        //graveyard score data
        {
            Dictionary<string, List<int>> graveyardData = new Dictionary<string, List<int>>();

            int gravecount = Singleton.GetInstance()._playerData.GetLevelNames().Count;
            
            List<string> types = new List<string>();
            // These names form the "graveyard|" + type keys, so they must match the list that
            // SaveScoreData writes.
            types.Add("WHACKA");
            types.Add("WHACKB");
            types.Add("STONEDEFA");
            types.Add("STONEDEFB");
            types.Add("ARRANGEA");
            types.Add("ARRANGEB");

            hasNewData = false;
            for (int i = 0; i < types.Count; i++) {
                string staketype = types[i];
                string gravestates = PlayerData.GetInstance().GetPlayerString(_playername, "graveyard|" + staketype, string.Empty);
                // A type with no stored data gets no entry, and the update below runs only if at
                // least one type had data.
                if (gravestates.Length > 2) {
                    graveyardData.Add(staketype, new List<int>());

                    string[] states = gravestates.Split('|');
                    foreach (string state in states) {
                        int newstate = int.Parse(state);
                        graveyardData[staketype].Add(newstate);
                    }
                    hasNewData = true;
                }
            }

            if (hasNewData) {
                Singleton.GetInstance()._playerData.UpdateGraveScoreDictionary(graveyardData);
            }
        }
    }

    // served data
    public void LoadServedData() {
        // Counts under "serveddata|" + level, parsed and pushed into the shared dictionary like
        // the score data.
        Dictionary<string, List<levelState>> leveldynamicdata = Singleton.GetInstance()._playerData.GetLevelDictionary();

        Dictionary<string, List<int>> temp = new Dictionary<string, List<int>>();
        bool hasNewData = false;
        foreach (string key in leveldynamicdata.Keys) {
            string levelstates = PlayerData.GetInstance().GetPlayerString(_playername, "serveddata|" + key, string.Empty);
            if (levelstates.Length > 2) {
                temp.Add(key, new List<int>());

                string[] states = levelstates.Split('|');
                foreach (string state in states) {
                    int newstate =int.Parse(state);
                    temp[key].Add(newstate);
                }
                hasNewData = true;
            }
        }

        if (hasNewData) {
            Singleton.GetInstance()._playerData.UpdateServedDictionary(temp);
        }
    }
    

    // Escaped MAX LEVEL data
    public void LoadEscapedData() {
        // Counts under "escapeddata|" + level, handled the same way as the served data.
        Dictionary<string, List<levelState>> leveldynamicdata = Singleton.GetInstance()._playerData.GetLevelDictionary();

        Dictionary<string, List<int>> temp = new Dictionary<string, List<int>>();
        bool hasNewData = false;
        foreach (string key in leveldynamicdata.Keys) {
            string levelstates = PlayerData.GetInstance().GetPlayerString(_playername, "escapeddata|" + key, string.Empty);
            if (levelstates.Length > 2) {
                temp.Add(key, new List<int>());

                string[] states = levelstates.Split('|');
                foreach (string state in states) {
                    int newstate =int.Parse(state);
                    temp[key].Add(newstate);
                }
                hasNewData = true;
            }
        }

        if (hasNewData) {
            Singleton.GetInstance()._playerData.UpdateEscapedDictionary(temp);
        }
    }

	/// <summary>
	/// Writes the town, level states, money, flags, intro state and tutorials, then writes the file
	/// and saves the metrics. Scores, served, escaped data and powerups are not part of this call.
	/// </summary>
	public void SaveData(){

        //Save current town
        PlayerData.GetInstance().SetPlayerInt(_playername, "town", _currentTown);

        //Save level states
        foreach(string key in Singleton.GetInstance()._playerData.GetLevelDictionary().Keys){
            string stateStr = string.Empty;
            int i =0;
            // Joins each level's states with '|' and puts no separator after the last one. States
            // 2, 0 and 1 become "2|0|1".
            foreach(levelState state in Singleton.GetInstance()._playerData.GetLevelDictionary()[key]){
                stateStr += (int)state;
                if(i+1 != Singleton.GetInstance()._playerData.GetLevelDictionary()[key].Count){
                    stateStr += '|';
                }
                i++;
            }

            PlayerData.GetInstance().SetPlayerString(_playername,"leveldata|"+key, stateStr);
        }

        //Save money
        PlayerData.GetInstance().SetPlayerFloat(_playername, "money", _money);
        PlayerData.GetInstance().SetPlayerFloat(_playername, "earnedmoney", _earnedMoney);

        //save relax mode
        PlayerData.GetInstance().SetPlayerInt(_playername, "relaxmode", _relaxMode ? 1 : 0);

        //save profile status
        PlayerData.GetInstance().SetPlayerInt(_playername, "newprofile", _newProfile ? 1 : 0);

        // Two flags become a string such as "1|0", which is the shape LoadData parses back.
        string levelselectIntro = string.Empty + (_levelselectIntro[0] ? '1' : '0') + '|' + (_levelselectIntro[1] ? '1' : '0');
        PlayerData.GetInstance().SetPlayerString(_playername, "levelselectintro", levelselectIntro);

        // SaveTutorial writes the file itself when it has names, and the call below writes it
        // again with all the other values.
        SaveTutorial();

        PlayerData.GetInstance().WriteToFilePlayer(_playername);

        // Metrics are saved after the profile file write and receive this object.
        _playerMetrics.SaveData(this);
	}

    /// <summary>
    /// Keeps only improvements. With 40 stored, a score of 55 stores 55 and returns 15. A score of
    /// 40 or lower returns -1 and changes nothing. The file is not written here.
    /// </summary>
    public float SaveTutorialScore(float score){
        if (score <= _tutorialscore) {
            return -1;
        }

        float scoreDelta = score - _tutorialscore;
        _tutorialscore = score;
        //save score to disk
        PlayerData.GetInstance().SetPlayerFloat(_playername, "tutorialscore", _tutorialscore);

        return scoreDelta;
    }

	//saving of Powerups
	public void ActivePowerup(string powerupName){
		
		// A powerup already unlocked is ignored, so nothing is saved for it.
		if (_unlockedPowerups.Contains(powerupName)){
			return;
		}
		
		_unlockedPowerups.Add(powerupName);
		SavePowerups();
	}
	
	/// <summary>
	/// Writes the full list even when it is empty, which stores an empty string and clears earlier
	/// entries.
	/// </summary>
	public void SavePowerups(){
		string powerupStr = string.Empty;
        for(int i=0; i<_unlockedPowerups.Count; i++){
            powerupStr += _unlockedPowerups[i];
            if (i + 1 != _unlockedPowerups.Count) {
                powerupStr += '|';
            }
        }
        PlayerData.GetInstance().SetPlayerString(_playername, "powerups", powerupStr);

        PlayerData.GetInstance().WriteToFilePlayer(_playername);
	}

    /// <summary>
    /// Nothing is stored while the list is empty, so emptying the list in memory leaves the old
    /// stored tutorials in place.
    /// </summary>
    public void SaveTutorial() {
        string basicTutorialStatus = string.Empty;

        foreach (string tutStr in _tutorialsComlpleted) {
            if(basicTutorialStatus != string.Empty){
                basicTutorialStatus += '|';
            }
            basicTutorialStatus += tutStr;
        }

        if (basicTutorialStatus != string.Empty) {
            PlayerData.GetInstance().SetPlayerString(_playername, "tutorial", basicTutorialStatus);
            PlayerData.GetInstance().WriteToFilePlayer(_playername);
        }
    }

    /// <summary>
    /// Same join as SaveTutorial: no separator before the first name, and no write at all for an
    /// empty list.
    /// </summary>
    public void SaveZombieInfo() {
        string saveStr = string.Empty;
        foreach (string zombiename in _zombiesPlayed) {
            if (saveStr != string.Empty) {
                saveStr += '|';
            }
            saveStr += zombiename;
        }

        if (saveStr != string.Empty) {
            PlayerData.GetInstance().SetPlayerString(_playername, "zombiesplayed", saveStr);
            PlayerData.GetInstance().WriteToFilePlayer(_playername);
        }
    }

    /// <summary>
    /// Same rules as SaveZombieInfo, under the "graveyardplayed" key.
    /// </summary>
    public void SaveGraveyardInfo() {
        string saveStr = string.Empty;
        foreach (string gravename in _graveyardGamesPlayed) {
            if (saveStr != string.Empty) {
                saveStr += '|';
            }
            saveStr += gravename;
        }

        if (saveStr != string.Empty) {
            PlayerData.GetInstance().SetPlayerString(_playername, "graveyardplayed", saveStr);
            PlayerData.GetInstance().WriteToFilePlayer(_playername);
        }
    }

    /// <summary>
    /// Stores each level's score list under "scoredata|" + level. This method only calls the
    /// setters and does not write the file.
    /// </summary>
    public void SaveScoreData() {
        foreach (string key in Singleton.GetInstance()._playerData.GetLevelDictionary().Keys) {
            string scoredata = string.Empty;
            List<int> scoreList = Singleton.GetInstance()._playerData.GetScoreListAtLevel(key);
            // A level with no score list is skipped, so any value stored for it earlier stays
            // unchanged.
            if (scoreList == null) {
                
                continue;
            }

            for (int i = 0; i < scoreList.Count; i++) {
                int score = scoreList[i];
                scoredata += score;
                if (i + 1 != scoreList.Count) {
                    scoredata += '|';
                }
            }

            PlayerData.GetInstance().SetPlayerString(_playername, "scoredata|" + key, scoredata);
        }

        // Every graveyard type is written with exactly this many scores, one for each level name,
        // read by index from the shared data.
        int gravecount = Singleton.GetInstance()._playerData.GetLevelNames().Count;
        List<string> types = new List<string>();
        types.Add("WHACKA");
        types.Add("WHACKB");
        types.Add("STONEDEFA");
        types.Add("STONEDEFB");
        types.Add("ARRANGEA");
        types.Add("ARRANGEB");
        for (int s = 0; s < types.Count; s++) {
            string scoredata = string.Empty;

            // With gravecount 3 and scores 5, 0 and 7, the stored string is "5|0|7". With
            // gravecount 0 it is an empty string.
            for (int i = 0; i < gravecount; i++){
                int score = Singleton.GetInstance()._playerData.GetGraveScore(types[s], i);
                scoredata += score;
                if (i + 1 != gravecount) {
                    scoredata += '|';
                }
            }
            PlayerData.GetInstance().SetPlayerString(_playername, "graveyard|" + types[s], scoredata);
        }
    }

    /// <summary>
    /// Same as the level part of SaveScoreData but for the served lists, and this method does not
    /// write the file either.
    /// </summary>
    public void SaveServedData() {
        foreach (string key in Singleton.GetInstance()._playerData.GetLevelDictionary().Keys) {
            string scoredata = string.Empty;
            List<int> scoreList = Singleton.GetInstance()._playerData.GetServedListAtLevel(key);
            if (scoreList == null) {
                
                continue;
            }

            for (int i = 0; i < scoreList.Count; i++) {
                int score = scoreList[i];
                scoredata += score;
                if (i + 1 != scoreList.Count) {
                    scoredata += '|';
                }
            }

            PlayerData.GetInstance().SetPlayerString(_playername, "serveddata|" + key, scoredata);
        }
    }

    /// <summary>
    /// Like SaveServedData for the escaped lists, and it ends with a file write.
    /// </summary>
    public void SaveEscapeData() {
        foreach (string key in Singleton.GetInstance()._playerData.GetLevelDictionary().Keys) {
            string scoredata = string.Empty;
            List<int> scoreList = Singleton.GetInstance()._playerData.GetEscapedListAtLevel(key);
            if (scoreList == null) {
                
                continue;
            }

            for (int i = 0; i < scoreList.Count; i++) {
                int score = scoreList[i];
                scoredata += score;
                if (i + 1 != scoreList.Count) {
                    scoredata += '|';
                }
            }

            PlayerData.GetInstance().SetPlayerString(_playername, "escapeddata|" + key, scoredata);
        }

        PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }

    #region Settings
    public void LoadOptionsSettings(){
        
    	return;
    }

    public void SaveOptionsSettings(){
    	
    	return;
    }
    #endregion

    /// <summary>
    /// Reads "name:level:level|name:level" entries, where the first part of each ':' split is the
    /// upgrade name and the rest are its levels.
    /// </summary>
    public void LoadUpgrades() {
        string upgradeDetails = PlayerData.GetInstance().GetPlayerString(_playername, "upgrades", string.Empty);
        // With no stored data, _upgradeData keeps its contents and the upgrade achievement data is
        // not loaded.
        if(upgradeDetails.Length < 2){
            //just no upgrade data
            return;
        }
        _upgradeData.Clear();
        string[] upgradeLists = upgradeDetails.Split('|');
        foreach(string upgradeList in upgradeLists){
            string[] upgrades = upgradeList.Split(':');
            List<UpgradeLevel> newupgradeList = new List<UpgradeLevel>();
            // Starts at 1 because index 0 holds the upgrade name.
            for(int i=1; i<upgrades.Length; i++){
                int newlevel = int.Parse(upgrades[i]);
                newupgradeList.Add((UpgradeLevel)newlevel);
            }

            // Fills short lists with NORMAL. "gun:2:1" becomes levels 2, 1 and three NORMAL
            // entries.
            while (newupgradeList.Count != 5) {
                newupgradeList.Add(UpgradeLevel.NORMAL);
            }
            // Dictionary.Add throws ArgumentException if the same upgrade name is stored twice.
            _upgradeData.Add(upgrades[0], newupgradeList);
        }

        LoadUpgradeAchievement();
    }

    /// <summary>
    /// Loads the per-town flags first, because they decide which towns' detail data is read below.
    /// </summary>
    public void LoadUpgradeAchievement() {
        _upgradeMaxTownFlag.Clear();
        string gibzFlags = PlayerData.GetInstance().GetPlayerString(_playername, "upgrade_achievement_flags", string.Empty);
        if (gibzFlags.Length >= 2) {
            string[] lists = gibzFlags.Split('|');
            foreach (string list in lists) {
                string[] elements = list.Split(':');
                // Only the exact text "True" counts. It matches bool.ToString(), which
                // SaveUpgradeAchievement uses to write the flags.
                bool iGibz = (elements[1] == "True");
                _upgradeMaxTownFlag.Add(elements[0], iGibz);
            }
        }

        // These prefixes are both the flag keys and the suffixes of the per-town storage keys, so
        // they must match what is saved.
        List<string> truckNames = new List<string>();
        truckNames.Add("funeraria_level_");
        truckNames.Add("hollywood_");
        truckNames.Add("old_west_");
        truckNames.Add("arizona_desert_");
        truckNames.Add("mexican_saloon_");
        truckNames.Add("chinatown_");
        truckNames.Add("factory_");
        truckNames.Add("uptown_america_");

        _townMaxLevels.Clear();
        foreach (string truckName in truckNames) {
            // A town flagged true gets no _townMaxLevels entry, so SaveUpgradeAchievement will not
            // rewrite its stored detail either.
            if (_upgradeMaxTownFlag.ContainsKey(truckName) && _upgradeMaxTownFlag[truckName]) {
                continue;
            }
            string saveData = PlayerData.GetInstance().GetPlayerString(_playername, "upgrade_achievement_" + truckName, string.Empty);
            if (saveData.Length >= 2) {
                Dictionary<string, List<int>> datas = new Dictionary<string, List<int>>();
                
                string[] lists = saveData.Split('|');
                foreach (string list in lists) {
                    // Each entry reads as "stacktype:level:level". "A:1:2|B:3" gives A to [1, 2]
                    // and B to [3].
                    string[] layers = list.Split(':');
                    List<int> levels = new List<int>();
                    for (int i = 1; i < layers.Length; i++) {
                        levels.Add(int.Parse(layers[i]));
                    }
                    datas.Add(layers[0], levels);
                }
                _townMaxLevels.Add(truckName, datas);
            }

        }
    }

    /// <summary>
    /// Stores the caller's string as it is, so it has to follow the format LoadUpgrades parses. The
    /// file is written after the achievement data.
    /// </summary>
    public void SaveUpgrades(string Upgades){
        PlayerData.GetInstance().SetPlayerString(_playername, "upgrades", Upgades);

        SaveUpgradeAchievement();

        PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }

    /// <summary>
    /// Only calls the setters. SaveUpgrades is the caller in this class that writes the file
    /// afterwards.
    /// </summary>
    public void SaveUpgradeAchievement() {
        {
            string saveGibz = string.Empty;
            int count = 0;
            foreach (string key in _upgradeMaxTownFlag.Keys) {
                string statusString = _upgradeMaxTownFlag[key].ToString();
                saveGibz += key + ':' + statusString;
                // The separator is skipped after the last key, giving "a:True|b:False".
                if (count < _upgradeMaxTownFlag.Keys.Count-1) {
                    saveGibz += '|';
                }
                count++;
            }
            PlayerData.GetInstance().SetPlayerString(_playername, "upgrade_achievement_flags", saveGibz);
        }

        // Only towns present in _townMaxLevels are written; stored data for skipped towns is left
        // as it was.
        foreach(string key in _townMaxLevels.Keys) {
            string saveData = string.Empty;
            int count = 0;
            foreach (string stacktype in _townMaxLevels[key].Keys) {
                int i = 0;
                // A stack type whose list is empty is written as just "type:" and loads back as an
                // empty list.
                saveData += stacktype + ":";
                foreach (int level in _townMaxLevels[key][stacktype]) {
                    saveData += level;
                    if (i < _townMaxLevels[key][stacktype].Count - 1) {
                        saveData += ":";
                    }
                    i++;
                }
                if (count < _townMaxLevels[key].Keys.Count - 1) {
                    saveData += '|';
                }
                count++;
            }
            
            PlayerData.GetInstance().SetPlayerString(_playername, "upgrade_achievement_" + key, saveData);
        }
    }

    /// <summary>
    /// Returns a new dictionary on each call, built from "name:True:False|..." entries. It is empty
    /// when nothing is stored.
    /// </summary>
    public Dictionary<string,List<bool>> LoadUpgradesBuyables(){
        Dictionary<string, List<bool>> buyables = new Dictionary<string, List<bool>>();
        string buyajble = PlayerData.GetInstance().GetPlayerString(_playername, "buyables", string.Empty);
        if (buyajble.Length < 2) {
            return buyables;
        }

        string[] buyableArr = buyajble.Split('|');
        foreach (string buyStr in buyableArr) {
            string[] buybles = buyStr.Split(':');
            List<bool> newbools = new List<bool>();
            for (int i = 1; i < buybles.Length; i++) {
                newbools.Add(((buybles[i] == "True"))); 
            }
            buyables.Add(buybles[0], newbools);
        }
        return buyables;
    }

    /// <summary>
    /// Same parse as LoadUpgradesBuyables, under the separate "buyablesarrangment" key.
    /// </summary>
    public Dictionary<string,List<bool>> LoadUpgradesBuyablesArrangement(){
        Dictionary<string, List<bool>> buyables = new Dictionary<string, List<bool>>();
        string buyajble = PlayerData.GetInstance().GetPlayerString(_playername, "buyablesarrangment", string.Empty);
        if (buyajble.Length < 2) {
            return buyables;
        }

        string[] buyableArr = buyajble.Split('|');
        foreach (string buyStr in buyableArr) {
            string[] buybles = buyStr.Split(':');
            List<bool> newbools = new List<bool>();
            for (int i = 1; i < buybles.Length; i++) {
                newbools.Add(((buybles[i] == "True")));
            }
            buyables.Add(buybles[0], newbools);
        }
        return buyables;
    }

    /// <summary>
    /// Stores the caller's string unchanged, so it has to use the format that LoadUpgradesBuyables
    /// parses.
    /// </summary>
    public void SaveUpgradesBuyables(string buyable){
         PlayerData.GetInstance().SetPlayerString(_playername, "buyables", buyable);
         PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }

    public void SaveUpgradesBuyablesArrangement(string buyable){
        PlayerData.GetInstance().SetPlayerString(_playername, "buyablesarrangment", buyable);
        PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }

	/// <summary>
	/// Optionally records a level's state, then rebuilds _completedLevels from the stored string.
	/// Entries are joined by ':' and each entry is "name|state".
	/// </summary>
	public void AddLoadLevelComplete(townLevelState state, string levelname = null){

        // A level that is already recorded is neither re-added nor updated, so its first stored
        // state stays.
        if (levelname != null && _completedLevels.ContainsKey(levelname)) {
           return;
        }
        // The map is rebuilt from storage below, so clearing first prevents Add from hitting keys
        // that are already present.
        _completedLevels.Clear();

        string levelsCompleted = PlayerData.GetInstance().GetPlayerString(_playername, "levelsCompleted", string.Empty);
        

        //if we want to add
        if (levelname != null) {
            // Appends to the stored text. "a|2" plus level b with state 1 becomes "a|2:b|1", which
            // is saved and written before the parse below.
            if (levelsCompleted.Length > 0) {
                levelsCompleted += ":" + levelname + "|" + (int)state;
            } else {
                levelsCompleted = levelname + "|" + (int)state;
            }
            PlayerData.GetInstance().SetPlayerString(_playername, "levelsCompleted", levelsCompleted);
            PlayerData.GetInstance().WriteToFilePlayer(_playername);
        }


        //load all
        if (levelsCompleted == string.Empty) {
            return;
        }
        string[] levels = levelsCompleted.Split(':');

        foreach (string level in levels) {
            string[] parcels = level.Split('|');
            // A repeated name throws ArgumentException, and an entry without '|' throws
            // IndexOutOfRangeException.
            _completedLevels.Add(parcels[0], (townLevelState)int.Parse(parcels[1]));
        }

	}

	/// <summary>
	/// Nothing happens when asstName is null, including no reload of _assistantLockData.
	/// </summary>
	public void AddAssistantLockedData(assistantLockState lockState, string asstName = null){
		string assistantsLocked = PlayerData.GetInstance().GetPlayerString(_playername, "assistantsStates", string.Empty);
		
		if(asstName != null){
            // Each stored pair starts after a ':' or at the start, so a name contained in another
            // stored name does not count as present.
            if (!(":" + assistantsLocked).Contains(":" + asstName + "|") || assistantsLocked == string.Empty){
                if (assistantsLocked.Length > 0) {
                    assistantsLocked += ":" + asstName + "|" + (int)lockState;
                } else {
                    assistantsLocked = asstName + "|" + (int)lockState;
                }

                if (assistantsLocked == string.Empty) {
                    return;
                }
            }
            // The string is stored even when the name was already present, and then it is
            // unchanged. This method does not write the file.
            PlayerData.GetInstance().SetPlayerString(_playername, "assistantsStates", assistantsLocked);
            // The map is rebuilt from the full stored string, so every assistant saved so far gets
            // loaded, not only the one just added.
            _assistantLockData.Clear();
            //load all
            string[] assistants = assistantsLocked.Split(':');

            foreach (string assistant in assistants) {
                string[] parcels = assistant.Split('|');

                // SaveAssistantStates puts ':' before every pair, so the split yields a leading
                // empty part; this check skips it.
                if (parcels.Length > 1) {
                    _assistantLockData.Add(parcels[0], (assistantLockState)int.Parse(parcels[1]));
                }
            }
		}
		
	}

	/// <summary>
	/// Levels missing from the map report UNDEFINED.
	/// </summary>
	public townLevelState GetStateLevelInTown(string levelname){
		townLevelState result = townLevelState.UNDEFINED;
		if (_completedLevels.ContainsKey(levelname)){
			result = _completedLevels[levelname];
		}
		return result;
	}

    public Dictionary<string, List<UpgradeLevel>> GetUpgradeDetails(){
        return _upgradeData;
    }

    /// <summary>
    /// A known assistant is updated in the map and the whole map is saved; an unknown one is
    /// appended to storage and the map is reloaded.
    /// </summary>
    public void SetAssistantLockState(string asstName, assistantLockState lockState){
        if (_assistantLockData.ContainsKey(asstName)){
            _assistantLockData[asstName] = lockState;
            SaveAssistantStates();
        }
        else{
            AddAssistantLockedData(lockState, asstName);
        }
    }

    /// <summary>
    /// Writes ":name|state" for each entry, so the string starts with ':', for example ":a|0:b|1",
    /// and the load path above tolerates that.
    /// </summary>
    public void SaveAssistantStates(){
        string assistantstates = string.Empty;
        foreach(string key in _assistantLockData.Keys){
            assistantstates += ":" + key + "|" + (int)_assistantLockData[key];
        }
        PlayerData.GetInstance().SetPlayerString(_playername, "assistantsStates", assistantstates);
        PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }

    /// <summary>
    /// Assistants with no entry report LOCKED.
    /// </summary>
    public assistantLockState GetAssistantState(string name){
        if (_assistantLockData.ContainsKey(name)){
            return _assistantLockData[name];
        }
        return assistantLockState.LOCKED;
    }

    /// <summary>
    /// Stores the string without writing the file.
    /// </summary>
    public void SaveMainCharacterStats(string save){
        PlayerData.GetInstance().SetPlayerString(_playername, "characterStats", save);
    }

    public string LoadCharacterStats(){
        return PlayerData.GetInstance().GetPlayerString(_playername, "characterStats", string.Empty);
    }

    public void LoadCutscenes() {

        _cutsceneCompleted.Clear();
        string cutscennes = PlayerData.GetInstance().GetPlayerString(_playername, "cutscenes", string.Empty);

        // As with the other lists, a stored string of two characters or fewer is treated as empty.
        if (cutscennes.Length > 2) {
            string[] cutscenarray = cutscennes.Split('|');

            foreach (string cutscene in cutscenarray) {
                _cutsceneCompleted.Add(cutscene);
            }
        }
    }

    public string LoadCutsceneQueue(){
        return PlayerData.GetInstance().GetPlayerString(_playername, "cutscene_queue", string.Empty);
    }

    /// <summary>
    /// Nothing is stored while the list is empty, so the previous stored cutscenes remain.
    /// </summary>
    public void SaveCutscenes() {
        string cutscenes = string.Empty;
        foreach (string cutscene in _cutsceneCompleted) {
            if (cutscenes != string.Empty) {
                cutscenes += '|';
            }
            cutscenes += cutscene;
        }

        // The file is written only when at least one cutscene name was joined.
        if (cutscenes != string.Empty) {
            PlayerData.GetInstance().SetPlayerString(_playername, "cutscenes", cutscenes);
            PlayerData.GetInstance().WriteToFilePlayer(_playername);
        }
    }

    public void SaveCutsceneQueue(string cutscene){
        PlayerData.GetInstance().SetPlayerString(_playername, "cutscene_queue", cutscene);
        PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }

    public void SaveAchievements(string saveData){
        PlayerData.GetInstance().SetPlayerString(_playername, "achievements", saveData);
        PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }

    public string LoadAchievements(){
        return PlayerData.GetInstance().GetPlayerString(_playername, "achievements", string.Empty);
    }

    public bool HasSeenPerfectNotification(){
        // Only a stored 1 counts as seen; the default 0 means not seen.
        return (PlayerData.GetInstance().GetPlayerInt(_playername, "perfect_notified", 0) == 1);
    }

    public void SavePerfectNotificationRecord() {
        PlayerData.GetInstance().SetPlayerInt(_playername, "perfect_notified", 1);
        PlayerData.GetInstance().WriteToFilePlayer(_playername);
    }
    
	/// <summary>
	/// Removes this player's stored data and the metrics data; the in-memory fields keep their
	/// current values.
	/// </summary>
	public void DeleteData(){
        PlayerData.GetInstance().DeletePlayerAll(_playername);
        _playerMetrics.DeleteData();
	}
}
