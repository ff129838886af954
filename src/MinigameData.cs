/// <summary>
/// Pairs a minigame level number with its name.
/// </summary>
public struct MinigameData
{
	public int _level;
	public string _name;

	public MinigameData(int level, string name)
	{
		_level = level;
		_name = name;
	}
} // End of struct MinigameData
