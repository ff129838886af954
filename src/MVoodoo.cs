/*
 * Runs a hidden-spot voodoo microgame. Initialize builds sprites from a canvas XML and from one
 * layout picked at random for the difficulty. MouseMove then reveals the nearest spot and beeps as
 * the cursor nears it, and MouseDown collects a spot within reach. _locations, _locationsSprites
 * and _ghosts are parallel lists that are trimmed at the same index on each collection, while
 * meter slots and glow particles are used up from the front. Each collection raises _collected,
 * which DisplayFace turns into a face through per-difficulty thresholds; reaching HAPPY starts a
 * short countdown in AlwaysUpdate that ends with the parent's PlayEndState. SetParent must be
 * called before Initialize, since Initialize uses _parent throughout.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Globalization;

internal class MVoodoo : Minigame
{
	private const float FADEIN_TIME = 0.5f;

	/// <summary>
	/// Owning scene; it supplies the instruction bubble, the faces, the done button, the window
	/// movement lists and the end state.
	/// </summary>
	private DefaultBG _parent;

	private Vector2 mouseposition;

	private Vector2 mouseMoveVec;

	private List<Sprite> _sprites = new List<Sprite>();

	/// <summary>
	/// Hidden spots in screen coordinates with y flipped (SCREEN_HEIGHT minus sprite y),
	/// index-aligned with _locationsSprites and _ghosts, and re-read from the sprites before each
	/// hit test so that moving spots are tracked.
	/// </summary>
	private List<Point> _locations = new List<Point>();

	private List<Sprite> _locationsSprites = new List<Sprite>();

	/// <summary>
	/// Meter sprites; one is shown per collected spot, in list order, and the shown one is then
	/// removed from the list.
	/// </summary>
	private List<Sprite> _slots = new List<Sprite>();

	private List<Sprite> _slotsbg = new List<Sprite>();

	/// <summary>
	/// Per difficulty, the minimum _collected needed for each face in listface, in the same order.
	/// </summary>
	private Dictionary<int, List<int>> _maphappiness = new Dictionary<int, List<int>>();

	private int _difficulty = 2;

	private int _collected;

	/// <summary>
	/// Seconds since the last beep; it does not advance while the game is auto-paused, which also
	/// holds back beeps.
	/// </summary>
	private float soundtimer;

	private List<eFaceStates> listface = new List<eFaceStates>();

	private List<Sprite2D> _icons = new List<Sprite2D>();

	private List<FadeUpward> _ghosts = new List<FadeUpward>();

	private List<FadeUpward> _ghostsPlaying = new List<FadeUpward>();

	private List<dParticle> _glowParticles = new List<dParticle>();

	private List<dParticle> _glowParticlesPlaying = new List<dParticle>();

	private Sprite _correctFrameSprite;

	/// <summary>
	/// Set when the face turns HAPPY; the correct frame's alpha then ramps up over 0.5 s in
	/// AlwaysUpdate, with _fadeInPolledTime as the elapsed time.
	/// </summary>
	private bool _correctFadingIn;

	private float _fadeInPolledTime;

	/// <summary>
	/// Delay before PlayEndState once HAPPY is reached; it is never reset, so the countdown runs
	/// once per instance.
	/// </summary>
	private float _toFinishWaitTime = 0.5f;

	private bool _toFinish;

	public MVoodoo()
	{
	}

	/// <summary>
	/// _difficulty must be 1, 2 or 3, because the layout table and _maphappiness are keyed only by
	/// those values and a missing key throws. layer is a running depth counter: each sprite created
	/// here takes layer * 0.001 and then increments it.
	/// </summary>
	public void Initialize(int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty)
	{
		string victimName = zombiedetails._name;
		_difficulty = difficulty;
		List<Sprite> faces = new List<Sprite>();
		List<Rect> faceRect = new List<Rect>();
		List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Voodoo/voodoo", "Canvas", "Rectangle");
		foreach (XmlNode node in nodes)
		{
			XMLNodeDetails _currentNodeInfo = XMLParser.GetNodeDetails(node);
			// The canvas holds art for every zombie; a node whose name contains "zombie" is kept
			// only if it also contains the lowercased victim name.
			if (_currentNodeInfo._name.Contains("zombie") && !_currentNodeInfo._name.Contains(victimName.ToLower()))
			{
				continue;
			}
			if (_currentNodeInfo._name.Contains("header_bubble"))
			{
				_parent.GetInstruction(eMinigamesType.VOODOO, new Rect((float)_currentNodeInfo._x, (float)_currentNodeInfo._y, (float)_currentNodeInfo._width, (float)_currentNodeInfo._height));
			}
			else if (_currentNodeInfo._name.Contains("iconvoodoo"))
			{
				Sprite2D icon = new Sprite2D();
				icon.InitSprite(_currentNodeInfo._name, "Images/LevelDetails/Interior/Micro/Voodoo/" + _currentNodeInfo._filename, mggroup);
				icon.SetPosition((float)_currentNodeInfo._x, (float)_currentNodeInfo._y, (float)_currentNodeInfo._width, (float)_currentNodeInfo._height, false);
				icon.SetZPosition((float)layer * 0.001f);
				layer++;
				// Replaces the layer-based depth just set with a fixed z of 600 for the cursor
				// icons.
				icon.SetZPosition((float)600);
				icon.SetVisible(false);
				_icons.Add(icon);
				_parent._movement.AddToHiddenSpriteList(icon);
			}
			else
			{
				Sprite sprite = new Sprite();
				sprite.InitSprite(_currentNodeInfo._name, "Images/LevelDetails/Interior/Micro/Voodoo/" + _currentNodeInfo._filename, null);
				sprite.SetPosition((float)_currentNodeInfo._x, (float)_currentNodeInfo._y, (float)_currentNodeInfo._width, (float)_currentNodeInfo._height);
				sprite.SetZPosition((float)layer * 0.001f);
				sprite.GetGameObject().transform.parent = mggroup.transform;
				layer++;
				if (_currentNodeInfo._name.Contains("mg_voodoometer_"))
				{
					_slots.Add(sprite);
					dParticle particle = new dParticle();
					particle.InitSprite(_currentNodeInfo._name + "_glow", "Images/LevelDetails/Interior/Micro/Voodoo/meter_glow", null);
					// The glow path starts 16 units right of the meter's x and rises 48 units in
					// flipped screen y.
					particle.SetPathPositions((float)(_currentNodeInfo._x + 16), (float)ConsVariable.SCREEN_HEIGHT - (float)_currentNodeInfo._y, (float)(_currentNodeInfo._x + 16), (float)ConsVariable.SCREEN_HEIGHT - (float)(_currentNodeInfo._y - 48));
					// layer was already incremented, so this places the glow half a step below the
					// meter's depth value.
					particle.SetZPosition(((float)layer - 1.5f) * 0.001f);
					particle.GetGameObject().transform.parent = mggroup.transform;
					particle.SetScales(0.5f, 2f);
					particle._life = 1f;
					particle.Hide();
					_glowParticles.Add(particle);
				}
				else if (_currentNodeInfo._name.Contains("voodoometerlocked"))
				{
					_slotsbg.Add(sprite);
				}
				// Mood faces start hidden and are handed, with their rectangles, to the parent
				// through CreateFaces.
				if (_currentNodeInfo._name.Contains("mood")){
                    faces.Add(sprite);
                    sprite.SetVisible(false);
					faceRect.Add(new Rect((float)_currentNodeInfo._x, (float)_currentNodeInfo._y, (float)_currentNodeInfo._width, (float)_currentNodeInfo._height));
				}
				if (_currentNodeInfo._name.Contains("correct_frame"))
				{
					sprite.SetVisible(false);
					_correctFrameSprite = sprite;
				}
				_parent._movement.AddSpriteToWindow(sprite);
				_sprites.Add(sprite);
			}
		}
		_parent.CreateFaces(faces, faceRect);
		// Difficulty 1 draws from layouts 1, 2, 3 and 10; difficulty 2 from 4, 5, 8 and 11;
		// difficulty 3 from 6, 7, 9 and 12.
		Dictionary<int, List<string>> layouts = new Dictionary<int, List<string>>();
		layouts.Add(1, new List<string>());
		layouts.Add(2, new List<string>());
		layouts.Add(3, new List<string>());
		layouts[1].Add("layout1");
		layouts[1].Add("layout2");
		layouts[1].Add("layout3");
		layouts[2].Add("layout4");
		layouts[2].Add("layout5");
		layouts[3].Add("layout6");
		layouts[3].Add("layout7");
		layouts[2].Add("layout8");
		layouts[3].Add("layout9");
		layouts[1].Add("layout10");
		layouts[2].Add("layout11");
		layouts[3].Add("layout12");
		// Random.Range with int bounds excludes the maximum, so any index of the list can be
		// picked.
		string randomLayout = layouts[_difficulty][UnityEngine.Random.Range(0, layouts[_difficulty].Count)];
		Debug.Log(randomLayout);
		nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Voodoo/" + randomLayout, "Location", "Element");
		foreach (XmlNode node2 in nodes)
		{
			string _zName = node2.Attributes.GetNamedItem("name").Value;
			float _zPosX = float.Parse(node2.Attributes.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
			float _zPosY = float.Parse(node2.Attributes.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
			Sprite currentLoc = new Sprite();
			currentLoc.InitSprite(_zName, "Images/LevelDetails/Interior/Micro/Voodoo/" + _zName, null);
			currentLoc.SetPosition(_zPosX, _zPosY, true, true);
			currentLoc.SetZPosition((float)layer * 0.001f);
			currentLoc.GetGameObject().transform.parent = mggroup.transform;
			// Spots start invisible; MouseMove raises the alpha only of the nearest spot, and only
			// when the cursor is close to it.
			currentLoc.SetAlpha(0f);
			_locationsSprites.Add(currentLoc);
			FadeUpward currentghost = new FadeUpward();
			currentghost.Initialize(_zName + "_ghost", "Images/LevelDetails/Interior/Micro/Voodoo/ghost", mggroup, ((float)layer + 0.5f) * 0.001f);
			currentghost.SetStartingPosition(_zPosX, _zPosY);
			_ghosts.Add(currentghost);
			layer++;
			// Moving spots ping-pong over 2 s between posX/posY and toX/toY. Both ends are
			// converted to flipped y minus the sprite height.
			if (node2.Attributes.GetNamedItem("moving") != null)
			{
				float _zMovePosX = float.Parse(node2.Attributes.GetNamedItem("toX").Value, CultureInfo.InvariantCulture);
				float _zMovePosY = float.Parse(node2.Attributes.GetNamedItem("toY").Value, CultureInfo.InvariantCulture);
				PointInterpolate pointInterpolate = currentLoc.GetGameObject().AddComponent<PointInterpolate>();
				float _zHeight = currentLoc.GetSize(true).y;
				pointInterpolate.Initialize(new Vector2(_zPosX, (float)ConsVariable.SCREEN_HEIGHT - _zHeight - _zPosY), new Vector2(_zMovePosX, (float)ConsVariable.SCREEN_HEIGHT - _zHeight - _zMovePosY), 2f, currentLoc);
				pointInterpolate._loop = true;
				pointInterpolate._reverseAfterLoop = true;
			}
			Vector2 loc = currentLoc.GetPosition(true);
			loc.y = ConsVariable.SCREEN_HEIGHT - loc.y;
			_locations.Add(new Point(loc.x, loc.y));
			_parent._movement.AddExitOnlySpriteToWindow(currentLoc);
		}
		// Every meter starts hidden. For slot indexes at or beyond the spot count, the locked
		// background is hidden too, so only as many locked meters show as there are spots.
		for (int i = 0; i < _slots.Count; i++)
		{
			_slots[i].SetVisible(false);
			if (i >= _locations.Count)
			{
				_slots[i].SetVisible(false);
				_slotsbg[i].SetVisible(false);
			}
		}
		listface.Add(eFaceStates.SAD);
		listface.Add(eFaceStates.NORMAL);
		listface.Add(eFaceStates.HAPPY);
		// For example, on difficulty 2 the thresholds are SAD at 1, NORMAL at 2 and HAPPY at 4
		// collected.
		_maphappiness.Add(1, new List<int>());
		_maphappiness.Add(2, new List<int>());
		_maphappiness.Add(3, new List<int>());
		_maphappiness[1].Add(0);
		_maphappiness[1].Add(1);
		_maphappiness[1].Add(3);
		_maphappiness[2].Add(1);
		_maphappiness[2].Add(2);
		_maphappiness[2].Add(4);
		_maphappiness[3].Add(2);
		_maphappiness[3].Add(3);
		_maphappiness[3].Add(5);
		SetIcon();
		DisplayFace();
		Singleton.GetInstance()._cursorManager.HideCursor(false);
	}

	/// <summary>
	/// Destroys every sprite, particle and ghost still held in the lists, then empties all lists
	/// and the happiness map.
	/// </summary>
	public void DestroyMe()
	{
		foreach (FadeUpward ghost3 in _ghosts)
		{
			ghost3.Destroy();
		}
		foreach (FadeUpward ghost2 in _ghostsPlaying)
		{
			ghost2.Destroy();
		}
		foreach (dParticle particle in _glowParticles)
		{
			particle.Stop();
			particle.DestroySprite();
		}
		foreach (dParticle particle2 in _glowParticlesPlaying)
		{
			particle2.Stop();
			particle2.DestroySprite();
		}
		foreach (Sprite sprite in _sprites)
		{
			sprite.DestroySprite();
		}
		foreach (Sprite sprite2 in _locationsSprites)
		{
			sprite2.DestroySprite();
		}
		foreach (Sprite sprite3 in _slots)
		{
			sprite3.DestroySprite();
		}
		foreach (Sprite sprite4 in _slotsbg)
		{
			sprite4.DestroySprite();
		}
		foreach (Sprite2D icon in _icons)
		{
			icon.DestroySprite();
		}
		if (_correctFrameSprite != null)
		{
			_correctFrameSprite.DestroySprite();
		}
		_ghosts.Clear();
		_ghostsPlaying.Clear();
		_glowParticles.Clear();
		_glowParticlesPlaying.Clear();
		_sprites.Clear();
		_locations.Clear();
		_locationsSprites.Clear();
		_slots.Clear();
		_slotsbg.Clear();
		_icons.Clear();
		listface.Clear();
		foreach (List<int> map in _maphappiness.Values)
		{
			map.Clear();
		}
		_maphappiness.Clear();
	}

	/// <summary>
	/// Shows icon 0 when first is true and icon 1 otherwise; with fewer than two icons it does
	/// nothing.
	/// </summary>
	public void SetIcon(bool first = true)
	{
		if (_icons.Count > 1)
		{
			_icons[0].SetVisible(first);
			_icons[1].SetVisible(!first);
		}
	}

	/// <summary>
	/// Takes raw screen coordinates, scales them to design space, shifts x 5 units left and flips y
	/// so that the icons follow the cursor.
	/// </summary>
	public void SetIconPos(float x, float y)
	{
		foreach (Sprite2D icon in _icons)
		{
			icon.SetPosition((x - 5f) / ConsVariable._ScaleX, (float)ConsVariable.SCREEN_HEIGHT - y / ConsVariable._ScaleY, false, true);
		}
	}

	/// <summary>
	/// Picks the face of the last threshold that _collected reaches. For example, difficulty 1 with
	/// 2 collected meets 0 and 1 but not 3, giving NORMAL; below the first threshold the face stays
	/// SAD. HAPPY starts the correct-frame fade and the finish countdown, and any other state hides
	/// the frame.
	/// </summary>
	public void DisplayFace()
	{
		eFaceStates state = eFaceStates.SAD;
		for (int i = 0; i < _maphappiness[_difficulty].Count; i++)
		{
			if (_collected >= _maphappiness[_difficulty][i])
			{
				state = listface[i];
			}
		}
		_parent.SetFaceState(state, true);
		if (state == eFaceStates.HAPPY)
		{
			_correctFadingIn = true;
			_fadeInPolledTime = 0f;
			_correctFrameSprite.SetAlpha(0f);
			_correctFrameSprite.SetVisible(true);
		}
		else
		{
			_correctFadingIn = false;
			_correctFrameSprite.SetVisible(false);
		}
		if (state == eFaceStates.HAPPY)
		{
			_toFinish = true;
		}
	}

	public void Update()
	{
		if (!Singleton.GetInstance()._autoPaused)
		{
			soundtimer += Time.deltaTime;
		}
	}

	/// <summary>
	/// Runs even while paused. The frame fade waits for the finish countdown, so after HAPPY the
	/// end state starts at 0.5 s and the frame then fades in over another 0.5 s.
	/// </summary>
	public void AlwaysUpdate()
	{
		if (_toFinish)
		{
			_toFinishWaitTime -= Time.deltaTime;
			if (_toFinishWaitTime <= 0f)
			{
				_toFinish = false;
				_parent.PlayEndState();
			}
		}
		foreach (FadeUpward ghost in _ghostsPlaying)
		{
			ghost.Update();
		}
		foreach (dParticle particle in _glowParticlesPlaying)
		{
			particle.Update();
		}
		if (_correctFadingIn && !_toFinish)
		{
			_fadeInPolledTime += Time.deltaTime;
			_correctFrameSprite.SetAlpha(_fadeInPolledTime / 0.5f);
			if (_fadeInPolledTime >= 0.5f)
			{
				_correctFadingIn = false;
			}
		}
	}

	public void SetParent(DefaultBG pointer)
	{
		_parent = pointer;
	}

	/// <summary>
	/// Copies current sprite positions into _locations with y flipped, so that moving spots are
	/// hit-tested where they are now.
	/// </summary>
	private void RefreshLocations()
	{
		for (int i = 0; i < _locationsSprites.Count && i < _locations.Count; i++)
		{
			Vector2 loc = _locationsSprites[i].GetPosition(true);
			_locations[i] = new Point(loc.x, ConsVariable.SCREEN_HEIGHT - loc.y);
		}
	}

	/// <summary>
	/// Collects the first spot in list order that lies within 70 design units of the cursor, then
	/// breaks, so one click collects at most one spot. Removing index i from the spot, sprite and
	/// ghost lists keeps them aligned, while the meter slot and glow are taken from the front so
	/// that meters fill in order.
	/// </summary>
	public void MouseDown(float x, float y)
	{
		mouseposition.x = x / ConsVariable._ScaleX;
		mouseposition.y = y / ConsVariable._ScaleY;
		RefreshLocations();
		float minDist = 100f;
		for (int i = 0; i < _locations.Count; i++)
		{
			float _currentDist = Utils.GetDistance(new Vector2(_locations[i].x, _locations[i].y), mouseposition);
			if (_currentDist < minDist)
			{
				minDist = _currentDist;
			}
			if (!(minDist <= 70f))
			{
				continue;
			}
			_parent._doneButton.SetVisible(true);
			_parent._doneButtonBG.SetVisible(true);
			// Stops a moving spot before it fades out.
			PointInterpolate pointInter = _locationsSprites[i].GetGameObject().GetComponent<PointInterpolate>();
			if (pointInter != null)
			{
				pointInter._update = false;
			}
			Fadeout newFade = _locationsSprites[i].GetGameObject().AddComponent<Fadeout>();
			newFade.Initialize(_locationsSprites[i], 0f);
			newFade.fading = false;
			newFade._maxtimer = 0.5f;
			_locationsSprites.RemoveAt(i);
			_locations.RemoveAt(i);
			_collected++;
			DisplayFace();
			// Reveals the next meter and drops it from the list, so the next collection reveals
			// the following one.
			_slots[0].SetVisible(true);
			_slots.RemoveAt(0);
			_glowParticles[0].Play();
			_glowParticlesPlaying.Add(_glowParticles[0]);
			_glowParticles.RemoveAt(0);
			_ghosts[i].Play();
			_ghostsPlaying.Add(_ghosts[i]);
			_ghosts.RemoveAt(i);
			Singleton.GetInstance().PlaySFX("microgames/voodoo/spirit_released", loop: false);
			break;
		}
	}

	public void MouseUp(float x, float y)
	{
	}

	/// <summary>
	/// The nearest distance d (below 1600) is tested as d / 1.8 &lt; 150, that is d &lt; 270. In
	/// range, alpha = 1 - d * 2.6 / 150, so d = 30 gives 0.48, and d of about 58 or more gives zero
	/// or less. The found beep plays for d &lt; 90, the near beep for d &lt; 270 and the normal
	/// beep otherwise.
	/// </summary>
	public void MouseMove(float x, float y)
	{
		mouseposition.x = x / ConsVariable._ScaleX;
		mouseposition.y = y / ConsVariable._ScaleY;
		float minDist = 1600f;
		float minDist2 = 0f;
		RefreshLocations();
		int index = -1;
		for (int i = 0; i < _locations.Count; i++)
		{
			mouseMoveVec.x = _locations[i].x;
			mouseMoveVec.y = _locations[i].y;
			// Each move resets every spot to invisible, so only the nearest one in range is
			// revealed.
			_locationsSprites[i].SetAlpha(0f);
			float _currentDist = Utils.GetDistance(mouseMoveVec, mouseposition);
			if (_currentDist < minDist)
			{
				minDist = _currentDist;
				minDist2 = _currentDist;
				index = i;
			}
		}
		SetIconPos(x, y);
		minDist /= 1.8f;
		if (minDist < 150f && index >= 0)
		{
			minDist2 *= 2.6f;
			float alpha = minDist2 / 150f;
			_locationsSprites[index].SetAlpha(1f - alpha);
			SetIcon(first: false);
			if (minDist < 50f)
			{
				UpdateBeeper("beep_found");
			}
			else
			{
				UpdateBeeper("beep_near");
			}
		}
		else
		{
			UpdateBeeper("beep_normal");
			SetIcon();
		}
	}

	/// <summary>
	/// Plays at most one beep per second, and none once the parent is in its end state.
	/// </summary>
	public void UpdateBeeper(string sound)
	{
		if (!_parent._endState && !(soundtimer < 1f))
		{
			Singleton.GetInstance().PlaySFX("microgames/voodoo/" + sound, loop: false);
			soundtimer = 0f;
		}
	}
}
