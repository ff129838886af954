/*
 * Keeps the set of player profiles and which one is active, and stores both through PlayerData
 * under the keys All_Players, a colon-separated list of names, and Active_User. A single instance
 * is created on first use; it parses the stored list, builds a name list and a name-to-ProfileData
 * map, and loads the stored active profile. Adding, removing or switching a profile updates both
 * collections, rewrites the stored keys and writes the file. SaveActivePlayer then reloads the
 * active profile's state into the game's managers.
 */
using System.Collections.Generic;
using UnityEngine;
internal class ProfileManager
{
	private static ProfileManager _instance;

	private ProfileData _active;

	/// <summary>
	/// Set to true when the default profile is created automatically rather than by the player.
	/// </summary>
	public bool _tempProfileAdded;

	private List<string> _allPlayers = new List<string>();

	private Dictionary<string, ProfileData> _profileDictionary = new Dictionary<string, ProfileData>();

	public ProfileManager()
	{
		string @string = PlayerData.GetInstance().GetString("All_Players", string.Empty);
		string[] array = @string.Split(':');
		if (array.Length < 1)
		{
			AddPlayer(ConsVariable.DefaultProfile);
			_tempProfileAdded = true;
			@string = PlayerData.GetInstance().GetString("All_Players", string.Empty);
			array = @string.Split(':');
		}
		else
		{
			string[] array2 = array;
			foreach (string text in array2)
			{
				if (!(text == string.Empty))
				{
					_allPlayers.Add(text);
				}
			}
			array2 = array;
			// HasProfile ignores case and checks against the list filled by the loop above, so a
			// stored "Ann:ann" gives a ProfileData only to "Ann".
			foreach (string text2 in array2)
			{
				if (!(text2 == string.Empty))
				{
					ProfileData value = new ProfileData(text2);
					if (!HasProfile(text2))
					{
						_profileDictionary.Add(text2, value);
					}
				}
			}
		}
		string string2 = PlayerData.GetInstance().GetString("Active_User", string.Empty);
		// GetProfileData returns null for an unknown or empty name, and no profile is active until
		// GetActiveProfile creates the default one.
		_active = GetProfileData(string2);
		if (_active != null)
		{
			_active.LoadData();
		}
	}

	public static ProfileManager GetInstance()
	{
		if (_instance == null)
		{
			_instance = new ProfileManager();
		}
		return _instance;
	}

	public ProfileData GetProfileData(string name)
	{
		ProfileData result = null;
		if (_profileDictionary.ContainsKey(name))
		{
			result = _profileDictionary[name];
		}
		return result;
	}

	public void AddPlayer(string name, bool newProfile = false)
	{
		if (_profileDictionary.ContainsKey(name))
		{
			return;
		}
		ProfileData profileData = new ProfileData(name);
		_profileDictionary.Add(name, profileData);
		PlayerData.GetInstance().SetString("Active_User", name);
		// _active must be set before SaveActivePlayer runs, because that method reads its name.
		_active = profileData;
		if (Singleton.IsInitialized() && Singleton.GetInstance()._playerData != null)
		{
			Singleton.GetInstance()._playerData.ResetAllData();
		}
		if (newProfile)
		{
			_active._newProfile = newProfile;
		}
		SaveActivePlayer();
		_allPlayers.Add(name);
		string text = PlayerData.GetInstance().GetString("All_Players", null);
		// The new name is appended with a leading separator, so "A" becomes "A:B". An empty stored
		// list gives ":B", and the constructor skips the empty entry when parsing it.
		text = text + ":" + name;
		PlayerData.GetInstance().SetString("All_Players", text);
		PlayerData.GetInstance().WriteToFile();
		PlayerData.GetInstance().AddPlayer(name);
	}

	public ProfileData GetActiveProfile()
	{
		// When no profile is active, the default profile is created and made active, so callers
		// get a non-null profile.
		if (_active == null)
		{
			_tempProfileAdded = true;
			AddPlayer(ConsVariable.DefaultProfile);
		}
		return _active;
	}

	public List<string> GetAllPlayers()
	{
		return _allPlayers;
	}

	public bool HasProfile(string name)
	{
		// A name matches only if it appears, ignoring case, in both the name list and the map
		// keys.
		string text = name.ToLower();
		foreach (string allPlayer in _allPlayers)
		{
			string text2 = allPlayer.ToLower();
			if (text != text2)
			{
				continue;
			}
			foreach (string key in _profileDictionary.Keys)
			{
				string text3 = key.ToLower();
				if (text3 == text)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool RemoveProfile(string name)
	{
		ProfileData profileData = GetProfileData(name);
		if (profileData != null)
		{
			profileData.DeleteData();
		}
		_profileDictionary.Remove(name);
		_allPlayers.Remove(name);
		_active = null;
		SaveData();
		PlayerData.GetInstance().DeletePlayerData(name);
		// If no profiles are left, _active stays null and the method returns false.
		if (_allPlayers.Count > 0)
		{
			_active = GetProfileData(_allPlayers[0]);
			SaveActivePlayer();
			PlayerData.GetInstance().WriteToFile();
			return true;
		}
		return false;
	}

	public bool SetActiveProfile(string name)
	{
		// The outgoing profile is saved even when name is unknown, and in that case it stays
		// active.
		if (_active != null)
		{
			_active.SaveData();
		}
		ProfileData profileData = GetProfileData(name);
		if (profileData != null)
		{
			_active = profileData;
			_active.LoadPlayerData();
			SaveActivePlayer();
			PlayerData.GetInstance().WriteToFile();
			Singleton.GetInstance()._achievementManager.RepopulateBank();
			return true;
		}
		return false;
	}

	public void SaveData()
	{
		string text = string.Empty;
		for (int i = 0; i < _allPlayers.Count; i++)
		{
			text += _allPlayers[i];
			// No separator is added after the last name, so ["A","B"] is stored as "A:B".
			if (i < _allPlayers.Count - 1)
			{
				text += ":";
			}
		}
		PlayerData.GetInstance().SetString("All_Players", text);
		PlayerData.GetInstance().WriteToFile();
	}

	public void SaveActivePlayer()
	{
		// _active must be non-null here. The reloads below run only once Singleton is initialized.
		PlayerData.GetInstance().SetString("Active_User", _active._playername);
		if (!Singleton.IsInitialized())
		{
			return;
		}
		if (Singleton.GetInstance()._playerData != null)
		{
			Singleton.GetInstance()._playerData.ResetAllData();
		}
		_active.LoadLevelStates();
		_active.LoadScoreData();
		_active.LoadServedData();
		_active.LoadEscapedData();
		Singleton.GetInstance()._upgradeManager.ResetData();
		Singleton.GetInstance()._buyableManager.ResetData();
	}
}
