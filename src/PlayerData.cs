using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// The game's key/value save store. Global keys (the profile list, the active user, the options)
/// are kept in one file and each player's keys in a file of its own, all in the folder
/// "ParlourSaves" of the user's local data directory. A file holds one "key=value" line per key,
/// split at the first '='; a backslash in a value is written as "\\" and a line break as "\n".
/// Every file is read back on the first GetInstance. Set methods change only memory: the values
/// reach the disk on WriteToFile (global keys) or WriteToFilePlayer (one player's keys).
/// </summary>
public class PlayerData
{
	private const string MainFileName = "playerdata.txt";
	private const string PlayerFilePrefix = "player_";
	private const string FileExtension = ".txt";

	private static PlayerData _instance;

	private Dictionary<string, string> _globalValues;

	private Dictionary<string, Dictionary<string, string>> _playerValues = new Dictionary<string, Dictionary<string, string>>();

	/// <summary>
	/// A file that does not read back is taken as empty; CorruptDataChecker has normally removed
	/// such files before the first call.
	/// </summary>
	private PlayerData()
	{
		_globalValues = ReadFile(MainFilePath());
		if (_globalValues == null)
		{
			_globalValues = new Dictionary<string, string>();
		}
		foreach (string player in SavedPlayers())
		{
			Dictionary<string, string> values = ReadFile(PlayerFilePath(player));
			if (values == null)
			{
				values = new Dictionary<string, string>();
			}
			_playerValues.Add(player, values);
		}
	}

	public static PlayerData GetInstance()
	{
		if (_instance == null)
		{
			_instance = new PlayerData();
		}
		return _instance;
	}

	#region Global keys
	/// <summary>
	/// A key never set gives the default.
	/// </summary>
	public string GetString(string key, string defaultValue)
	{
		string value;
		if (_globalValues.TryGetValue(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public int GetInt(string key, int defaultValue)
	{
		string value;
		if (_globalValues.TryGetValue(key, out value))
		{
			return int.Parse(value, CultureInfo.InvariantCulture);
		}
		return defaultValue;
	}

	public float GetFloat(string key, float defaultValue)
	{
		string value;
		if (_globalValues.TryGetValue(key, out value))
		{
			return float.Parse(value, CultureInfo.InvariantCulture);
		}
		return defaultValue;
	}

	public bool HasKey(string key)
	{
		return _globalValues.ContainsKey(key);
	}

	public void SetString(string key, string value)
	{
		_globalValues[key] = value;
	}

	public void SetInt(string key, int value)
	{
		_globalValues[key] = value.ToString(CultureInfo.InvariantCulture);
	}

	public void SetFloat(string key, float value)
	{
		_globalValues[key] = value.ToString("R", CultureInfo.InvariantCulture);
	}

	public void WriteToFile()
	{
		WriteFile(MainFilePath(), _globalValues);
	}
	#endregion

	#region Per-player keys
	/// <summary>
	/// A key never set for the player, or a player with no data at all, gives the default.
	/// </summary>
	public string GetPlayerString(string player, string key, string defaultValue)
	{
		string value = FindPlayerValue(player, key);
		if (value == null)
		{
			return defaultValue;
		}
		return value;
	}

	public int GetPlayerInt(string player, string key, int defaultValue)
	{
		string value = FindPlayerValue(player, key);
		if (value == null)
		{
			return defaultValue;
		}
		return int.Parse(value, CultureInfo.InvariantCulture);
	}

	public float GetPlayerFloat(string player, string key, float defaultValue)
	{
		string value = FindPlayerValue(player, key);
		if (value == null)
		{
			return defaultValue;
		}
		return float.Parse(value, CultureInfo.InvariantCulture);
	}

	public void SetPlayerString(string player, string key, string value)
	{
		PlayerValues(player)[key] = value;
	}

	public void SetPlayerInt(string player, string key, int value)
	{
		PlayerValues(player)[key] = value.ToString(CultureInfo.InvariantCulture);
	}

	public void SetPlayerFloat(string player, string key, float value)
	{
		PlayerValues(player)[key] = value.ToString("R", CultureInfo.InvariantCulture);
	}

	public void WriteToFilePlayer(string player)
	{
		WriteFile(PlayerFilePath(player), PlayerValues(player));
	}

	/// <summary>
	/// Gives the player a file of its own. Keys already staged for the player are kept and
	/// written with it.
	/// </summary>
	public void AddPlayer(string player)
	{
		WriteToFilePlayer(player);
	}

	/// <summary>
	/// Drops every key of the player from memory; the file changes on the next write or goes
	/// with DeletePlayerData.
	/// </summary>
	public void DeletePlayerAll(string player)
	{
		if (_playerValues.ContainsKey(player))
		{
			_playerValues[player].Clear();
		}
	}

	/// <summary>
	/// Removes the player from the store and deletes its file, so nothing of the player is left
	/// and a new player of the same name starts from the defaults.
	/// </summary>
	public void DeletePlayerData(string player)
	{
		_playerValues.Remove(player);
		string file = PlayerFilePath(player);
		if (File.Exists(file))
		{
			File.Delete(file);
		}
	}

	private string FindPlayerValue(string player, string key)
	{
		Dictionary<string, string> values;
		string value;
		if (_playerValues.TryGetValue(player, out values) && values.TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}

	private Dictionary<string, string> PlayerValues(string player)
	{
		Dictionary<string, string> values;
		if (!_playerValues.TryGetValue(player, out values))
		{
			values = new Dictionary<string, string>();
			_playerValues.Add(player, values);
		}
		return values;
	}
	#endregion

	#region Save files
	/// <summary>
	/// The one folder of every save file. DoNotVerify keeps the path when the data directory
	/// does not exist yet (it is created on the first write) instead of giving an empty one.
	/// </summary>
	internal static string SaveFolder()
	{
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ParlourSaves");
	}

	internal static string MainFilePath()
	{
		return Path.Combine(SaveFolder(), MainFileName);
	}

	internal static string PlayerFilePath(string player)
	{
		return Path.Combine(SaveFolder(), PlayerFilePrefix + player + FileExtension);
	}

	/// <summary>
	/// The names of the players that have a file in the save folder.
	/// </summary>
	internal static List<string> SavedPlayers()
	{
		List<string> players = new List<string>();
		if (!Directory.Exists(SaveFolder()))
		{
			return players;
		}
		foreach (string file in Directory.GetFiles(SaveFolder(), PlayerFilePrefix + "*" + FileExtension))
		{
			string name = Path.GetFileName(file);
			players.Add(name.Substring(PlayerFilePrefix.Length, name.Length - PlayerFilePrefix.Length - FileExtension.Length));
		}
		return players;
	}

	/// <summary>
	/// Reads a save file back: its keys and values, an empty set when there is no file, or null
	/// when the file does not read back, that is when a non-empty line has no key before a '=' or
	/// its value holds a backslash that is not "\\" or "\n".
	/// </summary>
	internal static Dictionary<string, string> ReadFile(string path)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		if (!File.Exists(path))
		{
			return values;
		}
		foreach (string line in File.ReadAllText(path).Split('\n'))
		{
			if (line == string.Empty)
			{
				continue;
			}
			int split = line.IndexOf('=');
			if (split <= 0)
			{
				return null;
			}
			string value = Unescape(line.Substring(split + 1));
			if (value == null)
			{
				return null;
			}
			values[line.Substring(0, split)] = value;
		}
		return values;
	}

	/// <summary>
	/// Writes the whole file again, one "key=value" line per key, creating the folder if needed.
	/// </summary>
	internal static void WriteFile(string path, Dictionary<string, string> values)
	{
		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<string, string> pair in values)
		{
			text.Append(pair.Key).Append('=').Append(pair.Value.Replace("\\", "\\\\").Replace("\n", "\\n")).Append('\n');
		}
		Directory.CreateDirectory(SaveFolder());
		File.WriteAllText(path, text.ToString());
	}

	/// <summary>
	/// Undoes the escaping of WriteFile; null when the text holds any other backslash sequence.
	/// </summary>
	private static string Unescape(string text)
	{
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] != '\\')
			{
				result.Append(text[i]);
				continue;
			}
			i++;
			if (i == text.Length)
			{
				return null;
			}
			if (text[i] == 'n')
			{
				result.Append('\n');
			}
			else if (text[i] == '\\')
			{
				result.Append('\\');
			}
			else
			{
				return null;
			}
		}
		return result.ToString();
	}
	#endregion
}
