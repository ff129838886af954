/*
 * Runs the relaxed-or-normal mode dialog as a MonoBehaviour built from the
 * OptionsWindow/relaxoptions XML layout. Init sorts each layout node into text, a check button, a
 * button or a popup sprite, and registers each with WindowMovement for animation. The two check
 * buttons act as a radio pair, kept in step by CheckedRelaxed and CheckedNormal. OK writes the
 * choice into the active profile and the Singleton, then calls back the caller through reflection
 * after the leave animation. Cancel resets to normal and hides the window without calling back.
 * Init must run before Show, and SetCallbackOnLeave must run before OK for the caller to be
 * notified.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;

public class RelaxedWindow : MonoBehaviour, InputHandler
{
	GameObject _backgroundGroup;
	Button _normalButton;
	Button _relaxButton;
	CheckButton _checkButtonRelaxed;
	CheckButton _checkButtonNormal;

	bool _visible;
	WindowMovement _movement;
	/// <summary>
	/// Reset to the same value in Init; each element takes the current value and raises it, mostly
	/// by 0.1, so later layout nodes sit at higher depth.
	/// </summary>
	float _layerNumber = ConsVariable.UIPauseWindow + 110;

	List<Button> _buttonInUI = new List<Button>();

	/// <summary>
	/// Name of a public method on _parent, called after an OK leave, together with _parameters.
	/// </summary>
	string _callbackFunction = string.Empty;
	object _parent;
	object[] _parameters;
	bool _hasCallback;

	public RelaxedWindow()
	{
		
	}
	
	void Start ()
	{
		
	}

	public void Init()
	{
		// The window uses its own GameObject as root, so destroying that root also removes this
		// component.
		_backgroundGroup = this.gameObject;
		_backgroundGroup.name = "RelaxedOptionsWindow";
		_layerNumber = ConsVariable.UIPauseWindow + 110;
		
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		_visible = false;

		List<XmlNode> nodes;
		nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/OptionsWindow/relaxoptions", "Canvas", "Rectangle");
		
		foreach (XmlNode node in nodes)
		{
			
			XMLNodeDetails det = XMLParser.GetNodeDetails(node);
			
			// The order of tests decides the type: a name holding "text_" is always text, even if
			// it also holds "checkbtn" or "button_"; nodes matching none of the four are skipped.
			if (CreateText(det) == true)
			{
				
			}
			else if (CreateCheckButton (det) == true)
			{
				// do nothing
			}
			else if (CreateButton(det) == true)
			{
				// do nothing.
			}
			else if (det._name.Contains("popup"))
			{
				// create popup sprite.
				Sprite2D newSprite = CreateSprite(det);
				newSprite.GetGameObject().transform.parent = _backgroundGroup.transform;
				_movement.AddSprite2DToWindow(newSprite);
			}

		}

	}

	public void Show()
	{
		_movement.StartEntry();
		_backgroundGroup.SetActiveRecursively(true);
		_visible = true;

		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.RELAXEDOPTIONS, this, LayerControl.PROCESS_THIS_LAYER_ONLY);
		// Each time the window opens, the choice is reset to normal, whatever was picked the
		// previous time.
		CheckedNormal();
		Singleton.GetInstance().ShowBlackLayer(100);
	}

	Sprite2D CreateSprite(XMLNodeDetails det)
	{

		Sprite2D spr = null;
		if (det == null)
			return spr;

		string directory_path = "Images/LevelDetails/OptionsWindow/";
		
		spr = new Sprite2D();
		spr.InitSprite(det._name, directory_path + det._filename);
		spr.SetPosition(det._x,
		                det._y,
		                det._width, det._height,false);
		
		spr.SetZPosition(_layerNumber + 0.1f);
		_layerNumber ++;
		
		return spr;

	}

	//
	// create a text.
	//
	bool CreateText(XMLNodeDetails det)
	{
		if (!det._name.Contains("text_"))
			return false;
		
		string[] buttonName;
		buttonName  = det._name.Split('_');
		if (buttonName.Length < 2)
			return false;
		
		// The second segment of the name is the string-table key, so "text_choosemode" displays
		// the entry for "choosemode".
		string buttonText = Singleton.GetInstance()._stringManager.GetStringFromTable(buttonName[1]);
		
		Text newText = new Text();	// title & Body

		// The style is picked by substring: "choosemode" is a 34-size heading, "desc" is wrapped
		// white text 180 wide, and anything else is orange with a dark brown outline.
		if (det._name.Contains("choosemode"))
		{
			newText.TextWithOutline(buttonText, _backgroundGroup, "FontChizz34",
			                        TextWrapMode.NONE,
			                        100, 1.0f);
		}
		else if (det._name.Contains("desc"))
		{
			newText.NormalText(buttonText, _backgroundGroup, "FontChizz18",
			                   TextWrapMode.NEWLINE, 180);
			newText.SetColor(Color.white);
			newText.SetTextWithResize(buttonText);
		}
		else
		{
			newText.TextWithOutline(buttonText, _backgroundGroup, "FontChizz28",
			                        TextWrapMode.NONE,
			                        100, 1.0f);
			newText.SetColor(ConsVariable.orange, ConsVariable.darkbrown);
		}
		
		// do their position.
		newText.SetPosition(
			(float)(det._x + det._width / 2),
			(float)(ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2)),
			_layerNumber);

		newText._width = det._width;
		newText._height = det._height;

		_layerNumber += 0.1f;

		_movement.AddTextToWindow(newText);

		return true;
	}


	bool CreateCheckButton(XMLNodeDetails det)
	{

		if (det._name.Contains("checkbtn") == false)
			return false;
		
		string[] buttonName;
		buttonName  = det._name.Split('_');
		if (buttonName.Length < 2)
			return false;
		GameObject checkButton_group = new GameObject();
		checkButton_group.name = "checkbutton-" + buttonName [1];
		
		// A name holding "relaxed" makes the relaxed box, which starts unchecked; any other
		// checkbtn name makes the normal box, which starts checked.
		if (det._name.Contains("relaxed"))
		{
			_checkButtonRelaxed = new CheckButton(det._name, new Vector2((float)det._x, (float)det._y),
			                                      new Vector2((float)det._width, (float)det._height), _layerNumber, checkButton_group);
			_checkButtonRelaxed.SetActionUponClick("CheckedRelaxed",this, null);
			_checkButtonRelaxed.SetValue (false);
			
			_movement.AddCheckButtonToWindow(_checkButtonRelaxed);
		}
		else
		{
			_checkButtonNormal = new CheckButton(det._name, new Vector2((float)det._x, (float)det._y),
			                                     new Vector2((float)det._width, (float)det._height), _layerNumber, checkButton_group);
			_checkButtonNormal.SetActionUponClick("CheckedNormal",this, null);
			_checkButtonNormal.SetValue (true);
			_movement.AddCheckButtonToWindow(_checkButtonNormal);
		}
		
		checkButton_group.transform.parent = _backgroundGroup.transform;
		_layerNumber += 0.1f;

		return true;
	}


	public void CheckedRelaxed()
	{
		_checkButtonRelaxed.SetValue(true);
		_checkButtonNormal.SetValue(false);
	}

	public void CheckedNormal()
	{
		_checkButtonRelaxed.SetValue(false);
		_checkButtonNormal.SetValue(true);
	}


	bool CreateButton(XMLNodeDetails det)
	{
		if (!det._name.Contains("button_"))
			return false;
		
		string[] buttonName;
		buttonName  = det._name.Split('_');
		if (buttonName.Length < 2)
			return false;

		GameObject buttonGroup = new GameObject();
		buttonGroup.name = "button-" + buttonName [1];
		
		Button newButton = new Button(det._name, buttonName[1], 
		                              new Vector2((float)det._x, (float)det._y),
		                              new Vector2((float)det._width, (float)det._height),
		                              _layerNumber,
		                              buttonGroup, "FontChizz38");

		_layerNumber += 0.1f;
		_buttonInUI.Add(newButton);

		SetCallBackForButton(newButton);
		buttonGroup.transform.parent = _backgroundGroup.transform;
		_movement.AddButtonToWindow(newButton);

		return true;
	}

	public void SetCallBackForButton(Button button)
	{
		// The tests are case-sensitive and run in order, so "OK" and "CANCEL" must be upper case,
		// while "normal" and "relax" must be lower case; the last two let a labelled button set
		// the check boxes too.
		if (button._buttonname.Contains("OK"))
		{
			button.SetActionUponClick("ClickedOK", this);
		}
		else if (button._buttonname.Contains("CANCEL"))
		{
			button.SetActionUponClick("ClickedCancel", this);
			button.SetSound("cancelbutton");
		}
		else if (button._buttonname.Contains("normal"))
		{
			_normalButton = button;
			_normalButton.SetActionUponClick("CheckedNormal", this);
		}
		else if (button._buttonname.Contains("relax"))
		{
			_relaxButton = button;
			_relaxButton.SetActionUponClick("CheckedRelaxed", this);
		}

	}

	public void ClickedOK()
	{
		// The choice is stored only when a profile is active; it then marks the profile as no
		// longer new, which Cancel sets back.
		if (ProfileManager.GetInstance().GetActiveProfile() != null)
		{
			ProfileManager.GetInstance().GetActiveProfile()._relaxMode = _checkButtonRelaxed.GetValue();
			Singleton.GetInstance()._relaxedMode = _checkButtonRelaxed.GetValue();
			ProfileManager.GetInstance().GetActiveProfile()._newProfile = false;
		}
		
		// After OK the leave animation ends in HideWindow, which also runs the caller's callback.
		_movement.SetCallbackOnLeave("HideWindow", this, null);
		_movement.StartLeave();
	}

	public void ClickedCancel()
	{
		ProfileManager.GetInstance().GetActiveProfile()._relaxMode = false;
		Singleton.GetInstance()._relaxedMode = false;
		// also set back to normal
		CheckedNormal();

		ProfileManager.GetInstance().GetActiveProfile()._newProfile = true;
		// After Cancel the leave animation ends in SimpleHide, which skips the caller's callback.
		_movement.SetCallbackOnLeave("SimpleHide", this, null);
		_movement.StartLeave();
	}


	// called from the movement object when needed
	public void HideWindow()
	{
		_backgroundGroup.SetActiveRecursively(false);
		_visible = false;

		// Unlike SimpleHide, this leaves the black layer shown.
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.RELAXEDOPTIONS);
		
		InvokeCallback();
	}

	public void SimpleHide()
	{
		_backgroundGroup.SetActiveRecursively(false);
		_visible = false;
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.RELAXEDOPTIONS);
		Singleton.GetInstance().HideBlackLayer();
	}

	void Update ()
	{
		
	}

	public bool MouseDown(float x, float y)
	{
		bool isdown = false;
		// disable the inputs while the window is leaving or entering
		if (_movement.AllowInput() == false)
			return isdown;
		
		foreach (Button but in _buttonInUI)
		{
			// The button search stops at the first button that handles the press, but both check
			// buttons always get the event, and only the buttons' result is returned.
			isdown = but.MouseDown(x, y);
			if (isdown == true)
				break;
		}

		_checkButtonRelaxed.MouseDown(x,y);
		_checkButtonNormal.MouseDown(x,y);
		
		return isdown;
	}
	
	public void MouseMove(float x, float y)
	{
		// disable the inputs while the window is leaving or entering
		if (_movement.AllowInput() == false)
			return ;
		
		foreach (Button but in _buttonInUI)
		{
			but.MouseMove(x,y);
		}
		_checkButtonRelaxed.MouseMove(x,y);
		_checkButtonNormal.MouseMove(x,y);
	}
	
	public bool MouseUp(float x, float y)
	{
		bool isup = false;
		// disable the inputs while the window is leaving or entering
		if (_movement.AllowInput() == false)
			return isup;
		
		
		foreach (Button but in _buttonInUI)
		{
			isup = but.MouseUp(x,y);
			if (isup == true)
				break;
		}
		
		_checkButtonRelaxed.MouseUp(x,y);
		_checkButtonNormal.MouseUp(x,y);
		
		return isup;
	}
	

	public bool GetVisible()
	{
		return _visible;
	}

	
	public void SetCallbackOnLeave(string cback, object parent, object[] param = null)
	{
		_callbackFunction = cback;
		_parent = parent;
		_parameters = param;
		// The flag is never cleared, so the same callback runs again on each later OK until it is
		// replaced.
		_hasCallback = true;
	}
	
	
	public void InvokeCallback()
	{
		if (!_hasCallback || _parent == null)
		{
			return;
		}
		
		// GetMethod with only a name finds public methods; _parameters must match that method's
		// parameter list, or Invoke throws.
		MethodInfo method = _parent.GetType().GetMethod(_callbackFunction);
		
		if (method != null)
			method.Invoke(_parent, _parameters);
		else {
			Debug.LogError ("ERROR: NULL METHOD IN CALLBACK");
		}
	}

	public void Destroy()
	{
		// Button callbacks are released before the list is cleared and the movement and root
		// object are destroyed.
		foreach (Button button in _buttonInUI)
		{
			if (button != null)
				button.DestroyCallbacks();
		}
		_buttonInUI.Clear();

		_movement.DestroyMovement();

		GameObject.Destroy(_backgroundGroup);

	}
}
