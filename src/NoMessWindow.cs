/*
 * Drives a banner that slides down, shows a header and a cash bonus, adds that bonus to the
 * current level's score with a coin burst, then slides back up. Start builds the banner from a
 * layout XML. Update runs a state machine (0 off screen, 1 entering, 2 holding, 3 exiting) and
 * freezes and hides the banner while a minigame input layer exists. AddToQueue and ShowNoMess fill
 * three parallel queues, which CheckQueue drains one entry at a time in state 0 by calling Show.
 * Start must run before the other members, because they use the group object and the texts it
 * creates.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

using System;
using System.Reflection;

/// <summary>
/// No mess window.
/// </summary>
public class NoMessWindow : MonoBehaviour 
{
	/// <summary>
	/// The _sprites.
	/// </summary>
	private List<Sprite>	_sprites = new List<Sprite>();
	/// <summary>
	/// The _sprites position.
	/// </summary>
	private List<Vector2>	_spritesPos = new List<Vector2>();
	/// <summary>
	/// The _group object.
	/// </summary>
	private GameObject		_groupObject =  null;
	/// <summary>
	/// The _icon sprite.
	/// </summary>
	private Sprite			_iconSprite =  null;

	/// <summary>
	/// The _sprite rects.
	/// </summary>
	Dictionary<string, Rect>	_spriteRects = new Dictionary<string, Rect>();
	/// <summary>
	/// The _title text.
	/// </summary>
	private Text			_titleText;
	/// <summary>
	/// The _score text.
	/// </summary>
	private Text			_scoreText;
	/// <summary>
	/// The _title position.
	/// </summary>
	private Vector2			_titlePos;
	/// <summary>
	/// The _score position.
	/// </summary>
	private Vector2			_scorePos;
	/// <summary>
	/// The _bonus.
	/// </summary>
	private float			_bonus;
	/// <summary>
	/// The _offset.
	/// </summary>
	private float			_offset;
	/// <summary>
	/// The _movetime.
	/// </summary>
	private float			_movetime;
	/// <summary>
	/// The _state. 0 off screen, 1 entering, 2 gaining bonus 3 exiting.
	/// </summary>
	public int				_state;
	/// <summary>
	/// The _callback function.
	/// </summary>
	private string			_callbackFunction;
	/// <summary>
	/// The _parent.
	/// </summary>
	private object			_parent;
	/// <summary>
	/// The _parameters.
	/// </summary>
	private object[]		_parameters;
	/// <summary>
	/// The _has callback.
	/// </summary>
	private bool			_hasCallback;
	/// <summary>
	/// The _layer number.
	/// </summary>
	private float			_layerNumber = ConsVariable.UILayerNumer;

	/// <summary>
	/// The _display queue.
	/// </summary>
	private List<string>	_displayQueue = new List<string>();

	/// <summary>
	/// Parallel queues: index i of each list describes one pending banner, and entries are always
	/// added and removed together so the lists stay aligned.
	/// </summary>
	private List<string>	_queuedSprites = new List<string>();
	private List<string>	_queuedHeaders = new List<string>();
	private List<int>		_queuedValues= new List<int>();

	/// <summary>
	/// _skipCallback is set by CheckQueue so that the exit callback fires only for "nomess"
	/// entries; _shownNoMess limits ShowNoMess to one queued entry; _currentNoMess hides the icon
	/// during that entry; _visible records whether to reshow after a minigame.
	/// </summary>
	private bool	_skipCallback = false;
	private bool	_shownNoMess = false;
	private bool	_currentNoMess = false;
	private bool	_visible = false;
	private bool	_microgameActive = false;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () 
	{
		_groupObject = new GameObject();
		_groupObject.name = "No Mess";
		_shownNoMess = false;
		_layerNumber = ConsVariable.UILayerNumer - 10;
		List<XmlNode> rectList = XMLParser.ParseXMLByElementName("Images/LevelDetails/NoMess/nomess", "Canvas", "Rectangle");
		// Only the first three rectangles (i = 0..2) become texts or sprites; every later
		// rectangle is only stored by name as an icon slot for AddToQueue, so the XML order
		// matters.
		for (int i = 0; i < rectList.Count; i++)
		{
			XmlNode node = rectList[i];
			XMLNodeDetails nodeDetails = XMLParser.GetNodeDetails(node);
			if(i > 2)
			{
				_spriteRects.Add(nodeDetails._name,new Rect(nodeDetails._x,nodeDetails._y,nodeDetails._width,nodeDetails._height));
			}
			else
			{
				if(CreateText(nodeDetails))
					continue;

				Sprite sprite = null;
				string	path = @"Images/LevelDetails/NoMess/";		
				sprite = new Sprite();
				sprite.InitSprite(nodeDetails._name, path + nodeDetails._filename,_groupObject);
				sprite.SetPosition(nodeDetails._x, nodeDetails._y, 
				                   nodeDetails._width, nodeDetails._height);
				sprite.SetZPosition(_layerNumber + 0.1f);
				_sprites.Add(sprite);
				// Base positions are kept index-aligned with _sprites; SetElementsPosition offsets
				// from these rather than from the current positions.
				_spritesPos.Add(sprite.GetBottomPosition(false));
			}
		}

		// An offset of 100 is the hidden position that Show slides in from.
		SetElementsPosition(100.0f);
		_bonus = 0;
		_displayQueue.Clear();
		_queuedSprites.Clear();
		_queuedHeaders.Clear();
		_queuedValues.Clear();

		SetVisible(false);
		_visible = false;
	}

	/// <summary>
	/// Creates the text.
	/// </summary>
	/// <returns><c>true</c>, if text was created, <c>false</c> otherwise.</returns>
	/// <param name='det'>Det.</param>
	private bool CreateText(XMLNodeDetails det)
	{

		// The name must contain "text_", and the part after the first underscore is used as the
		// string-table key.
		if(det._name.Contains("text_") == false)
			return false;
		
		string[] split = det._name.Split(new Char[] {'_'});
		if(split.Length < 2)
			return false;
		
		string text = Singleton.GetInstance()._stringManager.GetStringFromTable(split[1]);

		Text txt = new Text();

		// A "value" node becomes the score text; any other node becomes the title, and its table
		// text is replaced by "messstring".
		if(det._name.Contains("value") == true)
		{
			txt.TextWithOutline( text, _groupObject , "FontChizz30", TextWrapMode.NONE, 100, 1.0f);
			txt.SetColor(Color.white,ConsVariable.darkbrown);
			_scoreText = txt;
		}
		else
		{
			txt.TextWithOutline( text, _groupObject , "FontChizz30", TextWrapMode.RESIZE, det._width, 1.0f);
			txt.SetColor(ConsVariable.darkyellow,ConsVariable.darkbrown);
			_titleText = txt;
			_titleText.SetTextWithResize(Singleton.GetInstance()._stringManager.GetStringFromTable("messstring"));
		
		}
		// The layout y is measured from the top, so the centre is flipped: y = 40 and height = 20
		// give SCREEN_HEIGHT - 50.
		txt.SetPosition(det._x + det._width/2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height/2),_layerNumber);
		
		txt._width = det._width;
		txt._height = det._height;
		_layerNumber +=  0.1f;

		if(det._name.Contains("value") == true)
			_scorePos = txt.GetPosition();
		else
			_titlePos = txt.GetPosition();
		
		return true;
	}

	/// <summary>
	/// Show the specified bonus.
	/// </summary>
	/// <param name='bonus'>Bonus.</param>
	public void Show(int bonus)
	{
		_bonus = bonus;
		// Formats with a dollar sign and thousands separators, so 12345 shows as "$12,345".
		_scoreText.SetText(bonus.ToString("$#,0"));
		_state = 1;
		_offset = 100.0f;
		// Entering lasts 0.3 s, matching _timetoplay in Update.
		_movetime = 0.3f;
		SetElementsPosition(_offset);
		SetVisible( true );
		_visible = true;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () 
	{
		float dt = Time.deltaTime;
		float _timetoplay = 0.3f;
		// While a minigame layer exists, the banner is hidden and the whole update is skipped, so
		// timers and the queue pause; once the layer is gone, it reappears only if it was showing.
		if (_microgameActive) 
		{		
			if(!Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.MINIGAME))
			{
				_microgameActive = false;
				if(_visible){
					SetVisible( true );
				}
			}else{
				return;
			}	
		} 
		else
		{
			if(Singleton.GetInstance()._inputManager.LayerExist(eInputLayers.MINIGAME))
			{
				_microgameActive = true;
				SetVisible( false );
				return;
			}
		}
			

		if(_state == 1)
		{
			_movetime -= dt;
			// The offset shrinks linearly to 0: with 0.15 s left, pos = 0.15 / 0.3 * 100 = 50.
			float pos = (_movetime/_timetoplay) * _offset;
			if(_movetime <= 0)
			{
				_movetime = 0;
				pos = 0;
				_state = 2;
				Singleton.GetInstance().PlaySFX("collectcash", false);
				
				// Launches six coins (0..5) from near the first sprite to (550, 25), each delayed
				// 0.1 s more than the previous one; coin 0 starts at once.
				for(int i = 0; i <= 5;++i)
				{
					Sprite sprite = Singleton.GetInstance()._particleManager.GetMovingSprite("Coin" + i);
					sprite.SetAlpha(1.0f);
					BezierInterpolation bezier = sprite.GetGameObject().GetComponent<BezierInterpolation>();
					
					bezier._points[0] = new Vector2(_spritesPos[0].x + 200, ConsVariable.SCREEN_HEIGHT - _spritesPos[0].y +110.0f);
					Vector2 target = bezier._points[2];
					target.x = 550;
					target.y = 25;
					bezier._points[2] = target;
					bezier._delay = 0.1f * i;
					bezier._delayed = (i == 0)?false:true;
					bezier.Reset();
					bezier._play = true;
					sprite.GetGameObject().SetActiveRecursively(true);
				}
				
				// The bonus is added exactly once, when entry finishes, and is then cleared.
				Singleton.GetInstance()._currentLevel._score += _bonus;
				Singleton.GetInstance()._uiManager.UpdateMoneyText();
				_bonus = 0;
				
			}
			SetElementsPosition(pos);
		}
		else if(_state == 2)
		{
			// Holds the banner in place for 2 seconds before exiting.
			_movetime += dt;
			if(_movetime > 2.0f)
			{
				_state = 3;
				_movetime = 0.0f;
			}
		}
		else if(_state == 3)
		{
			_movetime += dt;
			// Exit reverses entry: the offset grows from 0 to 100 over 0.3 s, after which the
			// banner is hidden and returns to state 0.
			float pos = (_movetime/_timetoplay) * _offset;
			SetElementsPosition(pos);
			
			if(_movetime >= _timetoplay)
			{
				_movetime = 0;
				pos = _offset;
				_state = 0;
				SetVisible( false );
				_visible = false;
				// The callback runs only when CheckQueue left _skipCallback false, which happens
				// only for "nomess" entries.
				if(!_skipCallback)
				{
					InvokeCallback();
					_skipCallback = false;
				}
			}
		}
		else if(_state == 0)
		{
			// The queue is polled only while off screen, so banners never overlap.
			CheckQueue();
		}

		// Keeps the icon hidden while a "nomess" entry is on screen.
		if(_iconSprite != null)
			_iconSprite.SetVisible(_iconSprite.GetVisibility() && !_currentNoMess);
	}

	/// <summary>
	/// Sets the elements position.
	/// </summary>
	/// <param name='offset'>Offset.</param>
	public void SetElementsPosition(float offset)
	{
		// Sprites move by adding the offset to y, while texts subtract it, because text y is
		// stored flipped (see CreateText); both therefore slide the same way.
		for (int i = 0; i < _sprites.Count; i++)
		{
			Sprite sprite = _sprites[i];
			sprite.SetBottomPosition(_spritesPos[i].x, _spritesPos[i].y+ (offset), false, true);
		}

		_titleText.SetPosition(_titlePos.x, _titlePos.y - offset);
		_scoreText.SetPosition(_scorePos.x, _scorePos.y - offset);
	}

	/// <summary>
	/// Sets the callback.
	/// </summary>
	/// <param name='cback'>Cback.</param>
	/// <param name='parent'>Parent.</param>
	/// <param name='param'>Parameter.</param>
	public void SetCallback(string cback, object parent, object[] param = null)
	{
		_callbackFunction = cback;
		_parent = parent;
		_parameters = param;
		_hasCallback = true;
	}
	
	/// <summary>
	/// Invokes the callback.
	/// </summary>
	public void InvokeCallback()
	{
		if(_hasCallback == false)
			return;
		
		// Type.GetMethod(string) finds public methods only; if no method matches, the callback
		// silently does nothing.
		MethodInfo method = _parent.GetType().GetMethod(_callbackFunction);
		if (null != method)
		{
			method.Invoke(_parent, _parameters);
		}
	}

	/// <summary>
	/// Queued but unshown entries do not count; only a banner in states 1 to 3 is active.
	/// </summary>
	public bool IsActive()
	{
		if(_state > 0)
			return true;
		else
			return false;
	}

	public void	AddToQueue(string image,string header,int value)
	{
		// An unknown image name is logged and dropped.
		if(!_spriteRects.ContainsKey(image))
		{
			Debug.LogError("_spriteRects does not contain " + image);
			return;
		}

		Rect rect = (Rect) _spriteRects[image];


		// A single icon sprite is created on first use and appended last to _sprites, so it slides
		// with the banner; later entries reuse it through ChangeTexture in CheckQueue.
		if(_iconSprite == null)
		{
			_iconSprite = new Sprite();
			_iconSprite.InitSprite("nomess icon","Images/LevelDetails/NoMess/" +  image ,_groupObject);
			
			
			
			_iconSprite.SetPosition(rect.x, rect.y, rect.width, rect.height);
			_iconSprite.SetZPosition(_layerNumber + 0.1f);
			_sprites.Add(_iconSprite);
			_spritesPos.Add(_iconSprite.GetBottomPosition(false));
			_iconSprite.SetVisible(false);
		}

		// An image already waiting in the queue is not queued a second time.
		if(!_queuedSprites.Contains(image))
		{
			_queuedSprites.Add(image);
			_queuedHeaders.Add(header);
			_queuedValues.Add(value);
		}
	}

	public void	CheckQueue()
	{
		if(_queuedSprites.Count == 0)
			return;

		// Any name containing "nomess" is treated as the no-mess entry; other names load their
		// texture and rectangle into the shared icon.
		if(!_queuedSprites[0].Contains("nomess"))
		{
			Rect rect = (Rect) _spriteRects[_queuedSprites[0]];

			_iconSprite.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/LevelDetails/NoMess/" +  _queuedSprites[0]));
			_iconSprite.SetPosition(rect.x, rect.y, rect.width, rect.height);
			_iconSprite.SetVisible(false);
			// Updates the icon's base position, which is always the last slot because the icon was
			// appended last.
			_spritesPos[_spritesPos.Count - 1] = _iconSprite.GetBottomPosition(false);
			_iconSprite.SetVisible(true);

			_skipCallback = true;
			_currentNoMess = false;
		}
		else
		{
			if(_iconSprite != null)
				_iconSprite.SetVisible(false);
			_currentNoMess = true;
			_skipCallback = false;
		}

		_titleText.SetTextWithResize(_queuedHeaders[0]);
		Show(_queuedValues[0]);
		// The head is removed only after Show, removing from all three lists so they stay aligned.
		_queuedSprites.RemoveAt(0);
		_queuedHeaders.RemoveAt(0);
		_queuedValues.RemoveAt(0);
	}

	public void	ShowNoMess(int bonus)
	{
		// Only the first call ever queues; _shownNoMess is reset only in Start.
		if(_shownNoMess)
		{
			return;
		}
		_shownNoMess = true;
		_queuedSprites.Add("nomess");
		_queuedHeaders.Add(Singleton.GetInstance()._stringManager.GetStringFromTable("messstring"));
		_queuedValues.Add(bonus);
	}

	/// <summary>
	/// Sets the visible.
	/// </summary>
	/// <param name='val'>Value.</param>
	public void SetVisible(bool val)
	{
		// Toggles the whole group, including the texts and the icon parented to it.
		_groupObject.SetActiveRecursively(val);
	}
}
