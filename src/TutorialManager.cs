/*
 * Loads every tutorial from XML into lists of steps when constructed, then runs one tutorial at a
 * time as an input layer on the input manager. ActivateTutorial marks the tutorial completed,
 * builds the shared UI objects through CreateTutorialObjects and pushes the TUTORIAL_INGAME layer.
 * ActivateNodes then shows the steps whose nodeNumber equals _nodeIdx and keeps them in
 * _nodesToTest. Mouse handlers, Update polling of _eventAccepted and the done button all advance
 * through UpdateNode, which ends the tutorial once _nodeIdx passes the highest step number.
 * Interior scenes show a TutorialPaper; other scenes use a sliding WindowMovement window with a
 * background, header and done button. Callbacks are registered by method name, so renaming
 * ActivateNodes, HideBG or DonePressed breaks them.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Implements InputHandler so the whole manager can be pushed as an input layer; events it does not
/// consume are passed on to the scene handler given to ActivateTutorial.
/// </summary>
internal class TutorialManager : InputHandler
{
	public Text							_tutorialText;
	public Text							_tutorialHeader;
	public Sprite2D						_tutorialbg;
	public AnimatedSprite				_arrow;
	public bool							_hasContinue;
	
	//*****PRIVATE VARIABLES *****//
	private GameObject					_tutorialGameObj;
	/// <summary>
	/// Tutorial name mapped to its steps in XML order; a step's _index is its position in this
	/// list, which ChangeHitBoxOfNode matches against.
	/// </summary>
	private Dictionary<string,List<TutorialNode>> 		_tutorialNodes = new Dictionary<string,List<TutorialNode>>();
	/// <summary>
	/// The same list object that is stored in _tutorialNodes, not a copy, so edits made through it
	/// (such as SetActiveNodePosition) change the stored step.
	/// </summary>
	private List<TutorialNode>			_active;
	/// <summary>
	/// Highest nodeNumber per tutorial. Step numbers need not be contiguous, and several steps can
	/// share a number and then show together.
	/// </summary>
	private Dictionary<string, int>		_nodeIdxMax = new Dictionary<string, int>();
	private int							_nodeIdx;
	/// <summary>
	/// Set by SetEventAccept; a step whose _eventcommand equals this string may advance. It is
	/// reset to empty once used.
	/// </summary>
	private string						_eventAccepted = string.Empty;
	
	private string						_activeTutorial = string.Empty;
	
	private Vector2						_mousepos;
	private InputHandler				_scriptInputHandler;
	/// <summary>
	/// Steps of the current step number; MouseDown, MouseUp and Update only test these.
	/// </summary>
	private List<TutorialNode>			_nodesToTest = new List<TutorialNode>();
	private Text						_continueText;
	private float						_blinkTimer;
	
	private Button						_doneButton;
	private MoveableEntity				_arrowTarget;
	/// <summary>
	/// True when the layer was pushed letting input fall through because a pre-tutorial zombie
	/// existed; Update narrows the layer to this layer only once that zombie is gone.
	/// </summary>
	private bool						_needTutorialLayerUpdate;
	/// <summary>
	/// Records a press while an UPDATE_TEXT step is current, so MouseUp advances only on a full
	/// press and release pair.
	/// </summary>
	private bool						_isMouseDownOnTutorialText;
	
	private AnimatedSprite				_tutorialAnimBg;
	private WindowMovement				_movement;
	private TutorialPaper				_tutorialDisplay;
	/// <summary>
	/// Layer control saved by PrepareContinueText before it forces this-layer-only input;
	/// ActivateNodes restores it on the next step.
	/// </summary>
	private LayerControl				_previousLayerControl;
	/// <summary>
	/// Pending tutorial queued by NotifyManagerPlayTutorial; ActivateTutorial plays it when called
	/// with a null name.
	/// </summary>
	public string						_tutorialToplay = string.Empty;
	//*****PRIVATE VARIABLES *****//
	
	public TutorialManager()
	{
		_needTutorialLayerUpdate = false;
		_tutorialGameObj = new GameObject();
		_tutorialGameObj.name = "Tutorials"; 	
		
		// Each Tutorial element needs a "name" attribute; Dictionary.Add throws if two tutorials
		// share a name.
		List <XmlNode> XMLdata = XMLParser.ParseXMLByElementName("tutorial", "Tutorials", "Tutorial");
		foreach(XmlNode root in XMLdata)
		{
			string tutorialName = root.Attributes.GetNamedItem("name").Value;
			_tutorialNodes.Add(tutorialName, new List<TutorialNode>());
			_nodeIdxMax.Add(tutorialName, 0);
			// Only TutorialNode children become steps; any other child element is ignored.
			foreach(XmlNode node in root)
			{
				if(node.Name =="TutorialNode")
				{
					XmlAttributeCollection attributes = node.Attributes;
					TutorialNode tutorialNode = new TutorialNode();
					Aabb2 tutorialNodeRect = new Aabb2();
					// Parsed with the invariant culture so values such as "1.5" read the same
					// under any system locale.
					Vector2 pos = new Vector2(System.Single.Parse(attributes.GetNamedItem("x").Value, System.Globalization.CultureInfo.InvariantCulture), 
											  System.Single.Parse(attributes.GetNamedItem("y").Value, System.Globalization.CultureInfo.InvariantCulture));
					Vector2 wh = new Vector2(System.Single.Parse(attributes.GetNamedItem("w").Value, System.Globalization.CultureInfo.InvariantCulture), 
											  System.Single.Parse(attributes.GetNamedItem("h").Value, System.Globalization.CultureInfo.InvariantCulture));
					// (-1,-1) means the step has no arrow; ActivateNodes checks _arrowStart.x
					// against -1. Only ArrowX is tested, so a step with it must also carry ArrowY,
					// ArrowEndX and ArrowEndY.
					Vector2 arrowStart = new Vector2(-1,-1);
					Vector2 arrowEnd = new Vector2(-1,-1);
					if(attributes.GetNamedItem("ArrowX") != null)
					{
						arrowStart.x = System.Single.Parse(attributes.GetNamedItem("ArrowX").Value, System.Globalization.CultureInfo.InvariantCulture);
						arrowStart.y = System.Single.Parse(attributes.GetNamedItem("ArrowY").Value, System.Globalization.CultureInfo.InvariantCulture);
						arrowEnd.x = System.Single.Parse(attributes.GetNamedItem("ArrowEndX").Value, System.Globalization.CultureInfo.InvariantCulture);
						arrowEnd.y = System.Single.Parse(attributes.GetNamedItem("ArrowEndY").Value, System.Globalization.CultureInfo.InvariantCulture);
					}
					
					// Turns width and height into the far corner before building the box. For
					// x=100, y=50, w=200, h=40 the box contains (100,50) and (300,90).
					wh.x += pos.x;
					wh.y += pos.y;
					tutorialNodeRect.AddToContain(pos);
					tutorialNodeRect.AddToContain(wh);
					tutorialNode.hitbox = tutorialNodeRect;
					tutorialNode.textPosition.x = System.Single.Parse(attributes.GetNamedItem("textX").Value, System.Globalization.CultureInfo.InvariantCulture);
					tutorialNode.textPosition.y = System.Single.Parse(attributes.GetNamedItem("textY").Value, System.Globalization.CultureInfo.InvariantCulture);
					tutorialNode.textId = attributes.GetNamedItem("textID").Value;
					tutorialNode.nodeNumber = int.Parse(attributes.GetNamedItem("nodeIdx").Value);
					// updateAt is stored as an integer and cast straight to tutorialEventType,
					// which decides which mouse event can complete the step.
					tutorialNode.updatetype = (tutorialEventType) int.Parse(attributes.GetNamedItem("updateAt").Value);
					tutorialNode._eventcommand = attributes.GetNamedItem("event").Value;
					tutorialNode._arrowEnd = arrowEnd;
					tutorialNode._arrowStart = arrowStart;
					if(_nodeIdxMax[tutorialName] < tutorialNode.nodeNumber)
					{
						_nodeIdxMax[tutorialName] = tutorialNode.nodeNumber;
					}
					tutorialNode._index = _tutorialNodes[tutorialName].Count;
					_tutorialNodes[tutorialName].Add(tutorialNode);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true only when the name is defined in the XML and is not already in the active
	/// profile's completed list.
	/// </summary>
	public bool CheckIfTutorialNeeded(string name)
	{
		bool ret = true;
		if(ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Contains(name))
		{
			ret = false;
		}
		if( !_tutorialNodes.ContainsKey(name))
		{
			ret = false;
		}
		return ret;
	}
	
	/// <summary>
	/// Removing the name from the completed list lets ActivateTutorial play it again.
	/// </summary>
	public void ForceTutorialNeeded(string name)
	{
		if(ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Contains(name))
		{
			ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Remove(name);
		}
	}
	
	//Activate tutorial by name

	public void ActivateTutorial( string name, InputHandler scene)
	{
		// A null name plays the tutorial queued by NotifyManagerPlayTutorial and clears the queue.
		if(name == null)
		{
			name = _tutorialToplay;
			_tutorialToplay = string.Empty;
		}
		
		//We have played this tutorial
		if(ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Contains(name))
		{
			return;
		}
		
		if(!_tutorialNodes.ContainsKey(name))
		{
			Debug.LogWarning("TUTORIALNODES DOES NOT CONTAIN " + name );
			return;
		}
		
		// UI objects are built before anything else, because the loop below and ActivateNodes use
		// _tutorialText, _tutorialHeader, _movement and _tutorialDisplay.
		CreateTutorialObjects();
		
		// The tutorial counts as completed as soon as it starts, so leaving it part way does not
		// replay it.
		if(!ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Contains(name))
		{
			ProfileManager.GetInstance().GetActiveProfile()._tutorialsComlpleted.Add(name);
		}
		
		_activeTutorial = name;
		_active = _tutorialNodes[name];
		_nodeIdx = 0;
		_scriptInputHandler = scene;
		
		// Creates the text of every step up front. Outside interiors the header gets the same
		// position on each pass; in interiors the first step places the background.
		for(int i = 0 ; i < _active.Count; ++i)
		{
			TutorialNode tutNode = _active[i];
			tutNode.CreateTexts(_tutorialText);
			if( ! Singleton.GetInstance()._Interior)
			{
				_tutorialHeader.SetPosition(ConsVariable.SCREEN_WIDTH/2,
					_tutorialbg.GetPixelInset().yMax - 150f, ConsVariable.TutorialLayer);
				_movement.SetTextPosition(_tutorialHeader, false);
			}
			if(i == 0 && Singleton.GetInstance()._Interior)
			{
				SetTutorialBGPosition(tutNode);
			}
		}
		
		if( Singleton.GetInstance()._tutorialLevel &&  _activeTutorial == "when_zombie_did_wake")
		{
			Customer zombie = Singleton.GetInstance()._customerManager.GetCustomerbyId(1);
			if(!zombie.IsWalking())
			{
				zombie.WakeUpTutorialZombie();
			}
		}
		
		// Shows step 0, the step _nodeIdx was just reset to.
		ActivateNodes();
		
		// PROCESS_BELOW_LAYERS lets input reach lower layers too, so the game stays playable under
		// the tutorial; otherwise only this layer receives input.
		if(Singleton.GetInstance()._preTutorialZombie != null || name == "messy"
				|| name.Contains("when_zombie_did_wake") || _nodeIdx == 6)
		{
			_needTutorialLayerUpdate = (Singleton.GetInstance()._preTutorialZombie != null);
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.TUTORIAL_INGAME, this, LayerControl.PROCESS_BELOW_LAYERS);
		}
		else
		{
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.TUTORIAL_INGAME, this, LayerControl.PROCESS_THIS_LAYER_ONLY);
		}
	}
	
	/// <summary>
	/// Each object is created only when its field is null, so repeated calls reuse what exists and
	/// ResetTutorialObjects makes the next call rebuild. _movement is created first because every
	/// text, button and sprite is registered with it.
	/// </summary>
	public void CreateTutorialObjects()
	{
		if(_tutorialGameObj == null)
		{
			_tutorialGameObj = new GameObject();
		}
		
		if(_movement == null)
		{
			_movement = _tutorialGameObj.AddComponent<WindowMovement>();
			// When the window finishes leaving, ActivateNodes runs again; NeedTutorialRefresh
			// relies on this to show the next step after a slide out.
			_movement.SetCallbackOnLeave("ActivateNodes", this);
			_movement.SetTutorialWindowTime();
		}
		
		GameObject text;
		if(_tutorialText == null)
		{
			_tutorialGameObj.name = "Tutorials"; 
			text = new GameObject();
			text.name = "text in tutorial";
			text.transform.parent = _tutorialGameObj.transform;
			_tutorialText = new Text();
			_tutorialText.NormalText("tutorialText", text, "FontChizz22", TextWrapMode.NEWLINE, 210);
			_tutorialText.SetColor(Color.white);
			if(Singleton.GetInstance()._Interior)
			{
				_tutorialText.SetVisible(false);
			}
			_movement.AddTextToWindow(_tutorialText);
		}
		
		if(_continueText == null)
		{
			_continueText = new Text();
			_continueText.TextWithOutline("continueText", _tutorialGameObj, "FontChizz28", TextWrapMode.RESIZE, 210,1f);
			_continueText.SetVisible(false);
			_hasContinue = false;
			_movement.AddTextToWindow(_continueText);
		}
		
		if(_tutorialHeader == null)
		{
			_tutorialHeader = new Text();
			_tutorialHeader.TextWithOutline("tutorialheader", _tutorialGameObj, "FontChizz34", TextWrapMode.NONE, 100, 1f);
			_tutorialHeader.SetVisible(false);
			_tutorialHeader.SetText( Singleton.GetInstance()._stringManager.GetStringFromTable("tutorialheader"));
			_movement.AddTextToWindow(_tutorialHeader);
		}
		
		// Defaults apply in interior scenes; other scenes center the window at (512,320) and pick
		// the image from the loaded minigame, falling back to "whackA" for unknown names.
		string type = "whackA";
		Vector2 tutorialBG = new Vector2(-300,0);
		bool centerPos = false;
		float alpha= 1.0f;
		
		if(!Singleton.GetInstance()._Interior)
		{
			Dictionary<string, string> minigameImage = new Dictionary<string, string>();
			minigameImage.Add("WHACKA","whackA");
			minigameImage.Add("WHACKB","whackB");
			minigameImage.Add("STONEDEFA","stonedefA");
			minigameImage.Add("STONEDEFB","stonedefB");
			minigameImage.Add("ARRANGEA","arrangeA");	
			minigameImage.Add("ARRANGEB","arrangeB");
			
			tutorialBG.x = 512;
			tutorialBG.y = 320;
			centerPos = true;
			alpha = 1.0f;
			if(minigameImage.ContainsKey(Singleton.GetInstance()._loadedMiniGame))
			{
				type = minigameImage[Singleton.GetInstance()._loadedMiniGame];
			}
		
			_tutorialText.SetAlignment(TextAlignment.Left);
			if(_doneButton == null)
			{
				_doneButton = new Button("button_DONE", "done", new Vector2(430,600), new Vector2(166,58), 
						ConsVariable.TutorialLayer, _tutorialGameObj, "FontChizz38");
				_doneButton.SetActionUponClick("DonePressed", (object)this);
				_movement.AddButtonToWindow(_doneButton);
			}
		}
		
		// Interior and upgrade scenes get no background sprite.
		if(_tutorialbg == null && !Singleton.GetInstance()._Interior
			&& Singleton.GetInstance()._sceneType != sceneType.UPGRADE)
		{
			_tutorialbg = new Sprite2D();
			_tutorialbg.InitSprite("tutorialBG", "Images/LevelDetails/TutorialWindow/" + type);
			_tutorialbg.SetZPosition(ConsVariable.TutorialLayer-0.002f);
			_tutorialbg.SetPosition(tutorialBG.x, tutorialBG.y, centerPos,true);
			_tutorialbg.SetParentTransform(_tutorialGameObj);
			_tutorialbg.SetAlpha(alpha);
			_movement.AddSprite2DToWindow(_tutorialbg);
		}
		if(_tutorialDisplay == null)
		{
			_tutorialDisplay = new TutorialPaper();
			_tutorialDisplay.CreateTutorialWindow(_tutorialGameObj);
		}
		CreateArrow();
	}
	
	/// <summary>
	/// Destroys the tutorial objects and nulls their fields so the next CreateTutorialObjects
	/// builds fresh ones. Destroying _tutorialGameObj also takes the objects parented under it.
	/// </summary>
	public void ResetTutorialObjects()
	{
		if(_arrow != null)
		{
			_arrow.DestroyAnimation();
		}
		if(_tutorialGameObj != null)
		{
			GameObject.Destroy(_tutorialGameObj);
		}
		if(_movement != null)
		{
			_movement.DestroyMovement();
		}
		if(_continueText != null)
		{
			_continueText.DestroyText();
		}
		if(_tutorialDisplay != null)
		{
			_tutorialDisplay.Destroy();
		}
		_movement = null;
		_tutorialGameObj= null;
		_tutorialbg= null;
		_tutorialText= null;
		_continueText= null;
		_tutorialHeader= null;
		_doneButton= null;
		_tutorialAnimBg= null;
		_arrowTarget= null;
		_arrow= null;
		_continueText = null;
		_tutorialDisplay = null;
	}
	
	public void CreateArrow()
	{
		if(_arrow != null)
		{
			return;
		}
		// Parked off screen at (-100,-100) until a step or target places it.
		_arrow = new AnimatedSprite("arrow", "Images/LevelDetails/TutorialWindow/arrow",_tutorialGameObj);
		_arrow.SetZPosition(ConsVariable.EffectsLayer);
		_arrow.SetPosition(-100,-100, false);
		_arrow.Play(true, 0.033f, "main",0,false);
	}
	
	/// <summary>
	/// Coordinates are divided by the screen scale so they compare with hitboxes in reference
	/// space. Input is ignored while the sliding window is animating, except in interiors.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		bool ret = false;
		_mousepos.x = x / ConsVariable._ScaleX;
		_mousepos.y = y / ConsVariable._ScaleY;
		
		if( ! _movement.AllowInput() && !Singleton.GetInstance()._Interior)
		{
			Debug.Log("Movement state: " + _movement._state.ToString() );
			return ret;
		}
		
		// The first step whose hitbox contains the point and whose type reacts to a press takes
		// the event. MOUSEDOWN advances here, while MOUSEDOWNUP only forwards the press and waits
		// for MouseUp.
		for(int i = 0; i < _nodesToTest.Count; ++i)
		{	
			bool type = _nodesToTest[i].updatetype == tutorialEventType.MOUSEDOWN 
					||	_nodesToTest[i].updatetype == tutorialEventType.MOUSEDOWNUP;
			
			//Only reach this if mouse down does not work on the whole screen
			if(_nodesToTest[i].updatetype == tutorialEventType.UPDATE_TEXT)
			{
				_isMouseDownOnTutorialText = true;
			}
			ret = ( _nodesToTest[i].hitbox.Contains(_mousepos) ? type : false);
			if(ret)	
			{
				_scriptInputHandler.MouseDown(x,y);
				//Only reach this while the type is MOUSEDOWN
				if( _nodesToTest[i].updatetype == tutorialEventType.MOUSEDOWN)
				{
					// "none" means no game event is needed; otherwise the step advances only after
					// SetEventAccept reported its event.
					if(_nodesToTest[i]._eventcommand == "none" 
						|| _nodesToTest[i]._eventcommand == _eventAccepted )
					{
						_eventAccepted = string.Empty;
						UpdateNode();
					}
				}
				break;
			}
		}
		
		// The done button always sees the press, whether or not a step took it.
		if(_doneButton != null)
		{
			_doneButton.MouseDown(x,y);
		}
		
		return ret;
	}
	
	/// <summary>
	/// Moves _nodeIdx by value (default 1) and shows that step. Past the last step no node matches,
	/// so _nodesToTest is left empty. With a maximum of 3, advancing from 3 gives 4, which is
	/// greater than 3 and ends the tutorial.
	/// </summary>
	public void UpdateNode(int value = 1)
	{
		_nodeIdx += value;
		ActivateNodes();
		
		if( Singleton.GetInstance()._tutorialLevel && GetActiveTutorial() == "funeraria_level_0")
		{
			// Step 2 points the arrow 50 left of and 140 below customer 0's position, but only
			// while that customer sits idle on an idle seat.
			if( _nodeIdx == 2)
			{
				Customer burger = Singleton.GetInstance()._customerManager.GetCustomerbyId(0);
				if(burger._state == CustomerState.IDLE && burger._atStation != null
						&& burger._atStation._type == stationType.STATION_SEAT
						&& burger._atStation._state == stationState.SEAT_IDLE)
				{
					Vector2 pos = burger._entity.GetPosition();
					SetArrowPosition(pos.x - 50 , pos.y - 140);
					_arrow.SetVisible(true);
				}
			}
			else if(_nodeIdx == 6)
			{
				//Let burger walk
				Customer burger = Singleton.GetInstance()._customerManager.GetCustomerbyId(0);
				burger._state = CustomerState.IDLE;
			}
		}
		
		if(!_nodeIdxMax.ContainsKey(_activeTutorial))
		{
			Debug.LogError("_nodeIdxMax does not contain: " + _activeTutorial);
		}
		if ( _nodeIdx > _nodeIdxMax[_activeTutorial] )
		{
			EndTutorial();
		}
	}
	
	/// <summary>
	/// Pops the tutorial layer. Interior and upgrade scenes just hide the paper; other scenes slide
	/// the window out and hide the background through the HideBG callback once it has left. _arrow
	/// must exist here.
	/// </summary>
	public void EndTutorial()
	{
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.TUTORIAL_INGAME);
		
		if( Singleton.GetInstance()._Interior ||
				Singleton.GetInstance()._sceneType == sceneType.UPGRADE)
		{
			HideTutorialBG();
		}
		else
		{
			_movement.RemoveCallbackOnExit();
			if( ! Singleton.GetInstance()._Interior)
			{
				_movement.SetCallbackOnLeave("HideBG", this);
			}
			_movement.StartLeave();
		}
		
		_arrow.SetVisible(false);
	}
	
	/// <summary>
	/// Jumps to nodenumber by setting one less and advancing once, so the step is shown and the end
	/// check runs. At step 2, SetNode(5) sets 4, then UpdateNode makes it 5. With shouldIncrement
	/// true, a number at or below the current step is ignored.
	/// </summary>
	public void SetNode(int nodenumber, bool shouldIncrement = true)
	{
		if(shouldIncrement)
		{
			if(nodenumber > _nodeIdx)
			{		
				_nodeIdx = nodenumber - 1;
				UpdateNode();
			}
		}
		else
		{
			_nodeIdx = nodenumber - 1;
			UpdateNode();
		}
	}
	
	public void HideBG()
	{
		if(_tutorialbg != null)
		{
			_tutorialbg.SetVisible(false);
		}
	}
	
	//Layered on top of the tutorial input layer. Updates the text according
	//to the node idx
	public void ActivateNodes()
	{
		// May defer the whole refresh until the window has slid out; the leave callback calls this
		// method again.
		if(NeedTutorialRefresh())
		{
			return;
		}
		_nodesToTest.Clear();
		bool nodeWithNoArrow = false;
		
		_arrow.SetVisible(false);
		
		// Restores the layer control that PrepareContinueText overrode for the previous step.
		if(_hasContinue)
		{
			Singleton.GetInstance()._inputManager.UpdateLayer(eInputLayers.TUTORIAL_INGAME, _previousLayerControl);
		}
		_hasContinue = false;
		_continueText.SetVisible(false);
		// Every step with the current number is shown and tested. A textId of "blank" hides the
		// window instead of showing text.
		for(int i = 0; i < _active.Count; ++i)
		{
			if(_active[i].nodeNumber == _nodeIdx)
			{
				_active[i].ActivateText();
				_movement.SetTextPosition(_tutorialText, false);
				
				bool show = _active[i].textId != "blank";
				
				if(show)
				{
					_movement.RemoveCallbackOnEntrance();
					SetTutorialBGPosition(_active[i]);
					PrepareContinueText(_active[i]);
				}
				//Only supports one arrow per step
				if(_active[i]._arrowStart.x != -1 && !nodeWithNoArrow)
				{
					InterpolateArrow(i);
				}
				
				ShowTutorial(show);
				_nodesToTest.Add(_active[i]);
				
				// When several steps share a number, the last one's text is what the paper shows.
				_tutorialDisplay.SetText( Singleton.GetInstance()._stringManager.GetStringFromTable(_active[i].textId));
			}
		}
		
		// Step 6 always opens input to the layers below.
		if(_nodeIdx == 6)
		{
			Singleton.GetInstance()._inputManager.UpdateLayer(eInputLayers.TUTORIAL_INGAME, LayerControl.PROCESS_BELOW_LAYERS);
		}
	}
	
	/// <summary>
	/// Step coordinates have y measured from the top, so y becomes SCREEN_HEIGHT minus
	/// arrowStart.y; x is shifted right by 35.
	/// </summary>
	public void InterpolateArrow(int nodeIdx)
	{
		_arrow.SetPosition(
			_active[nodeIdx]._arrowStart.x + 35, 
			ConsVariable.SCREEN_HEIGHT - _active[nodeIdx]._arrowStart.y, true);
		_arrow.SetVisible(true);
		_arrow.Play(true,0.033f,"main",0,false);
	}
	
	/// <summary>
	/// Returns true when the caller must wait: the window is told to leave, and the leave callback
	/// reruns ActivateNodes. It returns false at once whenever a paper or animated background
	/// exists, or when the window is already hidden.
	/// </summary>
	public bool NeedTutorialRefresh()
	{
		//First nodeIdx is always a BG
		if(_tutorialAnimBg != null)
		{
			return false;
		}
		if(_tutorialDisplay != null)
		{
			return false;
		}
		
		_movement.SetCallbackOnLeave("ActivateNodes", this);
		
		if(_movement._state != windowState.HIDDEN)
		{
			// A window still entering is told to leave as soon as its entrance ends, rather than
			// being interrupted.
			if(_movement._state == windowState.ENTER)
			{
				_movement.SetCallbackOnEntrance("StartLeave", _movement);
			}
			else if(_movement._state == windowState.NORMAL)
			{
				_movement.StartLeave();
			}
			Debug.Log("Trigger Leave");
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Non-interior scenes slide the window in or out; interior scenes toggle the paper instead.
	/// </summary>
	public void ShowTutorial(bool show)
	{
		if( ! Singleton.GetInstance()._Interior)
		{
			if(show)
			{
				_movement.StartEntry();
				_tutorialHeader.SetVisible(true);
			}
			else
			{
				_movement.StartLeave();
			}
			return;
		}
		if(show)
		{
			_tutorialDisplay.SetVisible(true);
		}
		else
		{
			HideTutorialBG();
        }
    }
	
	public void HideTutorialBG()
	{
		if(_tutorialDisplay != null)
		{
			_tutorialDisplay.SetVisible(false);
		}
	}
	
	/// <summary>
	/// Hides every tutorial visual without destroying anything, so the tutorial can be shown again
	/// later.
	/// </summary>
	public void Hide()
	{
		if(_tutorialAnimBg != null)
		{
			_tutorialAnimBg.SetVisible(false);
		}
		
		if(_arrow != null)
		{
			_arrow.SetVisible(false);
		}
		
		if(_tutorialHeader != null)
		{
			_tutorialHeader.SetVisible(false);
		}
		
		if(_tutorialText != null)
		{
			_tutorialText.SetVisible(false);
		}
		
		if(_tutorialDisplay != null)
		{
			_tutorialDisplay.ForceSetVisiblity(false);
		}
	}
	
	/// <summary>
	/// _tutorialAnimBg and _tutorialText must be non-null before OnTutorialBG or OffTutorialBG is
	/// called.
	/// </summary>
	public void OnTutorialBG()
	{
		_tutorialText.SetVisible(true);
		_tutorialAnimBg.GetAnimationController().RemoveCallBack();
		_tutorialAnimBg.GetAnimationController().Play(false,0.033f, "turnon",0,false);
	}
	
	public void OffTutorialBG()
	{
		_tutorialText.SetVisible(false);
		_tutorialAnimBg.GetAnimationController().RemoveCallBack();
		_tutorialAnimBg.SetVisible(false);
		_tutorialDisplay.SetVisible(false);
	}
	
	/// <summary>
	/// Once set, Update calls UpdateArrowPosition each frame, so the arrow follows the entity.
	/// </summary>
	public void SetArrowTarget(MoveableEntity entity)
	{
		//If already has arrow target then seems like entering bldg
		//then it should show the arrow above the target 
		
		//Should be activated only when interior
		
		if(entity == null)
		{
			return;
		}
		
		_arrowTarget = entity;
		if(_arrow == null)
		{
			CreateArrow();
		}
		_arrow.SetVisible(true);
		UpdateArrowPosition();
	}
	
	public void UpdateArrowPosition()
	{
		if(_arrowTarget == null)
		{
			return;
		}
		
		Vector2 targetPos = _arrowTarget._as.GetPosition(false);
		
		if(_arrow == null)
		{
			CreateArrow();
		}
		// The arrow sits 65 left of the target, or 35 left while it moves, and half its raw height
		// below it. For a still target at (400,300) and an 80-high arrow, it goes to (335,260).
		float x = targetPos.x- 65f;
		
		if(_arrowTarget._isMoving)
		{
			x+=30;
		}
		_arrow.SetPosition(x,
			targetPos.y - _arrow.GetSprite(0)._rawSize.y/2,
			false);
		if(! _arrow.GetSprite(0).GetVisibility())
		{
			_arrow.SetVisible(true);
			Debug.Log("Set Arrow Visibility: " +_arrow.GetVisibility() + "   UpdateArrowPosition");
		}
	}
	
	public void SetArrowPosition(float x, float y)
	{
		if(_arrow != null)
		{
			_arrow.SetPosition(x,y, true);
		}
	}
	
	/// <summary>
	/// With no argument any target is dropped; with an entity, the target is dropped only if it is
	/// that entity. The arrow is hidden in both cases.
	/// </summary>
	public void RemoveArrowTarget(MoveableEntity _entity = null)
	{
		if(_entity == null)
		{
			_arrowTarget = null;
		}
		else if(_entity == _arrowTarget)
		{
			_arrowTarget = null;
		}
		
		_arrow.SetVisible(false);
	}
	
	/// <summary>
	/// Only the first step with the current number is moved. The change persists because _active is
	/// the stored list.
	/// </summary>
	public void SetActiveNodePosition(float x, float y)
	{		
		for(int i = 0; i < _active.Count; ++i)
		{
			if(_active[i].nodeNumber == _nodeIdx)
			{
				_active[i].textPosition.x = x;
				_active[i].textPosition.y = y;
				SetTutorialBGPosition(_active[i]);
				return;
			}
		}
	}
	
	//During movement plus for interior
	public void SetTutorialBGPosition(TutorialNode node)
	{
		//Positioning is only done for interior scenes
		if( ! Singleton.GetInstance()._Interior)
		{
			return;
		}		
		float y = ConsVariable.SCREEN_HEIGHT - node.textPosition.y;
		
		if(_tutorialbg != null)
		{
			y -= ((Texture)_tutorialbg.GetTexture()).height /2;
			y +=130f;
			_tutorialbg.SetPosition(node.textPosition.x, y, true, true);
		}
		else if(_tutorialDisplay != null)
		{
			// The paper is placed at the step's text position, and the continue text follows the
			// paper's own text anchor.
			y = node.textPosition.y;
			_tutorialDisplay.SetPosition(node.textPosition.x, node.textPosition.y);
			Vector2 textPos = _tutorialDisplay.GetCCTextPosition();
			_continueText.SetPosition(textPos.x, textPos.y, ConsVariable.TutorialLayer + 0.9f);
		}
		else if(_tutorialAnimBg !=null)
		{
			y = node.textPosition.y;
		}
		
		if(Singleton.GetInstance()._Interior)
		{
			// The header sits 127 above the step's text position.
			_tutorialHeader.SetPosition(node.textPosition.x, node.textPosition.y +127, ConsVariable.TutorialLayer);
		}
		_movement.SetSprite2DPosition(_tutorialbg, false);
		_movement.SetTextPosition(_tutorialHeader, false);
	}
	
	/// <summary>
	/// Works only when an animated background exists. It converts y to bottom-origin screen space,
	/// then puts the continue text at the sprite's horizontal center.
	/// </summary>
	public void SetBGPositionPixelInset(float x, float y, bool center = false)
	{
		if(_tutorialAnimBg == null)
		{
			return;
		}
		Sprite s = _tutorialAnimBg.GetSprite(0);
		Rect r = s.GetPixelInset();
		_tutorialAnimBg.SetBottomPosition(x, ConsVariable.SCREEN_HEIGHT - (y - r.height/2),center);
		r = s.GetPixelInset();
		r.y = ConsVariable.SCREEN_HEIGHT - r.y - r.height;
		_continueText.SetPosition(r.x + r.width/2 - 2, 
								  ConsVariable.SCREEN_HEIGHT - r.y - r.height + 42,
								  ConsVariable.TutorialLayer + 0.09f); 
	}
	
	/// <summary>
	/// _continueType 1 and 2 pick one of two string table keys; 0 or any other value shows no
	/// continue prompt. When a prompt shows, input is limited to this layer until ActivateNodes
	/// restores the saved control.
	/// </summary>
	public void PrepareContinueText(TutorialNode node)
	{
		if(node == null)
		{
			return;
		}
		
		string txtToDisp = string.Empty;
		if(node._continueType == 0)
		{
			return;
		}
		else if(node._continueType == 1)
		{
			txtToDisp = "Cc";
		}
		else if (node._continueType == 2)
		{
			txtToDisp = "Ce";
		}
		
		if(txtToDisp != string.Empty)
		{
			_hasContinue = true;
			_continueText.SetTextWithResize( Singleton.GetInstance()._stringManager.GetStringFromTable(txtToDisp));
			_blinkTimer = 0;
			_continueText.SetVisible(true);
			_movement.SetTextPosition(_continueText, false);
			_previousLayerControl = Singleton.GetInstance()._inputManager.GetLayerControl(
				eInputLayers.TUTORIAL_INGAME);
			Singleton.GetInstance()._inputManager.UpdateLayer(
				eInputLayers.TUTORIAL_INGAME, LayerControl.PROCESS_THIS_LAYER_ONLY);
		}
	}
	
	/// <summary>
	/// Always returns true, so the release never reaches layers below through the return value.
	/// </summary>
	public bool MouseUp(float x, float y)
	{
		bool ret = false;
		_mousepos.x = x / ConsVariable._ScaleX;
		_mousepos.y = y / ConsVariable._ScaleY;
		
		if( ! _movement.AllowInput() && !Singleton.GetInstance()._Interior)
		{
			return ret;
		}
		
		bool hitAnyOne = false;
		for ( int i = 0; i < _nodesToTest.Count; ++i)
		{
			bool tmpret = _nodesToTest[i].hitbox.Contains(_mousepos);
			
			bool type = _nodesToTest[i].updatetype == tutorialEventType.MOUSEDOWNUP 
					||	_nodesToTest[i].updatetype == tutorialEventType.MOUSEUP;
			
			//if _nodesToTest[i].type == UPDATE_TEXT => the tutorial does not allow any input
			//at all. So we cannot do anything, just upgrade the text
			if(_nodesToTest[i].updatetype == tutorialEventType.UPDATE_TEXT)
			{
				if(_isMouseDownOnTutorialText)
				{
					_isMouseDownOnTutorialText = false;
					UpdateNode();
				}
				return true;
			}
			
			if(!hitAnyOne)
			{
				hitAnyOne = tmpret;
			}
			
			ret = (tmpret ? type : false);
			if(ret)
			{
				_scriptInputHandler.MouseUp(x,y);
				if(_nodesToTest[i]._eventcommand == "none" || 
					_nodesToTest[i]._eventcommand == _eventAccepted)
				{
					UpdateNode();
				}
				break;
			}
		}
		
		// When nothing was hit and the first step waits for MOUSEUP, the release is still
		// forwarded so the scene sees a release for its own presses.
		if(!hitAnyOne && (_nodesToTest[0].updatetype == tutorialEventType.MOUSEUP))
		{
			_scriptInputHandler.MouseUp(x,y);
		}
		
		if(_doneButton != null)
		{
			_doneButton.MouseUp(x,y);
		}
		return true;
	}
	
	public void MouseMove(float x, float y)
	{
		_scriptInputHandler.MouseMove(x,y);
		if(_doneButton != null)
		{
			_doneButton.MouseMove(x,y);
		}
	}
	
	/// <summary>
	/// Called by game code when an event happens; Update or the next matching mouse event consumes
	/// it.
	/// </summary>
	public void SetEventAccept(string eventString)
	{
		_eventAccepted = eventString;
	}
	
	public void Update()
	{
		// Polls for the accepted event each frame. After the first match _eventAccepted is empty
		// again, so a later step in the same pass advances only if its command is empty.
		for( int i = 0 ; i <  _nodesToTest.Count; ++i)
		{
			if(_nodesToTest[i]._eventcommand == _eventAccepted)
			{
				_eventAccepted = string.Empty;
				UpdateNode();
			}
		}
		
		// The continue text blinks on a one second cycle: hidden after 0.7 seconds, shown again
		// and reset after 1 second.
		if(_hasContinue)
		{
			_blinkTimer += Time.deltaTime;
			if(_blinkTimer > 0.7f &&_continueText.GetVisible())
			{
				_continueText.SetVisible(false);
			}
			
			if(_blinkTimer > 1f )
			{
				_continueText.SetVisible(true);
				_blinkTimer = 0;
			}
		}
		
		if(_arrow != null)
		{
			UpdateArrowPosition();
		}
		
		if(_needTutorialLayerUpdate 
			&& Singleton.GetInstance()._preTutorialZombie == null)
		{
			_needTutorialLayerUpdate = false;
			Singleton.GetInstance()._inputManager.UpdateLayer(eInputLayers.TUTORIAL_INGAME, 
				LayerControl.PROCESS_THIS_LAYER_ONLY);
		}

		if(_tutorialDisplay != null)
		{
			_tutorialDisplay.Update();
		}
	}
	
	/// <summary>
	/// Queues a tutorial only when none is running; ActivateTutorial with a null name plays it
	/// later.
	/// </summary>
	public void NotifyManagerPlayTutorial(string value)
	{
		if( ! Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
		{
			_tutorialToplay = value;
		}
	}
	
	/// <summary>
	/// index is the step's position in the XML list, not its nodeNumber.
	/// </summary>
	public void ChangeHitBoxOfNode(string tutorialName, int index, Aabb2 newhitbox)
	{
		if(!_tutorialNodes.ContainsKey(tutorialName))
		{
			return;
		}
		
		List<TutorialNode> nodes = _tutorialNodes[tutorialName];
		foreach(TutorialNode curNode in nodes)
		{
			if(curNode._index == index)
			{
				curNode.ChangeHitBox(newhitbox);
			}
		}
	}
	
	/// <summary>
	/// Registered on the done button by name; advances one step and clears any pending event.
	/// </summary>
	public void DonePressed()
	{
		_eventAccepted = string.Empty;
		UpdateNode();
	}
	
	/// <summary>
	/// Drops references without destroying them, so the next CreateTutorialObjects builds a new
	/// text and CreateArrow a new arrow.
	/// </summary>
	public void ClearCurrentTutorial()
	{
		_nodesToTest.Clear();		
		_arrow = null;
		_tutorialText = null;
		_tutorialToplay = string.Empty;
	}
	
	public string GetActiveTutorial()
	{
		return _activeTutorial;
	}
	
	public int GetNodeIdx()
	{
		return _nodeIdx;
	}
	
	/// <summary>
	/// Each helper is torn down through its own destroy call while _tutorialGameObj still exists,
	/// and that parent object is destroyed last.
	/// </summary>
	public void Destroy()
	{
		_nodeIdxMax.Clear();
		_scriptInputHandler = null;
		if(_continueText!= null)
		{
			_continueText.DestroyText();
		}
		_continueText = null;
		_nodesToTest.Clear();
		if(_active != null)
		{
			_active.Clear();
		}
		foreach (string key in _tutorialNodes.Keys)
		{
			foreach (TutorialNode node in _tutorialNodes[key])
			{
				node.Destroy();
			}
		}
		
		_tutorialNodes.Clear();
		if(_tutorialText != null)
		{
			_tutorialText.DestroyText();
		}
		_tutorialText = null;
		if(_tutorialHeader!= null)
		{
			_tutorialHeader.DestroyText();
		}
		_tutorialHeader = null;
		
		if(_tutorialbg != null)
		{
			_tutorialbg.DestroySprite();
		}
		_tutorialbg = null;
		
		if(_doneButton!= null)
		{
			_doneButton.DestroyCallbacks();
		}
		_doneButton = null;
		
		if(_arrow != null)
		{
			_arrow.DestroyAnimation();
		}
		_arrow = null;
		_arrowTarget = null;
		
		if(_tutorialAnimBg != null)
		{
			_tutorialAnimBg.DestroyAnimation();
		}
		_tutorialAnimBg = null;
		
		if(_movement != null)
		{
			_movement.DestroyMovement();
		}
		_movement = null;
		
		if(_tutorialDisplay != null)
		{
			_tutorialDisplay.Destroy();
		}
		_tutorialDisplay = null;
		
		//MAKE SURE TO TAKE CARE OF THIS ONE ONLY AT THE END
		GameObject.Destroy(_tutorialGameObj);
	}
}
