/*
 * Builds and runs the options dialog: Init reads a layout XML and turns each rectangle into a
 * button, label, check button, slider or plain sprite, registering each with a WindowMovement
 * component whose StartEntry and StartLeave bracket showing and hiding. The widgets write volumes,
 * custom cursor and effects into the shared Singleton as they change. Apply then calls
 * UpdateValues on the options data, and Cancel reloads the values from it. Show pushes an
 * exclusive OPTIONS input layer so mouse events arrive here. Hide starts the leave movement, whose
 * callback HideWindow pops that layer. Init must run before Show, since Show and the mouse
 * handlers use the slider and check-button fields it fills.
 */
using System.Collections.Generic;
using System.Xml;
using System;

using UnityEngine;
public class OptionsWindow : MonoBehaviour, InputHandler
{
	/// <summary>
	/// Z layer counter, starting 100 above the pause window's base layer; each created element
	/// raises it, so later XML entries get a higher Z than earlier ones.
	/// </summary>
	private float _layerNumber = ConsVariable.UIPauseWindow + 100f;
	
	private GameObject _backgroundGroup;
	
	/// <summary>
	/// Buttons built from the layout, used for hit testing in the mouse handlers and for rejecting
	/// duplicate names.
	/// </summary>
	private List<Button> _buttonInUI = new List<Button>();
	private Slider _bgmSlider,_sfxSlider;
	
 
	
	private CheckButton _checkButtonFullScreen,_checkButtonCustomCursor,_checkButtonUseVFX;
	
	/// <summary>
	/// Follows SetVisibility rather than the leave movement, so it stays true until HideWindow runs
	/// when leaving finishes.
	/// </summary>
	private bool _visible;
	private Text _fullscreenText;
	/// <summary>
	/// Set by Show; when true, Hide reopens the pause window.
	/// </summary>
	public bool fromPauseMenu;
	private Text _customCursorText;
	private Text _useVFXText;
		
	private WindowMovement _movement;
	
	public void Init()
	{
		// Uses this component's own GameObject as the window root; the leave callback is bound by
		// method name, so HideWindow must keep that name.
		_backgroundGroup = this.gameObject;
		_backgroundGroup.name = "OptionsWindow";
		// Resets the counter so layers start from the same base each time Init runs.
		_layerNumber = ConsVariable.UIPauseWindow+ 100f;
		_movement = _backgroundGroup.AddComponent<WindowMovement>();
		_movement.Start();
		_movement.SetCallbackOnLeave("HideWindow",this);
		
		_visible = false;
		
		List<XmlNode> al = XMLParser.ParseXMLByElementName("Images/LevelDetails/OptionsWindow/options","Canvas","Rectangle");
				
		foreach(XmlNode x in al)
		{
			XMLNodeDetails det = XMLParser.GetNodeDetails(x);
				
				// Each rectangle is offered to the creators in this fixed order and the first that
				// accepts it wins; a name such as text_fullscreen reaches CreateText only because
				// it contains no "button".
				if (CreateButton(det))
				{
					continue;
				}
				if(CreateText(det))
				{
					continue;
				}
				if(CreateCheckButton(det))
				{
					continue;
				}
				if (CreateSlider(det))
				{
					continue;
				}

				
				// Fallback: any rectangle no creator accepted becomes a static sprite parented to
				// the window root.
				Sprite2D spr = CreateSprite(det);
				spr.GetGameObject().transform.parent = _backgroundGroup.transform;
				
				_movement.AddSprite2DToWindow(spr);
		}
		// Hides the fullscreen label and toggle when the options data forces one display mode;
		// both fields are set only if the XML has a text_ and a checkbtn entry containing
		// "fullscreen".
		if (Singleton.GetInstance()._optionsData._fullscreenOnly || Singleton.GetInstance()._optionsData._windowOnly)
		{
			_fullscreenText.SetVisible(false);
			_checkButtonFullScreen.SetVisible(false);
		}
		
	}
	
	
	
	/// <summary>
	/// Creates the sprite.
	/// </summary>
	/// <returns>
	/// The sprite.
	/// </returns>
	/// <param name='det'>
	/// Det.
	/// </param>
	private Sprite2D CreateSprite(XMLNodeDetails det)
	{
		Sprite2D spr = null;
		if (det == null){return spr;}
		
		string path = "Images/LevelDetails/OptionsWindow/";
		spr = new Sprite2D();
		spr.InitSprite(det._name,path + det._filename);
		spr.SetPosition((float)det._x,(float)det._y,(float)det._width,(float)det._height,false);
		// The sprite sits 0.1 above the counter, which then advances by a whole 1 rather than the
		// 0.1 widget step; with the counter at L the sprite is at L+0.1 and the next element
		// starts at L+1.
		spr.SetZPosition(_layerNumber + 0.1f);
		_layerNumber += 1F;
		return spr;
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
	private bool CreateText(XMLNodeDetails det)
	{
		// Names follow text_KEY; names[1] is the string-table key, so text_fullscreen shows the
		// table string for "fullscreen".
		if (!det._name.Contains("text_")){return false;}
		string[] names = det._name.Split('_');
		if (names.Length < 2){return false;}
		
		
		string stringline = Singleton.GetInstance()._stringManager.GetStringFromTable(names[1]);
		
		Text txt = new Text();
		
		// A name containing "OPTIONS" (case-sensitive) gets the larger title font and default
		// colours; every other label uses the smaller font in the brown and yellow pair.
		if (det._name.Contains("OPTIONS"))
		{
			txt.TextWithOutline(stringline,_backgroundGroup,"FontChizz38",TextWrapMode.NONE,100,1.0f);
		}
		else
		{
			txt.TextWithOutline(stringline,_backgroundGroup,"FontChizz28",TextWrapMode.NONE,100,1.0f);	
			txt.SetColor(ConsVariable.darkbrown,ConsVariable.darkyellow);
		}
		// Layout coordinates are top-left with y growing down; the text is anchored at the
		// rectangle centre with y flipped. E.g. x=200, width=100, y=100, height=40 gives x 250 and
		// y SCREEN_HEIGHT-120.
		txt.SetPosition(det._x + det._width/2,ConsVariable.SCREEN_HEIGHT-(det._y+det._height/2),_layerNumber);
		
		txt._width = det._width;
		txt._height = det._height;
		
		_layerNumber += 0.1f;
		
		_movement.AddTextToWindow(txt);
		
		// Keeps the labels that Init and Show later retitle or hide; other labels are only
		// registered with the window movement.
		if (det._name.Contains("fullscreen"))
		{
			_fullscreenText = txt;
		}
		
		else if (det._name.Contains("customcursor"))
		{
			_customCursorText = txt;
		}
		
		else if (det._name.Contains("usevfx"))
		{
			_useVFXText = txt;
		}
		
		
		return true;
	}
	
	/// <summary>
	/// Creates the slider.
	/// </summary>
	/// <returns>
	/// The slider.
	/// </returns>
	/// <param name='det'>
	/// Det.
	/// </param>
	private bool CreateSlider(XMLNodeDetails det)
	{
		// Expects slider_NAME; the click action is built as "Adjust"+NAME, so only BGM and SFX
		// resolve to AdjustBGM and AdjustSFX in this class.
		if (!det._name.Contains("slider")){return false;}
		string[] names = det._name.Split('_');
		if (names.Length < 2){return false;}
		
		GameObject go = new GameObject();
		go.name = "slider-" + names[1];
		
		Slider slider = new Slider(names[1],new Vector2(det._x,det._y),new Vector2(det._width,det._height),_layerNumber,go);
		_layerNumber += 0.1f;
		slider.SetActionUponClick("Adjust" + names[1],this);
		go.transform.parent = _backgroundGroup.transform;
		
		// Seeds each slider from the current Singleton volume; a slider whose name has neither BGM
		// nor SFX is still created but not kept in a field.
		if (det._name.Contains("BGM"))
		{
			_bgmSlider = slider;
			_bgmSlider.SetValue(Singleton.GetInstance()._BGMvolume);
		}
		else if (det._name.Contains("SFX"))
		{
			_sfxSlider = slider;
			_sfxSlider.SetValue(Singleton.GetInstance()._SFXvolume);	
		}
		
		_movement.AddSliderToWindow(slider);
				
		return true;
	}
	
	/// <summary>
	/// Creates the check button.
	/// </summary>
	/// <returns>
	/// The check button.
	/// </returns>
	/// <param name='det'>
	/// Det.
	/// </param>
	private bool CreateCheckButton(XMLNodeDetails det)
	{
		if (!det._name.Contains("checkbtn")){return false;}
		
		// Once all three check buttons exist, further checkbtn entries are refused and fall
		// through to CreateSlider and then to the sprite fallback.
		if(_checkButtonFullScreen != null && _checkButtonCustomCursor != null && _checkButtonUseVFX != null)
		{
			return false;
		}
		
		string[] names = det._name.Split('_');
		if (names.Length < 2){return false;}
		
		GameObject go = new GameObject();
		go.name = "checkbutton-" + names[1];
		
		// The fullscreen toggle gets no click action, so its value is applied only in
		// ApplyClicked. Any name matching neither fullscreen nor customcursor becomes the effects
		// toggle, and a later such entry replaces an earlier one.
		if (det._name.Contains("fullscreen"))
		{
			_checkButtonFullScreen = new CheckButton(det._name,new Vector2(det._x,det._y),new Vector2(det._width,det._height),_layerNumber,go);
			_checkButtonFullScreen.SetValue(Singleton.GetInstance()._fullscreen);
			_movement.AddCheckButtonToWindow(_checkButtonFullScreen);
		}
		else if(det._name.Contains("customcursor"))
		{
			_checkButtonCustomCursor = new CheckButton(det._name,new Vector2(det._x,det._y),new Vector2(det._width,det._height),_layerNumber,go);
			_checkButtonCustomCursor.SetActionUponClick("CustomCursorToggle",this);
			_checkButtonCustomCursor.SetValue(Singleton.GetInstance()._customcursor);
			_movement.AddCheckButtonToWindow(_checkButtonCustomCursor);
		}
		else
		{
			_checkButtonUseVFX = new CheckButton(det._name,new Vector2(det._x,det._y),new Vector2(det._width,det._height),_layerNumber,go);
			_checkButtonUseVFX.SetActionUponClick("UseVFXToggle",this);
			_checkButtonUseVFX.SetValue(Singleton.GetInstance()._useEffects);
			_movement.AddCheckButtonToWindow(_checkButtonUseVFX);
		}
		go.transform.parent = _backgroundGroup.transform;
		_layerNumber += 0.1f;
		return true;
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
		// Names follow button_NAME. A NAME already used is refused here and falls through to the
		// other creators; checkbtn names never arrive here because they contain no "button".
		if (!det._name.Contains("button")){return false;}
		
		string[] names = det._name.Split('_');
		if (names.Length < 2){return false;}
		
		if(CheckIfButtonExists(names[1]))
		{
			return false;
		}
		
		GameObject go = new GameObject();
		go.name = "button-" + names[1];
		Button button = new Button(det._name,names[1],new Vector2(det._x,det._y),new Vector2(det._width,det._height),_layerNumber,go,"FontChizz38");
		_layerNumber += 0.1f;
		_buttonInUI.Add(button);
		SetCallBackForButton(button);
		
		go.transform.parent = _backgroundGroup.transform;
		_movement.AddButtonToWindow(button);
				
		return true;
		
		
	}
		
	public void SetCallBackForButton(Button button)
	{
		// Chooses the handler by case-sensitive substring of the button name; a button matching
		// none of CREDITS, CANCEL or APPLY gets no click action.
		if (button._buttonname.Contains("CREDITS"))
		{	
			button.SetActionUponClick("CreditsClicked",this);		
		}
		else if (button._buttonname.Contains("CANCEL"))
		{
			button.SetActionUponClick("CancelClicked",this);
			button.SetSound("cancelbutton");
		}
		else if (button._buttonname.Contains("APPLY"))
		{
			button.SetActionUponClick("ApplyClicked",this);
		}
	}
	
 
	
	public void CreditsClicked()
	{
		Debug.Log("SHOW CREDITS");	
	}
	
	public void CancelClicked()
	{
		// Reloads the Singleton fields from saved options, undoing live slider and toggle edits,
		// then pushes those values back into the widgets and the music and effects volumes.
		Singleton.GetInstance()._optionsData.SyncSingletonValues();
		_bgmSlider.SetValue(Singleton.GetInstance()._BGMvolume);
		Singleton.GetInstance()._soundManagerGameobject.SetVolumeBGM(Singleton.GetInstance()._BGMvolume);
		
		_sfxSlider.SetValue(Singleton.GetInstance()._SFXvolume);
		Singleton.GetInstance()._soundManagerGameobject.SetVolumeSFX(Singleton.GetInstance()._SFXvolume);
		
		// Toggle is called only when the widget differs from the reloaded value, so each check
		// button flips at most once.
		if (_checkButtonFullScreen.GetValue() != Singleton.GetInstance()._fullscreen){
			_checkButtonFullScreen.Toggle();
		}
		if (_checkButtonCustomCursor.GetValue() != Singleton.GetInstance()._customcursor){
			_checkButtonCustomCursor.Toggle();
		}
		if (_checkButtonUseVFX.GetValue() != Singleton.GetInstance()._useEffects){
			_checkButtonUseVFX.Toggle();
		}
			
		Hide();
	}
	
	public void ApplyClicked()
	{
		// Fullscreen is the one setting not applied live, so it switches here only when the toggle
		// differs from the current mode; the widget callbacks have already written the other
		// values to the Singleton before UpdateValues runs.
		if (Singleton.GetInstance()._fullscreen != _checkButtonFullScreen.GetValue())
		{
			FullScreenToggle();
		}
		
		Singleton.GetInstance()._optionsData.UpdateValues();
		
		Hide();
	}
	
	public void FullScreenToggle()
	{
		// When the options data fixes the display mode, the toggle and its label are hidden and
		// the mode is left unchanged.
		if (Singleton.GetInstance()._optionsData._fullscreenOnly || Singleton.GetInstance()._optionsData._windowOnly)
		{
			_checkButtonFullScreen.SetVisible(false);
			_fullscreenText.SetVisible(false);
			return;
		}
		
		Debug.Log("APPLY FULLSCREEN");
		
		// Records the mode before switching; a false result from HandleFullScreen means it did not
		// switch, so Unity's Screen.fullScreen is set directly.
		Singleton.GetInstance()._PrevFullScreen = Screen.fullScreen;
		if (Singleton.GetInstance()._optionsData.HandleFullScreen(_checkButtonFullScreen.GetValue()) == false)
		{
			Screen.fullScreen = _checkButtonFullScreen.GetValue();
		}
		
		Singleton.GetInstance()._fullscreen = _checkButtonFullScreen.GetValue();
		Singleton.GetInstance()._optionsToggledFullscreen = true;
		// On the main menu with _ReScaleAllSprites set, the flag is cleared, _ShowOptions is set
		// and the current level is reloaded through a Transition added to the window root.
		if (Singleton.GetInstance()._sceneType == sceneType.MAINMENU && Singleton.GetInstance()._ReScaleAllSprites)
		{
			Singleton.GetInstance()._ReScaleAllSprites = false;
			Singleton.GetInstance()._ShowOptions = true;
			
			Transition trans = _backgroundGroup.AddComponent<Transition>();
			trans.Initialize(false,Application.loadedLevelName);
			
		}
	}
		
	public void CustomCursorToggle()
	{
		Singleton.GetInstance()._customcursor = _checkButtonCustomCursor.GetValue();
	}
	
	public void UseVFXToggle()
	{
		Singleton.GetInstance()._useEffects = _checkButtonUseVFX.GetValue();
	}
	
	#region InputHandler implementation
	
	/// <summary>
	/// Linear scan of the created buttons by exact, case-sensitive name.
	/// </summary>
	private bool CheckIfButtonExists(string name)
	{
		bool rval = false;
		foreach (Button button in _buttonInUI)
		{
			if (name == button._buttonname)
			{
				rval = true;
				break;
			}
		}
		return rval;
	}
	
	public bool MouseDown (float x, float y)
	{
		
		// Buttons are tried in creation order, and the first that reports a hit stops the search.
		// The check buttons are tried only if no button took the press, in the order fullscreen,
		// custom cursor, effects.
		bool rval = false;
		if (_movement.AllowInput() == false){return rval;}
		foreach (Button button in _buttonInUI)
		{
			rval = button.MouseDown(x,y);
			if (rval == true){break;}
		}
		if (rval == false){
			rval = _checkButtonFullScreen.MouseDown(x,y);
		}
		
		if (rval == false){
			rval = _checkButtonCustomCursor.MouseDown(x,y);
		}
		if (rval == false){
			rval = _checkButtonUseVFX.MouseDown(x,y);
		}
		
			
		// Both sliders always receive the press whatever else was hit, and their results do not
		// change the return value; grabbing the SFX slider plays a sample sound, which MouseUp
		// stops.
		if (_sfxSlider.MouseDown(x,y)){
			Singleton.GetInstance().PlaySFX("zombielaugh",true);
		}
		_bgmSlider.MouseDown(x,y);
		
		
		return rval;	
	}
	public void MouseMove (float x, float y)
	{
		if (_movement.AllowInput() == false){return;}
		foreach (Button button in _buttonInUI)
		{
			button.MouseMove(x,y);
		}
		
		_checkButtonFullScreen.MouseMove(x,y);
		_checkButtonCustomCursor.MouseMove(x,y);
		_checkButtonUseVFX.MouseMove(x,y);
		_sfxSlider.MouseMove(x,y);
		_bgmSlider.MouseMove(x,y);
	}
	public bool MouseUp (float x, float y)
	{
		bool rval = false;
		
		if (_movement.AllowInput() == false){return rval;}
		
		// Same first-hit order as MouseDown, but of the check buttons only the fullscreen one
		// receives the release.
		foreach (Button button in _buttonInUI)
		{
			rval = button.MouseUp(x,y);
			if (rval == true){break;}
		}
		if (rval == false){
			rval = _checkButtonFullScreen.MouseUp(x,y);
		}
		
		if (_sfxSlider.MouseUp(x,y)){
			Singleton.GetInstance()._soundManagerGameobject.StopSFX("zombielaugh");
		}
		_bgmSlider.MouseUp(x,y);
		
		return rval;
	}
	#endregion
	
	public void SetVisibility(bool show)
	{
		_visible = show;
		
		// While shown, PROCESS_THIS_LAYER_ONLY routes input to this window alone; hiding pops the
		// same OPTIONS layer.
		_backgroundGroup.SetActiveRecursively(show);
		
		if (show){
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.OPTIONS,this,LayerControl.PROCESS_THIS_LAYER_ONLY);
		}else{
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.OPTIONS);
		}
	}
	
	public bool IsVisible()
	{
		return _visible;
	}
	
	public void Show(bool fromPause = false)
	{
		fromPauseMenu = fromPause;
		
		bool isHalfscreen = false;
		// Label cases: a forced mode shows "nofullscreen". A windowed size at most 800 wide or 600
		// high shows "fullscreen" on the main menu, but elsewhere "fullscreenmain" with the toggle
		// hidden. E.g. an 800x600 window inside a level hides the toggle, while 1024x768 shows the
		// plain label.
		if (_fullscreenText != null){
			
			if (Singleton.GetInstance()._optionsData._fullscreenOnly || Singleton.GetInstance()._optionsData._windowOnly){
				_fullscreenText.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("nofullscreen"));
			}
			else{
	 		if (Singleton.GetInstance()._optionsData._windowedWidth <= 800 || Singleton.GetInstance()._optionsData._windowedHeight <= 600)
			{
				if (Singleton.GetInstance()._sceneType == sceneType.MAINMENU){
					_fullscreenText.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("fullscreen"));
				}
				else{
					_fullscreenText.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("fullscreenmain"));
					isHalfscreen = true;
				}
			}
			else{
				_fullscreenText.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("fullscreen"));
			}
			}
			
		}
				
		_customCursorText.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("customcursor"));
		
		Singleton.GetInstance()._soundManagerGameobject.PlaySFX("windowopen",false);
		
		SetVisibility(true);
		
		// Widgets are re-read from the Singleton on every show; a false flag also sets the OFF
		// state explicitly.
		_bgmSlider.SetValue(Singleton.GetInstance()._BGMvolume);
		_sfxSlider.SetValue(Singleton.GetInstance()._SFXvolume);
		_checkButtonFullScreen.SetValue(Singleton.GetInstance()._fullscreen);
		if (Singleton.GetInstance()._fullscreen == false){
			_checkButtonFullScreen.SetState(checkButtonState.OFF);
		}
		
		if (Singleton.GetInstance()._optionsData._fullscreenOnly || Singleton.GetInstance()._optionsData._windowOnly || isHalfscreen)
		{
			_fullscreenText.SetVisible(false);
			_checkButtonFullScreen.SetVisible(false);
		}
		
		_checkButtonCustomCursor.SetValue(Singleton.GetInstance()._customcursor);
		if (Singleton.GetInstance()._customcursor == false)
		{
			_checkButtonCustomCursor.SetState(checkButtonState.OFF);
		}
		
		
		_checkButtonUseVFX.SetValue(Singleton.GetInstance()._useEffects);
		if (Singleton.GetInstance()._useEffects == false)
		{
			_checkButtonUseVFX.SetState(checkButtonState.OFF);
		}

		// In interior scenes the effects toggle and its label are hidden; otherwise they are shown
		// and re-seeded.
		if (Singleton.GetInstance()._Interior)
		{
			_checkButtonUseVFX.SetVisible(false);
			_useVFXText.SetVisible(false);
		}
		else
		{
			_checkButtonUseVFX.SetVisible(true);
			_useVFXText.SetVisible(true);
			_checkButtonUseVFX.SetValue(Singleton.GetInstance()._useEffects);
			if (Singleton.GetInstance()._useEffects == false)
			{
				_checkButtonUseVFX.SetState(checkButtonState.OFF);
			}
		}
		
		_movement.StartEntry();
		
	}
	public void Hide()
	{
		// Reopens the pause window first when the options were opened from it; the window itself
		// is hidden only when the leave movement ends and calls HideWindow.
		if (fromPauseMenu && Singleton.GetInstance()._pauseWindow != null)
		{
			Singleton.GetInstance()._pauseWindow.Show(false);
		}
		
		_movement.StartLeave();
	}
	
	public void HideWindow()
	{
		SetVisibility(false);
	}
	
	
	public void AdjustBGM()
	{
		// Slider callbacks apply the volume at once and store it in the Singleton; CancelClicked
		// restores both from the saved options.
		Singleton.GetInstance()._soundManagerGameobject.SetVolumeBGM(_bgmSlider.GetValue());
		Singleton.GetInstance()._BGMvolume = _bgmSlider.GetValue();
	}
	public void AdjustSFX()
	{
		Singleton.GetInstance()._SFXvolume = _sfxSlider.GetValue();
		Singleton.GetInstance()._soundManagerGameobject.SetVolumeSFX(Singleton.GetInstance()._SFXvolume);
	}
	
	public void UpdateFullScreen()
	{
		// Syncs only while the toggle is shown, so a hidden toggle keeps its last value.
		if (_checkButtonFullScreen.GetVisible())
		{
		_checkButtonFullScreen.SetValue(Singleton.GetInstance()._fullscreen);
		}
	}
	
	public void Destroy()
	{
		// Buttons drop their callbacks before the root is destroyed; the root is this component's
		// own GameObject, so the component is destroyed with it.
		foreach (Button button in _buttonInUI)
		{
			button.DestroyCallbacks();
		}
		_buttonInUI.Clear();
		
		Destroy(_backgroundGroup);
	}
	
}
