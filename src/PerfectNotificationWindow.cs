/*
 * Builds a modal notification window from an XML layout, fills its title and body from the string
 * table, and moves it in and out through a WindowMovement component. Initialize must run first: it
 * sorts the layout rectangles into zombie placement areas, buttons, texts and plain sprites, and
 * then hides the window. ShowPerfectNotification pauses the game, pushes an exclusive input layer
 * and starts the entry animation. The CONTINUE button starts the leave animation, and the leave
 * callback then hides the window, pops the layer and resumes the game. The layer number grows as
 * each element is created, so every element gets its own z value.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;


public class PerfectNotificationWindow : InputHandler {

	#region VARIABLES
	
	GameObject  _backgroundGroup;
	public float _layerNumber = 100f;
	List<Button> _buttonInUI = new List<Button>();

	Text _body;
	Text _title;
    WindowMovement _movement;
    /// <summary>
    /// Placement areas taken from layout rectangles whose name contains "zombie"; no sprite is made
    /// for them, and ShowPerfectNotification centres its image in the first one.
    /// </summary>
    List<Rect> _zombieRects   = new List<Rect>();
    /// <summary>
    /// Set once the notification content has been built and cleared only by Initialize, so a second
    /// ShowPerfectNotification call does nothing.
    /// </summary>
    bool _containsInfo;

	#endregion

    #region INITIALIZE

    public void Initialize() {
        		
		_backgroundGroup = new GameObject();
		_backgroundGroup.name ="PerfectNotificationWindow";
		_layerNumber = ConsVariable.UILayerNumer + 30;

        _movement = _backgroundGroup.AddComponent<WindowMovement>();
        _movement.Start();
        // HideWithBlackLayer runs as the leave callback, so DoCONTINUEButton only has to start the
        // leave animation.
        _movement.SetCallbackOnLeave("HideWithBlackLayer",this,null);
		
		List<XmlNode> allNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/ZombieIntroWindow/ZombieIntro","Canvas","Rectangle");
		foreach (XmlNode node in allNodes)
		{
			XMLNodeDetails det = XMLParser.GetNodeDetails(node);
			
			if (det._name.Contains("zombie")) {
                _zombieRects.Add(new Rect(det._x, det._y, det._width, det._height));
			} else if (!CreateButton(det) && !CreateText(det)) {

				Sprite2D spriteComp = new Sprite2D();
				spriteComp.InitSprite(det._name,"Images/LevelDetails/ZombieIntroWindow/" + det._filename);
				spriteComp.SetPosition(det._x, det._y, det._width,det._height,false);
				spriteComp.SetZPosition(_layerNumber);
				spriteComp.SetParentTransform(_backgroundGroup);
				_layerNumber += 0.001f;
                _movement.AddSprite2DToWindow(spriteComp);
			}
		}
        // Hide also pops the ZOMBIEINFO input layer and calls GlobalResume, so the window starts
        // inactive.
        Hide();
        _containsInfo = false;
    }

    public void ShowPerfectNotification() {
        if (_containsInfo) {
            return;
        }

        _title.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("perfect_notify_title"));
        _body.SetTextWithResize(Singleton.GetInstance()._stringManager.GetStringFromTable("perfect_notify_message"));

        Sprite2D pSprite = new Sprite2D();
        string s = "Images/LevelDetails/ZombieIntroWindow/perfect";
        pSprite.InitSprite("perfect_notification",s);
        // The layout must contain at least one zombie rectangle; with none, indexing the empty
        // list throws.
        Rect r = _zombieRects[0];
        pSprite.SetPosition(r.x + r.width/2f, r.y + r.height/2f, true, true);
        // Offset from the running layer value so its depth differs from the elements already
        // placed.
        pSprite.SetZPosition(_layerNumber + 0.01f);
        pSprite.SetParentTransform(_backgroundGroup);
        _layerNumber += 0.001f;
        pSprite.SetVisible(false);

        _movement.AddSprite2DToWindow(pSprite);
    
        _containsInfo = true;
        Singleton.GetInstance().GlobalPause();
        // PROCESS_THIS_LAYER_ONLY keeps input from reaching lower layers while the window is open;
        // Hide pops the layer again.
        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.ZOMBIEINFO,this,LayerControl.PROCESS_THIS_LAYER_ONLY);
        _movement.StartEntry();
        _backgroundGroup.SetActiveRecursively(true);
        Singleton.GetInstance().ShowBlackLayer(100f);
        Singleton.GetInstance()._perfectWindowActive =true;

        Singleton.GetInstance()._uiManager.Hide();
    }
/////////////////////////////////////// Create UI ELements ////////////////////////////////////////

	
	private bool CreateButton(XMLNodeDetails det) {
		if (!det._name.Contains("button"))
			return false;
		string[] splitname = det._name.Split('_');
		
		if (splitname.Length < 2)
			return false;
			// The layer rises by a whole unit and the button sits one more unit above it: from 130
			// the button gets 132 and _layerNumber ends at 131.001.
			_layerNumber  += 1;
		GameObject newobj = new GameObject();
		// The label is the second underscore-separated part of the name, so "button_CONTINUE" is
		// labelled CONTINUE.
		newobj.name = "button-" + splitname[1];
	
		Button toInit = new Button(det._name,splitname[1],new Vector2((float)det._x,(float)det._y), new Vector2((float)det._width,(float)det._height),_layerNumber + 1f, newobj, "FontChizz38");
		SetCallBackForButton(toInit,det._name);
		newobj.transform.parent = _backgroundGroup.transform;
		_buttonInUI.Add(toInit);
		_layerNumber += 0.001f;

        _movement.AddButtonToWindow(toInit);
		return true;
	}
	private bool CreateText(XMLNodeDetails det) {
		if (det == null) {
			return false;
		}
		if (!det._name.Contains("text")) {
			return false;
        }

		Text textcomp = new Text();
		if (det._name.Contains("infotitle")) {
			textcomp.TextWithOutline(det._name, _backgroundGroup,"FontChizz34",TextWrapMode.NONE,100,1);
			textcomp.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("infotitle"));
			_title = textcomp;
		}else{
			// Body text wraps at three quarters of the rectangle width; a width of 400 gives a
			// wrap width of 300.
			textcomp.NormalText(det._name, _backgroundGroup,"FontChizz22",TextWrapMode.NEWLINE,(int)((float)det._width*0.75f));	
			textcomp.SetColor(Color.black);
			textcomp.SetText("Zombie description");
			_body = textcomp;
		}
		
		// Layout y runs from the top, so the centre is flipped against SCREEN_HEIGHT: y 100 and
		// height 50 on a 768-high screen give 643.
		textcomp.SetPosition((float)(det._x + det._width/2),(float)(ConsVariable.SCREEN_HEIGHT -
				(det._y + det._height/2)), _layerNumber);
		_layerNumber += 1;
        textcomp._width = det._width;
        textcomp._height = det._height;

        _movement.AddTextToWindow(textcomp);
		return true;
	}
	#endregion
	#region SETCALLBACK
	public void SetCallBackForButton(Button button, string name) {
		// The match is case-sensitive, so only names containing upper-case "CONTINUE" get a click
		// action.
		if (name.Contains("CONTINUE")) {
			button.SetActionUponClick("DoCONTINUEButton", this);
		}
	}
	#endregion
	/* All the callbacks
	 */


#region BUTTON_CALLBACKS

	public void DoCONTINUEButton() {
        // The hide, black-layer removal and resume happen later in HideWithBlackLayer; the main UI
        // is shown again right away.
        _movement.StartLeave();
        Singleton.GetInstance()._uiManager.Show();
	}

	#endregion
	#region UPDATE
	void Start () {
		
	}
	
	void Update () {
		
	}
	
	public void HideWithBlackLayer() {
        Singleton.GetInstance().HideBlackLayer();
        Hide();
	}
	
	public void Hide() {
		_backgroundGroup.SetActiveRecursively(false);
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.ZOMBIEINFO);
		Singleton.GetInstance().GlobalResume();
        Singleton.GetInstance()._perfectWindowActive = false;
	}	
	
	public bool IsVisible() {
		return _backgroundGroup.active;
	}


	#endregion

	#region INPUTHANDLER
	/// <summary>
	/// Stops at the first button that reports the press as handled. Unlike MouseMove, it does not
	/// check AllowInput.
	/// </summary>
	public bool MouseDown(float x, float y) {
		bool click = false;
		
		foreach (Button b in _buttonInUI) {
			click = b.MouseDown(x,y);
			if (click) {
				break;
			}
		}


		return click;
		
	}
	public void MouseMove(float x, float y) {
        if (!_movement.AllowInput()) {
            return;
        }
        foreach (Button b in _buttonInUI) {
            b.MouseMove(x, y);
        }
    }
    public bool MouseUp(float x, float y) {
		bool click = false;
		
		foreach (Button b in _buttonInUI) {
			click = b.MouseUp(x,y);
			if (click) {
				break;
			}
		}

		return click;
	}
	#endregion 

	#region MEMORY
	public void Destroy() {
        if (_movement != null) {
            _movement.DestroyMovement();
        }
        _movement = null;
		// The title and body are torn down together, but only when the body has been created.
		if (_body != null) { 
			_title.DestroyText();
			_body.DestroyText();
		}
		_body = null;
		_title = null;

		foreach (Button b in _buttonInUI) {
			if (b != null) {
				b.DestroyCallbacks();
			}
		}
		_buttonInUI.Clear();
		// Destroying the root also removes the child objects that the Create methods parented
		// under it.
		GameObject.Destroy(_backgroundGroup);
	}
	#endregion
 }
