/*
 * Loads per-level protection settings from XML at construction. For a level that has an entry,
 * Setup spawns a VIP under a shared parent object, chooses food or person animations, shows the
 * side-quest info and a health bar above the VIP, and raises customer patience. HitVIP counts the
 * VIP's life down, drives its animation and the health bar, and at zero schedules
 * EndLevelWithFail, which only sets the public _endLevel flag. EndLevel queues the reward message
 * at most once, and only while the VIP is alive. Setup must run before HitVIP, because HitVIP
 * reads _vip and _healthBar without checking them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;



/// <summary>
/// Manages characters needing to be protected from zombies
/// </summary>
public class ProtectFromZombieManager
{
	private GameObject _parentGroup = new GameObject();
    private List<Sprite> _ally = new List<Sprite>();

    /// <summary>
    /// Holds one entry per Level node. If a level has several Protect children, each overwrites the
    /// same fields, so the last one's values remain.
    /// </summary>
    public List<ProtectData> _protectionData = new List<ProtectData>();
    public MoveableEntity _entity = null;
    public bool _endLevel = false;
	/// <summary>
	/// Chosen in Setup and switches the animation names: food uses state0 to state2 for its
	/// remaining portions, and a person uses scared, hit and faint.
	/// </summary>
	bool _isFood = false;
    public VIP _vip = null;
	HealthBar _healthBar;
    /// <summary>
    /// Set by EndLevel so that the reward message is queued only once.
    /// </summary>
    bool _ended = false;

	public ProtectFromZombieManager ()
	{
		_parentGroup.name = "Protect Ally";
        _endLevel = false;
		_isFood = false;
        _ended = false;

		List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/Collectibles/repairs","Protection","Level");

		foreach (XmlNode node in nodes)
		{
			XmlAttributeCollection attribs = node.Attributes;
			ProtectData data = new ProtectData();
			data._townLevel = attribs.GetNamedItem("name").Value;

			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.Name == "Protect")
				{
					XmlAttributeCollection childAttribs = child.Attributes;
					data._name = childAttribs.GetNamedItem("name").Value;
					data._bites = int.Parse(childAttribs.GetNamedItem("bites").Value);
					data._txtid = childAttribs.GetNamedItem("textid").Value;
					data._x = int.Parse(childAttribs.GetNamedItem("x").Value);
					data._y= int.Parse(childAttribs.GetNamedItem("y").Value);
					data._reward = int.Parse(childAttribs.GetNamedItem("reward").Value);
				}
			}

			_protectionData.Add(data);
		}
	}

	public void Setup(string level)
	{
        ProtectData data = GetData(level);

		if (data == null)
		{
            Debug.Log("No protection needed: " + level);
			return;
		}

		_vip = new VIP(data,_parentGroup);
		// Contains is case-sensitive, so a name holding "Food" but not "food" is treated as a
		// person.
		_isFood = data._name.Contains("food");

		if (_isFood)
		{
			_vip._as.Play(true, 0.06f , "state2",0,false);
		}
		else
		{
			_vip._as.Play(true, 0.06f , "scared",0,false);
		}

        if (Singleton.GetInstance()._zombieWindow != null)
        {
            Singleton.GetInstance()._zombieWindow.SetSideQuestInfo("sidequest_protect_title", data._txtid, -1);
        }
        else
        {
            UnityEngine.Debug.Log("NULL zombie window");
        }

        _healthBar = new HealthBar();
        _healthBar.Initialize(_parentGroup,true);
        _healthBar._healthBar = false;
        _healthBar.SetVisible(true);

        Vector2 position = _vip._entity.GetPosition();

        if (_isFood)
        {
            // Food moves the bar a further 20 units in y. For a VIP at (300, 400) the bar goes to
            // (280, 270) rather than (280, 290).
            position.y = position.y - 20;
        }

        _healthBar.UpdatePosition(position.x - 20, position.y - 110);

        //set customers to be more patient to avoid FAIL :)
        foreach(Customer customer in Singleton.GetInstance()._customerManager.GetAllCustomers())
        {
            customer.SetPatienceLevel(2);
        }

    }

    /// <summary>
    /// Scans in XML order and returns the first entry whose level name matches exactly. It returns
    /// null when none matches, which Setup treats as no protection needed.
    /// </summary>
    public ProtectData GetData(string town)
    {
        foreach (ProtectData data in _protectionData)
        {
            if (data._townLevel == town)
            {
                return data;
            }
        }

        return null;
    }


	public bool HasVIP()
	{
		return (_vip != null);
	}

	public void HitVIP()
	{
		// Returning early here means hits after fainting neither replay the animation nor schedule
		// the failure a second time.
		if (_vip._life <= 0)
		{
			return;
		}

		_vip._life--;

		if (_vip._life <= 0)
		{
			string anim = _isFood == false ?  "faint" : "state0";
			_vip._entity._as.Play(false, 0.06f , anim,0,false);
			// Food ends the level through a one-second Countdowntimer on a new GameObject. A
			// person ends it through the callback set on its animation.
			if (_isFood)
			{
				GameObject obj1 = new GameObject();
				obj1.name = "food end timer";
				Countdowntimer timer = obj1.AddComponent<Countdowntimer>();
				timer.Initialize(1.0f,"EndLevelWithFail",obj1,this,null);
				timer.StartTimer();
			}
			else
			{
				_vip._entity._as.SetCallBack("EndLevelWithFail",this,null);
			}
		}
		else if (_isFood)
		{
			int animNumber = 2;
			// With 6 bites the threshold is 6/2+1 = 4. At life 5 or 4 the VIP plays state2, and at
			// life 3 to 1 it plays state1.
			if (_vip._life < _vip._data._bites / 2 + 1)
			{
				animNumber = 1;
			}
			
			_vip._entity._as.Play(false, 0.06f , "state" + animNumber,0,false);
		}
		else
		{
			_vip._entity._as.Play(false, 0.06f , "hit",0,false);
			// After the hit animation, the callback replays the looping "scared" animation with
			// the same arguments Setup used.
			_vip._entity._as.SetCallBack("Play", _vip._entity._as,new object[]{true, 0.06f , "scared",0, false});
		}

        if (_vip._life <= 0)
        {
            _healthBar._healthBar = false;
        }
        // The bar shows the fraction of life left. For example, life 3 of 6 bites gives 0.5.
        _healthBar.SetHealthBar((float)_vip._life/(float)_vip._data._bites);
	}

    public void EndLevelWithFail()
    {
        _endLevel = true;
    }

	public void OnBonnieEntry()
	{
		if (HasVIP())
		{
			Singleton.GetInstance()._zombieWindow.ShowSideQuestInfo();
		}
	}
	
	public void EndLevel()
	{
		if (!HasVIP()) { return;}
		// No reward is given once the VIP has fainted.
		if (_vip._life <= 0) {return;}
        if(Singleton.GetInstance()._noMessWindow == null) { return; }
        if (_ended) { return; }

        _ended = true;

        Singleton.GetInstance()._noMessWindow.AddToQueue(_vip._data._txtid , Singleton.GetInstance()._stringManager.GetStringFromTable("sidequest_protect_title"),_vip._data._reward);

    }

    public void Destroy()
    {
        if (_vip != null)
        {
            _vip.Destroy();
        }
        _vip = null;
        _protectionData.Clear();

        if (_entity != null)
        {
            _entity.DestroyEntity();
        }

        _entity = null;

		foreach (Sprite sprite in _ally)
		{
			sprite.DestroySprite();
		}

        _ally.Clear();

		MonoBehaviour.Destroy(_parentGroup);
	}
};
