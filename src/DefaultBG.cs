/*
 * Builds and runs the frame shared by every microgame: it reads a layout file of rectangles into
 * background sprites, three-sprite buttons, ten-frame time and hand strips, three-sprite
 * result-logo groups and mood faces, and registers them with a MicrogameTransition that slides the
 * window in and out. Initialize pushes this object as the exclusive MINIGAME input layer, pauses
 * the game and, for the morph types, creates a MicrogameBaseClass. That object is given public
 * hooks such as SetFaceStateByCount, SetFaceLayout and GetInstruction. Update advances the
 * countdown and pumps mouse input to the buttons and the game logic. When time runs out or a state
 * is confirmed, PlayEndState shows the result by popup or logo animation, which chains to
 * StartLeaveTransition and, once the window has left, to DestroyMe. DestroyMe applies the result
 * to the customer, fires the stored reflection callback, releases input and pause, and destroys
 * every sprite and the object itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Registered in Initialize as the handler of the MINIGAME input layer with
/// PROCESS_THIS_LAYER_ONLY, and removed from that layer in DestroyMe.
/// </summary>
public class DefaultBG : MonoBehaviour, InputHandler
{
	/// <summary>
	/// Set by SetCallback and invoked once by ProcessCallBack through reflection; _parent is
	/// cleared after the call, so any later call returns at its null check.
	/// </summary>
	private string					_callbackFunction;
	private object					_parent;
	private object[]				_parameters;
	
	private GameObject				_backgroundGroup;				// object that holds this screen state background and ui
	private Sprite					_zombieFace;
	private Sprite					_moodFrame;
	/// <summary>
	/// Seconds of play counted by Update; divided by _timer it gives the 0..1 progress that selects
	/// the time slice.
	/// </summary>
	private float					_polled;
	/// <summary>
	/// Slice index last shown by UpdateSlice; it starts at 0, so a progress index of 0 changes
	/// nothing until the first step to 1.
	/// </summary>
	private int						_lastIndex;

	private List<Button>			_buttonInUI = new List<Button>() ;
	private List<Sprite>			_timesliceList = new List<Sprite>() ;
	private List<Sprite>			_handsliceList = new List<Sprite>() ;
	/// <summary>
	/// Mood sprites in layout order: index 0 is shown for HAPPY, 1 for NORMAL, and 2 upward are the
	/// sad variants picked at random.
	/// </summary>
	private	List<Sprite>			_facesStates = new List<Sprite>();
	/// <summary>
	/// Result logos, read by PlayEndState, DisplayMe and ExitLogo with the numeric value of
	/// _currentState as the index, so their layout order has to follow the face state order.
	/// </summary>
	private List<Sprite>			_endingStates = new List<Sprite>();
	/// <summary>
	/// Holds one rect for every mg_zombie node in layout order, so SetFaceLayout can look one up by
	/// index even though only one zombie sprite is created.
	/// </summary>
	private List<Rect>				_zombieFaceRects = new List<Rect>();
	/// <summary>
	/// Layout rect of each mood sprite relative to the face area; SetFaceLayout adds the area's
	/// offset to it.
	/// </summary>
	private Dictionary<Sprite,Rect>	_moodFaceRects = new Dictionary<Sprite,Rect>();
	/// <summary>
	/// Filled in Initialize with Add, which throws on a duplicate key, so Initialize can run only
	/// once per instance.
	/// </summary>
	private Dictionary<eMinigamesType,string> instructionID = new Dictionary<eMinigamesType,string>();
	
	public eFaceStates					_currentState;				// face index state
	public bool							_endState;					// is this minigame ended
	public GameObject					_miniGamegroup;				// object that holds this screen game object
	
	private MicrogameBaseClass			_minigameManager;			// object that handle the customer brain of this minigame
	
	public Customer						customer;
	public Vector2						offset;
	public Button						_doneButton;				// button that autocheckes and manually allows user to exit microgame
	public Sprite						_doneButtonBG;				// background ofr the done button
	private eMinigamesType				_minigameType = eMinigamesType.UNDEFINED;
	
	/// <summary>
	/// Seconds before Update forces PlayEndState; with 100 and ten slices, each slice lasts 10
	/// seconds.
	/// </summary>
	public float						_timer=100;					// level time of each microgame
	public Rect							_headerRect = new Rect(0f,0f,150f,50f);
	/// <summary>
	/// True only for MAKEUP2, CASKET and PHOTO; reaching HAPPY then ends the game at once, even
	/// through SetFaceStateByCount.
	/// </summary>
	private bool						_autoExit;					// auto exit uon last tageted comppleted
	/// <summary>
	/// Each element's z is _layerNumber * 0.001, so each increment moves the next sprite by 0.001,
	/// and the +100 used for slices and the relaxed sprite moves it by 0.1.
	/// </summary>
	private int							_layerNumber;				// layer initializer. increments every sprite is added
	/// <summary>
	/// Z of the header text; CreateHeader sets it 0.1 beyond the header bubble's own z.
	/// </summary>
	private float						_headerLayer = 100;
	/// <summary>
	/// Cash reward read in GetInstruction; it stays 0 if GetInstruction never runs, and DestroyMe
	/// adds all of it for HAPPY or half for NORMAL.
	/// </summary>
	private float						bonus;
	/// <summary>
	/// Written by SetDress; for SUITUP, DestroyMe stores it plus one as the customer's dress code
	/// unless it is -1.
	/// </summary>
	private int							_dress;
	private Sprite						_headerSprite;
	/// <summary>
	/// Popup started by PlayEndState; after the game ends, Update keeps ticking only this popup.
	/// </summary>
	private string						_activeAnimatedPopup = string.Empty;
	
	public bool							_withTutorials;					// for tutorials
	public CustomerDetails				_zombiedetails;					// customer details
	
	public MicrogameTransition			_movement;						// microgame UI tarnsition
    private BlackOverlay                _blackOverlay;                  // overlay that render black when microgame start/end for smooth transition
    /////////////////////////////////////////
	
	public void SetDress(int p)
	{
		_dress = p;
	}
	/// <summary>
	/// Depends on Awake having created _movement and the group objects. It sets the global flags,
	/// builds the frame from the layout, adds the faces and game logic where the type needs them,
	/// and then starts the entry transition.
	/// </summary>
	public void Initialize(eMinigamesType currentType,CustomerDetails zombiedetails,int difficulty)
	{
		///init
		///
		Singleton.GetInstance()._cursorManager.SetCursor(CursorType.NORMAL);
		// Cleared again in StartLeaveTransition, not in DestroyMe.
		Singleton.GetInstance()._microgameActive = true;
		List<eMinigamesType>	dressupType = new List<eMinigamesType>();
		dressupType.Add(eMinigamesType.MAKEUP2);
		dressupType.Add(eMinigamesType.CASKET);
		dressupType.Add(eMinigamesType.PHOTO);
		_zombiedetails 					= (zombiedetails);
		_autoExit 						= dressupType.Contains(currentType);
		// Paired with PopLayer and GlobalResume in DestroyMe; until then, only this layer receives
		// input.
		Singleton.GetInstance()._inputManager		.PushLayer(eInputLayers.MINIGAME,this,LayerControl.PROCESS_THIS_LAYER_ONLY);
		Singleton.GetInstance().GlobalPause();
		// Created here on demand because PrepareTutorials and DestroyMe call into it without a
		// null check.
		if(Singleton.GetInstance()._tutorialManager ==  null)
			Singleton.GetInstance()._tutorialManager 	=  new TutorialManager();
        Singleton.GetInstance()._tutorialManager	.SetEventAccept("MinigameStarted");
		offset = new Vector2(0,0);
		////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////
		List<Sprite> 	timeslice 	= null;
		List<Sprite> 	handslice 	= null;
		List<Sprite2D>	buttonList 	= null;
		List<Sprite>	state		= null;
		GameObject 		_grouper 			= null;
		Button 			button 				= null;
		string 			buttonName 			= null;
		////////////////////////////////////////////////////////////
		List<eMinigamesType>	morphMinigames = new List<eMinigamesType>();
		morphMinigames.Add(eMinigamesType.FORMALIN);
		morphMinigames.Add(eMinigamesType.CASKET);
		morphMinigames.Add(eMinigamesType.SUITUP);
		morphMinigames.Add(eMinigamesType.ZOMBIFIX);
		morphMinigames.Add(eMinigamesType.FACEFIX);
		morphMinigames.Add(eMinigamesType.MAKEUP2);
		morphMinigames.Add(eMinigamesType.FEEDING);
		morphMinigames.Add(eMinigamesType.VOODOO);
		morphMinigames.Add(eMinigamesType.PHOTO);
		///
		///
		instructionID.Add(eMinigamesType.FORMALIN,		"infoFormalin");
		instructionID.Add(eMinigamesType.CASKET,		"infoCasket");
		instructionID.Add(eMinigamesType.SUITUP,		"infoSuitUp");
		instructionID.Add(eMinigamesType.ZOMBIFIX,		"infoZombiFix");
		instructionID.Add(eMinigamesType.FACEFIX,		"infoFaceFix");
		// MAKEUP2 shows the same instruction text as FACEFIX.
		instructionID.Add(eMinigamesType.MAKEUP2,		"infoFaceFix");
		instructionID.Add(eMinigamesType.FEEDING,		"infoFeed");
		instructionID.Add(eMinigamesType.VOODOO,		"infoVoodoo");
		instructionID.Add(eMinigamesType.UNDEFINED,		"microPlaceHolder");
		instructionID.Add(eMinigamesType.PHOTO,			"infoPhoto");
		///
		///
		string 		baseName 			= morphMinigames.Contains(currentType) ? "MicroBG" : "MicroBGTemplate";
		List<XmlNode> nodes_mn 			= XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/"+baseName,"Canvas","Rectangle");
		//////////////////////////////////
		_layerNumber = ConsVariable.MiniGamesZ*1000;
        XmlNode node;
        // The name tests run in this order: black overlay, header bubble, button sprites, relaxed
        // sprite, and otherwise a plain sprite whose z depends on whether it is a time, slice or
        // hand part.
        for (int i = 0; i < nodes_mn.Count; i++)
        {
            node = nodes_mn[i];
            XMLNodeDetails details = XMLParser.GetNodeDetails(node);
            
            // A black node becomes the overlay instead of a sprite; the unconditional Show at the
            // end of Initialize needs the layout to contain one.
            if (details._name.Contains("black"))
            {
                _blackOverlay = new BlackOverlay();
                _blackOverlay.Initialize();
                _blackOverlay.SetZPosition(_layerNumber * 0.001f);
                _layerNumber++;
                continue;
            }

			if(CreateHeader(details))
				continue;

            Sprite			tmpSprite 	= null;
			Sprite2D		tmpSpriteBT	= null;
			// Button nodes make a Sprite2D and leave tmpSprite null, so such a node is either
			// taken by ProcessButton or dropped at the null check below.
			if(details._name.Contains("button"))
			{
				tmpSpriteBT = new Sprite2D();
				tmpSpriteBT.InitSprite(details._name, "Images/LevelDetails/Interior/Micro/MicroBG/" + details._filename);
				tmpSpriteBT.SetPosition((details._x + offset.x), details._y + offset.y, details._width, details._height);
			}
            else if(details._name.Contains("relaxed"))
            {
                tmpSprite = new Sprite();
                tmpSprite.InitSprite(details._name, "Images/LevelDetails/Interior/Micro/MicroBG/" + details._filename, null);
                tmpSprite.SetPosition(details._x +offset.x, details._y + offset.y, details._width, details._height);
                tmpSprite.SetZPosition((_layerNumber+100)*0.001f);
                // Visible only in relaxed mode, and lifted by 100 layers like the countdown parts.
                tmpSprite.SetVisible(Singleton.GetInstance()._relaxedMode);
            }
			else
			{
				tmpSprite = new Sprite();
				tmpSprite.InitSprite(details._name, "Images/LevelDetails/Interior/Micro/MicroBG/" + details._filename, null);
				tmpSprite.SetPosition((details._x + offset.x), details._y + offset.y, details._width, details._height);
				// Frame sprites keep their own layer; time, slice and hand parts are offset by 100
				// layers, which is 0.1 in z, away from the frame.
				if(!(details._name.Contains("time") || details._name.Contains("slice") || details._name.Contains("hand")))
				{
					tmpSprite.SetZPosition(_layerNumber * 0.001f);
				}
				else
				{
					tmpSprite.SetZPosition((_layerNumber+100)*0.001f);
				}
			}

			// Supplies _doneButtonBG, which Initialize later hides and positions without a null
			// check, so the layout must contain a quitbg node.
			if(details._name.Contains("quitbg"))
				_doneButtonBG = tmpSprite;
			/////////////////
			_layerNumber ++;
			// Attaches an open group to the background before the current node is handled, so a
			// group opened in one iteration is parented on the next. All four helpers share this
			// one grouper, so each group's members must be consecutive in the layout.
			if(_grouper != null)
				_grouper.transform.parent = _backgroundGroup.transform;
			/////////////////
			if(ProcessButton(ref buttonList, button,ref _grouper, ref buttonName, details, tmpSpriteBT))
				continue;
			if((tmpSprite == null))
				continue;
			if(ProcessTimeSlice(ref timeslice, ref _grouper, details, tmpSprite))
				continue;
			if(ProcessHandSlice(ref handslice,ref _grouper,details,tmpSprite))
				continue;
			if(ProcessEndState(ref state,ref _grouper,details,tmpSprite))
				continue;

			tmpSprite.GetGameObject().transform.parent = _backgroundGroup.transform;
			_movement.AddSpriteToWindow(tmpSprite);
		}
		/////////////////////
		if(currentType != eMinigamesType.FEEDING &&
		   currentType != eMinigamesType.MAKEUP2 &&
		   currentType != eMinigamesType.VOODOO &&
		   currentType != eMinigamesType.SUITUP)
			CreateFaces();
		/////////////////////
		if(morphMinigames.Contains(currentType))
		{
			_minigameManager = new MicrogameBaseClass();
			// Receives the current layer number so its sprites continue the z sequence;
			// ProcessButtonIfVisible then wires the left and right buttons to its current object.
			_minigameManager.Initialize(_layerNumber,_miniGamegroup,this,currentType,zombiedetails,difficulty);
			ProcessButtonIfVisible(currentType);
		}
		/////////////////////
		SetFaceState(eFaceStates.SAD,true);
		// The done button stays hidden until SetFaceStateByCount reports a count of 0.
		_doneButton.SetVisible(false);
		_doneButtonBG.SetVisible(false);
        _doneButton.Set3DWorld(new Vector3(0f, 0f, 110f));
        _doneButtonBG.Set3DWorldPosition(0f, 0f, 110f);
		PrepareTutorials(currentType);
		/////////////////////
		_movement.StartEntry();
		///
		///////////////////
		if(Singleton.GetInstance()._collectibleManager != null)
            Singleton.GetInstance()._collectibleManager._message.SetVisible(false);
		if(Singleton.GetInstance()._customerManager != null)
            Singleton.GetInstance()._customerManager.HideTexts();
		if(Singleton.GetInstance()._particleManager != null)
		{
			// Runs i from 0 to 5 inclusive, six coins; for each Coin sprite that exists, Skip is
			// called on its Bezier motion.
			for (int i = 0; i <= 5; i++) 
			{
				Sprite p = Singleton.GetInstance()._particleManager.GetMovingSprite("Coin" + i);
				if (p != null)
				{
					BezierInterpolation B = p.GetGameObject().GetComponent<BezierInterpolation>();
					B.Skip();
				}
			}
			if(Singleton.GetInstance()._powerupManager != null)
				Singleton.GetInstance()._powerupManager.MouseMove(0,0);
		}
        // Shown last; StartLeaveTransition hides it.
        _blackOverlay.Show();
	}
	/// <summary>
	/// Sets _withTutorials only for types that map to a tutorial name; ZOMBIFIX, FACEFIX, UNDEFINED
	/// and any unlisted type leave it false. While it is true, Update holds the timer near zero,
	/// and ShowQuit or DestroyMe ends the tutorial.
	/// </summary>
	public void PrepareTutorials(eMinigamesType type)
	{
		_withTutorials = false;
		///
		///
		if(type == eMinigamesType.ZOMBIFIX)
		   return;
		///
		///
		string tutorialName = string.Empty;
		///
		switch(type)
		{
			case eMinigamesType.FORMALIN :
				tutorialName = "micro_formalin";
				break;
			case eMinigamesType.MAKEUP2 :
				tutorialName = "micro_makeup";
				break;
			case eMinigamesType.SUITUP :
				tutorialName = "micro_suitup";
				break;
			case eMinigamesType.VOODOO :
				tutorialName = "micro_voodoo";
				break;
			case eMinigamesType.FEEDING :
				tutorialName = "micro_feeding";
				break;
			case eMinigamesType.PHOTO :
				tutorialName = "micro_photo";
				break;
			case eMinigamesType.CASKET :
				tutorialName = "micro_casket";
				break;
		}
		///
		///
		if(tutorialName == string.Empty)
			return;
		///
		///
		///
		_withTutorials = Singleton.GetInstance()._tutorialManager.CheckIfTutorialNeeded(tutorialName);
		if(_withTutorials)
		{
			Singleton.GetInstance()._tutorialManager.ActivateTutorial(tutorialName,this);
			// Update stops counting time while a TUTORIAL_INGAME layer exists; one such layer is
			// popped here right after activation.
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.TUTORIAL_INGAME);
		}
		///
		///
	}
	/////////////////////////////////////////
	/////////////////////////////////////////
	/////////////////////////////////////////
	private bool CreateHeader(XMLNodeDetails det)
	{
		if(det == null)
			return false;
		if(!det._name.Contains("header_bubble"))
			return false;
		//////////////
		_headerSprite = new Sprite();
		_headerSprite.InitSprite(det._name, "Images/LevelDetails/Interior/Micro/MicroBG/" + det._filename, null);
		_headerSprite.SetPosition((det._x), det._y, det._width, det._height);
		_headerSprite.SetZPosition((_layerNumber*0.001f) + 0.1f);
		// The text z is 0.1 beyond the bubble's z, which is itself 0.1 beyond its layer.
		_headerLayer = (_layerNumber*0.001f) + 0.2f;
		_headerSprite.SetVisible(false);
		_headerSprite.SetParentTransform(_miniGamegroup);
		_layerNumber ++;
		return true;
	}
	/// <summary>
	/// Besides the header text, this stores _minigameType and reads bonus, so the type-specific
	/// sounds in PlayEndState and the SUITUP and CASKET rules in DestroyMe take effect only if this
	/// was called. A type without an instructionID entry leaves id empty.
	/// </summary>
	public void GetInstruction(eMinigamesType currentType,Rect header)
	{
		_minigameType = currentType;
		if (_headerSprite != null)
		{
			_headerSprite.SetPosition(header.x, header.y, header.width, header.height);
			_headerSprite.SetVisible(true);
		}
		Text	instruction = new Text();
		string id = string.Empty;
		//check if it is needed to instructions
		if(instructionID.ContainsKey(currentType))
			id = instructionID[currentType];
		//setup font
		switch(currentType)
		{
			case eMinigamesType.CASKET :
			case eMinigamesType.SUITUP :
			case eMinigamesType.VOODOO :
				// These three types use the smaller font; the wrap width is the header width
				// scaled by _ScaleX.
				instruction.TextWithOutline(string.Empty,_miniGamegroup,"FontChizz38",TextWrapMode.RESIZE,(int)(header.width*ConsVariable._ScaleX),1f);
				break;
			default :
				instruction.TextWithOutline(string.Empty,_miniGamegroup,"FontChizz54",TextWrapMode.RESIZE,(int)(header.width*ConsVariable._ScaleX),1f);
				break;
		}
		instruction.SetTextWithResize(Singleton.GetInstance()._stringManager.GetStringFromTable(id));
		// The text is centered in the header with y flipped: a header at y 100 with height 50 has
		// its center at 125, so the text goes at SCREEN_HEIGHT - 125.
		instruction.SetPosition((header.x+header.width/2f),ConsVariable.SCREEN_HEIGHT-(header.y+(header.height/2f)) ,_headerLayer);
		_movement.AddSpriteToWindow(_headerSprite);
		_movement.AddTextToWindow(instruction);
		///
		bonus = Singleton.GetInstance()._minigameManager.GetCash(currentType);
	}
	/// <summary>
	/// Only SUITUP and FEEDING show their arrow buttons; ProcessButton hid them, and here any
	/// button whose name contains left or right is shown and wired to LeftAction or RightAction on
	/// the game logic's current object.
	/// </summary>
	private void ProcessButtonIfVisible(eMinigamesType currentType)
	{
		switch(currentType)
		{
			case eMinigamesType.SUITUP :
			case eMinigamesType.FEEDING :
				foreach(Button b1 in _buttonInUI)
				{
					if(b1._buttonname.Contains("left"))
					{
						b1.SetActionUponClick("LeftAction",_minigameManager.GetCurrentObject());
						b1.SetVisible(true);
					}
					if(b1._buttonname.Contains("right"))
					{
						b1.SetActionUponClick("RightAction",_minigameManager.GetCurrentObject());
						b1.SetVisible(true);
					}
				}
				break;
		}
	}
	/////////////////////////////////////////
	/////////////////////////////////////////
	void Awake()
    {
		_miniGamegroup 						= new GameObject();
		_miniGamegroup		.name 			= "MINIGAME";
		_backgroundGroup 					= new GameObject();
		_backgroundGroup	.name 			= "backgrounds";
		///
		_backgroundGroup	.transform.parent 					= _miniGamegroup.transform ;
        _movement = _backgroundGroup.AddComponent<MicrogameTransition>();
		_movement		.Start();
		_movement		.SetCallbackOnLeave("DestroyMe",this,null);
		///
		if(Singleton.GetInstance()._uiManager != null)
			Singleton.GetInstance()._uiManager.Hide();
		///
		///
		Singleton.GetInstance()._Interior = true;
		if(!Singleton.GetInstance()._isMinigame)
		{
            Singleton.GetInstance()._animatedPopupManager.InitializePopup("ultra_loca",false);
            Singleton.GetInstance()._animatedPopupManager.InitializePopup("grave_job",false);
            Singleton.GetInstance()._animatedPopupManager.InitializePopup("omz",false);
			
			Initialize(eMinigamesType.FORMALIN,Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(0),3);
		}
    }
	/////
	/////
	/////
	public void ProcessCallBack()
	{
		if(_parent == null)
			return ;
		MethodInfo dynMethod;
		dynMethod = _parent.GetType().GetMethod(_callbackFunction);
		if (dynMethod != null)
        	dynMethod.Invoke(_parent, _parameters);
		
		_parent = null;//for safety only single call of callback allowed
	}
	public void SetCallback(object parent,string callbackfunction,object[] param = null)
	{
		_parameters 		= (param);
		_parent 			= (parent);
        _callbackFunction   = (callbackfunction);
	}
	// face state set and play the ending state
	public void SetFaceState(eFaceStates state,bool notEnd = false)
	{
		if(_endState)
			return;
		///
		///
		if(_currentState != state)
		{
			for(int i=0;i<_facesStates.Count;i++)
			{
				_facesStates[i].SetVisible(false);
			}
			if(state == eFaceStates.NORMAL)
				_facesStates[1].SetVisible(true);
			else if(state == eFaceStates.HAPPY)
				_facesStates[0].SetVisible(true);
			else//error state found rendom sad!
			{
				int sad = UnityEngine.Random.Range(2,_facesStates.Count-1);
				_facesStates[sad].SetVisible(true);
			}
		}
		_currentState = state;
		///
		///
		if(!notEnd || (_currentState == eFaceStates.HAPPY && _autoExit))
			PlayEndState();
	}
	/////////////////////////////////////////
	private bool ProcessEndState(ref List<Sprite> state,ref GameObject _grouper,XMLNodeDetails det,Sprite spr)
	{
		bool processed = false;
		//////////////
		if(det._name.Contains("logo") && state == null)
		{
			state = new List<Sprite>();
			_grouper = new GameObject();
			_grouper.name = "endstate "+det._name;
		}
		//////////////
		if(state != null && state.Count < 3)
		{
			spr.SetVisible(false);
			spr.GetGameObject().transform.parent = _grouper.transform;
            spr.SetZPosition(ConsVariable.MiniGamesLogoEnd);
			_endingStates.Add(spr);
			state.Add(spr);
			processed = true;
			if(state != null && state.Count == 3)
			{
				state = null;
				_grouper = null;
			}
		}
		return processed;
	}
	/////////////////////////////////////////
	private void CreateFaces()
	{
		GameObject 		_faceGrouper = new GameObject();
		_faceGrouper	.transform.parent = _miniGamegroup.transform;
		_faceGrouper	.name 			= "zombie Faces";
		List<XmlNode> nodes_mn 			= XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/MicroBG/facelayout","Canvas","Rectangle");
		_layerNumber++;
		foreach(XmlNode node in nodes_mn)
		{
			XMLNodeDetails details = XMLParser.GetNodeDetails(node);
			///
			///
			bool process = true;
			if(details._name.Contains("mg_zombie"))
			{
				process = details._name.Contains("mg_zombie1");
				_zombieFaceRects.Add(new Rect(details._x,details._y,details._width,details._height));
			}
			if(process)
			{
			Sprite			tmpSprite = new Sprite();
			tmpSprite			.InitSprite(details._name, "Images/LevelDetails/Interior/Micro/MicroBG/" + details._filename, null);
			tmpSprite			.SetPosition((details._x ), details._y, details._width, details._height);
			tmpSprite			.SetZPosition((_layerNumber*0.001f) + 1f);
			tmpSprite.GetGameObject().transform.parent = _faceGrouper.transform;
			tmpSprite			.SetVisible(false);
			_layerNumber++;
			/////
			if(details._name.Contains("mg_zombie"))
			{
				_zombieFace = tmpSprite;
			}
			else if(details._name.Contains("mood_"))
			{
				_moodFaceRects.Add(tmpSprite,new Rect(details._x,details._y,details._width,details._height));
				_facesStates.Add(tmpSprite);
			}
			else if(details._name.Contains("moodframe"))
			{
				_moodFrame = tmpSprite;
			}
			}
		}
	}
	/// <summary>
	/// Uses the caller's list itself, so DestroyVariables later destroys and clears those sprites.
	/// Rects pair with sprites by index and must be at least as many, and a sprite that is already
	/// a key makes Add throw.
	/// </summary>
	public void CreateFaces(List<Sprite> _sprites, List<Rect> _rects)
	{
		_facesStates = _sprites;
		for(int i=0;i<_facesStates.Count;i++)
			_moodFaceRects.Add(_facesStates[i],_rects[i]);
	}
	/////////////////////////////////////////
	public void PlayEndState()
	{
		if(_endState)
			return ;
		_endState = true;
		if(Singleton.GetInstance()._useEffects)
		{
			string 	popupName = string.Empty;
			///
			switch(_currentState)
			{
				case eFaceStates.HAPPY :
					popupName = "ultra_loca";
					break;
				case eFaceStates.NORMAL :
					popupName = "grave_job";
					break;
				case eFaceStates.SAD :
					popupName = "omz";
					break;
			}
			///
			Singleton.GetInstance()._animatedPopupManager.SetCallBack(popupName, this, "StartLeaveTransition", null);
			Singleton.GetInstance()._animatedPopupManager.PlayPopup(popupName);
			_activeAnimatedPopup = popupName;
		}
		else
		{
			// The logo moves from its own rect toward (460, 400) over 0.3, and DisplayMe is called
			// when it arrives.
			Sprite		end =_endingStates[(int)_currentState];
			end.GetGameObject().SetActiveRecursively(true);
			PointInterpolate pp = end.GetGameObject().AddComponent<PointInterpolate>();
			///
			///
			pp.toCenter = true;
			pp.Initialize(new Vector2(end.GetRect().x,end.GetRect().y),new Vector2(460f,400f),0.3f,end);
			pp.SetCallback(this,"DisplayMe",null);
		}
		///
		switch(_currentState)
		{
			case eFaceStates.HAPPY :
				if(_minigameType == eMinigamesType.FEEDING)
					Singleton.GetInstance().PlaySFX("microgames/feeding/feeding_nomnom",false);
				else
				{
					if(_zombiedetails != null)
					{
						// Customer indexes 1 and 4 get one happy sound variant and 7 and 8
						// another; every other index, or no details at all, gets the default.
						if((_zombiedetails._index) == 1 || (_zombiedetails._index) == 4 )
							Singleton.GetInstance().PlaySFX("microgames/mg_ultraloca_woman",false);
						else if((_zombiedetails._index) == 7 || (_zombiedetails._index) == 8 )
							Singleton.GetInstance().PlaySFX("microgames/mg_ultraloca_big",false);
						else
							Singleton.GetInstance().PlaySFX("microgames/ultraloca",false);
					}
					else
						Singleton.GetInstance().PlaySFX("microgames/ultraloca",false);

					///
					if(_minigameType == eMinigamesType.SUITUP)
							Singleton.GetInstance().PlaySFX("microgames/clothing/dressup_change",false);
				}
				Singleton.GetInstance()._metricsManager._activeLevelData.ultraLocaCount++;
				break;
			case eFaceStates.SAD :
				Singleton.GetInstance().PlaySFX("microgames/omz",false);
				Singleton.GetInstance()._metricsManager._activeLevelData.omzCount++;
				break;
			// NORMAL and any other state fall here and count as a grave job.
			default :
				Singleton.GetInstance().PlaySFX("microgames/gravejob",false);
				Singleton.GetInstance()._metricsManager._activeLevelData.graveJobCount++;
				break;

		}
		Singleton.GetInstance()._cursorManager.ShowCursor();
		Singleton.GetInstance()._cursorManager.SetCursor(CursorType.NORMAL);
	}
	/// <summary>
	/// Shows the logo, then starts a 0.5 timer on a child object that calls ExitLogo.
	/// </summary>
	public void DisplayMe()
	{
		Sprite		end =_endingStates[(int)_currentState];
		end.SetVisible(true);
		///
		GameObject	tmp = new GameObject();
		tmp.name = "display";
		tmp.transform.parent = end.GetGameObject().transform;
		Countdowntimer count = tmp.AddComponent<Countdowntimer>();
		///
		///
		count.Initialize(0.5f,"ExitLogo",tmp,this,null);
		count.StartTimer();//wait before exit logo
	}
	/// <summary>
	/// Reuses the PointInterpolate that PlayEndState added, so it works only after the logo path;
	/// it moves the logo toward (1024, 768) and then starts the leave transition.
	/// </summary>
	public void ExitLogo()
	{
		Sprite		end =_endingStates[(int)_currentState];
		end.SetVisible(true);
		PointInterpolate pp = end.GetGameObject().GetComponent<PointInterpolate>();
		///
		///
		pp.toCenter = false;
		pp.Initialize(new Vector2(end.GetRect().x,end.GetRect().y),new Vector2(1024f,768f),0.3f,end);
		pp.SetCallback(this,"StartLeaveTransition",null);
	}
	public void StartLeaveTransition()
	{
		// When the window has left, the callback set in Awake calls DestroyMe.
		_movement.StartLeave();
        _blackOverlay.Hide();
        if (Singleton.GetInstance()._collectibleManager != null)
            Singleton.GetInstance()._collectibleManager._message.SetVisible(true);
		if(Singleton.GetInstance()._uiManager != null)
			Singleton.GetInstance()._uiManager.Show();
		Singleton.GetInstance()._microgameActive = false;
	}
	/// <summary>
	/// The order matters here: the reward and patience gain are applied before the stored callback,
	/// the SAD patience loss after it, and the sprites and the object are destroyed last. The final
	/// line uses only the singleton.
	/// </summary>
	public void DestroyMe()
	{
		if(_movement != null)
		{			
			_movement.enabled = false;
			_movement.Destroy();
		}
        if (_blackOverlay != null)
            _blackOverlay.DestroyOverlay();

		if(_withTutorials)
		{
			_withTutorials = false;
			Singleton.GetInstance()._tutorialManager.EndTutorial();
		}
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.MINIGAME);
		Singleton.GetInstance().GlobalResume();
		// Applies only to SUITUP and only after GetInstruction has set _minigameType.
		if(customer != null && _minigameType == eMinigamesType.SUITUP && _dress != -1)
			customer._dressCode = _dress+1;
		bool exit = false;
		if(customer != null)
		{
			///
			///
			if(Singleton.GetInstance()._cheatTasks)
				_currentState = eFaceStates.HAPPY;
			///
			///
			switch(_currentState)
			{
			case eFaceStates.HAPPY :
				customer.IncrementPatienceLevel(1);
				customer._bill+= bonus*1f;
				break;
			case eFaceStates.NORMAL :
				customer._bill+= bonus*0.5f;
				break;
			case eFaceStates.SAD :
				exit = true;
				break;
			}
		}
		Singleton.GetInstance()._isMinigame = false;
		ProcessCallBack();
		// exit can be true only when customer is non-null; a CASKET game never costs patience.
		if(exit == true && _minigameType != eMinigamesType.CASKET)
		{
			customer.DecrementPatienceLevel(true);
		}
		if(_minigameManager != null)
			_minigameManager.DestroyMe();
		DestroyVariables();

		// The group object goes after a 0.01 second delay, while this component is removed at
		// once.
		Destroy(_miniGamegroup,0.01f);
		DestroyImmediate(this);
		Singleton.GetInstance()._tutorialManager.SetEventAccept("EndMicrogame");
	}
	/// <summary>
	/// Destroys the sprites of every button, slice, face and logo list, clears all lists and the
	/// rect dictionary, then destroys the zombie face, mood frame and header when present.
	/// </summary>
	public void DestroyVariables()
	{
		///
		///
		foreach(Button b in _buttonInUI)
		{
			b.DestroySprites();
		}
		foreach(Sprite s in _timesliceList)
		{
			s.DestroySprite();
		}
		foreach(Sprite s in _handsliceList)
		{
			s.DestroySprite();
		}
		foreach(Sprite s in _facesStates)
		{
			s.DestroySprite();
		}
		foreach(Sprite s in _endingStates)
		{
			s.DestroySprite();
		}
		_timesliceList.Clear();
		_handsliceList.Clear();
		_facesStates.Clear();
		_endingStates.Clear();
		_zombieFaceRects.Clear();
		_buttonInUI.Clear();
		_moodFaceRects.Clear();
		if(_zombieFace != null)
			_zombieFace.DestroySprite();
		if(_moodFrame != null)
			_moodFrame.DestroySprite();
		if(_headerSprite != null)
			_headerSprite.DestroySprite();
		///
		///
	}
	/////////////////////////////////////////
	/////////////////////////////////////////
	/////////////////////////////////////////
	private bool ProcessTimeSlice(ref List<Sprite> timeslice,ref GameObject _grouper,XMLNodeDetails det,Sprite spr)
	{
		bool processed = false;
		//////////////
		if(det._name.Contains("timeslice") && timeslice == null)
		{
			timeslice = new List<Sprite>();
			_grouper = new GameObject();
			_grouper.name = "timesliece "+det._name;
		}
		//////////////
		if(timeslice != null && timeslice.Count < 10)
		{
			spr.SetVisible(false);
			spr.GetGameObject().transform.parent = _grouper.transform;
			_timesliceList.Add(spr);
			timeslice.Add(spr);
			processed = true;
			if(timeslice != null && timeslice.Count == 10)
			{
				timeslice = null;
				_grouper = null;
			}
			_movement.AddSpriteToWindow(spr);
		}
		return processed;
	}
	
	/// <summary>
	/// Works like ProcessTimeSlice for the handslice strip of ten frames.
	/// </summary>
	private bool ProcessHandSlice(ref List<Sprite> handslice,ref GameObject _grouper,XMLNodeDetails det,Sprite spr)
	{
		bool processed = false;
		//////////////
		if(det._name.Contains("handslice") && handslice == null)
		{
			handslice = new List<Sprite>();
			_grouper = new GameObject();
			_grouper.name = "handslice "+det._name;
		}
		//////////////
		if(handslice != null && handslice.Count < 10)
		{
			spr.SetVisible(false);
			spr.GetGameObject().transform.parent = _grouper.transform;
			_handsliceList.Add(spr);
			handslice.Add(spr);
			processed = true;
			if(handslice != null && handslice.Count == 10)
			{
				handslice = null;
				_grouper = null;
			}
			_movement.AddSpriteToWindow(spr);
		}
		return processed;
	}
	/// <summary>
	/// Handles Sprite2D nodes only. The first button node opens a group and names it, and every
	/// three sprites become one Button labeled by that name. A node is rejected only when no group
	/// is open and its name lacks button.
	/// </summary>
	private bool ProcessButton(ref List<Sprite2D> buttonList,Button button,ref GameObject buttonGroup,ref string buttonName,XMLNodeDetails det,Sprite2D spr)
	{
		bool processed = false;
		///
		if(spr == null)
			return processed;
		///
		///
		if(det._name.Contains("button") && buttonList == null)
		{
			buttonList = new List<Sprite2D>();
			buttonName = det._name;
			buttonGroup = new GameObject();
			buttonGroup.name = "button "+det._name;
		}
		///
		///
		if(buttonList != null && buttonList.Count < 3)
		{
			spr.AddBoundingBoxBasedTexture();
			buttonList.Add(spr);
			spr.GetGameObject().transform.parent = buttonGroup.transform;
			processed = true;
			///
			if(buttonList != null && buttonList.Count == 3)
			{
				///
				///
				button = new Button(buttonList,50);
				// Callbacks match exact names, while the label choice below tests with Contains.
				SetCallBackForButton(button,buttonName);
				button._buttonname = buttonName;
				///
				if(buttonName.Contains("left") || buttonName.Contains("right") ) 
				{
					button.SetVisible(false);
				}
				else if(buttonName.Contains("quit"))
				{
					button.SetText("done",buttonGroup,"FontChizz38");
				}
				else if(buttonName.Contains("happybuttonclick"))
				{
					button.SetText("happy",buttonGroup,"FontChizz38");
				}
				else if(buttonName.Contains("normalbuttonclick"))
				{
					button.SetText("normalsmile",buttonGroup,"FontChizz38");
				}
				else if(buttonName.Contains("sadbuttonclick"))
				{
					button.SetText("sad",buttonGroup,"FontChizz38");
				}
				///
				_buttonInUI.Add(button);
				_movement.AddButtonToWindow(button);
				buttonList = null;
				buttonGroup = null;
			}
		}
		return processed;
	}
	
	///////////////////////////////////
	private void UpdateSlice(int idx)
	{
		if(idx == _lastIndex)
			return;
		//////////////////////////////
		_handsliceList[_lastIndex]		.SetVisible(false);
		_lastIndex = idx;
		for(int i=0;i<idx;i++)
		{
			_timesliceList[i].SetVisible(true);
		}
		if(idx >= _handsliceList.Count)
			idx = 0;
		_handsliceList[idx]		.SetVisible(true);
	}
	/////////////////////////////////////////
	/////////////////////////////////////////
	/////////////////////////////////////////
	void Update()
    {
		if(_minigameManager != null)
		{
			_minigameManager.AlwaysUpdate();
		}
		if(Singleton.GetInstance()._autoPaused)
		{
			Singleton.GetInstance()._inputManager.MouseMove();
			Singleton.GetInstance()._inputManager.MouseDown();
			Singleton.GetInstance()._inputManager.MouseUp();
			return;
		}
		if(Singleton.GetInstance()._tutorialManager != null)
		{
			Singleton.GetInstance()._tutorialManager.Update();
		}
		///
		///
		if(_endState)
		{
			Singleton.GetInstance()._animatedPopupManager.Update(_activeAnimatedPopup);
			return;
		}
		if(!_movement.AllowInput())
			return;
		///
		///
		float value = _polled/_timer;
		if(value < 1f)
		_polled += Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME)?0:Time.deltaTime;
		else
		{
			PlayEndState();
			value = 1f;
		}
		// With tutorials or relaxed mode, _polled is reset each frame, so value stays near zero
		// and time never runs out.
		if(_withTutorials || Singleton.GetInstance()._relaxedMode)
		{
			_polled = 0.01f;
		}
		///
		///
		int idx = (int)(value/(1f/_timesliceList.Count));
		UpdateSlice(idx);
		Singleton.GetInstance()._inputManager.MouseMove();
		Singleton.GetInstance()._inputManager.MouseDown();
		Singleton.GetInstance()._inputManager.MouseUp();//for buttons
		if(_minigameManager != null)
		{
			_minigameManager.Update();
		}
    }
	
	/////
	///
	///	face by count
	/// via Microgame
	///
	public void SetFaceStateByCount(int count)
	{
		eFaceStates temp = eFaceStates.SAD;
		//////
		switch(count)
		{
		case 0:
			temp = eFaceStates.HAPPY;
			Singleton.GetInstance()._tutorialManager.SetEventAccept("HappyState");
			_doneButton.SetVisible(true);
			_doneButtonBG.SetVisible(true);
			break;
		case 1:
			temp = eFaceStates.NORMAL;
			break;
		default :
			temp = eFaceStates.SAD;
			break;
		}
		SetFaceState(temp,true);
	}
	public void ShowQuit()
	{
		// Confirms the current state by calling SetFaceState with notEnd false, which runs
		// PlayEndState.
		SetFaceState(_currentState,false);///states HAPPY,NORMAL,SAD expected! No NONE STATE EXPECTED
		if(_withTutorials)
		{
			_withTutorials = false;
			Singleton.GetInstance()._tutorialManager.EndTutorial();
		}
	}
	/// <summary>
	/// The quit button becomes _doneButton. Each mood button calls SetFaceState through reflection
	/// with notEnd false, so one click sets that face and ends the game.
	/// </summary>
	public void SetCallBackForButton(Button button,string name)
	{
		if(name == "quitbuttonclick")
		{
			button.SetActionUponClick("ShowQuit",this);
			_doneButton = button;
		}
		if(name == "normalbuttonclick")
		{
			object[] val = new object[2] {eFaceStates.NORMAL,false};
			button.SetActionUponClick("SetFaceState",this,val);
		}
		if(name == "sadbuttonclick")
		{
			object[] val = new object[2] {eFaceStates.SAD,false};
			button.SetActionUponClick("SetFaceState",this,val);
		}
		if(name == "happybuttonclick")
		{
			object[] val = new object[2] {eFaceStates.HAPPY,false};
			button.SetActionUponClick("SetFaceState",this,val);
		}
	}
	/// <summary>
	/// Ignored while the transition blocks input. The first button that reports handling the press
	/// stops the loop; otherwise the press goes to the game logic, and the return value reflects
	/// only the buttons.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		bool eventProcessed = false;
		if(!_movement.AllowInput())
			return eventProcessed;
		foreach(Button b in _buttonInUI)
		{
			eventProcessed = b.MouseDown(x, y);
			if(eventProcessed)
				break;
		}
		if(!eventProcessed)
		{
			if(_minigameManager != null)
			{
				_minigameManager.MouseDown(x, y);
			}
		}
		return eventProcessed;
	}
	/// <summary>
	/// Not gated by the transition, so every button still gets hover updates during entry and
	/// leave.
	/// </summary>
	public void MouseMove(float x, float y)
	{
		foreach(Button b in _buttonInUI)
		{
			b.MouseMove(x, y);
		}
		if(_minigameManager != null)
		{
			_minigameManager.MouseMove(x, y);
		}
	}
	public bool MouseUp(float x, float y)
	{
		bool eventProcessed = false;
		if(!_movement.AllowInput())
			return eventProcessed;
		foreach(Button b in _buttonInUI)
		{
			eventProcessed = b.MouseUp(x, y);
			if(eventProcessed)
				break;
		}
		if(!eventProcessed)
		{
			if(_minigameManager != null)
			{
				_minigameManager.MouseUp(x, y);
			}
		}
		return eventProcessed;
	}
	///
	///
	public void SetFaceLayout(Rect rec,int idx)
	{
		if(_zombieFace == null)
			return;
		_zombieFace.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Interior/Micro/MicroBG/mg_zombie"+(idx+1)));
		_zombieFace.SetPosition(_zombieFaceRects[idx].x+rec.x,_zombieFaceRects[idx].y+rec.y,_zombieFaceRects[idx].width,_zombieFaceRects[idx].height);
		_zombieFace.SetVisible(true);
		_movement.AddSpriteToWindow(_zombieFace);

		
		foreach(Sprite s in _facesStates)
		{
			Rect r = _moodFaceRects[s];
			s.SetPosition(r.x+rec.x,r.y+rec.y,r.width,r.height);
			s.SetVisible(false);
			_movement.AddSpriteToWindow(s);
		}
		_moodFrame.SetPosition(rec.x,rec.y,rec.width,rec.height);
		_moodFrame.SetVisible(true);
		_movement.AddSpriteToWindow(_moodFrame);
		///
		_facesStates[0].SetVisible(true);
	}
}
