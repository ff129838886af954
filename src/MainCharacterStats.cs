/*
 * Holds the main character's upgrade levels and combat and movement values, and converts them to
 * and from a pipe-separated string. toString writes six fields in a fixed order, and loadStats
 * reads them back from the active profile by position, so the two must change together.
 */
using UnityEngine;

public class MainCharacterStats
{
	public int	UpgradeWeaponLevel;
	public int	UpgradeEquipmentLevel;
	public int	damage = 1;
	public float aspeed;
	public float walkspeed = ConsVariable.MainCharacterSpeed;
	public float health = 1;

	public MainCharacterStats()
	{
	}
	
	public string toString()
	{
		string seq = UpgradeWeaponLevel.ToString() + "|"
					+ UpgradeEquipmentLevel.ToString() + "|"
					+ damage.ToString() + "|"
					+ aspeed.ToString() + "|"
					+ walkspeed.ToString() + "|"
					+ health.ToString();
		return seq;
	}
	
	public void loadStats()
	{
		ProfileData profile = ProfileManager.GetInstance().GetActiveProfile();
		string stats = profile.LoadCharacterStats();
		Debug.Log(stats);
		// Strings of two characters or fewer keep the defaults; anything longer must hold six
		// fields, e.g. "2|1|3|0.5|4|10".
		if (stats.Length > 2)
		{
			string[] level = stats.Split('|'); 
			UpgradeWeaponLevel = int.Parse(level[0]);
			UpgradeEquipmentLevel  = int.Parse(level[1]);
			damage = int.Parse(level[2]);
			aspeed  = float.Parse(level[3]);
			walkspeed  = float.Parse(level[4]);
			health = float.Parse(level[5]);
		}
		
	}
}
