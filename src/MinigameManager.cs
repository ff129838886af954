/*
 * Loads minigame data from three XML files when constructed and then answers lookups and launches
 * minigames. First it reads the cash value of each microgame, then the minigame slots of each
 * town, then the ordered list of level folder names that lets an index stand in for a town name.
 * PlayMinigame records the active level in the player profile, writes the target scene state into
 * the Singleton, and attaches a Transition. It also compares the profile's played count with the
 * total number of town slots loaded here to decide on the achievement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

internal class MinigameManager
{
#region Private Declarations
	/// <summary>
	/// Maps each town name to a table of its minigame slots, keyed by the "at" position; a repeated
	/// town name or a repeated position within one town makes Add throw while the constructor runs.
	/// </summary>
	private Dictionary<string, Dictionary<int, MinigameData>> _minigames = new Dictionary<string, Dictionary<int, MinigameData>>();
	private List< string > _minigameProgressList = new List<string>();
	/// <summary>
	/// Folder names in file order, so list index i resolves to the town key used by the index
	/// overload of GetMinigameDetailsAtTown.
	/// </summary>
	private List<string> _levelFileNames = new List<string>();
	private Dictionary < string, int > _minigamesCash = new Dictionary<string, int>();
	/// <summary>
	/// Translates the enum into the name used as the key in _minigamesCash; a value missing from
	/// either table makes GetCash return 0.
	/// </summary>
	private System.Collections.Generic.Dictionary< eMinigamesType, string > _microgameMap =new Dictionary<eMinigamesType, string>(); 
	/// <summary>
	/// Counts every TownLevel entry across all towns, including repeats of the same minigame,
	/// unlike the deduplicated _minigameProgressList.
	/// </summary>
	private int GRAVEYARD_GAMES_COUNT = 0;
#endregion
	/// <summary>
	/// Constructor of MinigameManager
	/// </summary>
	public MinigameManager()
	{

		_microgameMap.Add(eMinigamesType.FORMALIN ,"Formalin Mixture");
		_microgameMap.Add(eMinigamesType.FACEFIX, "Zombie Retouch");
		_microgameMap.Add(eMinigamesType.SUITUP, "Select Clothes");
		_microgameMap.Add(eMinigamesType.CASKET, "Casket Cleaning");
		_microgameMap.Add(eMinigamesType.ZOMBIFIX, "Body Fixing");

        List<XmlNode> _minigamesAtTown = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "microgames", "microgame");
        foreach(XmlNode _node in _minigamesAtTown)
        {
            XmlAttributeCollection _microGameAttributes = _node.Attributes;
            // int.Parse throws on a cash value that is not a number, and a repeated name throws on
            // Add.
            _minigamesCash.Add(_microGameAttributes.GetNamedItem("name").Value, int.Parse(_microGameAttributes.GetNamedItem("cash").Value));
        }


		_minigamesAtTown = XMLParser.ParseXMLByElementName("Images/LevelDetails/minigame_entry", "Minigames", "Town"); 

		foreach(XmlNode node in _minigamesAtTown)
		{
			{
				XmlAttributeCollection nodeAttr = node.Attributes;
				string townName = nodeAttr.GetNamedItem("name").Value;

				_minigames.Add(townName, new Dictionary<int, MinigameData>());
				

					foreach (XmlNode childNode in node)
					{
						// Children with any other element name are skipped and are not counted.
						if (childNode.Name == "TownLevel")
						{
							XmlAttributeCollection childNodeAttr = childNode.Attributes;

							string minigame = childNodeAttr.GetNamedItem("minigame").Value;
							int _levelId = int.Parse(childNodeAttr.GetNamedItem("level").Value);
							int _position = int.Parse(childNodeAttr.GetNamedItem("at").Value);
							GRAVEYARD_GAMES_COUNT++;
							

							_minigames[townName].Add(_position, new MinigameData(_levelId, minigame));

							// Keeps each minigame name once, in the order it was first seen.
							if (!_minigameProgressList.Contains(minigame))
								_minigameProgressList.Add(minigame);

								

						}
					}
               
				
			}
		}

		_minigamesAtTown = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/levelsets", "Levels", "LevelData");
		for (int i = 0 ; i < _minigamesAtTown.Count ; i++)
		{
			XmlAttributeCollection nodeAttr = _minigamesAtTown[i].Attributes;
			_levelFileNames.Add ( nodeAttr.GetNamedItem("foldername").Value);
		}


	}

	public  int GetGraveyardGamesCount()
	{
		return GRAVEYARD_GAMES_COUNT;
	}

	public int GetGraveyardGamesPlayed()
	{
		// Counts distinct active levels recorded by PlayMinigame, not individual plays.
		return ProfileManager.GetInstance().GetActiveProfile()._graveyardGamesPlayed.Count;
	}

	/// <summary>
	/// Returns cash for given microgame
	/// </summary>
	/// <returns>
	/// The cash.
	/// </returns>
	/// <param name='name'>
	/// Name.
	/// </param>
	public int GetCash(eMinigamesType name)
	{
		int cashValue =0;
		if(_microgameMap.ContainsKey(name) && _minigamesCash.ContainsKey(_microgameMap[name]))
			cashValue = _minigamesCash[_microgameMap[name]];

		return cashValue;
	}
	/// <summary>
	/// Gets the minigame details at town.
	/// </summary>
	/// <returns>
	/// The minigame details at town.
	/// </returns>
	/// <param name='idx'>
	/// Index of the town's level set
	/// </param>
	public Dictionary< int , MinigameData > GetMinigameDetailsAtTown( int idx)
	{
		Dictionary< int , MinigameData> result = null;
		// An idx outside _levelFileNames throws; a folder name with no matching town returns null.
		// On a match the caller gets the internal table itself, so changes to it show here.
		if (_minigames.ContainsKey(_levelFileNames[idx]))
		{
			result = _minigames[_levelFileNames[idx]];
		}

		return result;
	}

	public Dictionary< int , MinigameData > GetMinigameDetailsAtTown(string townname)
	{
		Dictionary< int , MinigameData> result = null;
		if (_minigames.ContainsKey(townname))
		{
			result = _minigames[townname];
		}
		
		return result;
	}

	/// <summary>
	/// Plays the minigame.
	/// </summary>
	/// <param name='minigame'>
	/// Minigame is the name or the identifier for the minigame.
	/// </param>
	public void PlayMinigame(string minigame, GameObject go, int minigameLevel)
	{
		string activeLevel = Singleton.GetInstance()._activeLevel;
		// The level is added and the profile saved only the first time it is played.
		if(!(ProfileManager.GetInstance().GetActiveProfile()._graveyardGamesPlayed.Contains(activeLevel)))
		{
			ProfileManager.GetInstance().GetActiveProfile()._graveyardGamesPlayed.Add(activeLevel);
			ProfileManager.GetInstance().GetActiveProfile().SaveGraveyardInfo();
		}
		Debug.Log("Play minigame");
		// The current level and town are copied before the branches below overwrite them.
		Singleton.GetInstance()._tempLevel = Singleton.GetInstance()._currentLevelInTown;
		Singleton.GetInstance()._tempTown = Singleton.GetInstance()._currentTown;
		Singleton.GetInstance()._loadedMiniGame = minigame;
		Singleton.GetInstance()._loadedMiniGameLevel = minigameLevel;
		int _maxMinigameTown = 7;
        // Exact matches are checked before the substring matches, and the first hit wins. Names
        // matching nothing leave the level, town and _minigame unchanged. For example, WHACKB in
        // town 9 gives level 2 and town 7; ARRANGE never clamps the town.
        if (minigame == "WHACKA")
        {
            Singleton.GetInstance()._currentLevelInTown = 1;
            if (Singleton.GetInstance()._currentTown > _maxMinigameTown) Singleton.GetInstance()._currentTown = _maxMinigameTown;
            Singleton.GetInstance()._minigame = "Exterior";
        }
        else if (minigame == "WHACKB")
        {
            Singleton.GetInstance()._currentLevelInTown = 2;
            if (Singleton.GetInstance()._currentTown > _maxMinigameTown) Singleton.GetInstance()._currentTown = _maxMinigameTown;
            Singleton.GetInstance()._minigame = "WhackAMole";
        }
        else if (minigame.Contains("STONEDEF"))
        {
            Singleton.GetInstance()._currentLevelInTown = 1;
            if (Singleton.GetInstance()._currentTown > _maxMinigameTown) Singleton.GetInstance()._currentTown = _maxMinigameTown;
            Singleton.GetInstance()._minigame = "StoneDef";
        }
        else if (minigame.Contains("ARRANGE"))
        {
            Singleton.GetInstance()._currentLevelInTown = 1;
            Singleton.GetInstance()._minigame = "ArrangeZombies";
        }

    Transition _returnScene = go.AddComponent<Transition>();
    _returnScene.Initialize(false, "Minigame");

		if (_minigameProgressList.Count == 0)
			Debug.LogWarning("NO MINIGAMES LOADED!");
		else if (GetGraveyardGamesPlayed() >= GetGraveyardGamesCount())
		{
			Singleton.GetInstance()._achievementManager.IncrementAchievement("graveyard");
		}




	}
}
