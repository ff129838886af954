/*
 * Shows a profile picker built from an XML layout: a set of panels, each labelled with a saved
 * player name or a placeholder, plus SELECT, DELETE and BACK buttons. Initialize must run before
 * Show; it creates the elements and registers SetActivePanel as the entrance callback and
 * HideProfiles as the leave callback of a WindowMovement. Show fills the panels from
 * ProfileManager and pushes an exclusive PROFILE input layer. Clicking a panel records it in
 * _selectedPanel, and the buttons act on that selection. A panel with no profile opens a shared
 * create window, and DELETE opens a shared delete window; both are kept on the Singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;


public class ProfilesWindow : InputHandler {
	/* Variables
	 */
	#region VARIABLES
	GameObject 		 _backgroundGroup = new GameObject();
	List<Button> 	 _buttonInUI 	= new List<Button>();
    /// <summary>
    /// Kept apart from the animated elements: it is never added to the WindowMovement, so Show and
    /// Hide set its visibility directly.
    /// </summary>
    Button _backButton;
    List<Panel> _panels = new List<Panel>();
    /// <summary>
    /// The panel the buttons act on. A click or SetActivePanel sets it, and HideProfiles clears it
    /// after the leave callback.
    /// </summary>
    Panel _selectedPanel;
    WindowMovement _movement;
	public float _layerNumber = 100f;
	#endregion
	/* Initializers
	 */
	#region INITIALIZE

	public void Initialize() {
		_backgroundGroup.name ="ProfilesWindow";
        _movement = _backgroundGroup.AddComponent<WindowMovement>();
        _movement.Start();
        _movement.SetCallbackOnLeave("HideProfiles",this,null);
        // Refreshes the highlight from the active profile, repeating what SetProfilePanels does
        // during Show.
        _movement.SetCallbackOnEntrance("SetActivePanel",this,null);


        List<XmlNode> allNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/ProfileWindow/profiles","Canvas","Rectangle");
        _layerNumber = ConsVariable.UIPauseWindow + 10;

		foreach (XmlNode node in allNodes) {
            XMLNodeDetails det = XMLParser.GetNodeDetails(node);

            // This order settles ambiguous names: a name containing both "button" and "panel"
            // becomes a button, and a rectangle no creator claims becomes a plain sprite.
            if (CreateButton(det))
                continue;

            if (CreateText(det))
                continue;

            if (CreatePanel(det))
                continue;

            Sprite2D spriteComp = CreateSprite(det);
            spriteComp.GetGameObject().transform.parent = _backgroundGroup.transform;
            _movement.AddSprite2DToWindow(spriteComp);
		}

        // _selectedPanel is still null here, so every panel starts OFF.
        ResetPanels();
    }


    private bool CreatePanel(XMLNodeDetails det) {
        if (!det._name.Contains("panel")) {
            return false;
        }

        string[] splitname = det._name.Split('_');
        GameObject newObj = new GameObject();
        // The name needs an underscore; a name like "panel" with no second part makes splitname[1]
        // throw.
        newObj.name = "panel-" + splitname[1];
        string s = Singleton.GetInstance()._stringManager.GetStringFromTable("profile");
        Panel newPanel = new Panel(det._name,s,new Vector2((float)det._x,(float)det._y),new Vector2((float)det._width,(float)det._height),_layerNumber + 1f,newObj);
        // The panel's _index goes to PanelClicked, which treats it as one-based.
        object[] arg = new object[]{newPanel._index};
        newPanel.SetActionUponClick("PanelClicked",this,arg);
        _panels.Add(newPanel);
        newObj.transform.parent = _backgroundGroup.transform;
        _movement.AddPanelToWindow(newPanel);
        
        return true;
    }

    private Sprite2D CreateSprite(XMLNodeDetails det) {
        Sprite2D spriteComp = null;
        if (det == null) {
            return spriteComp;
        }
        string path = "Images/LevelDetails/ProfileWindow/";
        string type = det._filename;
        spriteComp = new Sprite2D();
        bool isPanel = det._name.Contains("panel");
    
        if (isPanel) {
            type = "panel";
        }
        spriteComp.InitSprite(det._name, path + type);
        spriteComp.SetPosition(det._x, det._y, det._width, det._height, false);
		spriteComp.SetZPosition(_layerNumber + 0.1f);
		_layerNumber += 0.01f;
        return spriteComp;
    }

    private bool CreateButton(XMLNodeDetails det) {
        if (!det._name.Contains("button")) {
            return false;
        }
        string[] splitname = det._name.Split('_');

        if (splitname.Length < 2) {
            return false;
        }

        // Each button moves the layer on by 0.01 and sits one unit above it.
        _layerNumber += 0.01f;
        GameObject newobj = new GameObject();
        newobj.name = "button-" + splitname[1];

        Button toInit = new Button(det._name, splitname[1], new Vector2((float)det._x, (float)det._y), new Vector2((float)det._width, (float)det._height), _layerNumber + 1f, newobj, "FontChizz38"); //hard coded font size


        SetCallBackForButton(toInit, det._name);
        newobj.transform.parent = _backgroundGroup.transform;
        _buttonInUI.Add(toInit);
        // The BACK button still gets input through _buttonInUI, although it takes no part in the
        // window animation.
        if (det._name.Contains("BACK")) {
            _backButton = toInit;
        } else {
            _movement.AddButtonToWindow(toInit);
        }

        return true;

    }

    private bool CreateText(XMLNodeDetails det) {
        // Requires "text_" with the underscore, a stricter test than the plain substring checks of
        // the other creators.
        if (!det._name.Contains("text_")) {
            return false;
        }
        string[] splitname = det._name.Split('_');

        if (splitname.Length < 2) {
            return false;
        }

        Text text = new Text();
        string tmp = Singleton.GetInstance()._stringManager.GetStringFromTable("profile");
        // Title texts look up their string by the second name part, so "text_profiletitle" uses
        // the key "profiletitle"; other texts get no further SetText call.
        if (det._name.Contains("profiletitle")) {
            text.TextWithOutline(tmp, _backgroundGroup, "FontChizz38", TextWrapMode.NONE, 100, 1);
            tmp = Singleton.GetInstance()._stringManager.GetStringFromTable(splitname[1]);
            text.SetText(tmp, ConsVariable.lightyellow, ConsVariable.darkbrown);
        } else {
            text.TextWithOutline(tmp, _backgroundGroup, "FontChizz28", TextWrapMode.NONE, 100, 1);
        }
        // Layout y runs from the top, so the centre is flipped against SCREEN_HEIGHT before
        // positioning.
        text.SetPosition(det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2), _layerNumber + 1);
        text._width = det._width;
        text._height = det._height;

        _layerNumber += 0.01f;

        _movement.AddTextToWindow(text);
        return true;
    }
 	#endregion
    /* Call back setting
	 */

    #region SETCALLBACK
    public void SetCallBackForButton(Button button, string name) {
        // The checks are case-sensitive and run in order, so a name containing both BACK and
        // SELECT is treated as BACK.
        if (name.Contains("BACK")) {
            button.SetActionUponClick("ClickedBack",this);
            button.SetSound("cancelbutton");
        } else if ( name.Contains("SELECT")) {
            button.SetActionUponClick("ClickedSelect",this);
        } else if ( name.Contains("DELETE")) {
            button.SetActionUponClick("ClickedDelete",this);
        }
      
    }

    #endregion
    #region INPUTHANDLER
    public bool MouseDown(float x, float y) {
		bool click = false;
        // Presses are ignored while AllowInput reports false.
        if (!_movement.AllowInput()) {
            return click;
        }

		foreach (Button b in _buttonInUI) {
			click = b.MouseDown(x,y);
			if (click) {
				break;
			}
		}

        // Panels are tested only when no button took the press. The pressed panel becomes the
        // selection, and every other panel is switched OFF.
        if (!click) {
            foreach (Panel panel in _panels) {
                click = panel.MouseDown(x, y);
                if (click) {
                    _selectedPanel = panel;
                    ResetPanels();
                    break;
                }
            }

        }

       

		return click;
		
	}
	public void MouseMove(float x, float y) {
        if (!_movement.AllowInput()) {
            return;
        }
 
		foreach (Button b in _buttonInUI) {
			b.MouseMove(x,y);
        }

        foreach (Panel panel in _panels) {
            panel.MouseMove(x, y);
        }
    }
    public bool MouseUp(float x, float y) {
        bool click = false;
        if (!_movement.AllowInput()) {
            return click;
        }
 

        foreach (Button b in _buttonInUI) {
			click = b.MouseUp(x,y);
			if (click) {
				break;
			}
        }
        if (!click) {
            foreach (Panel panel in _panels) {
                click = panel.MouseUp(x, y);
                if (click) {
                    break;
                }
            }
        }

		return click;
	}
    #endregion
    /* Profile window logic
	 */ 
	#region BUTTON_CALLBACKS	

    private void ResetPanels() {
        // The selected panel is skipped, so its state is left as it is.
        foreach (Panel panel in _panels) {
            if (panel == _selectedPanel)
                continue;

            panel.SetState(checkButtonState.OFF);
        }
    }

    public void SetVisibility(bool show) {
        _backgroundGroup.SetActiveRecursively(show);
        if (show) {
            // PROCESS_THIS_LAYER_ONLY keeps input from reaching lower layers while the profile
            // window is up.
            Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.PROFILE,this,LayerControl.PROCESS_THIS_LAYER_ONLY);
        } else {
            Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.PROFILE);
        }
    }

	public void Show(bool playSFX) {
        // The entry animation starts before the panels are filled; the entrance callback later
        // runs SetActivePanel again.
        _movement.StartEntry();
		if (playSFX) {
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("windowopen",false);	
		}
        SetVisibility(true);
        SetProfilePanels();
        _backButton.SetVisible(true);
     }
	
	public void Hide() {
        // This only starts the leave animation. Deactivation, popping the input layer and clearing
        // the selection happen in HideProfiles through the leave callback.
        _movement.StartLeave();
        _backButton.SetVisible(false);
    }

    public void HideProfiles() {
        SetVisibility(false);
        _selectedPanel = null;
    }

	public void ClickedSelect() {
        if (_selectedPanel != null) {
            // The panel text is used as the player name, and the window hides whether or not the
            // profile could be activated.
            LoadPlayerData(_selectedPanel._textString);
            Hide();
        }
	}
	
	public void ClickedDelete() {
		if (_selectedPanel == null) {
			return;
		}	 
		if (!ProfileManager.GetInstance().HasProfile(_selectedPanel._textString)) {
			return;
		}
	
		// The delete window is created once and kept on the Singleton. Initialize gets only the
		// first name, so later calls pass the current name through Show.
		if (Singleton.GetInstance()._deleteWindow == null) {

			DeleteWindow deleteWindow = new DeleteWindow();
			deleteWindow.Initialize(_selectedPanel._textString);
			Singleton.GetInstance()._deleteWindow = deleteWindow;
		}

		Singleton.GetInstance()._deleteWindow.Show(_selectedPanel._textString);
		Hide();
	}
	
	public void ClickedBack() {
		Hide();	
	}
    #endregion
    /* Profile actions
     * Internal changes such as creating profiles hits this window first
	 */
	#region PROFILEACTIONS


    private void SetProfilePanels() {
        List<string> profileNames = ProfileManager.GetInstance().GetAllPlayers();

        // Panels are filled in GetAllPlayers order. With three panels and two profiles, the third
        // panel shows the placeholder "profile" string, and profiles beyond the panel count get no
        // panel.
        for ( int i = 0; i < _panels.Count; i++) {
            string tmp = Singleton.GetInstance()._stringManager.GetStringFromTable("profile");
            if ( i < profileNames.Count) {
                tmp = profileNames[i];
            }
            _panels[i].SetText(tmp);
        }
        SetActivePanel();

    }
    public void SetActivePanel() {
        ProfileData active = ProfileManager.GetInstance().GetActiveProfile();
        // _selectedPanel is assigned only on a name match. If no panel matches, or no profile is
        // active, it keeps its previous value while the other panels are switched OFF.
        if (active != null) {
            foreach( Panel panel in _panels) {
                if ( panel._textString == active._playername) {
                    _selectedPanel = panel;
                    _selectedPanel.SetState(checkButtonState.ON);
                }else {
                    panel.SetState(checkButtonState.OFF);
                }
            }
        } else {
            foreach (Panel panel in _panels) {
                panel.SetState(checkButtonState.OFF);
            }
        }

    }

    public void PanelClicked(int index) {
        // Maps the one-based index into the list, so index 1 is _panels[0]. Only a panel without
        // an existing profile opens the create window.
        if (!ProfileManager.GetInstance().HasProfile(_panels[index - 1]._textString)) {
            ShowCreateWindow(Singleton.GetInstance()._stringManager.GetStringFromTable("typename"));
        }
    }

    public void ShowCreateWindow(string name) {
        // The create window gets its own GameObject and is made only once. The name argument
        // reaches only its first Initialize, while Show always gets the "typename" prompt.
        if (Singleton.GetInstance()._createWindow == null) {
            GameObject obj = new GameObject();
            CreateWindow createWindow = obj.AddComponent<CreateWindow>();
            createWindow.Initialize(name);
            Singleton.GetInstance()._createWindow = createWindow;
        }
        Hide();

        Singleton.GetInstance()._createWindow.Show(Singleton.GetInstance()._stringManager.GetStringFromTable("typename"));
    }


	public void LoadPlayerData(string name) {
        // The highlight is refreshed only when the profile manager accepts the name.
        if (ProfileManager.GetInstance().SetActiveProfile(name)) {
            SetActivePanel();
        }
	}
	#endregion
	#region DESTROY
	public void Destroy() {
		// Buttons lose their callbacks before the root is destroyed; child objects parented under
		// the root go with it.
		foreach (Button b in _buttonInUI) {
			b.DestroyCallbacks();	
		}
		_buttonInUI.Clear();
        _movement.DestroyMovement();
		_selectedPanel = null;
        GameObject.Destroy(_backgroundGroup);
	}
	#endregion
}
