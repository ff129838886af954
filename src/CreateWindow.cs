/*
 * Runs the profile-name entry window, which sits on its own GameObject and takes keyboard typing
 * plus mouse clicks on its buttons. Initialize builds buttons, texts and panel sprites from an XML
 * layout and registers them with a WindowMovement. Each frame, OnGUI records the typed character
 * and Update consumes it through CheckKeyInput, while also blinking the field and handling
 * Backspace and Return. The field starts on a placeholder string; _blinkNeeded marks that state,
 * and the first letter or digit typed replaces the placeholder. ClickedCreate adds the profile
 * through ProfileManager only when the name is non-empty, really typed and not already taken.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class CreateWindow: MonoBehaviour, InputHandler
{
	private 	GameObject		_backgroundGroup;
	private		List<Button>	_buttonInUI 					= new List<Button>();
	
	private		string			_enteredText;
	private		Text			_textfield;
	
	/// <summary>
	/// True while the field shows the placeholder rather than a typed name. In that state the field
	/// blinks, Backspace is ignored and ClickedCreate refuses to create a profile.
	/// </summary>
	private		bool			_blinkNeeded					= true;
	private		float			_blinkTimer;
	
	/// <summary>
	/// OnGUI fills these two fields, and CheckKeyInput reads them later in the same frame's Update.
	/// </summary>
	private		string			_keyEntered						= string.Empty;
	private		char			_charEntered;
	
	public		float 			_layerNumber					= 100;
	
	public		GUISkin 		skin;
	
	private		WindowMovement	_movement;
	
	void Awake()
	{
		skin = (GUISkin)Resources.Load("enterProfileName");
	}
	
	/// <summary>
	/// Every key event except Backspace stores its character. Backspace is handled separately in
	/// Update through Input.GetKeyUp.
	/// </summary>
	void OnGUI()
	{
		Event e = Event.current;
		if (e.isKey && !e.isMouse)
		{
			if(e.keyCode != KeyCode.Backspace)
			{
				_keyEntered 		= e.character.ToString();
				_charEntered 		= e.character;
			}
		}
	}
	
	/// <summary>
	/// The component's own GameObject serves as the root. This must run before Show, because Show
	/// uses the _movement and _textfield set up here.
	/// </summary>
	public void Initialize(string name)
	{
		_backgroundGroup			= this.gameObject;
		_backgroundGroup.name		= "CreateProfileWindow";
		
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		// The leave callback HideWindow pops the input layer only after the window has moved out.
		_movement.SetCallbackOnLeave("HideWindow", this, null);

		List<XmlNode>	allbgressences	= XMLParser.ParseXMLByElementName(
			"Images/LevelDetails/ProfileWindow/create", "Canvas", "Rectangle");
		
		//Set Layer
		_layerNumber = ConsVariable.UIPauseWindow + 20;
		
		// Each node is tried as a button first, then as a text, and only otherwise as a sprite.
		foreach (XmlNode bgressence in allbgressences)
		{
			XMLNodeDetails bgressenceDetails	= XMLParser.GetNodeDetails(bgressence);
			
			// Try Making BUTTONs
			if (CreateButton(bgressenceDetails))
				continue;

			// Try Making TEXTs
			if (CreateText(bgressenceDetails))
				continue;
			
			Sprite2D 	tempSprite				= CreateSprite(bgressenceDetails);
			
			tempSprite.GetGameObject().transform.parent	= _backgroundGroup.transform;
			
			// Info added to the movement system
			_movement.AddSprite2DToWindow(tempSprite);
		}
		
		_enteredText 		=  name;
		
		_blinkNeeded 		= true;
	}
	
	private bool	CreateButton(XMLNodeDetails det)
	{
		if (!det._name.Contains("button"))
			return false;
		
		string[]	butnames	= det._name.Split(new char[]{'_'});
		
		if (butnames.Length < 2)
			return false;
		
		// Elements step the layer by 0.01. Buttons and texts sit 1.0 above the counter and sprites
		// only 0.1 above, which keeps them in separate bands.
		_layerNumber += 0.01f;
		GameObject tempButtonGroup = new GameObject();
		tempButtonGroup.name = "button-"+butnames[1];
		
		Button tempButton		= new Button(
			det._name,	//spritename
			butnames[1],	//textname
			new Vector2(det._x, det._y),	//position
			new Vector2(det._width, det._height),//width, height
			_layerNumber + 1.0f,			//layerNo
			tempButtonGroup,					//GameObject
			"FontChizz38");							//Font Name
		
		SetCallBackForButton(tempButton, det._name);
		
		tempButtonGroup.transform.parent = _backgroundGroup.transform;
		_buttonInUI.Add(tempButton);

		_movement.AddButtonToWindow(tempButton);

		return true;
	}
	
	private bool CreateText(XMLNodeDetails det)
	{
		if (!det._name.Contains("text_"))
			return false;
		
		// For example, "text_createtitle" splits so that textnames[1] is "createtitle", which is
		// the string key the title uses.
		string[]	textnames	= det._name.Split(new char[]{'_'});
		
		if (textnames.Length < 2)
			return false;
		
		Text ret = new Text();
		
		// Non-title texts all show the "profile" string, wrapped by resizing at the rectangle
		// width minus 20.
		string text		=  Singleton.GetInstance()._stringManager.GetStringFromTable("profile");
		
		// Each text gets its own child object, named after its node.
		GameObject go = new GameObject();
		go.name							= det._name;
		go.transform.parent				= _backgroundGroup.transform;		
		
		if (det._name.Contains("createtitle"))
		{
			text						= Singleton.GetInstance()._stringManager.GetStringFromTable(textnames[1]);
			  
			ret.TextWithOutline(
			   text, 
			   go, 
			   "FontChizz34",
			   TextWrapMode.NONE,
			   100);
		}
		else
		{
			ret.NormalText(
				text, 
				go, 
				"FontChizz28",
				TextWrapMode.RESIZE,
				det._width - 20);
			ret.SetColor(Color.black);
		}
		
		// The text is centred on its rectangle, with y flipped from the top-down XML coordinates.
		ret.SetPosition((det._x + (det._width / 2)), 
			(ConsVariable.SCREEN_HEIGHT - (det._y + (det._height / 2))),
			_layerNumber + 1.0f);
		
		ret._width			= det._width;
		ret._height			= det._height;
		
		_layerNumber += 0.01f;
		
		// A node whose name contains "name" becomes the editable field. If several match, the last
		// one wins.
		if (det._name.Contains("name"))
			_textfield = ret;
		
		// Info added to the movement system
		_movement.AddTextToWindow(ret);
		
		return true;
	}
	
	private Sprite2D CreateSprite(XMLNodeDetails det)
	{
		Sprite2D	ret		= null;
		
		if (det == null)
			return ret;
		
		string	imageDirectory			= "Images/LevelDetails/ProfileWindow/";
		string	imagename				= det._filename;
		
		ret					= new Sprite2D();
		
		//This is for the file errors
		bool	is_panel				= det._name.Contains("panel");
		// Panel nodes load the fixed image "panel2", whatever filename the XML gives.
		if (is_panel)
			imagename				= "panel2";
		
		ret.InitSprite(det._name, imageDirectory + imagename);
		ret.SetPosition((float) det._x, (float)det._y, 
			det._width, det._height, false);
		ret.SetZPosition(_layerNumber+0.1f);
		_layerNumber += 0.01f;
		
		return ret;
	}
	
	public void	SetCallBackForButton(Button button, string name)
	{
		// The match is a case-sensitive substring check on the upper-case words CANCEL and CREATE.
		if (name.Contains("CANCEL"))
		{
			button.SetActionUponClick("ClickedCancel", this);
			button.SetSound("cancelbutton");
		}
		else if (name.Contains("CREATE"))
		{
			button.SetActionUponClick("ClickedCreate", this);
		}
	}
	
	public void ClickedCancel()
	{
		//Add in Case for when there is no profile in the list
		if (ProfileManager.GetInstance().GetAllPlayers().Count <= 0)
			ProfileManager.GetInstance().AddPlayer(ConsVariable.DefaultProfile, false);
		
		// Hide only starts the leave movement, so the profile window opens while this window is
		// still moving out.
		Hide();
		
		Singleton.GetInstance()._profileWindow.Show(false);
	}
	
	public void ClickedCreate()
	{
		// The create is refused for an empty name, for the placeholder state, and for a name that
		// already exists.
		if (_enteredText.Length < 1)
			return;
		
		if (_blinkNeeded)
			return;
		
		if (HasExistingAccount())
			return;
		
		// If the typed text equals the placeholder string, the default profile name is used in its
		// place.
		if (_enteredText == Singleton.GetInstance()._stringManager.GetStringFromTable("typename")) 
			_enteredText = ConsVariable.DefaultProfile;
		
		ProfileManager.GetInstance().AddPlayer(_enteredText, true);
		
		// In case control comes back here right after a dual
		// This should remove a tempProfileAdded profile as well
		// as set the active profile
		if (ProfileManager.GetInstance().GetAllPlayers().Count == 2)
		{
			ProfileManager.GetInstance().RemoveProfile(ConsVariable.DefaultProfile);
			ProfileManager.GetInstance().SetActiveProfile(_enteredText);
			ProfileManager.GetInstance()._tempProfileAdded = false;
		}
		
		 Hide();
	}
	
	// Returns true if this profile exists
	private bool HasExistingAccount()
	{
		if (ProfileManager.GetInstance().HasProfile(
				_enteredText))
		{
			// The prompt window is created on first use and stored on the singleton for later
			// reuse.
			if (Singleton.GetInstance()._promptWindow == null)
			{
				PromptWindow promptWindow			= new PromptWindow();
				promptWindow.Initialize();
				Singleton.GetInstance()._promptWindow	= promptWindow;
			}
			
			Singleton.GetInstance()._promptWindow.SetString(string.Empty, 
				"profileChecker","OK", true);
			
			// When true, will reget the name from the text field and 
			// will ask for another name until failsafe occurs.
			Singleton.GetInstance()._promptWindow._repeatName		= true;
			
			return true;
		}
		return false;
	}
	
	public void SetVisibility(bool show)
	{
		_backgroundGroup.SetActiveRecursively(show);
		
		// PROCESS_THIS_LAYER_ONLY keeps input away from the windows underneath while this window
		// is open.
		if (show)
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.PROFILECREATE, 
				this, LayerControl.PROCESS_THIS_LAYER_ONLY);
		else
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.PROFILECREATE);
	}
	
	public void Show(string name="")
	{
		_movement.StartEntry();
		
		//If there's no name, use the default name
		if (name == string.Empty)
			name =  Singleton.GetInstance()._stringManager.GetStringFromTable("typename");
			
		
		// The input layer is pushed and the cancel button is checked before the field is reset.
		// Setting _blinkNeeded true means the first letter typed replaces the placeholder.
		SetVisibility(true);
		CheckCancelButton();
		
		_enteredText = name;
		_textfield.SetTextWithResize(_enteredText);
		_textfield.SetColor(Color.black);
		_blinkNeeded = true;
		
		Singleton.GetInstance()._soundManagerGameobject.PlaySFX("windowopen", false);
	}
	
	public void Hide()
	{
		_movement.StartLeave();
	}
	
	public void HideWindow()
	{
		SetVisibility(false);
	}

	public bool MouseDown(float x, float y)
	{
		bool clicked			= false;
		
		if (_movement.AllowInput() == false)
			return clicked;
		
		foreach (Button button in _buttonInUI)
		{
			clicked				= button.MouseDown(x, y);
			if (clicked)
				break;
		}
		
		return clicked;
	}
	
	public void MouseMove(float x, float y)
	{
		if (_movement.AllowInput() == false)
			return;
		
		foreach (Button button in _buttonInUI)
			button.MouseMove(x, y);
	}
	
	public bool MouseUp(float x, float y)
	{
		bool handled			= false;
		
		if (_movement.AllowInput() == false)
			return handled;
		
		foreach (Button button in _buttonInUI)
		{
			handled				= button.MouseUp(x, y);
			if (handled)
				break;
		}
		
		return handled;
	}
	
	private void CheckCancelButton()
	{
		// The cancel button is hidden and disabled when there is no active profile, when the
		// active profile is the default one, or when no profiles exist at all, which forces the
		// user to enter a name.
		bool	toggle			= true;
		
		if (ProfileManager.GetInstance().GetActiveProfile() == null)
			toggle				= false;
		else if (ProfileManager.GetInstance().GetActiveProfile()._playername
			== ConsVariable.DefaultProfile)
			toggle				= false;
		
		if (ProfileManager.GetInstance().GetAllPlayers().Count == 0)
			toggle				= false;
		
		if (ProfileManager.GetInstance().GetActiveProfile() != null)
		{
			Debug.Log("Active Player: "+ProfileManager.GetInstance().GetActiveProfile()._playername);
		}
		else
		{
			Debug.Log("NULL Active Player: ");
		}
		
		foreach (Button button in _buttonInUI)
		{
			if (button._buttonname.Contains("CANCEL"))
			{
				button.SetDisabled(!toggle);
				button.SetVisible(toggle);
			}
		}
	}
	
	private void Update()
	{
		// The field is visible for 1.0 s and hidden for 0.3 s. For example, when the timer runs
		// out the visible field is hidden and the timer becomes 0.3; when that runs out the field
		// is shown again and the timer becomes 1.0.
		if (_blinkNeeded == true)
		{
			_blinkTimer -= Time.deltaTime;
			if (_blinkTimer <= 0.0f)
			{
				_textfield.SetVisible(!_textfield.GetVisible());
				_blinkTimer		= 1.0f;
				if (_textfield.GetVisible() == false)
					_blinkTimer	= 0.3f;
			}
		}
		
		CheckKeyInput();
		
		if (Input.GetKeyUp(KeyCode.Backspace))
        {
			// Backspace acts on key release, and only once something has really been typed.
			if (_enteredText.Length > 0 && !_blinkNeeded)
        		UpdateText(_enteredText.Remove(_enteredText.Length - 1));
        }
        else if(Input.GetKeyUp(KeyCode.Return)) 
        {
			// Return goes through the same guards as clicking the create button.
			ClickedCreate();
		}
	}
	
	private void CheckKeyInput()
	{
		if (_movement.AllowInput() == false)
			return;
		
		//If any keys hasn't been pressed, end the function
		if (!Input.anyKeyDown)
			return;
		
		// If it's the first letter, create whole new string
		if (_blinkNeeded && char.IsLetterOrDigit(_charEntered))
		{
			_blinkNeeded		= false;
			_textfield.SetVisible(true);
			_enteredText		= string.Empty;
		}
		
		if(char.IsLetterOrDigit(_charEntered))
		{
			// Characters are appended while the name is 9 or fewer long, so names stop at 10
			// characters. For example, a 9-character name grows to 10, and after that further keys
			// are dropped.
			if (_enteredText.Length <= 9)
				_enteredText		+= _keyEntered;
			
			_textfield.SetTextWithResize(_enteredText);
			_textfield.SetColor(Color.black);
			
			// Clearing the key means a later pass without a new OnGUI character appends nothing.
			_keyEntered		= string.Empty;
		}
	}
	
	private void UpdateText(string text)
	{
		_enteredText.Remove( _enteredText.Length - 1 );
		_enteredText			= text;
        
		// An empty name returns the field to the placeholder and turns the blinking back on.
		if (_enteredText.Length > 0)
		{
			_textfield.SetTextWithResize(_enteredText);
			_textfield.SetColor(Color.black);       
		}
		else
		{
			_blinkNeeded		= true;
			_textfield.SetTextWithResize(
				Singleton.GetInstance()._stringManager.GetStringFromTable("typename"));
			_textfield.SetColor(Color.black);
		}
	}
	
	/// <summary>
	/// Clears the button callbacks and the movement before destroying the root, which is this
	/// component's own GameObject.
	/// </summary>
	public void Destroy()
	{
		foreach (Button button in _buttonInUI)
			button.DestroyCallbacks();
		
		_buttonInUI.Clear();

		_movement.DestroyMovement();
		
		Object.Destroy(_backgroundGroup);
	}
}
