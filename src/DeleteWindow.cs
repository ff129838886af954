using UnityEngine;

using System.Xml;
using System.Collections.Generic;
using System;

/// <summary>
/// Delete window.
/// </summary>
public class DeleteWindow : InputHandler
{
	/// <summary>
	/// The _background group.
	/// </summary>
	private GameObject	_backgroundGroup = new GameObject();
	/// <summary>
	/// The button in UI.
	/// </summary>
	private List <Button>	_buttonInUI = new List<Button>();
	/// <summary>
	/// The name text.
	/// </summary>
	private Text	_nameText;
	/// <summary>
	/// The _player name.
	/// </summary>
	private string	_playerName;
	/// <summary>
	/// The window movement.
	/// </summary>
	private WindowMovement _movement;
	/// <summary>
	/// The _layer number.
	/// </summary>
	public float	_layerNumber = 100.0f;

	public DeleteWindow()
	{
	}

	/// <summary>
	/// Initialize the specified name.
	/// </summary>
	/// <param name='name'>Name.</param>
	public void Initialize(string name)
	{
		// Every piece built below is parented under this group, so SetVisibility can show or hide
		// the whole window with one call.
		_backgroundGroup.name = "DeleteProfileWindow";
		
		//	Setup window movement script which handles the animation of the window.
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		// Start is called by hand so the movement script is ready before sprites, buttons and
		// texts are registered with it below.
		_movement.Start();
		// HideWindow runs only once the leave animation ends, so input is released after the
		// window has moved off screen, not when Hide is called.
		_movement.SetCallbackOnLeave("HideWindow",this, null);
		List<XmlNode> nodeList = XMLParser.ParseXMLByElementName("Images/LevelDetails/ProfileWindow/delete", "Canvas", "Rectangle");
		// Each element created below bumps the layer by 0.01, so later nodes in the XML file are
		// stacked in front of earlier ones.
		_layerNumber = ConsVariable.UIPauseWindow + 30.0f;
		foreach(XmlNode node in nodeList)
		{
			XMLNodeDetails nodeDetails = XMLParser.GetNodeDetails(node);
			// A node becomes a button, or else a text, or else a sprite, and never more than one
			// of these.
			if(CreateButton(nodeDetails))
				continue;
			else if(CreateText(nodeDetails))
				continue;
			Sprite2D sprite = CreateSprite(nodeDetails);
			sprite.GetGameObject().transform.parent = _backgroundGroup.transform;
			_movement.AddSprite2DToWindow(sprite);
		}
	}
	
	/// <summary>
	/// Creates the button.
	/// </summary>
	/// <param name='det'>Det.</param>
	private bool CreateButton(XMLNodeDetails det)
	{
		// Only names holding "button" and at least one underscore become buttons; the part after
		// the first underscore is the label and GameObject suffix, so "button_yes" gives
		// "button-yes".
		if(det._name.Contains("button") == false)
			return false;

		string[] split = det._name.Split(new Char[] {'_'});
		if(split.Length < 2)
			return false;
		
		_layerNumber += 0.01f;
		GameObject buttonGameObject = new GameObject();
		buttonGameObject.name = "button-"+split[1];
		// Buttons sit one layer above the current running depth so they draw over the background
		// sprites.
		Button button = new Button(det._name, split[1], new Vector2(det._x, det._y), new Vector2(det._width, det._height), _layerNumber+1, buttonGameObject,"FontChizz38");
		SetCallBackForButton(button, det._name);
		buttonGameObject.transform.parent = _backgroundGroup.transform;
		_buttonInUI.Add(button);
		
		_movement.AddButtonToWindow(button);
		return true;
	}

	/// <summary>
	/// Creates the text.
	/// </summary>
	/// <returns><c>true</c>, if text was created, <c>false</c> otherwise.</returns>
	/// <param name='det'>Det.</param>
	private bool CreateText(XMLNodeDetails det)
	{
		// The title node takes its string key from the part after the first underscore; every
		// other text shows the "profile" string, and the one whose name holds "name" is later
		// overwritten with the profile name.
		if(det._name.Contains("text_") == false)
			return false;
		
		string[] split = det._name.Split(new Char[] {'_'});
		if(split.Length < 2)
			return false;

		Text txt = new Text();

		string text = Singleton.GetInstance()._stringManager.GetStringFromTable("profile");
		if(det._name.Contains("deletetitle") == true)
		{
			text = Singleton.GetInstance()._stringManager.GetStringFromTable(split[1]);
			txt.TextWithOutline( text, _backgroundGroup , "FontChizz34", TextWrapMode.NONE, 100, 1.0f);
		}
		else
		{
			txt.TextWithOutline( text, _backgroundGroup , "FontChizz28", TextWrapMode.NONE, 100, 1.0f);
			if(det._name.Contains("name") == true)
				_nameText = txt;
		}
		// The XML uses a top-left origin, so the centre is found and y is flipped; a box at y 100
		// with height 40 on a 768-high screen gives 768 - 120 = 648.
		txt.SetPosition(det._x + det._width/2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height/2),_layerNumber+1);
		
		txt._width = det._width;
		txt._height = det._height;
		_layerNumber += 0.01f;
		
		_movement.AddTextToWindow(txt);
		return true;
	}

	/// <summary>
	/// Creates the sprite.
	/// </summary>
	/// <returns>The sprite.</returns>
	/// <param name='det'>Det.</param>
	private Sprite2D CreateSprite(XMLNodeDetails det)
	{
		Sprite2D sprite = null;
		if(det == null)
			return sprite;
		string path = @"Images/LevelDetails/ProfileWindow/";
		string filename = det._filename;
		
		sprite = new Sprite2D();
		sprite.InitSprite(det._name, path + filename);
		sprite.SetPosition(det._x, det._y, det._width, det._height, false);
		sprite.SetZPosition(_layerNumber + 0.1f);
		_layerNumber += 0.01f;
		return sprite;
	}

	/// <summary>
	/// Sets the call back for button.
	/// </summary>
	/// <param name='button'>Button.</param>
	/// <param name='name'>Name.</param>
	public void SetCallBackForButton(Button button, string name)
	{
		// "yes" is tested first; the "no" branch only applies to names that do not hold "yes".
		if(name.Contains("yes"))
		{
			button.SetActionUponClick("ClickedYes", this);
		}
		else if(name.Contains("no"))
		{
			button.SetActionUponClick("ClickedNo", this);
			button.SetSound("cancelbutton");

		}
	}
	
	/// <summary>
	/// Raises the clicked yes event.
	/// </summary>
	public void ClickedYes()
	{
		// If removing the profile returns true, profile selection is shown again; on false the
		// player is asked to type a new name instead.
		if(ProfileManager.GetInstance().RemoveProfile(_playerName))
		{
			Singleton.GetInstance()._profileWindow.Show(false);
		}
		else
		{
			Singleton.GetInstance()._profileWindow.ShowCreateWindow(Singleton.GetInstance()._stringManager.GetStringFromTable("typename"));
		}
		// Hide only starts the leave animation; visibility and the input layer change later in
		// HideWindow.
		Hide();
	}

	/// <summary>
	/// Raises the clicked no event.
	/// </summary>
	public void ClickedNo()
	{
		Hide();
		// The profile window is shown at once while this window is still animating out.
		Singleton.GetInstance()._profileWindow.Show(false);
	}
	
	/// <summary>
	/// Sets the visibility.
	/// </summary>
	/// <param name='show'>If set to <c>true</c> show.</param>
	public void SetVisibility(bool show)
	{
		// The input layer is pushed only while the window is shown, so other handlers receive
		// nothing until it is hidden and the layer is popped.
		_backgroundGroup.SetActiveRecursively(show);
		
		if(show )
		{
			Singleton.GetInstance()._inputManager.PushLayer (eInputLayers.PROFILEDELETE, this, LayerControl.PROCESS_THIS_LAYER_ONLY);
		}
		else 
		{
			Singleton.GetInstance()._inputManager.PopLayer (eInputLayers.PROFILEDELETE);
		}
	}

	/// <summary>
	/// Show the specified name.
	/// </summary>
	/// <param name='name'>Name.</param>
	public void Show(string name = "")
	{
		// Initialize must run first, or _movement and _nameText are null here.
		_movement.StartEntry();
		SetVisibility(true);
		_nameText.SetText(name);
		// The stored name is the one ClickedYes later passes to RemoveProfile.
		_playerName = name;
		
		Singleton.GetInstance()._soundManagerGameobject.PlaySFX("windowopen", false);
	}

	/// <summary>
	/// Hide this instance.
	/// </summary>
	public void Hide()
	{
		_movement.StartLeave();
	}

	#region Callbacks
	public void HideWindow()
	{
		SetVisibility(false);
	}
	#endregion

	#region InputHandler
	/// <summary>
	/// Raises the mouse down event.
	/// </summary>
	/// <param name='x'>The x coordinate.</param>
	/// <param name='y'>The y coordinate.</param>
	public bool MouseDown(float x, float y)
	{
		bool processed = false;
		// Only the first button that takes the press counts; later buttons do not see it.
		foreach(Button button in _buttonInUI)
		{
			processed = button.MouseDown(x, y);
			if (processed == true)
				break;
		}

		return processed;
	}
	
	/// <summary>
	/// Raises the mouse move event.
	/// </summary>
	/// <param name='x'>The x coordinate.</param>
	/// <param name='y'>The y coordinate.</param>
	public void MouseMove(float x, float y)
	{
		// Hover changes are ignored while the window is still sliding in or out.
		if(_movement.AllowInput() == false)
			return;
		
		foreach(Button button in _buttonInUI)
		{
			button.MouseMove(x, y);
		}
	}

	/// <summary>
	/// Raises the mouse up event.
	/// </summary>
	/// <param name='x'>The x coordinate.</param>
	/// <param name='y'>The y coordinate.</param>
	public bool MouseUp(float x, float y)
	{
		bool processed = false;
		foreach(Button button in _buttonInUI)
		{
			processed = button.MouseUp(x, y);
			if (processed == true)
				break;
		}
		return processed;
	}
	#endregion
}
