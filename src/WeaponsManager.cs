using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Shows the current weapon on the level's table, an upgrade arrow when the next one is unlocked,
/// and a preview of it on hover. Sprites, file names and upgrade flags share one index per weapon.
/// </summary>
public class WeaponsManager : InputHandler
{
	// Weapons table - stores a list of barrel sprites
	
	// Members
	//
	List<Sprite> _weaponSprites = new List<Sprite>(); // a sprite for each barrel
	List<string> _weaponFiles = new List<string>(); // weapon texture name to load
	List<bool> _allowUpgrade = new List<bool>(); // if the player can use the weapon, if false, then non-clickable
	
	GameObject _weaponGameObj = null; // container
	public Sprite _itemTable = null; // container
	
	public bool _tableExists = false;
	public int _selectedItem = -1; // index of the barrel in the list above

	public AnimatedSprite _upgradeIndicator = null;
	public bool _lock = false; // for when the player is waiting on an upgrade (can't change weapons)
	
	//-----------------------------------------------------------------------------
	
	public WeaponsManager(float layer)
	{
		_weaponGameObj = new GameObject();
		_weaponGameObj.name = "Weapons table";
		
		Rect rect = new Rect(500,300,110,82); // default parking spot
		
		// Sets table, if it's in the level
		//
		Vector2 size = Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2("Images\\powerups\\bonnietable");
		int id = Singleton.GetInstance()._map._weaponTableID;
		bool upAAdjust = (!Singleton.GetInstance()._activeLevel.Contains("hollywood"));

		if (id != -1)
		{
			Vector2 pos = Singleton.GetInstance()._map.GetPositionFromID(id);
			// Table art is anchored at its bottom except in hollywood levels, so lift it by half
			// the default rect height (41 with the 82 default).
			if (upAAdjust) pos.y -= rect.height/2; // anchored at bottom
			
			_itemTable = new Sprite();
			_itemTable.InitSprite("bonnietable", "Images/powerups/bonnietable", _weaponGameObj);
			_itemTable.SetPosition(pos.x, pos.y + _itemTable._rawSize.y/3, true);
			
			_itemTable.SetZPosition(layer);
			
			// Barrels are placed relative to the table's real rect. Without a table they use the
			// default parking spot but stay hidden.
			rect = _itemTable.GetRect();
			layer += 0.001f;
			
			_tableExists = true;
		}
		
		
		// Weapon list
		//
		List<XmlNode> nodesUpgrades = XMLParser.ParseXMLByElementName("upgrades", "Upgrades", "UpgradeWeapon");
		foreach (XmlNode node in nodesUpgrades)
		{
			XmlNodeList characterNodes = node.ChildNodes;
			foreach (XmlNode weapons in characterNodes)
			{
				XmlAttributeCollection attr = weapons.Attributes;
				string filename = attr.GetNamedItem("name").Value;
				
				_weaponFiles.Add(filename);
				
				// Load the texture
				//
				
				float shift = 0;
				// The iron barrel art needs 5 extra units of lift to sit on the table.
				if (filename == "iron") shift = 5;
				
				Sprite sprite = new Sprite();
				sprite.InitSprite(filename, "Images/powerups/"+filename, _weaponGameObj);
				sprite.SetPosition(rect.x + rect.width/2, rect.y + rect.height/3 - shift, true);
				sprite.SetZPosition(layer);
				sprite.GetGameObject().transform.parent = _weaponGameObj.transform;
				
				_weaponSprites.Add(sprite);
				sprite.SetVisible(false);
				
				// Each barrel gets its own small depth step so they never share a z value.
				layer += 0.001f;
			}		
		}

		
		// Warning icon
		//
		_upgradeIndicator = new AnimatedSprite("upgradearrow", "Images/Stations/upgrade" , _weaponGameObj);
		// Keep the arrow a whole layer above every barrel.
		_upgradeIndicator.SetZPosition(layer+1);
		_upgradeIndicator.SetPosition(0,0,false);
		_upgradeIndicator.SetVisible(false);
		
		
		_selectedItem = -1;

		// Track the upgrades that are available 
		//
		List<int> levels = Singleton.GetInstance()._upgradeManager.GetUpgradeLevelLimits("BonnieWeapon");
		LevelDetails details = Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
		
		// Index 0 is the no-weapon entry, so flag i+1 belongs to upgrade level i. This keeps
		// _allowUpgrade aligned with _weaponSprites if the XML lists None first.
		_allowUpgrade.Add(true); // the None always true
		for (int i = 0; i < levels.Count; i++) // for each level
		{
			// Unlocked when the level's index has reached the limit, e.g. limit 3 is allowed from
			// level index 3 on.
			_allowUpgrade.Add(levels[i] <= details._index);
		}
	}
	
	// Just change the sprite, nothing more
	// -1 means none
	public void SetWeaponUpgrade(int i)
	{
		// Without a table nothing is shown, and _selectedItem stays -1, which disables all mouse
		// handling.
		if (!_tableExists)
		{
			return;
		}
		if (i >= 0 && i < _weaponSprites.Count)
		{
			_selectedItem = i;
			// Every barrel is hidden first, so only the selected one stays visible.
			foreach (Sprite s in _weaponSprites) s.SetVisible(false);
			_weaponSprites[_selectedItem].SetVisible(true);

			// The last weapon has no upgrade, so the arrow keeps its previous visibility.
			if (_selectedItem<_weaponSprites.Count-1)
			{
				Vector2 pos = _weaponSprites[_selectedItem+1].GetBottomPosition();
				// The arrow is drawn 90 units above the bottom of the next barrel.
				_upgradeIndicator.SetPosition(pos.x, pos.y - 90, false);

				// Determine if this upgrade is available to display
				//
				bool active = _allowUpgrade[_selectedItem+1];
				_upgradeIndicator.SetVisible(active);
			}
		}
	}
	
	public bool MouseDown(float x, float y)
	{
		return false;
	}

	public void MouseMove(float x, float y)
	{
		if (_selectedItem >= 0 && _selectedItem < _weaponSprites.Count)
		{
			Rect inset = _weaponSprites[_selectedItem].GetPixelInset();
			// Inset is in unscaled pixels, so the centre is scaled to match the mouse coordinates
			// before the 20-unit radius test.
			Vector2 spot = new Vector2((inset.x + inset.width/2)*ConsVariable._ScaleX, (inset.y + inset.height/2)*ConsVariable._ScaleY);
			bool hit = _upgradeIndicator.HitTest(x, y) || (Vector2.Distance(spot, new Vector2(x,y)) < 20);
			
			if (_selectedItem < _weaponSprites.Count - 1)
			{
				// Locked or unavailable upgrades leave the current barrel showing and give no
				// hover preview.
				if (!_allowUpgrade[_selectedItem+1]) return;
				if (_lock) return;


				// Hit, not lock, highlight a barrel
				
				if (!hit) hit = _weaponSprites[_selectedItem+1].HitTest(x, y);
				
				// Swap which barrel is shown so hovering previews the upgrade and leaving restores
				// the current one.
				_weaponSprites[_selectedItem+1].SetVisible(hit); // next barrel
				_weaponSprites[_selectedItem].SetVisible(!hit); // current barrel
				
				// Use the callout to display info
				//
				Vector2 pos = _weaponSprites[_selectedItem].GetPosition();
				if (hit) Singleton.GetInstance()._upgradehover.HoverCharacter(Singleton.GetInstance()._mainCharacter, false, pos.x, pos.y);
				else Singleton.GetInstance()._upgradehover.NotHoveringCharacter(false);
			}
		}
	}
	
	public bool MouseUp(float x, float y)
	{
		if (_selectedItem >= 0 && _selectedItem < _weaponSprites.Count)
		{
	    	bool hit = _upgradeIndicator.HitTest(x, y) || _weaponSprites[_selectedItem].HitTest(x, y);
		    	
			if( !hit && _selectedItem < _weaponSprites.Count - 1)
			{
				if (!_allowUpgrade[_selectedItem+1]) return false;

				hit = _weaponSprites[_selectedItem+1].HitTest(x, y);
			}
			// Only opens the window while the arrow is visible, so a hit on a locked upgrade does
			// nothing. It always returns false, so the click is never consumed.
			if( hit && _selectedItem < _weaponSprites.Count - 1 && _upgradeIndicator.GetVisibility())
			{
				Singleton.GetInstance()._upgradeWindow.SetupWindowChar(Singleton.GetInstance()._mainCharacter, false);
			}
		}
    	return false;
	}
	
	/// <summary>
	/// Returns the next, upgrade barrel, not the current one. It is null on the last weapon or when
	/// none is selected.
	/// </summary>
	public Sprite GetActiveSprite()
	{
		Sprite mysprite = null;
		if (_selectedItem >= 0 && _selectedItem < _weaponSprites.Count-1)
		{
			mysprite = _weaponSprites[_selectedItem+1];
		}
		return mysprite;
	}
	public Texture2D GetWeaponTexture()
	{
		Texture2D mytex = null;		
		if (_selectedItem >= 0 && _selectedItem < _weaponSprites.Count-1)
		{
			// Large art is looked up by the next weapon's file name plus "_large".
			mytex = Singleton.GetInstance()._textureManager.GetTexture("Images/powerups/"+_weaponFiles[_selectedItem+1]+"_large");
		}
		return mytex;
	}
	
	public void Destroy()
	{
		_weaponSprites.Clear();
		_weaponFiles.Clear();
		_allowUpgrade.Clear();
		_weaponFiles.Clear();

		if (_itemTable != null) _itemTable.DestroySprite();
		_itemTable = null;
		
		if (_upgradeIndicator != null) _upgradeIndicator.DestroyAnimation();
		_upgradeIndicator = null;
		
		Object.Destroy(_weaponGameObj);
	}
}
