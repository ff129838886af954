using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

/// <summary>
/// Repair side quest of an interior level: one station, or the item table, starts the level
/// broken. Until Bonnie has worked on it for its repair time a broken station takes no zombies
/// and a broken item table gives no powerups. Read from the Repairs/Level entries of
/// Images/Collectibles/repairs.
/// </summary>
public class RepairManager
{
	public Rect _target;					// target area in screen pixels, y from the bottom
	public Sprite _targetSprite;			// sprite of the broken target; null without a repair

	private const string ITEM_TABLE = "item";

	private Station _station;				// broken station, or null for the item table
	private GameObject _group;
	private RepairParticle _smoke;			// rises from the target while it is broken
	private RepairParticle _sparkles;		// plays while Bonnie repairs

	public RepairManager()
	{
		_targetSprite = null;
		_station = null;
	}

	/// <summary>
	/// Breaks the target listed for level, if any:
	/// &lt;Repairs&gt;&lt;Level name="funeraria_level_2" station="item" time="6"
	/// textid="repair_station_item"/&gt;&lt;/Repairs&gt;. station is the action of an fldata
	/// station (the first such station of the level breaks) or "item" for the item table; time is
	/// the work needed in seconds; textid is the side-quest text, whose third '_' part picks the
	/// icon the info window shows. A level without an entry, or whose target is not in the
	/// level, has no repairs.
	/// </summary>
	public void Setup(string level)
	{
		XmlAttributeCollection entry = null;
		List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/Collectibles/repairs", "Repairs", "Level");
		foreach (XmlNode node in nodes)
		{
			if (node.Attributes.GetNamedItem("name").Value == level)
			{
				entry = node.Attributes;
				break;
			}
		}

		if (entry == null)
		{
			return;
		}

		string target = entry.GetNamedItem("station").Value;
		float time = float.Parse(entry.GetNamedItem("time").Value, CultureInfo.InvariantCulture);
		int stationLevel = -1;

		if (target == ITEM_TABLE)
		{
			PowerUpManager powerups = Singleton.GetInstance()._powerupManager;
			if (powerups._table == null)
			{
				Debug.Log("No item table to repair: " + level);
				return;
			}

			_targetSprite = powerups._table;
		}
		else
		{
			foreach (Station st in Singleton.GetInstance()._stationManager.GetStationList())
			{
				StationDetails details = st.GetStationDetails();
				if (details != null && details._action == target)
				{
					_station = st;
					break;
				}
			}

			if (_station == null)
			{
				Debug.Log("No station " + target + " to repair: " + level);
				return;
			}

			_targetSprite = _station.GetStationSprite();
			// Station images are numbered from 1 for the NORMAL level.
			stationLevel = _station.GetStationLevel() + 1;
		}

		Rect rect = _targetSprite.GetRect();
		_target = new Rect(rect.x, ConsVariable.SCREEN_HEIGHT - rect.y - rect.height, rect.width, rect.height);

		SetRepairTime(time);
		SetBroken(true);

		_group = new GameObject();
		_group.name = "Repairs";
		_smoke = _group.AddComponent<RepairParticle>();
		_smoke.Initialize(_target, _group, -100, true);
		_sparkles = _group.AddComponent<RepairParticle>();
		_sparkles.Initialize(_target, _group, -100, false);
		_smoke.ShowParticles();

		if (Singleton.GetInstance()._zombieWindow != null)
		{
			Singleton.GetInstance()._zombieWindow.SetSideQuestInfo("sidequest_repair_title", entry.GetNamedItem("textid").Value, stationLevel);
		}
	}

	/// <summary>
	/// True while the target still needs work.
	/// </summary>
	public bool HasRepairs()
	{
		return _targetSprite != null && GetRepairTime() > 0f;
	}

	/// <summary>
	/// True while the broken target is the item table, which the player clicks to send Bonnie.
	/// </summary>
	public bool RepairItemTable()
	{
		return _station == null && HasRepairs();
	}

	/// <summary>
	/// Bonnie has reached the target and starts working on it.
	/// </summary>
	public void StartRepairs()
	{
		_smoke.HideParticles();
		_sparkles.ShowParticles();
	}

	/// <summary>
	/// Bonnie stops working; the work done so far is kept.
	/// </summary>
	public void StopRepairs()
	{
		_sparkles.HideParticles();
		if (HasRepairs())
		{
			_smoke.ShowParticles();
		}
	}

	/// <summary>
	/// One frame of Bonnie's work. Returns true once the target is repaired: it is usable again
	/// from then on.
	/// </summary>
	public bool Update()
	{
		if (!HasRepairs())
		{
			return true;
		}

		float timeLeft = GetRepairTime() - Time.deltaTime;
		if (timeLeft > 0f)
		{
			SetRepairTime(timeLeft);
			return false;
		}

		SetRepairTime(0f);
		SetBroken(false);
		_smoke.HideParticles();
		_sparkles.HideParticles();
		return true;
	}

	/// <summary>
	/// Opens the side-quest window for a level with a repair when Bonnie comes in.
	/// </summary>
	public void OnBonnieEntry()
	{
		if (HasRepairs())
		{
			Singleton.GetInstance()._zombieWindow.ShowSideQuestInfo();
		}
	}

	public void Destroy()
	{
		if (_group != null)
		{
			_smoke.Destroy();
			_sparkles.Destroy();
			Object.Destroy(_group);
		}

		_group = null;
		_targetSprite = null;
		_station = null;
	}

	private float GetRepairTime()
	{
		if (_station != null)
		{
			return _station._repairTime;
		}

		return Singleton.GetInstance()._powerupManager._repairTime;
	}

	/// <summary>
	/// The remaining time lives on the target itself, where the station and the powerups read it.
	/// </summary>
	private void SetRepairTime(float time)
	{
		if (_station != null)
		{
			_station._repairTime = time;
		}
		else
		{
			Singleton.GetInstance()._powerupManager._repairTime = time;
		}
	}

	/// <summary>
	/// Greys the target while it is broken. A repaired station stays grey while it is messy.
	/// </summary>
	private void SetBroken(bool broken)
	{
		if (_station != null)
		{
			_station.StationUnUsable(broken || _station._isMessed);
		}
		else
		{
			_targetSprite.SetColor(broken ? new Color(0.3f, 0.3f, 0.3f, 0.95f) : Color.white);
		}
	}
}
