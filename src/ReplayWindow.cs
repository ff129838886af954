/*
 * Builds a replay summary window from an XML layout and fills it with the stored results of one
 * level. CreateRePlayLevel turns each layout Rectangle into a text, a button, an icon slot or a
 * plain sprite, and registers each with a WindowMovement added to the background group. ShowMe
 * reads the score, served and escaped counts for a level slot, sets the badge and score text,
 * pushes the RECAP input layer and lays out the zombie icons. Hide starts the leave movement, and
 * on leave WindowMovement calls HideReplay, which pops the layer and deactivates the group.
 * CreateRePlayLevel must run before ShowMe, because it creates recapGroup, _scoreText, _badge and
 * the icon pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
internal class ReplayWindow : InputHandler
{
	/// <summary>
	/// Parent of every text, button and plain sprite in the window; ShowMe and HideReplay switch it
	/// on and off.
	/// </summary>
	GameObject recapGroup = null;
	/// <summary>
	/// Z-order counter that grows as elements are created, so later layout nodes are drawn at
	/// higher layers.
	/// </summary>
	public int _layerNumber = 0;
	List<Button> _buttonInUI = new List<Button>();
	/// <summary>
	/// Zero-based index of the level shown, set by ShowMe and read again by Replay.
	/// </summary>
	int ix=0;
	Sprite2D _badge=null;
	Text _scoreText=null;
	/// <summary>
	/// Area the zombie icons are spread across, taken from an info_panel sprite or computed once
	/// ten icon slots are known.
	/// </summary>
	Rect _panelRect;
	Rect _iconZombieRect;
	GameObject _backgroundgroup;
	WindowMovement _movement;
	List<Rect> _iconRects = new List<Rect>();
	/// <summary>
	/// Pool of icon sprites; ShowIconZombies uses them by index, served customers first, then
	/// escaped ones.
	/// </summary>
	List<Sprite2D> _iconZombies = new List<Sprite2D>();
	public void CreateRePlayLevel(GameObject _backgroundGroup)
	{
		_backgroundgroup = _backgroundGroup; 
		_movement =_backgroundGroup.AddComponent<WindowMovement>();
		// Start is invoked directly, so its setup has run before any element is registered below.
		_movement.Start();
			
		// The leave callback is named as a string and invoked on this object when the leave
		// movement ends.
		_movement.SetCallbackOnLeave("HideReplay",this);
		recapGroup = new GameObject();
		recapGroup.name = "Play Again";
		recapGroup.transform.parent = _backgroundGroup.transform;
		
		List <XmlNode> nodeContainingSprite = XMLParser.ParseXMLByElementName("Images/LevelSelect/replay2/levelinfo" , "Canvas", "Rectangle");
		
		foreach (XmlNode node in nodeContainingSprite)
		{
			XMLNodeDetails det = XMLParser.GetNodeDetails(node);
			// Each handler returns true when it used the node, so a node is handled by the first
			// match; nodes that no handler takes become plain sprites.
			if(CreateText(det))
			{
			}
			else if(CreateButton(det))
			{
			}
			else if(GetIconPoint(det))
			{
			}
			else
			{
				Sprite2D spr = new Sprite2D();
				spr.InitSprite(det._name,"Images/LevelSelect/replay2/"+det._filename,recapGroup);
				spr.SetPosition((float)det._x,(float)det._y,false,true);
				spr.SetZPosition(_layerNumber);
				++_layerNumber;
				CheckSprite(det,spr);
				// The sprite whose name contains icon_result becomes the badge that SetResultIcon
				// re-textures.
				if(det._name.Contains("icon_result"))
				{
					_badge = spr;
				}
				
				_movement.AddSprite2DToWindow(spr);
			}
				
		}
			
		// The window starts hidden; this also pops the RECAP input layer.
		HideReplay();
			
	}
	/// <summary>
	/// icon_zombie nodes are stored only as slot rectangles. When the tenth one arrives, the panel
	/// is computed from slots 0 and 9. For example, slot 0 at (100,200) and slot 9 at (500,200),
	/// both 40x40, move the copy of slot 9 to y=255 and give a panel of (100,200,440,95). Later
	/// slots are recorded, but no further sprites are created.
	/// </summary>
	public bool GetIconPoint(XMLNodeDetails det)
	{
		if(!det._name.Contains("icon_zombie"))
		{
			return false;
		}
		_iconRects.Add(new Rect((float)det._x,(float)det._y,(float)det._width,(float)det._height));
		_iconZombieRect = new Rect((float)det._x,(float)det._y,(float)det._width,(float)det._height);
		if(_iconRects.Count == 10)
		{
			Rect nw = _iconRects[0];
			Rect nw2 = _iconRects[9];
			// Rect is a struct, so only the local copy moves; _iconRects[9] keeps its layout
			// position.
			nw2.y += 15 + nw2.height;
			_panelRect = new Rect(nw.x,nw.y,nw2.x+nw2.width - nw.x ,nw2.y+nw2.height-nw.y);
			// Creates twenty sprites: the first ten sit on the slots, and the second ten repeat
			// the same x positions one row lower, shifted by the slot height plus 7.
			for(int i =0 ; i < _iconRects.Count*2 ; ++i)
			{
				Sprite2D spr = new Sprite2D();
				// Placeholder face; SetupZombieIcons swaps in the real texture before an icon is
				// shown.
				spr.InitSprite("zombieIcon"+i.ToString(),"Images/Zombies/icon_zombie1");
				spr.SetZPosition(_layerNumber);
				if(i < _iconRects.Count)
				{
					spr.SetPosition(_iconRects[i].x,_iconRects[i].y,false,true);
				}
				else
				{
					int t = i - _iconRects.Count ;
					spr.SetPosition(
								_iconRects[t].x
								,_iconRects[t].y+_iconRects[t].height + 7
								,_iconRects[t].width
									,_iconRects[t].height
								,false);
				}
				
				spr.SetParentTransform(_backgroundgroup);
				spr.SetVisible(false);
				_iconZombies.Add(spr);
				_movement.AddSprite2DToWindow(spr);
			}
		}
		
		return true;
	}
	/// <summary>
	/// Needs a name containing "button" and at least one underscore. The segment after the first
	/// underscore labels the button, so "button_PLAY" gives "PLAY". The button sits one layer above
	/// the bumped counter.
	/// </summary>
	private bool CreateButton(XMLNodeDetails det )
	{
		if(!det._name.Contains("button"))
		{
			return false;
		}
		string[] str = det._name.Split(new char[]{'_'});
		if(str.Length < 2 )
		{
			return false;
		}
		_layerNumber ++;
		GameObject buttonGroup = new GameObject();
		buttonGroup.name = "button-"+str[1];
		Button button = new Button(det._name,str[1],new Vector2((float)det._x,(float)det._y),new Vector2((float)det._width,(float)det._height),_layerNumber+1,buttonGroup,"FontChizz38");
		SetCallBackForButton (button,det._name);
		buttonGroup.transform.parent = recapGroup.transform;
		
		
		_buttonInUI.Add(button);
		_movement.AddButtonToWindow(button);
		return true;
	}
	/// <summary>
	/// An info_panel sprite defines the icon area. An icon_zombie sprite is hidden and joined by
	/// MaxZombies-1 hidden copies with the same rectangle.
	/// </summary>
	private void CheckSprite(XMLNodeDetails det,Sprite2D spr)
	{
		if(det._name.Contains("info_panel"))
		{		
			_panelRect = new Rect((float)det._x,(float)det._y,(float)det._width,(float)det._height);
		}
		else if(det._name.Contains("icon_zombie"))
		{
			spr.SetVisible(false);
			_iconZombies.Add(spr);
			for(int i = 1 ; i < ConsVariable.MaxZombies ; i ++)
			{
				Sprite2D iconZombie = new Sprite2D();
				iconZombie.InitSprite(det._name+i.ToString(),"Images/LevelSelect/replay2/"+det._filename);
				iconZombie.SetPosition((float)det._x , (float)det._y , (float)det._width,(float)det._height ,false);
				iconZombie.SetZPosition(_layerNumber);
				iconZombie.GetGameObject().transform.parent = recapGroup.transform;
				iconZombie.SetVisible(false);
				_iconZombies.Add(iconZombie);
			}
			_iconZombieRect = new Rect((float)det._x , (float)det._y , (float)det._width,(float)det._height);
		}
	}
	/// <summary>
	/// Handles "text_" names whose second segment is either a string-table key or contains "value".
	/// A value text has no string set here, and the node named gbearnedvalue becomes _scoreText,
	/// which ShowMe fills.
	/// </summary>
	private bool CreateText(XMLNodeDetails det )
	{
		bool isTextDone = false;
		if(det == null)
		{
			return isTextDone;
		}
		if(det._name.Contains("text_"))
		{
			string[] str = det._name.Split(new char[]{'_'});
			string textname = "textname";
			// Names without a second segment return false, so the node falls through to the
			// button, icon and sprite checks.
			if(str.Length > 1)
			{
				Text txt = new Text();
				TextAlignment align = TextAlignment.Center;
				textname = str[1];
				
				if(textname.Contains("value"))
				{
					if(det._name.Contains("gbearnedvalue"))
					{
						_scoreText = txt;
					}
				}
				else
				{
					// Only translated labels get special alignment: "_gbearned_" labels are
					// right-aligned and "_zombiesprepared_" labels left-aligned; all others stay
					// centered.
					textname =Singleton.GetInstance()._stringManager.GetStringFromTable(textname);
					if(det._name.Contains("_gbearned_"))
					{
						 align = TextAlignment.Right;	
					}
					else if(det._name.Contains("_zombiesprepared_"))
					{
						align = TextAlignment.Left;
					}
				}
				
				if(det._name.Contains("TitleReplay"))
				{
					txt.TextWithOutline(textname,recapGroup,"FontChizz38",TextWrapMode.NONE,100,1);
				}
				else
				{
					txt.NormalText(textname,recapGroup,"FontChizz28",TextWrapMode.NONE,100);
				}
				
				// Places the text at the rectangle's center with y flipped; with screen height H,
				// y=100 and height 40 give H-120.
				txt.SetPosition((float)( det._x +det._width/2 ),(float)(ConsVariable.SCREEN_HEIGHT - (det._y + det._height/2))  ,(float)_layerNumber);
				txt.SetAlignment(align);
				_layerNumber ++;
				isTextDone = true;
				
				_movement.AddTextToWindow(txt);
			}
		}
			
		return isTextDone;
	}
	/// <summary>
	/// Gathers three successive sprites, starting at a node named "button", into one Button. The
	/// ref arguments carry the partial list, group and name between calls. The method returns true
	/// while it absorbs a sprite, and on the third sprite it builds the button, adds hover scaling
	/// from 1 to (1.05,1.1), and resets the list and group to null for the next button.
	/// </summary>
	private bool ProcessButton(ref List<Sprite2D> buttonList , Button button , ref GameObject buttonGroup , ref string buttonName, XMLNodeDetails det , Sprite2D spr)
	{
		bool isdone = false;
		if(det._name.Contains("button") && buttonList == null )
		{
			buttonList = new List<Sprite2D>();
			buttonName = det._name;
			buttonGroup = new GameObject();
			buttonGroup.name = "button "+det._name;
		}
		if(buttonList != null)
		{
			if(buttonList.Count < 3)
			{
				spr.AddBoundingBoxBasedTexture();
				buttonList.Add(spr);
				spr.GetGameObject().transform.parent = buttonGroup.transform;
				
			isdone = true;
			if( buttonList != null && buttonList.Count == 3 )
			{
				button = new Button(buttonList,50);
				button._buttonname = buttonGroup.name;
				Vector2 _scaled = new Vector2(1.05f , 1.1f);
					string[] st = det._name.Split(new char[]{'_'});
					string textname = "textname";
					if(st.Length > 1)
					{
						// The label is the first underscore segment of the third sprite's name.
						textname = st[0];
					}
					button.SetText(textname, buttonGroup,"FontChizz38");
					
			button.AddInterPolatedScale(buttonGroup,new Vector2(1,1) , _scaled);
				SetCallBackForButton (button,buttonName);
				_buttonInUI.Add(button);
			buttonList = null;
			buttonGroup = null;
		
			}
			
			}
		}
		
		return isdone;
	}
	/// <summary>
	/// Both tests are case-sensitive substring checks on the node name; a name matching neither
	/// gets no click action.
	/// </summary>
	public void SetCallBackForButton(Button button , string name)
	{
		if( name.Contains("BACK"))
		{
			button.SetActionUponClick("Hide",this);
			button.SetSound("cancelbutton");
		}
		
		if(name.Contains("PLAY"))
		{
			button.SetActionUponClick("Replay",this);
		}
	}
	/// <summary>
	/// Flags a replay and adds a Transition to the background group; only the first level (ix 0) of
	/// town 0 passes "Interior", every other level passes "Upgrade".
	/// </summary>
	public void Replay()
	{
		Singleton.GetInstance()._isReplay = true;
		
		if(ix == 0 && Singleton.GetInstance()._currentTown ==0)
		{
			Transition transition = _backgroundgroup.AddComponent<Transition>();
			transition.Initialize(false,"Interior");
		}else
		{
			Transition transition = _backgroundgroup.AddComponent<Transition>();
			transition.Initialize(false,"Upgrade");	
					
		}
		
	}
	public void HideReplay()
	{
		Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.RECAP);
		recapGroup.SetActiveRecursively(false);
	}
	/// <summary>
	/// Each button gets a move to (-1,-1) before the leave starts, so the last pointer position no
	/// longer lies over any of them.
	/// </summary>
	public void Hide()
	{
		foreach(Button but in _buttonInUI)
		{
			but.MouseMove(-1,-1);
		}
		_movement.StartLeave();
	}
	public bool IsActive()
	{
		return recapGroup.active;
	}
	/// <summary>
	/// x is the zero-based level index within the current town. Statistics are looked up by level
	/// name and index, and level details by the name plus x+1, so level "L" with x=2 reads "L3".
	/// statelist must have an entry at x.
	/// </summary>
	public void ShowMe(int x)
	{
		ix = x;
		_movement.StartEntry();
		string lev = Singleton.GetInstance()._playerData.GetLevelNames()[Singleton.GetInstance()._currentTown];
		int replayScore = Singleton.GetInstance()._playerData.GetScoreAtLevel(lev,ix);
		int replayServed = Singleton.GetInstance()._playerData.GetServeddAtLevel(lev,ix);
		int replayEscaped = Singleton.GetInstance()._playerData.GetEscapedAtLevel(lev,ix);
		List<levelState> statelist = Singleton.GetInstance()._playerData.GetLevelDictionary()[lev];
		
		_scoreText.SetText(replayScore.ToString(),Color.black);
	
		LevelDetails lvldet = Singleton.GetInstance()._qlsManager.GetLevelDetails(lev+(ix+1));
		
		SetResultIcon(statelist[ix]);
		
		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.RECAP,this,LayerControl.PROCESS_THIS_LAYER_ONLY);
		recapGroup.SetActiveRecursively(true);
		// The order matters: SetupZombieIcons gives the served icons their face textures, then
		// ShowIconZombies positions and shows served+escaped icons.
		SetupZombieIcons(replayServed,lvldet);
		ShowIconZombies(replayServed,replayEscaped);
		Singleton.GetInstance()._soundManagerGameobject.PlaySFX("windowopen",false);
			
	}
	/// <summary>
	/// PERFECT, EXPERT and FINISHED each have their own badge; any other state shows the failed
	/// icon.
	/// </summary>
	public void SetResultIcon(levelState lvlstate)
	{
		if(lvlstate == levelState.PERFECT)
		{
			_badge.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Levelselect/replay2/icon_perfect"));
		}
		else if(lvlstate == levelState.EXPERT)
		{
			_badge.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Levelselect/replay2/icon_expert"));
		}	
		else if(lvlstate == levelState.FINISHED)
		{
			_badge.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Levelselect/replay2/icon_goal"));
		}
		else
		{
			_badge.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Levelselect/replay2/icon_failed"));	
		}
	}
	/// <summary>
	/// Hides the whole pool, then gives each of the first served icons the face of the matching
	/// customer, texture number id+1, so id 0 uses icon_zombie1. It stops at the shorter of the
	/// customer list and the pool.
	/// </summary>
	public void SetupZombieIcons(int served,LevelDetails lev)
	{
		foreach(Sprite2D spr in _iconZombies)
		{
			spr.SetVisible(false);
		}
		List<LevelCustomerDetails> faceList = lev.GetLevelCustomerDetails();
		for(int i = 0 ; i < served ; ++i)
		{
			if(i >= faceList.Count)
			{
				break;
			}
			if(i>= _iconZombies.Count)
			{
				break;
			}
			Sprite2D spr = _iconZombies[i];
			spr.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Zombies/icon_zombie"+(faceList[i]._id+1)));
			spr.SetVisible(true);
		}
	}
	/// <summary>
	/// Spreads served icons at full alpha and escaped icons at 0.4 alpha across the panel, inside a
	/// 30-unit margin on each side. With panel width 440, icon width 40 and 8 customers, the
	/// single-row width 8*55=440 exceeds 380, so two rows of 4 are used with a step of 380/4=95.
	/// With 5 customers one row fits and the step is 76.
	/// </summary>
	private void ShowIconZombies(int served,int escaped)
	{
		foreach(Sprite2D spr in _iconZombies)
		{
			spr.SetVisible(false);
		}
		float edgeOffset = 15;
		float defaultEdge = 2* edgeOffset;
		int totalCustomers = served + escaped;
		float minWidth = totalCustomers*(edgeOffset+_iconZombieRect.width);
		// Centers a single row vertically in the panel.
		float startY  = _panelRect.y + _panelRect.height/2 - _iconZombieRect.height/2;
				
		int iconLimit = totalCustomers;
		if(minWidth > _panelRect.width - (2*defaultEdge) ) { 
			
			// For two rows, the rows sit one above and one below the panel's center with a 15-unit
			// gap between them.
			startY  = _panelRect.y + _panelRect.height/2 - _iconZombieRect.height - edgeOffset/2; 
			// Odd totals round up, so 7 icons give 4 on the first row and 3 on the second.
			iconLimit = totalCustomers/2;
			if(totalCustomers%2 == 1)
			{
				iconLimit ++;
			}
			Debug.Log("Total Replay "+totalCustomers + ", iconLimit "+totalCustomers%2);
		}
		
		// With zero customers this divides by zero, giving an infinite float, but the loop below
		// never runs.
		float resizedWidth  = (_panelRect.width - (2*defaultEdge))/iconLimit - _iconZombieRect.width ;
		for(int i = 0 ; i < totalCustomers ; ++i)
		{
			if(i >=_iconZombies.Count)
			{
				break;
			}
			int k = i;
			float ystart = startY;
			float alpha = 1;
			if(i>= served)
			{
				alpha = .4f;
			}
			if(k >= iconLimit)
			{
				k -= iconLimit;
				ystart = startY+edgeOffset+_iconZombieRect.height;
			}
			float x  =_panelRect.x+defaultEdge+(k)*(resizedWidth+_iconZombieRect.width);
			_iconZombies[i].SetPosition(x,ystart,false,true);
			_iconZombies[i].SetVisible(true);
			_iconZombies[i].SetAlpha(alpha);
		}
	}
	/// <summary>
	/// Input is ignored while the window is moving; the first button that takes the press ends the
	/// search.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		bool isWorking = false;
		
		if(_movement.AllowInput() == false)
		{
			return isWorking ;
		}
	
		foreach(Button but in _buttonInUI)
		{
			isWorking = but.MouseDown(x,y);
			if(isWorking)
			{
				return true;
			}
		}
		return isWorking;
	}
	public void MouseMove(float x, float y)
	{
		if(_movement.AllowInput() == false)
		{
			return ;
		}
		foreach(Button but in _buttonInUI)
		{
			but.MouseMove(x,y);
		}
	}
	/// <summary>
	/// Same rule as MouseDown: no response during movement, and the release goes to the first
	/// button that accepts it.
	/// </summary>
	public bool MouseUp(float x, float y)
	{
		bool isWorking = false;
		
		if(_movement.AllowInput() == false)
		{
			return isWorking ;
		}
		
		foreach(Button button in _buttonInUI)
		{
			isWorking = button.MouseUp(x,y);
			
			if(isWorking)
			{
				break;
			}
		}
		return isWorking;
	}
}
