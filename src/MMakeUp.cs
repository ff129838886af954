/*
 * Runs a makeup-matching minigame: MMakeUp builds the board from XML canvas and layout data, and
 * each clickable choice is a MakeupItem that flies along a curved path either onto its spot on the
 * face or away from it. SetParent must be called before Initialize, because Initialize reads the
 * parent's offset, movement window and zombie details. A click in MouseDown spends one action, and
 * SetTargetForItem picks the item's destination. When the item's path ends, MakeupItem.EndMovement
 * calls back into MMakeUp.ItemOnFace by reflection to score a hit or a mistake. After the last
 * correct hit, AlwaysUpdate fades in the correct frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Globalization;

/// <summary>
/// A choice piece that moves its sprite along _path one waypoint at a time. On arrival it
/// optionally bounces, then fades and reports the result to _callbackParent.
/// </summary>
class MakeupItem : UnityEngine.MonoBehaviour
{
	public List<UnityEngine.Vector2> _path = new List<UnityEngine.Vector2>();

	/// <summary>
	/// Index of the waypoint currently being steered toward; -1 means no path is active. Update
	/// only moves the sprite while this index lies inside _path.
	/// </summary>
	public int _pathpoint = -1;

	public UnityEngine.GameObject _object;

	public Sprite _sprite;

	public MakeupType _type;

	public bool _moving;

	/// <summary>
	/// While true, arriving at the end of the path triggers EndMovement. EndMovement clears it, so
	/// its own fly-away or fade does not call EndMovement a second time.
	/// </summary>
	public bool _bouceToTarget = true;

	/// <summary>
	/// Origin for the next curved path. It is refreshed on every arrival, so a bounce or fly-away
	/// starts where the sprite actually is.
	/// </summary>
	public UnityEngine.Vector2 startPos;

	/// <summary>
	/// Set by MMakeUp before the move starts. It decides the fade time and the result passed to
	/// ItemOnFace.
	/// </summary>
	public bool _onCorrectTarget;

	private object _callbackParent;

	/// <summary>
	/// Limits the eye bounce to a single extra hop.
	/// </summary>
	private int _bounceCount;

	public void Initialize(string name, int type, UnityEngine.GameObject parent)
	{
		_object = parent;
		_type = (MakeupType)type;
		_pathpoint = -1;
		_moving = false;
		_bouceToTarget = true;
	}

	public void DestroyMe()
	{
		// Clears the path first, so Update cannot index into it after teardown.
		_path.Clear();
		if (_sprite != null)
			_sprite.DestroySprite();
		Destroy(_object);
	}

	public void SetSprite(Sprite spr)
	{
		_sprite = spr;
		_sprite.SetParentTransform(_object);
		// Sprites are positioned before being handed in, so this position becomes the start of the
		// first curved path.
		startPos = spr.GetPosition(true);
	}

	public void Update()
	{
		// Moves at 1600 units per second, scaled by frame time. At a deltaTime of 0.016 the step
		// is 25.6. If the waypoint is only 10 away, the step is clamped to 10, so the sprite lands
		// exactly on it and the index advances.
		if (_moving && _pathpoint >= 0 && _pathpoint < _path.Count)
		{
			const float offsetspeed = 1600.0f;
			float movementspeedpersec = offsetspeed * UnityEngine.Time.deltaTime;
			UnityEngine.Vector2 targetpos = _sprite.GetPosition(true);
			float distancefrompoint = UnityEngine.Vector2.Distance(targetpos, _path[_pathpoint]);

			bool reachPathTarget = false;

			if (distancefrompoint <= movementspeedpersec)
			{
				movementspeedpersec = distancefrompoint;
				reachPathTarget = true;
			}

			// A zero step means the sprite already sits on the waypoint. No slope is computed in
			// that case, so a degenerate direction is avoided, but the index also does not
			// advance.
			if (movementspeedpersec != 0.0f)
			{

				float slope = Utils.GetSlope(targetpos.x, targetpos.y, _path[_pathpoint].x, _path[_pathpoint].y);
				float offsetx = Utils.GetMovementX(movementspeedpersec, slope);
				
				// The Utils helpers turn the slope into step sizes. These sign flips make the step
				// point toward the waypoint on each axis. Y is subtracted below, so a negated
				// offsety moves the sprite upward in value.
				if (targetpos.x > _path[_pathpoint].x) offsetx *= -1.0f;
				float offsety = Utils.GetMovementY(movementspeedpersec, offsetx);
				
				if (targetpos.y < _path[_pathpoint].y) offsety *= -1.0f;
				
				targetpos.x += offsetx;
				targetpos.y -= offsety;
				
				if (_sprite != null)
					_sprite.SetPosition(targetpos.x, targetpos.y, true, false);

				if (reachPathTarget)
				{
					_pathpoint++;
					if (_pathpoint >= _path.Count)
					{
						_moving = false;
						if (_bouceToTarget == true)
							EndMovement();
					}
				}
			}
		}
	}

	public void SetTarget(float x, float y)
	{
		_moving = true;
		// Starts at index 1, so the first entry returned by CreateCurvedPath is never steered
		// toward. That entry is built from startPos, where the sprite already is.
		_pathpoint = 1;
		_path = Utils.CreateCurvedPath(startPos, new UnityEngine.Vector2(x, y));
	}

	public void SetCallbackParent(object parent)
	{
		_callbackParent = parent;
	}

	public void EndMovement()
	{
		// Each path end lands here. The arrival point becomes the origin for any follow-up path.
		startPos = _sprite.GetPosition(true);
		Singleton.GetInstance().PlaySFX("microgames/fixface/putmouth", false);
		// An eye gets one extra hop 110 units to the left. For example, if it lands at x 365, it
		// then moves to x 255. The second arrival comes back here with _bounceCount at 1 and falls
		// through to the else branch.
		if (_bouceToTarget == true && _type == MakeupType.eye && _bounceCount == 0)
		{
			_bounceCount++;
			SetTarget(startPos.x - 110, startPos.y);
		}
		else
		{
			_bouceToTarget = false;
			float fadeOutTime = 1.0f;

			// A correct item fades out in place in 0.25 seconds. A wrong one flies toward (0, 768)
			// while fading over 1 second.
			if (_onCorrectTarget) fadeOutTime = 0.25f;
			else SetTarget(0, 768);

			var fadeout = _sprite.GetGameObject().AddComponent<Fadeout>();
			fadeout._maxtimer = fadeOutTime;
			fadeout.Initialize(_sprite, 0f);

			// Looked up by name, so any parent object exposing a public ItemOnFace(MakeupType,
			// bool) receives the result. Without one, nothing is reported.
			if (_callbackParent != null)
			{
				object[] param = {_type, _onCorrectTarget};
				MethodInfo minfo = _callbackParent.GetType().GetMethod("ItemOnFace");
				if (minfo != null)
					minfo.Invoke(_callbackParent, param);
			}
		}
	}
}

/// <summary>
/// Board logic for the makeup minigame. Marks on the face are targets, displayed sprites show
/// placed makeup, and choice items are what the player clicks.
/// </summary>
class MMakeUp : Minigame
{
	#region mini_data
	private const float FADEIN_TIME = 0.5f;

	private int _layerNumber;

	private DefaultBG _parent;

	private List<Sprite> _faces = new List<Sprite>();

	/// <summary>
	/// Placed-makeup sprites, hidden until their type is placed. GetTypeSprite treats a hidden
	/// entry as still free.
	/// </summary>
	private List<Sprite> _displayPosition = new List<Sprite>();

	/// <summary>
	/// Target marks on the face. In the drag path, index i lines up with _marks[i] and
	/// _displayPosition[i].
	/// </summary>
	private List<Sprite> _boundings = new List<Sprite>();

	private List<Sprite> _choices = new List<Sprite>();

	private List<MakeupItem> _choiceItems = new List<MakeupItem>();

	private List<Sprite> _choiceshold = new List<Sprite>();

	/// <summary>
	/// For each mark, the name a held piece must have to match it in CheckHit.
	/// </summary>
	private List<String> _marks = new List<String>();

	private List<UnityEngine.Vector2> _choicePositions = new List<UnityEngine.Vector2>();

	/// <summary>
	/// Maps each mark to the makeup type it accepts. SetTargetForItem indexes this map directly, so
	/// every sprite in _boundings must have an entry.
	/// </summary>
	private Dictionary<Sprite, MakeupType> _goalMap = new Dictionary<Sprite, MakeupType>();

	private Dictionary<Sprite, MakeupType> _displayMap = new Dictionary<Sprite, MakeupType>();

	private int holdIdx = -1;

	private UnityEngine.Vector2 offset;

	private UnityEngine.Vector2 size;

	private Sprite hold;

	private Aabb2 boundingMe = new Aabb2();

	private int _difficulty=3;

	UnityEngine.Rect _containerRect;

	/// <summary>
	/// Mistakes left. It starts at a per-difficulty value and drops by one on each wrong placement.
	/// </summary>
	int _mistakeCount;

	int _correctCount;

	List<Sprite> _zombieHeads = new List<Sprite>();

	/// <summary>
	/// Clicks remaining, equal to mistakes allowed plus the number of marks. MouseDown ignores
	/// input once it reaches 0.
	/// </summary>
	int _actionCounter;

	Sprite _correctFrameSprite;

	bool _correctFadingIn;

	float _fadeInPolledTime;

	#endregion

	public void Initialize(int layer, UnityEngine.GameObject mggroup, CustomerDetails zombiedetails, int difficulty)
	{
		_correctCount = 0;
		string zombieStyleName = zombiedetails._name;
		_difficulty = difficulty;
		offset.x = 0 + _parent.offset.x;
		offset.y = 0 + _parent.offset.y;
		// Reads every canvas rectangle. The name decides whether each one is shown, hidden for
		// later use, or stored as a rectangle.
		List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Retouch/makeup", "Canvas", "Rectangle");
		_layerNumber = layer;
		List<Sprite> moodSpr = new List<Sprite>();
		List<UnityEngine.Rect> moodRect = new List<UnityEngine.Rect>();
		List<Sprite> standBy = new List<Sprite>();
		foreach (XmlNode node in nodes)
		{
			XMLNodeDetails details = XMLParser.GetNodeDetails(node);
			bool userSprite = true;
			// Zombie art is kept only for the current customer's style. Other rectangles default
			// to being shown.
			if (details._name.Contains("zombie"))
			{
				userSprite = details._name.Contains(zombieStyleName.ToLower());
			}
			else if (details._name.Contains("header_bubble"))
			{
				// This is for MG instructions
				_parent.GetInstruction(eMinigamesType.MAKEUP2, new UnityEngine.Rect(details._x, details._y, details._width, details._height));
				continue;
			}
			else if (details._name.Contains("icon")) break;
			if (userSprite)
			{
				Sprite spr = new Sprite();
				spr.InitSprite(details._name, "Images/LevelDetails/Interior/Micro/Retouch/" + details._filename, null);
				spr.SetPosition(details._x, details._y, details._width, details._height);
				spr.SetZPosition(_layerNumber * 0.001f);
				spr.SetParentTransform(mggroup);
				// Each loaded sprite takes the next layer, so later canvas entries get a larger Z
				// value, 0.001 per layer.
				_layerNumber++;
				if (details._name.Contains("mood_"))
				{
					moodSpr.Add(spr);
					spr.SetVisible(false);
					moodRect.Add(new UnityEngine.Rect(details._x, details._y, details._width, details._height));
				}
				else if (details._name.Contains("guide"))
				{
					standBy.Add(spr);
					spr.SetVisible(false);
				}
				else if (details._name.Contains("container"))
				{
					_containerRect = new UnityEngine.Rect(details._x, details._y, details._width, details._height);
				}

				// This is a separate check, not part of the chain above, so a name matching both
				// container and correct_frame is handled by both branches.
				if (details._name.Contains("correct_frame"))
				{
					spr.SetVisible(false);
					_correctFrameSprite = spr;
				}
				_parent._movement.AddSpriteToWindow(spr);
			}
		}
		_parent.CreateFaces(moodSpr, moodRect);

		List<XmlNode> layout = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Retouch/layout2", "Location", "Type");
		// Groups layout nodes by their "set" attribute. The difficulty value then picks a set, and
		// a random node within it. A difficulty with no set throws a KeyNotFoundException.
		Dictionary<int, List<XmlNode>> layouts = new Dictionary<int, List<XmlNode>>();
		foreach (XmlNode node in layout)
		{
			int set = int.Parse(node.Attributes.GetNamedItem("set").Value);
			if (!layouts.ContainsKey(set))
			{
				layouts.Add(set, new List<XmlNode>());
			}
			layouts[set].Add(node);
		}

		// Unity's integer Random.Range excludes its upper bound, so idx is always a valid index.
		int idx = UnityEngine.Random.Range(0, layouts[_difficulty].Count);
		int posCount=0;
		foreach (XmlNode element in layouts[_difficulty][idx])
		{
			XmlAttributeCollection attributes = element.Attributes;
			float posx = float.Parse(attributes.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
			float posy = float.Parse(attributes.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
			float width = float.Parse(attributes.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
			float height = float.Parse(attributes.GetNamedItem("h").Value, CultureInfo.InvariantCulture);
			string sprName = attributes.GetNamedItem("name").Value;
			int type = int.Parse(attributes.GetNamedItem("type").Value);			
			
			Sprite spr = new Sprite();
			spr.InitSprite(sprName, "Images/LevelDetails/Interior/Micro/Retouch/" + sprName, null);
			spr.SetPosition(posx + _parent.offset.x, posy + _parent.offset.y, width, height);
			spr.SetZPosition(_layerNumber * 0.001f);
			_layerNumber++;
			spr.GetGameObject().transform.parent = mggroup.transform;
			// Bounding boxes come from the texture. CheckHit and the choice hit test rely on them.
			spr.AddBoundingBoxBasedTexture();
			if (element.Name == "ElementMark")
			{
				_boundings.Add(spr);
				_marks.Add(attributes.GetNamedItem("with").Value);
				_goalMap.Add(spr, (MakeupType)type);
				_parent._movement.AddSpriteToWindow(spr);
				// Marks pulse between normal size and 1.1 by 1.05 scale, every 0.2 seconds.
				var scale=spr.GetGameObject().AddComponent<InterpolatedScale>();
				scale.Initialize(new UnityEngine.Vector2(1.0f, 1.0f), new UnityEngine.Vector2(1.1f, 1.05f), 0.2f, spr);
				scale._pulsate = true;
				scale.WillPlay(true);
			}
			if (element.Name == "ElementDisplayed")
			{
				spr.SetVisible(false);
				_displayPosition.Add(spr);
				_displayMap.Add(spr, (MakeupType)type);
				_parent._movement.AddSpriteToWindow(spr);
			}

			if (element.Name == "ElementChoices")
			{
				_choices.Add(spr);

				var gameObject = new UnityEngine.GameObject();
				gameObject.name = "choice_" + sprName;
				gameObject.transform.parent = mggroup.transform;

				// The component lives on mggroup, while the new GameObject is handed in as the
				// item's _object.
				var item = mggroup.AddComponent<MakeupItem>();
				item.Initialize(sprName, type, gameObject);
				item.SetSprite(spr);
				item.SetCallbackParent(this);
				_choiceItems.Add(item);
				
				spr = new Sprite();
				string holdImg = attributes.GetNamedItem("holdImg").Value;
				spr.InitSprite(sprName, "Images/LevelDetails/Interior/Micro/Retouch/" + holdImg, null);
				spr.GetGameObject().transform.parent = mggroup.transform;
				spr.SetPosition(0, 0, false, true);
				spr.SetVisible(false);
				// Held images sit 30 layers past the current one, apart from the board sprites.
				spr.SetZPosition((_layerNumber + 30) * 0.001f);
				_choiceshold.Add(spr);
				_layerNumber++;
				posCount++;
			}
		}

		// Reveals one guide slot per choice and collects its position. This needs at least
		// posCount guide sprites from the canvas.
		for (int i = 0; i < posCount; i++)
		{
			standBy[i].SetVisible(true);
			_choicePositions.Add(standBy[i].GetPosition(false));
		}

		// Gives each choice a distinct random slot by removing each used slot. With three slots,
		// the first item picks among three, the next among two, and the last takes the one left.
		foreach (MakeupItem item in _choiceItems)
		{
			if (_choicePositions.Count == 1)
			{
				item._sprite.SetPosition(_choicePositions[0].x, _choicePositions[0].y, false, true);
				_choicePositions.Clear();
			}
			else if (_choicePositions.Count > 0)
			{
				int iSelect = UnityEngine.Random.Range(0, _choicePositions.Count);
				item._sprite.SetPosition(_choicePositions[iSelect].x, _choicePositions[iSelect].y, false, true);
				_choicePositions.RemoveAt(iSelect);
			}
			_parent._movement.AddSpriteToWindow(item._sprite);
		}

		CreateZombieHeads(mggroup);
	}

	public void DestroyMe()
	{
		foreach (Sprite spr in _faces)
		{
			spr.DestroySprite();
		}
		foreach (Sprite spr in _displayPosition)
		{
			spr.DestroySprite();
		}
		foreach (Sprite spr in _boundings)
		{
			spr.DestroySprite();
			// Fetches a scale component from each mark's object and destroys it, so the pulsing
			// does not outlive the sprite.
			InterpolatedScale scale = spr.GetGameObject().AddComponent<InterpolatedScale>();
			if (scale != null) scale.Destroy();
		}
		foreach (Sprite spr in _choices)
		{
			spr.DestroySprite();
		}
		foreach (MakeupItem item in _choiceItems)
		{
			item.DestroyMe();
		}
		foreach (Sprite spr in _choiceshold)
		{
			spr.DestroySprite();
		}
		foreach (Sprite spr in _zombieHeads)
		{
			spr.DestroySprite();
		}

		if (_correctFrameSprite != null)
		{
			_correctFrameSprite.DestroySprite();
		}
		_faces.Clear();
		_displayPosition.Clear();
		_boundings.Clear();
		_choices.Clear();
		_choiceItems.Clear();
		_choiceshold.Clear();
		_marks.Clear();
		_goalMap.Clear();
		_displayPosition.Clear();
		_zombieHeads.Clear();
		
		if (hold != null) hold.DestroySprite();
	}

	/// <summary>
	/// Builds a simpler board by looking sprites up by name: the zombie face and tray, then a
	/// random layout for the difficulty. No choice items are created, and marks start fully
	/// transparent.
	/// </summary>
	public void Initialize2(int layer, UnityEngine.GameObject mggroup, CustomerDetails zombiedetails,int difficulty)
	{
		#region for_textureset_bak

		string zombieStyleName = zombiedetails._name;
		_difficulty = difficulty;
		offset.x = 0 + _parent.offset.x;
		offset.y = 0 + _parent.offset.y;
		_layerNumber = layer;
		Dictionary<string, XmlNode> nodes = XMLParser.ParseXMLByElementNameMap("Images/LevelDetails/Interior/Micro/Retouch/makeup", "Canvas", "Rectangle");

		Sprite spr = new Sprite();
		// The canvas key is the lowercased style name. A style with no matching rectangle throws
		// here.
		XMLNodeDetails details = XMLParser.GetNodeDetails(nodes[zombieStyleName.ToLower()]);
		spr.InitSprite("face", "Images/LevelDetails/Interior/Micro/Retouch/" + details._filename, null);
		spr.SetPosition(details._x, details._y, false, true);
		spr.SetZPosition(_layerNumber * 0.001f);
		spr.GetGameObject().transform.parent = mggroup.transform;
		_layerNumber++;

		details = XMLParser.GetNodeDetails(nodes["mg_tray_21"]);
		spr = new Sprite();
		spr.InitSprite("tray", "Images/LevelDetails/Interior/Micro/Retouch/" + details._filename, null);
		spr.SetPosition(details._x, details._y, false, true);
		spr.SetZPosition(_layerNumber * 0.001f);
		spr.GetGameObject().transform.parent = mggroup.transform;
		_layerNumber++;

		List<XmlNode> layout = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Retouch/layout2", "Location", "Type");
		Dictionary<int, List<XmlNode>> layouts = new Dictionary<int, List<XmlNode>>();
		foreach (XmlNode node in layout)
		{
			int set = int.Parse(node.Attributes.GetNamedItem("set").Value);
			if (!layouts.ContainsKey(set))
			{
				layouts.Add(set, new List<XmlNode>());
			}
			layouts[set].Add(node);
		}

		int idx = UnityEngine.Random.Range(0, layouts[_difficulty].Count);
		foreach (XmlNode element in layouts[_difficulty][idx])
		{
			XmlAttributeCollection attributes = element.Attributes;
			float posx = float.Parse(attributes.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
			float posy = float.Parse(attributes.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
			float width = float.Parse(attributes.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
			float height = float.Parse(attributes.GetNamedItem("h").Value, CultureInfo.InvariantCulture);
			string sprName = attributes.GetNamedItem("name").Value;

			spr = new Sprite();
			spr.InitSprite(sprName, "Images/LevelDetails/Interior/Micro/Retouch/" + sprName, null);
			spr.SetPosition(posx + _parent.offset.x, posy + _parent.offset.y, width, height);
			spr.SetZPosition(_layerNumber * 0.001f);
			_layerNumber++;
			spr.GetGameObject().transform.parent = mggroup.transform;
			spr.AddBoundingBoxBasedTexture();
			if (element.Name == "ElementMark")
			{
				_boundings.Add(spr);
				_marks.Add(attributes.GetNamedItem("with").Value);
				spr.SetAlpha(0.0f);
				_parent._movement.AddSpriteToWindow(spr);
			}
			if (element.Name == "ElementDisplayed")
			{
				spr.SetVisible(false);
				_displayPosition.Add(spr);
				_parent._movement.AddSpriteToWindow(spr);
			}
			if (element.Name == "ElementChoices")
			{
				_choices.Add(spr);
				spr = new Sprite();
				string holdImg = attributes.GetNamedItem("holdImg").Value;
				spr.InitSprite(sprName, "Images/LevelDetails/Interior/Micro/Retouch/" + holdImg, null);
				spr.GetGameObject().transform.parent = mggroup.transform;
				spr.SetPosition(0, 0, false, true);
				spr.SetVisible(false);
				spr.SetZPosition((_layerNumber + 30) * 0.001f);
				_choiceshold.Add(spr);
				_layerNumber++;
				_parent._movement.AddSpriteToWindow(spr);
			}
		}
		#endregion
	}

	public void SetParent(DefaultBG pointer)
	{
		_parent = pointer;
	}

	/// <summary>
	/// Drop test for a held piece. It matches the first visible mark under the point whose required
	/// name equals the held sprite's name.
	/// </summary>
	public void CheckHit(float ix, float iy)
	{
		if (hold == null) return;
		UnityEngine.Vector2 mousepos;
		mousepos.x = ix;
		mousepos.y = iy;
		int destroyidx = -1;
		for (int i = 0; i < _boundings.Count; i++)
		{
			Aabb2 imgSize = _boundings[i].GetBoundingBox();
			UnityEngine.Vector2 midp = _boundings[i].GetBoundingBox().GetCenter();
			boundingMe.Empty();
			boundingMe.AddToContain(new UnityEngine.Vector2(midp.x-40,midp.y-40));
			boundingMe.AddToContain(new UnityEngine.Vector2(midp.x+40,midp.y+40));
			if (imgSize.Contains(mousepos))
			{
				// On a match, the mark gives way to its displayed makeup, the choice and held
				// image are hidden, and the done button appears.
				if (_boundings[i].GetVisibility() && hold._name == _marks[i])
				{
					destroyidx = i;
					_displayPosition[i].SetVisible(true);
					_boundings[i].SetVisible(false);
					_parent._doneButton.SetVisible(true);
					_parent._doneButtonBG.SetVisible(true);
					var scale = _boundings[i].GetGameObject().AddComponent<InterpolatedScale>();
					if (scale != null) scale.WillPlay(false);
					Singleton.GetInstance()._soundManagerGameobject.PlaySFX("microgames/fixface/putmouth", false);
					_choices[holdIdx].SetVisible(false);
					hold.SetVisible(false);
					hold = null;
					break;
				}
			}
		}
		// Removal happens after the loop, so the parallel lists stay aligned while being scanned.
		if (destroyidx != -1)
		{
			_marks.RemoveAt(destroyidx);
			_boundings.RemoveAt(destroyidx);
			_displayPosition.RemoveAt(destroyidx);
		}

		// Counts marks still showing to set the face state. On difficulty 1, any nonzero count is
		// raised by one; for example, 2 missing reports 3, while 0 stays 0.
		var missingParts = 0;
		for (int i = 0; i < _boundings.Count; i++)
		{
			if (_boundings[i].GetVisibility()) missingParts++;
		}

		if (_difficulty == 1 && missingParts!=0)
		{
			missingParts+=1;
		}

		_parent.SetFaceStateByCount(missingParts);

	}

	public void MouseDown(float mx, float my)
	{
		if (_actionCounter <= 0) return;

		for (int i = 0; i < _choiceItems.Count; i++)
		{
			var item = _choiceItems[i];
			var spr = item._sprite;
			// A piece already in flight cannot be clicked again.
			if (item._moving) continue;

			if (spr.HitTest(mx, my))
			{
				SetTargetForItem(_choiceItems[i]);
				// The done button is not revealed while the in-game tutorial input layer is
				// active.
				if (!Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.TUTORIAL_INGAME))
				{
					_parent._doneButton.SetVisible(true);
					_parent._doneButtonBG.SetVisible(true);
				}
				break;
			}
		}
	}

	public void SetTargetForItem(MakeupItem item)
	{
		// Miss destination for items that have no free matching mark.
		float resetposx = 380.0f;
		float resetposy = 487.0f;

		Singleton.GetInstance().PlaySFX("click", false);

		// Every accepted click costs one action, hit or miss.
		_actionCounter--;

		var goalSpr = GetGoalSprite(item._type);
		if (goalSpr == null)
		{
			item.SetTarget(resetposx, resetposy);
			item._onCorrectTarget = false;
			return;
		}

		// Takes the first visible mark of the item's type. The display sprite found for that type
		// gives the landing point.
		foreach (Sprite spr in _boundings)
		{
			if (_goalMap[spr] != item._type) continue;
			if (!spr.GetVisibility()) continue;
			var targetPoint = GetTypeSprite(item._type);

			if (targetPoint != null)
			{
				var goalpos = targetPoint.GetPosition(true);
				// Eyes land 65 to the right. The later 110-unit bounce then ends them 45 left of
				// the display position.
				if (item._type == MakeupType.eye) goalpos.x += 65;
				item.SetTarget(goalpos.x, goalpos.y);
				item._onCorrectTarget = true;

				// The mark is hidden as soon as the flight starts, so a second item of the same
				// type cannot claim it.
				spr.SetVisible(false);

				// When this hit completes the set, no further clicks are allowed. For example,
				// with 3 marks and 2 already correct, 2 + 1 >= 3 sets the counter to 0.
				if (_correctCount + 1 >= _boundings.Count)
				{
					_actionCounter = 0;
				}
			}

			// Returns after the first matching visible mark. If no display sprite is free, the
			// item is left where it is.
			return;
		}

		item.SetTarget(resetposx, resetposy);
		item._onCorrectTarget = false;
	}

	public Sprite GetGoalSprite(MakeupType type)
	{
		foreach (Sprite spr in _boundings)
		{
			if (!spr.GetVisibility()) continue;
			if (!_goalMap.ContainsKey(spr)) continue;
			if (_goalMap[spr] == type) return spr;
		}
		return null;
	}

	/// <summary>
	/// Returns the first hidden display sprite of the type, meaning a slot whose makeup has not yet
	/// been placed.
	/// </summary>
	public Sprite GetTypeSprite(MakeupType type)
	{
		foreach (Sprite spr in _displayPosition)
		{
			if (spr.GetVisibility()) continue;
			if (!_displayMap.ContainsKey(spr)) continue;
			if (_displayMap[spr] == type) return spr;
		}
		return null;
	}


	public void MouseUp(float x, float y)
	{
	}

	public void MouseMove(float x, float y)
	{
		if (hold != null)
		{
			// The y value is flipped against 768 before the sprite is positioned.
			hold.SetPosition(x, 768 - y, true, true);
		}
	}

	public void ReleaseHold()
	{
		if (hold != null)
		{
			_choices[holdIdx].SetVisible(true);
			hold.SetVisible(false);
			hold = null;
		}
	}

	public void Update()
	{
		if (Singleton.GetInstance()._autoPaused)
		{
			return;
		}

		// Releasing the Fire2 button drops the held piece back to its choice slot. Nothing happens
		// while the game is auto-paused.
		if (UnityEngine.Input.GetButtonUp("Fire2"))
			ReleaseHold();
	}

	public void AlwaysUpdate()
	{		
		// Fades in linearly over FADEIN_TIME. At 0.25 seconds the alpha is 0.5.
		if (_correctFadingIn)
		{
			_fadeInPolledTime += UnityEngine.Time.deltaTime;
			_correctFrameSprite.SetAlpha(_fadeInPolledTime / FADEIN_TIME);
			if (_fadeInPolledTime >= FADEIN_TIME)
				_correctFadingIn = false;
		}
	}

	public void CreateZombieHeads(UnityEngine.GameObject mggroup)
	{
		// Mistakes allowed: 3 on difficulty 1, 2 on difficulty 2, 1 on difficulty 3, and 3 for any
		// other value.
		_mistakeCount = 3;
		if (_difficulty == 2) _mistakeCount = 2;
		else if (_difficulty == 3) _mistakeCount = 1;

		string zombieIcon = "Images/LevelDetails/Exterior/UILevels/" + _parent._zombiedetails._name.ToLower() + "_icon";
		// Spreads the icons across the container. For example, with a width of 300 and 3 icons,
		// the spacing is 75, and icons sit at the container x plus 70, 145 and 220.
		float iconOffsetX = _containerRect.width / (_mistakeCount + 1);
		for (int i = 0; i < _mistakeCount; ++i)
		{
			Sprite spr = new Sprite();
			spr.InitSprite("zombiehead", zombieIcon, null);
			spr.SetPosition(_containerRect.x + (iconOffsetX * i) + 70.0f, _containerRect.y + _containerRect.height / 2, true, true);
			spr.SetParentTransform(mggroup);
			spr.SetZPosition((_layerNumber + 10) * 0.001f);
			UnityEngine.Color greyColor;
			greyColor.r = 0.11f;
			greyColor.g = 0.11f;
			greyColor.b = 0.11f;
			greyColor.a = 0.95f;
			spr.SetColor(greyColor);
			_zombieHeads.Add(spr);

			// The value is the same on every pass. For example, 3 mistakes and 4 marks allow 7
			// clicks.
			_actionCounter = _mistakeCount + _boundings.Count;

			_parent._movement.AddSpriteToWindow(spr);
		}
	}

	/// <summary>
	/// Reflection target for MakeupItem.EndMovement. It is called once per finished item with that
	/// item's type and its correctness.
	/// </summary>
	public void ItemOnFace(MakeupType type, bool correctHit)
	{
		if (!correctHit)
		{
			_mistakeCount--;

			// Turns heads white from the left as mistakes are used. With 3 heads, the first
			// mistake leaves 2 and whitens index 0, and the second whitens index 1.
			int decoloredIndex = _zombieHeads.Count - _mistakeCount - 1;
			if (decoloredIndex >= 0)
			{
				UnityEngine.Color white;
				white.r = 1.0f;
				white.g = 1.0f;
				white.b = 1.0f;
				white.a = 1.0f;
				_zombieHeads[decoloredIndex].SetColor(white);
			}

			// The second argument is false once no mistakes remain.
			_parent.SetFaceState(eFaceStates.SAD, _mistakeCount > 0);
		}
		else
		{
			_correctCount++;

			Sprite spr = GetTypeSprite(type);
			if (spr != null) spr.SetVisible(true);

			// The set is complete when the correct count reaches the number of marks. The face
			// then turns happy and the correct frame starts fading in from zero alpha.
			if (_correctCount < _boundings.Count)
			{
				_parent.SetFaceState(eFaceStates.NORMAL, true);
			}
			else
			{
				_parent.SetFaceState(eFaceStates.HAPPY, false);
				_correctFadingIn = true;
				_fadeInPolledTime = 0.0f;
				_correctFrameSprite.SetAlpha(0.0f);
				_correctFrameSprite.SetVisible(true);
			}
		}
	}
}
