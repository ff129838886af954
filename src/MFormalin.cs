/*
 * Runs a vial-filling minigame with one vial per difficulty level, up to three. Initialize builds
 * the background and reset button, then lays out each vial's sprites and fill button from an XML
 * layout, keeping per-vial parallel lists indexed by vial number. Pressing a fill button sets
 * idxActive through buttonhold. While it stays set, Update copies a few more rows of the original
 * liquid pixels into a transparent texture and checks the fill height against a randomly placed
 * marker. MouseUp clears idxActive to stop filling, ResetMe empties every vial, and AlwaysUpdate
 * fades in the correct frame of each vial that reached its marker.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

class MFormalin : Minigame
{		
	List<Sprite> _sprites = new List<Sprite>();
	List<Sprite> _chemicals = new List<Sprite>();
	/// <summary>
	/// These lists, together with _chemicals, _markers, _correctFrames and the fade lists, are
	/// parallel: entry k belongs to vial k.
	/// </summary>
	List<Color[]> _vialsColors = new List<Color[]>();
	List<Texture2D> _vialsTransparent = new List<Texture2D>();
	List<Texture2D> _vialsOriginal = new List<Texture2D>();
	/// <summary>
	/// The next texture row to fill in each vial.
	/// </summary>
	List<float> _vialsRatio = new List<float>();
	List<Sprite> _markers = new List<Sprite>();
	
	List<Button> _buttons = new List<Button>();

	int _spacing = 218;
	/// <summary>
	/// Index of the vial being filled, or -1 when no fill button is held.
	/// </summary>
	int idxActive = -1;
	List<bool> _vialsCorrect = new List<bool>();
	int _difficulty = 1;
	
	List<Sprite> _correctFrames = new List<Sprite>();

	private const float FADEIN_TIME = 0.5f;
	private List<bool> _correctFadingIn = new List<bool>();
	private List<float> _fadeInPolledTime = new List<float>();
	
	int _layerNumber;
	Vector2 _offset;
	Vector2 currentHeight;
	
	DefaultBG _parent;

	//================================================================
	public void Initialize (int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty) 
	{ 
		_difficulty = difficulty;
		// Left edge chosen by vial count: difficulty 1 starts at 410, 2 at 300 and 3 at 185, so
		// difficulty must be 1 to 3.
		List<int> offs = new List<int>(){410,300,185};
		_offset.x = offs[_difficulty - 1] + _parent.offset.x; 
		_offset.y = 255 + _parent.offset.y;
		
		_layerNumber = layer;
		
		GameObject currentGameObject = null;
		CreateBackground(mggroup, zombiedetails._index);
	
		List <XmlNode> vialLayout = XMLParser.ParseXMLByElementName ("Images/LevelDetails/Interior/Micro/Formalin/viallayout", "Canvas", "Rectangle");
		List <XMLNodeDetails> vialDetails = new List<XMLNodeDetails>();
		foreach(XmlNode node in vialLayout)
		{
			XMLNodeDetails newnodedet = XMLParser.GetNodeDetails(node);
			vialDetails.Add(newnodedet);
		}			
		for(int k = 0; k < _difficulty; k++)
		{
			// Vials sit 218 units apart, so with difficulty 2 the second vial starts at 300 + 218
			// = 518, plus the parent offset.
			Vector2 pos = new Vector2(_offset.x + (k * _spacing), _offset.y);
			// prevHeight holds the height of the previous layout node; 220 seeds it for the first
			// node.
			float prevHeight = 220;
			_vialsCorrect.Add(false);
			
			for (int l = 0; l < vialDetails.Count; l++)
			{
				XMLNodeDetails nodedet = vialDetails[l];
				// Nodes named button become this vial's fill button, bound to buttonhold with the
				// vial index.
				if(nodedet._name.Contains("button"))
				{
					currentGameObject = new GameObject();
					currentGameObject.name = "fillbutton" + (k+1);
					currentGameObject.transform.parent = mggroup.transform;
					var fillbutton = new Button("fillbutton" + (k+1),//name
												"fill",//filename
												new Vector2(nodedet._x + pos.x, nodedet._y + pos.y),//pos
												new Vector2(nodedet._width,nodedet._height),//size																	   
												_layerNumber * 0.001f,
												currentGameObject);				
	
					SetCallBackForButton(fillbutton, "button" + (k+1));			
					_buttons.Add(fillbutton);
					_parent._movement.AddButtonToWindow(fillbutton);
				}
				else
				{
					string fileName = nodedet._filename;
					// Layout positions 0 to 2 have one image per vial, so their file name gets the
					// vial number.
					if(l == 0 || l == 1 || l == 2)
					{
						fileName += (k+1);
					}				
					float add = 0;
					Sprite sprite = new Sprite();
					sprite.InitSprite(
						nodedet._name + (k + 1),
						"Images/LevelDetails/Interior/Micro/Formalin/" + fileName,
						null);
					sprite.SetPosition(
						pos.x + nodedet._x, 
						pos.y + nodedet._y + add, 
						nodedet._width, 
						nodedet._height);
					sprite.SetZPosition(_layerNumber * 0.001f);
					sprite.SetParentTransform(mggroup);
					// Position 1 is the correct frame, hidden until the marker is reached.
					if(l == 1)
					{
						_correctFrames.Add(sprite);
						_correctFadingIn.Add(false);
						_fadeInPolledTime.Add (0);
						sprite.SetVisible(false);
					}
					else if(l == 2)
					{
						// Position 2 is the liquid. Its pixels and texture are kept as the source,
						// and a same-size cleared texture replaces it on screen. Filling starts at
						// the row given by texture height minus the sprite's raw height.
						_chemicals.Add(sprite);
						_vialsRatio.Add(sprite.GetTexture().height - sprite._rawSize.y);
						_vialsColors.Add(sprite.GetTexture().GetPixels());
						_vialsOriginal.Add(sprite.GetTexture());
						_vialsTransparent.Add(new Texture2D(sprite.GetTexture().width, sprite.GetTexture().height));
						Utils.ResetPixels(_vialsTransparent[_vialsTransparent.Count - 1], Utils.TransparentClear);
						_vialsTransparent[_vialsTransparent.Count - 1].Apply();
						_chemicals[_chemicals.Count - 1].ChangeTexture(_vialsTransparent[_vialsTransparent.Count - 1]);						
						Singleton.GetInstance()._textureManager.AddTextureToPool("vialbg" + k, _vialsTransparent[_vialsTransparent.Count - 1], false);
					}
					else if(l == 4)
					{		
						// Position 4 is the marker, placed at a random y. If the previous node is
						// 220 high, the range runs from pos.y + 230 to pos.y + 251, with the + 1
						// widening the top.
						float minRandY = pos.y + 230;
						float maxRandY = minRandY + prevHeight - 200; 
						float rand = Random.Range (minRandY, maxRandY + 1);
						sprite.SetPosition(pos.x + nodedet._x, rand);
						sprite.AddBoundingBoxBasedTexture();
						
						_markers.Add(sprite);
					}
					_sprites.Add(sprite);
					_parent._movement.AddSpriteToWindow(sprite);
				}
				prevHeight = nodedet._height;
				// The layer advances for every node, buttons included.
				_layerNumber++;
			}
		}		
		_layerNumber++;
	}
	
	public void DestroyMe()
	{
		foreach(Sprite sprite in _sprites)
		{
			sprite.DestroySprite();
		}
		foreach(Sprite sprite in _chemicals)
		{
			sprite.DestroySprite();
		}
		foreach(Sprite sprite in _markers)
		{
			sprite.DestroySprite();
		}
		foreach (Button button in _buttons)
		{
			button.DestroySprites();
		}
		_sprites.Clear();
		_chemicals.Clear();
		_vialsColors.Clear();
		_vialsTransparent.Clear();
		_vialsOriginal.Clear();
		_vialsRatio.Clear();
		_markers.Clear();
		_buttons.Clear();
		_vialsCorrect.Clear();
	}
	
	/// <summary>
	/// Reads the background canvas without the vial offset: header and moodframe rectangles go to
	/// the parent, and a button node becomes the reset button.
	/// </summary>
	public void CreateBackground(GameObject mggroup, int zombieIdx)
	{	
		List <XmlNode> level = XMLParser.ParseXMLByElementName ("Images/LevelDetails/Interior/Micro/Formalin/formalin", "Canvas", "Rectangle");
					
		foreach(XmlNode node in level)
		{			
			XMLNodeDetails nodedet = XMLParser.GetNodeDetails(node);
			
			if(nodedet._name.Contains("button"))
			{
			    CreateButtonReset(nodedet, mggroup);
			}									
			else if(nodedet._name.Contains("header"))
			{
				_parent.GetInstruction(eMinigamesType.FORMALIN, new Rect(nodedet._x, nodedet._y, nodedet._width, nodedet._height));
			}
			else if(nodedet._name.Contains("moodframe"))
			{
				_parent.SetFaceLayout(new Rect(nodedet._x, nodedet._y, nodedet._width, nodedet._height), zombieIdx);
			}
		}
	}
	
	public void CreateButtonReset(XMLNodeDetails det, GameObject mggroup)
	{
		GameObject currentGameObject = new GameObject();
		currentGameObject = new GameObject();
		currentGameObject.name = "resetbutton";
		currentGameObject.transform.parent = mggroup.transform;
		Button newButton = new Button (det._name, //name
										"reset",//filename
										 new Vector2(det._x, det._y),//pos
										 new Vector2(det._width,det._height),//size																 
										 _layerNumber * 0.001f,
										 currentGameObject);
		
		newButton._textYOffset = 7;
		SetCallBackForButton(newButton, "reset");				
				
		_buttons.Add(newButton);
		_parent._movement.AddButtonToWindow(newButton);
	}
	
	/// <summary>
	/// Callbacks are set by method name: button1 to button3 call buttonhold with 0 to 2, and reset
	/// calls ResetMe; any other name gets no callback.
	/// </summary>
	public void SetCallBackForButton(Button button, string name)
	{
		object[] obj = new object[1];
		if (name == "button1")
		{
			obj[0] = 0;
			button.SetActionUponClick("buttonhold", this, obj);
		}
		if (name == "button2")
		{
			obj[0] = 1;
			button.SetActionUponClick("buttonhold", this, obj);
		}
		if (name == "button3")
		{
			obj[0] = 2;
			button.SetActionUponClick("buttonhold", this, obj);
		}
		if (name == "reset")
		{
			button.SetActionUponClick("ResetMe", this);
		}
	}
	
	/// <summary>
	/// Empties each vial by returning its fill row to the start value and clearing the pixels of
	/// the liquid sprite's current texture. It then restores the default marker and hides the
	/// correct frame.
	/// </summary>
	public void ResetMe()
	{
		for(int k = 0; k < _difficulty; k++)
		{
			Sprite chem = _chemicals[k];
			_vialsRatio[k] = chem.GetTexture().height - chem._rawSize.y;			
			Utils.ResetPixels(chem.GetTexture(), Utils.TransparentClear);
			chem.GetTexture().Apply();
			_vialsCorrect[k] = false;
			_markers[k].ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Interior/Micro/Formalin/vialmeter_default"));
			_correctFadingIn[k] = false;
			_correctFrames[k].SetVisible(false);
		}	
		Singleton.GetInstance()._soundManagerGameobject.PlaySFX("microgames/preserving/drainliquid");
	}

	/// <summary>
	/// Only records which vial is filling; the filling itself happens in Update until MouseUp sets
	/// idxActive back to -1.
	/// </summary>
	public void buttonhold(int idx)
	{
		idxActive = idx;
		_parent._doneButton.SetVisible(true);
		_parent._doneButtonBG.SetVisible(true);
		Singleton.GetInstance()._soundManagerGameobject.PlaySFX("microgames/preserving/putliquid");

		if (_parent._withTutorials) {
			Singleton.GetInstance()._tutorialManager.SetNode (1, true);
		}
	}
	
	public void SetParent (DefaultBG pointer) { _parent=pointer; }
	public void MouseDown (float x, float y) 
	{
		foreach (Button button in _buttons)
		{
			button.MouseDown(x, y);
		}
	}
	
	public void MouseMove (float x, float y) 
	{
		foreach (Button button in _buttons)
		{
			button.MouseMove(x ,y);
		}
	}
	
	/// <summary>
	/// Releasing anywhere returns every button to normal and stops filling.
	/// </summary>
	public void MouseUp (float x, float y) 
	{
		foreach (Button button in _buttons)
		{
			button.SetState(eButtonState.NORMAL);
		}		
		idxActive = -1;
	}
	
	/// <summary>
	/// currCount is the number of vials not yet correct. With one vial, an unfinished state becomes
	/// 2, so it shows SAD rather than NORMAL. With three vials and two correct, it is 1 and shows
	/// NORMAL. Leaving HAPPY during a tutorial sets tutorial node 2.
	/// </summary>
	void SetFaceStates ()
	{		
		int count = 0;
		foreach(bool correct in _vialsCorrect)
		{
			count += correct == true ? 1 : 0;		
		}		
		int currCount = _vialsTransparent.Count - count;		
		if (_difficulty == 1)
		{
			if (currCount != 0)
			{
				currCount = currCount + 1;
			}
		}		
		
		switch (currCount)
		{
		case 1:
			if (_parent._withTutorials) {
				if (_parent._currentState == eFaceStates.HAPPY) {
					Singleton.GetInstance()._tutorialManager.SetNode (2, false); 
				}
			}
			_parent.SetFaceState(eFaceStates.NORMAL, true);
			break;
		case 0:
			_parent.SetFaceState(eFaceStates.HAPPY, true);
			if (_parent._withTutorials) {
				Singleton.GetInstance()._tutorialManager.SetNode (3, true);
			}
			break;
		default:
			if (_parent._withTutorials) {
				if (_parent._currentState == eFaceStates.HAPPY) {
					Singleton.GetInstance()._tutorialManager.SetNode (2, false);
				}
			}
			_parent.SetFaceState(eFaceStates.SAD, true);
			break;
		}
	}
	
	public void Update()
	{
		// While auto-paused, neither faces nor filling advance; AlwaysUpdate has no such check.
		if (Singleton.GetInstance()._autoPaused)
		{
			return;
		}
		
		SetFaceStates();

		if(idxActive != -1)
		{
			// Fills about 300 rows per second, with at least one row per frame: at 60 fps a
			// deltaTime near 0.0167 gives 5 rows.
			int v = (int)(Time.deltaTime * 300);
			int minRatio = v < 1 ? 1 : v;
			
			// Near the top the start row is pulled back so the copied block of minRatio rows stays
			// inside the texture.
			if(_vialsRatio[idxActive] + minRatio >= _vialsOriginal[idxActive].height)
			{
				Debug.Log (_vialsRatio[idxActive]);

				_vialsRatio[idxActive] = _vialsOriginal[idxActive].height - minRatio;
			}
			
			Color[] tempArr = _vialsColors[idxActive];
			Color[] myColors = new Color[_vialsOriginal[idxActive].width * minRatio];
			// Pixels are stored row by row, so row r starts at r times the width. The block is
			// written into the same rows of the shown texture.
			int startHeightRatio = (int)(_vialsRatio[idxActive] * _vialsOriginal[idxActive].width);
			System.Array.Copy(tempArr, startHeightRatio, myColors, 0, _vialsOriginal[idxActive].width * minRatio);			
			_vialsTransparent[idxActive].SetPixels(0, (int)_vialsRatio[idxActive], _vialsOriginal[idxActive].width, minRatio, myColors);
			_vialsTransparent[idxActive].Apply();
			
			_vialsRatio[idxActive] += minRatio;
			// The fill level becomes a point built from the vial's bottom position, the screen
			// height and the filled rows, then compared against the marker's bounding box.
			currentHeight.x = _chemicals[idxActive].GetBottomPosition(true).x;
			currentHeight.y = _vialsRatio[idxActive] + (ConsVariable.SCREEN_HEIGHT - _chemicals[idxActive].GetBottomPosition(true).y);
			
			// Inside the marker the vial counts as correct and its frame fade starts once. Above
			// the marker's top the vial is overfilled and the marker returns to default. Below the
			// marker it is not correct yet.
			if(_markers[idxActive].GetBoundingBox().Contains(currentHeight))
			{
				_vialsCorrect[idxActive] = true;			
				if (!_correctFadingIn[idxActive])
				{
					_correctFadingIn[idxActive] = true;
					_correctFrames[idxActive].SetAlpha(0);
					_correctFrames[idxActive].SetVisible(true);
					_fadeInPolledTime[idxActive] = 0;
				}	

				_markers[idxActive].ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Interior/Micro/Formalin/vialmeter_correct"));
			}
			else if(_markers[idxActive].GetBoundingBox().GetMaximum().y < currentHeight.y)
			{
				_vialsCorrect[idxActive] = false;
				_correctFadingIn[idxActive] = false;
				_correctFrames[idxActive].SetVisible(false);
				_markers[idxActive].ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/Interior/Micro/Formalin/vialmeter_default"));
			}
			else
			{
				_vialsCorrect[idxActive] = false;
				_correctFadingIn[idxActive] = false;
				_correctFrames[idxActive].SetVisible(false);
			}
		}
	}
	
	public void AlwaysUpdate ()
	{		
		// Alpha grows as elapsed time over 0.5 s with no upper stop for as long as the flag set by
		// Update stays on.
		for (int i = 0; i < _correctFrames.Count; ++i) {
			if(_correctFadingIn[i])
			{
				_fadeInPolledTime[i] +=  Time.deltaTime;			
				_correctFrames[i].SetAlpha(_fadeInPolledTime[i] / FADEIN_TIME);
			}
		}
	}
}
