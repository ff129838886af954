/*
 * Models a clickable button as a list of state images, held either as Sprite or as Sprite2D
 * objects, with one list filled per button. The image at index (int)state is the one shown for
 * that state. Mouse handlers hit-test the shown image and move the button between NORMAL, HOVER
 * and CLICK through SetState. SetState swaps images, drives an optional InterpolatedScale and, on
 * CLICK, calls a named method on a parent object by reflection. The name-based constructor loads
 * its images from files and adds a label. SetDisabled either shows a dedicated last image or
 * builds a greyscale copy of the default one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Button 
{
	/// <summary>
	/// Only one of these lists is filled for a given button. Most methods test _buttonSprites.Count
	/// first and fall back to _buttonSprites2D.
	/// </summary>
	private List<Sprite> _buttonSprites = new List<Sprite>();
	private List<Sprite2D> _buttonSprites2D = new List<Sprite2D>();
	public List<Rect> _buttonSpriteRects = new List<Rect>();
	
	private string _callbackFunction;
	private object _parent;
	private object[] _parameters;
	/// <summary>
	/// Set by SetActionUponClick and cleared by RemoveActionsOnClick. When false, a CLICK plays no
	/// sound and calls nothing.
	/// </summary>
	private bool _hasCallback;
	
	private Sprite _activeSprite;
	private Sprite2D _activeSprite2D;
	private eButtonState _currentState;
	private bool _currentVisibility = true;
	
	public string _buttonname;
	public Text _buttonText;
	
	private string _sound = "click";
	
	/// <summary>
	/// Optional hover grow effect. Every setup targets the image at index 1, so a button using it
	/// needs at least two images.
	/// </summary>
	private InterpolatedScale iscale;
	
	private bool _disabled;
	private Texture2D _disabledTexture;
	
	private Texture2D _defaultTexture;
	public int _textMaxWidth;
	public float _textYOffset;
	/// <summary>
	/// True after ReturnColor, false after Desaturate.
	/// </summary>
	public bool _activeColorBased = true;
	
	public Button(List<Sprite> p, int customOffset = 50)
	{
		_buttonSprites = p;
		_defaultTexture = _buttonSprites[0].GetTexture();
		SetState(eButtonState.NORMAL);
		
		_buttonText = new Text();
		_buttonname = string.Empty;
		
		// The label width is the first texture's width less the margin, scaled by _ScaleX only for
		// Sprite buttons. For example, a 300-pixel texture with the default margin of 50 gives 250
		// at scale 1.
		_textMaxWidth = (int)((_defaultTexture.width - customOffset) * ConsVariable._ScaleX);
	}
	
	public Button(List<Sprite2D> p, int customOffset = 50)
	{
		_buttonSprites2D = p;
		_defaultTexture = _buttonSprites2D[0].GetTexture();
		SetState(eButtonState.NORMAL);
		
		_buttonText = new Text();
		_buttonname = string.Empty;
		
		_textMaxWidth = _defaultTexture.width - customOffset;
	}
	
	/// <summary>
	/// Loads one Sprite2D per state from Images/Buttons/, with a file prefix picked by substrings
	/// of name. It then adds the scale effect, except for cutscene buttons, and the label.
	/// </summary>
	public Button(string name, string text, Vector2 pos, Vector2 size, float layerNumber, GameObject buttonGroup, string font = "FontChizz38")
	{
		bool add_interpolated = true;
		
		_buttonText = new Text();
		_buttonSprites.Clear();
		_buttonSprites2D.Clear();
		
		List<string> btn_types = new List<string>();
		btn_types.Add("default");
		btn_types.Add("hover");
		btn_types.Add("click");
		btn_types.Add("disabled");

		string file_prefix = "Images/Buttons/";
		// Order matters: longbutton2 also contains longbutton, so it is tested inside this branch.
		// A name matching none of the patterns keeps the bare folder prefix.
		if(name.Contains("longbutton"))
		{
			if(name.Contains("longbutton2"))
				file_prefix += "longbutton2_";
			else
				file_prefix += "longbutton_";
		}
		else if(name.Contains("playbutton"))
		{
			file_prefix += "playbutton_";
			// Play and fill buttons load only three images, so SetDisabled later builds a
			// greyscale disabled image for them.
			btn_types.Remove("disabled");
		}
		else if(name.Contains("buttonarrow_"))
		{
			if(name.Contains("left"))
				file_prefix += "buttonarrow_left_";
			
			else
				file_prefix += "buttonarrow_right_";
		}
		else if(name.Contains("ovalbutton"))
		{
			file_prefix += "ovalbutton_";
		}
		else if(name.Contains("fillbutton"))
		{
			file_prefix += "fillbutton_";
			btn_types.Remove("disabled");
		}
		else if(name.Contains("cutscene"))
		{
			// The whole name becomes the prefix, so a name X loads Images/Buttons/Xdefault, Xhover
			// and so on.
			file_prefix += name;
			add_interpolated = false;
		}
		
		for(int i =0;i < btn_types.Count; i++)
		{
			string bstate = btn_types[i];
			string fname = file_prefix+bstate;
			
			Sprite2D button_element = new Sprite2D();
			button_element.InitSprite(name+"-"+bstate, fname,buttonGroup); 
			button_element.SetPosition(pos.x ,pos.y, false, true); 
			
			float curZLayer = layerNumber;
			// The default image's z is moved 0.01 so it does not share a depth with the other
			// state images.
			if(i==0)
			{
				curZLayer += 0.01f;
			}
			
			button_element.SetZPosition(curZLayer);
			
			button_element.AddBoundingBoxBasedTexture();
			_buttonSprites2D.Add(button_element);
		}
		
		_defaultTexture = _buttonSprites2D[0].GetTexture();
		
		_buttonname = name;
		
		if(add_interpolated == true)
		{
			AddInterPolatedScale(buttonGroup);
		}
		
		// This path uses a fixed margin of 50 with no _ScaleX.
		_textMaxWidth = _defaultTexture.width - 50;
		// Must come after the images and _textMaxWidth exist, since SetText sizes the label and
		// places it on the last image.
		SetText(text, buttonGroup, font);
		SetState(eButtonState.NORMAL);
	}
	
	public void SetPosition(float x, float y, bool center = false)
	{
		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.SetPosition(x, y, center, true);
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.SetPosition(x, y, center, true);
		}
		
		Vector2 start_scale = new Vector2(1.0f,1.0f);
		Vector2 end_scale = new Vector2(ConsVariable.ButtonGrowthX, ConsVariable.ButtonGrowthY);
		
		if(_buttonSprites.Count > 0)
		{	
			if(iscale != null)
			{
				// Re-targets the scale effect at the moved image at index 1.
				iscale.Initialize(start_scale, end_scale, 0.2f, this._buttonSprites[1]);
			}
	
			if(_buttonText != null)
			{
				// The label follows the last image, with y flipped against SCREEN_HEIGHT and then
				// shifted by _textYOffset.
				Vector2 vneck = _buttonSprites[_buttonSprites.Count -1].GetPosition(true);
				_buttonText.SetPosition(vneck.x,ConsVariable.SCREEN_HEIGHT - vneck.y + _textYOffset);
			}
		}
		else
		{	
			if(iscale != null)
			{
				iscale.Initialize(start_scale, end_scale, 0.2f, this._buttonSprites2D[1]);
			}
			
			if(_buttonText != null)
			{
				Vector2 vneck = _buttonSprites2D[_buttonSprites2D.Count -1].GetPosition(true);
				_buttonText.SetPosition(vneck.x,ConsVariable.SCREEN_HEIGHT - vneck.y + _textYOffset);
			}
		}
	}
	
	/// <summary>
	/// Moves images and label like SetPosition but leaves the scale effect untouched. For Sprite
	/// buttons it passes the center flag as the fourth argument, where SetPosition passes true.
	/// </summary>
	public void MoveSetPosition(float x, float y, bool center = false) {
		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.SetPosition(x, y, center, center);
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.SetPosition(x, y, center, true);
		}
		
		if(_buttonText != null)
		{
			if(_buttonSprites.Count > 0)
			{
				Vector2 vneck = this._buttonSprites[_buttonSprites.Count -1].GetPosition(true);
				_buttonText.SetPosition(vneck.x,ConsVariable.SCREEN_HEIGHT - vneck.y + _textYOffset);
			}
			else
			{
				Vector2 vneck = _buttonSprites2D[_buttonSprites2D.Count -1].GetPosition(true);
				_buttonText.SetPosition(vneck.x,ConsVariable.SCREEN_HEIGHT - vneck.y + _textYOffset);
			}
		}
	}

	public void AddInterPolatedScale(GameObject group, Vector2 start, Vector2 end)
	{
		iscale = group.AddComponent<InterpolatedScale>();
		
		if(_buttonSprites.Count > 0)
		{
			iscale.Initialize(start, end, 0.2f, this._buttonSprites[1]);
		}
		else
		{
			iscale.Initialize(start, end, 0.2f, this._buttonSprites2D[1]);
		}
	}
	
	public void AddInterPolatedScale(GameObject group)
	{
		Vector2 start = new Vector2(1.0f,1.0f);
		Vector2 end = new Vector2(ConsVariable.ButtonGrowthX, ConsVariable.ButtonGrowthY);
		
		iscale = group.AddComponent<InterpolatedScale>();
		
		if(_buttonSprites.Count > 0)
		{
			iscale.Initialize(start, end, 0.2f, this._buttonSprites[1]);
		}
		else
		{
			iscale.Initialize(start, end, 0.2f, this._buttonSprites2D[1]);
		}
	}
	
	public void SetDisabled(bool val)
	{
		_disabled = val;
		
		if(_disabled)
		{
			int totalfiles = 0;
			if(_buttonSprites.Count > 0)
				totalfiles = _buttonSprites.Count;
			else
				totalfiles = _buttonSprites2D.Count;
				
			// With fewer than four images there is no disabled image. A grey copy of the default
			// texture is built, pooled under the sprite name plus _disabled, and put on image 0.
			// With four or more images, the last one is shown instead.
			if(totalfiles < 4)
			{
				Color [] pixels = Utils.ConvertTextureToGrayScale(_defaultTexture);

			
				if(_buttonSprites.Count > 0)
					_disabledTexture = new Texture2D(_buttonSprites[0].GetTexture().width,_buttonSprites[0].GetTexture().height);
				else
					_disabledTexture = new Texture2D(_buttonSprites2D[0].GetTexture().width,_buttonSprites2D[0].GetTexture().height);
					
				_disabledTexture.SetPixels(pixels);
				
				_disabledTexture.Apply();
			
				if(_buttonSprites.Count > 0)
				{
					Singleton.GetInstance()._textureManager.AddTextureToPool(_buttonSprites[0]._name+"_disabled", _disabledTexture, false);
					_buttonSprites[0].ChangeTexture(_disabledTexture);
				}
				else
				{
					Singleton.GetInstance()._textureManager.AddTextureToPool(_buttonSprites2D[0]._name+"_disabled", _disabledTexture, false);
					_buttonSprites2D[0].ChangeTexture(_disabledTexture);
				}
			
				for(int i =0;i < _buttonSprites.Count; i++)
				{
					Sprite sprite = _buttonSprites[i];
			
					// Only the image carrying the disabled look stays shown, and only while the
					// button is visible.
					if(i == 0)
						sprite.SetVisible(_currentVisibility);
					else
						sprite.SetVisible(false);
				}
				
				for(int i =0;i < _buttonSprites2D.Count; i++)
				{
					Sprite2D sprite2D = _buttonSprites2D[i];
			
					if(i == 0)
						sprite2D.SetVisible(_currentVisibility);
					else
						sprite2D.SetVisible(false);
				}
			}
			else
			{
				for(int i =0;i < _buttonSprites.Count; i++)
				{
					Sprite sprite = _buttonSprites[i];
			
					if(i == (_buttonSprites.Count -1))
						sprite.SetVisible(_currentVisibility);
					else
						sprite.SetVisible(false);
				}
				
				
				for(int i =0;i < _buttonSprites2D.Count; i++)
				{
					Sprite2D sprite2D = _buttonSprites2D[i];
			
					if(i == (_buttonSprites2D.Count -1))
						sprite2D.SetVisible(_currentVisibility);
					else
						sprite2D.SetVisible(false);
				}
			}
		}
		else
		{
			// Re-enabling puts the default texture back on image 0. SetVisible(true) then resets
			// the button to NORMAL.
			if(_buttonSprites.Count > 0)
			{
				_buttonSprites[0].ChangeTexture(_defaultTexture);
			}
			else if(_buttonSprites2D.Count > 0)
			{
				_buttonSprites2D[0].ChangeTexture(_defaultTexture);
			}
			
			SetVisible(true);
			
			if(_buttonSprites.Count == 4)
			{
				_buttonSprites[3].SetVisible(false);
			}
		}
	}
	
	public void SetState(eButtonState state)
	{
		// A hidden button ignores state changes, including CLICK, so no callback fires and
		// _currentState keeps its old value.
		if(_currentVisibility == false)
		{
			return;
		}
		
		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.SetVisible(false);
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.SetVisible(false);
		}
		
		if(iscale != null)
		{
			// The scale effect plays in HOVER and CLICK and stops in NORMAL.
			iscale.WillPlay(state != eButtonState.NORMAL);
		}

		if(_buttonSprites.Count > 0)
		{
			// The enum's integer value is used as the list index, so the list must hold one image
			// per state in the enum's order.
			_buttonSprites[(int)state].SetVisible(true);
			_activeSprite = _buttonSprites[(int)state];
		}
		else
		{
			_buttonSprites2D[(int)state].SetVisible(true);
			_activeSprite2D = _buttonSprites2D[(int)state];
		}
		
		// The hover sound plays only when entering HOVER from a state other than HOVER or CLICK.
		// Repeated moves over the button, and the step from CLICK to HOVER on release, therefore
		// stay silent.
		if(_currentState != eButtonState.HOVER && _currentState != eButtonState.CLICK && state == eButtonState.HOVER)
		{
			Singleton.GetInstance().PlaySFX("onhover", false);
		}
		
		_currentState = state;
		// The action runs on the press, from MouseDown, not on release.
		if(_currentState == eButtonState.CLICK)
		{
			InvokeCallback();
		}
	}
	
	public void SetActionUponClick(string cback, object parent)
	{
		SetActionUponClick(cback, parent, null);
	}
	
	public void RemoveActionsOnClick()
	{
		_callbackFunction = string.Empty;
		_parent = null;
		_parameters = null;
		_hasCallback = false;
	}
	
	public void SetActionUponClick(string cback, object parent, object[] param)
	{
		_callbackFunction = cback;
		_parent = parent;
		_parameters = param;
		_hasCallback = true;
	}
	
	public void InvokeCallback()
	{
		if(_hasCallback == false)
		{
			return;
		}
		
		Singleton.GetInstance().PlaySFX(_sound, false);
		
		// Type.GetMethod(string) finds public methods only. A name that is not found is skipped,
		// though the click sound has already played. _parameters must match the method's
		// signature, or be null for a method with no parameters.
		var parentClass = _parent.GetType();
		var method = parentClass.GetMethod(_callbackFunction);
		if(method != null)
		{
			method.Invoke(_parent, _parameters);
		}
	}
	
	public void SetSound(string sound)
	{
		_sound = sound;
	}
	
	public bool GetVisibility()
	{
		return _currentVisibility;
	}
	
	public void SetVisible(bool value)
	{
		_currentVisibility = value;
		
		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.SetVisible(value);
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.SetVisible(value);
		}
		
		if(value == true)
		{
			SetState(eButtonState.NORMAL);
		}
		
		if(_buttonText != null)
		{
			_buttonText.SetVisible(value);
		}
	}
	
	/// <summary>
	/// Covers Sprite buttons only, so a Sprite2D button always gets null.
	/// </summary>
	public Sprite GetTopSprite()
	{
		if(_buttonSprites.Count > 0)
		{
			if(IsDisabled() && _buttonSprites.Count == 4)
				return _buttonSprites[3];
		
			return _buttonSprites[0];
		}
		
		return null;
	}
	
	/// <summary>
	/// Unlike MouseMove and MouseUp, this does not check visibility. For a hidden button SetState
	/// drops the CLICK, yet a hit still returns true.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		if(_disabled)
			return false;

		bool hittest = false;
		
		// Hit-tests the image last shown by SetState, checking a Sprite before a Sprite2D.
		if(_activeSprite != null)
		{
			hittest = _activeSprite.HitTest(x, y);
		}			
		else if(_activeSprite2D != null)
		{
			hittest = _activeSprite2D.HitTest(x, y);
		}
		
		if(hittest == true)
		{
			SetState(eButtonState.CLICK);
		}
		
		return hittest;
	}
	
	public Vector2 GetBottomPosition()
	{
		Vector2 pos = new Vector2(0,0);
		if(_buttonSprites.Count > 0)
		{
			pos = _buttonSprites[0].GetBottomPosition(false);
		}
		else if(_buttonSprites2D.Count > 0)
		{
			pos = _buttonSprites2D[0].GetBottomPosition(false);
		}
		
		return pos;
	}
	
	public Vector2 GetPosition()
	{
		Vector2 pos = new Vector2(0,0);
		if(_buttonSprites.Count > 0)
		{
			pos = _buttonSprites[0].GetPosition(true);
		}
		else if(_buttonSprites2D.Count > 0)
		{
			pos = _buttonSprites2D[0].GetPosition(true);
		}
		
		return pos;
	}
	

	public bool MouseMove(float x, float y)
	{
		if(_disabled == true || _currentVisibility == false)
			return false;

		bool hittest = false;
		
		if(_activeSprite != null)
		{
			hittest = _activeSprite.HitTest(x, y);
		}			
		else if(_activeSprite2D != null)
		{
			hittest = _activeSprite2D.HitTest(x, y);
		}
		
		// A hit while in CLICK leaves the state alone, so a held press keeps its click image while
		// the pointer stays over the button.
		if((hittest == true && _currentState == eButtonState.NORMAL)||(hittest == true && _currentState == eButtonState.HOVER))
		{
			SetState(eButtonState.HOVER);
		}
		
		if( hittest == false)
		{
			SetState(eButtonState.NORMAL);
		}
		
		return hittest;
	}
	
	public bool MouseUp(float x, float y)
	{
		if(_disabled == true || _currentVisibility == false)
			return false;

		bool hittest = false;
		
		if(_activeSprite != null)
		{
			hittest = _activeSprite.HitTest(x, y);
		}			
		else if(_activeSprite2D != null)
		{
			hittest = _activeSprite2D.HitTest(x, y);
		}
		
		// Releasing over the button returns it to HOVER, anywhere else to NORMAL. The action
		// already ran at press time.
		if(hittest == false)
		{
			SetState(eButtonState.NORMAL);
		}
		else
		{
			SetState(eButtonState.HOVER);
		}

		
		return hittest;
	}
	
	public void SetText(string ID, GameObject parentObject, string font = "FontChizz38")
	{
		// At a horizontal scale below 1, the default font is swapped for its smaller size. Any
		// other font is kept.
		if(ConsVariable._ScaleX < 1f && font == "FontChizz38")
		{
			font = "FontChizz34";
		}
		
		if(_buttonSprites.Count > 0)
		{
			_buttonText.TextWithOutline(string.Empty, parentObject, font, TextWrapMode.RESIZE, _textMaxWidth, 1f);
			// ID is a key into the string table, not the text that is shown.
			_buttonText.SetTextWithResize(Singleton.GetInstance()._stringManager.GetStringFromTable(ID));
			_buttonText.SetColor(ConsVariable.darkbrown, ConsVariable.lightyellow);
			
			Vector2 btnpos = _buttonSprites[_buttonSprites.Count -1].GetCenter();
			
			// Sprite centres are flipped against SCREEN_HEIGHT. The Sprite2D branch below uses the
			// bounding-box centre as it is.
			btnpos.y = ConsVariable.SCREEN_HEIGHT - btnpos.y;
			
			Vector3 txt_localpos = 	_buttonSprites[_buttonSprites.Count -1].GetGameObject().transform.localPosition;
						
			// The label sits 0.02 in front of the last image's local z, and _textYOffset is added
			// to z here as well.
			_buttonText.SetPosition(btnpos.x, btnpos.y, txt_localpos.z+0.02f+_textYOffset);
		}
		else if(_buttonSprites2D.Count > 0)
		{
			_buttonText.TextWithOutline(string.Empty, parentObject, font, TextWrapMode.RESIZE, _textMaxWidth, 1f);
			_buttonText.SetTextWithResize(Singleton.GetInstance()._stringManager.GetStringFromTable(ID));
			_buttonText.SetColor(ConsVariable.darkbrown, ConsVariable.lightyellow);
			
			Vector2 btnpos =_buttonSprites2D[_buttonSprites2D.Count -1].GetBoundingBox().GetCenter();
			
			
			Vector3 txt_localpos = 	_buttonSprites2D[_buttonSprites2D.Count -1].GetGameObject().transform.localPosition;
			
			_buttonText.SetPosition(btnpos.x,btnpos.y,txt_localpos.z+0.02f+_textYOffset);
			
			Vector2 textPos = _buttonText.GetPosition();
		}
	}
	
	public void SetTextColor(Color color){
		_buttonText.SetColor(color, ConsVariable.lightyellow);
	}
	
	/// <summary>
	/// Tints every image to 0.1 grey. ReturnColor sets 0.5 grey, and each method sets
	/// _activeColorBased to match.
	/// </summary>
	public void Desaturate()
	{
		Color dcolor;
		dcolor.r = 0.1f;
		dcolor.g = 0.1f;
		dcolor.b = 0.1f;
		dcolor.a = 1.0f;
		
		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.SetColor(dcolor);
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.SetColor(dcolor);
		}
		
		_activeColorBased = false;
	}
	
	public void ReturnColor()
	{
		Color dcolor;
		dcolor.r = 0.5f;
		dcolor.g = 0.5f;
		dcolor.b = 0.5f;
		dcolor.a = 1.0f;
		
		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.SetColor(dcolor);
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.SetColor(dcolor);
		}
		
		_activeColorBased = true;
	}
	
	public void Set3DWorld(Vector3 vec)
	{
		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.Set3DWorldPosition(vec.x, vec.y, vec.z);
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.Set3DWorldPosition(vec.x, vec.y, vec.z);
		}
		
		if(_buttonText != null)
		{
			// The label is placed 0.01 further along z than the images.
			vec.z = vec.z + 0.01f;
			_buttonText.GetGameObject().transform.localPosition = vec;
		}
	}
	
	/// <summary>
	/// Returns null when the button has no images.
	/// </summary>
	public Aabb2 GetBoundingBox()
	{
		if(_buttonSprites.Count > 0)
		{
			return _buttonSprites[0].GetBoundingBox();	
		}
		else if(_buttonSprites2D.Count > 0)
		{
			return _buttonSprites2D[0].GetBoundingBox();	
		}

		return null;
	}
	
	public void StopIScale()
	{
		if(iscale != null)
		{
			iscale.WillPlay(false);
			iscale.Reset();
		}
	}
	
	public bool IsDisabled()
	{
		return _disabled;
	}
		
	/// <summary>
	/// Drops references only. _hasCallback and _callbackFunction keep their values.
	/// </summary>
	public void DestroyCallbacks()
	{
		iscale = null;		
		_activeSprite = null;
		_activeSprite2D = null;
		_disabledTexture = null;
		_defaultTexture = null;
		
		_parameters = null;
		_parent = null;
	}

	public Vector2 GetCenter()
	{
		if(_buttonSprites.Count > 0)
		{
			return _buttonSprites[0].GetCenter();
		}
		else if(_buttonSprites2D.Count > 0)
		{
			return _buttonSprites2D[0].GetCenter();
		}
		
		return new Vector2(0,0);

	}
	
	public void DestroySprites()
	{		
		// Callbacks are dropped even when the button has no sprites.
		DestroyCallbacks();
		
		// Buttons with no sprites return here.
		if(_buttonSprites.Count == 0 && _buttonSprites2D.Count == 0)
			return;

		// Read before the sprites are destroyed and the lists cleared. Destroying this GameObject
		// at the end also removes any components and other children it holds.
		GameObject parentObj = _buttonSprites.Count > 0 ? _buttonSprites[0].GetGameObject().transform.parent.gameObject : _buttonSprites2D[0].GetGameObject().transform.parent.gameObject;
	
		iscale = null;		
		_activeSprite = null;
		_disabledTexture = null;
		_defaultTexture = null;
		
		_parameters = null;
		_parent = null;
		
		_currentVisibility = false;	

		foreach(Sprite sprite in _buttonSprites)
		{
			sprite.DestroySprite();
		}
		
		foreach(Sprite2D sprite2D in _buttonSprites2D)
		{
			sprite2D.DestroySprite();
		}
		
		_buttonSprites.Clear();
		_buttonSprites2D.Clear();
		_buttonSpriteRects.Clear();
		
		GameObject.DestroyImmediate(parentObj);
	}
	
	public void MoveTextPosition()
	{
		// Each call moves the label 3 units further along y, so repeated calls add up.
		_buttonText.SetPosition(_buttonText.GetPosition().x, _buttonText.GetPosition().y + 3);
	}
}
