using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// Key/value store of the local play statistics (keys "&lt;player&gt;|&lt;name&gt;"), kept in
/// its own file "playermetrics.txt" in PlayerData's save folder, in the same "key=value" line
/// format. The file is read back on the first GetInstance; changes reach the disk on WriteToFile.
/// </summary>
public class PlayerMetrics
{
	private const string FileName = "playermetrics.txt";

	private static PlayerMetrics _instance;

	private Dictionary<string, string> _values;

	/// <summary>
	/// A file that does not read back is taken as empty and is replaced on the next write.
	/// </summary>
	private PlayerMetrics()
	{
		_values = PlayerData.ReadFile(FilePath());
		if (_values == null)
		{
			_values = new Dictionary<string, string>();
		}
	}

	public static PlayerMetrics GetInstance()
	{
		if (_instance == null)
		{
			_instance = new PlayerMetrics();
		}
		return _instance;
	}

	/// <summary>
	/// A key never set gives the default.
	/// </summary>
	public string GetString(string key, string defaultValue)
	{
		string value;
		if (_values.TryGetValue(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public float GetFloat(string key, float defaultValue)
	{
		string value;
		if (_values.TryGetValue(key, out value))
		{
			return float.Parse(value, CultureInfo.InvariantCulture);
		}
		return defaultValue;
	}

	public void SetString(string key, string value)
	{
		_values[key] = value;
	}

	public void SetInt(string key, int value)
	{
		_values[key] = value.ToString(CultureInfo.InvariantCulture);
	}

	public void SetFloat(string key, float value)
	{
		_values[key] = value.ToString("R", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Removes the key from memory; the file loses it on the next WriteToFile.
	/// </summary>
	public void DeleteKey(string key)
	{
		_values.Remove(key);
	}

	public void WriteToFile()
	{
		PlayerData.WriteFile(FilePath(), _values);
	}

	private static string FilePath()
	{
		return Path.Combine(PlayerData.SaveFolder(), FileName);
	}
}
