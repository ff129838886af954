/*
 * Builds a modal message box from the ConfirmationWindow/prompt XML layout and shows or hides it
 * on request. Initialize turns each layout node into a button, a sprite or a title/body text and
 * registers each with a WindowMovement component for its entry and leave animation. SetString or
 * SetStringCustom fills in the text from the string table, then opens the window. While the window
 * is open it holds the EXIT input layer alone. Pressing OK closes it, shows the pause window again
 * if opening hid it, and can reopen the create window when _repeatName is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class PromptWindow : InputHandler
{
	bool _visible;

	/// <summary>
	/// Root object that every sprite, text and button group is parented to, so activating or
	/// destroying it covers the whole window.
	/// </summary>
	GameObject _backgroundGroup = new GameObject();
	Text _title;
	// all of the text images
	Text _body;
	// body and title together create our window.
	Button _okButton;
	/// <summary>
	/// Set when SetString hid a showing pause window, so DoYESButton knows to show it again.
	/// </summary>
	bool _showPause;
	/// <summary>
	/// Set by callers before showing; DoYESButton shows the create window once and then clears it.
	/// </summary>
	public bool _repeatName;

	/// <summary>
	/// Z value handed to each new element and then raised, so every element gets a distinct,
	/// increasing depth in layout order.
	/// </summary>
	public float _layerNumber = 100f;
	List<Button> _buttonInUI = new List<Button>();	// our buttons
	WindowMovement _movement;

	/// <summary>
	/// Holds only the most recently created button's group; SetString relabels _okButton inside
	/// this group.
	/// </summary>
	GameObject _buttonGroup;

	public PromptWindow()
	{
		
	}

	public void Initialize()
	{
		_backgroundGroup.name = "PromptWindow";
		_title = null;
		_body = null;
		_okButton = null;

		List<XmlNode> nodes;
		nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/ConfirmationWindow/prompt", "Canvas", "Rectangle");
		// The base depth is reset here, so elements are layered from the pause window's value plus
		// 125 whatever the field started at.
		_layerNumber = ConsVariable.UIPauseWindow + 125;

		Vector2 offset = new Vector2(0,0);

		GameObject buttonGroup = null;
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		// The leave animation calls Hide by name when it finishes, so SetVisibility(false) only
		// starts the animation and the deactivation happens later.
		_movement.SetCallbackOnLeave("Hide", this, null);

		foreach (XmlNode node in nodes)
		{
			// Each node is tried in order as a button, then as a sprite, and only when no sprite
			// is made is it treated as text.
			XMLNodeDetails det = XMLParser.GetNodeDetails(node);

			// find button.
			if (CreateButton(det) == true)
				continue;

			Sprite2D newSprite = CreateSprite(det, offset);
			if (newSprite == null)
			{
				CreateText(det, offset);
			}
			else
			{
				if (buttonGroup != null)
				{
					buttonGroup.transform.parent = _backgroundGroup.transform;
				}

				newSprite.GetGameObject().transform.parent = _backgroundGroup.transform;
				_movement.AddSprite2DToWindow(newSprite);
			}
		}
		// _visible is still false after construction, so the window starts inactive until
		// SetVisibility(true).
		_backgroundGroup.SetActiveRecursively(_visible);

	}

	public string GetImageDirectory_LevelRecap(string imageName)
	{
		string directory_base = "Images/LevelDetails/ConfirmationWindow/"; // window attach
		// A name with "button" in it loads its image from the shared button folder; all other
		// names load from the confirmation window folder.
		if (imageName.Contains("button"))
			directory_base = "Images/Buttons/";

		return directory_base;
	}

	Sprite2D CreateSprite(XMLNodeDetails det, Vector2 offset)
	{
		Sprite2D spr = null;

		if (det == null)
			return spr;
		// we ignore sprites for text
		if (det._name.Contains("text_"))
			return spr;

		// okay we got our sprite.
		string directory_path = GetImageDirectory_LevelRecap(det._name);

		spr = new Sprite2D();
		spr.InitSprite(det._name, directory_path + det._filename);
		spr.SetPosition(det._x + offset.x,
		                det._y + offset.y,
		                det._width, det._height,false);

		spr.SetZPosition(_layerNumber);
		_layerNumber ++;

		return spr;
	}

	// check here if we create new button!
	bool CreateButton(XMLNodeDetails det)
	{
		// The name must hold an underscore-separated label; for "button_OK" the group becomes
		// "button-OK" and the label "OK".
		if (det._name.Contains("button") == false)
			return false;

		string[] buttonName;
		buttonName  = det._name.Split('_');
		if (buttonName.Length < 2)
			return false;

		_layerNumber ++;
		_buttonGroup = new GameObject();
		_buttonGroup.name = "button-" + buttonName [1];

		// The button sits one step above the depth that was just raised, so with _layerNumber at
		// 225 before the call it lands at 227.
		Button ourbutton = new Button(det._name, buttonName[1], 
		                               new Vector2((float)det._x, (float)det._y),
		                               new Vector2((float)det._width, (float)det._height),
		                               _layerNumber + 1.0f,
		                               _buttonGroup, "FontChizz38");


		SetCallBackForButton(ourbutton, det._name);
		_buttonGroup.transform.parent = _backgroundGroup.transform;

		_buttonInUI.Add(ourbutton);

		_movement.AddButtonToWindow(ourbutton);
		// With several button nodes, only the last one created is the one that SetString relabels.
		_okButton = ourbutton;
		
		return true;
	}

	void CreateText(XMLNodeDetails det, Vector2 offset)
	{

		if (det == null)
			return;

		// if it is special text, we do a custom thing (only two options)
		Text newText = new Text();	// title & Body
		// Only names holding "_title" or "_body" get a style; any other text node is still
		// positioned and registered, but with no font set up.
		if (det._name.Contains("_title") == true)
		{
			newText.TextWithOutline(det._name, _backgroundGroup,"FontChizz34",
			                        TextWrapMode.RESIZE,
			                        det._width - 10, 1.0f);
			_title = newText;
				
		}
		else if (det._name.Contains("_body") == true)
		{
			string fontname = "FontChizz28";
			// A smaller font is used on screens scaled below 1.0, so the wrapped body text still
			// fits the same width.
			if (ConsVariable._ScaleX < 1.0f)
				fontname = "FontChizz22";
			newText.NormalText(det._name, _backgroundGroup, fontname,
			                   TextWrapMode.NEWLINE,
			                        det._width - 20);
			newText.SetColor(ConsVariable.lightyellow);
			_body = newText;
		}

		// do their position.
		newText.SetPosition((offset.x + det._x + det._width / 2),
		                    (ConsVariable.SCREEN_HEIGHT - (offset.y + det._y + det._height / 2)),
		                    _layerNumber);

		_layerNumber ++;

		newText._width = det._width;
		newText._height = det._height;

		_movement.AddTextToWindow(newText);

	}

	// adjusts our window to be in center.
	Vector2 ComputeUIOffset(XMLNodeDetails det, Vector2 offset)
	{
		if (det._name.Contains("window"))
		{
			int h = (ConsVariable.SCREEN_WIDTH - det._width) / 2;
			int v = (ConsVariable.SCREEN_HEIGHT - det._height) / 2;

			return new Vector2(h, v);
		}
		return offset;
	}

	public void SetString(string title, string body, string buttonText = "OK", bool show = true)
	{
		Debug.Log("set String! ");
		// title. body. 
		string titlez =  Singleton.GetInstance()._stringManager.GetStringFromTable(title);
		string bodyz =  Singleton.GetInstance()._stringManager.GetStringFromTable(body);
		string buttonz =  Singleton.GetInstance()._stringManager.GetStringFromTable(buttonText);

		// Initialize must have run and found title, body and button nodes, because these fields
		// are used without a null check.
		_title.SetTextWithResize(titlez);
		_body.SetTextWithResize(bodyz);
		_okButton.SetText(buttonz, _buttonGroup, "FontChizz38");
		
		SetVisibility(show);
		_showPause = false;
		// if pause window is shown. we cannot show it! so we toggle here instead.
		if (Singleton.GetInstance()._pauseWindow != null &&
		    Singleton.GetInstance()._pauseWindow._shown == true)
		{
			Singleton.GetInstance()._pauseWindow.Hide();
			_showPause = true;
		}
	}

	public void SetStringCustom(string title, string body, string custom, string buttonText = "OK", bool show = true)
	{
		Debug.Log("set String! ");
		// title. body. 
		string titlez =  Singleton.GetInstance()._stringManager.GetStringFromTable(title);
		// The custom text is appended after the looked-up body and is not itself looked up in the
		// string table.
		string bodyz =  Singleton.GetInstance()._stringManager.GetStringFromTable(body) + custom;
		string buttonz =  Singleton.GetInstance()._stringManager.GetStringFromTable(buttonText);
		
		_title.SetTextWithResize(titlez);
		_body.SetTextWithResize(bodyz);
		_okButton.SetText(buttonz, _buttonGroup, "FontChizz38");
		
		SetVisibility(show);
		_showPause = false;
		// if pause window is shown. we cannot show it! so we toggle here instead.
		if (Singleton.GetInstance()._pauseWindow != null &&
		    Singleton.GetInstance()._pauseWindow._shown == true)
		{
			Singleton.GetInstance()._pauseWindow.Hide();
			_showPause = true;
		}
	}

	public void SetVisibility(bool show)
	{
		_visible = show;
		// show our stuff
		if (_visible == true)
		{
			Singleton.GetInstance().PlaySFX("windowopen");
			// PROCESS_THIS_LAYER_ONLY is passed with the EXIT layer, and the matching PopLayer
			// runs when the window is hidden.
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.EXIT, this, LayerControl.PROCESS_THIS_LAYER_ONLY);

			_movement.StartEntry();
			// The root is activated after StartEntry, so the entry animation starts from its
			// initial state.
			_backgroundGroup.SetActiveRecursively(_visible);
		}
		else
		{
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.EXIT);
			_movement.StartLeave();
		}
	}

	public void Hide()
	{
		_backgroundGroup.SetActiveRecursively(false);
	}

	public bool MouseDown(float x, float y)
	{
		bool isdown = false;
		// disable the inputs while the window is leaving or entering
		if (_movement.AllowInput() == false)
			return isdown;

		// The search stops at the first button that reports the press as handled, and that result
		// is returned to the input manager.
		foreach (Button but in _buttonInUI)
		{
			isdown = but.MouseDown(x, y);
			if (isdown == true)
				break;
		}

		return isdown;
	}

	public void MouseMove(float x, float y)
	{
		// disable the inputs while the window is leaving or entering
		if (_movement.AllowInput() == false)
			return ;

		// Every button gets the move event, with no early exit, so each can update its own hover
		// state.
		foreach (Button but in _buttonInUI)
		{
			but.MouseMove(x,y);
		}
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

		return isup;
	}


	bool ProcessButton(ref List<Sprite2D> buttonList, Button button, 
	                          ref GameObject buttonGroup, ref string buttonName,
	                          XMLNodeDetails det, Sprite2D spr)
	{
		
		bool retVal = false;
		// if good, we create button here.
		if (det._name.Contains("button") && buttonList == null)
		{
			buttonList = new List<Sprite2D>();
			buttonName = det._name;
			buttonGroup = new GameObject();
			buttonGroup.name = "button-" + det._name;
		}
		
		// we have our button! lets add it in.
		if (buttonList != null && buttonList.Count < 3)
		{
			spr.AddBoundingBoxBasedTexture();
			
			buttonList.Add(spr);
			spr.GetGameObject().transform.parent = buttonGroup.transform;
			retVal = true;
			
			if (buttonList != null && buttonList.Count == 3)
			{
				// create our button here.
				button = new Button(buttonList, 50);
				SetCallBackForButton(button, buttonName);
				button._buttonname = buttonName;
				string [] bname;
				bname = det._name.Split('_');
				string buttonText = "textname";
				if (bname.Length > 1)
					buttonText = bname[1];
				button.SetText(buttonText, buttonGroup, "FontChizz38");
				button.AddInterPolatedScale(buttonGroup);
				_buttonInUI.Add(button);
				
				// reset all variables.
				buttonList = null;
				buttonGroup = null;
				_movement.AddButtonToWindow(button);
			}
		}
		
		return retVal;
		
	}

	//
	// assign button callback.
	//
	public void SetCallBackForButton(Button button, string name)
	{
		// Only the exact name "button_OK" gets a click action; buttons with other names have none
		// until SetConfirmationAction runs.
		if (name == "button_OK")
		{
			button.SetActionUponClick("DoYESButton", this);
		}

	}

	public void DoYESButton()
	{
		// turn offf
		SetVisibility(false);
		// The pause window is restored only if SetString hid it for this prompt.
		if (_showPause)
		{
			Singleton.GetInstance()._pauseWindow.Show(false);
		}

		if (_repeatName && Singleton.GetInstance()._createWindow != null)
		{
			Singleton.GetInstance()._createWindow.Show (string.Empty);
		}
		_repeatName = false;
	}

	public void SetConfirmationAction(string function)
	{
		foreach (Button button in _buttonInUI)
		{
			// Case-insensitive, so "button_OK" matches "ok" and gets the new action.
			if (button._buttonname.ToLower().Contains("ok") == true)
			{
				// The action is a method name looked up on this window, so it must name a method
				// of PromptWindow.
				button.SetActionUponClick(function, this);
			}
		}
	}
	
	public void DestroyWindow()
	{
		GameObject.Destroy(_backgroundGroup);
	}
}
