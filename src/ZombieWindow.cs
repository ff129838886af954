/*
 * Shows a modal info panel, either the introduction of a zombie the active profile meets for the
 * first time, or a side-quest card. Initialize builds the panel once from a layout file:
 * rectangles named with "zombie" become picture slots, "button" ones buttons, "text" ones the
 * title and body, and the rest plain sprites, all handed to a WindowMovement so they move as one.
 * SetZombie fills and shows the panel in one step, while SetSideQuestInfo only fills it and
 * ShowSideQuestInfo shows it later. While shown, the game is paused and the window takes input
 * through its own layer. CONTINUE starts the leave movement, whose registered callback restores
 * everything and frees the window.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZombieWindow : InputHandler
{
    private GameObject _backgroundGroup;
	private Text _body;
	private Text _title;
	private WindowMovement _movement;

	private List<Button> _buttonInUI = new List<Button>();
	
	/// <summary>
	/// True from filling the panel until Hide; while set, further SetZombie and SetSideQuestInfo
	/// calls are ignored, and ShowSideQuestInfo acts only when it is set.
	/// </summary>
	private bool _containsInfo;
	// The picture of the entry held now.
	private Sprite2D _infoSprite;

    /// <summary>
    /// Picture slots in layout-file order; SetZombie uses slot zombieId - 1 and side quests always
    /// use slot 0.
    /// </summary>
    private List<Rect> _zombieRects = new List<Rect>();

	/// <summary>
	/// Z counter for the next element: each sprite adds 0.001, each text 1, each button 1.001 (the
	/// button itself sits one above the counter). It keeps rising across entries.
	/// </summary>
	public float _layerNumber = 100;

	public ZombieWindow()
	{
		
	}

	public void Initialize()
	{
		_backgroundGroup = new GameObject();
		_backgroundGroup.name = "ZombieInfoWindow";
		
		_layerNumber = ConsVariable.UILayerNumer + 30;

		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		// Registers HideWithBlackLayer as the movement's on-leave callback; DoCONTINUEButton
		// starts that leave.
		_movement.SetCallbackOnLeave("HideWithBlackLayer", this, null);
		
		//create all the UI
		List<System.Xml.XmlNode> rectangles = XMLParser.ParseXMLByElementName("Images/LevelDetails/ZombieIntroWindow/ZombieIntro", "Canvas", "Rectangle");
        foreach (System.Xml.XmlNode node in rectangles)
		{
			XMLNodeDetails det = XMLParser.GetNodeDetails(node);
            // Order matters: a name containing "zombie" becomes a slot even if it also contains
            // "button" or "text", and buttons are tried before texts.
            if (det._name.Contains("zombie"))
            {
                _zombieRects.Add(new Rect(det._x, det._y, det._width, det._height));
            }
            else if (CreateButton(det))
            { continue; }
			else if (CreateText(det))
			{ continue; }			
			else
			{
				Sprite2D sprite = new Sprite2D();
				sprite.InitSprite(det._name, "Images/LevelDetails/ZombieIntroWindow/" + det._filename);
				sprite.SetPosition(det._x, det._y, det._width, det._height);
				sprite.SetZPosition(_layerNumber);
				sprite.SetParentTransform(_backgroundGroup);
				_layerNumber += 0.001f;
				_movement.AddSprite2DToWindow(sprite);
			}
		}
		// Hide leaves the group inactive; it also pops the ZOMBIEINFO layer and calls
		// GlobalResume, here before any entry was shown.
		Hide();
		_containsInfo = false;
	}

    public void SetZombie(int zombieId)
    {
        // Each zombie is introduced once per profile; ids already in _zombiesPlayed return at
        // once, before any pause.
        if (ProfileManager.GetInstance().GetActiveProfile()._zombiesPlayed.Contains("zombie" + zombieId))
        { return; }

        if (_containsInfo)
        { return; }

        Singleton.GetInstance().GlobalPause();
        Sprite2D zomSprite = new Sprite2D();
        zomSprite.InitSprite("zombieinfo", "Images/LevelDetails/ZombieIntroWindow/zombie" + zombieId.ToString());
        // zombieId is 1-based: zombie 3 uses slot 2, image "zombie3" and the customer details at
        // index 2.
        Rect rect = _zombieRects[zombieId - 1];
        zomSprite.SetPosition(rect.x, rect.y, rect.width, rect.height);
        zomSprite.SetZPosition(_layerNumber);
        zomSprite.SetParentTransform(_backgroundGroup);
        _layerNumber += 0.001f;
        zomSprite.SetVisible(false);
        _movement.AddSprite2DToWindow(zomSprite);
        _infoSprite = zomSprite;

        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.ZOMBIEINFO, this, LayerControl.PROCESS_THIS_LAYER_ONLY);

        _movement.StartEntry();
        _backgroundGroup.SetActiveRecursively(true);
        Singleton.GetInstance().ShowBlackLayer(100);

        CustomerDetails details = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(zombieId-1);
        _title.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable(details._name.ToLower()));
        string descstring = Singleton.GetInstance()._stringManager.GetStringFromTable("desc_" + details._name.ToLower());
        // Line breaks in the table text are removed before SetTextWithResize lays the text out.
        descstring = descstring.Replace("\n", string.Empty);
        _body.SetTextWithResize(descstring);

        //write to the profile that we played this zombie
        if (!ProfileManager.GetInstance().GetActiveProfile()._zombiesPlayed.Contains("zombie" + zombieId))
        {
            ProfileManager.GetInstance().GetActiveProfile()._zombiesPlayed.Add("zombie" + zombieId);
            ProfileManager.GetInstance().GetActiveProfile().SaveZombieInfo();
            // IncrementAchievement is called once the count of played ids reaches the number of
            // customer details, e.g. on the 8th new zombie when the map has 8 entries.
            if (ProfileManager.GetInstance().GetActiveProfile()._zombiesPlayed.Count >= Singleton.GetInstance()._qdsManager._customerDetailsMap.Count)
            {
                Singleton.GetInstance()._achievementManager.IncrementAchievement("neighbor");
            }
        }
        _containsInfo = true;
        Singleton.GetInstance()._zombieWindowActive = true;
        Singleton.GetInstance()._soundManagerGameobject.StopAllSFX();
        Singleton.GetInstance()._uiManager.Hide();
    }

    public void SetSideQuestInfo(string title, string name, int stationlevel = -1)
    {
        if (_containsInfo)
        { return; }


        // Title and body are filled now, but the panel stays hidden until ShowSideQuestInfo.
        _title.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable(title));
        string descstring = Singleton.GetInstance()._stringManager.GetStringFromTable(name);
        descstring = descstring.Replace("\n", string.Empty);
        _body.SetTextWithResize(descstring);

        bool adjust = false;
        float xadjust = 0;
        float yadjust = 0;

        Sprite2D sprite = new Sprite2D();
        string imagename = string.Empty;
        // Names without "station" name a picture in the intro window folder; otherwise the third
        // '_'-separated part is the station type, so such a name needs at least three parts.
        if (!name.Contains("station"))
        {
            imagename = "Images/LevelDetails/ZombieIntroWindow/" + name;
        }
        else
        {
            string[] parts = name.Split('_');
            string stationtype = parts[2];
            if (stationtype.Contains("item"))
            {
                imagename = "Images/powerups/itemtable1";
            }
            else
            {
                string stationStr = Singleton.GetInstance()._qdsManager.GetStationImage(stationtype);
                // A level replaces the last character of the image name, so "imgA1" with level 3
                // gives "imgA3"; "b" is then appended unless the name contains "tonic", giving
                // "imgA3b".
                if (stationlevel != -1)
                {
                    stationStr = stationStr.Substring(0, stationStr.Length - 1);
                    stationStr += (stationlevel).ToString();
                }
                if (!stationStr.Contains("tonic"))
                {
                    stationStr += "b";
                }
                imagename = "Images/Stations/" + stationStr;
                adjust = true;
                xadjust = 50;
                yadjust = 30;
                if (ConsVariable._ScaleY < 1.0f)
                {
                    yadjust += 30;
                }
                Debug.Log("REPAIR STATION IMAGE: " + imagename);
            }
        }
        sprite.InitSprite("sidequesticon", imagename);
        Rect rect = _zombieRects[0];
        if (adjust)
        {
            // Station images are placed without scaling. For a slot at (100, 200) sized 80x60 with
            // both scales 1, x = 100 + 40 + 50 = 190 and y = 200 + 30 + 30 = 260; y gets 30 more
            // when _ScaleY is below 1.
            sprite.SetPositionNoScaling((float)rect.x * ConsVariable._ScaleX + (float)rect.width / 2 + xadjust, (float)rect.y / ConsVariable._ScaleY + (float)rect.height / 2 + yadjust, true);
        }
        else
        {
            sprite.SetPosition(rect.x + rect.width / 2, rect.y + rect.height / 2, true, true);
        }
        sprite.SetZPosition(_layerNumber + 0.01f);
        sprite.SetParentTransform(_backgroundGroup);
        _layerNumber += 0.001f;
        sprite.SetVisible(false);
        _movement.AddSprite2DToWindow(sprite);
        _infoSprite = sprite;
        _containsInfo = true;
        Singleton.GetInstance()._zombieWindowActive = true;
    }

    public void ShowSideQuestInfo()
    {
        // Does nothing unless SetSideQuestInfo filled the panel first.
        if (!_containsInfo) { return; }

        Singleton.GetInstance().GlobalPause();

        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.ZOMBIEINFO, this, LayerControl.PROCESS_THIS_LAYER_ONLY);

        _movement.StartEntry();
        _backgroundGroup.SetActiveRecursively(true);
        Singleton.GetInstance().ShowBlackLayer(100);

        Singleton.GetInstance()._zombieWindowActive = true;
        Singleton.GetInstance()._uiManager.Hide();
    }

	private bool CreateButton(XMLNodeDetails det)
	{
		if (!det._name.Contains("button"))
		{
			return false;
		}
		
		// The part after the first '_' is the label: "button_CONTINUE" is labelled "CONTINUE" in a
		// group named "button-CONTINUE". A name with no '_' is not a button and falls through to
		// the text and sprite checks.
		string[] splitname = det._name.Split('_');
		if (splitname.Length < 2)
		{
			return false;
		}
		
		_layerNumber += 1;

		GameObject buttonGroup = new GameObject();
		buttonGroup.name = "button-" + splitname[1];
		Button button = new Button(det._name, splitname[1], new Vector2(det._x, det._y), new Vector2(det._width, det._height), _layerNumber + 1, buttonGroup, "FontChizz38");
		SetCallBackForButton(button, det._name);
		buttonGroup.transform.parent = _backgroundGroup.transform;
		_buttonInUI.Add(button);
		_layerNumber += 0.001f;
		
		//add the button to the movement class so all components of a panel move together.
		_movement.AddButtonToWindow(button);
		return true;
	}
	
	private bool CreateText(XMLNodeDetails det)
	{
		if (det == null)
		{
			return false;
		}	
		
		if (!det._name.Contains("text"))
		{
			return false;
		}
		Text text = new Text();
		
		// Texts whose name contains "infotitle" become _title; every other text becomes _body, so
		// with several body texts the last one wins.
		if (det._name.Contains("infotitle"))
		{
			text.TextWithOutline(det._name, _backgroundGroup, "FontChizz34", TextWrapMode.NONE, 100);
			text.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("infotitle"));
			_title = text;
		}
		else
		{
			// The body wraps at three quarters of the box width: a 400-wide box wraps at 300.
			text.NormalText(det._name, _backgroundGroup, "FontChizz22", TextWrapMode.NEWLINE, (int)(det._width * 0.75f));
			text.SetColor(Color.black);
			text.SetText("Zombie description");
			_body = text;
		}

		//need to add because we change the coords from default unity to some reversed bizniz.
		text.SetPosition(det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2), _layerNumber);
		_layerNumber += 1;

		text._width = det._width;
		text._height = det._height;
		
		//add the text to the movement class so all components of a panel move together.
		_movement.AddTextToWindow(text);
		return true;
	}

    public void SetCallBackForButton(Button button, string name)
    {
        // Only buttons whose name contains "CONTINUE" get an action; others get none here.
        if (name.Contains("CONTINUE"))
        {
            button.SetActionUponClick("DoCONTINUEButton", this);
        }
    }
	
	#region Button Callbacks
    public void DoCONTINUEButton()
    {
        // Only starts the leave movement; the panel is hidden later by the on-leave callback.
        _movement.StartLeave();
        Singleton.GetInstance()._uiManager.Show();
    }
	#endregion
	
	#region InputHandler Functions
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	public void HideWithBlackLayer()
	{
		Singleton.GetInstance().HideBlackLayer();
		Hide();
	}
	
	public void Hide()
	{
		_backgroundGroup.SetActiveRecursively(false);
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.ZOMBIEINFO);
		Singleton.GetInstance().GlobalResume();
		Singleton.GetInstance()._zombieWindowActive = false;
		// The entry is done: a later one may use the window, and this picture leaves the group so
		// that showing the group again does not bring it back.
		_containsInfo = false;
		if (_infoSprite != null)
		{
			_infoSprite.GetGameObject().transform.parent = null;
			_infoSprite = null;
		}
	}
	
	public bool IsVisible()
	{
		// False after Hide, which deactivates the whole group.
		return _backgroundGroup.active;
	}
	
	public bool MouseDown(float x, float y)
	{
		// The first button that captures ends the loop, so later buttons are not told; the result
		// is that button's answer.
		bool captured = false;
		foreach (Button button in _buttonInUI)
		{
			captured = button.MouseDown(x,y);
			if (captured)
			{
				break;
			}
		}
		return captured;
	}
	
	public void MouseMove(float x, float y)
	{
		// Hover is ignored while the movement disallows input; MouseDown and MouseUp have no such
		// check.
		if (!_movement.AllowInput())
		{
			return;
		}
		
		foreach (Button button in _buttonInUI)
		{
			button.MouseMove(x,y);
		}
	}
	
	public bool MouseUp(float x, float y)
	{
		bool captured = false;
		foreach (Button button in _buttonInUI)
		{
			captured = button.MouseUp(x,y);
			if (captured)
			{
				break;
			}
		}
		return captured;
	}
	
	public void Destroy()
	{
		if (_movement != null)
			_movement.DestroyMovement();
		_movement = null;
		
		if (_body != null)
		{
			// Both texts are destroyed together when the body exists.
			_title.DestroyText();
			_body.DestroyText();
		}
		_body = null;
		_title = null;
		
		foreach (Button button in _buttonInUI)
		{
			if (button != null)
				button.DestroyCallbacks();
		}
		_buttonInUI.Clear();
		
		// Destroying the root group also destroys the sprites, texts and button groups parented
		// under it.
		Object.Destroy(_backgroundGroup);
	}
	#endregion
}
