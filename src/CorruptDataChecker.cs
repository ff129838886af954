using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads back PlayerData's save files before anything loads them. A file that does not read back
/// is deleted, so that data starts again from the defaults and the game can go on: a lost global
/// file leaves no profile list (the main menu then asks for a new profile), a lost player file
/// leaves that player as a fresh profile. MainMenu shows one prompt from the results.
/// </summary>
class CorruptDataChecker
{
	/// <summary>
	/// The global PlayerData file exists but did not read back.
	/// </summary>
	public bool mainFileCorrupted = false;

	/// <summary>
	/// The names of the players whose file did not read back.
	/// </summary>
	public List<string> corruptList = new List<string>();

	public void CheckFiles()
	{
		string mainFile = PlayerData.MainFilePath();
		if (PlayerData.ReadFile(mainFile) == null)
		{
			mainFileCorrupted = true;
			File.Delete(mainFile);
		}

		foreach (string player in PlayerData.SavedPlayers())
		{
			string playerFile = PlayerData.PlayerFilePath(player);
			if (PlayerData.ReadFile(playerFile) == null)
			{
				corruptList.Add(player);
				File.Delete(playerFile);
			}
		}
	}
}
