/*
 * Builds the pause menu from a layout XML and pauses the game while it is open. Initialize creates
 * labels, buttons and sprites under a root GameObject this class creates itself, registers them
 * with a WindowMovement component, and ends by calling ShowPause, so initializing also pauses.
 * ShowPause pushes an exclusive PAUSE input layer and calls GlobalPause. Resume pops that layer
 * and resumes only when no other blocking window is visible. Button clicks are bound by method
 * name to open the options, help or confirmation windows kept on the Singleton. Hide only starts
 * the leave movement, whose callback HideWindow deactivates the root.
 */
using System.Collections.Generic;
using System.Xml;

using UnityEngine;



public class PauseWindow : InputHandler
{
	
	public bool _shown = false;
	/// <summary>
	/// Not a MonoBehaviour, so this root is created with the instance and destroyed explicitly in
	/// Destroy.
	/// </summary>
	private GameObject _backgroundGroup = new GameObject();
	
	private List<Button> _buttonInUI = new List<Button>();
	/// <summary>
	/// Z counter; Initialize resets it to the pause-window base, and each sprite or button advances
	/// it by 0.001.
	/// </summary>
	private float _layerNumber = 100;
	
	private WindowMovement _movement;
	/// <summary>
	/// Set when ShowPause had to reveal the system cursor, so DoResumeButton hides it again.
	/// </summary>
	private bool _toHideCursor;
	
	
	// Use this for initialization
	public void Initialize()
	{
		_backgroundGroup.name = "PauseWindow";
		
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		// The leave callback is bound by name to HideWindow. Each rectangle is tried as text, then
		// as a button, and the rest become sprites.
		_movement.SetCallbackOnLeave("HideWindow",this);
		
		List<XmlNode> al = XMLParser.ParseXMLByElementName("Images/LevelDetails/Pausewindow/window","Canvas","Rectangle");
		
		_layerNumber = ConsVariable.UIPauseWindow;
		
		foreach(XmlNode x in al)
		{
			XMLNodeDetails det = XMLParser.GetNodeDetails(x);
			
			
			if (CreateText(det,_layerNumber)){
				
			}else if (CreateButton(det))
			{
				continue;
			}
			else{
				Sprite2D spr = new Sprite2D();
				
				if (det._name.Contains("button_"))
				{
					// button_ names take their image from GetButtonFile instead of the
					// pause-window folder.
					spr.InitSprite(det._name,GetButtonFile(det));
				}
				else{
				spr.InitSprite(det._name,"Images/LevelDetails/Pausewindow/" + det._filename);
				}
				spr.SetPosition((float)det._x,(float)det._y,(float)det._width,(float)det._height,false);
				spr.SetZPosition(_layerNumber);
				_layerNumber += 0.001f;
				
				spr.GetGameObject().transform.parent = _backgroundGroup.transform;
				
				// Sprites whose names contain "black" are parented to the root but not registered
				// with the window movement.
				if (det._name.Contains("black") == false){
				_movement.AddSprite2DToWindow(spr);
				}
			
			}
		}
		
	
		
		ShowPause();
		
	}
	
	/// <summary>
	/// Creates the button.
	/// </summary>
	/// <returns>
	/// The button.
	/// </returns>
	/// <param name='det'>
	/// Det.
	/// </param>
	private bool CreateButton(XMLNodeDetails det)
	{
		if (!det._name.Contains("button")){return false;}
		
		string[] names = det._name.Split('_');
		if (names.Length < 2){return false;}
		
		// The counter is raised before use and the button sits a further 0.001 above it; with the
		// counter at L the button gets L+0.002 and the counter is left at L+0.001.
		_layerNumber +=0.001f;
		GameObject go = new GameObject();
		go.name = "button-" + names[1];
		Button button = new Button(det._name,names[1],new Vector2(det._x,det._y),new Vector2(det._width,det._height),_layerNumber + 0.001f,go,"FontChizz38");
			SetCallBackForButton(button,det._name);
		go.transform.parent = _backgroundGroup.transform;
		
		_buttonInUI.Add(button);
		
		_movement.AddButtonToWindow(button);
		 
			
		return true;
		
		
	}
	
	/// <summary>
	/// Creates the text.
	/// </summary>
	/// <returns>
	/// The text.
	/// </returns>
	/// <param name='det'>
	/// Det.
	/// </param>
	/// <param name='_layerNumber'>
	/// _layer number.
	/// </param>
	private bool CreateText(XMLNodeDetails det,float _layerNumber)
	{
		if (det == null){return false;}
		if (!det._name.Contains("text_")){return false;}
		
		string[] names = det._name.Split('_');
		
		string number = "textname";
		// Requires text_KEY, where names[1] is the string-table key; a name without an underscore
		// is rejected.
		if (names.Length > 1)
		{
			number = names[1];
		}else{
			return false;
		}
		string stringline = Singleton.GetInstance()._stringManager.GetStringFromTable(number);
		
		Text txt = new Text();
		string font = "FontChizz34";
		
		if (det._name.Contains("title"))
		{
			font = "FontChizz38";
		}
		
		// The text is created with the raw name, then replaced by the looked-up string; names
		// containing "title" get the larger font.
		txt.TextWithOutline(det._name,_backgroundGroup,font,TextWrapMode.NONE,100,1f);
		
		txt.SetText(stringline);
		// Rectangle centre with y flipped from the top-down layout coordinates.
		txt.SetPosition(det._x + det._width/2,ConsVariable.SCREEN_HEIGHT-(det._y+det._height/2),_layerNumber);
		
		
		
		// The parameter shadows the field, so this increment changes only the local copy and the
		// field is not advanced by text.
		_layerNumber += 0.001f;
		
		_movement.AddTextToWindow(txt);
		
		return true;
	}
	
	/// <summary>
	/// Gets the button file.
	/// </summary>
	/// <returns>
	/// The button file.
	/// </returns>
	/// <param name='det'>
	/// Det.
	/// </param>
	private string GetButtonFile(XMLNodeDetails det)
	{
		// With a third name part the image comes from the shared buttons folder:
		// button_RESUME_blue gives Images/Buttons/blue and longbutton_RESUME_blue gives
		// Images/Buttons/longbutton_blue. Otherwise the XML filename is used unchanged.
		string filename = det._filename;
		string[] names = det._name.Split('_');
		if (names.Length >=3){
			
			if (det._name.Contains("longbutton")){
				filename = "Images/Buttons/longbutton_" + names[2];	
			}else{
				filename = "Images/Buttons/" + names[2];
			}
		}
		return filename;
		
	}
	
			
	private bool ProcessButton(ref List<Sprite2D>buttonList,Button button,ref GameObject buttonGroup,ref string buttonName,XMLNodeDetails det,Sprite2D spr)
	{
		bool rval = false;
		
		
		// Builds one button from three sprites across calls, keeping progress in the ref
		// arguments. The first button-named sprite starts a new list and group, and each sprite up
		// to three is added. The third builds the Button, binds it, labels it with names[1] and
		// resets the list and group to null so the next button starts fresh.
		if (det._name.Contains("button") && buttonList == null)
			{
				buttonList = new List<Sprite2D>();
				buttonName = det._name;
				buttonGroup = new GameObject();
				buttonGroup.name = "button " + det._name;
			}
		
		if (buttonList != null && buttonList.Count < 3)
		{
				spr.AddBoundingBoxBasedTexture();
				buttonList.Add(spr);
				spr.GetGameObject().transform.parent = buttonGroup.transform;
				 
				rval = true;
				if (buttonList != null && buttonList.Count == 3)
				{
					button = new Button(buttonList,50);
					SetCallBackForButton(button,buttonName);
					button._buttonname = buttonName;
					
					
					// Buttons whose names contain left or right are built hidden.
					if (buttonName.Contains("left") || buttonName.Contains("right")){
						button.SetVisible(false);
					}
						
					string[] names = det._name.Split('_');
					string number = "textname";
					if (names.Length > 1)
					{
						number = names[1];
					}
					
					
					button.AddInterPolatedScale(buttonGroup);
					button.SetText(number,buttonGroup,"FontChizz38");
					
					_buttonInUI.Add(button);
					buttonList = null;
					buttonGroup = null;
					
					_movement.AddButtonToWindow(button);
				}
		}
		
		return rval;
	}
	
	public void DoOptionButton()
	{
		// Creates the shared options window on first use, then hides this menu and shows the
		// options with fromPause set, so closing them reopens this menu.
		if (Singleton.GetInstance()._optionsWindow == null)
		{
		GameObject ow = new GameObject();
		OptionsWindow optionswindow = ow.AddComponent<OptionsWindow>();
		optionswindow.Init();
		Singleton.GetInstance()._optionsWindow = optionswindow;
		}
		
		Hide();
		Singleton.GetInstance()._optionsWindow.Show(true);
		
	}
	
	public void DoHelpButton()
	{
		// The tutorial window is likewise created once and cached on the Singleton.
		if (Singleton.GetInstance()._tutorialWindow == null)
		{
			TutorialWindow tw = new TutorialWindow();
			tw.Initialize();
			Singleton.GetInstance()._tutorialWindow = tw;	
		}
		
		
		Singleton.GetInstance()._tutorialWindow.Show(string.Empty);
		Hide();
	}
		
	public void DoMapButton()
	{
		// Leaving happens only after confirmation; the confirmation window is given the action
		// name to run.
		Singleton.GetInstance()._uiManager.ShowConfirmationWindow("confirmexit","exittomap");
		Singleton.GetInstance()._confirmationWindow.SetConfirmationAction("GotoMap");
		
		
	}
	
	public void DoMainMenuButton()
	{
		Singleton.GetInstance()._uiManager.ShowConfirmationWindow("confirmexit","exittomain");
		Singleton.GetInstance()._confirmationWindow.SetConfirmationAction("GotoMainMenu");
	}
	
	public void DoResumeButton()
	{
		Hide();
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.PAUSE);
		
		// The black layer is lifted and the game resumed only when neither the zombie window nor
		// the perfect window is visible; during an active microgame GlobalResume is skipped even
		// then.
		bool toFunctionAsNormal = (Singleton.GetInstance()._zombieWindow == null || Singleton.GetInstance()._zombieWindow.IsVisible() == false) && 
										!(Singleton.GetInstance()._perfectWindow != null && Singleton.GetInstance()._perfectWindow.IsVisible());
		if (toFunctionAsNormal){	
			Singleton.GetInstance().HideBlackLayer();
		}
		
		Singleton.GetInstance()._autoPaused = false;
		
		if (_toHideCursor){
			Screen.showCursor = false;
			_toHideCursor = false;
		}
		
		if (Singleton.GetInstance()._microgameActive == false)
		{
			if (toFunctionAsNormal){
			
				Singleton.GetInstance().GlobalResume();
				if (Singleton.GetInstance()._uiManager != null)
				{
					Singleton.GetInstance()._uiManager.Show();
				}
			}
		}
	}
	
	public void DoResetButton()
	{
		Singleton.GetInstance()._uiManager.ShowConfirmationWindow("confirmreset","doreset");
		Singleton.GetInstance()._confirmationWindow.SetConfirmationAction("ResetScene");
	}
	
	public void Hide()
	{
		_movement.StartLeave();
		
	}
	
	public void HideWindow()
	{
		// Runs as the leave-movement callback; in the two stone-defence scene types it restores
		// the crosshair cursor.
		_backgroundGroup.SetActiveRecursively(false);
		_shown = false;
		
		if (Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A || Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B){
			Singleton.GetInstance()._cursorManager.SetCursor(CursorType.CROSSHAIR);
		}
		
	}
	
	public void ShowPause()
	{
		// Does nothing while the options, confirmation or zombie window is visible, so the pause
		// menu never opens over them.
		if (Singleton.GetInstance()._optionsWindow != null && Singleton.GetInstance()._optionsWindow.IsVisible()){
			return;
		}
		
		if (Singleton.GetInstance()._confirmationWindow != null && Singleton.GetInstance()._confirmationWindow.IsVisible())
		{
			return;
		}
		
		if (Singleton.GetInstance()._zombieWindow != null && Singleton.GetInstance()._zombieWindow.IsVisible())
		{
			return;
		}
		
		Show(true);
		
		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.PAUSE,this,LayerControl.PROCESS_THIS_LAYER_ONLY);
		
		Singleton.GetInstance().GlobalPause();
		
		Singleton.GetInstance()._soundManagerGameobject.StopSFX("corpsentrance");
		Singleton.GetInstance()._soundManagerGameobject.StopSFX("stretcherzombiepickup");
		
		// If the system cursor is hidden and the custom cursor manager is inactive, the cursor is
		// revealed and flagged to be hidden again on resume.
		if (Screen.showCursor == false && Singleton.GetInstance()._cursorManager.IsActive() == false)
		{
			Screen.showCursor = true;
			_toHideCursor = true;
		}
		
		if (Singleton.GetInstance()._uiManager != null)
		{
			Singleton.GetInstance()._uiManager.Hide();
		}
	}
		
	public void Show(bool playSFX)
	{
		Singleton.GetInstance()._cursorManager.SetCursor(CursorType.NORMAL);
		
		// The black layer is shown before the window's entry movement starts.
		Singleton.GetInstance().ShowBlackLayer(100);
		
		_movement.StartEntry();
		_shown = true;
		_backgroundGroup.SetActiveRecursively(true);
		
		if (playSFX){
			Singleton.GetInstance()._soundManagerGameobject.PlaySFX("windowopen",false);
		}
	}
	
	
	
	public void SetCallBackForButton(Button button,string name)
	{
		// Each keyword is tested independently and case-sensitively; "Retry" is matched in mixed
		// case, unlike the upper-case others.
		if (name.Contains("OPTIONS"))
		{
			button.SetActionUponClick("DoOptionButton",this);
		}
		if (name.Contains("HELP"))
		{
			button.SetActionUponClick("DoHelpButton",this);
		}
		if (name.Contains("MAP"))
		{
			button.SetActionUponClick("DoMapButton",this);
		}
		if (name.Contains("MAINMENU"))
		{
			button.SetActionUponClick("DoMainMenuButton",this);
		}
		if (name.Contains("RESUME"))
		{
			button.SetActionUponClick("DoResumeButton",this);
		}
		if (name.Contains("Retry"))
		{
			button.SetActionUponClick("DoResetButton",this);
		}
	}
	
	
#region InputHandler implementation
		
	public bool MouseDown (float x, float y)
	{
		
		// Unlike MouseMove, press and release reach the buttons without the AllowInput check; the
		// first button reporting a hit stops the loop.
		bool rval = false;
		
		foreach (Button button in _buttonInUI)
		{
			rval = button.MouseDown(x,y);
			if (rval == true){break;}
		}
		
		return rval;	
	}
	public void MouseMove (float x, float y)
	{
		if (_movement.AllowInput() == false){return;}
		foreach (Button button in _buttonInUI)
		{
			button.MouseMove(x,y);
		}
		
	}
	public bool MouseUp (float x, float y)
	{
		bool rval = false;
		
		foreach (Button button in _buttonInUI)
		{
			rval = button.MouseUp(x,y);
			if (rval == true){break;}
		}
		return rval;
	}
	
#endregion		
	
	
	public void Destroy()
	{
		// Stops the window movement before the buttons drop their callbacks and the root is
		// destroyed; afterwards _movement is null, so the instance cannot be shown again.
		_movement.DestroyMovement();
		_movement = null;
		
		foreach (Button button in _buttonInUI)
		{
			button.DestroyCallbacks();
		}
		_buttonInUI.Clear();
		UnityEngine.Object.Destroy(_backgroundGroup);
	}
	
	
}
