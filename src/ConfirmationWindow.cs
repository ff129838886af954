/*
 * Builds a yes/no confirmation dialog from an XML layout and then shows it, hides it and passes
 * input to its buttons. Initialize reads every Rectangle node and makes it a button, a sprite or a
 * text, all under one root GameObject, and registers each with a WindowMovement that animates the
 * window in and out. SetString fills in the title and body, and SetVisibility shows or hides the
 * window. While the window is shown it holds an exclusive input layer. Button clicks run methods
 * of this class that are named by strings, so callers can point the yes button at GotoMainMenu,
 * GotoMap, ExitGame, ResetScene or the mode setters. Initialize must run before any other call,
 * because the other calls use the movement component, the title and the body it creates.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class ConfirmationWindow : InputHandler
{
	//Attribute
	private bool 				_visible = false;
	private Text				_title;
	private Text				_body;
	
	/// <summary>
	/// SetString sets this when it had to hide an open pause window, so that DoNOButton knows to
	/// show that window again.
	/// </summary>
	private bool				_showPause = false;
	
	public WindowMovement		_movement;
	private BlackOverlay2D 		_blackOverlay;
	
	/// <summary>
	/// This GameObject is created when the window object is constructed. It is the root for every
	/// sprite, text and button group, so activating or destroying it affects all of them.
	/// </summary>
	private GameObject			_backgroundGroup = new GameObject();
	
	/// <summary>
	/// This is a running z counter. Initialize resets it to ConsVariable.UIConfirmationWindow, and
	/// each element created afterwards takes a value and moves the counter forward, so later XML
	/// nodes get higher z values.
	/// </summary>
	public int 					_layerNumber = 100;
	
	//List of All UI bits of this window
	private List<Button>		_buttonInUI = new List<Button>();
	
	public void Initialize()
	{
		_backgroundGroup.name = "ConfirmationWindow";
		
		_title = null;
		_body = null;
		
		// The nodes are processed in document order, and that order also fixes their z order.
		List<XmlNode>	allbgressences	= XMLParser.ParseXMLByElementName(
			"Images/LevelDetails/ConfirmationWindow/confirmation","Canvas", "Rectangle");
		
		_layerNumber = ConsVariable.UIConfirmationWindow;
		
		Vector2	UIOffset 	= new Vector2(0.0f, 0.0f);
		GameObject	tempButtonGroup	= null;
		
		// Hide is registered as the leave callback, so a hide through SetVisibility(false) ends
		// with the hierarchy switched off once the leave movement calls back.
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		_movement.SetCallbackOnLeave("Hide", this, null);
		
		_blackOverlay = new BlackOverlay2D();
		_blackOverlay.Initialize();
		// The overlay sits 0.001 below the starting layer, just under every window element, since
		// the elements take layers from that value upward.
		_blackOverlay.SetZPosition(_layerNumber - 0.001f);
		
		foreach (XmlNode bgressence in allbgressences)
		{
			XMLNodeDetails bgressenceDetails = XMLParser.GetNodeDetails(bgressence);
			
			// Try creating a button
			if (CreateButton(bgressenceDetails))
				continue;
			
			// CreateSprite returns null for names that contain "text_", and that null is what
			// sends those nodes to CreateText.
			Sprite2D tempSprite		= CreateSprite(bgressenceDetails, UIOffset);
			if (tempSprite == null)
			{
				// Failed to create sprite
				CreateText(bgressenceDetails, UIOffset);
				continue;
			}
			else if (tempButtonGroup != null)
			{
				// Just finished a set of buttons 
				tempButtonGroup.transform.parent = _backgroundGroup.transform;
			}
			
			tempSprite.GetGameObject().transform.parent = _backgroundGroup.transform;
			
			// Info added to the movement system
			_movement.AddSprite2DToWindow(tempSprite);
		}
		
		// The root starts inactive because _visible begins as false, and SetVisibility(true)
		// activates it.
		_backgroundGroup.SetActiveRecursively(_visible);
	}
	
	/// <summary>
	/// Any name that contains "button" loads from the shared Images/Buttons/ folder. Every other
	/// image comes from the confirmation window's own folder.
	/// </summary>
	public string GetImageDirectory_LevelRecap(string imageName)
	{
		string	directory	= "Images/LevelDetails/ConfirmationWindow/";
		
		// Check to see if this is a button
		if (imageName.Contains("button"))
			directory	= "Images/Buttons/";
		
		return directory;
	}
	
	private Sprite2D CreateSprite(XMLNodeDetails det, Vector2 offset)
	{
		Sprite2D	ret		= null;
		
		if (det == null)
			return ret;
		
		if (det._name.Contains("text_"))
			return ret;
		
		string	imageDirectory	= GetImageDirectory_LevelRecap(det._name);
		ret = new Sprite2D();
		
		ret.InitSprite(
			det._name, 
			imageDirectory+det._filename
			);
		
		// The sprite is placed at the XML rectangle plus the offset, and Initialize always passes
		// a zero offset.
		ret.SetPosition((det._x + offset.x), (det._y + offset.y), 
			det._width, det._height, 
			false);
		
		ret.SetZPosition(_layerNumber);
		_layerNumber++;
		
		return ret;
	}
	
	private bool CreateButton(XMLNodeDetails det)
	{
		// A button needs "button" in its name and at least one underscore. For example,
		// "button_yes" splits into ["button","yes"], which gives a group named "button-yes" and
		// the label key "yes". A bare "button" returns false and is drawn as an ordinary sprite
		// from the button folder.
		if (!det._name.Contains("button"))
			return false;
		
		string[]	butnames	= det._name.Split(new char[]{'_'});
		
		if (butnames.Length < 2)
			return false;
		
		// The counter moves forward before the button is built, and the button itself sits 1.0
		// above it.
		_layerNumber++;
		GameObject tempButtonGroup = new GameObject();
		tempButtonGroup.name = "button-"+butnames[1];
		
		Button tempButton		= new Button(
			det._name,
			butnames[1],
			new Vector2(det._x, det._y),
			new Vector2(det._width, det._height),
			_layerNumber + 1.0f,
			tempButtonGroup,
			"FontChizz38");
		
		SetCallBackForButton(tempButton, det._name);
		
		tempButtonGroup.transform.parent = _backgroundGroup.transform;
		_buttonInUI.Add(tempButton);
		
		_movement.AddButtonToWindow(tempButton);
		
		return true;
	}
	
	private void CreateText(XMLNodeDetails det, Vector2 offset)
	{
		if (det == null)
			return;
		
		Text ret = new Text();
		
		if (det._name.Contains("_title"))
		{
			ret.TextWithOutline(
			   det._name, 
			   _backgroundGroup, 
			   "FontChizz34",
			   TextWrapMode.RESIZE,
			   det._width);
			
			_title = ret;
		}
		else if (det._name.Contains("_body"))
		{
			string fontName = "FontChizz28";
			// Screens scaled down horizontally get the smaller body font.
			if (ConsVariable._ScaleX < 1.0f)
				fontName 	= "FontChizz22";
			
			ret.NormalText(
				det._name, 
				_backgroundGroup, 
				fontName,
				TextWrapMode.NEWLINE,
				det._width - 20);
			ret.SetColor(ConsVariable.lightyellow);
			_body = ret;
		}
	
		// The text is positioned at the centre of its rectangle, with y flipped from top-down XML
		// coordinates. For example, with x=100 and width=200, x becomes 200; with y=50, height=40
		// and a screen height of 768, y becomes 768-70=698.
		ret.SetPosition(offset.x + det._x + (det._width / 2), 
			(ConsVariable.SCREEN_HEIGHT - (offset.y + det._y+(det._height/2))), 
			(float)_layerNumber);
			
		_layerNumber++;
		
		ret._width = det._width;
		ret._height = det._height;
		
		// Info added to the movement system
		_movement.AddTextToWindow(ret);
	}
	
	private Vector2 ComputeUIOffset(XMLNodeDetails det, Vector2 offset)
	{
		if (det._name.Contains("window"))
		{
			int	offsetWidth		= (ConsVariable.SCREEN_WIDTH - det._width) / 2;
			int	offsetHeight	= (ConsVariable.SCREEN_HEIGHT - det._height) / 2;
			
			return new Vector2(offsetWidth, offsetHeight);
		}
		return offset;
	}
	
	/// <summary>
	/// Both arguments are keys into the string table. The title is wrapped by hand to the title's
	/// width, while the body relies on its own wrap mode. Note that useVisibility is passed on as
	/// SetVisibility's useOverlay.
	/// </summary>
	public void SetString(string title, string body, bool show = true, bool useVisibility = false)
	{
		string	titleResult		= Singleton.GetInstance()._stringManager.GetStringFromTable(title);
		string	bodyResult		= Singleton.GetInstance()._stringManager.GetStringFromTable(body);
		
		
		titleResult = Utils.TextWrapper(titleResult, _title._guiText, (int)_title._width);
		_title.SetTextWithResize(titleResult);
		_body.SetTextWithResize(bodyResult);
		
		SetVisibility(show, useVisibility);
		
		
		// Only check for PauseWindow if it's not null
		// (if null, it means it's only being used from the main menu)
		_showPause					= false;
		if ((Singleton.GetInstance()._pauseWindow != null) && 
		 	(Singleton.GetInstance()._pauseWindow._shown == true))
		{
			Singleton.GetInstance()._pauseWindow.Hide();
			_showPause				= true;
		}
	}
	
	public void SetVisibility(bool show, bool useOverlay = false)
	{
		_visible						= show;
		
		// Pushing the EXIT layer with PROCESS_THIS_LAYER_ONLY stops input from reaching anything
		// underneath until the matching pop in the hide branch.
		if (_visible)
		{
			Singleton.GetInstance().PlaySFX("windowopen", false);
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.EXIT, 
				this, LayerControl.PROCESS_THIS_LAYER_ONLY);
			
			_movement.StartEntry();
			
			_backgroundGroup.SetActiveRecursively(_visible);
			if (useOverlay)
				_blackOverlay.Show();
		}
		else
		{
			// Hiding only pops the layer and starts the leave movement. Switching the objects off
			// is left to Hide, which runs as the leave callback.
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.EXIT);
			_movement.StartLeave();
			
			
			// The overlay is hidden whenever it is showing, whatever useOverlay was when the
			// window opened.
			if (_blackOverlay.GetVisibility())
				_blackOverlay.Hide();
		}
	}
	
	/// <summary>
	/// This deactivates the hierarchy at once, without any movement and without touching the input
	/// layers.
	/// </summary>
	public void Hide()
	{
		_backgroundGroup.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Returns false while the movement disallows input. Otherwise it stops at the first button
	/// that reports the press.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		bool clicked			= false;
		
		if (_movement.AllowInput() == false)
			return clicked;
		
		foreach (Button button in _buttonInUI)
		{
			clicked				= button.MouseDown(x, y);
			if(clicked)
				break;
		}
		return clicked;
	}
	
	public void MouseMove(float x, float y)
	{
		if (_movement.AllowInput() == false)
			return;
		
		// Every button gets each move, so each one can update its own hover state.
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
			if(handled)
				break;
		}
		return handled;
	}
	
	private bool ProcessButton(
		ref List<Sprite2D> buttonList, 
		Button button,
		ref GameObject buttonGroup,
		ref string buttonName,
		XMLNodeDetails det,
		Sprite2D spr)
	{
		bool		ret		= false;
		
		if (det._name.Contains("button") && buttonList == null)
		{
			buttonList		= new List<Sprite2D>();
			buttonName		= det._name;
			buttonGroup		= new GameObject();
			buttonGroup.name= "button-"+det._name;
		}
		
		if (buttonList != null && buttonList.Count < 3)
		{
			spr.AddBoundingBoxBasedTexture();
			buttonList.Add(spr);
			spr.GetGameObject().transform.parent	= buttonGroup.transform;
			ret				= true;
			
			if (buttonList != null && buttonList.Count == 3)
			{
				button		= new Button(buttonList, 50);
				SetCallBackForButton(button, buttonName);
				button._buttonname		= buttonName;
				
				string[] splitname = det._name.Split(new char[]{'_'});
				string textname = "textname";
				if (splitname.Length > 1)
					textname = splitname[1];
				
				button.SetText(textname, buttonGroup, "FontChizz38");
				button.AddInterPolatedScale(buttonGroup);
				_buttonInUI.Add(button);
				
				buttonList				= null;
				buttonGroup				= null;
				
				_movement.AddButtonToWindow(button);
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Only the exact names "button_yes" and "button_no" get actions here. Any other button does
	/// nothing until SetConfirmationAction or SetNoAction binds it.
	/// </summary>
	public void	SetCallBackForButton(Button button, string name)
	{
		if (name == "button_yes")
		{
			button.SetActionUponClick("DoYESButton", this);
		}
		else if (name == "button_no")
		{
			button.SetActionUponClick("DoNOButton", this);
			button.SetSound("cancelbutton");
		}
	}
	
	public void DoYESButton()
	{
		Debug.Log("YES!");
	}
	
	public void DoNOButton()
	{
		SetVisibility(false, false);
		
		// This reopens the pause window that SetString hid, so cancelling returns to the pause
		// menu.
		if (_showPause)
			Singleton.GetInstance()._pauseWindow.Show(false);
	}
	
	// Named Perfectly, this sets the "yes" option's button action
	// as well as set the NEW "no" option's button action
	public void SetConfirmationAction(string function)
	{
		// The argument is the name of a method, bound with this window as its target, such as
		// "GotoMainMenu" or "ExitGame". The no button is cleared and set back to DoNOButton, which
		// undoes an earlier SetNoAction.
		foreach(Button bt in _buttonInUI)
		{
			if(bt._buttonname.Contains("yes"))
			{
				bt.SetActionUponClick(function, this);
			}
			else if(bt._buttonname.Contains("no"))
			{
				bt.RemoveActionsOnClick();
				bt.SetActionUponClick("DoNOButton", this);
			}
		}
	}
	
	// Named Perfectly, this sets the "no" option's button action
	public void SetNoAction(string function)
	{
		foreach(Button bt in _buttonInUI)
		{
			if(bt._buttonname.Contains("no"))
			{
				// The button holds one action, so this replaces the no-action set before.
				bt.SetActionUponClick(function, this);
			}
		}
	}
	
	public void GotoMainMenu()
	{
        var _lastCinematicPlayed = Singleton.GetInstance()._uiManager.GetCinematic();
        // The last cinematic is saved to the active profile's cutscene queue unless it is empty or
        // is the level select.
        if (_lastCinematicPlayed != "LevelSelect" && _lastCinematicPlayed != string.Empty)
        {
            ProfileManager.GetInstance().GetActiveProfile().SaveCutsceneQueue(_lastCinematicPlayed);
        }

		_movement.StartLeave();
		
		if (_blackOverlay.GetVisibility())
			_blackOverlay.Hide();
		
		// The Transition added to the root carries out the scene change to "mainmenu".
		Transition transition		= _backgroundGroup.AddComponent<Transition>();
		transition.Initialize(false, "mainmenu");
	}
	
	public void GotoMap()
	{
		string levelName				= Singleton.GetInstance()._uiManager.GetCinematic();
		
		// An empty cinematic name, or one containing "levelselect" in any case, targets
		// "LevelSelect" and clears _fromInterior. Any other cinematic name is used unchanged as
		// the target scene.
		if(levelName == string.Empty || levelName.ToLower().Contains("levelselect"))
		{
			levelName					= "LevelSelect";
		
			Singleton.GetInstance()._fromInterior = false;
		}
		
		_movement.StartLeave();
		
		if (_blackOverlay.GetVisibility())
			_blackOverlay.Hide();
		
		Transition transition = _backgroundGroup.AddComponent<Transition>();
		transition.Initialize(false, levelName);
	}
	
	public void ExitGame()
	{
		Debug.Log("Exiting Grave Mania: Undead Fever");
		
		// The survey is ended and _handleAppQuit is cleared before Application.Quit is called.
		Singleton.GetInstance().EndSurvey();
		Singleton.GetInstance()._handleAppQuit = false;
		
		Application.Quit();
	}
	
	public void UseRelaxed()
	{
		// SetRelaxedMode has already started the leave movement, and Hide then switches the window
		// off immediately. The profile window opens only when there is more than one player.
		SetRelaxedMode(true);
        Hide();

        if (ProfileManager.GetInstance().GetAllPlayers().Count > 1)
            Singleton.GetInstance()._profileWindow.Show(false);
	}
	
	public void UseNormalMode()
	{
		SetRelaxedMode(false);
		SetVisibility(false, false);
		
        if (ProfileManager.GetInstance().GetAllPlayers().Count > 1)
            Singleton.GetInstance()._profileWindow.Show(false);
	}
	
	public void SetRelaxedMode(bool val)
	{
		// The mode is stored on the singleton and on the active profile and then saved, so the
		// choice persists.
		Singleton.GetInstance()._relaxedMode							= val;
		ProfileManager.GetInstance().GetActiveProfile()._relaxMode		= val;
		ProfileManager.GetInstance().SaveData();
		
		SetVisibility(false, false);
	}
	
	public void ResetScene()
	{
		_movement.StartLeave();
		
		if (_blackOverlay.GetVisibility())
			_blackOverlay.Hide();
		
		// The RECAP layer is swapped for a UI layer that handles only hits. The tutorial level is
		// copied into _repeatTutorial, and the transition reloads the scene that is currently
		// loaded.
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.RECAP);
		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.UI, 
			this, LayerControl.PROCESS_THIS_LAYER_IF_HIT);
		
		Singleton.GetInstance()._repeatTutorial 				= Singleton.GetInstance()._tutorialLevel;
		
		Transition transition		= _backgroundGroup.AddComponent<Transition>();
		transition.Initialize(false, Application.loadedLevelName);
	}
	
	public bool IsVisible()
	{
		return _visible;
	}
	
	/// <summary>
	/// Releases the texts, the button callbacks and the overlay. Destroying the root also removes
	/// its child objects and the WindowMovement attached to it.
	/// </summary>
	public void Destroy()
	{
		if (_title != null)
			_title.DestroyText();
		_title					= null;
		
		if (_body != null)
			_body.DestroyText();
		_body					= null;
		
		foreach (Button button in _buttonInUI)
		{
			if (button != null)
				button.DestroyCallbacks();
		}
		
		if (_blackOverlay != null)
			_blackOverlay.DestroyOverlay();
		
		Object.Destroy(_backgroundGroup);
	}
}
