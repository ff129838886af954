/*
 * Runs the window for buying or upgrading a station, upgrading an assistant, or upgrading the main
 * character's equipment or weapon. Initialize builds the buttons, texts and sprites from an XML
 * layout and registers each with a WindowMovement, which animates entry and leave and calls
 * HideWindow by name when leaving ends. A setup method fills the title, body, price and preview
 * sprite for one target and stores that target, then calls Show, which pushes the UPGRADE input
 * layer and starts the entry animation. The BUY button runs ClickedBuy, which tries the purchase
 * for the stored target; success invokes an optional reflection callback and closes the window,
 * failure shows the insufficient-funds sprite and disables BUY. Initialize must run before any
 * setup call, because setup writes to the texts, sprites and movement it creates.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class UpgradeWindow : InputHandler
{
	/// <summary>
	/// Running depth counter. Initialize resets it to UIPauseWindow + 100, and each created button,
	/// text and sprite takes the current value and then increments it, so every element gets its
	/// own z.
	/// </summary>
	public int _layerNumber = 100;
	/// <summary>
	/// Created as soon as the window object is constructed. It is the parent of every element, so
	/// SetActiveRecursively on it shows or hides the whole window at once.
	/// </summary>
	GameObject _backgroundGroup = new GameObject();

	//elements sprites
	public Sprite _itemSpr;
	public Sprite _itemSpr2;
	/// <summary>
	/// Comes from the layout node whose name contains "insufficient". Show hides it and
	/// ShowInsufficientFunds reveals it.
	/// </summary>
	public Sprite _insuffucientSpr;
	
	/// <summary>
	/// Area taken from the layout node whose name contains "item". The preview sprites are centred
	/// in it instead of a sprite being created for that node.
	/// </summary>
	public Rect _itemRect;

	/// <summary>
	/// Buttons built from the layout; mouse input is forwarded to them in the order they were
	/// created.
	/// </summary>
	private List<Button> _buttonInUI = new List<Button>();

	private bool _visible;
	
	// text related to station/assistant
	private Text _title;
	private Text _body;
	private Text _price;

	/// <summary>
	/// The box comes from the "popup_window3_box" node, and the three icons are matched by their
	/// file names in Initialize.
	/// </summary>
	private Sprite _bonusBox;
	private Sprite _bonusFasterIcon;
	private Sprite _bonusPatienceIcon;
	private Sprite _bonusStarIcon;

	/// <summary>
	/// Each setup method stores one of these as the target. ClickedBuy checks them in the order
	/// station, assistant, character and acts on the first non-null one.
	/// </summary>
	private Station _targetStation;
	private Assistant _targetAssistant;
	private MainCharacter _targetCharacter;
	/// <summary>
	/// Key passed to CanUpgrade and UpgradeCharacter; SetupWindowChar switches it between the
	/// equipment and weapon entries.
	/// </summary>
	private string _upgradeItem = "BonnieWeapon";
	
	private WindowMovement _movement;
	
	//callback setup
	private string _callbackFunction;
	private System.Object _parent;
	private System.Object[] _parameters;
	/// <summary>
	/// Once set by SetActionUponUpgrade it stays true, so every later successful purchase fires the
	/// same callback.
	/// </summary>
	private bool _hasCallback = false;
	
	public void Initialize()
	{
		_backgroundGroup.name = "UpgradeWindow";
		_title = null;
		_body = null;
		_price = null;
		// With _itemSpr cleared, the block after the layout loop creates the default preview
		// sprite, because CreateSprite never assigns it.
		_itemSpr = null;

		// The movement must exist before the layout loop, since every Create method registers its
		// element with it.
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		_movement.SetCallbackOnLeave("HideWindow", this, null);

		List<XmlNode> SpriteList = XMLParser.ParseXMLByElementName("Images/LevelDetails/UpgradeWindow/upgrade", "Canvas", "Rectangle");
		// Set before the loop so every element's depth starts 100 above the pause-window layer.
		_layerNumber = ConsVariable.UIPauseWindow + 100;
		foreach(XmlNode node in SpriteList)
		{
			XMLNodeDetails det = XMLParser.GetNodeDetails(node);
			// Buttons are tried first, then texts, then sprites, so a node whose name contains
			// both "button" and "text_" becomes a button only.
			if(CreateButton(det) == true) continue;
			if(CreateText(det) == true) continue;

			// CreateSprite returns null for the item node, hence the null check before parenting.
			Sprite spr = CreateSprite(det);
			if(spr != null)
			{
				spr.GetGameObject().transform.parent = _backgroundGroup.transform;
			}
			
			if(det._name.Contains("insufficient") == true)
			{
				_insuffucientSpr = spr;
				// Placed at the counter plus 10 without advancing the counter, and kept hidden
				// until a purchase fails.
				_insuffucientSpr.SetZPosition(_layerNumber+10);
				_insuffucientSpr.SetVisible(false);
				continue;
			}
			// Only the bonus_faster, bonus_patience and bonus_star file names are kept; any other
			// bonus_ sprite is still created but no field refers to it.
			if(det._name.Contains("bonus_") == true)
			{				
				switch(det._filename)
				{
					case "bonus_faster":
						_bonusFasterIcon = spr;
						continue;
					case "bonus_patience":
						_bonusPatienceIcon = spr;
						continue;
					case "bonus_star":
						_bonusStarIcon = spr;
						continue;
				}
			}

		}
		
		// Two preview sprites share one position: _itemSpr shows the "b" texture and _itemSpr2 the
		// plain one. Both start at screen centre until SetItemSprite or a setup method moves them.
		if(_itemSpr == null)
		{
			//		Item Sprite
			_itemSpr = new Sprite();
			_itemSpr.InitSprite("itemSprite", "Images/Stations/formalin1b");
			_itemSpr.SetPosition( ConsVariable.SCREEN_WIDTH/2, ConsVariable.SCREEN_HEIGHT/2, true, true);
			_itemSpr.SetZPosition(_layerNumber++);
			_itemSpr.GetGameObject().transform.parent = _backgroundGroup.transform;
			_movement.AddSpriteToWindow(_itemSpr);
		}
		if(_itemSpr2 == null)
		{
			//		Item Sprite
			_itemSpr2 = new Sprite();
			_itemSpr2.InitSprite("itemSprite", "Images/Stations/formalin1");
			_itemSpr2.SetPosition( ConsVariable.SCREEN_WIDTH/2, ConsVariable.SCREEN_HEIGHT/2, true, true);
			_itemSpr2.SetZPosition(_layerNumber++);
			_itemSpr2.GetGameObject().transform.parent = _backgroundGroup.transform;
			_movement.AddSpriteToWindow(_itemSpr2);
		}
		
		// _visible defaults to false, so the window starts inactive.
		_backgroundGroup.SetActiveRecursively(_visible);


		_targetAssistant = null;
		_targetStation = null;
	}
	/// <summary>
	/// Handles nodes whose name contains "text_". Titles and bodies are picked by name, and any
	/// other text node becomes the price. Y is flipped from the layout's top-down value to a
	/// bottom-up centre: a node at y 100 with height 40 is placed at SCREEN_HEIGHT - 120.
	/// </summary>
	private bool CreateText(XMLNodeDetails det)
	{
		if(det._name.Contains("text_") == false) return false;
		string[] name = det._name.Split('_');
		if(name.Length < 2) return false;
		
		Text txt = new Text();

		if(det._name.Contains("title") == true)
		{
			txt.TextWithOutline("----", _backgroundGroup, "FontChizz34", TextWrapMode.RESIZE, det._width, 1);
			_title = txt;
			// The title is centred horizontally on the node, while body and price are anchored at
			// its left edge.
			txt.SetPosition(det._x + det._width/2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height/2), _layerNumber);
		}
		else if(det._name.Contains("body") == true)
		{
			txt.NormalText("----", _backgroundGroup, "FontChizz22", TextWrapMode.NEWLINE, det._width);
			txt.SetColor(ConsVariable.lightyellow);
			txt.SetAlignment(TextAlignment.Left);
			txt.SetAnchor(TextAnchor.MiddleLeft);
			
			_body = txt;
			txt.SetPosition(det._x , ConsVariable.SCREEN_HEIGHT - (det._y + det._height/2), _layerNumber);
		}
		else
		{
			txt.TextWithOutline("----", _backgroundGroup, "FontChizz50", TextWrapMode.RESIZE, det._width/2, 1);
			txt.SetColor(ConsVariable.orange, Color.black);

			txt.SetAlignment(TextAlignment.Left);
			txt.SetAnchor(TextAnchor.MiddleLeft);
			
			_price = txt;
			txt.SetPosition(det._x, ConsVariable.SCREEN_HEIGHT - (det._y + det._height/2), _layerNumber);
		}
		
		txt._width = det._width;
		txt._height = det._height;
		_layerNumber++;
		
		_movement.AddTextToWindow(txt);

		return true;
	}
	/// <summary>
	/// Handles nodes whose name contains "button"; the text after the first underscore becomes the
	/// label. Only a name containing "button_BUY" gets ClickedBuy; every other button gets
	/// ClickedCancel and the cancel sound.
	/// </summary>
	private bool CreateButton(XMLNodeDetails det)
	{
		if(det._name.Contains("button") == false) return false;
		string[] name = det._name.Split('_');
		// A "button" name without an underscore is rejected here, so it falls through to the text
		// and sprite handlers.
		if(name.Length < 2) return false;
		
		GameObject g = new GameObject();
		g.name = "button-"+name[1];

		Button back = new Button(det._name, name[1], new Vector2(det._x, det._y),
		                         new Vector2(det._width, det._height), _layerNumber, g, "FontChizz38");
		_layerNumber++;
		string callback = "ClickedCancel";
		if(det._name.Contains("button_BUY") == true) 
		{
			callback = "ClickedBuy";
		}
		else back.SetSound("cancelbutton");
		
		back.SetActionUponClick(callback, this);

		g.transform.parent = _backgroundGroup.transform;
		_buttonInUI.Add(back);
		_movement.AddButtonToWindow(back);
		
		return true;
	}
	/// <summary>
	/// Only the first button whose name contains "BUY" is changed.
	/// </summary>
	private void SetBuyDisabled(bool val)
	{
		foreach(Button b in _buttonInUI)
		{
			if(b._buttonname.Contains("BUY") == true)
			{
				b.SetDisabled(val);
				break;
			}
		}
	}
	private Sprite CreateSprite(XMLNodeDetails det)
	{
		
		Sprite spr = null;
		if(det == null) return spr;
		// The item node creates no sprite; it only records the rectangle used to place the
		// previews.
		if(det._name.Contains("item") == true)
		{
			_itemRect = new Rect(det._x, det._y, det._width, det._height);
			return spr;
		}
		
		//create sprites
		string path = "Images/LevelDetails/UpgradeWindow/";
		spr = new Sprite();
		spr.InitSprite(det._name, path+det._filename);
		spr._rawSize = new Vector2(det._width, det._height);
		spr.SetPosition(det._x, det._y, det._width, det._height);
		// Z is the counter plus 0.1, and the counter then advances by one.
		spr.SetZPosition(_layerNumber+0.1f);
		_layerNumber++;
		_movement.AddSpriteToWindow(spr);

		if(det._name.Contains("popup_window3_box") == true)
		{
			_bonusBox = spr;
		}
		
		return spr;
	}
	
	public bool MouseDown(float x, float y)
	{
		// Input is ignored while the movement does not allow it, such as during entry or leave
		// animations. The first button that reports a press stops the loop.
		if(_movement.AllowInput() == false) return false;
		Debug.Log("UPGRADE _ Mouse Down");
		bool pressed = false;
		foreach(Button b in _buttonInUI)
		{
			pressed = b.MouseDown(x, y);
			if(pressed == true) break;
		}
		
		return pressed;
		
	}
	/// <summary>
	/// Every button receives the move, so each can update its own hover state.
	/// </summary>
	public void MouseMove(float x, float y)
	{
		if(_movement.AllowInput() == false) return;
		foreach(Button b in _buttonInUI)
		{
			b.MouseMove(x, y);
		}
	}
	public bool MouseUp(float x, float y)
	{
		if(_movement.AllowInput() == false) return false;
		bool pressed = false;
		foreach(Button b in _buttonInUI)
		{
			pressed = b.MouseUp(x, y);
			if(pressed == true) break;
		}
		
		return pressed;
	}
	
	/// <summary>
	/// Pushing the layer with PROCESS_THIS_LAYER_ONLY routes input to this window while it is
	/// shown; hiding pops the same layer.
	/// </summary>
	public void SetVisibility(bool show)
	{
		_visible = show;
		_backgroundGroup.SetActiveRecursively(show);

		if(show == true)
		{
			Singleton.GetInstance()._inputManager.PushLayer( eInputLayers.UPGRADE, this, LayerControl.PROCESS_THIS_LAYER_ONLY );
		}
		else
		{
			Singleton.GetInstance()._inputManager.PopLayer( eInputLayers.UPGRADE );
		}
		
		
	}
	/// <summary>
	/// Relies on Initialize having found the insufficient sprite, the bonus box and all three
	/// icons. The icons start dark grey (0.1), and SetupWindow then brightens the ones the station
	/// grants.
	/// </summary>
	public void Show(bool hasUpgradeBonus)
	{
		Singleton.GetInstance()._soundManagerGameobject.PlaySFX("windowopen", false);
		SetVisibility(true);

		_insuffucientSpr.SetVisible(false);
		if(hasUpgradeBonus == true)
		{
			_bonusBox.SetVisible(true);
			_bonusStarIcon.SetVisible(true);
			_bonusFasterIcon.SetVisible(true);
			_bonusPatienceIcon.SetVisible(true);
			
			//start with dark colors
			_bonusStarIcon.SetColor(new Color(0.1f, 0.1f, 0.1f));
			_bonusFasterIcon.SetColor(new Color(0.1f, 0.1f, 0.1f));
			_bonusPatienceIcon.SetColor(new Color(0.1f, 0.1f, 0.1f));
		}
		else
		{
			_bonusBox.SetVisible(false);
			_bonusStarIcon.SetVisible(false);
			_bonusFasterIcon.SetVisible(false);
			_bonusPatienceIcon.SetVisible(false);
	
		}
		Singleton.GetInstance()._upgradehover.Hide();
		_movement.StartEntry();
	}
	/// <summary>
	/// Only starts the leave animation. HideWindow runs when the animation ends, through the
	/// callback set in Initialize, and clears the targets and input layer.
	/// </summary>
	public void Hide()
	{
		_movement.StartLeave();
	
	}
	public void HideWindow()
	{
		_targetStation = null;
		_targetAssistant = null;
		_targetCharacter = null;
		SetVisibility(false);
	}
	public void ClickedCancel()
	{
		Hide();
	}
	/// <summary>
	/// On failure the window stays open with BUY disabled; with no target, BUY behaves like cancel.
	/// </summary>
	public void ClickedBuy()
	{
		//upgrade/buy station or assistant and subtract the cost	
		if(_targetStation != null)
		{
			if(ContinueStationTransaction() == true)
			{
				Singleton.GetInstance().PlaySFX("buy");
				InvokeCallback();
				Hide();
			}
			else
			{
				// not enough money
				ShowInsufficientFunds();
			}
		}
		else if(_targetAssistant != null)
		{
			if(Singleton.GetInstance()._assistantManager.UpgradeAssistant(_targetAssistant) == true)
			{
				Singleton.GetInstance().PlaySFX("buy");
				InvokeCallback();
				Hide();
			}
			else
			{
				ShowInsufficientFunds();
			}
		}
		else if(_targetCharacter != null)
		{
			if(_targetCharacter.UpgradeCharacter(_upgradeItem) == true)
			{
				Singleton.GetInstance().PlaySFX("buy");
				InvokeCallback();
				Hide();
			}
			else
			{
				ShowInsufficientFunds();
			}
		}
		else
		{
			Hide();
		}
	}
	/// <summary>
	/// A buyable station is bought through the buyable manager and marked bought on success, then
	/// the "cashcow" achievement is incremented once the bought count reaches the buyable count.
	/// Any other station goes through the station manager's upgrade. The return value reports
	/// whether the player could afford it.
	/// </summary>
	private bool ContinueStationTransaction()
	{
		bool canAfford = false;
		if(_targetStation._isBuyable == true)
		{
			canAfford = Singleton.GetInstance()._buyableManager.BuyStation(_targetStation.GetStationName(), _targetStation);
			if(canAfford == true)
			{
				_targetStation.SetBought();
			}

			if(Singleton.GetInstance()._buyableManager.GetStationsBought() >= Singleton.GetInstance()._buyableManager.GetBuyableStations())
			{
				Singleton.GetInstance()._achievementManager.IncrementAchievement("cashcow");
			}
		}
		else
		{
			//upgrade the station
			canAfford = Singleton.GetInstance()._stationManager.UpgradeStation(_targetStation);
		}

		_targetStation.PlayBuyAnimation();

		Singleton.GetInstance()._uiManager.PlayMoneySparkAnimation(512.0f, 630.0f);
		
		return canAfford;
	}

	/***
	 * These Functions Set up the Window according to either a station, an assistant or a character
	 */
	public void SetupWindow(Station st)
	{
		// Returns without showing anything for a null station, a station at level THIRD, or one
		// the buy or upgrade check rejects.
		if(st == null) return;
		//if the station is at max level, we don't show the window
		if(st._stationLevel == UpgradeLevel.THIRD)
		{
			Debug.Log("Station is at Max Level");
			return;
		}
		bool check = true;
		bool hasUpgradeBonus = false;
		if(st._isBuyable == true) 
		{
			check = Singleton.GetInstance()._buyableManager.CanBuyStation(st);
		}
		else
		{
			check = Singleton.GetInstance()._stationManager.CheckUpgradable(st);
			// Only upgrades, not first purchases, show the bonus icons.
			hasUpgradeBonus = true;
		}
		if(check == false) return;
		
		if(st._isBuyable == true) SetPurchaseText(st);
		else SetUpgradeText(st);
		
		SetItemSprite(st);
		
		_targetStation = st;
		_targetAssistant = null;
		
		Show(true);
		if(hasUpgradeBonus == true)
		{
			// An icon is lit if the station's callback names contain its key, or if _upgradeName
			// equals that key.
			if(st._callbackFunctionNames.Contains("completetask") == true)
				_bonusFasterIcon.SetColor(new Color(1,1,1,1));
			if(st._callbackFunctionNames.Contains("addpatiencerate") == true)
				_bonusPatienceIcon.SetColor(new Color(1,1,1,1));
			if(st._callbackFunctionNames.Contains("addrevivalmeter") == true)
				_bonusStarIcon.SetColor(new Color(1,1,1,1));

			switch(st._upgradeName)
			{
				case "completetask":
					_bonusFasterIcon.SetColor(new Color(1,1,1,1));
					break;
				case "addpatiencerate":
					_bonusPatienceIcon.SetColor(new Color(1,1,1,1));
					break;
				case "addrevivalmeter":
					_bonusStarIcon.SetColor(new Color(1,1,1,1));
					break;
			}
		}

		if(check == false)
		{
			//not enough money to pay upgrade price
			ShowInsufficientFunds();
		}
		else
		{
			SetBuyDisabled(false);
		}
	}
	private void SetPurchaseText(Station st)
	{
		string tstr = st.GetStationDetails()._action;
		//new title text
		string buyText = Singleton.GetInstance()._stringManager.GetStringFromTable(tstr+"buytitle");
		_title.SetTextWithResize(buyText);
		
		//set price
		int price = Singleton.GetInstance()._buyableManager.GetPriceStation(st.GetStationName());
		_price.SetText(price.ToString("$#,0"));
		_price.SetAlignment(TextAlignment.Left);
		//new upgrade text
		string nextText = Singleton.GetInstance()._stringManager.GetStringFromTable(tstr+"buy");
		_body.SetTextWithResize(nextText);
	}
	
	/// <summary>
	/// Stage is the next level as a number. For a level value of 0 the stage is 1 and the plain
	/// "upgradetitle" key is used; for 1 the stage is 2 and the key becomes "upgradetitle2". Tonic
	/// stations never add the stage to the body key.
	/// </summary>
	private void SetUpgradeText(Station st)
	{
		string tstr = st.GetStationDetails()._action;
		int stage = (int)st._stationLevel;
		stage++;
		string actionTitle = tstr + "upgradetitle";
		
		if(stage > 1) actionTitle = actionTitle + stage;
		
		//new title text
		string upgradeText = Singleton.GetInstance()._stringManager.GetStringFromTable(actionTitle);
		_title.SetTextWithResize(upgradeText);
		
		actionTitle = tstr + "upgrade";
		
		if(stage > 1 && st._type != stationType.STATION_TONIC ) actionTitle = actionTitle + stage;
		//new upgrade text
		string nextText = Singleton.GetInstance()._stringManager.GetStringFromTable(actionTitle);
		
		_body.SetTextWithResize(nextText);
		
		List<float> prices = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(st.GetStationName());
		// Prices are indexed by the current level, so a level value of 0 reads prices[0]. "$#,0"
		// turns 1500 into "$1,500".
		_price.SetText(((int)prices[(int)st._stationLevel]).ToString("$#,0"));
		_price.SetAlignment(TextAlignment.Left);
	}
	
	/// <summary>
	/// Non-stretcher stations get the "b" texture on _itemSpr and the plain one on _itemSpr2, while
	/// stretchers use a single texture and hide _itemSpr2 with alpha 0. For an upgradable,
	/// non-buyable station the next-level art is previewed instead: at level value 0 with active
	/// name A, the names are A2b and A2, or A3b and A3 for a tonic.
	/// </summary>
	private void SetItemSprite(Station st)
	{
		//hide old, load new, then position
		string pseudo = string.Empty;
		string tname = "Images/Stations/"+st.GetStationDetails()._imagefilename;
		if(st.GetStationDetails()._imagefilename.Contains("stretcher") == false)
		{
			pseudo = tname;
			tname = tname+"b";
		}
		
		Texture2D tex = Singleton.GetInstance()._textureManager.GetTexture(tname);
		Texture2D tex2 = null;
		if(pseudo != string.Empty) tex2 = Singleton.GetInstance()._textureManager.GetTexture(pseudo);
		
		if((int)st._stationLevel < st._maxUpgrade && st._isBuyable == false)
		{
			// Each file extension is tried in turn until the first one whose texture loads.
			for(int num = 0; (num < st.GetStationSprites().Count) && (st._isBuyable == false); num++)
			{
				tname = st._activeImageFilename + ((int)st._stationLevel+2);
				if(st._type == stationType.STATION_TONIC )
				{
					pseudo = st._activeImageFilename + ((int)st._stationLevel+3);
					tname = pseudo+"b";
				}
				if(st.GetStationDetails()._imagefilename.Contains("stretcher") == false && st.GetStationDetails()._imagefilename.Contains("tonic") == false)
				{
					pseudo = tname;
					tname = tname+"b";
				}
				tex = Singleton.GetInstance()._textureManager.GetTexture(tname+st._fileextensions[num]);
				tex2 = null;
				if(pseudo != string.Empty) tex2 = Singleton.GetInstance()._textureManager.GetTexture(pseudo+st._fileextensions[num]);
				
				if(tex != null) break;
			}
		}
		
		// If no texture was found, _itemSpr keeps whatever texture it already had.
		if(tex != null)
		{
			_itemSpr.ChangeTexture(tex);
		}
		if(tex2 != null)
		{
			_itemSpr2.ChangeTexture(tex2);
			_itemSpr2.SetAlpha(1);
		}
		else
		{
			_itemSpr2.SetAlpha(0);
		}
		
		// A per-station-type offset from the table is added to the centre of the item rectangle,
		// and the movement is told the new position so its animation starts from there.
		Vector2 o = ConsVariable.StationUpgradeOffsets[(int)st._type];
		Vector2 p = new Vector2( _itemRect.x+(_itemRect.width/2) + o.x,
		                        _itemRect.y+(_itemRect.height/2) + o.y );

		_itemSpr.SetPosition(p.x, p.y, true, true);
		_itemSpr2.SetPosition(p.x, p.y, true, true);

		_movement.SetSpritePosition(_itemSpr);
		_movement.SetSpritePosition(_itemSpr2);
	}

	public void ShowInsufficientFunds()
	{
		_insuffucientSpr.SetVisible(true);
		SetBuyDisabled(true);
	}
	/// <summary>
	/// Returns silently unless the assistant is UNLOCKED and its cost does not exceed the active
	/// profile's money.
	/// </summary>
	public void SetupWindowAsst(Assistant asst)
	{
		Debug.Log("SETTING UP ASSISTANT WINDOW");
		if(asst == null) return;
		if(asst._lockState != assistantLockState.UNLOCKED)
		{

			Debug.Log("Assistant cannot be upgraded, lockstate at: "+asst._lockState);
			return;
		}
		if(asst.GetAssistantCost() > ProfileManager.GetInstance().GetActiveProfile().money)
		{
			return;
		}
		
		string codename = asst.GetAssistantData()._filepath;
		
		//new title text
		string buyText = Singleton.GetInstance()._stringManager.GetStringFromTable(codename+"upgradetitle");
		_title.SetTextWithResize(buyText);
		
		//set price
		_price.SetText(asst.GetAssistantCost().ToString("$#,0"));
		_price.SetAlignment(TextAlignment.Left);
		
		//new upgrade text
		string nextText = Singleton.GetInstance()._stringManager.GetStringFromTable(codename+"upgrade");
		_body.SetTextWithResize(nextText);
		
		Texture2D tex;
		tex = Singleton.GetInstance()._textureManager.GetTexture("Images/Assistant/butler2/preview");
		_itemSpr.ChangeTexture(tex);
		_itemSpr2.SetAlpha(0);
		
		int width = 128;
		int height = 128;

		Vector2 p = new Vector2(_itemRect.x+(_itemRect.width/2) , _itemRect.y+(_itemRect.height/2) );
		
		// SetPosition with a size places a 128x128 sprite whose corner is at the rectangle centre
		// minus 64, then shifts it 30 right and 10 up.
		_itemSpr.SetPosition((float)(p.x-width/2)+30, (float)(p.y-height/2)+10, (float)width, (float)height);
		_movement.SetSpritePosition(_itemSpr);
		
		_targetStation = null;
		_targetAssistant = asst;

		Show(false);
		if(asst.GetAssistantCost() > ProfileManager.GetInstance().GetActiveProfile().money)
		{
			//not enough money to pay upgrade price
			ShowInsufficientFunds();
		}
		else
		{
			SetBuyDisabled(false);
		}
	}


	/// <summary>
	/// Both branches read the price list at the current level. Equipment uses the texture
	/// BonnieEquipment(level+1), and the weapon uses the weapons manager's texture. A missing
	/// texture or a failed CanUpgrade returns before anything is shown.
	/// </summary>
	public void SetupWindowChar(MainCharacter character, bool upgradeEquipment = true)
	{
		float cost = 100;
		int currupgradelevel = character.GetStats().UpgradeEquipmentLevel;
		string title = "beupgradetitle";
		Texture2D tex = null;
		if(upgradeEquipment == true)
		{
			cost = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices("BonnieEquipment")[currupgradelevel];
			_upgradeItem = "BonnieEquipment";
			Debug.Log("Upgrade Level is : "+currupgradelevel);
			string fname = "Images/powerups/BonnieEquipment";
			fname = fname + (currupgradelevel+1);
			tex = Singleton.GetInstance()._textureManager.GetTexture(fname);
		}
		else
		{
			currupgradelevel = character.GetStats().UpgradeWeaponLevel;
			cost = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices("BonnieWeapon")[currupgradelevel];
			_upgradeItem = "BonnieWeapon";
			title = "bwupgradetitle";
			tex = Singleton.GetInstance()._weaponsManager.GetWeaponTexture();
		}

		if(tex == null) 
		{
			Debug.Log("NO CHARACTER TEXTURE TO USE");
			return;
		}

		if(character.CanUpgrade(_upgradeItem) == false) return;

		_itemSpr.ChangeTexture(tex);
		_itemSpr2.SetAlpha(0);
		
		Vector2 p = new Vector2(_itemRect.x+(_itemRect.width/2) , _itemRect.y+(_itemRect.height/2) );
		
		_itemSpr.SetPosition(p.x, p.y, true, true);
		_movement.SetSpritePosition(_itemSpr);


		string buyText = Singleton.GetInstance()._stringManager.GetStringFromTable(title);
		_title.SetTextWithResize(buyText);
		
		title = "beupgrade";
		if(upgradeEquipment == false) title = "bwupgrade";
		// The body key uses the next level: current level 0 gives "beupgrade", and level 1 gives
		// "beupgrade2".
		currupgradelevel++;
		if(currupgradelevel > 1) title = title + currupgradelevel;
		
		string nextText = Singleton.GetInstance()._stringManager.GetStringFromTable(title);
		_body.SetTextWithResize(nextText);
		
		_price.SetText(cost.ToString("$#,0"));
		_price.SetAlignment(TextAlignment.Left);
		
		_targetStation = null;
		_targetAssistant = null;
		_targetCharacter = character;
		
		Show(false);
		if(character.CanUpgrade(_upgradeItem) == false)
		{
			//not enough money to pay upgrade price
			ShowInsufficientFunds();
		}
		else
		{
			SetBuyDisabled(false);
		}


	}
	/**
	 * Sets up callback function when upgrade/purchase button is clicked
	 */
	public void SetActionUponUpgrade(string cback, System.Object parent, System.Object[] param)
	{
		_callbackFunction = cback;
		_parent = parent;
		_parameters = param;
		
		_hasCallback = true;
	}
	/**
	 * Calls the callback function
	 */
	public void InvokeCallback()
	{
		if(_hasCallback == false) return;
		System.Type thisType = _parent.GetType();
		System.Reflection.MethodInfo theMethod = thisType.GetMethod(_callbackFunction);
		if(theMethod != null) theMethod.Invoke(_parent, _parameters);
	}

	/// <summary>
	/// Releases the title, body, button callbacks and movement, then destroys the whole GameObject
	/// tree under _backgroundGroup.
	/// </summary>
	public void Destroy()
	{

		if(_title != null) _title.DestroyText();
		_title = null;
		if(_body != null) _body.DestroyText();
		_body = null;

		foreach(Button b in _buttonInUI)
		{
			b.DestroyCallbacks();
		}
		_buttonInUI.Clear();

		_movement.DestroyMovement();

		_parent = null;
		_parameters = null;

		GameObject.Destroy(_backgroundGroup);
	}
}
