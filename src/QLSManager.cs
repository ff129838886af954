using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The list of towns and levels, read from Images/LevelDetails/levels. Each Town element names a
/// town folder (e.g. "funeraria_level_") and its music; its Level elements are named by the folder
/// plus the level number, level 0 of a town being its tutorial, and an optional Arrangement
/// element holds the town's zombie arrangement game. Level elements directly under the root are
/// levels of no town (the graveyard games' "grave_1", "stonedef_1", ...).
/// </summary>
class QLSManager
{
	private const string LevelListPath = "Images/LevelDetails/levels";

	/// <summary>
	/// The town folder names, in the order of the towns.
	/// </summary>
	public List<string> _levels = new List<string>();

	private List<string> _bgm = new List<string>();

	/// <summary>
	/// Town folder name to the number of its levels from 1 on; the tutorial level 0 is not
	/// counted, as it has no place in the progression lists.
	/// </summary>
	private Dictionary<string, int> _levelsPerTown = new Dictionary<string, int>();

	private Dictionary<string, LevelDetails> _levelDetails = new Dictionary<string, LevelDetails>();

	private Dictionary<string, LevelDetails> _arrangeLevelDetails = new Dictionary<string, LevelDetails>();

	public QLSManager()
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(Resources.Load(LevelListPath).ToString());

		foreach (XmlNode node in doc.DocumentElement)
		{
			if (node.Name == "Town")
			{
				string town = node.Attributes.GetNamedItem("name").Value;
				_levels.Add(town);
				_bgm.Add(node.Attributes.GetNamedItem("bgm").Value);

				int count = 0;
				foreach (XmlNode child in node)
				{
					if (child.Name == "Level")
					{
						LevelDetails details = ReadDetails(child, false);
						_levelDetails.Add(details.GetLevelName(), details);
						if (details.GetLevelName() != town + "0")
						{
							count++;
						}
					}
					else if (child.Name == "Arrangement")
					{
						_arrangeLevelDetails.Add(town, ReadDetails(child, true));
					}
				}
				_levelsPerTown.Add(town, count);
			}
			else if (node.Name == "Level")
			{
				LevelDetails details = ReadDetails(node, false);
				_levelDetails.Add(details.GetLevelName(), details);
			}
		}
	}

	/// <summary>
	/// A level's customers are Customer elements each followed by its MoveQueue; an arrangement's
	/// are lone Customer elements. StationVisibility elements hide or show station slots.
	/// </summary>
	private LevelDetails ReadDetails(XmlNode node, bool arrangement)
	{
		LevelDetails details = new LevelDetails(node.Attributes);
		if (!arrangement)
		{
			details.SetLevel(node);
		}
		foreach (XmlNode child in node)
		{
			if (child.Name == "StationVisibility")
			{
				details.SetStationVisibility(child);
			}
			else if (arrangement)
			{
				details.SetArrangementLevel(child);
			}
		}
		return details;
	}

	/// <summary>
	/// Null for a level name not in the list.
	/// </summary>
	public LevelDetails GetLevelDetails(string levelName)
	{
		LevelDetails details;
		if (_levelDetails.TryGetValue(levelName, out details))
		{
			return details;
		}
		return null;
	}

	/// <summary>
	/// The arrangement game of the town; null when the town has none.
	/// </summary>
	public LevelDetails GetArrangeLevelDetails(string town)
	{
		LevelDetails details;
		if (_arrangeLevelDetails.TryGetValue(town, out details))
		{
			return details;
		}
		return null;
	}

	/// <summary>
	/// The music file of the town (by town index), under audio/music/.
	/// </summary>
	public string GetBGM(int town)
	{
		return _bgm[town];
	}

	/// <summary>
	/// The number of levels of all towns, tutorials not counted.
	/// </summary>
	public int GetLevelCount()
	{
		int count = 0;
		foreach (int townCount in _levelsPerTown.Values)
		{
			count += townCount;
		}
		return count;
	}

	/// <summary>
	/// The number of the town's levels from 1 on, which is also its last level number.
	/// </summary>
	public int GetLevelCountInTown(string town)
	{
		return _levelsPerTown[town];
	}

	public Dictionary<string, int> GetLevelsPerTown()
	{
		return _levelsPerTown;
	}
}
