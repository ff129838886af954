/*
 * Builds a tutorial window from an XML layout under its own GameObject and turns each layout node
 * into a button, a text or a plain sprite, all registered with a WindowMovement. Show starts the
 * entry movement and pushes the TUTORIAL input layer. Hide starts the leave movement, after which
 * WindowMovement calls HideWindow to deactivate the group and pop the layer. Initialize must run
 * before Show or Hide, since it creates _movement. The back button hides the window and shows the
 * pause window; the left and right buttons only log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class TutorialWindow : InputHandler
{
    private WindowMovement _movement;
    /// <summary>
    /// Created when the window object is constructed; Initialize names it and attaches the movement
    /// to it.
    /// </summary>
    private GameObject _backgroundGroup = new GameObject();

    private List<Button> _buttonInUI = new List<Button>();
	public float _layerNumber = 100;
	
	public TutorialWindow()
	{
		
	}
    public void Initialize()
    {
        _backgroundGroup.name = "TutorialWindow";
        _movement = _backgroundGroup.AddComponent<WindowMovement>();
        _movement.Start();
		
		_movement.SetCallbackOnLeave("HideWindow", this);

        List<XmlNode> nodeContainingSprite = XMLParser.ParseXMLByElementName("Images/LevelDetails/TutorialWindow/tutorial", "Canvas", "Rectangle");
		
		// Z values start 30 above the confirmation window's layer and rise by 0.01 per element,
		// keeping the whole window in a narrow band.
		_layerNumber = ConsVariable.UIConfirmationWindow + 30;
        foreach (XmlNode node in nodeContainingSprite)
        {
            XMLNodeDetails det = XMLParser.GetNodeDetails(node);
            // Buttons are checked first, then texts. Text nodes whose name contains "image" are
            // taken by CreateText without creating anything, so they never become sprites.
            if (CreateButton(det))
            {
                continue;
            }
            if (CreateText(det))
            {
                continue;
            }
            Sprite2D spr = CreateSprite(det);
            spr.GetGameObject().transform.parent = _backgroundGroup.transform;
            _movement.AddSprite2DToWindow(spr);
        }
    }
    private bool CreateButton(XMLNodeDetails det)
    {
        if (!det._name.Contains("button"))
        {
            return false;
        }
        string[] str = det._name.Split(new char[] { '_' });
        if (str.Length < 2)
        {
            return false;
        }
		_layerNumber+=0.01f;
        GameObject buttonGroup = new GameObject();
        buttonGroup.name = "button-" + str[1];
		Button button = new Button(det._name, str[1], new Vector2((float)det._x, (float)det._y), new Vector2((float)det._width, (float)det._height), _layerNumber+1, buttonGroup,"FontChizz38");
        SetCallBackForButton(button, det._name);
        buttonGroup.transform.parent = _backgroundGroup.transform;


        _buttonInUI.Add(button);
        _movement.AddButtonToWindow(button);
        return true;
    }
    /// <summary>
    /// Creates text showing "---" at the rectangle's center with y flipped, and keeps the
    /// rectangle's size. Only tutorialtitle nodes get a string-table entry, in white; other texts
    /// stay black with the placeholder.
    /// </summary>
    private bool CreateText(XMLNodeDetails det)
    {
        if (!det._name.Contains("text_"))
        {
            return false;
        }
        if (det._name.Contains("image"))
        {
            return true;
        }
        string[] str = det._name.Split(new char[] { '_' });
        if (str.Length < 2)
        {
            return false;
        }
        Text txt = new Text();
        string textname = "---";
        txt.NormalText(textname, _backgroundGroup, "FontChizz28" , TextWrapMode.NONE, 100);
		
		txt.SetPosition((float)(det._x + det._width / 2), (float)(ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2)), _layerNumber+1);
		txt._width = det._width;
		txt._height = det._height;
		_layerNumber +=0.01f;
        if (det._name.Contains("tutorialtitle"))
        {
            textname = Singleton.GetInstance()._stringManager.GetStringFromTable(str[1]);
            txt.SetText(textname, Color.white);
        }
        else
        {
            txt.SetColor(Color.black);
        }

        _movement.AddTextToWindow(txt);
        return true;
    }
    /// <summary>
    /// Loads the node's image from the tutorial folder, sized to its rectangle, one tenth of a
    /// layer above the current counter.
    /// </summary>
    private Sprite2D CreateSprite(XMLNodeDetails det)
    {
        Sprite2D spr = null;
        if (det == null)
        {
            return spr;
        }
        string location = "Images/LevelDetails/TutorialWindow/";
        string name = det._filename;
		Debug.Log(""+location+name);
        spr = new Sprite2D();
        spr.InitSprite(det._name, location + name);
        spr.SetPosition((float)det._x, (float)det._y, (float)det._width, (float)det._height, false);
		spr.SetZPosition(_layerNumber+0.1f);
		_layerNumber +=0.01f;
       
        return spr;
    }
    /// <summary>
    /// Checks run in order left, right, BACK, and the first match wins, so "button_BACK_left" would
    /// call ClickedLeft.
    /// </summary>
    public void SetCallBackForButton(Button button, string name)
    {
        if (name.Contains("left"))
        {
            button.SetActionUponClick("ClickedLeft", this);
        }
        else if (name.Contains("right"))
        {
            button.SetActionUponClick("ClickedRight", this);
        }
        else if (name.Contains("BACK"))
        {
            button.SetActionUponClick("ClickedBack", this);
            button.SetSound("cancelbutton");
        }
    }
    /// <summary>
    /// Activation is paired with the TUTORIAL input layer, which while pushed is the only layer
    /// processed.
    /// </summary>
    public void SetVisibility(bool show)
    {
        
        _backgroundGroup.SetActiveRecursively(show);
        if (show)
        {
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.TUTORIAL,this,LayerControl.PROCESS_THIS_LAYER_ONLY);
		}
		else
		{
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.TUTORIAL);
		}
    }
	public void Show(string name="")
	{
		
		_movement.StartEntry();
		SetVisibility(true);
	}
	public void Hide()
	{
		
		_movement.StartLeave();
	}
	
	public void HideWindow()
	{
		SetVisibility(false);
	}
	/// <summary>
	/// Presses and releases reach the buttons even while the window moves; only MouseMove checks
	/// AllowInput.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		
		bool isWorking = false;

        foreach (Button but in _buttonInUI)
        {
            isWorking = but.MouseDown(x, y);
            if (isWorking)
            {
                break;
            }
        }
		return isWorking;
	}
	public void MouseMove(float x, float y)
    {
		if(_movement.AllowInput()==false)
			{
				return ;
			}
			
        foreach (Button but in _buttonInUI)
        {
            but.MouseMove(x, y);
        }
    }
    public bool MouseUp(float x, float y)
    {
		bool isWorking= false;

        foreach (Button but in _buttonInUI)
        {
            isWorking = but.MouseUp(x,y);			
			if(isWorking)
			{
				break;
			}

        }
		return isWorking;
    }
	public void ClickedLeft()
	{
		Debug.Log("Clicked Left");
	}
		public void ClickedRight()
	{
		Debug.Log("Clicked Right");
	}
	/// <summary>
	/// Starts the leave movement and reopens the pause window, passing false.
	/// </summary>
	public void ClickedBack()
	{
		Debug.Log("Clicked Back");
		Hide();
		Singleton.GetInstance()._pauseWindow.Show(false);
	}
}
