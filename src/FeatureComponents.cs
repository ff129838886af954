/*
 * Three managers keep game progress in memory and sync it with the active profile from
 * ProfileManager. UpgradeManager reads station upgrade definitions from the "upgrades" XML into
 * parallel per-station lists and gives every station five level slots starting at NORMAL. It then
 * overlays the profile's saved levels and writes them back as a delimited string. It also records
 * each town's station maximums in the profile and flags towns whose stations all reach them, which
 * can trigger the "makeover" achievement. AchievementManager loads targets from XML, overlays
 * saved progress, counts increments and shows one AchievementPopup at a time, queueing the rest
 * through a "PlayNextQueue" callback; AnimatedPopupManager keeps one AnimatedPopup per name and
 * forwards calls to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The callback, parameter, price and level-limit dictionaries are parallel: for a given station,
/// index i in each list comes from the same iUpgrade element, in file order, so any code that adds
/// or removes entries must touch all four together.
/// </summary>
internal class UpgradeManager
{
    /// <summary>
    /// dictionary that holds upgrades you've done for the station
    /// key is the station name, value is a list of UpgradeLevel
    /// </summary>
    private Dictionary<string, List<UpgradeLevel>>  _upgradeStationData = new Dictionary<string, List<UpgradeLevel>>();

    /// <summary>
    /// dictionary that holds the callback function assigned to the station
    /// key is the station name, the value is the callback function
    /// </summary>  
    private Dictionary<string, List<string>>        _upgradeCallbacks = new Dictionary<string, List<string>>();

    /// <summary>
    /// dictionary that holds parameters for the callback function assigned to a specific station
    /// key is the station name, the value is the callback function parameter
    /// </summary>
    private Dictionary<string, List<float>>         _upgradeCallbacksParameters = new Dictionary<string, List<float>>();
    /// <summary>
    /// One price per iUpgrade element of the station, read with the invariant culture so "1.5"
    /// parses the same on every machine.
    /// </summary>
    private Dictionary<string, List<float>>         _upgradePrices = new Dictionary<string,List<float>>();
    /// <summary>
    /// The "levelindex" attribute of each iUpgrade element, kept at the same index as the matching
    /// price, action and value.
    /// </summary>
    private Dictionary<string, List<int>>           _upgradeLevelLimits = new Dictionary<string, List<int>>();

    /// <summary>
    /// Loading starts in the constructor; if no profile is active yet, LoadProfileUpgrade returns
    /// early and every station keeps its five NORMAL slots.
    /// </summary>
    public UpgradeManager()
    {
        PopulateDictionary();
    }

    /// <summary>
    /// Without an active profile this returns before clearing, so the previously loaded data stays
    /// as it was.
    /// </summary>
    public void ResetData()
    {
        if(ProfileManager.GetInstance().GetActiveProfile() == null)
        {
            return;
        }

        // All five dictionaries must be emptied first because PopulateDictionary fills them with
        // Add, which throws on a key that is already present.
        _upgradeStationData.Clear();
        _upgradeCallbacks.Clear();
        _upgradeCallbacksParameters.Clear();
        _upgradePrices.Clear();
        _upgradeLevelLimits.Clear();

        PopulateDictionary();
    }

    /// <summary>
    /// Runs in two passes: the first reads every Upgrade element and fills the parallel lists, and
    /// the second creates the level slots for the same stations before the profile overlay is
    /// applied.
    /// </summary>
    private void PopulateDictionary()
    {
        // Remembers station names in XML order so the second pass creates level slots for exactly
        // the stations read here; a station name repeated in the XML makes the Add calls below
        // throw.
        List<string> _stationList = new List<string>(); //auxilary list getting all the stations
        List<System.Xml.XmlNode> listNodes = XMLParser.ParseXMLByElementName("upgrades", "Upgrades", "Upgrade");
        foreach (System.Xml.XmlNode xNode in listNodes)
        {
            System.Xml.XmlAttributeCollection attributeCollection = xNode.Attributes;

            // GetNamedItem returns null when the attribute is absent, so an Upgrade element
            // without "name" ends loading with a NullReferenceException.
            string upgradeName = attributeCollection.GetNamedItem("name").Value;

            _stationList.Add(upgradeName);
            _upgradeCallbacks.Add(upgradeName, new List<string>());
            _upgradeCallbacksParameters.Add(upgradeName, new List<float>());
            _upgradePrices.Add(upgradeName, new List<float>());
            _upgradeLevelLimits.Add(upgradeName, new List<int>());

            // Only children named iUpgrade are read; any other child node of the Upgrade element
            // is skipped.
            foreach(System.Xml.XmlNode levelNode in xNode)
            {
                if(levelNode.Name == "iUpgrade")
                {
                    System.Xml.XmlAttributeCollection atributes = levelNode.Attributes;

                    //read data from the attributes
                    string callbackFunction = atributes.GetNamedItem("action").Value;
                    // float.Parse (invariant culture) and int.Parse throw on a missing
                    // attribute or bad text, which aborts loading every remaining station.
                    float parameters = float.Parse(atributes.GetNamedItem("value").Value, CultureInfo.InvariantCulture);
                    float price = float.Parse(atributes.GetNamedItem("price").Value, CultureInfo.InvariantCulture);
                    // Unlike the two float values, the level index is parsed with the current
                    // culture.
                    int levelLimit = int.Parse(atributes.GetNamedItem("levelindex").Value);

                    // The four appends happen together so each list grows by one and the lists
                    // stay the same length.
                    _upgradePrices[upgradeName].Add(price);
                    _upgradeCallbacks[upgradeName].Add(callbackFunction);
                    _upgradeCallbacksParameters[upgradeName].Add(parameters);
                    _upgradeLevelLimits[upgradeName].Add(levelLimit);
                }
            }
        }

        foreach (string stationName in _stationList)
        {
            // Every station gets exactly five slots whatever its number of iUpgrade elements, e.g.
            // a station with three iUpgrade elements still has five NORMAL slots.
            List<UpgradeLevel> listLevels = new List<UpgradeLevel>();

            listLevels.Add(UpgradeLevel.NORMAL);
            listLevels.Add(UpgradeLevel.NORMAL);
            listLevels.Add(UpgradeLevel.NORMAL);
            listLevels.Add(UpgradeLevel.NORMAL);
            listLevels.Add(UpgradeLevel.NORMAL);

            _upgradeStationData.Add(stationName, listLevels);
        }

        // Applied last so that saved levels replace the defaults just created.
        LoadProfileUpgrade();

    }

    /// <summary>
    /// Returns the stored list itself, not a new list, so changes made by the caller show up in the
    /// manager; an unknown station gives null.
    /// </summary>
    public List<string> GetCallBackFunction(string stationname)
    {
        List<string> result = null;

        if (_upgradeCallbacks.ContainsKey(stationname))
        {
            result = _upgradeCallbacks[stationname];
        }
        return result;
    }

    public List<float> GetCallBackFunctionParameters(string stationname)
    {
        List<float> result = null;

        if(_upgradeCallbacksParameters.ContainsKey(stationname))
        {
            result = _upgradeCallbacksParameters[stationname];
        }
        return result;
    }

    public List<float> GetStationUpgradePrices(string stationname)
    {
        List<float> result = null;

        if(_upgradePrices.ContainsKey(stationname))
        {
            result = _upgradePrices[stationname];
        }
        return result;
    }

    /// <summary>
    /// Same lookup as the other getters: the live list for a known name, null otherwise.
    /// </summary>
    public List<int> GetUpgradeLevelLimits(string name)
    {
        if(_upgradeLevelLimits.ContainsKey(name))
        {
            return _upgradeLevelLimits[name];
        }

        return null;
    }

    /// <summary>
    /// Replaces a station's whole slot list with the profile's list object, so the slot count
    /// becomes whatever the profile holds. Profile stations absent from the XML are ignored, and
    /// XML stations absent from the profile keep their current slots.
    /// </summary>
    public void LoadProfileUpgrade()
    {
        if(ProfileManager.GetInstance().GetActiveProfile() == null)
        {
            return;
        }

        Dictionary<string, List<UpgradeLevel>> profileLevels = 
            ProfileManager.GetInstance().GetActiveProfile().GetUpgradeDetails();

        foreach(string stationName in profileLevels.Keys)
        {
            if(_upgradeStationData.ContainsKey(stationName))
            {
                _upgradeStationData[stationName] = profileLevels[stationName];
            }
        }
    }

    /// <summary>
    /// Hands out the live slot list that UpdateUpgradeDetails, CheckUpgradeAchievements and
    /// SaveToProfileManager all read or write.
    /// </summary>
    public List<UpgradeLevel> GetUpgradeDetails(string name)
    {
        List<UpgradeLevel> result = null;
        if (_upgradeStationData.ContainsKey(name))
        {
            result = _upgradeStationData[name];

        }

        return result;
    }

    /// <summary>
    /// Updtates the station upgrade details;
    /// </summary>
    /// <param name="name">
    /// Name of the station
    /// </param>
    /// <param name="list">
    /// Station Upgrade structure
    /// </param>
    public void UpdateUpgradeDetails(string name, List<int> list)
    {
        // An unknown station name is ignored without logging.
        if(!_upgradeStationData.ContainsKey(name))
        {
            return;
        }

        // Writes slots 0 to list.Count - 1 and leaves the rest untouched, e.g. list {2, 1} sets
        // slots 0 and 1 and keeps slots 2 to 4; the list must not be longer than the station's
        // slots or the indexer throws ArgumentOutOfRangeException.
        for(int i = 0; i < list.Count; ++i)
        {
            _upgradeStationData[name][i] = (UpgradeLevel)list[i];
        }
    }

    /// <summary>
    /// Snapshots the active town's station maximums into the profile the first time that town is
    /// seen, then rechecks every town still waiting. A town is done when, for every recorded
    /// station, each slot i is at least the i-th recorded maximum. Stations sharing a name append
    /// to one list, e.g. two stations named X with maxima 3 and 2 give [3, 2], so X needs slot 0 at
    /// 3 or more and slot 1 at 2 or more.
    /// </summary>
    public void CheckUpgradeAchievements(List<Station> stationList)
    {
        ProfileData profData = ProfileManager.GetInstance().GetActiveProfile();
        string townName = Singleton.GetInstance()._activeTown;

        //check first if we already store the town.
        if (!profData._townMaxLevels.ContainsKey(townName) &&
            !profData._upgradeMaxTownFlag.ContainsKey(townName))
        {
            //populate a structure with stations and their max upgrades
            Dictionary<string, List<int>> dictionary = new Dictionary<string, List<int>>();
            // The station name is turned into a string key so it matches the keys of
            // _upgradeStationData.
            foreach(Station station in stationList)
            {
                if(!dictionary.ContainsKey(station._stationName.ToString()))
                {
                    dictionary.Add(station._stationName.ToString(), new List<int>());
                }

                dictionary[station._stationName.ToString()].Add(station._maxUpgrade);
            }
            profData._townMaxLevels.Add(townName, dictionary);
            // The flag starts false and stays in the profile after the town's maximums are
            // removed, which keeps the check above from recording a finished town a second time.
            profData._upgradeMaxTownFlag.Add(townName, false);
        }

        // Finished towns are collected and removed after the loop because removing from a
        // Dictionary while enumerating its Keys throws InvalidOperationException.
        List<string> finishedTowns = new List<string>();
        //now go through all the towns, that havent been upgraded yet.
        foreach(string town in profData._townMaxLevels.Keys)
        {
            bool townDone = true;

            foreach(string stationName in profData._townMaxLevels[town].Keys)
            {
                //get the station levels list
                List<UpgradeLevel> currentStationLevels = _upgradeStationData[stationName];
                List<int> townMaxLevelUpgrades = profData._townMaxLevels[town][stationName];

                for(int i = 0; i < townMaxLevelUpgrades.Count; i++)
                {
                    // Slot lists loaded from a profile can be shorter than the recorded maxima; a
                    // missing slot counts as not reached.
                    if(i >= currentStationLevels.Count)
                    {
                        UnityEngine.Debug.LogWarning("ERROR: currentStationLevels count not greater than townMaxLevelUpgrades");
                        townDone = false;
                        break;
                    }

                    // The enum is cast to its underlying int so it can be compared with the stored
                    // maximum.
                    if((int)currentStationLevels[i] < townMaxLevelUpgrades[i])
                    {
                        //not equalled or more.
                        townDone = false;
                        break;
                    }
                }

                // One unfinished station is enough, so the remaining stations are skipped and the
                // town stays in _townMaxLevels to be checked on a later call.
                if(!townDone)
                {
                    break;
                }
            }


            if(townDone)
            {
                //we found a full upgraded town;
                profData._upgradeMaxTownFlag[town] = true;
                // Only towns that passed every station are marked true and removed.
                finishedTowns.Add(town);
            }
        }

        foreach (string town in finishedTowns)
        {
            profData._townMaxLevels.Remove(town);
        }
    }

    /// <summary>
    /// Counts the "makeover" achievement only when every flagged town is true and at least eight
    /// towns are flagged; with no towns the loop leaves hasAllUpgraded true but the count test
    /// fails. Repeated calls after that rely on IncrementAchievement ignoring an already unlocked
    /// achievement.
    /// </summary>
    public void CheckAchievementTrigger()
    {
        ProfileData profData = ProfileManager.GetInstance().GetActiveProfile();
        bool hasAllUpgraded = true;
        foreach(string townName in profData._upgradeMaxTownFlag.Keys)
        {
            if(!profData._upgradeMaxTownFlag[townName])
            {
                hasAllUpgraded = false;
                break;
            }
        }
        
        if(hasAllUpgraded && profData._upgradeMaxTownFlag.Count >= 8)
        {
            Singleton.GetInstance()._achievementManager.IncrementAchievement("makeover");
        }
    }

    /// <summary>
    /// Builds "Station:level:level|Station:level..." using the enums' int values in dictionary
    /// enumeration order, e.g. A [1,0,0,0,0] and B [2,2,0,0,0] give "A:1:0:0:0:0|B:2:2:0:0:0".
    /// </summary>
    public void SaveToProfileManager()
    {
        string building = string.Empty;
        foreach(string stationName in _upgradeStationData.Keys)
        {
            // After the first station the string is never empty, because each station adds at
            // least its name and a colon, so the bar goes only between stations.
            if(building != string.Empty)
            {
                building += "|";
            }

            building += stationName + ":";
            for(int i = 0; i < _upgradeStationData[stationName].Count; ++i)
            {
                building += (int)_upgradeStationData[stationName][i];
                if ((i + 1) < _upgradeStationData[stationName].Count)
                {
                    building += ":";
                }
            }
        }

        ProfileManager.GetInstance().GetActiveProfile().SaveUpgrades(building);
    }

    /// <summary>
    /// For each station, swaps slot i and slot j whenever slot i is greater, which leaves the slots
    /// in descending order, e.g. [1,3,2] becomes [3,1,2] at i = 1 and then [3,2,1] at i = 2.
    /// </summary>
    private void SortUpgrade()
    {
        foreach (string stationname in _upgradeStationData.Keys)
        {
            for (int i = 0; i < _upgradeStationData[stationname].Count; ++i)
            {
                for (int j = 0; j < _upgradeStationData[stationname].Count; ++j)
                {
                    if (_upgradeStationData[stationname][i] > _upgradeStationData[stationname][j])
                    {
                        int temp = (int)_upgradeStationData[stationname][i];

                        _upgradeStationData[stationname][i] = _upgradeStationData[stationname][j];

                        _upgradeStationData[stationname][j] = (UpgradeLevel)temp;
                    }
                }
            }
        }
    }
}

/// <summary>
/// Three dictionaries share the XML "id" as key: the bank holds each target in value, the profile
/// entries hold progress, and the unlocked flags mark finished achievements.
/// </summary>
internal class AchievementManager
{
    /// <summary>
    /// Stores all the main achievements that player will have.
    /// </summary>
    private Dictionary<string, AchievementDetails>  _achievementBank = new Dictionary<string, AchievementDetails>();

    /// <summary>
    /// Stores the player's achievements.
    /// </summary>
    private Dictionary<string, AchievementDetails>  _profileAchiements = new Dictionary<string, AchievementDetails>();

    /// <summary>
    /// Represents whether an achievement is done or not for the player level.
    /// </summary>
    private Dictionary<string, bool> _profileAchiementsUnlocked = new Dictionary<string, bool>();

    /// <summary>
    /// Queue if there are two achievements being completed at the same time.
    /// </summary>
    private List<string>                            _popupQueue = new List<string>();

    /// <summary>
    /// Achievement Popup Panel.
    /// </summary>
    private AchievementPopup                        _popup;


    public AchievementManager()
    {
        PopulateBank();
    }

    /// <summary>
    /// Each Achievement element produces a bank entry holding the target and a separate profile
    /// entry that starts at value 0 and count 0 with the same item and count type.
    /// </summary>
    private void PopulateBank()
    {
        List<System.Xml.XmlNode> listNode = XMLParser.ParseXMLByElementName("Achievements/achievements",
            "Achievements",
            "Achievement");

        foreach(System.Xml.XmlNode xNode in listNode)
        {
            System.Xml.XmlAttributeCollection attributeCollection = xNode.Attributes;

            AchievementDetails details = new AchievementDetails();
            details.name = attributeCollection.GetNamedItem("id").Value;
            details.value = int.Parse(attributeCollection.GetNamedItem("value").Value);
            details.item = attributeCollection.GetNamedItem("item").Value;
            // Enum.Parse with this overload is case-sensitive and throws on a name that
            // AchievementCountType does not define.
            details.countType = (AchievementCountType)Enum.Parse(typeof(AchievementCountType),
                attributeCollection.GetNamedItem("count").Value);
            details.count = 0;

            AchievementDetails secondDetails = new AchievementDetails();
            secondDetails.name = details.name;
            secondDetails.value = 0;
            secondDetails.item = details.item;
            secondDetails.countType = details.countType;
            secondDetails.count = 0;

            // An id repeated in the XML makes these Add calls throw ArgumentException.
            _achievementBank.Add(details.name, details);
            _profileAchiements.Add(details.name, secondDetails);
            _profileAchiementsUnlocked.Add(details.name, false);
        }
        LoadPlayerProgression();
    }

    /// <summary>
    /// Clears the dictionaries because PopulateBank uses Add; the queue is cleared too, but the
    /// current _popup is kept.
    /// </summary>
    public void RepopulateBank()
    {
        _achievementBank.Clear();
        _profileAchiements.Clear();
        _profileAchiementsUnlocked.Clear();
        _popupQueue.Clear();
        PopulateBank();
    }

    /// <summary>
    /// Will use GamePlay datas from the profile manager.
    /// </summary>
    public void LoadPlayerProgression()
    {
        //If the dictionary doesnt exists yet.
        if(_profileAchiements == null)
        {
            return;
        }

        if(ProfileManager.GetInstance().GetActiveProfile() == null)
        {
            return;
        }

        //If the player progression hasn't started yet.
        string player = ProfileManager.GetInstance().GetActiveProfile().LoadAchievements();
        // A saved string shorter than two characters is treated as no progress, so every
        // achievement stays at 0.
        if (player.Length < 2)
        {
            UnityEngine.Debug.Log("No Profile achievements yet");
            return;
        }

        //now split all the achievements and parse individually.
        string[] achievements = player.Split('|');

        //now go through all the achievements.
        foreach(string achievement in achievements)
        {
            string[] parts = achievement.Split(':');
            if(parts.Length < 2)
            {
                //someone messed up?
                continue; //skip this achievement;
            }

            if(!_profileAchiements.ContainsKey(parts[0]))
            {
                continue; //doesnt exists anymore
            }

            AchievementDetails details = _profileAchiements[parts[0]];
            // int.Parse throws on text that is not a number, which stops the entries after this
            // one from loading.
            details.value = int.Parse(parts[1]);

            if (parts.Length == 3)
            {
                details.count = int.Parse(parts[2]);
            }

            //store the achievement status in the dictionary.
            _profileAchiements[parts[0]] = details;

            //if the value reaches the bank value, lets mark the achievement as unlocked.
            AchievementDetails achievementdetails = _profileAchiements[parts[0]];
            // Marks an achievement unlocked only when the saved value equals the bank target
            // exactly.
            if(achievementdetails.value == _achievementBank[parts[0]].value)
            {
                _profileAchiementsUnlocked[parts[0]] = true;
            }
        }
    }

    /// <summary>
    /// Call to add to the play of the player to increment achievements.
    /// </summary>
    public void IncrementAchievement(string name)
    {
        UnityEngine.Debug.Log("Incrementing achievemnet " + name);
        // The name must be a loaded id, since this indexer throws KeyNotFoundException for any
        // other name.
        if(_profileAchiementsUnlocked[name])
        {
            //prevent doing the achievement twice. 
            return;
        }

        AchievementDetails details = _profileAchiements[name];
        // The entry is read, incremented and stored back under the same key.
        ++details.value;
        _profileAchiements[name] = details;

        AchievementDetails newDetails = _profileAchiements[name];
        // With a target of 5, the fifth call unlocks and shows the popup; later calls return at
        // the unlocked check, so the value stays at 5.
        if (newDetails.value == _achievementBank[name].value)
        {
            _profileAchiementsUnlocked[name] = true;

            if (_popup != null)
            {
                //control the popup
                if(_popup._active)
                {
                    // While a popup is still showing, the new one waits in the queue and the
                    // current popup is told to call PlayNextQueue; saving happens here because
                    // this path returns before the save at the end.
                    _popupQueue.Add(name);
                    _popup.SetCallback("PlayNextQueue", this);
                    SaveAchievements();
                    return;
                }
                else
                {
                    // An inactive popup is destroyed before a new one replaces it.
                    _popup.DestroyPopup();
                    _popup = null;
                }
            }

            //now setup the achievementsPopup
            _popup = new AchievementPopup();
            _popup.Initialize(_profileAchiements[name]);
            _popup.SetupAchievement(Singleton.GetInstance()._stringManager.GetStringFromTable(name));
        }

        // Progress is saved on every increment, not only when an achievement unlocks.
        SaveAchievements();
    }

    /// <summary>
    /// Shows the first queued achievement and re-arms the callback only while more remain, e.g.
    /// queue [a, b]: shows a, sets the callback and leaves [b]; the next call shows b and leaves
    /// the queue empty.
    /// </summary>
    public void PlayNextQueue()
    {
        if (_popupQueue.Count <= 0)
        {
            return; //nothing to do here...
        }

        string achvmntString = _popupQueue[0];
        if (_popup != null)
        {
            _popup.DestroyPopup();
            _popup = null;
        }

        _popup = new AchievementPopup();
        _popup.Initialize(_profileAchiements[achvmntString]);
        _popup.SetupAchievement(Singleton.GetInstance()._stringManager.GetStringFromTable(achvmntString));

        if(_popupQueue.Count > 1)
        {
            _popup.SetCallback("PlayNextQueue", this);
        }

        //remove it from the queue
        _popupQueue.Remove(achvmntString);
    }

    /// <summary>
    /// Uses the same show-or-queue path as IncrementAchievement but leaves progress unchanged and
    /// saves nothing.
    /// </summary>
    public void TestShowAchievement(string name)
    {
        if (_popup != null)
        {
            //control the popup
            if (_popup._active)
            {
                _popupQueue.Add(name);
                _popup.SetCallback("PlayNextQueue", this);
                return;
            }
            else
            {
                _popup.DestroyPopup();
                _popup = null;
            }
        }

        //now setup the achievementsPopup
        _popup = new AchievementPopup();
        _popup.Initialize(_profileAchiements[name]);
        _popup.SetupAchievement(Singleton.GetInstance()._stringManager.GetStringFromTable(name));
    }

    private void SaveAchievements()
    {
        string statString = string.Empty;
        foreach(string key in _profileAchiements.Keys)
        {
            if(statString != string.Empty)
            {
                statString += "|";
            }
            // Always writes three pieces, so LoadPlayerProgression reads the count back as well.
            statString += key + ":" + _profileAchiements[key].value + ":" + _profileAchiements[key].count;
        }

        ProfileManager.GetInstance().GetActiveProfile().SaveAchievements(statString);
    }

    /// <summary>
    /// Returns a dictionary of the player's progression on the achievements.
    /// </summary>
    public Dictionary<string, AchievementDetails> GetPlayerAchievements()
    {
        // Returns the live dictionary, not a copy.
        return _profileAchiements;
    }

    /// <summary>
    /// Unknown names log a warning and count as not done instead of throwing.
    /// </summary>
    public bool IsAchievementDone(string name)
    {
        if(!_profileAchiementsUnlocked.ContainsKey(name))
        {
            UnityEngine.Debug.LogWarning("WARNING! Achievement item [" + name + "] does not exist but was still accessed!");
            return false;
        }

        return _profileAchiementsUnlocked[name];
    }

    /// <summary>
    /// Progress comes from live game data for most count types and the maximum from the count type,
    /// e.g. "3 / 10". An unlocked achievement always shows its maximum.
    /// </summary>
    public string GetProgressString(string name)
    {
        if(!_profileAchiements.ContainsKey(name))
        {
            return string.Empty;
        }

        AchievementDetails details = _profileAchiements[name];

        int progress = GetProgressCount(details);
        int maxCount = GetCountFromType(details.countType, _achievementBank[name].value);

        if(_profileAchiementsUnlocked[details.name])
        {
            progress = maxCount;
        }

        // The money type returns before the maximum check and shows only the amount, e.g. 123456
        // gives "$123,456" where the culture uses a comma as group separator.
        if(details.countType == AchievementCountType.MONEY_100K)
        {
            return progress.ToString("$#,0");
        }

        // A maximum of 0, which the NONE type gives, shows no progress text.
        if(maxCount == 0)
        {
            return string.Empty;
        }

        return progress + " / " + maxCount;
    }

    /// <summary>
    /// Gets the progress count of a given achievement.
    /// </summary>
    private int GetProgressCount(AchievementDetails det)
    {
        // Types without a case, such as VALUE and NONE, fall to the default and report the saved
        // incremented value.
        switch (det.countType)
        {
            case AchievementCountType.WEAPON_TYPE:
                {
                    // Stats are loaded fresh into a new object on every call.
                    MainCharacterStats stats = new MainCharacterStats();
                    stats.loadStats();
                    return stats.UpgradeWeaponLevel;
                }
            case AchievementCountType.EQUIPMENT_TYPE:
                {
                    MainCharacterStats stats = new MainCharacterStats();
                    stats.loadStats();
                    return stats.UpgradeEquipmentLevel;
                }
            case AchievementCountType.TOWN_MAX:
                {
                    //return the number of towns the profile has started
                    return Singleton.GetInstance()._playerData.GetTownsFinishedCount() + 1;
                }
            case AchievementCountType.ZOMBIE_TYPES:
                {
                    //return the number of unique zombies.
                    return ProfileManager.GetInstance().GetActiveProfile()._zombiesPlayed.Count;
                }
            case AchievementCountType.STATION_TYPES:
                {
                    return Singleton.GetInstance()._buyableManager.GetStationsBought();
                }
            case AchievementCountType.GRAVEYARD_GAMES:
                {
                    return Singleton.GetInstance()._minigameManager.GetGraveyardGamesPlayed();
                }
            case AchievementCountType.LEVEL_EXPERT:
                {
                    return Singleton.GetInstance()._playerData.GetLevelsInExpert();
                }
            case AchievementCountType.LEVEL_PERFECT:
                {
                    return Singleton.GetInstance()._playerData.GetLevelsPerfect();
                }
            case AchievementCountType.MONEY_100K:
                {
                    return (int)ProfileManager.GetInstance().GetActiveProfile().GetEarnedMoney();
                }
            default:
                return det.value;
        }
    }

    /// <summary>
    /// VALUE uses the bank target passed in, the weapon and equipment types are capped at 3, money
    /// at 100000, and types without a case reach the final return of 1.
    /// </summary>
    private int GetCountFromType(AchievementCountType countType, int defaultValue)
    {
        switch (countType)
        {
            case AchievementCountType.NONE:
                {
                    return 0;
                }
            case AchievementCountType.VALUE:
                {
                    return defaultValue;
                }
            case AchievementCountType.TOWN_MAX:
                {
                    return Singleton.GetInstance()._qlsManager._levels.Count;
                }
            case AchievementCountType.STATION_TYPES:
                {
                    return Singleton.GetInstance()._buyableManager.GetBuyableStations();
                }
            case AchievementCountType.ZOMBIE_TYPES:
                {
                    return Singleton.GetInstance()._qdsManager._customerDetailsMap.Count;
                }
            case AchievementCountType.WEAPON_TYPE:
                {
                    return 3;
                }
            case AchievementCountType.EQUIPMENT_TYPE:
                {
                    return 3;
                }
            case AchievementCountType.GRAVEYARD_GAMES:
                {
                    return Singleton.GetInstance()._minigameManager.GetGraveyardGamesCount();
                }
            case AchievementCountType.LEVEL_EXPERT:
            case AchievementCountType.LEVEL_PERFECT:
                {
                    return Singleton.GetInstance()._qlsManager.GetLevelCount();
                }
            case AchievementCountType.MONEY_100K:
                {
                    return 100000;
                }
            default:
                break;            
        }

        return 1;
    }

    /// <summary>
    /// Gets the number of unlocked achievements
    /// </summary>
    public int GetUnlockedAchievementsCount()
    {
        // Counts true flags, so it only includes achievements that were loaded as unlocked or
        // reached their target.
        int count = 0;
        foreach(bool unlocked in _profileAchiementsUnlocked.Values)
        {
            if(unlocked)
            {
                ++count;
            }
        }

        return count;
    }
}

/// <summary>
/// Keeps at most one AnimatedPopup per name until Clear empties the dictionary.
/// </summary>
internal class AnimatedPopupManager
{
    private Dictionary<string, AnimatedPopup> _activePopups;

    public AnimatedPopupManager()
    {
        _activePopups = new Dictionary<string, AnimatedPopup>();
    }

    public void InitializePopup(string name, bool autoDestroy = true)
    {
        // A second request for an active name logs a warning and keeps the existing popup instead
        // of replacing it.
        if(_activePopups.ContainsKey(name))
        {
            UnityEngine.Debug.LogWarning("Popup already active. " + name);
            return;
        }

        AnimatedPopup popup = new AnimatedPopup();
        popup.Initialize(name, autoDestroy);
        _activePopups.Add(name, popup);
    }

    public void PlayPopup(string name)
    {
        if(!_activePopups.ContainsKey(name))
        {
            UnityEngine.Debug.LogWarning("Popup does not exist. " + name);
            return;
        }

        _activePopups[name].Play();
    }

    /// <summary>
    /// Destroys every popup before emptying the dictionary, after which the same names can be
    /// initialized again.
    /// </summary>
    public void Clear()
    {
        foreach(AnimatedPopup popup in _activePopups.Values)
        {
            popup.Destroy();
        }

        _activePopups.Clear();
    }

    /// <summary>
    /// Forwards the target object, method name and arguments to the named popup; an unknown name
    /// only logs a warning.
    /// </summary>
    public void SetCallBack(string name, object parent, string callbackfunction, object[] param)
    {
        if(!_activePopups.ContainsKey(name))
        {
            UnityEngine.Debug.LogWarning("Popup does not exist. " + name);
            return;
        }

        _activePopups[name].SetCallback(parent, callbackfunction, param);
    }

    /// <summary>
    /// An unknown name is skipped without the warning that PlayPopup and SetCallBack log.
    /// </summary>
    public void Update(string name)
    {
        if(_activePopups.ContainsKey(name))
        {
            _activePopups[name].Update();
        }
    }
}
