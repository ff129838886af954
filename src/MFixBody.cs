/*
 * Runs a body-repair minigame. Initialize lays out sprites from an XML canvas and sorts them into
 * five limb groups, x-ray slides and a correct frame. PopulateRandoms then scrambles some groups
 * by showing a variant other than index 0. MouseMove tracks which shown variant is under the
 * pointer and gives it a hover texture, and MouseDown cycles that group to its next variant. After
 * each change DisplayFace counts the groups still off their index-0 sprite, sends that count to
 * the parent's face state, and starts a fade-in that Update advances once the count reaches zero.
 * SetParent must be called before Initialize, which reads the parent's offset and movement window.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class MFixBody : Minigame
{
	List<Sprite> _heads;
	List<Sprite> _lhands;
	List<Sprite> _lfeets;
	List<Sprite> _rhands;
	List<Sprite> _rfeets;
	/// <summary>
	/// Indices into the five-group list chosen for scrambling; PopulateRandoms fills it with
	/// _difficulty + 1 distinct values.
	/// </summary>
	List<int> _indexes = new List<int>();
	/// <summary>
	/// _groupFix and _randomInIndex are parallel: entry i is a scrambled group, and the index of
	/// the variant it currently shows.
	/// </summary>
	List<int> _randomInIndex = new List<int>();
	List<List<Sprite>> _groupFix = new List<List<Sprite>>();
	int _difficulty = 1;
	private const int _choices = 3;

	List<Sprite> _xrayList = new List<Sprite>();
	List<Sprite> _xrayCorrectList = new List<Sprite>();

	DefaultBG _parent;

	Rect _headerRect;
	Rect _moodRect;
		
	Vector2 offset;

	Sprite _hoveredBone;
	Sprite _correctFrame;
	Sprite _correctXray;

	private const float FADEIN_TIME = 0.5f;
	private bool _correctFadingIn;
	private float _fadeInPolledTime;
	private bool _isCorrect;

	//================================================================	

	public void Initialize (int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty) 
	{ 			
		_difficulty = difficulty;


		List <XmlNode> nodelist = XMLParser.ParseXMLByElementName ("Images/LevelDetails/Interior/Micro/FixBody/fix", "Canvas", "Rectangle");				
		int layerCounter = layer;		
		offset.x = 0f + _parent.offset.x;
		offset.y = 0f + _parent.offset.y;
				
		GameObject currentGameObject = null;
		foreach(XmlNode node in nodelist)
		{
			XMLNodeDetails newnodedet = XMLParser.GetNodeDetails(node);
			if (newnodedet._name.Contains("hover"))
			{
			}	
			else if (newnodedet._name.Contains("header_bubble"))
			{
				_headerRect = new Rect(newnodedet._x + offset.x, newnodedet._y + offset.y, newnodedet._width, newnodedet._height);
			}
			else if (newnodedet._name.Contains("moodframe"))
			{
				_moodRect = new Rect(newnodedet._x + offset.x, newnodedet._y + offset.y, newnodedet._width, newnodedet._height);
			}
			else 
			{
				if (newnodedet._name.Contains ("mg_")) {
					// Sprites whose names contain mg_ are drawn 42 units lower than their XML
					// position.
					newnodedet._y += 42;
				}

				Sprite currSprite = new Sprite();
				currSprite.InitSprite(
					newnodedet._name,
					"Images/LevelDetails/Interior/Micro/FixBody/" + newnodedet._filename,
					null);
				currSprite.SetPosition(
					newnodedet._x + offset.x, 
					newnodedet._y + offset.y,
					newnodedet._width, 
					newnodedet._height);
				currSprite.SetZPosition(layerCounter * 0.001f);
				layerCounter++;
				
				_parent._movement.AddSpriteToWindow(currSprite);
				
				if (currentGameObject != null)
				{
					currentGameObject.transform.parent = mggroup.transform;
				}
				
				// When ProcessGroup returns true, the sprite is handled as part of a limb group
				// and skips the x-ray, correct-frame and parenting steps below.
				if (Utils.ProcessGroup(ref _heads, ref currentGameObject, newnodedet, currSprite, "skull1", _choices))
					continue;
				if (Utils.ProcessGroup(ref _lhands, ref currentGameObject, newnodedet, currSprite, "arm1left", _choices))
					continue;
				if (Utils.ProcessGroup(ref _lfeets, ref currentGameObject, newnodedet, currSprite, "leg1left", _choices))
					continue;
				if (Utils.ProcessGroup(ref _rhands, ref currentGameObject, newnodedet, currSprite, "arm1right", _choices))
					continue;
				if (Utils.ProcessGroup(ref _rfeets, ref currentGameObject, newnodedet, currSprite, "leg1right", _choices))
					continue;
										
				// X-ray sprites go into two lists in XML order; SelectXray indexes them 0 to 2, so
				// each list needs at least three entries.
				if (newnodedet._name.Contains("xray"))
				{
					if(newnodedet._name.Contains("correct"))
					{
						_xrayCorrectList.Add(currSprite);
					}
					else
					{
						_xrayList.Add(currSprite);
					}
				}
				else if (newnodedet._name.Contains("correct"))
				{
					_correctFrame = currSprite;
				}
								
				currSprite.GetGameObject().transform.parent = mggroup.transform;
			}
		}
						
		_parent.GetInstruction(eMinigamesType.ZOMBIFIX, _headerRect);		
		_parent.SetFaceLayout(_moodRect, zombiedetails._index);
		
		// SelectXray must run before PopulateRandoms, because PopulateRandoms ends in DisplayFace,
		// which calls methods on _correctXray.
		SelectXray(zombiedetails._index);
		
		PopulateRandoms();
		_hoveredBone = null;
	}
	
	public void DestroyMe()
	{
		foreach (Sprite sprite in _heads)
		{
			sprite.DestroySprite();
		}
		foreach (Sprite sprite in _lhands)
		{
			sprite.DestroySprite();
		}
		foreach (Sprite sprite in _lfeets)
		{
			sprite.DestroySprite();
		}
		foreach (Sprite sprite in _rhands)
		{
			sprite.DestroySprite();
		}
		foreach (Sprite sprite in _rfeets)
		{
			sprite.DestroySprite();
		}
		foreach (Sprite sprite in _xrayCorrectList)
		{
			sprite.DestroySprite();
		}
		foreach (Sprite sprite in _xrayList)
		{
			sprite.DestroySprite();
		}
		// _groupFix holds the same list objects as the limb fields, so after these Clear calls the
		// loop below walks empty lists.
		_heads.Clear();
		_lhands.Clear();
		_rhands.Clear();
		_rfeets.Clear();
		_lfeets.Clear();
		_xrayList.Clear();
		_xrayCorrectList.Clear();
		_indexes.Clear();
		_randomInIndex.Clear();
		foreach (List<Sprite> list in _groupFix)
		{
			foreach (Sprite sprite in list)
			{
				sprite.DestroySprite();
			}
			list.Clear();
		}
		_groupFix.Clear();
		if(_hoveredBone != null)
		{
			_hoveredBone.DestroySprite();
		}
	}
	
	/// <summary>
	/// Hides every x-ray, then shows one plain slide by zombie index: 1 or 4 picks slot 0, 7 or 8
	/// picks slot 2, and any other index picks slot 1. The matching correct slide is kept for
	/// DisplayFace.
	/// </summary>
	public void SelectXray (int zombieIndex) {
		foreach (Sprite xray in _xrayList) {
			xray.SetVisible(false);
		}
		foreach (Sprite xray in _xrayCorrectList) {
			xray.SetVisible(false);
		}
		if (zombieIndex == 1 || zombieIndex == 4) {
			_xrayList[0].SetVisible(true);
			_correctXray = _xrayCorrectList[0];
		}
		else if (zombieIndex == 7 || zombieIndex == 8) {
			_xrayList[2].SetVisible(true);
			_correctXray = _xrayCorrectList[2];
		}
		else {
			_xrayList[1].SetVisible(true);
			_correctXray = _xrayCorrectList[1];
		}
	}

	void PopulateRandoms()
	{		
		List<List<Sprite>> listAll = new List<List<Sprite>>();
		listAll.Add(_heads);
		listAll.Add(_lhands);
		listAll.Add(_lfeets);
		listAll.Add(_rhands);
		listAll.Add(_rfeets);
		// Draws distinct group indices until there are _difficulty + 1 of them. With only five
		// groups this needs _difficulty to be at most 4. Difficulty 1 scrambles two groups.
		while (_indexes.Count != (_difficulty + 1))
		{
			int random = UnityEngine.Random.Range(0, listAll.Count);
			if (!_indexes.Contains(random))
			{
				_indexes.Add(random);
			}
		}
		// Walking i in ascending order makes _groupFix follow list order, not draw order. A
		// scrambled group starts on a variant from 1 up to Count - 1, never on index 0, which
		// DisplayFace treats as the fixed pose. Every other group shows index 0.
		for(int i=0; i<listAll.Count; i++)
		{
			if(_indexes.Contains(i))
			{
				int rand = UnityEngine.Random.Range(1, listAll[i].Count);
				_groupFix.Add(listAll[i]);
				_randomInIndex.Add (rand);
				
				listAll[i][rand].SetVisible(true);
			}
			else
			{
				listAll[i][0].SetVisible(true);
			}
		}
		DisplayFace();
	
		_hoveredBone = null;
	}
	
	public void DisplayFace()
	{
		int count = 0;
		for(int i=0; i<_groupFix.Count; i++)
		{
			if(!_groupFix[i][0].GetVisibility())
			{
				count++;
			}
		}
		_parent.SetFaceStateByCount (count);

		if(count == 0)
		{
			_correctFrame.SetVisible(true);
			_correctXray.SetVisible(true);
			// The _isCorrect guard restarts the fade only on the change from wrong to right, not
			// on every call while the body is already right.
			if (!_isCorrect) {
				_correctFadingIn = true;
				_correctFrame.SetAlpha(0);
				_correctXray.SetAlpha(0);
				_fadeInPolledTime = 0;
			}
			_isCorrect = true;
		}
		else
		{
			_correctFrame.SetVisible(false);
			_correctXray.SetVisible(false);
			_correctFadingIn = false;
			_isCorrect = false;
		}
	}
	
	public void SetParent (DefaultBG pointer) { _parent=pointer; }
	/// <summary>
	/// Only the group whose shown sprite is the hovered bone advances. Its index wraps, so with
	/// three variants index 2 goes to 0. The done button stays hidden while the in-game tutorial
	/// input layer exists.
	/// </summary>
	public void MouseDown (float mx,float my) 
	{	
		for(int i=0; i<_groupFix.Count; i++)
		{
			if(_groupFix[i][_randomInIndex[i]] == _hoveredBone)
			{
				_groupFix[i][_randomInIndex[i]].SetVisible(false);
				_randomInIndex[i]++;
				if(_randomInIndex[i] >= _groupFix[i].Count)
				{
					_randomInIndex[i] = 0;
				}
				_groupFix[i][_randomInIndex[i]].SetVisible(true);

				if (!Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
				{
					_parent._doneButton.SetVisible(true);
					_parent._doneButtonBG.SetVisible(true);
				}

				Singleton.GetInstance()._soundManagerGameobject.PlaySFX("microgames/loosening/rotatebone");
				break;
			}
		}
		DisplayFace();
	}
	
	public void MouseUp (float x, float y) { }
	
	/// <summary>
	/// Stops at the first group whose shown sprite passes the rectangle test. When scale is at
	/// least 1, or a bone is already hovered, that hit must also pass an alpha test at 0.1. The
	/// hover texture path adds -hover to the sprite file, and the size lookup uses the same path
	/// with backslashes.
	/// </summary>
	public void MouseMove (float mx,float my) {
		bool hit = false;
		
		for(int i=0; i<_groupFix.Count; i++)
		{
			hit = _groupFix[i][_randomInIndex[i]].HitTest(mx, my);
			if(_hoveredBone != _groupFix[i][_randomInIndex[i]])
			{
				if(hit)
				{	
					if(ConsVariable._ScaleX >= 1.0f || _hoveredBone != null)
					{
						hit = _groupFix[i][_randomInIndex[i]].HitTestWithAlpha(mx, my, 0.1f);
					}
					
					if(hit)
					{
						ResetHoveredBone();
						_hoveredBone = _groupFix[i][_randomInIndex[i]];
						
						string texturename = _hoveredBone._file + "-hover";
						string haxfile = texturename.Replace("/","\\");
						Vector2 size = Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2(haxfile);
						_hoveredBone.ChangeTexture(
								Singleton.GetInstance()._textureManager.GetTexture(texturename), 
								size.x, 
								size.y);
					}
					
					break;
				}
			}
		}
				
		// hit holds only the last test made in the loop, so the hovered bone is tested directly
		// and unhovered once the pointer leaves its rectangle.
		if(!hit && _hoveredBone != null)
		{
			if( _hoveredBone.HitTest(mx, my) == false)
			{
				ResetHoveredBone();
			}
		}
	}
	
	/// <summary>
	/// Swaps the hovered sprite back to its base texture, sized by the same backslash-path lookup
	/// used in MouseMove, then clears the hover.
	/// </summary>
	public void ResetHoveredBone()
	{
		if(_hoveredBone != null)
		{
			string textureName = _hoveredBone._file;
			string haxfile = textureName.Replace("/","\\");
			Vector2 size = Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2(haxfile);
			
			_hoveredBone.ChangeTexture(
					Singleton.GetInstance()._textureManager.GetTexture(textureName),
					size.x, 
					size.y);
			_hoveredBone = null;
		}
	}
	
	/// <summary>
	/// Alpha is elapsed time over 0.5 s, so 0.25 s gives 0.5. Fading stops once elapsed time
	/// reaches 0.5, leaving alpha at 1 or slightly above.
	/// </summary>
	public void Update()
	{
		if(_correctFadingIn)
		{
			_fadeInPolledTime +=  Time.deltaTime;
			_correctXray.SetAlpha(_fadeInPolledTime / FADEIN_TIME);
			_correctFrame.SetAlpha(_fadeInPolledTime / FADEIN_TIME);
			if(_fadeInPolledTime >= FADEIN_TIME)
			{
				_correctFadingIn = false;
			}
		}
	}	
	
	public void AlwaysUpdate ()
	{
	}
}
