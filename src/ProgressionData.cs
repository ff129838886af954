/*
 * Tracks progress per town. For each town name there is a list of level states plus parallel lists
 * of score, served and escaped counts, and a separate score table keyed by six fixed grave game
 * names and indexed by town. PopulateData rebuilds everything from a map of town name to level
 * count, both at construction and in ResetAllData. The Update...Dictionary methods swap in whole
 * tables, and the getters hand out the live lists, so editing a returned list changes this object.
 * The counting methods walk towns in the dictionary's enumeration order and stop at the first
 * unfinished level.
 */
using UnityEngine;
using System.Collections.Generic;

class ProgressionData
{
    private Dictionary<string, List<int>> _levelDictionaryScore = new Dictionary<string, List<int>>();
    private Dictionary<string, List<int>> _levelDictionaryServed = new Dictionary<string, List<int>>();
    private Dictionary<string, List<int>> _levelDictionaryEscaped = new Dictionary<string, List<int>>();
    private Dictionary<string, List<int>> _levelDictionaryGraveTownScore = new Dictionary<string, List<int>>();
    /// <summary>
    /// Per town, one state per level; levels are addressed by zero-based index.
    /// </summary>
    private Dictionary<string, List<levelState>> _levelDictionary = new Dictionary<string, List<levelState>>();
    /// <summary>
    /// Town names in the order they were added, so a town's position here is the town index used by
    /// the grave score table.
    /// </summary>
    private List<string> _levelNames = new List<string>();

    public ProgressionData(Dictionary<string, int> data)
    {
        PopulateData(data);
    }

    private void PopulateData(Dictionary<string, int> data)
    {
        Dictionary<string, int> levelsPerTown = data;
        // Every table is cleared before the rebuild, which lets ResetAllData reuse this method on
        // an object that already holds data.
        _levelDictionary.Clear();
        _levelDictionaryScore.Clear();
        _levelDictionaryServed.Clear();
        _levelDictionaryEscaped.Clear();
        _levelDictionaryGraveTownScore.Clear();
        _levelNames.Clear();

        foreach (KeyValuePair<string, int> kvp in levelsPerTown)
        {
            _levelDictionary.Add(kvp.Key, new List<levelState>());
            _levelDictionaryScore.Add(kvp.Key, new List<int>());
            _levelDictionaryServed.Add(kvp.Key, new List<int>());
            _levelDictionaryEscaped.Add(kvp.Key, new List<int>());
            _levelNames.Add(kvp.Key);
            // Each town gets kvp.Value entries starting at NOT_FINISHED or 0, e.g. {"A": 3} gives
            // four lists of three; a count of zero or less leaves them empty.
            for (int i = 0; i < kvp.Value; i++)
            {
                _levelDictionary[kvp.Key].Add(levelState.NOT_FINISHED);
                _levelDictionaryScore[kvp.Key].Add(0);
                _levelDictionaryServed[kvp.Key].Add(0);
                _levelDictionaryEscaped[kvp.Key].Add(0);
            }
        }

        // Grave rows are fixed names, and each gets one zero per town, e.g. four towns give six
        // lists of four zeros.
        _levelDictionaryGraveTownScore.Add("WHACKA", new List<int>());
        _levelDictionaryGraveTownScore.Add("WHACKB", new List<int>());
        _levelDictionaryGraveTownScore.Add("STONEDEFA", new List<int>());
        _levelDictionaryGraveTownScore.Add("STONEDEFB", new List<int>());
        _levelDictionaryGraveTownScore.Add("ARRANGEA", new List<int>());
        _levelDictionaryGraveTownScore.Add("ARRANGEB", new List<int>());
        for (int i = 0; i < _levelNames.Count; i++)
        {
            _levelDictionaryGraveTownScore["WHACKA"].Add(0);
            _levelDictionaryGraveTownScore["WHACKB"].Add(0);
            _levelDictionaryGraveTownScore["STONEDEFA"].Add(0);
            _levelDictionaryGraveTownScore["STONEDEFB"].Add(0);
            _levelDictionaryGraveTownScore["ARRANGEA"].Add(0);
            _levelDictionaryGraveTownScore["ARRANGEB"].Add(0);
        }
    }

    public void ResetAllData()
    {
        // Without the manager nothing is reset and the current data stays as it is.
        if (Singleton.GetInstance()._qlsManager == null)
            return;

        PopulateData(Singleton.GetInstance()._qlsManager.GetLevelsPerTown());
    }

    public Dictionary<string, List<levelState>> GetLevelDictionary()
    {
        return _levelDictionary;
    }

    public int GetScoreAtLevel(string townname, int levelIdx)
    {
        int score = 0;
        if (_levelDictionaryScore.ContainsKey(townname))
        {
            // Both bounds are checked, so a missing town, a negative index or an index past the
            // end all return 0.
            if (_levelDictionaryScore[townname].Count > levelIdx &&
                levelIdx >= 0)
            {
                score = _levelDictionaryScore[townname][levelIdx];
            }
        }
        return score;
    }

    public int GetGraveScore(string graveName, int tonwIndex)
    {
        int score = 0;
        if (_levelDictionaryGraveTownScore.ContainsKey(graveName))
        {
            // The second argument is a town's position in _levelNames, not a level index.
            if (_levelDictionaryGraveTownScore[graveName].Count > tonwIndex && tonwIndex >= 0)
            {
                score = _levelDictionaryGraveTownScore[graveName][tonwIndex];
            }
        }
        return score;
    }
    
    public List<int> GetScoreListAtLevel(string townname)
    {
        // Returns the stored list itself, or null for an unknown town.
        List<int> score =null;
        if (_levelDictionaryScore.ContainsKey(townname))
            score = _levelDictionaryScore[townname];
        return score;
    }

    public List<int> GetServedListAtLevel(string townname)
    {
        List<int> score = null;
        if (_levelDictionaryServed.ContainsKey(townname))
            score = _levelDictionaryServed[townname];
        return score;
    }

    public List<int> GetEscapedListAtLevel(string townname)
    {
        List<int> score = null;
        if (_levelDictionaryEscaped.ContainsKey(townname))
            score = _levelDictionaryEscaped[townname];
        return score;
    }

    public void UpdateScoreAtLevel(string townname, int levelIdx, int score)
    {
        // Unknown towns and indexes past the end are ignored without an error; a negative index is
        // not checked, so List throws ArgumentOutOfRangeException.
        if (_levelDictionaryScore.ContainsKey(townname))
            if (_levelDictionaryScore[townname].Count > levelIdx)
                _levelDictionaryScore[townname][levelIdx] = score;
    }

    public void UpdateScoreAtGraveTown(string gravename, int townIdx, int score)
    {
        if (_levelDictionaryGraveTownScore.ContainsKey(gravename))
            if (_levelDictionaryGraveTownScore[gravename].Count > townIdx)
                _levelDictionaryGraveTownScore[gravename][townIdx] = score;
    }

    public void UpdateEscapeAtLevel(string townname, int levelIdx, int score)
    {
        if (_levelDictionaryEscaped.ContainsKey(townname))
            if (_levelDictionaryEscaped[townname].Count > levelIdx)
                _levelDictionaryEscaped[townname][levelIdx] = score;
    }

    public void UpdateServedAtLevel(string townname, int levelIdx, int score)
    {
        if (_levelDictionaryServed.ContainsKey(townname))
            if (_levelDictionaryServed[townname].Count > levelIdx)
                _levelDictionaryServed[townname][levelIdx] = score;
    }

    public int GetServeddAtLevel(string townname, int levelIdx)
    {
        int score = 0;
        if (_levelDictionaryServed.ContainsKey(townname))
        {
            // Only the upper bound is checked here, unlike GetScoreAtLevel, so a negative index
            // throws.
            if (_levelDictionaryServed[townname].Count > levelIdx)
            {
                score = _levelDictionaryServed[townname][levelIdx];
            }
        }
        return score;
    }

    public int GetEscapedAtLevel(string townname, int levelIdx)
    {
        int score = 0;
        if (_levelDictionaryEscaped.ContainsKey(townname))
        {
            if (_levelDictionaryEscaped[townname].Count > levelIdx)
            {
                score = _levelDictionaryEscaped[townname][levelIdx];
            }
        }
        return score;
    }

    public void UpdateDictionary(Dictionary<string, List<levelState>> updated)
    {
        // The caller's dictionary becomes this object's storage with no copy, and _levelNames is
        // not rebuilt to match its keys.
        _levelDictionary = updated;
    }

    public void UpdateScoreDictionary(Dictionary<string, List<int>> updated)
    {
        _levelDictionaryScore = updated;
    }

    public void UpdateGraveScoreDictionary(Dictionary<string, List<int>> updated)
    {
        _levelDictionaryGraveTownScore = updated;
    }

    public void UpdateServedDictionary(Dictionary<string, List<int>> updated)
    {
        _levelDictionaryServed = updated;
    }

    public void UpdateEscapedDictionary(Dictionary<string, List<int>> updated)
    {
        _levelDictionaryEscaped = updated;
    }

    public List<levelState> GetLevelDetails(string townname)
    {
        List<levelState> list = null;
        if (_levelDictionary.ContainsKey(townname))
        {
            list = _levelDictionary[townname];
        }
        return list;
    }

    public List<string> GetLevelNames()
    {
        return _levelNames;
    }

    /// <summary>
    /// Counts towns, from the start, whose levels contain no NOT_FINISHED, stopping at the first
    /// town that does; e.g. A [done, done], B [done, NOT_FINISHED], C [done] gives 1. A town with
    /// an empty list counts as finished.
    /// </summary>
    public int GetTownsFinishedCount()
    {
        int count = 0;
        foreach (string townname in _levelDictionary.Keys)
        {
            foreach(levelState state in _levelDictionary[townname])
            {
                if(state == levelState.NOT_FINISHED)
                   return count;
            }
            count++;
        }
        return count;
    }

    /// <summary>
    /// Counts EXPERT or PERFECT levels across towns, but returns at the first NOT_FINISHED level,
    /// e.g. A [EXPERT, NOT_FINISHED, PERFECT] gives 1.
    /// </summary>
    public int GetLevelsInExpert()
    {
        int count = 0;
        foreach (string townname in _levelDictionary.Keys)
        {
            foreach (levelState state in _levelDictionary[townname] )
            {
                if (state == levelState.NOT_FINISHED)
                    return count;

                if (state == levelState.EXPERT || state == levelState.PERFECT)
                    count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Same walk as GetLevelsInExpert, but only PERFECT levels are counted.
    /// </summary>
    public int GetLevelsPerfect()
    {
        int count = 0;
        foreach (string townname in _levelDictionary.Keys)
        {
            foreach (levelState state in _levelDictionary[townname])
            {
                if (state == levelState.NOT_FINISHED)
                    return count;

                if (state == levelState.PERFECT)
                    count++;
            }
        }
        return count;
    }
}
