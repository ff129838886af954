/*
 * Runs a face-retouch minigame in which a hand carrying a piece sweeps back and forth along x
 * until a click. After the click it rises by a distance taken from the layout, then drops back. At
 * the top of the rise, CheckHit tests whether the piece's centre lies inside a visible mark. A hit
 * hides the mark and reveals its paired display sprite, and the parent's face state is set from
 * the number of marks left. SetParent must precede Initialize, and Update drives all motion and
 * the brief expression change after each attempt.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

class MRetouch : Minigame
{
	/// <summary>
	/// Index 0 is the resting face; CheckHit briefly shows 1 and, on a hit, also 2; Update later
	/// restores 0 alone.
	/// </summary>
	private List<Sprite> _faces = new List<Sprite>();
	/// <summary>
	/// _displayPosition[i] is revealed when _boundings[i] is hit, so the layout must list the two
	/// kinds in matching order.
	/// </summary>
	private List<Sprite> _displayPosition = new List<Sprite>();
	private List<Sprite> _boundings = new List<Sprite>();
	
	/// <summary>
	/// Horizontal sweep: 500 units over 1.6 s in each direction.
	/// </summary>
	private float _maxLenght = 500;
	private float _timereachEnd = 1.6f;
	
	/// <summary>
	/// Rise distance and time; Initialize overwrites the distance with the layout's dY.
	/// </summary>
	private float _maxLenghtUp = 110;
	private float _timereachEndUp = 0.3f;
	
	private bool _clicked = false;
	
	private DefaultBG _parent;
	
	private Sprite _hands;
	private Sprite _handsHold;
	private Vector2 offset;
	private Vector2 size;
	private float _polled;
	private bool _reverse;
	
	private int _layerNumber = 0;
	
	private float _polledUp;
	private bool _reverseUp;
	
	private Aabb2 boundingMe = new Aabb2();
	
	/// <summary>
	/// Seconds left before the faces return to index 0; zero means no expression is showing.
	/// </summary>
	private float countdownExpression = 0.0f;
	private float _currentX = 0.0f;
	
	private Vector2 offsetHold = new Vector2();

	public MRetouch()
	{
	}
	
	public void Initialize(int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty)
	{
		// Base position of the faces; the hand rests at offset.y + 350.
		offset.x = 170 + _parent.offset.x;
		offset.y = 100 + _parent.offset.y;
		
		size.x = 358;
		size.y = 394;
		
		_layerNumber = layer;

		string zombiename = "1";
		List<string> faces = new List<string>();
		faces.Add("face" + zombiename);
		faces.Add("angry" + zombiename);
		faces.Add("smile" + zombiename);
		
		foreach (string filename in faces) {
			Sprite newsprite = new Sprite();
			newsprite.InitSprite(filename, "Images/LevelDetails/Interior/Micro/Retouch/" + filename, null);
			newsprite.SetPosition(offset.x, offset.y, size.x, size.y);
			newsprite.SetZPosition(_layerNumber * 0.001f);
			_layerNumber++;
			newsprite.GetGameObject().transform.parent = mggroup.transform;
			newsprite.SetVisible(false);
			
			_faces.Add(newsprite);
		}
		
		_faces[0].SetVisible(true); 
		
		// Chooses one of the first three layouts, so the layout file needs at least three Type
		// elements.
		int random = UnityEngine.Random.Range(0, 3);
		
		List<XmlNode> bg = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Retouch/layout", "Location",  "Type");
		
		// Each child gives position, size and image name; ElementMark nodes become hit targets and
		// ElementDisplayed nodes stay hidden until their mark is hit.
		foreach (XmlNode node in bg[random]) {
			XmlAttributeCollection sss = node.Attributes;
			
			float posX = float.Parse(sss.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
			float posY = float.Parse(sss.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
			
			float width = float.Parse(sss.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
			float height = float.Parse(sss.GetNamedItem("h").Value, CultureInfo.InvariantCulture);
			
			string name = sss.GetNamedItem("name").Value;
			
			//create the sprite
			Sprite newsprite = new Sprite();
			newsprite.InitSprite(name, "Images/LevelDetails/Interior/Micro/Retouch/" + name, null);
			newsprite.SetPosition(posX + _parent.offset.x,posY + _parent.offset.y,  width, height);
			newsprite.SetZPosition(_layerNumber * 0.001f);
			_layerNumber++;
			newsprite.GetGameObject().transform.parent = mggroup.transform;
			
			newsprite.AddBoundingBoxBasedTexture();
			
			if (node.Name == "ElementMark") {
				_boundings.Add(newsprite);
			}
			
			if (node.Name == "ElementDisplayed") {
				newsprite.SetVisible(false);
				_displayPosition.Add(newsprite);
			}
		}
		
		// The Type element's own attributes describe the held piece: its image and size, the rise
		// distance dY, and its offset oX, oY from the hand. Only x gets the parent offset, because
		// y is added to a hand y that already includes it.
		XmlAttributeCollection sss1 = bg[random].Attributes;
		
		float width1 = float.Parse(sss1.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
		float height1 = float.Parse(sss1.GetNamedItem("h").Value, CultureInfo.InvariantCulture);
		string name1 = sss1.GetNamedItem("name").Value;
		
		_maxLenghtUp = float.Parse(sss1.GetNamedItem("dY").Value, CultureInfo.InvariantCulture);
		
		offsetHold.x = float.Parse(sss1.GetNamedItem("oX").Value, CultureInfo.InvariantCulture);
		offsetHold.y = float.Parse(sss1.GetNamedItem("oY").Value, CultureInfo.InvariantCulture);
		
		offsetHold.x += _parent.offset.x;
		
		Sprite newsprite1 = new Sprite();
		newsprite1.InitSprite(name1, "Images/LevelDetails/Interior/Micro/Retouch/" + name1, null);
		newsprite1.SetPosition(offset.x , offset.y, width1, height1);
		newsprite1.SetZPosition(_layerNumber * 0.001f);
		_layerNumber++;
		_handsHold = newsprite1;
		_handsHold.Set3DWorldPosition(0,0, _layerNumber * 0.001f);
		_handsHold.AddBoundingBoxBasedTexture();
		_layerNumber++;
		_handsHold.GetGameObject().transform.parent = mggroup.transform;
		
		_hands = new Sprite();
		_hands.InitSprite("hand", "Images/LevelDetails/Interior/Micro/Retouch/hand", null);
		// The hand starts at x 0 and takes its sweep position on the first Update.
		_hands.SetPosition(0, offset.y + 350, 108, 157);
		_hands.SetZPosition(_layerNumber * 0.001f);
		_layerNumber++;
		_hands.GetGameObject().transform.parent = mggroup.transform;
	}
	
	/// <summary>
	/// Nulling the hand fields and the box after freeing them lets a repeated call skip them.
	/// </summary>
	public void DestroyMe()
	{
		foreach (Sprite s in _faces)
			s.DestroySprite();
		
		foreach (Sprite s in _displayPosition)
			s.DestroySprite();
		
		foreach (Sprite s in _boundings)
			s.DestroySprite();
		
		if (_hands != null)
			_hands.DestroySprite();
		
		_hands = null;
		
		if (_handsHold != null)
			_handsHold.DestroySprite();
		
		_handsHold = null;
		
		if (boundingMe != null)
			boundingMe.Destroy();
		
		boundingMe = null;
	}
	
	public void SetParent(DefaultBG pointer)
	{
		_parent = pointer;
	}
	
	public void MouseDown(float mx, float my)
	{
		// Only starts the rise; clicks during a rise don't restart it, since _polledUp is not
		// reset here.
		_clicked = true;
		
		_parent._doneButton.SetVisible(true);
		_parent._doneButtonBG.SetVisible(true);
	}
	
	public void MouseUp(float x, float y)
	{
	}
	
	public void MouseMove(float x, float y)
	{
	}
	
	public void Update()
	{
		// Nothing moves or times out while auto-paused.
		if (Singleton.GetInstance()._autoPaused)
			return;
		
		// Counts down only while an expression is showing; once it drops below zero, only face 0
		// is shown again.
		if (countdownExpression != 0)
			countdownExpression -= Time.deltaTime;
		
		if (countdownExpression < 0)
		{
			for (int i = 0; i < _faces.Count; ++i)
				_faces[i].SetVisible((i==0)?true:false);
			
			countdownExpression = 0f;
		}
		
		// Only one of these moves the hand per frame, chosen by _clicked.
		UpdateHandMovement();
		UpdateHandUpMovement();
	}
	
	public void AlwaysUpdate()
	{
	}
	
	public void CheckHit()
	{
		bool changed = false;
		// The centre of the held piece's bounding box is the hit point; the first visible mark
		// containing it wins.
		Vector2 mousepos = _handsHold.GetBoundingBox().GetCenter();
		
		for (int i = 0; i < _boundings.Count; ++i)
		{
			Aabb2 aabb = (_boundings[i]).GetBoundingBox();
			Vector2 size = (_boundings[i]).GetBoundingBox().GetCenter();
			
			boundingMe.Empty();
			boundingMe.AddToContain(new Vector2(size.x - 40, size.y - 40));
			boundingMe.AddToContain(new Vector2(size.x + 40, size.y + 40));
			
			if (aabb.Contains(mousepos) && _boundings[i].GetVisibility())
			{
				_displayPosition[i].SetVisible(true);
				_boundings[i].SetVisible(false);
				changed = true;
				
		        Singleton.GetInstance()._soundManagerGameobject.PlaySFX("microgames/fixface/putmouth", false);
				break;
			}
		}
		
		// Marks still visible are the ones left to fix; 3 marks with one hit pass 2 to
		// SetFaceStateByCount.
		int counter = 0;
		for (int i = 0; i < _boundings.Count; ++i)
		{
			if (_boundings[i].GetVisibility())
				counter++;
		}
		
		_parent.SetFaceStateByCount(counter);

		// Every attempt shows face 1 for 0.1 s; a hit also shows face 2.
		countdownExpression = 0.1f;
		_faces[0].SetVisible(false);
		_faces[1].SetVisible(true);

		if (changed) {
			_faces[2].SetVisible(true);

		}
	}
	
	/// <summary>
	/// Lifts the hand and piece from offset.y + 350 by dY times the ratio, then lowers them. At the
	/// top it turns round and calls CheckHit once; at the bottom it clears _clicked so the sweep
	/// resumes. With dY 110, 0.15 s in puts them 55 units higher.
	/// </summary>
	private void UpdateHandUpMovement()
	{
		if (!_clicked)
			return;
		
		if (!_reverseUp) 
		{
			_polledUp += Time.deltaTime;
		}
		else 
		{
			_polledUp -= Time.deltaTime;
		}
		
		float ratio = _polledUp / _timereachEndUp;
		
		// On a turning frame the hand is not moved, since the method returns after flipping
		// direction.
		if (ratio >= 1.0f && !_reverseUp || ratio <= 0f && _reverseUp) 
		{
			//correct value
			ratio = (_reverseUp == false)?0:1.0f;
			
			_reverseUp = !_reverseUp;
			
			if (_reverseUp == false) {
				_clicked = false;
			}
			else {
				
				CheckHit();
			}
			
			return;
		}
		
		float movingammount = _maxLenghtUp * ratio;
		movingammount = offset.y + 350 - movingammount;
		
		_hands.SetPosition(_currentX+ _parent.offset.x, movingammount, false, true);
		_handsHold.SetPosition(_currentX + offsetHold.x, movingammount + offsetHold.y, false, true);
	}
	
	/// <summary>
	/// Ping-pongs _polled between 0 and 1.6 s; x = 500 × ratio + 50, so the hand spans 50 to 550
	/// plus the parent offset, and 0.8 s gives 300.
	/// </summary>
	private void UpdateHandMovement()
	{
		if (_clicked)
			return;
		
		if (!_reverse) 
		{
			_polled += Time.deltaTime;
		}
		else 
		{
			_polled -= Time.deltaTime;
		}
		
		float ratio = _polled / _timereachEnd;
		
		if (ratio >= 1.0f && !_reverse || ratio <= 0f && _reverse) 
		{
			//correct value
			ratio = (_reverse == false)?0:1.0f;
			
			_reverse = !_reverse;
			
			return;
		}
		
		float movingammount = _maxLenght * ratio;
		
		movingammount += 50;
		
		// Stored so the rise starts from the x where the sweep stopped.
		_currentX = movingammount;
		_hands.SetPosition(movingammount+ _parent.offset.x, offset.y + 350, false, true);
		_handsHold.SetPosition(movingammount+ offsetHold.x, offset.y + 350 +offsetHold.y, false, false);
	}
}
