/*
 * Runs a photo-spotting minigame. Initialize picks two to four of five marking types at random,
 * based on difficulty. It builds sprites from a layout file and records the centre of each chosen
 * marking as a target. A polaroid icon follows the pointer through MouseMove. A MouseDown within
 * 30 units of a target plays the shutter, swaps that target's gray slot for its sample and raises
 * the collected count, which SetFaceStates maps to a face. SetParent must come before Initialize,
 * and AlwaysUpdate drives the correct-frame fade-in and the shutter every frame.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

class MPhoto : Minigame
{
	/// <summary>
	/// Seconds the correct frame takes to go from alpha 0 to full once the face reaches HAPPY.
	/// </summary>
	private const float FADEIN_TIME = 0.5f;
	private List<Sprite> _sprites = new List<Sprite>();
	/// <summary>
	/// Target centres in unscaled layout units, with y measured from the bottom (SCREEN_HEIGHT
	/// minus the layout centre), matched against the pointer in MouseDown.
	/// </summary>
	private List<Point> _locations = new List<Point>();
	/// <summary>
	/// These three lists and _locations hold one entry per target not yet photographed, all at the
	/// same index; MouseDown removes from all four at once so they stay aligned.
	/// </summary>
	private List<Sprite> _markingSprites = new List<Sprite>();
	private List<Sprite> _markingSamples = new List<Sprite>();
	private List<Sprite> _markingDisabled = new List<Sprite>();
	/// <summary>
	/// Per difficulty, the minimum collected count for SAD, NORMAL and HAPPY, in the same order as
	/// listface.
	/// </summary>
	private Dictionary<int, List<int>> _maphappiness = new Dictionary<int, List<int>>();
	private int _difficulty = 2;
	
	private List<eFaceStates> listface = new List<eFaceStates>();
	private List<Sprite> _icons = new List<Sprite>();
	
	private DefaultBG _parent;
	private Vector2 mouseposition;
	private Vector2 mouseMoveVec;
	
	private int _collected = 0;
	private Sprite _correctFrameSprite = null;
	private bool _correctFadingIn = false;
	private float _fadeInPolledTime = 0;
	
	private ShutterFlash _shutter = null;
	
	/// <summary>
	/// Pointer limits for the icon, in layout units until Initialize scales them.
	/// </summary>
	float lowerX = 380;
	float upperX = 810;
	float lowerY = 185;
	float upperY = 500;
	float cameraWidth = 95;
	
	public MPhoto()
	{
	}
	
	public void Initialize(int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty)
	{
		// The limits are multiplied in place, so Initialize must run only once per instance or
		// they get scaled twice.
		lowerX *= ConsVariable._ScaleX;
		upperX *= ConsVariable._ScaleX;
		lowerY *= ConsVariable._ScaleY;
		upperY *= ConsVariable._ScaleY;
		cameraWidth *= ConsVariable._ScaleX;
		
		string mark = zombiedetails._name;
		_difficulty = difficulty;
		
		List<string> sam = new List<string>();
		sam.Add("marking_1");
		sam.Add("marking_2");
		sam.Add("marking_3");
		sam.Add("marking_4");
		sam.Add("marking_5");
		List<string> sam2 = new List<string>();
		sam2.Add("sample_1");
		sam2.Add("sample_2");
		sam2.Add("sample_3");
		sam2.Add("sample_4");
		sam2.Add("sample_5");
		// Number of targets by difficulty: 1 gives 2, 2 gives 3, 3 gives 4; difficulty must be one
		// of these keys for the lookup below.
		Dictionary<int, int> markm= new Dictionary<int, int>();
		markm.Add(1,2);
		markm.Add(2,3);
		markm.Add(3,4);
		
		List<string> randomQuest = new List<string>(); 
		List<string> randomQuestAnswer = new List<string>(); 
		
		// Draws without replacement, removing the same index from both lists so each marking stays
		// paired with its sample image; afterwards sam holds only the markings that are not
		// targets.
		for (int i=0; i<markm[_difficulty]; i++)
		{
			int pos = UnityEngine.Random.Range(0,sam.Count);
			if (pos>sam.Count-1)
			{
				pos = sam.Count-1;
			}
			randomQuest.Add(sam[pos]);
			randomQuestAnswer.Add(sam2[pos]);
			
			sam.RemoveAt(pos);
			sam2.RemoveAt(pos);
		}
		sam2.Clear();
		markm.Clear();
		
		int indexPopUp = 0;
		Rect correctRect = new Rect(0,0,0,0);
		List<XmlNode> bg = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Photo/photo", "Canvas", "Rectangle");
		foreach (XmlNode node in bg)
		{
			XMLNodeDetails detailsnode = XMLParser.GetNodeDetails(node);
			// Only markings belonging to the current zombie are built; the zombie name is
			// lowercased before matching.
			if (detailsnode._name.Contains("marking")){

				if (detailsnode._name.Contains(mark.ToLower()))
				{
					for (int i=0; i<randomQuest.Count; i++){
						// A chosen marking becomes a target with three sprites: the marking, a
						// hidden sample and a visible gray placeholder, the last two stacked 92
						// units apart (indexPopUp 2 gives y = 280 + 184 = 464).
						if (detailsnode._name.Contains(randomQuest[i])){
							
							string tmp = randomQuest[i];
							string answerimg = randomQuestAnswer[i];
							string grayimg = answerimg + "_gray";
							
							Sprite newsprite = new Sprite();
							newsprite.InitSprite(tmp, "Images/LevelDetails/Interior/Micro/Photo/" + tmp, null);
							newsprite.SetPosition(detailsnode._x, detailsnode._y, detailsnode._width, detailsnode._height);
							newsprite.SetZPosition(layer * 0.001f);
							newsprite.GetGameObject().transform.parent = mggroup.transform;
							newsprite.SetAlpha(1);
							
							_markingSprites.Add(newsprite);
							
							Sprite sample = new Sprite();
							sample.InitSprite(tmp, "Images/LevelDetails/Interior/Micro/Photo/" + answerimg, null);
							sample.SetPosition(216, 280 + 92 * indexPopUp, false, false);
							sample.SetZPosition((layer+100) * 0.001f);
							sample.GetGameObject().transform.parent = mggroup.transform;
							sample.SetVisible(false);
							
							_markingSamples.Add(sample);
							
							Sprite disabled = new Sprite();
							disabled.InitSprite(tmp, "Images/LevelDetails/Interior/Micro/Photo/" + grayimg, null);
							disabled.SetPosition(216, 280 + 92 * indexPopUp, false, false);
							disabled.SetZPosition((layer+100) * 0.001f);
							disabled.GetGameObject().transform.parent = mggroup.transform;
							disabled.SetVisible(true);
							
							_markingDisabled.Add(disabled);
							
							_locations.Add(new Point(detailsnode._x + detailsnode._width / 2, ConsVariable.SCREEN_HEIGHT - (detailsnode._y + detailsnode._height / 2)));

							layer++;
							indexPopUp++;
							
							// Removing the matched entry stops a later node with the same marking
							// from becoming a second target.
							randomQuest.RemoveAt(i);
							randomQuestAnswer.RemoveAt(i);

							_parent._movement.AddSpriteToWindow(newsprite);
							_parent._movement.AddSpriteToWindow(sample);
							_parent._movement.AddSpriteToWindow(disabled);
							break;
						}
					}

					// Markings not picked as targets are still drawn, as plain sprites that
					// MouseDown never checks.
					foreach (string answer in sam) {
						if (detailsnode._name.Contains(answer)){
							Sprite unselect = new Sprite();
							unselect.InitSprite(answer, "Images/LevelDetails/Interior/Micro/Photo/" + answer, null);
							unselect.SetPosition(detailsnode._x, detailsnode._y, detailsnode._width, detailsnode._height);
							unselect.SetZPosition(layer * 0.001f);
							unselect.GetGameObject().transform.parent = mggroup.transform;
							unselect.SetAlpha(1);
							_sprites.Add(unselect);

							layer++;
	
							_parent._movement.AddSpriteToWindow(unselect);
							break;
						}
					}
				}
			}
			else if (detailsnode._name.Contains("zombie") && !detailsnode._name.Contains(mark.ToLower())){
				// Sprites belonging to other zombies are skipped entirely.
				continue;
			}
			else if (detailsnode._name.Contains("header_bubble")) {
				_parent.GetInstruction(eMinigamesType.PHOTO, new Rect(detailsnode._x, detailsnode._y, detailsnode._width, detailsnode._height));
			}
			else if (detailsnode._name.Contains("moodframe")){
				_parent.SetFaceLayout(new Rect(detailsnode._x, detailsnode._y, detailsnode._width, detailsnode._height), zombiedetails._index);
			}
			else {
				Sprite newsprite = new Sprite();
				newsprite.InitSprite(detailsnode._name, "Images/LevelDetails/Interior/Micro/Photo/" + detailsnode._filename, null);
				newsprite.SetPosition(detailsnode._x, detailsnode._y, detailsnode._width, detailsnode._height);
				newsprite.SetZPosition(layer * 0.001f);
				newsprite.GetGameObject().transform.parent = mggroup.transform;
				
				layer++;
				
				// The correct frame starts hidden; its rectangle is handed to the shutter after
				// the loop.
				if (detailsnode._name.Contains("correct_frame"))
				{
					newsprite.SetVisible(false);
					
					_correctFrameSprite = newsprite;
					correctRect = new Rect(detailsnode._x, detailsnode._y, detailsnode._width, detailsnode._height);
				}
				
				// Polaroid sprites become the pointer icons and go to the hidden list instead of
				// the window.
				if (detailsnode._name.Contains("polaroid")) {
					newsprite.SetVisible(false);
					_icons.Add(newsprite);
					_parent._movement.AddToHiddenSpriteList(newsprite);
				} else {
					_parent._movement.AddSpriteToWindow(newsprite);
				}
				
				_sprites.Add(newsprite);
			}
		}

		// Placed one layer above everything created in the loop.
		_shutter = new ShutterFlash(mggroup, (layer + 1) * 0.001f, correctRect);

		listface.Add(eFaceStates.SAD);
		listface.Add(eFaceStates.NORMAL);
		listface.Add(eFaceStates.HAPPY);
		
		_maphappiness.Add(1, new List<int>());
		_maphappiness.Add(2, new List<int>());
		_maphappiness.Add(3, new List<int>());
		
		_maphappiness[1].Add(0);
		_maphappiness[1].Add(1);
		_maphappiness[1].Add(2);
		
		_maphappiness[2].Add(1);
		_maphappiness[2].Add(2);
		_maphappiness[2].Add(3);
		
		_maphappiness[3].Add(2);
		_maphappiness[3].Add(3);
		_maphappiness[3].Add(4);
		
		// Shows the first icon, so the layout must contain at least one polaroid node.
		SetIcon();
		_parent._doneButton.SetVisible(false);
		_parent._doneButtonBG.SetVisible(false);
	}
	
	/// <summary>
	/// Frees the shutter and every sprite this instance built, including photographed ones moved
	/// into _sprites, then empties the lists and face tables.
	/// </summary>
	public void DestroyMe()
	{
		// Clean up the shutter flash
		_shutter.DestroyFlash();

		foreach (Sprite s in _sprites)
			s.DestroySprite();
		foreach (Sprite s in _markingSprites)
			s.DestroySprite();
		foreach (Sprite s in _markingSamples)
			s.DestroySprite();
		foreach (Sprite s in _markingDisabled)
			s.DestroySprite();
		
		if (_correctFrameSprite != null)
			_correctFrameSprite.DestroySprite();
		
		_sprites.Clear();
		_locations.Clear();
		_markingSprites.Clear();
		_markingSamples.Clear();
		_markingDisabled.Clear();
		
		listface.Clear();
		
		foreach (List<int> _smalllist in _maphappiness.Values)
			_smalllist.Clear();
		_maphappiness.Clear();
	}
	
	public void SetIcon(bool first = true)
	{
		// Only the first icon is toggled; the others keep their visibility.
		_icons[0].SetVisible(first);
	}
	
	/// <summary>
	/// Converts scaled pointer coordinates back to layout units, shifts the icon by cameraWidth on
	/// both axes and flips y to top-down; with scale 1 and screen height H, a pointer at (500, 300)
	/// puts the icon at (405, H - 395).
	/// </summary>
	public void SetIconPos(float x, float y)
	{
		foreach (Sprite s in _icons)
		{
			s.SetPosition((x - cameraWidth) / ConsVariable._ScaleX, ConsVariable.SCREEN_HEIGHT - (y + cameraWidth)/ ConsVariable._ScaleY, false, true);
		}
	}
	
	/// <summary>
	/// Picks the last face whose threshold the collected count meets, or SAD if none does. At
	/// difficulty 3 (thresholds 2, 3, 4), two photos keep SAD, three give NORMAL and all four give
	/// HAPPY.
	/// </summary>
	private void SetFaceStates()
	{
		eFaceStates selected = eFaceStates.SAD;
		
		for (int i=0; i<_maphappiness[_difficulty].Count; i++)
		{
			if (_collected>= _maphappiness[_difficulty][i]){
				selected = listface[i];
			}
		}
		
		_parent.SetFaceState(selected, true);
		
		// Reaching HAPPY restarts the correct frame's fade from zero; any other face hides the
		// frame and stops the fade.
		if (selected == eFaceStates.HAPPY)
		{
			_correctFadingIn = true;
			_fadeInPolledTime = 0.0f;
			
			_correctFrameSprite.SetAlpha(0.0f);
			_correctFrameSprite.SetVisible(true);
		}
		else
		{
			_correctFadingIn = false;
			_correctFrameSprite.SetVisible(false);
		}
	}
	
	public void Update()
	{
	}
	
	public void AlwaysUpdate()
	{
		// Alpha grows with elapsed time over FADEIN_TIME, so 0.25 s gives 0.5; the flag clears
		// once that time is reached.
		if (_correctFadingIn)
		{
			_fadeInPolledTime += Time.deltaTime;
			_correctFrameSprite.SetAlpha(_fadeInPolledTime / FADEIN_TIME);
			
			if (_fadeInPolledTime >= FADEIN_TIME)
				_correctFadingIn = false;
		}

		_shutter.Update();
	}
	
	public void SetParent(DefaultBG pointer)
	{
		_parent = pointer;
	}
	
	public void MouseDown(float x, float y)
	{
		// The pointer is unscaled and then compared with bottom-up target centres, so y must be
		// measured from the bottom of the screen.
		mouseposition.x = x / ConsVariable._ScaleX;
		mouseposition.y = y / ConsVariable._ScaleY;
		
		for (int i=0; i<_locations.Count; i++)
		{
			float distance = Utils.GetDistance(new Vector2(_locations[i].x, _locations[i].y), mouseposition);
			// Only the first target within 30 units is taken per click, because of the break
			// below.
			if (distance <= 30)
			{
				_parent._doneButton.SetVisible(true);
				_parent._doneButtonBG.SetVisible(true);
				
				_markingSamples[i].SetVisible(true);
				_markingDisabled[i].SetVisible(false);
				
				// The shutter gets the target position with y flipped back to top-down.
				_shutter.Play(_locations[i].x, ConsVariable.SCREEN_HEIGHT - _locations[i].y);

				// Spent sprites move to _sprites so DestroyMe still frees them, then the same
				// index is removed from all four parallel lists.
				_sprites.Add(_markingSprites[i]);
				_sprites.Add(_markingSamples[i]);
				_sprites.Add(_markingDisabled[i]);
				_markingSprites.RemoveAt(i);
				_locations.RemoveAt(i);
				_markingSamples.RemoveAt(i);
				_markingDisabled.RemoveAt(i);
				
				_collected++;
				
				SetFaceStates();
				
				Singleton.GetInstance().PlaySFX("microgames/camera_shoot", false);
				break;
			}
		}
	}
	
	public void MouseUp(float x, float y)
	{
	}
	
	/// <summary>
	/// Clamps each axis to its limits. When both axes are out of range, the icon stays where it
	/// was; otherwise it moves to the clamped point. With scale 1, (300, 250) moves it to (380,
	/// 250), while (300, 600) changes nothing.
	/// </summary>
	public void MouseMove(float x, float y)
	{
		bool isDone = false;
		
		if (x < lowerX)
		{
			x = lowerX;
			isDone = true;
		}
		else if (x > upperX)
		{
			x = upperX;
			isDone = true;
		}
		
		if (y < lowerY)
		{
			y = lowerY;
			if (isDone == true) return;
		}
		else if (y > upperY)
		{
			y = upperY;
			if (isDone == true) return;
		}
		
		SetIconPos(x, y);
	}
}
