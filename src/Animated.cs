/*
 * Drives frame-based sprite animation in two forms. AnimatedSprite2D puts a list of Sprite2D
 * objects under one parent GameObject and attaches an AnimatedSpriteController, which shows one
 * sprite at a time and steps through named timelines of sprite indexes on a timer.
 * AnimatedSprite3D loads one texture plus an XML sheet of frame rectangles and timelines, and
 * swaps UV maps on a single quad while holding each frame's registration point still relative to a
 * main position. In both, Update advances only while playing and while the singleton's movement
 * pause does not apply. When a non-looping timeline ends, playback stops and a method is invoked
 * by name through reflection.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class AnimatedSprite2D{
	/// <summary>
	/// Created in the constructor and in charge of which frame is visible; the wrapper methods here
	/// only move, scale or recolour the sprites.
	/// </summary>
	private AnimatedSpriteController _controller;

	private List<Sprite2D> _sprites;
	/// <summary>
	/// Parent of every frame sprite, so activating, hiding or destroying this object reaches all
	/// frames together.
	/// </summary>
	private GameObject _Animation = new GameObject();
	/// <summary>
	/// Per-sprite horizontal offsets used only by FlipHorizontally; entries beyond the sprite count
	/// are ignored, and sprites without an entry are mirrored with no shift.
	/// </summary>
	public List<Vector2> _centers = new List<Vector2>();

	public AnimatedSprite2D(string name, List<Sprite2D> sprites){
		_Animation.name = name;
		// Reparenting each sprite under the group lets SetVisible and DestroyAnimation act on
		// every frame through one object.
		foreach(Sprite2D sp in sprites) {
			sp.GetGameObject().transform.parent = _Animation.transform;
		}

		_controller = _Animation.AddComponent<AnimatedSpriteController>();

		// Initialize shows sprite 0 only and registers the controller with the singleton's
		// controller list.
		_controller.Initialize(sprites);
	
		_sprites = sprites;
	}

	public AnimatedSpriteController GetAnimationController(){
		return _controller;
	}

	public void SetVisible (bool val){
		if(_Animation != null)
			_Animation.SetActiveRecursively(val);
	}

	public GameObject GetAnimationGroup(){
		return _Animation;
	}

	public void	Set3DWorldPosition(float x, float y, float z){
		foreach(Sprite2D sp in _sprites) {
			sp.Set3DWorldPosition(x, y, z);
		}
	}

	public void SetZPosition(float z){
		foreach(Sprite2D sp in _sprites) {
			sp.SetZPosition(z);
		}
	}


	/// <summary>
	/// Every sprite gets the same inset origin. With center set, each is shifted by half its own
	/// texture size, e.g. a 64x32 texture placed at (100,100) gets origin (68,84). The bounding box
	/// is refreshed after the inset changes.
	/// </summary>
	public void SetPositionPixelInset(float px, float py, bool center = false){
		foreach(Sprite2D sp in _sprites) {
			float dx = px;
			float dy = py;
			Rect inset = sp.GetTextureRect();
			if(center){
				dx -= inset.width/2.0f;
				dy -= inset.height/2;
			}

			inset.x = dx;
			inset.y = dy;
			sp.SetPixelInset(inset);
            sp.UpdateBoundingBoxByPixelInset();
		}

	}


	/// <summary>
	/// w and h multiply the unscaled inset rather than set pixel sizes: an unscaled width of 40
	/// with w = 2 becomes 80.
	/// </summary>
	public void SetSize(float w, float h){
		for(int i=0; i < _sprites.Count; i++) {
			Sprite2D s = _sprites[i];
			Rect rect = s.RemoveScaleFromRect(s.GetPixelInset() );
			rect.width *= w;
			rect.height *= h;
			s.SetPixelInset(rect);
		}
	}

	//Local Positions
	public void SetPosition(float x, float y, bool center = false){
		// The first sprite's anchor is the reference. Each sprite is offset by its anchor's
		// difference from it, so all anchors land on one point. Example: reference (10,20), sprite
		// anchor (14,18), x=100, y=50 gives (96,52).
		Vector2 v = new Vector2(0, 0);
		for (int i = 0; i < _sprites.Count; i++) {
			Sprite2D s = _sprites [i];
			if(i== 0){
				v = s._anchor;
			}

			float rx = x;
			float ry = y;
			rx -= s._anchor.x - v.x;
			ry -= s._anchor.y - v.y;

			s.SetPosition (rx, ry, center, false);
		}
	}

	public void SetBottomPosition(float x, float y, bool center = false){
		// Turns a bottom point into a top-left one using the first sprite's scaled size. For a
		// 64x48 sprite at (200,300), x becomes 168 and y becomes 252, or 276 when center halves
		// the height.
		Vector2 s = _sprites[0].GetSize(true);
		if(!center){
			y -= s.y;
		} else {
			y -= s.y/ 2.0f;
		}

		x -= s.x / 2.0f;

		SetPosition(x, y, center);
	}

	public Vector2 GetBottomPosition(bool center = false){
		return _sprites[0].GetBottomPosition(center);
	}


	public Vector2 GetPosition(bool center = false){
		return _sprites[0].GetPosition(center);
	}

	public bool HitTest(float x, float y){
		// Stops at the first sprite whose own HitTest succeeds; an empty list gives false.
		bool hit = false;
		foreach(Sprite2D sp in _sprites) {
			hit = sp.HitTest(x,y);
			if(hit){
				break;
			}
		}

		return hit;
	}

	public Rect GetRect(){
		// Each pass overwrites the result, so this is the unscaled inset of the last sprite, or an
		// empty Rect when there are none.
		Rect var = new Rect();
		foreach(Sprite2D sp in _sprites) {
			var = sp.RemoveScaleFromRect(sp.GetPixelInset());
		}

		return var;
	}

	public Sprite2D GetSprite(int idx){
		// Out-of-range indexes give null instead of throwing.
		if(idx >= 0 && idx < _sprites.Count)
			return _sprites[idx];
		return null;
	}

	public void SetAlpha(float alpha){
		foreach(Sprite2D sp in _sprites) {
			sp.SetAlpha(alpha);
		}
	}

	public void SetColor(Color col){
		foreach(Sprite2D sp in _sprites) {
			sp.SetColor(col);
		}
	}

	public void DestroyAnimation(){
		// The controller leaves the singleton's list before it is destroyed, and the group object
		// is destroyed last.
		if (_controller != null) {
			_controller.RemoveFromSingle();
			UnityEngine.Object.Destroy( _controller.gameObject );
			UnityEngine.Object.Destroy( _controller );
		}

		UnityEngine.Object.Destroy(_Animation);
	}

	public void SetDefaultColor(){
		// Mid grey at full alpha, applied to every sprite.
		Color col = new Color();

		col.r = 0.5f;
		col.g = 0.5f;
		col.b = 0.5f;
		col.a = 1.0f;
		foreach(Sprite2D sp in _sprites) {
			sp.SetColor(col);
		}
	}

	public void FlipSprites(){
		// The first sprite's bottom point is captured before flipping and reapplied afterwards, so
		// the group mirrors in place rather than shifting.
		Vector2 v = _sprites[0].GetBottomPosition(false);
		foreach(Sprite2D sp in _sprites) {
			sp.FlipSprite();
		}

		SetBottomPosition(v.x, v.y);	
	}

	public void FlipHorizontally(){
		// A negative inset width draws the image mirrored; the matching _centers x, if any, is
		// subtracted from the inset origin.
		for (int i = 0; i < _sprites.Count; i++) {
			Sprite2D s = _sprites [i];
			Rect rect = s.GetPixelInset ();
			rect.width *= -1.0f;

			if(i < _centers.Count)
				rect.x -= _centers [i].x;

			s.SetPixelInset(rect);
		}
	}
}

/// <summary>
/// MonoBehaviour that animates one textured quad by switching UV rectangles cut from an atlas. It
/// keeps each frame's registration point still relative to _mainPos.
/// </summary>
public class AnimatedSprite3D : MonoBehaviour{
	private Filmstriptimelines _activeTimeline;
	public List<Frame> _frames = new List<Frame>();

	public Sprite _sprite;
	public ProceduralTexturedQuad _quad;
	public string _name = string.Empty;
	public bool _loop;
	public bool _play;
	/// <summary>
	/// Seconds gathered since the last frame step; set to zero at each step, so leftover time is
	/// dropped.
	/// </summary>
	public float _polledframe;
	private float _updateframe;
	/// <summary>
	/// Index into the active timeline's frame list, not into _frames.
	/// </summary>
	private int _currentFrame;
	private Frame _currentFramePtr;
	/// <summary>
	/// Timelines from the XML "sequence" list, keyed by name; each holds zero-based indexes into
	/// _frames.
	/// </summary>
	private Dictionary<string, Filmstriptimelines> _mapTimelines = new Dictionary<string, Filmstriptimelines>();

	private string _callbackFunction;
	private object _parent;
	private object[] _parameters;
	private bool _hasCallback;
	public bool _allowPause = true;	//for the item in inventory to run

	/// <summary>
	/// Top-left position of the reference frame; every frame is drawn offset from it by the
	/// difference in registration points.
	/// </summary>
	private Vector2 _mainPos = new Vector2();
	private Vector2 _mainSize = new Vector2();
	/// <summary>
	/// Registration point and size of the reference frame: the first XML frame after loading, then
	/// the timeline's first frame after Play.
	/// </summary>
	private Vector2 _mainCenter = new Vector2();
	private Frame _mainFramePtr;

	private string _currentAnimation = "main";

	public AnimatedSprite3D(){

	}

	/// <summary>
	/// Must run before Play or ShowFrame. It builds the sprite, parses the XML frames and
	/// timelines, loads the texture and shows frame 0.
	/// </summary>
	public void Initialize(string name, string pngfilePath){

		_sprite = new Sprite ();
		if (_sprite._spriteGameObject == null) {
			Debug.LogWarning("_sprite._spriteGameObject is NULL");
		}
		_sprite._spriteGameObject.transform.parent = gameObject.transform;
		
		//assign name to animated object..
		_sprite._spriteGameObject.name = name;
		_name = name;

		string[] pathParams = pngfilePath.Split(new char[]{'/'});
		// The XML path inserts "xml/" before the last path segment: "a/b/run" becomes
		// "a/b/xml/run".
		string xmlpath = pngfilePath.Substring(0, (pngfilePath.Length - pathParams[pathParams.Length -1].Length));
		xmlpath = xmlpath + "xml/";
		xmlpath = xmlpath + pathParams[pathParams.Length - 1];

		List<XmlNode> parsedframe = XMLParser.ParseXMLByElementName(xmlpath, "framelist", "frame");

		//Extract sprite params
		_sprite._texture = Singleton.GetInstance ()._textureManager.GetTexture (pngfilePath);
		if(_sprite._texture == null) {
			Debug.LogError("Sprite3D() - NULL TEXTURE: " + pngfilePath);
		}
		
		// The texture size turns pixel rectangles into 0..1 UV coordinates.
		Vector2 spriteBgSize = new Vector2(_sprite._texture.width, _sprite._texture.height);
		for(int i=0; i <parsedframe.Count; i++){
			XmlAttributeCollection attributes = parsedframe[i].Attributes;
			int x = int.Parse(attributes.GetNamedItem("x").Value);
			int y = int.Parse(attributes.GetNamedItem("y").Value);
			int w = int.Parse(attributes.GetNamedItem("w").Value);
			int h = int.Parse(attributes.GetNamedItem("h").Value);

			// Registration values are parsed with the invariant culture, so a decimal point is
			// read the same under any locale.
			float regx = float.Parse(attributes.GetNamedItem("regx").Value, CultureInfo.InvariantCulture);
			float regy = float.Parse(attributes.GetNamedItem("regy").Value, CultureInfo.InvariantCulture);

			Frame f = new Frame();
			// V is flipped because XML y counts from the top: on a 256-high texture a frame at y=0
			// with h=64 spans v 1.0 down to 0.75.
			f._topLeftUv.x = x/spriteBgSize.x;
			f._topLeftUv.y = 1.0f-y/spriteBgSize.y;

			f._topRightUv.x = (x+w)/spriteBgSize.x;;
			f._topRightUv.y = 1.0f - y/spriteBgSize.y;

			f._bottomRightUv.x = (x+w)/spriteBgSize.x;
			f._bottomRightUv.y = 1.0f - (y+h)/spriteBgSize.y;	

			f._bottomLeftUv.x = x/spriteBgSize.x;
			f._bottomLeftUv.y = 1.0f - (y+h)/spriteBgSize.y;

			f._center.x = regx;
			f._center.y = regy;

			f._size.x = w;
			f._size.y = h;
			_frames.Add(f);

			//Set 0 as Center
			if( i == 0){
				_mainCenter = f._center;
				_mainSize = f._size;	//bottom
			}
		}

		//Load in Sequences
		parsedframe = XMLParser.ParseXMLByElementName(xmlpath, "sequence", "timeline");
		for(int p=0; p <parsedframe.Count; p++){
			XmlNode xmltimeline = parsedframe[p];
			XmlAttributeCollection attributes2 = xmltimeline.Attributes;
			string pName = attributes2.GetNamedItem("name").Value;
			Filmstriptimelines t = new Filmstriptimelines(pName);
			//go into keyframes
			foreach(XmlNode node in xmltimeline) {
				XmlAttributeCollection nodeAtt = node.Attributes;
				// Keyframes without a frame attribute and other child nodes are skipped.
				if(node.Name == "keyframe" && nodeAtt.GetNamedItem("frame") != null){
					int np = int.Parse(nodeAtt.GetNamedItem("frame").Value);
					// XML frame numbers start at 1; stored indexes start at 0.
					np -= 1;
					t._frames.Add(np);
				}
			}
			// A repeated timeline name makes Dictionary.Add throw ArgumentException.
			_mapTimelines.Add(pName, t);
		}

		_currentFrame = 0;
		_quad = _sprite._spriteGameObject.GetComponent<ProceduralTexturedQuad>();
		_quad.SetTexture (_sprite._texture);

		ShowFrame (_currentFrame);		//Set to first frame
	}


	public void ShowFrame(int frameIdx){
		// Out-of-range indexes return silently. Otherwise the UVs, raw size and anchor change
		// together before repositioning.
		if (frameIdx < 0 || frameIdx >= _frames.Count) 
			return;

		if (_quad == null) {
			Debug.LogWarning("NULL quad");
			return;
		}

		_currentFramePtr = _frames[frameIdx];
		_sprite._rawSize = _currentFramePtr._size;
		_quad.SetUVmap (_currentFramePtr);
		
		_sprite._anchor = _currentFramePtr._center;

		UpdateSpritePosition ();
	}

	public void DisplayFrame(int framdIdx){
		ShowFrame (framdIdx);
	}

	public void UpdateSpritePosition(){
		// Keeps the registration point still. Main center (32,60) and frame center (30,58) draw
		// the frame 2 right and 2 down of _mainPos. When flipped, x is measured from the right
		// edge: main width 64 and frame 60x? with center 30 give 64-32-(60-30) = 2.
		float offsetX = _mainCenter.x - _currentFramePtr._center.x;
		float offsetY = _mainCenter.y - _currentFramePtr._center.y;

		if (_sprite.GetFlipped ()) {
			// Uses _mainSize, the size of the main frame.
			offsetX = _mainSize.x - _mainCenter.x - (_currentFramePtr._size.x - _currentFramePtr._center.x);
		}

		_sprite.SetPosition (_mainPos.x + offsetX, _mainPos.y + offsetY, false, true);
	}

	//Start the animation
	public void Play(bool loop = true, float updateframe = 0.06f, string playAt = "main", int atframe = 0, bool random = false){
		//Find Timeline
		if(_mapTimelines.ContainsKey(playAt)){
			_activeTimeline = _mapTimelines[playAt];
		} else {
			Debug.LogWarning("No TIMELINE : " + playAt);
		}
		Assertion.AssertNotNull(_activeTimeline,"Animated Timeline Missing " + playAt);
		_currentAnimation = playAt;

		if (random) {
			atframe = UnityEngine.Random.Range(0, _activeTimeline._frames.Count-1);
		}
		_currentFrame = atframe;
		_updateframe = updateframe;
		_loop = loop ;
		_play = true;
		
		// Rebases the reference frame while keeping the absolute registration point. Position
		// (100,50) with center (30,40) marks (130,90); a new center of (20,44) moves _mainPos to
		// (110,46).
		Vector2 offset = _mainPos + _mainCenter;

		_mainFramePtr = _frames[_activeTimeline._frames[0]];

		_mainCenter = _mainFramePtr._center;
		_mainSize = _mainFramePtr._size;

		_mainPos = offset - _mainCenter;

		ShowFrame (_activeTimeline._frames[_currentFrame]);
	}

	public string GetCurrentAnimation(){
		return _currentAnimation;
	}

	public void Pause(){
		_play = false;
	}

	public void UnPause(){
		_play = true;
	}

	public bool TimelineExist(string playAt){
		return _mapTimelines.ContainsKey(playAt);
	}

	void Update () {
		// The frame advances at most once per Update, however much time has passed.
		if(!_play) return;

		// The singleton's movement pause is ignored when _allowPause is false.
		if( Singleton.GetInstance() .MovementPaused() && _allowPause) return;

		_polledframe += Time.deltaTime;

		if( _polledframe >= _updateframe){
			_polledframe = 0;
			UpdateCurrentFrame();
		}

	}

	private void UpdateCurrentFrame(){
		//Display Frames
		//Increment Frame
		bool end = false;

		_currentFrame++;
		if( _currentFrame >= _activeTimeline._frames.Count){
			if(_loop){
				_currentFrame = 0;
			} else {
				_currentFrame = _activeTimeline._frames.Count -1;
			}
			end = true;
		}
		//If at end of loop
		// -> Check for Loop
		// -> Check for Call back function at end of frame
		DisplayFrame(_activeTimeline._frames[_currentFrame]);
		if(end && !_loop){
			_play = false;
			
			//Execute Function
			if(_hasCallback ){
				Type t = _parent.GetType();
				// The callback is found by name on the parent's runtime type; a name with no
				// matching method is skipped quietly.
				System.Reflection.MethodInfo m = t.GetMethod(_callbackFunction);
				if(m != null)
					m.Invoke(_parent, _parameters);
			}
		}
	}

	//Call back
	public void SetCallBack(string cback, object parent, object[] param = null){
		// A null parent is only logged; the callback flag is still set.
		if( parent == null){
			Debug.LogError ("SetCallBack - NULL PARENT");
		}
		_hasCallback = true;
		_parameters = param;
		_callbackFunction = cback;
		_parent = parent;
	}

	public void RemoveCallBack(){
		_hasCallback = false;
		_parameters = null;
		_callbackFunction = string.Empty;
		_parent = null;
	}

	public void DeactivateMe(){
		_play = false;
		_sprite._spriteGameObject.SetActiveRecursively(false);

	}

	public void Activate(){
		_sprite._spriteGameObject.SetActiveRecursively(true);
	}

	public Sprite GetCurrentSprite(){
		return _sprite;
	}

	//No Z-adjust
	public void SetZPosition(float z = -0.00001f){
		_sprite.SetZPosition(z);
	}


	public Filmstriptimelines GetTimeline(){
		return _activeTimeline;
	}

	public void AdjustLayering(){
		_sprite.AdjustLayering();
	}

	//Position is Top Left Relative To Background
	public void SetPosition(float left, float top, bool center = false){
		// With center set, (left, top) is where the registration point goes rather than the
		// top-left corner.
		if(center){
			_mainPos.x = left - _mainCenter.x;
			_mainPos.y = top  - _mainCenter.y;
		} else {
			_mainPos.x = left;
			_mainPos.y = top;
		}

		UpdateSpritePosition ();
	}

	//3D POSITION
	public void SetPosition(float left, float top, float zworld){
		// Z is applied straight to the sprite; x and y go through the registration offset.
		_sprite.SetZPosition(zworld);
		_mainPos.x = left;
		_mainPos.y = top;

		UpdateSpritePosition ();
	}

	public void SetBottomPosition(float x, float y, bool center = false, bool bounding = true){
		// Y moves up by the scaled main-frame height to turn a bottom into a top; center also
		// subtracts the main center x.
		if( center){
			float rx = x - _mainCenter.x;
			float ry = y - _mainSize.y * _sprite._scale.y;

			SetPosition(rx, ry, false);
		} else {
			SetPosition(x, y - _mainSize.y * _sprite._scale.y, false);
		}
	}

	public Vector2 GetPosition(bool  center = true){
		return _sprite.GetPosition(center);
	}

	public Vector2 GetBottomPosition(bool center = true){
		// The inverse of SetBottomPosition, worked out from _mainPos and the main frame rather
		// than the current frame.
		Vector2 v = _mainPos;
		if (center) {
			v.x += _mainCenter.x;
		}
		v.y += _mainSize.y * _sprite._scale.y;

		return v;
	}

	public void UpdateMainPos(){
		// Recovers _mainPos after the sprite was moved directly, reversing the unflipped offset
		// from UpdateSpritePosition.
		Vector2 currentPos = _sprite.GetPosition(false);
		_mainPos.x =  currentPos.x + _currentFramePtr._center.x - _mainCenter.x;
		_mainPos.y = currentPos.y + _currentFramePtr._center.y - _mainCenter.y;
	}

	public Vector2 GetSize(){
		return _sprite.GetSize(true);
	}

	public Rect GetRect(){
		return _sprite.GetRect();
	}

	//Generic Handling
	public Sprite GetSprite(){
		return _sprite;
	}

	public void SetAlpha(float alpha){
		_sprite.SetAlpha(alpha);
	}	

	public void SetVisible(bool value){
		_sprite.SetVisible(value);
	}

	public bool GetVisible(){
		return _sprite.GetVisibility();
	}

	public void FlipSprites(){
		// The bottom point is captured before flipping and restored after it, so the flip happens
		// in place.
		Vector2 v = _sprite.GetBottomPosition(false);
		_sprite.FlipSprite();

		SetBottomPosition(v.x, v.y);
	}

	public void DestroyAnimation(){
		//Clear Frames
		_frames.Clear();
		_mapTimelines.Clear();

		//Destroy Sprite Object
		_sprite.DestroySprite();
		_activeTimeline = null;
		_parameters = null;
		_parent = null;
	}
}

/// <summary>
/// MonoBehaviour that plays a frame animation by showing one Sprite2D from its list at a time.
/// Timelines are lists of sprite indexes supplied from outside.
/// </summary>
public class AnimatedSpriteController : MonoBehaviour {
	private Filmstriptimelines _activeTimeline;
	
	private List<Sprite2D> _sprites = new List<Sprite2D>();
	
	public bool _loop;
	public bool _play;
	public float _polledframe;
	private float _updateframe;
	private int _currentFrame;

	private Sprite2D currentSprite;

	/// <summary>
	/// Empty until SetTimelines is called. Play with no timeline active then fails the assertion.
	/// </summary>
	private Dictionary<string, Filmstriptimelines> _mapTimelines = new Dictionary<string, Filmstriptimelines>();
	
	private string _callbackFunction;
	private object _parent;
	private object[] _parameters;
	private bool _hasCallback;
	public bool _allowPause = true;	//for the item in inventory to run

	/// <summary>
	/// Keeps registration to one time, since both Start and Initialize call Start.
	/// </summary>
	private bool _inSingleton = false;

	void Start(){
		if(!_inSingleton){
			Singleton.GetInstance()._animatedSpriteController.Add(this);
			_inSingleton = true;
		}
	}

	public void RemoveFromSingle(){
		Singleton.GetInstance()._animatedSpriteController.Remove(this);
	}

	void OnDisable(){
		// Deregisters only when the whole object is inactive; disabling just this component leaves
		// it in the list.
		if(!gameObject.active){
			Singleton.GetInstance()._animatedSpriteController.Remove(this);
		}
	}

	public void Initialize(List<Sprite2D> sprites){
		// Shows sprite 0 and registers at once instead of waiting for Unity to call Start.
		_sprites = sprites;
		
		_currentFrame = 0;
		DisplayFrame(_currentFrame);
		
		Start ();
	}

	public int GetMaxFrame(){
		return _sprites.Count;
	}

	public List<Sprite2D> GetSprites(){
		return _sprites;
	}

	public void DisplayFrame(int px){
		// px is a sprite index. An out-of-range value hides every sprite and leaves currentSprite
		// unchanged.
		for(int i=0; i < _sprites.Count; i++) {
			Sprite2D s = _sprites[i];
			bool vis = (i == px);
			s.SetVisible(vis);

			if(vis) {
				currentSprite = s;
			}
		}
	}

	public void SetTimelines(Dictionary<string, Filmstriptimelines> p){
		_mapTimelines = p;
	}
	
	public bool TimelineExist(string playAt){
		return _mapTimelines.ContainsKey(playAt);
	}
	
	public Filmstriptimelines GetTimeline(){
		return _activeTimeline;
	}

	//Start the animation
	public void Play(bool loop, float updateframe, string playAt= "main", int atframe = 0, bool random = false){
		//Find Timeline
		if(_mapTimelines.ContainsKey(playAt)){
			_activeTimeline = _mapTimelines[playAt];
		} else {
			Debug.Log("No TIMELINE : " + playAt);
		}
		Assertion.AssertNotNull(_activeTimeline,"Animated Timeline Missing " + playAt);
		if (random) {
			// Integer Random.Range excludes its upper bound, so any timeline index can be picked.
			atframe = UnityEngine.Random.Range(0, _activeTimeline._frames.Count);
		}
		_currentFrame = atframe;
		_updateframe = updateframe;
		_loop = loop ;
		_play = true;
		
		DisplayFrame (_activeTimeline._frames[_currentFrame]);
	}

	//Note does not reset frame
	public void Pause(){
		_play = false;
	}
	
	public void UnPause(){
		_play = true;
	}

	//Call back
	public void SetCallBack(string cback, object parent,  object[] param = null){
		_hasCallback = true;
		_parameters = param;
		_callbackFunction = cback;
		_parent = parent;
	}
	
	public void RemoveCallBack(){
		// The parent and parameters are kept; clearing the flag alone stops the invoke.
		_hasCallback = false;
		_callbackFunction = string.Empty;
	}
	
	void Update () {
		if(!_play) return;

		if( Singleton.GetInstance() .MovementPaused() && _allowPause) return;
		
		_polledframe += Time.deltaTime;
		
		if( _polledframe >= _updateframe){
			_polledframe = 0;
			UpdateCurrentFrame();
		}
		
	}
	
	private void UpdateCurrentFrame(){
		//Display Frames
		//Increment Frame
		bool end = false;
		
		_currentFrame++;
		if( _currentFrame >= _activeTimeline._frames.Count){
			if(_loop){
				_currentFrame = 0;
			} else {
				_currentFrame = _activeTimeline._frames.Count -1;
			}
			end = true;
		}
		//If at end of loop
		// -> Check for Loop
		// -> Check for Call back function at end of frame
		DisplayFrame(_activeTimeline._frames[_currentFrame]);
		if(end && !_loop){
			_play = false;
			
			//Execute Function
			if(_hasCallback ){
				Type t = _parent.GetType();
				System.Reflection.MethodInfo m = t.GetMethod(_callbackFunction);
				if(m != null)
					m.Invoke(_parent, _parameters);
			}
		}
	}

	public void DeactivateMe(){
		_play = false;
		transform.gameObject.SetActiveRecursively(false);
	}
	
	public Sprite2D GetCurrentSprite(){
		return currentSprite;
	}

	public void AdjustLayering(float z = 0){
		// A z below 0.0001, including the default 0, is replaced by the first sprite's own
		// layering result, then applied to every sprite.
		if (_sprites.Count > 0) {
			if(z < 0.0001f){
				z = _sprites[0].AdjustLayering();
			}

			Set3DPos(z);
		}
	}

	public void SetSpriteBase(float sprbase = 0.1f){
		foreach(Sprite2D sp in _sprites) {
			sp._spriteBase = sprbase;
		}
	}
	
	public void Set3DPos(float z){
		foreach(Sprite2D sp in _sprites) {
			sp.SetZPosition(z);
		}
	}
}
