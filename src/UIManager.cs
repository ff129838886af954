/*
 * Builds and runs the level HUD and the end-of-level recap for the current scene. The constructor
 * registers this object as the UI input layer. It then reads sprite, text and button rectangles
 * from an XML canvas chosen by interior or exterior, upgrade flag and scene type, and gathers the
 * HUD pieces into one sliding WindowMovement. Per-frame callers drive UpdateTimer (clock slices,
 * morning light, pattern fade), UpdateTally, UpdateMeter and UpdateMoneyText, all reading the
 * score held on the singleton's current level. At level end, CreateLevelRecap or
 * ProtectionFailedRecap swaps the UI input layer for a Recap layer, builds a recap window from
 * another XML file and hides the HUD; recap buttons then save scores into the active profile and
 * start a Transition. DestroyUI releases movements, sprites and the root object and nulls several
 * lists, so it has to be the last call made on an instance.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Implements InputHandler so the input manager can pass mouse events here, and owns the root "UI"
/// GameObject that the HUD, recap and button objects are parented to.
/// </summary>
class UIManager : InputHandler
{
	//PRIVATE
		private GameObject			_backgroundGroup		= null;
		/// <summary>
		/// Placeholder head sprites, one per XML node whose name contains "icon_zombie", in XML
		/// order; the pattern heads, check marks and small zombie icons all take their rectangles
		/// from these by index.
		/// </summary>
		private List<Sprite2D>		_graveZombieHeads		= new List<Sprite2D>();
		/// <summary>
		/// Parallel to _graveZombieHeads: index i says whether head slot i is already taken, and
		/// ShowZombieHead fills the first slot that is false.
		/// </summary>
		private List<bool>			_graveZombieHeadsVisibility		= new List<bool>();
		/// <summary>
		/// Candidate pattern heads; RandomizePattern shuffles this list in place and shows only its
		/// first PatternWhackBCount entries.
		/// </summary>
		private	List<Sprite2D>		_randomList				= new List<Sprite2D>();
		/// <summary>
		/// Buttons that receive MouseDown, MouseMove and MouseUp, in the order they were created.
		/// </summary>
		private	List<Button>		_buttonInUI				= new List<Button>();
		/// <summary>
		/// Clock slice sprites gathered by Utils.ProcessGroup from the "arrow" nodes; UpdateSlice
		/// keeps at most one of them visible.
		/// </summary>
		private	List<Sprite2D>		_slices					= null;
		
		//LEVEL RECAP
		private GameObject			_levelRecap				= null;
		private GameObject			_fireworksObj			= null;
		/// <summary>
		/// Used to flip an XML y measured from the top into the text position, e.g. a node at y 100
		/// with height 40 gives 768 - 120 = 648.
		/// </summary>
		private	int					SCREEN_HEIGHT			= 768;
		/// <summary>
		/// Index of the slice shown last; starting at -1 makes the first UpdateSlice call apply
		/// whatever index it gets.
		/// </summary>
		private	int					_lastIndex				= -1;
		private	Recap				_recap					= null;
		/// <summary>
		/// Buttons made while _addToRecapMovement is true; LoadLevelRecap hands them to
		/// _recapMovement after its XML loop.
		/// </summary>
		private List<Button>		_recapButtons			= new List<Button>();		
		private List<AnimatedSprite> _fireworks				= new List<AnimatedSprite>();
		/// <summary>
		/// Entered pattern; CheckPattern compares entry i with the name of _randomList[i], and
		/// RandomizePattern clears it.
		/// </summary>
		public  List<string>		_pattern				= new List<string>();
		/// <summary>
		/// One check-mark sprite per pattern slot, placed over the matching head rectangle and
		/// shown when that slot is matched.
		/// </summary>
		private List<Sprite2D>		_checks					= new List<Sprite2D>();
		/// <summary>
		/// Rectangles of the interior recap "icon_zombie" nodes; CreateZombieIcons uses them as the
		/// left anchors of its two icon rows.
		/// </summary>
		private List<Rect>			_iconRects				= new List<Rect>();		
		private Text				_goalText				= null;
		
		/// <summary>
		/// Shown by TimerUp; it stays null in upgrade mode or when the XML has no "clockcover"
		/// node.
		/// </summary>
		private Sprite2D			clockCover				= null;
		private bool				_upgrade				= false;
		/// <summary>
		/// Set by SetFinishState while the recap's result icon is resolved; LoadLevelRecap and
		/// SaveInteriorScore read it afterwards.
		/// </summary>
		private levelState			finishState;
		
		private Sprite2D			_relaxedSprite			= null;
	//PUBLIC
		public	Countdowntimer		_ctimer					= null;
		public Text					_goalTextdisp			= null;
		public Text					_DebugTextDisplay		= null;
		/// <summary>
		/// Whichever label was created last owns this reference: CreateTextUI, CreateText (for
		/// "scorevalue") and CreateUpgradeText all assign it, and UpdateMoneyText writes to it.
		/// </summary>
		public Text				    _moneyText				= null;
		
		/// <summary>
		/// Hidden by HidePattern; it is kept out of the HUD window, so it does not slide with the
		/// HUD.
		/// </summary>
		private	Sprite2D			_container				= null;
		private Sprite2D				_Xsprite				= null;
		//PATTERN
		private	float				_fadeIconsTimer			= 0.0f;
		private	bool				_fadeIcons				= false;          
		private	AnimatedSprite2D	_iconParticles			= null;
		
		/// <summary>
		/// Column the dynamic meter texture is filled up to; _targetratio is the column it is
		/// animating towards.
		/// </summary>
		private int					_currentratio			= 1;
		private	int					_targetratio			= 1;
		/// <summary>
		/// timeRatio from the previous UpdateTimer call, used to fire the rooster sound once when
		/// 0.85 is crossed.
		/// </summary>
		private float				_prevRatio				= 0.0f;
		/// <summary>
		/// Score seen by the previous UpdateMoneyText call, used to detect the exact update in
		/// which goal or expert is first reached.
		/// </summary>
		private	float				_previousScore			= 0.0f;
		public WindowMovement		_goalNotification		= null;
		public bool					_goalNotificationShowing= false;
		
		private WindowMovement		_movement				= null;
		private	WindowMovement		_recapMovement			= null;
		/// <summary>
		/// True only while LoadLevelRecap builds the recap, so that ProcessButton, CreateButton and
		/// CreateText register new items with the recap window.
		/// </summary>
		private	bool				_addToRecapMovement		= false;
		
		//HUD 
		private WindowMovement		_hudMovement			= null;
		/// <summary>
		/// True only during the constructor's XML loop, so that CreateText and ProcessButton add
		/// texts and buttons to the HUD window.
		/// </summary>
		private	bool				_addToHudMovement		= false;
		
		private	AnimatedSprite		_moneyUpdateAnimation	= null;
		
		/// <summary>
		/// Full-colour meter texture whose pixels are copied into _meterTransparent; UpdateMeter
		/// swaps it for the expert meter once the goal is reached.
		/// </summary>
		private Texture2D			_meterOriginal			= null;
		/// <summary>
		/// Texture actually shown by the current meter sprite; it starts fully transparent and is
		/// filled column by column.
		/// </summary>
		private Texture2D			_meterTransparent		= null;
		private float				_meterWidth				= 100.0f;
		private float				_meterHeight			= 20.0f;
		/// <summary>
		/// False while UpdateMeter waits for a score change and works out the next ratios; true
		/// while it animates columns towards _targetratio.
		/// </summary>
		private	bool				_updateMeter			= false;
	
		private	int					_lastScore				= 0;
		private Sprite2D			_currentMeter			= null;
		private Sprite2D			_targetMeter			= null;
		
		/// <summary>
		/// Filled in the order goal, expert, perfect; _currentCashTarget indexes the threshold
		/// being approached and _previousCashTarget holds the one before it (0 at the start).
		/// </summary>
		private List<int>			_cashTargets			= new List<int>();
		private int					_currentCashTarget		= 0;
		private int					_previousCashTarget		= 0;
		/// <summary>
		/// Row-major copy of _meterOriginal's pixels: row y starts at index y * width.
		/// </summary>
		private Color[]				_meterColors			= null;
		
		//SCORE ANIMATION
		public levelState			_graveResult;
		/// <summary>
		/// Tally that UpdateTally counts up from 0 towards _targetScore while _animateScore is set.
		/// </summary>
		public int					_currentScore			= 0;
		public	int					_targetScore			= 0;
		public 	bool				_animateScore			= false;
		public	Text				_scoreTallyText			= null;
		
		private Sprite2D			_trophyIcon				= null;
		private Sprite2D			_trophyGlow				= null;
	
	////////////////////////////////////////////////////////////
	//	Constuctor	
	////////////////////////////////////////////////////////////
	public UIManager(bool isUpgrade = false)
	{
		//Load Movement
		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.UI, this, LayerControl.PROCESS_THIS_LAYER_IF_HIT);
		
		// The UI input layer is pushed just above, before any button exists; the recap methods pop
		// it again when they take over input. _upgrade is stored first because CreateText and
		// ProcessClockCover read it during the XML loop.
		_upgrade			= isUpgrade;
		
		// Root for the HUD; DestroyUI destroys it, and with it every child GameObject.
		_backgroundGroup	= new GameObject();
		_backgroundGroup.name = "UI";
		
		//Util
		float layer								= ConsVariable.UILayerNumer;
		
		//UIData
		string directory						= Singleton.GetInstance()._Interior == true ? "Interior/" : "Exterior/";
		// Name of the first node of a button group, kept until ProcessButton has collected the
		// group's third sprite.
		string groupName						= null;
		// The scene-type checks below override this choice, so a WHACKB whack scene or an
		// arrangement scene loads its own file even with the upgrade flag set.
		string filename							= _upgrade == false ? "UIData" : "UIDataUpgrade";
		
		// These locals carry a half-built button between loop iterations; ProcessButton fills them
		// through ref parameters.
		List<Sprite2D> buttonList				= null;
		GameObject buttonGroup					= null;
		GameObject slicesGroup					= null;
		Button button							= null;
		
		// The HUD window slides in from the bottom without a bounce; _addToHudMovement stays set
		// until the XML loop ends.
		if(_hudMovement == null)
		{
			_hudMovement					= _backgroundGroup.AddComponent<WindowMovement>();
			_hudMovement.Start();
			_hudMovement._state				= windowState.NORMAL;
			_hudMovement._fromBottom		= true;
			_hudMovement._noBounce			= true;
			_addToHudMovement				= true;
		}
		
		if(Singleton.GetInstance()._loadedMiniGame == "WHACKB" && Singleton.GetInstance()._sceneType == sceneType.WHACK)
		{
			filename						= "UIDataB";
		}
		else if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A ||
				Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B)
		{
			filename						= "UIarrangement";
		}
		
		Debug.Log("Loading UI : Images/LevelDetails/" + directory + "UILevels/" + filename);
		
		// Each returned node is a "Rectangle" under "Canvas"; nodes are handled in file order, and
		// that order decides z layering and button grouping.
		List<XmlNode> uiDataList			= XMLParser.ParseXMLByElementName("Images/LevelDetails/" + directory + "UILevels/" + filename, "Canvas", "Rectangle");
		//Find XMLNode "Canvas" ==> "Rectangle"
		foreach(XmlNode node in uiDataList)
		{
			XMLNodeDetails det				= XMLParser.GetNodeDetails(node);
			
			//Process Text
			if(CreateText(det, layer, new Vector2(0, 0)) == true) 
			{	
				// Every created item raises the layer by 0.01, so later XML nodes draw over
				// earlier ones.
				layer					+= 0.01f;
				continue;
			}
		
			//DATA
			if(det._name.Contains("icon_zombie"))
			{
				// With 3 or 4 pattern heads the head icons are shifted towards the centre; any
				// other count keeps the x from the XML.
				switch(ConsVariable.PatternWhackBCount)
				{
					case 3:
						// The head is only added to _graveZombieHeads further down, so Count + 1
						// gives 1 for the first head, 2 for the second, and so on.
						det._x = ReCenterPatternIcons(3, _graveZombieHeads.Count + 1, det._x);
						break;
					case 4:
						det._x = ReCenterPatternIcons(4, _graveZombieHeads.Count + 1, det._x);
						break;
				}
			}
			
			Sprite2D spr					= new Sprite2D();
			spr.InitSprite(det._name, "Images/LevelDetails/" + directory + "UILevels/" + det._filename);
			spr.SetPosition(det._x, det._y, det._width, det._height, false); //normal image
			spr.SetZPosition(layer);
			layer							+= 0.01f;
			
			// Once Utils.ProcessGroup has created the slices group, it is reparented under the UI
			// root on each following iteration.
			if(slicesGroup != null)
			{
				slicesGroup.transform.parent= _backgroundGroup.transform;
			}
			
			// When Utils.ProcessGroup takes the sprite into the _slices group, the sprite joins
			// the HUD window and the rest of the loop is skipped.
			if(Utils.ProcessGroup(ref _slices, ref slicesGroup, det, spr, "arrow", 24) == true)
			{
				_hudMovement.AddSprite2DToWindow(spr);
				continue;
			}
			
			//process clock cover
			ProcessClockCover(spr, det); 
			// Sprites used by a button are parented to their button group and are not added to the
			// HUD as sprites; the finished Button itself is added by ProcessButton.
			if(ProcessButton(det, ref buttonList, ref groupName, ref buttonGroup, spr, ref button) == true)
			{
				continue;
			}
			
			bool addSpriteToHud				= true;
			spr.GetGameObject().transform.parent = _backgroundGroup.transform;
			
			if(buttonGroup != null)
			{
				buttonGroup.transform.parent= _backgroundGroup.transform;
			}
			
			// Names are matched by substring, so "icon_zombie", "relaxed", "meter_current",
			// "meter_target" and "container" may appear anywhere in a node name; only the first
			// matching branch applies.
			if(det._name.Contains("icon_zombie"))
			{
				_graveZombieHeads.Add(spr);
				_graveZombieHeadsVisibility.Add(false);
				if(Singleton.GetInstance()._loadedMiniGame == "WHACKB")
				{
					spr.SetVisible(false);
				}
			}
			else if(det._name.Contains("relaxed"))
			{
				_relaxedSprite				= spr;
				_relaxedSprite.SetVisible(Singleton.GetInstance()._relaxedMode);
			}
			else if(det._name.Contains("meter_current"))
			{
				_currentMeter				= spr;
				// These XML sizes are replaced below by the texture's pixel size, which is what
				// UpdateMeter indexes with.
				_meterWidth					= det._width;
				_meterHeight					= det._height;
			}
			else if(det._name.Contains("meter_target"))
			{
				_targetMeter				= spr;
			}
			else if(det._name.Contains("container"))
			{
				addSpriteToHud				= false;
				_container					= spr;
			}
			
			if(addSpriteToHud)
			{
				_hudMovement.AddSprite2DToWindow(spr);
			}
		}
		
		//Create Text UI
		CreateTextUI(layer);
		
		// Texts and buttons created after this point, such as the recap ones, are no longer added
		// to the HUD window.
		_addToHudMovement					= false;
		
		LoadIconHeads(layer);		
		CreateGoalNotification();
		if(isUpgrade == false)
		{
			CreateFireworks();	
		}
		
		// The meter is set up only when the XML had a "meter_current" node. Putting the
		// transparent texture in place of the original makes the meter start empty; UpdateMeter
		// then copies the original's columns into it as the score rises.
		if(_currentMeter != null)
		{
			LevelDetails det				= Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
			
			// UpdateMeter expects these three thresholds in ascending order and moves through them
			// by index.
			_cashTargets.Add(det._goal);
			_cashTargets.Add(det._expert);
			_cashTargets.Add(det._perfect);
			
			_currentCashTarget				= 0;
			_previousCashTarget				= 0;
			
			_meterOriginal					= _currentMeter.GetTexture();
			_meterColors					= _meterOriginal.GetPixels();
			_meterWidth						= _meterOriginal.width;
			_meterHeight					= _meterOriginal.height;
			
			_meterTransparent				= new Texture2D((int)_meterWidth, (int)_meterHeight);
			Utils.ResetPixels(_meterTransparent, Utils.TransparentClear);
			_meterTransparent.Apply();
			
			_currentMeter.ChangeTexture(_meterTransparent);
			
			Singleton.GetInstance()._textureManager.AddTextureToPool("metergoal", _meterTransparent, false);
		}
		
	}
	
	/// <summary>
	/// Shifts a head by half of one slot's share of the space left by the unused slots, plus that
	/// same amount per position. For example, if PatternWhackBMax were 5 and patternCount 3:
	/// fullWidth = 2 * 50 = 100, the half share is 100 / 3 / 2 ≈ 16.67, and head 1 moves by 16.67 +
	/// 16.67, truncated to x + 33.
	/// </summary>
	private int ReCenterPatternIcons(int patternCount, int currentCount, float currentPosition)
	{
		float fullWidth					= (ConsVariable.PatternWhackBMax - patternCount) * 50f;
		float individualWidth			= fullWidth / patternCount;
		individualWidth					/= 2;
		
		return (int)(currentPosition + (individualWidth*currentCount) + individualWidth);
	}
	
	/// <summary>
	/// Builds the head-pattern mini-game only for the exterior whack scene at town level 2. It
	/// needs at least PatternWhackBCount heads in _graveZombieHeads, because the check marks and
	/// pattern heads take their rectangles from them by index.
	/// </summary>
	public void LoadIconHeads(float _layerNumber)
	{
		if(Singleton.GetInstance()._currentLevelInTown == 2
			&& !Singleton.GetInstance()._Interior
			&&	Singleton.GetInstance()._sceneType == sceneType.WHACK)
		{
			// Customer indices 0 to whackBZombieTypes inclusive, skipping 4, 7 and 8; each head's
			// texture is the customer's lower-cased name plus "_icon".
			for(int i = 0; i < ConsVariable.whackBZombieTypes + 1; i++)
			{
				if(i == 4 || i == 7 || i == 8)
				{
					continue;
				}
				CustomerDetails det			= Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(i);
				
				Sprite2D spr				= new Sprite2D();
				string textureName			= det._name;
				textureName					= textureName.ToLower();
				spr.InitSprite("heads_" + textureName, "Images/LevelDetails/Exterior/UILevels/" + textureName + "_icon", _backgroundGroup);
				_randomList.Add(spr);
				
				spr.SetZPosition(_layerNumber);
				_layerNumber						+= 0.01f;
				
				// Resets every head slot flag to false.
				UpdateZombieHeadsUI(0);
			}
			
			//CHECK ICONS
			for(int i = 0; i < ConsVariable.PatternWhackBCount; i++)
			{
				Sprite2D spr				= new Sprite2D();
				spr.InitSprite("check_" + i, "Images/LevelDetails/Exterior/UILevels/icon_correct");
				spr.SetZPosition(_layerNumber);
				spr.SetPixelInset(_graveZombieHeads[i].GetRect());
				spr.SetVisible(false);
				
				_layerNumber						+= 0.01f;
				
				_checks.Add(spr);
			}
			
			//X ICONS
			_Xsprite					= new Sprite2D();
			_Xsprite.InitSprite("X_sprite", "Images/LevelDetails/Exterior/UILevels/icon_wrong");
			_Xsprite.SetZPosition(_layerNumber);
			// Parked off screen and hidden; CheckPattern moves it over the slot of the first wrong
			// entry.
			_Xsprite.SetPosition(-100, -100, 61, 49, false);
			_Xsprite.SetVisible(false);
			
			// This has to run after _checks is filled, because RandomizePattern resets the check
			// mark of each shown slot.
			RandomizePattern();
			
			//ANIMATION
			Filmstrip filmStrip				= new Filmstrip("Images/Effects/xml/anim_buy", "Images/Effects/anim_buy");
			_iconParticles					= new AnimatedSprite2D("anim_generic", filmStrip.GetSprites());
			_iconParticles._centers			= filmStrip._centers;
			_iconParticles.GetAnimationController().SetTimelines(filmStrip._maptimelines);
			_iconParticles.GetAnimationGroup().SetActiveRecursively(true);
			_iconParticles.SetZPosition(110.101f);
			_iconParticles.SetBottomPosition(582, 130, true);
			// When the particle animation ends, HideIconParticles hides it until CheckPattern
			// replays it after a completed pattern.
			_iconParticles.GetAnimationController().SetCallBack("HideIconParticles", this, null);
			_iconParticles.GetAnimationController()._allowPause = false;
			_iconParticles.GetAnimationController().Play(false, 0.06f, "main", 0, true);
		}
	}
	
	public void HideIconParticles()
	{
		if(_iconParticles != null)
		{
			_iconParticles.SetVisible(false);
		}
	}
	
	/// <summary>
	/// Walks the entered pattern and stops at the first mismatch, matching by substring of the
	/// sprite name. Example: pattern [a, b] against heads named [heads_a, heads_c]: slot 0 shows
	/// its check, slot 1 puts the X over check 1's position. A mismatch adds HitWhackAScore and
	/// starts the fade. A complete, all-correct pattern of PatternWhackBCount entries adds
	/// PatternWhackAScore, plays the sound and particles, and also starts the fade. A correct but
	/// partial pattern only shows checks. Returns true when nothing mismatched.
	/// </summary>
	public bool CheckPattern()
	{
		bool     wrong				= false;
		
		for(int i = 0; i < _pattern.Count && wrong == false; i++)
		{
			if(!_randomList[i]._name.Contains(_pattern[i]))
			{
				wrong				= true;
				
				Vector2 pos	= _checks[i].GetPosition(true);
				
				if(_Xsprite != null)
				{
					_Xsprite.SetPosition(pos.x, pos.y, true, true);
					_Xsprite.SetVisible(true);
				}
			}
			else
			{
				if(i < _checks.Count)
				{
					_checks[i].SetVisible(true);
				}
			}
		}
		
		if(wrong)
		{
			// The score changes here, so the UpdateMoneyText call below already shows the new
			// amount.
			Singleton.GetInstance()._currentLevel._score += ConsVariable.HitWhackAScore;	
			ChangePattern();
		}
		else if(!wrong && _pattern.Count == ConsVariable.PatternWhackBCount)
		{
			ChangePattern();
			Singleton.GetInstance()._currentLevel._score += ConsVariable.PatternWhackAScore;	
			
			Singleton.GetInstance().PlaySFX("collectcash");
			if(_iconParticles != null)
			{
				_iconParticles.GetAnimationGroup().SetActiveRecursively(true);
				_iconParticles.GetAnimationController().Play(false, 0.066f, "main", 0, false);
			}
		}
		
		UpdateMoneyText();
		
		return !wrong;
	}
	
	/// <summary>
	/// Only arms the 0.6 second fade; UpdateIcons draws the fade and builds the new pattern once
	/// the timer runs out.
	/// </summary>
	public void ChangePattern()
	{
		_fadeIcons							= true;
		_fadeIconsTimer						= 0.6f;
	}
	
	/// <summary>
	/// Needs _container and _Xsprite to exist, that is, an XML "container" node and a pattern built
	/// by LoadIconHeads.
	/// </summary>
	public void HidePattern()
	{
		foreach(Sprite2D spr in _randomList)
		{
			spr.SetVisible(false);
		}
		
		foreach(Sprite2D spr in _checks)
		{
			spr.SetVisible(false);
		}
		
		_container.SetVisible(false);
		
		_Xsprite.SetVisible(false);
	}
	
	/// <summary>
	/// Hides all candidates, then swaps each index with a random one (Random.Range with ints
	/// excludes the upper bound). The first PatternWhackBCount heads are then shown fully opaque at
	/// the head rectangles, with their checks reset to hidden.
	/// </summary>
	public void RandomizePattern()
	{
		_pattern.Clear();
		
		for( int i = 0; i < _randomList.Count; i++)
		{
			_randomList[i].SetVisible(false);
		}
		
        for( int i = 0; i < (_randomList.Count); i++)
       {
			int rand					= UnityEngine.Random.Range(0, _randomList.Count);
			Sprite2D temp				= _randomList[i];
			Sprite2D temp2				= _randomList[rand];
			_randomList[i]				= temp2;
			_randomList[rand]			= temp;
        }

		for( int i = 0; i < ConsVariable.PatternWhackBCount; i++)
		{
			Sprite2D spr				= _randomList[i];
			spr.SetPixelInset(_graveZombieHeads[i].GetRect());
			spr.SetAlpha(1.0f);
			spr.SetVisible(true);
			
			_checks[i].SetAlpha(1.0f);
			_checks[i].SetVisible(false);
		}
	}
	
	/// <summary>
	/// Collects three consecutive sprites, starting at a node whose name contains "button", into
	/// one Button. The first node's name chooses the click callback; the third node gives position,
	/// size and label. Example: a third node named "x_CONTINUE" gives the label "CONTINUE" in the
	/// smaller 28 font; a name containing "PAUSE" gives size 70 and a text offset of 3. Returns
	/// true for every sprite taken into a group, so the caller skips its HUD handling.
	/// </summary>
	private bool ProcessButton(XMLNodeDetails det, ref List<Sprite2D> buttonList, ref string buttonName, ref GameObject buttonGroup, Sprite2D spr, ref Button button)
	{
		bool isProcessed					= false;
		
		if(det._name.Contains("button") && buttonList == null)
		{
			buttonList						= new List<Sprite2D>();
			buttonName						= det._name;
			buttonGroup						= new GameObject();
			buttonGroup.name				= "button " + det._name;
		}
		
		if(buttonList != null && buttonList.Count < 3)
		{
			//Bounding box
			spr.AddBoundingBoxBasedTexture();
			buttonList.Add(spr);
			spr.GetGameObject().transform.parent = buttonGroup.transform;
			
			if(buttonList != null && buttonList.Count == 3)
			{		
				//create button
				int size					= 50;
				bool isPause				= false;
				
				if(det._name.Contains("PAUSE"))
				{
					isPause					= true;
					size					= 70;
				}
				
				button						= new Button(buttonList, size);
				
				if(isPause)
				{
					button._textYOffset			= 3;
				}
				
				// The Button is positioned by the centre of the third node's rectangle.
				button.SetPosition(det._x + det._width/2, det._y + det._height/2, true);
				SetCallBackForButton(button, buttonName);
				button.AddInterPolatedScale(buttonGroup, new Vector2(1.0f, 1.0f), new Vector2(1.05f, 1.1f));
				
				string []temp				= det._name.Split('_');
				string text					= "textname";
				
				if(temp.Length > 1)
				{
					text					= temp[1];
				}
				
				string textObject				= "FontChizz38";
				
				if(text.Contains("CONTINUE")
				|| text.Contains("BACK"))
				{
					textObject					= "FontChizz28";
				}
				
				button.SetText(text, buttonGroup, textObject);
				
				if(det._name.Contains("PAUSE"))
				{
					button.MoveTextPosition();
				}
				
				_buttonInUI.Add(button);
				
				// Resetting the list lets the next "button" node start a new group.
				buttonList						= null;
				
				if(_addToRecapMovement)
				{
					_recapButtons.Add(button);
				}
				if(_addToHudMovement)
				{
					_hudMovement.AddButtonToWindow(button);
				}
			}
			
			isProcessed							= true;
		}
		
		return isProcessed;
	}
	
	/// <summary>
	/// Hides the cover until TimerUp shows it; in upgrade mode the node is left as an ordinary
	/// sprite and clockCover stays null.
	/// </summary>
	private void ProcessClockCover(Sprite2D Spr, XMLNodeDetails det)
	{
		if(det._name.Contains("clockcover")
			&& _upgrade == false)
		{
			clockCover							= Spr;
			clockCover.SetVisible(false);
		}
	}
	
	/// <summary>
	/// Builds the CASH and GOAL labels for a non-upgrade interior level. Each value sits at y 40
	/// with its caption 30 to the left and 32 lower in y, and all four texts join the HUD window.
	/// </summary>
	public void CreateTextUI(float _layerNumber)
	{
		if(_upgrade)
		{
			return;
		}
		if(Singleton.GetInstance()._Interior == true)
		{
			float moneyValue				= Singleton.GetInstance()._currentLevel._score;
			int moneyXPosition				= 622;
			int originYOffset				= 40;
			int originXOffset				= 32;
			string labelText				= "CASH";
			
			if(_upgrade)
			{
				labelText					= "Cash on hand";
				originYOffset				= 49;
				moneyValue					= ProfileManager.GetInstance().GetActiveProfile().money;
				moneyXPosition				= 535;
			}
			
			_moneyText						= new Text();
			_moneyText.NormalText(moneyValue.ToString("$#,0"), _backgroundGroup, "currentmoney", TextWrapMode.NONE, 100);
			_moneyText.SetColor(ConsVariable.darkbrown);
			_moneyText.SetPosition(moneyXPosition, originYOffset, _layerNumber);
			
			Text labelMoney		= new Text();
			labelMoney.TextWithOutline(labelText, _backgroundGroup, "FontChizz22", TextWrapMode.NONE, 100);
			labelMoney.SetPosition(moneyXPosition - 30, originYOffset + originXOffset, _layerNumber);
			
			if(!_upgrade)
			{
				int goalXPosition				= 913;
				LevelDetails det				= Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
				
				_goalText						= new Text();
				_goalText.NormalText(det._goal.ToString("$#,0"), _backgroundGroup, "goaltext", TextWrapMode.NONE, 100);
				_goalText.SetColor(ConsVariable.darkbrown);
				_goalText.SetPosition(goalXPosition, originYOffset, _layerNumber);
				
				_goalTextdisp			= new Text();
				_goalTextdisp.TextWithOutline("GOAL", _backgroundGroup, "FontChizz22", TextWrapMode.NONE, 100);
				_goalTextdisp.SetPosition(goalXPosition - 30, originYOffset + originXOffset, _layerNumber);
				
				if(_hudMovement != null)
				{
					_hudMovement.AddTextToWindow(_moneyText);
					_hudMovement.AddTextToWindow(labelMoney);
					_hudMovement.AddTextToWindow(_goalText);
					_hudMovement.AddTextToWindow(_goalTextdisp);
				}
			}
		}
	}
	
	/// <summary>
	/// Shows the level score formatted as "$#,0" (12345 becomes "$12,345"). Indoors, once the score
	/// passes the goal but not yet expert, the goal label switches to the expert amount.
	/// </summary>
	public void UpdateMoneyText()
	{
		if(_moneyText == null)
		{
			return;
		}
		
		_moneyText.SetText(Singleton.GetInstance()._currentLevel._score.ToString("$#,0"));
		
		if(Singleton.GetInstance()._Interior)
		{
			LevelDetails det				= Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
			
			if(Singleton.GetInstance()._currentLevel._score >= det._expert)
			{
			}
			else if(Singleton.GetInstance()._currentLevel._score >= det._goal)
			{
				_goalText.SetText(det._expert.ToString("$#,0"));
				if(Singleton.GetInstance()._Interior)
				{
					_goalTextdisp.SetText("EXPERT");
				}
				
			}
			
			// Only the first reached threshold is announced per call: with goal 100 and expert
			// 200, a jump from 80 to 250 plays the goal sound and popup but takes the expert
			// branch only if a later call crosses expert again.
			if(_previousScore < det._goal
				&& Singleton.GetInstance()._currentLevel._score >= det._goal)
			{
				Singleton.GetInstance().PlaySFX("goal_reached");
				if(_goalNotification != null
				&& Singleton.GetInstance()._tutorialLevel == false)
				{
					_goalNotification.StartEntry();
                    _goalNotification.SetSpriteVisibility(0, true);
					_goalNotificationShowing	= true;
					Singleton.GetInstance()._powerupManager.HideItemDefinition();
				}
			}
			else if(_previousScore < det._expert
					&& Singleton.GetInstance()._currentLevel._score >= det._expert)
			{
				Singleton.GetInstance().PlaySFX("expert_reached");
				if(_goalNotification != null
				&& Singleton.GetInstance()._tutorialLevel == false)
				{
				//Handle timing of The expert indicator
					if(_goalNotification._state == windowState.HIDDEN)
					{
						GoalNotificationExpert();
					}
					else
					{ //wait until entrance is complete
						_goalNotification.SetCallbackOnLeave("GoalNotificationExpert", this, null);
					}
				}
			}
			
			_previousScore					= Singleton.GetInstance()._currentLevel._score;
		}
	}
	
	/// <summary>
	/// Shows only slice idx and hides the rest; a repeated index returns early. An idx equal to the
	/// slice count, when timeRatio is 1, hides them all.
	/// </summary>
	private void UpdateSlice(int idx)
	{
		if(idx == _lastIndex)
		{
			return;
		}
		_lastIndex = idx;
		
		for(int i = 0; i < _slices.Count; i++)
		{
			_slices[i].SetVisible(i == idx);
		}
	}
	
	/// <summary>
	/// Maps 1 - GetTimeRatio onto a slice index: with 12 slices, 0.5 gives 0.5 / (1 / 12) = 6.
	/// Outdoors, the last quarter lights the scene from 0 to 1 (0.875 gives 0.5), and the rooster
	/// plays once as 0.85 is crossed. The pattern fade in UpdateIcons only advances through this
	/// call.
	/// </summary>
	public void UpdateTimer()
	{
		if(_ctimer == null)
		{
			return;
		}
		
		float timeRatio						= 0.0f;
		
		timeRatio							= _ctimer.GetTimeRatio();
		
		timeRatio							= 1.0f - timeRatio;
		
		int idx								= (int)(timeRatio / (1.0f / _slices.Count) );
		UpdateSlice(idx);
		
		if(timeRatio > 0.75f
		&& Singleton.GetInstance()._Interior == false)
		{
			float bgrLight						= (timeRatio - 0.75f) / 0.25f; //go from 0 to 1
			Singleton.GetInstance()._sceneElementManager.UpdateMorning(bgrLight);
			
			if(_prevRatio < 0.85f
			&& timeRatio >= 0.85f)
			{
				Singleton.GetInstance().PlaySFX("rooster");
			}
		}
		_prevRatio							= timeRatio;
		
		UpdateIcons();
	}
	
	/// <summary>
	/// Counts the tally up by 1000 per second of frame time, so about 16 per frame at 60 fps and
	/// about 5 seconds for $5,000. It clamps to the target and plays the cash sound once at the
	/// end.
	/// </summary>
	public void UpdateTally()
	{
		if(_scoreTallyText == null)
		{
			return;
		}
		
		if(_animateScore == false)
		{
			return;
		}
		
		_currentScore						+= (int)(Time.deltaTime * 1000);
		if(_currentScore >= _targetScore)
		{
			_animateScore					= false;
			_currentScore					= _targetScore;
			Singleton.GetInstance().PlaySFX("collectcash");
			_scoreTallyText.SetText(_currentScore.ToString("$#,0"));
		}
		else
		{
			_scoreTallyText.SetText(_currentScore.ToString("$#,0"));
		}		
	}
	
	/// <summary>
	/// During the fade, alpha is the time left divided by 0.6 (0.3 seconds left gives 0.5). Heads
	/// are snapped back to the head rectangles each frame, and visible checks and the X fade with
	/// them. When the timer runs out, a new pattern is drawn and the X is hidden.
	/// </summary>
	public void UpdateIcons()
	{
		if(_fadeIcons == false)
		{
			return;
		}
		
		_fadeIconsTimer						-= Time.deltaTime;
		
		if(_fadeIconsTimer <= 0.0f)
		{
			_fadeIconsTimer					= 0.0f;
			_fadeIcons						= false;
			RandomizePattern();
			
			if(_Xsprite != null)
			{
				_Xsprite.SetVisible(false);	
			}
		}
		else
		{
			float alpha						= _fadeIconsTimer / 0.6f;
			for( int i = 0; i < ConsVariable.PatternWhackBCount; i++)
			{
				Sprite2D spr				= _randomList[i];
				spr.SetPixelInset(_graveZombieHeads[i].GetRect());
				spr.SetAlpha(alpha);
				if(_checks[i].GetVisibility() == true)
				{
					_checks[i].SetAlpha(alpha);
				}
			}
			if(_Xsprite != null
				&& _Xsprite.GetVisibility() == true)
			{
				_Xsprite.SetAlpha(alpha);
			}
		}
	}
	/// <summary>
	/// Needs clockCover, which exists only when the XML had a "clockcover" node outside upgrade
	/// mode.
	/// </summary>
	public void TimerUp()
	{
		clockCover.SetVisible(true);
		
		Singleton.GetInstance().PlaySFX("closedshop");
		
		if(_relaxedSprite != null)
		{
			_relaxedSprite.SetVisible(false);
		}
	}
	
	/// <summary>
	/// In the upgrade screen this leaves for the interior; elsewhere one pause window is created on
	/// the singleton and reused by later calls.
	/// </summary>
	public void ShowQuit()
	{
		if(_upgrade)
		{
			Transition tran = _backgroundGroup.AddComponent<Transition>();
			tran.Initialize(false, "Interior");
		}
		
		if(_upgrade == false
		&& Singleton.GetInstance()._pauseWindow == null)
		{
			Singleton.GetInstance()._pauseWindow = new PauseWindow();
			Singleton.GetInstance()._pauseWindow.Initialize();
		}
		else if(Singleton.GetInstance()._pauseWindow != null
				&& _upgrade == false)
		{
			Singleton.GetInstance()._pauseWindow.ShowPause();
		}
	}
	
	public void BackLevelSelect()
	{
		Singleton.GetInstance()._fromInterior = false;
		Transition tran = _backgroundGroup.AddComponent<Transition>();
		tran.Initialize(false, "levelselect");
	}
	
	/// <summary>
	/// Chooses the action by substring of the button name and passes it as a method-name string
	/// with this object as target; the strings match methods defined below. The quit check stands
	/// on its own, while back, recap and GoToMap are exclusive of each other.
	/// </summary>
	public void SetCallBackForButton(Button button, string name)
	{
		//MOUSE CLICK
		if(name.Contains("quitbuttonclick"))
		{
			button.SetActionUponClick("ShowQuit", this);
		}
		if(name.Contains("backbuttonclick"))
		{
			button.SetActionUponClick("BackLevelSelect", this);
			button.SetSound("cancelbutton");
		}
		else if(name.Contains("recap"))
		{
			button.SetActionUponClick("GotoNextLevel", this);
		}
		else if(name.Contains("GoToMap"))
		{
			button.SetActionUponClick("GotoMap", this);
		}
	}
	
	/// <summary>
	/// The first button that reports the press wins, and the remaining buttons are not asked;
	/// MouseUp below follows the same rule.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		bool processed						= false;
		foreach(Button button in _buttonInUI)
		{
			processed						= button.MouseDown(x, y);
			if(processed)
			{
				break;
			}
		}
		
		return processed;
	}
	
	/// <summary>
	/// Every button sees the move, so hover states stay current even when several buttons overlap.
	/// </summary>
	public void MouseMove(float x, float y)
	{
		foreach(Button button in _buttonInUI)
		{
			button.MouseMove(x, y);
		}
	}
	
	/// <summary>
	/// Unlike MouseDown, this asks every button and returns true if any of them handled the move.
	/// </summary>
	public bool MouseMoveWithChecking(float x, float y)
	{
		bool processed						= false;
		
		foreach(Button button in _buttonInUI)
		{
			if(button.MouseMove(x, y))
			{
				processed					= true;
			}
		}
		
		return processed;
	}
	
	public bool MouseUp(float x, float y)
	{
		bool processed						= false;
		foreach(Button button in _buttonInUI)
		{
			processed						= button.MouseUp(x, y);
			if(processed)
			{
				break;
			}
		}
		
		return processed;
	}
	
	//Level Recap
	#region Level Recap
		private bool CreateLevelRecapObject(int result)
		{
			// Returns true only on the first call, after creating the recap root under the UI
			// root; later calls return false, so CreateLevelRecap just shows the existing recap
			// again.
			if(_levelRecap == null)
			{
				_levelRecap = new GameObject();
				_levelRecap.name = "UI_LevelRecap";
				_levelRecap.transform.parent = _backgroundGroup.transform;
			
				string currentLevel		= Singleton.GetInstance()._playerData.GetLevelNames()[Singleton.GetInstance()._currentTown];
				int prevScore			= Singleton.GetInstance()._playerData.GetScoreAtLevel(currentLevel, Singleton.GetInstance()._currentLevelInTown - 1);
				int currentScore		= Singleton.GetInstance()._currentLevel.GetTotal();
				
				int diffScore			= currentScore - prevScore;
				if(diffScore < 0)
				{
					diffScore			= 0;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Runs once and only with effects on: it makes seven hidden bursts at random x 100–899 and
		/// y 100–599. Each burst's end callback passes the burst itself to ReLocateParticle.
		/// </summary>
		public void CreateFireworks()
		{
			if(Singleton.GetInstance()._useEffects == false)
			{
				return;
			}
			if(_fireworks.Count > 0)
			{
				return;
			}
			
			if(_fireworksObj == null)
			{
				 _fireworksObj				= new GameObject();
			}
			
			_fireworksObj.name				= "fireworkds";
			for( int i = 0; i < 7; i++)
			{
				AnimatedSprite anim			= new AnimatedSprite("anim_generic", "Images/LevelDetails/LevelRecap/anim_generic", _fireworksObj);
				anim.SetZPosition(110.101f);
				anim.SetPosition(UnityEngine.Random.Range(100, 900), UnityEngine.Random.Range(100, 600), false);
				anim.SetVisible(false);
				anim._animatedSprite3D._allowPause = false;
				object[] data				= new object[1];
				data[0]						= anim;
				anim.SetCallBack("ReLocateParticle", this, data);
				
				_fireworks.Add(anim);
			}
		}
		
		/// <summary>
		/// Shows and starts every burst made by CreateFireworks; without effects the list is empty
		/// or the method returns early.
		/// </summary>
		public void PlayFireWorks()
		{
			if(Singleton.GetInstance()._useEffects == false)
			{
				return;
			}
			LevelDetails det		= Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
			
			foreach(AnimatedSprite spr in _fireworks)
			{
				spr.SetVisible(true);
				spr.Play(false, 0.033f, "main", 0, true);
			}
		}
		
		/// <summary>
		/// Moves a finished burst to a new random spot, replays it and registers the callback
		/// again, so the bursts keep cycling.
		/// </summary>
		public void ReLocateParticle(AnimatedSprite aspr)
		{
			aspr.SetPosition(UnityEngine.Random.Range(100, 900), UnityEngine.Random.Range(100, 600), false);
			aspr.Play(false, 0.033f, "main", 0, true);
		
			object[] data				= new object[1];
			data[0]						= aspr;
			aspr.SetCallBack("ReLocateParticle", this, data);
		}
		
		/// <summary>
		/// Outdoors, the level earns GraveyardBonus only when CountFinishedZombies is zero.
		/// </summary>
		private void ComputeLevelBonus()
		{
			if(Singleton.GetInstance()._Interior == true)
			{
				return;
			}
			
			int processedCount			= Singleton.GetInstance()._customerManager.CountFinishedZombies();
			if(processedCount == 0)
			{
				Singleton.GetInstance()._currentLevel._bonus			= ConsVariable.GraveyardBonus;
			}
		}
		
		/// <summary>
		/// On the first call this hides the tutorial and pops the UI layer before pushing the Recap
		/// layer, so only the recap receives input. Indoors, with a previous score recorded on
		/// _recap, the full recap loads only if this run improves the stored rank. Example, goal
		/// 100 and expert 200: a previous 150 and a current 220 loads it; a current 180 shows the
		/// replay recap, with fireworks if the result beats the old score.
		/// </summary>
		public void CreateLevelRecap(int zombieCount, int result)
		{
			Singleton.GetInstance()._cursorManager.SetCursor(CursorType.NORMAL);
			
			if(CreateLevelRecapObject(result))
			{
				Singleton.GetInstance()._tutorialManager.Hide();
			
				Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.UI);
				
				_recap						= new Recap();
				_recap._uiManager			= this;
				Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.RECAP, _recap, LayerControl.PROCESS_THIS_LAYER_ONLY);
				
				if(_recap._prevScore > 0
				&& Singleton.GetInstance()._Interior == true)
				{
					bool processLevelDetails   			= false;
					//Check to see if last play has gotten the finish state above what was JUST achieved
					LevelDetails det					= Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
					
					string currentLevel					= Singleton.GetInstance()._playerData.GetLevelNames()[Singleton.GetInstance()._currentTown];
					int prevScore						= Singleton.GetInstance()._playerData.GetScoreAtLevel(currentLevel, Singleton.GetInstance()._currentLevelInTown - 1);
					int currentScore					= Singleton.GetInstance()._currentLevel.GetTotal();
					
					// A previous score below the goal leaves processLevelDetails false, so that
					// case also shows the replay recap.
					if(prevScore >= det._expert)
					{
						processLevelDetails				= Singleton.GetInstance()._customerManager._allPerfect;
					}
					else if(prevScore >= det._goal)
					{
						processLevelDetails				= currentScore >= det._expert;
					}
					
					if(processLevelDetails)
					{
						LoadLevelRecap(zombieCount, result);
					}
					else
					{
						_recap.CreateReplayRecap();
					
						if(result > _recap._prevScore)
						{
							PlayFireWorks();
						}
					}
				}
				else
				{
					LoadLevelRecap(zombieCount, result);
				}

				// The HUD slides out once the recap is in place.
				Hide();
			}
			else
			{
				ShowLevelRecap();
			}
		}
		
		public void ShowLevelRecap()
		{
			_levelRecap.SetActiveRecursively(true);
		}
		
		/// <summary>
		/// _addToRecapMovement makes CreateText and CreateButton register new items with the recap
		/// window while the XML is read. The "icon_goal" node's file is resolved through
		/// GetResultIcon, which also sets finishState, plays the win or lose effects and may start
		/// fireworks; the button setup after the loop depends on that state.
		/// </summary>
		public void LoadLevelRecap(int zombieCount, int result)
		{
			Debug.Log("bill in LoadLevelRecap() = " + Singleton.GetInstance()._currentLevel._score);
			if(_recapMovement == null)
			{
				_recapMovement				= _backgroundGroup.AddComponent<WindowMovement>();
				_recapMovement.Start();
				_recapMovement._state		= windowState.NORMAL;
				_addToRecapMovement			= true;
			}
			
			string levelRecapXmlFile				= 	Singleton.GetInstance()._Interior ? "levelrecap" : "levelrecapgrave";
			
			List<XmlNode> uiDataList				= XMLParser.ParseXMLByElementName("Images/LevelDetails/LevelRecap/" + levelRecapXmlFile, "Canvas", "Rectangle");
			//Find XMLNode "Canvas" ==> "Rectangle"
			float nodeIdx						= ConsVariable.UILevelRecapLayer;
			Vector2	offset						= new Vector2(0,0);
			foreach(XmlNode node in uiDataList)
			{
				XMLNodeDetails det				= XMLParser.GetNodeDetails(node);
				Sprite2D spr          			= null;
				
				// Nodes whose names contain "button" load from the buttons folder, all others from
				// the recap folder.
				string directory				= GetImageDirectory_LevelRecap(det._name);
				//ZOMBIES
				CreateRecapZombies(det, zombieCount, nodeIdx + 1, offset);
				
				//RESULTS
				det._filename					= GetImageFile_LevelRecap(det._filename);
				
				//PROCESS BUTTON
				if(CreateButton(det, nodeIdx) == true)
				{
					nodeIdx						+= 0.1f;
					continue; //on to the next image
				}
				
				//PROCESS TEXT
				if(det._name.Contains("text_"))
				{
					CreateText(det, nodeIdx, offset);
				}
				//if it's zombies, ignore for now. will handle later on
				else if(det._name.Contains("icon_zombie") == false)
				{//Create Spirtes					
					spr							= new Sprite2D();
					spr.InitSprite(det._name, directory + det._filename);
					spr.SetPosition(det._x + offset.x, det._y + offset.y, det._width, det._height, false); //normal image
					spr.SetZPosition(nodeIdx);
					spr.GetGameObject().transform.parent = _levelRecap.transform;
					
					if(det._name.Contains("icon_goal"))
					{
						_trophyIcon					= spr;
					}
					else if(det._name.Contains("sunray"))
					{
						_trophyGlow					= spr;
					}
					
					// "black" sprites are kept out of the recap window so they stay still while
					// the window slides in.
					if(det._name.Contains("black"))
					{
                        spr.SetPosition(det._x, det._y, det._width, det._height, false); //normal image
					}
					else
					{
						_recapMovement.AddSprite2DToWindow(spr);
					}
				}
				nodeIdx							+= 0.1f;
			}
			
			// The second recap button is hidden by default and shown only next to a Retry label
			// when an interior level is not finished; otherwise the first button is centred
			// horizontally.
			if(_recap.buttons.Count > 1)
			{
				_recap.buttons[1].SetVisible(false);	
			}
			
			if(finishState == levelState.NOT_FINISHED
			&& Singleton.GetInstance()._Interior == true)
			{
				_recap.buttons[0]._buttonText.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("Retry"));
				if(_recap.buttons.Count > 1)
				{
					_recap.buttons[1].SetVisible(true);	
				}
			}
			else if(Singleton.GetInstance()._Interior == true)
			{
				_recap.buttons[0].SetPosition(ConsVariable.SCREEN_WIDTH / 2, _recap.buttons[0].GetPosition().y, true);
			}
			else
			{
				_recap.buttons[0].SetPosition(ConsVariable.SCREEN_WIDTH / 2, _recap.buttons[0].GetPosition().y, true);
			}
			
			// This has to follow the XML loop, because _iconRects is filled while the nodes are
			// read.
			CreateZombieIcons(nodeIdx);
			
			foreach(Button button in _recapButtons)
			{
				if(_addToRecapMovement)
				{
					_recapMovement.AddButtonToWindow(button);
				}
			}
			
			// The last town in _levels, joined with its level count, names the final level (a town
			// "x" with 5 levels gives "x5"); a finished final level outside relaxed mode counts
			// towards the "storyteller" achievement.
			string finalTown						= Singleton.GetInstance()._qlsManager._levels[Singleton.GetInstance()._qlsManager._levels.Count - 1];
			int finalLevel                          = Singleton.GetInstance()._qlsManager.GetLevelCountInTown(finalTown);
			
			if(finishState != levelState.NOT_FINISHED
			&& Singleton.GetInstance()._activeLevel == (finalTown + finalLevel)
			&& Singleton.GetInstance()._relaxedMode == false)
			{
				Singleton.GetInstance()._achievementManager.IncrementAchievement("storyteller");
			}
			// Registration stops here, and the window is set to HIDDEN before StartEntry so that
			// it slides in from off screen.
			_addToRecapMovement						= false;
			_recapMovement._state					= windowState.HIDDEN;
			_recapMovement.StartEntry();
		}
		
		/// <summary>
		/// Recap for a failed protect mission, built from its own XML onto _movement. Existing
		/// recap buttons are hidden, and the new buttons take their label from the second "_" part
		/// of the node name (a name without "_" cannot be used). "recapbutton2" goes to the map and
		/// any other button restarts.
		/// </summary>
		public void ProtectionFailedRecap()
		{
			//Level Recap to be used to load images and UI
			if(_levelRecap == null)
			{
				_levelRecap				= new GameObject();
				_levelRecap.name		= "UI_LevelRecap";
				_levelRecap.transform.parent = _backgroundGroup.transform;
			}
			
			if(_movement == null)
			{
				_movement				= _levelRecap.AddComponent<WindowMovement>();
				_movement.Start();
			}
			
			
			_movement._state		= windowState.HIDDEN;
			
			Singleton.GetInstance()._tutorialManager.Hide();
			
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.UI);
			
			_recap							= new Recap();
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.RECAP, _recap, LayerControl.PROCESS_THIS_LAYER_ONLY);
			
			foreach(Button button in _recap.buttons)
			{
				button.SetVisible(false);
			}
			
			List<XmlNode> xmlNodeList		= XMLParser.ParseXMLByElementName("Images/LevelDetails/ProtectRecap/protect_recap", "Canvas", "Rectangle");
			//Find XMLNode "Canvas" ==> "Rectangle"
			float nodeIdx					= ConsVariable.UILevelRecapLayer;
			foreach(XmlNode node in xmlNodeList)
			{
				XMLNodeDetails det			= XMLParser.GetNodeDetails(node);
				
				//PROCESS BUTTON
				if(det._name.Contains("button"))
				{						
					GameObject tempParent	= new GameObject();
					tempParent.name			= "longbutton-" + det._name;
					
					string []temp			= det._name.Split('_');

					Button button			= new Button(det._name, temp[1], new Vector2(det._x, det._y), new Vector2(det._width, det._height), nodeIdx, tempParent, "FontChizz38");
					_buttonInUI.Add(button);
					
					//FIND THE BUTTON ACTIONS
					if(det._name.Contains("recapbutton2"))
					{
						button.SetActionUponClick("GotoMap", this); //go back to level select ...
					}
					else
					{
						button.SetActionUponClick("Restart", this);
					}
					
					tempParent.transform.parent = _backgroundGroup.transform;
					_movement.AddButtonToWindow(button);
					
					_recap.buttons.Add(button);
					
					nodeIdx						+= 0.1f * ConsVariable.UILevelRecapLayer;
					continue; //on to the next image
				}
				
				//PROCESS TEXT
				if(det._name.Contains("text_"))
				{
					CreateProtectRecapText(det, nodeIdx, new Vector2(0,0), true);
				}
				else
				{		
					// A sprite named "protect_<name>" is drawn only when <name> equals the current
					// VIP's name; names without a second part are skipped.
					if(det._name.Contains("protect_"))
					{
						string []temp	= det._name.Split('_');
						if(temp.Length < 2)
						{
							continue; //if it doesn't have the 2nd underline, ignore it. 
						}
						if(temp[1] != Singleton.GetInstance()._protectFromZombieManager._vip._data._name)
						{
							continue;
						}
					}
					
					Sprite2D spr			= new Sprite2D();
					spr.InitSprite(det._name, "Images/LevelDetails/ProtectRecap/" + det._filename);
					spr.SetPosition(det._x, det._y, det._width, det._height, false);
					spr.SetZPosition(nodeIdx);
					spr.GetGameObject().transform.parent = _levelRecap.transform;
					nodeIdx					+= 0.1f * ConsVariable.UILevelRecapLayer;
					
					_movement.AddSprite2DToWindow(spr);
				}
			}
			
			_movement.StartEntry();
			Hide();
		}
		
		/// <summary>
		/// Returns false for nodes without "button" so the caller can treat them as text or images.
		/// Buttons named with "GoToMap" use the second recap background, and "longbutton" names
		/// move the label 3 down.
		/// </summary>
		private bool CreateButton(XMLNodeDetails det, float layer, bool withmovement = false)
		{
			if(det._name.Contains("button") == false)
			{
				return false;
			}
			
			GameObject tempParent	= new GameObject();
			tempParent.name			= "longbutton-" + det._name;
			
			string fileName			= "recapbutton1";
			
			if(det._name.Contains("GoToMap"))
			{
				fileName			= "recapbutton2";
			}
			
			Button button			= new Button(det._name, fileName, new Vector2(det._x, det._y), new Vector2(det._width, det._height), layer, tempParent, "FontChizz38");
			
			if(det._name.Contains("longbutton"))
			{
				button._textYOffset		= 3;
			}
			
			_buttonInUI.Add(button);
			
			// The callback is chosen from the button's own name through the same substring rules
			// as the HUD buttons.
			SetCallBackForButton(button, button._buttonname);
			
			tempParent.transform.parent = _backgroundGroup.transform;
			
			if(_recap != null)
			{
				_recap.buttons.Add(button);
			}
			
			_buttonInUI.Add(button);
			
			if(_addToRecapMovement)
			{
				_recapButtons.Add(button);
			}
			
			if(withmovement == true)
			{
				_movement.AddButtonToWindow(button);
			}
			
			return true;
		}
		
		public string GetImageDirectory_LevelRecap(string imageName)
		{
			string directory   	= "Images/LevelDetails/LevelRecap/";
			if(imageName.Contains("button"))
			{
				directory = "Images/Buttons/";
			}
			
			return directory;
		}
		
		/// <summary>
		/// Interior "icon_zombie" nodes only record a rectangle here; the icons themselves are
		/// placed later by CreateZombieIcons. Info panels, stone-defence scenes and other nodes are
		/// ignored, and exterior nodes go to CreateExteriorRecap.
		/// </summary>
		private void CreateRecapZombies(XMLNodeDetails det, int zombieCount, float layer, Vector2 offset)
		{
			if(det._name.Contains("info_panel"))
			{
				return;
			}
			
			if(Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A 
			|| Singleton.GetInstance()._sceneType == sceneType.STONEDEF_B)
			{
				return;
			}
			
			if(det == null)
			{
				return;
			}
			if(det._name.Contains("icon_zombie") == false)
			{
				return;
			}
			
			if(Singleton.GetInstance()._Interior == false)
			{
				CreateExteriorRecap(det, layer, offset);
				return;
			}
			
			layer							+= 0.001f;
			_iconRects.Add(new Rect(det._x, det._y, det._width, det._height));	
		}
		
		/// <summary>
		/// Gives each zombie of the level an icon, drawn black when its name ends in "|runaway"
		/// (the suffix is cut off before the file lookup). Icon i goes in row 1 at _iconRects[i];
		/// icon i - count goes in row 2, one rectangle height lower; icons beyond two rows are not
		/// positioned. Rows pack left to right with a 4 px gap, e.g. widths 40 and 30 put the
		/// second icon's centre at x + 40 + 4 + 15 = x + 59.
		/// </summary>
		public void CreateZombieIcons(float layer)
		{
			List<string> zombies			= Singleton.GetInstance()._customerManager.GetZombieAnimList();
			int totalZombieCount			= zombies.Count;
			
			List<Sprite2D> zombieRecapIconSpriteRow1 = new List<Sprite2D>();
			List<Sprite2D> zombieRecapIconSpriteRow2 = new List<Sprite2D>();
			
			List<Vector2> row1Pos			= new List<Vector2>();
			List<Vector2> row2Pos			= new List<Vector2>();
			
			List<float> row1Size			= new List<float>();
			List<float> row2Size			= new List<float>();
			
			for(int i = 0; i < totalZombieCount; i++)
			{				
				if(i > zombies.Count)
				{
					break;
				}
				
                string nameOfZombie			= zombies[i];
				bool isRunaway				= false;
				if(nameOfZombie.Contains("|runaway") == true)
				{
					nameOfZombie			= nameOfZombie.Remove(nameOfZombie.IndexOf("|runaway"));
					isRunaway				= true;
				}
				
				Sprite2D spr					= new Sprite2D();
				spr.InitSprite("zombieIcon" + i, "Images/Zombies/icon_" + nameOfZombie);
				spr.SetParentTransform(_levelRecap);
				spr.SetZPosition(layer);
				
				float width						= spr._rSize.x;
				if(i < _iconRects.Count)
				{
					row1Pos.Add( new Vector2(_iconRects[i].x, _iconRects[i].y + (_iconRects[i].height) - 3));
					zombieRecapIconSpriteRow1.Add(spr);
					row1Size.Add(width);
				}
				else
				{
					int idx					= i - _iconRects.Count;
					if(idx < _iconRects.Count)
					{
						row2Pos.Add( new Vector2(_iconRects[idx].x, _iconRects[idx].y + (_iconRects[idx].height*2) - 4));
						zombieRecapIconSpriteRow2.Add(spr);
						row2Size.Add(width);
					}
				}
			
				if(isRunaway)
				{
					spr.SetColor(new Color(0, 0, 0));
				}
			}
			
			if(row1Pos.Count > 0)
			{
				Vector2 nextLeftPos				= row1Pos[0];
				float padding					= 4;
				
				for(int j = 0; j < zombieRecapIconSpriteRow1.Count; j++)
				{
					if(j == 0)
					{
						zombieRecapIconSpriteRow1[j].SetBottomPosition(row1Pos[j].x, row1Pos[j].y, false, true);
						nextLeftPos				= new Vector2(row1Pos[j].x + row1Size[j], row1Pos[j].y);
						continue;
					}				
				
					float xPos					= nextLeftPos.x + padding + row1Size[j]/2;
					zombieRecapIconSpriteRow1[j].SetBottomPosition(xPos, row1Pos[j].y, true, false);
					nextLeftPos					= new Vector2(xPos + row1Size[j]/2, row1Pos[j].y);
				}
				
				// Row 2 is laid out only inside the row 1 branch, which is fine because row 2 is
				// filled only after row 1 is full.
				if(row2Pos.Count > 0)
				{
					nextLeftPos					= row2Pos[0];
					for(int j = 0; j < zombieRecapIconSpriteRow2.Count; j++)
					{
						if(j == 0)
						{
							zombieRecapIconSpriteRow2[j].SetBottomPosition(row2Pos[j].x, row2Pos[j].y, false, true);
							nextLeftPos				= new Vector2(row2Pos[j].x + row2Size[j], row2Pos[j].y);
							continue;
						}				
				
						float xPos				= nextLeftPos.x + padding + row2Size[j]/2;
						zombieRecapIconSpriteRow2[j].SetBottomPosition(xPos, row2Pos[j].y, true, false);
						nextLeftPos				= new Vector2(xPos + row2Size[j]/2, row2Pos[j].y);
					}
				}
				
				if(_addToRecapMovement)
				{
					for(int j = 0; j < zombieRecapIconSpriteRow1.Count; j++)
					{
						_recapMovement.AddSprite2DToWindow(zombieRecapIconSpriteRow1[j]);
					}
					
					for(int j = 0; j < zombieRecapIconSpriteRow2.Count; j++)
					{
						_recapMovement.AddSprite2DToWindow(zombieRecapIconSpriteRow2[j]);
					}
				}
			
			}
		}
		
		private void CreateExteriorRecap(XMLNodeDetails det, float layer, Vector2 offset)
		{
		}
		
		/// <summary>
		/// A "recaptitle" node gets the title string in the 38 font; any other text node shows the
		/// VIP-specific popup string from "sidequest_protect_popup" plus the VIP name, wrapped to
		/// the node width and resized to fit.
		/// </summary>
		private bool CreateProtectRecapText(XMLNodeDetails det, float layerNumber, Vector2 offset, bool withmovement = false)
		{
			if(Utils.AllowTextCreate(det) == false)
			{
				return false;
			}
			
			string []temp					= det._name.Split('_');
			string text						= "textname";
			
			if(temp.Length > 1)
			{
				text						= temp[1];
			}
			
			Text txt						= new Text();
			string textString				= "text here";
			Color setColor					= ConsVariable.lightyellow;
			
			GameObject parent				= _backgroundGroup;
			
			if(_levelRecap != null)
			{
				parent						= _levelRecap;
			}
			
			if(text.Contains("recaptitle"))
			{
				textString					= Singleton.GetInstance()._stringManager.GetStringFromTable(text);
				txt.TextWithOutline(textString, parent, "FontChizz38", TextWrapMode.NONE);
			}
			else
			{
				string popupKey				= "sidequest_protect_popup" + Singleton.GetInstance()._protectFromZombieManager._vip._data._name;
				textString					= Singleton.GetInstance()._stringManager.GetStringFromTable(popupKey);
				txt.NormalText(textString, parent, "FontChizz24", TextWrapMode.NEWLINE, det._width);
				txt.SetTextWithResize(textString);
				txt.SetColor(setColor);
			}
			
			txt.SetPosition(offset.x + det._x + det._width / 2, SCREEN_HEIGHT - (offset.y + det._y + det._height/2), layerNumber);
			
			if(withmovement && _movement != null)
			{
				_movement.AddTextToWindow(txt);
			}
			
			return true;
		}
		
		/// <summary>
		/// Shared text builder for HUD and recap; the second "_" part of the node name decides the
		/// content. "value" names get live numbers ("text_cashvalue" shows the score; "scorevalue"
		/// becomes _moneyText; "totalvalue" becomes the tally), "string" and "recaptitle" go
		/// through GetRecapString, and other names are looked up directly. Value texts swap fill
		/// and outline colours. A new text joins the HUD window first, otherwise the recap window,
		/// otherwise _movement.
		/// </summary>
		private bool CreateText(XMLNodeDetails det, float layerNumber, Vector2 offset, bool withmovement = false)
		{
			if(Utils.AllowTextCreate(det) == false)
			{
				return false;
			}
			
			if(_upgrade)
			{
				return CreateUpgradeText(det, layerNumber);
			}
			
			string []temp					= det._name.Split('_');
			string text						= "textname";
			
			if(temp.Length > 1)
			{
				text						= temp[1];
			}
			
			Text txt						= new Text();
			string textString				= "text here";
			Color setColor					= ConsVariable.lightyellow;
			Color outlineColor				= ConsVariable.darkbrown;
			
			GameObject parent				= _backgroundGroup;
			
			if(text.Contains("value"))
			{
				textString					= GetRecapValues(text);
				
				if(det._name.Contains("scorevalue"))
				{ 
					setColor				= ConsVariable.darkbrown;
					outlineColor			= ConsVariable.lightyellow;
					_moneyText				= txt;
				}
				else if(det._name.Contains("totalvalue"))
				{
					_scoreTallyText			= txt;
				}
			}
			else if(text.Contains("string") 
				  || text.Contains("recaptitle"))
			{
				textString					= GetRecapString(text);
			}
			else
			{
				textString					= Singleton.GetInstance()._stringManager.GetStringFromTable(text);
			}
			
			if(_levelRecap != null)
			{
				parent						= _levelRecap;
			}
			
			if(text.Contains("recaptitle")
			  || text.Contains("totalvalue"))
			{
				txt.TextWithOutline(textString, parent, "FontChizz38", TextWrapMode.NONE);
			}
			else if(text.Contains("escapedzombies"))
			{
				txt.TextWithOutline(textString, parent, "FontChizz24", TextWrapMode.NONE);
			}
			else
			{
				txt.TextWithOutline(textString, parent, "FontChizz28", TextWrapMode.NONE);
			}
			
			if(text.Contains("value"))
			{
				txt.SetColor(outlineColor, setColor);
			}
			else
			{
				txt.SetColor(setColor, outlineColor);
			}
			
			txt.SetPosition(offset.x + det._x + det._width / 2, SCREEN_HEIGHT - (offset.y + det._y + det._height/2), layerNumber);
			
			if(_addToHudMovement)
			{
				_hudMovement.AddTextToWindow(txt);
			}
			else if(_addToRecapMovement)
			{
				_recapMovement.AddTextToWindow(txt);
			}
			else if(withmovement && _movement != null)
			{
				_movement.AddTextToWindow(txt);
			}
			
			return true; //skip the rest
		}
		
		/// <summary>
		/// In upgrade mode only "upgrades" nodes become text; returning false lets the constructor
		/// treat any other node as an image.
		/// </summary>
		private bool CreateUpgradeText(XMLNodeDetails det, float layerNumber)
		{
			if(det._name.Contains("upgrades") == false)
			{
				return false;
			}
			
			Text txt							= new Text();
			if(det._name.Contains("upgradesuilabel"))
			{
				txt.TextWithOutline("--", _backgroundGroup, "FontChizz22", TextWrapMode.NONE);
				txt.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("upgradesuilabel"));
			}
			else
			{
				txt.NormalText("--", _backgroundGroup, "FontChizz28", TextWrapMode.NONE);
				txt.SetColor(ConsVariable.darkbrown);
				_moneyText						= txt;
			}
			
			txt.SetPosition(det._x + det._width/2, SCREEN_HEIGHT - (det._y + det._height/2), layerNumber);
			
			return true;
		}
		
		/// <summary>
		/// Outdoors, the three recap tags get "grave" appended, e.g. "recaptitle" becomes
		/// "recaptitlegrave", before the string-table lookup.
		/// </summary>
		private string GetRecapString(string tag)
		{
			if(Singleton.GetInstance()._Interior == false)
			{
				if(tag.Contains("recaptitle"))
				{
					tag					+= "grave";
				}
				else if(tag.Contains("messstring"))
				{
					tag					+= "grave";
				}
				else if(tag.Contains("totalstring"))
				{
					tag					+= "grave";
				}
			}
			
			return Singleton.GetInstance()._stringManager.GetStringFromTable(tag);
		}
		
		/// <summary>
		/// "totalvalue" returns "$0" and arms the tally, so UpdateTally counts up to the level
		/// total. "zombievalue" counts indoors as processed out of entered zombies and outdoors as
		/// all customers minus finished ones, e.g. 10 customers with 2 finished gives "8 out of 10"
		/// after the table prefix.
		/// </summary>
		private string GetRecapValues(string tag)
		{
			string result				= "0";
		
			if(tag.Contains("cashvalue"))
			{
				result							= Singleton.GetInstance()._currentLevel._score.ToString("$#,0");
				Debug.Log("current score is " + Singleton.GetInstance()._currentLevel._score);
			}
			else if(tag.Contains("messvalue"))
			{
				result							= Singleton.GetInstance()._currentLevel._bonus.ToString("$#,0");
			}
			else if(tag.Contains("totalvalue"))
			{
				int total						= Singleton.GetInstance()._currentLevel.GetTotal();
				_targetScore					= total;
				_animateScore					= true;
				result							= 0.ToString("$#,0");
			}
			else if(tag.Contains("zombievalue"))
			{
				int processedCount				= Singleton.GetInstance()._customerManager.CountProcessedZombies();
				int totalCount					= Singleton.GetInstance()._customerManager.GetAllCustomers().Count;
				
				if(Singleton.GetInstance()._Interior == true)
				{
					totalCount					= Singleton.GetInstance()._customerManager.CountEnteredZombies();
				}
				
				if(Singleton.GetInstance()._Interior == false)
				{
					processedCount				= totalCount - Singleton.GetInstance()._customerManager.CountFinishedZombies();
				}
				
				result							= Singleton.GetInstance()._stringManager.GetStringFromTable("zombiesprepared")
												+ " " + processedCount + " out of " + totalCount;
			}
			return result;
		}
		
		/// <summary>
		/// Centres a "window" node on the map's screen: a 600 wide window on a 1024 wide screen
		/// gets x offset 212; other nodes keep the given offset.
		/// </summary>
		private Vector2 ComputeUIOffset(XMLNodeDetails det, Vector2 offset)
		{
			if(det._name.Contains("window"))
			{
				int newoffsetX						= (Singleton.GetInstance()._map.GetScreenWidth() - det._width) / 2;
				int newoffsetY						= (Singleton.GetInstance()._map.GetScreenHeight() - det._height) / 2;
				
				return new Vector2(newoffsetX, newoffsetY);
			}
			
			return offset;
		}
		
		/// <summary>
		/// Swapping the "icon_goal" file for the result icon runs SetFinishState, with its sounds,
		/// claps and fireworks.
		/// </summary>
		private string GetImageFile_LevelRecap(string oldFile)
		{
			if(oldFile.Contains("icon_goal"))
			{
				return GetResultIcon();
			}
			return oldFile;
		}
		
		public string GetLevelRecapBG()
		{
			if(Singleton.GetInstance()._Interior)
			{
				return "window1";
			}
			
			return "window2";
		}
		
		/// <summary>
		/// Records the state for later saving. PERFECT, EXPERT and FINISHED play the win effects
		/// and return their icon name; NOT_FINISHED, or any other state, plays the lose sound and
		/// returns "icon_failed".
		/// </summary>
		private string SetFinishState(levelState state)
		{
			finishState						= state;
			
			Debug.Log("SetFinishState - " + state);
			
			if(state == levelState.PERFECT
			   || state == levelState.EXPERT
			   || state == levelState.FINISHED)
			{
				Singleton.GetInstance()._soundManagerGameobject.PlaySFX("win_level");
				Singleton.GetInstance()._clapManager.PlayClaps();
				PlayFireWorks();
				
				if(state == levelState.PERFECT)
				{
					return "icon_perfect";
				}
				else if(state == levelState.EXPERT)
				{
					return "icon_expert";
				}
				else if(state == levelState.FINISHED)
				{
					return "icon_goal";
				}
				
			}
			else
			{
				Singleton.GetInstance()._soundManagerGameobject.PlaySFX("lose_level");
			}
			
			return "icon_failed";
		}
			
		/// <summary>
		/// Indoors the level total is ranked against the thresholds. With goal 100, expert 200 and
		/// perfect 300, a total of 250 gives EXPERT, or PERFECT when every customer was perfect;
		/// 300 or more is PERFECT, 100–199 FINISHED, and below 100 NOT_FINISHED. Outdoors the
		/// graveyard rules apply.
		/// </summary>
		public string GetResultIcon()
		{
			string image					= string.Empty;
			LevelDetails det				= Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
			
			if(Singleton.GetInstance()._Interior == true)
			{
				if(Singleton.GetInstance()._currentLevel.GetTotal() >= det._perfect)
				{
					image 					= SetFinishState(levelState.PERFECT);
				}
				else if(Singleton.GetInstance()._currentLevel.GetTotal() >= det._expert)
				{
					if(Singleton.GetInstance()._customerManager._allPerfect
						&& Singleton.GetInstance()._Interior)
					{
						image 				= SetFinishState(levelState.PERFECT);
					}
					else
					{
						image				= SetFinishState(levelState.EXPERT);
					}
				}
				else if(Singleton.GetInstance()._currentLevel.GetTotal() >= det._goal)
				{
					image					= SetFinishState(levelState.FINISHED);
				}
				else
				{
					image					= SetFinishState(levelState.NOT_FINISHED);
				}
			}
			else
			{
				image						= GetGraveYardResults();
			}
			
			return image;
		}
		
		////////////////////////////////////////////////////////////
		//GetGraveYardResults
		////////////////////////////////////////////////////////////
		public string GetGraveYardResults()
		{
			// Arrangement scenes use the externally set _graveResult. WHACKA fails from 3 runaway
			// zombies, WHACKB always finishes, and any other outdoor game fails from 3 finished
			// zombies.
			string image					= string.Empty;

			if(Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A
				|| Singleton.GetInstance()._sceneType == sceneType.ARRANGE_B)
			{
				image						= SetFinishState(_graveResult);
			}
			else if(Singleton.GetInstance()._sceneType == sceneType.WHACK
				&& Singleton.GetInstance()._loadedMiniGame == "WHACKA")
			{
				if(Singleton.GetInstance()._customerManager.CountRunawayZombies()>= 3)
				{
					image					= SetFinishState(levelState.NOT_FINISHED);
				}
				else
				{
					image					= SetFinishState(levelState.FINISHED);
				}
			}
			else if(Singleton.GetInstance()._sceneType == sceneType.WHACK
				&& Singleton.GetInstance()._loadedMiniGame == "WHACKB")
			{
				image						= SetFinishState(levelState.FINISHED);
			}
			else if(Singleton.GetInstance()._customerManager.CountFinishedZombies() >= 3)
			{
				image						= SetFinishState(levelState.NOT_FINISHED);
			}
			else
			{
				image						= SetFinishState(levelState.FINISHED);
			}
			
			return image;
		}
		
		/// <summary>
		/// Indoors, a true result from SaveInteriorScore means it has already started a transition,
		/// so nothing else runs; outdoors the graveyard best is saved. A minigame whose key equals
		/// the current level in town is played next; otherwise the level select transition follows.
		/// The level data is reset in both cases.
		/// </summary>
		public void GotoNextLevel()
		{
			bool processed					= false;
			
			Dictionary<int, MinigameData> minigameDet	= Singleton.GetInstance()._minigameManager.GetMinigameDetailsAtTown(Singleton.GetInstance()._currentTown);
			
			if(Singleton.GetInstance()._Interior == true)
			{
				if(SaveInteriorScore() == true)
				{
					return;
				}
			}
			else 
			{
				SaveGraveyardScore();
			}
			
			if(Singleton.GetInstance()._Interior == true
				&& minigameDet != null)
			{
				foreach(KeyValuePair<int, MinigameData> data in minigameDet)
				{
					Debug.Log("atlevel - " + data +  "    _currentLevelInTown: " + Singleton.GetInstance()._currentLevelInTown);
					if(data.Key == Singleton.GetInstance()._currentLevelInTown)
					{
						Singleton.GetInstance()._minigameManager.PlayMinigame(data.Value._name, _backgroundGroup, data.Value._level);
						processed			= true;
					}
				}
			}
			
			Singleton.GetInstance()._currentLevel.Reset();
			
			if(processed == false)
			{
				TransitionToLevelSelect();
			}
		}
		
		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, a tutorial level always takes the first
		/// branch, and so does a failed level that is not a replay; both transition away and return
		/// true. Otherwise the rank is stored only when the saved rank for this 1-based level is
		/// not above finishState in enum order. In that case the profile gains the improvement over
		/// the stored score, clamped at zero (stored 150, now 220 gives +70), and the profile is
		/// saved.
		/// </summary>
		public bool SaveInteriorScore()
		{
			List<levelState> temp		= Singleton.GetInstance()._playerData.GetLevelDetails(Singleton.GetInstance()._activeTown);
			Debug.Log("SaveInteriorScore()");
			if(finishState == levelState.NOT_FINISHED
			&& Singleton.GetInstance()._isReplay == false
			|| Singleton.GetInstance()._tutorialLevel == true)
			{
				string nextLevel		= "interior";
				if (Singleton.GetInstance()._tutorialLevel == true)
				{
					// Only a positive difference from the saved tutorial score is added to the
					// money.
					float difference					= ProfileManager.GetInstance().GetActiveProfile().SaveTutorialScore( Singleton.GetInstance()._currentLevel.GetTotal()); 
					
					if (difference > 0)					
					{
						ProfileManager.GetInstance().GetActiveProfile().money += difference;
						ProfileManager.GetInstance().GetActiveProfile().SaveData();
					}
					
					ProfileManager.GetInstance().GetActiveProfile().SaveTutorial();					
					
					Singleton.GetInstance()._currentLevelInTown = 1;
					Singleton.GetInstance()._tutorialLevel = false;
					Singleton.GetInstance()._repeatTutorial = false;
					
					bool hasClip = ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Contains("Localvl1Cinematics");
					nextLevel = hasClip == false ? "Localvl1Cinematics" : "interior";
					Singleton.GetInstance()._cutsceneXML = "Localvl1Cinematics";
				}
				
				Transition tran			= _backgroundGroup.AddComponent<Transition>();
				tran.Initialize(false, nextLevel);
				Singleton.GetInstance()._currentLevel.Reset();
				return true;
			}
			else
			{
				if(temp[Singleton.GetInstance()._currentLevelInTown - 1] <= finishState)
				{		
					//Compute the score diff
					string currentLevel			= Singleton.GetInstance()._playerData.GetLevelNames()[Singleton.GetInstance()._currentTown];
					int prevScore				= Singleton.GetInstance()._playerData.GetScoreAtLevel(currentLevel, Singleton.GetInstance()._currentLevelInTown - 1);

					int currentScore			= Singleton.GetInstance()._currentLevel.GetTotal();
                    
                    int diffScore				= currentScore - prevScore;
					if(diffScore < 0)
					{
						diffScore				= 0;
					}
				
					{
						LevelDetails det				= Singleton.GetInstance()._qlsManager.GetLevelDetails(Singleton.GetInstance()._activeLevel);
						if(Singleton.GetInstance()._Interior == true)
						{
							// The first goal-level result on level 3 of a "funeraria_level_" town
							// turns on both level-select intro flags.
							if(diffScore >= det._goal
								&& currentLevel.Contains("funeraria_level_")
								&& Singleton.GetInstance()._currentLevelInTown == 3
								&& ProfileManager.GetInstance().GetActiveProfile()._levelselectIntro[0] == false)
							{
								ProfileManager.GetInstance().GetActiveProfile()._levelselectIntro[0]			= true;
								ProfileManager.GetInstance().GetActiveProfile()._levelselectIntro[1]			= true;
							}
						}
						
						ProfileManager.GetInstance().GetActiveProfile().money  += diffScore;

						temp[Singleton.GetInstance()._currentLevelInTown - 1] = finishState;
						
						Singleton.GetInstance()._currentLevel.UpdateSingleton();
					
						ProfileManager.GetInstance().GetActiveProfile().SaveScoreData();
						ProfileManager.GetInstance().GetActiveProfile().SaveServedData();
						ProfileManager.GetInstance().GetActiveProfile().SaveEscapeData();
						ProfileManager.GetInstance().GetActiveProfile().SaveData();
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Pays only the improvement over the stored best for this minigame and town: best 500 with
		/// a total of 650 adds 150 money and stores 650, while a total of 400 changes nothing.
		/// </summary>
		public void SaveGraveyardScore()
		{
			List<levelState> temp		= Singleton.GetInstance()._playerData.GetLevelDetails(Singleton.GetInstance()._activeTown);
			int currentScore			= Singleton.GetInstance()._playerData.GetGraveScore(Singleton.GetInstance()._loadedMiniGame, Singleton.GetInstance()._currentTown);
			
			int totalScore				= Singleton.GetInstance()._currentLevel.GetTotal();
			
			int diffScore                   = totalScore - currentScore;
			if(diffScore < 0)
			{
				diffScore              = 0;
			}
			
			Debug.Log("SaveGraveyardScore()   diff = " + diffScore);
			
			if(diffScore > 0)
			{
				ProfileManager.GetInstance().GetActiveProfile().money  += diffScore;
				Singleton.GetInstance()._playerData.UpdateScoreAtGraveTown(Singleton.GetInstance()._loadedMiniGame, Singleton.GetInstance()._currentTown, totalScore);
				ProfileManager.GetInstance().GetActiveProfile().SaveScoreData();
        		ProfileManager.GetInstance().GetActiveProfile().SaveData();
			}
		}
		
		/// <summary>
		/// The tutorial leads to its intro cinematic until that has been seen; otherwise
		/// GetCinematic chooses. Music stops, and the cinematic track starts only when a cutscene
		/// follows and the cutscene XML is "Town3End".
		/// </summary>
		public void TransitionToLevelSelect()
		{
			Transition tran	= _backgroundGroup.AddComponent<Transition>();
			
			string saveName			= "LevelSelect";
			
			if(Singleton.GetInstance()._tutorialLevel)
			{
				bool hasClip = ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Contains("Localvl1Cinematics");
				saveName = hasClip == false ? "Localvl1Cinematics" : "LevelSelect";
				Singleton.GetInstance()._cutsceneXML = "Localvl1Cinematics";
			}
			else
			{
				saveName				= GetCinematic();
			}
			
			Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
			
			if(saveName != "LevelSelect" && Singleton.GetInstance()._cutsceneXML == "Town3End")
			{
				Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/cinematic", true);
			}
			
			tran.Initialize(false, saveName);
		}
		
		/// <summary>
		/// Indoors this is always the level select. Outdoors, each town 0–7 names the scene that
		/// leads to a transition cinematic, "TransitionTown" plus town + 2 (town 1 gives
		/// "TransitionTown3"), with town 7 using its end cinematic. A cinematic already seen falls
		/// back to the level select and resets _lastTownEntered; in every other case _cutsceneXML
		/// receives the chosen name, even "LevelSelect".
		/// </summary>
		public string GetCinematic()
		{
			Debug.Log("GetCinematic()");
			string saveName				= "LevelSelect";
			bool hasClip				= false;
			bool needCheck				= false;
			
			if(Singleton.GetInstance()._Interior == true)
			{
				return saveName;
			}
			
			switch(Singleton.GetInstance()._currentTown)
			{
				case 0: 	needCheck = Singleton.GetInstance()._minigame == "Exterior";
							break;
				case 1: 	needCheck = Singleton.GetInstance()._sceneType == sceneType.WHACK && Singleton.GetInstance()._minigame == "WhackAMole";
							break;
				case 2: 	needCheck = Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A;
							break;
				case 3: 	needCheck = Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A;
							break;
				case 4: 	needCheck = Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A;
							break;
				case 5: 	needCheck = Singleton.GetInstance()._sceneType == sceneType.ARRANGE_A;
							break;
				case 6: 	needCheck = Singleton.GetInstance()._sceneType == sceneType.STONEDEF_A;
							break;
				case 7: 	needCheck = Singleton.GetInstance()._minigame == "Exterior";
							break;
			};
			
			if(needCheck)
			{
				string tag					= "TransitionTown";
				saveName					= tag + (Singleton.GetInstance()._currentTown + 2).ToString();
				
				if(Singleton.GetInstance()._currentTown == 7)//end town
				{
					saveName				= "Town8EndCinematics ";
				}
				
				hasClip						= ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Contains(saveName);
				saveName					= hasClip == false ? saveName : "LevelSelect";
				
				if(hasClip)
				{
					Singleton.GetInstance()._lastTownEntered			= -1;
				}
			}
			
			if(hasClip == false)
			{
				Singleton.GetInstance()._cutsceneXML					= saveName;
			}

			Debug.Log("GetCinematic() - "+ saveName + "    needcheck: " + needCheck + "  currenttown: " + Singleton.GetInstance()._currentTown + "    scenetype: " + Singleton.GetInstance()._sceneType);
			return saveName;
		}
		
		public void GotoMap()
		{
			Singleton.GetInstance()._fromInterior = false;
			Transition tran	= _backgroundGroup.AddComponent<Transition>();
			tran.Initialize(false, "LevelSelect");
		}
		
		/// <summary>
		/// The Recap and minigame layers are popped and the UI layer is pushed back before the
		/// interior is loaded again, and the tutorial flag carries over as a repeat.
		/// </summary>
		public void Restart()
		{
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.RECAP);
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.MINIGAME);
			Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.UI, this, LayerControl.PROCESS_THIS_LAYER_IF_HIT);
			
			//Restart
			Singleton.GetInstance()._repeatTutorial		= Singleton.GetInstance()._tutorialLevel;
			
			Transition tran	= _backgroundGroup.AddComponent<Transition>();
			tran.Initialize(false, "interior");
			Singleton.GetInstance()._currentLevel.Reset();
		}
		
		public void HideLevelRecap()
		{
			_levelRecap.SetActiveRecursively(false);
		}
			
		public bool IsRecapLoaded()
		{
			return _levelRecap != null;
		}
	#endregion

	#region DebugText Textures
		public void AddDebugText()
		{
			_DebugTextDisplay						= new Text();
			_DebugTextDisplay.NormalText("", _backgroundGroup, "FontChizz28", TextWrapMode.NONE);
			_DebugTextDisplay.SetColor(Color.white);
			_DebugTextDisplay.SetPosition(750, 730, ConsVariable.UILayerNumer);
		}
		/// <summary>
		/// AddDebugText has to be called first; before that _DebugTextDisplay is null.
		/// </summary>
		public void SetDebugTextPosition(float x, float y)
		{
			_DebugTextDisplay.SetPosition(x, y, ConsVariable.UILayerNumer);
		}
		public void SetDebugText(string text)
		{
			_DebugTextDisplay.SetText(text, Color.white);
		}
	#endregion
	
	/// <summary>
	/// Only sets flags: the first n slots become taken and the rest free, e.g. n = 2 with 5 heads
	/// gives T, T, F, F, F. No sprite changes.
	/// </summary>
	public void UpdateZombieHeadsUI(int zombies)
	{
		for(int i = 0; i < _graveZombieHeads.Count; i++)
		{
			_graveZombieHeadsVisibility[i]= (i < zombies) ? true : false;
		}
	}
	
	/// <summary>
	/// Puts the small icon of the given customer into the first free head slot and marks it taken;
	/// an empty customer name, or no free slot, changes nothing. The position is set again after
	/// the texture swap so the head stays in place.
	/// </summary>
	public void ShowZombieHead(int zombieID)
	{
		for(int i = 0; i < _graveZombieHeads.Count; i++)
		{
			if(_graveZombieHeadsVisibility[i] == false)
			{
				string map = Singleton.GetInstance()._qdsManager.GetCustomerDetailsViaIdx(zombieID)._name;
				if(map == string.Empty)
				{
					return;
				}
				map += "_icon_small";
				_graveZombieHeads[i].ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Exterior/UILevels/" + map ));
				Vector2 pos	= _graveZombieHeads[i].GetPosition(true);
				_graveZombieHeads[i].SetPosition(pos.x, pos.y, true, true);
				_graveZombieHeadsVisibility[i]	= true;
				break;
			}
		}
	}
	
	/// <summary>
	/// One confirmation window is shared through the singleton; it is created on first use and only
	/// its strings change afterwards.
	/// </summary>
	public void ShowConfirmationWindow(string title = "confirmation", string body = "message")
	{
		if(Singleton.GetInstance()._confirmationWindow == null)
		{
			ConfirmationWindow cwin				= new ConfirmationWindow();
			cwin.Initialize();
			Singleton.GetInstance()._confirmationWindow						= cwin;
		}
		
		Singleton.GetInstance()._confirmationWindow.SetString(title, body);
	}
	
	/// <summary>
	/// Indoors outside upgrade mode, this builds a hidden goal popup whose entrance callback starts
	/// a 1.5 second leave timer; elsewhere the reference is null, and UpdateMoneyText checks for
	/// that.
	/// </summary>
	public void CreateGoalNotification()
	{
		if(Singleton.GetInstance()._Interior && _upgrade == false)
		{
			Sprite notificationSprite		= new Sprite();
			notificationSprite.InitSprite("notification", "Images/Popups/goalreached");
			notificationSprite.SetPosition(800, 40, true, true);
			notificationSprite.SetParentTransform(_backgroundGroup);
			notificationSprite.SetZPosition(ConsVariable.MiniGamesZ - 10);
			
			_goalNotification				= _backgroundGroup.AddComponent<WindowMovement>();
			_goalNotification.Start();
			_goalNotification.AddSpriteToWindow(notificationSprite);
			
			//Set Callback
			_goalNotification.SetCallbackOnEntrance("GoalNotificationEntered", this);
			notificationSprite.SetVisible(false);
			
			_goalNotificationShowing		= false;
		}
		else
		{
			_goalNotification				= null;
		}
	}
	
	public void GoalNotificationEntered()
	{
		//create timer to leave
		GameObject goAlloc = new GameObject();
		// The timer object sits under the UI root, so DestroyUI removes it even if it has not
		// fired yet.
		goAlloc.name						= "notification timer";
		goAlloc.transform.parent			= _backgroundGroup.transform;
		Countdowntimer time					= goAlloc.AddComponent<Countdowntimer>();
		
		time.Initialize(1.5f, "HideGoalNotification", goAlloc, this);
		
		time.StartTimer();
	}
	
	public void HideGoalNotification()
	{
		_goalNotificationShowing = false;
		_goalNotification.StartLeave();
	}
	
	public void GoalNotificationExpert()
	{
		// The same popup is reused with the expert texture; GoalNotificationPerfect below does the
		// same with the perfect texture.
		_goalNotification.ChangeSpriteTexture("Images/Popups/expertreached");
		_goalNotification.StartEntry();
		_goalNotificationShowing = true;
		Singleton.GetInstance()._powerupManager.HideItemDefinition();
	}
	
	public void GoalNotificationPerfect()
	{
		_goalNotification.ChangeSpriteTexture("Images/Popups/perfectreached");
		_goalNotification.StartEntry();
		_goalNotificationShowing = true;
		Singleton.GetInstance()._powerupManager.HideItemDefinition();
	}
	
	/////////////////////////////////////////////
	//MONEY PAGEUP ANIMATION
	////////////////////////////////////////////
	public void LoadMoneySparkAnimation()
	{
		// Built once and kept hidden; PlayMoneySparkAnimation shows it, and its end callback
		// OnMoneySparkEnd hides it again.
		if(_moneyUpdateAnimation == null)
		{
			Filmstrip filmStrip					= new Filmstrip("Images/Effects/xml/anim_spark", "Images/Effects/anim_spark");
			_moneyUpdateAnimation				= new AnimatedSprite("Money_Sparks", filmStrip.GetSprites());
			_moneyUpdateAnimation.GetAnimationController().SetTimelines(filmStrip._maptimelines);
			_moneyUpdateAnimation.SetZPosition(300.0f);
			_moneyUpdateAnimation.GetAnimationGroup().transform.parent = _backgroundGroup.transform;
			_moneyUpdateAnimation._centers		= filmStrip._centers;
			_moneyUpdateAnimation.SetPosition(ConsVariable.SCREEN_WIDTH / 2, ConsVariable.SCREEN_HEIGHT - 100, false);
			_moneyUpdateAnimation.GetAnimationGroup().SetActiveRecursively(true);
			_moneyUpdateAnimation.SetVisible(false);
			_moneyUpdateAnimation.GetAnimationController().SetCallBack("OnMoneySparkEnd", this, null);
		}
	}
	
	public void PlayMoneySparkAnimation(float x = 512.0f, float y = 630.0f) 
	{
		// Does nothing until LoadMoneySparkAnimation has run.
		if(_moneyUpdateAnimation != null)
		{
			_moneyUpdateAnimation.SetPosition(x, y, false);
			_moneyUpdateAnimation.SetVisible(true);
			_moneyUpdateAnimation.GetAnimationController().Play(false, 0.033f, "main", 0, false);
		}
	}
		
	public void OnMoneySparkEnd()
	{
		if(_moneyUpdateAnimation != null)
		{
			_moneyUpdateAnimation.SetVisible(false);
		}
	}
		
	/// <summary>
	/// Works in two phases. While idle it returns until the score changes, then maps the last and
	/// new scores onto the current threshold segment. Example: width 200, segment 0 to a goal of
	/// 1000, last 250 and score 600 give columns 50 and 120. Reaching the goal swaps in the expert
	/// meter's pixels and clears the texture; reaching expert fills to full width; past perfect the
	/// ratios are pinned.
	/// </summary>
	public void UpdateMeter()
	{
		if(_updateMeter == false)
		{
			_updateMeter						= _lastScore == Singleton.GetInstance()._currentLevel._score ? false : true;
			
			if(_updateMeter == false)
			{
				return;
			}
			
			if(Singleton.GetInstance()._currentLevel._score >= _cashTargets[_currentCashTarget])
			{
				_lastScore						= _cashTargets[_currentCashTarget];
				_previousCashTarget				= _cashTargets[_currentCashTarget];
				
				_currentCashTarget++;
				
				if(_currentCashTarget >= _cashTargets.Count)
				{
					_currentCashTarget			= _cashTargets.Count - 1;
					_currentratio				= 1;
					_targetratio				= 1;
					
					return;
				}
				else if(_currentCashTarget == 1)
				{
					_meterOriginal				= Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Interior/UILevels/meter_expert");
					_meterColors				= _meterOriginal.GetPixels();
					Utils.ResetPixels(_meterTransparent, Utils.TransparentClear);
					_meterTransparent.Apply();
					_targetMeter.ChangeTexture(_meterOriginal);
				}
				else if(_currentCashTarget == 2)
				{
					_targetratio					= (int)_meterWidth;

					_lastScore						= (int)Singleton.GetInstance()._currentLevel._score;
					return;
				}
			}
			
			_currentratio							= (int)(_meterWidth * (_lastScore - _previousCashTarget) / (_cashTargets[_currentCashTarget] - _previousCashTarget));
			_targetratio							= (int)(_meterWidth * (Singleton.GetInstance()._currentLevel._score - _previousCashTarget) / (_cashTargets[_currentCashTarget] - _previousCashTarget));
			if(_currentratio > (int)_meterWidth)
			{
				_currentratio						= (int)_meterWidth;
			}
			
			if(_targetratio > (int)_meterWidth)
			{
				_targetratio						= (int)_meterWidth;
			}
			
			_lastScore								= (int)Singleton.GetInstance()._currentLevel._score;
			return;
		}

		if(Singleton.GetInstance()._useEffects == false)
		{
			return;
		}
		
		// Animates at least 0.01 of the width per frame: width 200 at 1/60 s gives 3 columns per
		// frame, and the last step is cut to end exactly on _targetratio.
		float ratioX								= Time.deltaTime;
		if(ratioX < 0.01f)
		{
			ratioX									= 0.01f;
		}
		int width									= (int)(ratioX * _meterWidth);

		if (_currentratio + width >= _targetratio)
		{
			_updateMeter							= false;
			width									= _targetratio - _currentratio;
		}
		
		Color[] origPixels							= _meterColors;
		Color[] pixels								= new Color[width];

		for (int y = 0; y < _meterHeight; y++)
		{
			// Source index of row y at the current column: column 50, row 2 and width 200 give 50
			// + 400 = 450.
			int start								= (int)(_currentratio + y * _meterWidth);
			System.Array.Copy(origPixels, start, pixels, 0, width);       // move our rolling slice from original into the dynamic texture
			
			_meterTransparent.SetPixels(_currentratio, y, width, 1, pixels);    // set a single row of pixels into our dynamic texture
		}

		pixels										= null;
		origPixels									= null;
	
		_meterTransparent.Apply();
		
		// Apply above uploads the changed columns; advancing the column here makes the next call
		// continue where this one stopped.
		_currentratio								+= width;
	}
	
	/// <summary>
	/// Ignored while the HUD is already hidden or leaving; otherwise it starts a 0.5 second slide
	/// out.
	/// </summary>
	public void Hide()
	{
		if(_hudMovement == null)
		{
			return;
		}
		
		if(_hudMovement._state == windowState.HIDDEN
			|| _hudMovement._state == windowState.LEAVE)
		{
			return;
		}
		
		_hudMovement.StartLeave();
		//0.5f is the length of the leaving
		_hudMovement.SetLeaveTime(0.5f);
	}
	
	/// <summary>
	/// Only a hidden or leaving HUD is brought back, with a 0.3 second entry.
	/// </summary>
	public void Show()
	{
		if(_hudMovement == null)
		{
			return;
		}
		
		if(_hudMovement._state == windowState.HIDDEN
			|| _hudMovement._state == windowState.LEAVE)
		{
			
		}
		else
		{
			return;
		}
		
		_hudMovement.StartEntry();
		//0.3f is the length of the entry
		_hudMovement.SetEntryTime(0.3f);
	}
	
////////////////////////////////////////////////////////
//UI DESTROY
////////////////////////////////////////////////////////
	public void DestroyUI()
	{
		// The window movements are released first, then the owned sprites, the button list and the
		// spark animation, and the root object last. Destroying the root removes every child
		// object. Several lists are set to null here, so later calls to methods that walk them
		// would fail.
		if(_movement != null)
		{
			_movement.DestroyMovement();
		}
		if(_hudMovement != null)
		{
			_hudMovement.DestroyMovement();
		}
		if(_recapMovement != null)
		{
			_recapMovement.DestroyMovement();
		}
		
		_recapButtons.Clear();
		
		_movement				= null;
		_hudMovement			= null;
		_recapMovement			= null;
		
		if(_graveZombieHeads != null)
		{
			foreach(Sprite2D spr in _graveZombieHeads)
			{
				if(spr != null)
				{
					spr.DestroySprite();
				}
			}
		}
		_graveZombieHeads		= null;
		
		if(_randomList != null)
		{
			foreach(Sprite2D spr in _randomList)
			{
				if(spr != null)
				{
					spr.DestroySprite();
				}
			}
		}
		_randomList				= null;
		
		if(_slices != null)
		{
			foreach(Sprite2D spr in _slices)
			{
				if(spr != null)
				{
					spr.DestroySprite();
				}
			}
		}
		_slices					= null;
		
		_buttonInUI.Clear();
		_buttonInUI				= null;
		
		if(_moneyUpdateAnimation != null)
		{
			_moneyUpdateAnimation.DestroyAnimation();
		}
		_moneyUpdateAnimation	= null;
		
		UnityEngine.Object.Destroy(_backgroundGroup);
	}
}
