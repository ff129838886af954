/*
 * Runs the credits scene: Start adds a Transition, plays the credits music, pushes this object as
 * a MAINGAME input layer, then builds the list of animation handlers and a back button from an XML
 * layout. Each time an animation reports its end through OnAnimationEnded, another random entry
 * plays, avoiding an immediate repeat when more than one exists. Mouse input is forwarded only to
 * the back button. Its click, or a cheat-only skip key, calls End, which empties the list and
 * starts a transition to the main menu.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class CreditsAnimated : MonoBehaviour, InputHandler
{
	List<CreditsAnimationHandler> _animationList;
	Button _backButton;
	/// <summary>
	/// -1 matches no list index, so the first random pick is never redrawn.
	/// </summary>
	int _previouslyPlayed = -1;

	// Use this for initialization
	void Start()
	{
		Transition t = gameObject.AddComponent <Transition> ( );
		t.Initialize (true);
		
		Singleton.GetInstance ()._soundManagerGameobject.PlayBGM ("audio/music/credits", true);

		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);

		Initialize();
	}

	void Initialize()
	{
		foreach (CreditsText entry in gameObject.GetComponentsInChildren<CreditsText>())
		{
			entry.SetCallBack(this);
		}

		_animationList = new List<CreditsAnimationHandler>();
		// Every handler gets the callback and Initialize, even ones the filter below leaves out of
		// the list.
		foreach (CreditsAnimationHandler handler in gameObject.GetComponentsInChildren<CreditsAnimationHandler>())
		{
			handler.SetCallBack(this);
			handler.Initialize();
			// Outside the end credits only START batch scenes are picked; once LoadNextScene in
			// CutSceneUi has set _isEndCredits, every scene can be picked. alwaysShow scenes never
			// play or report an end, so they are never picked.
			if (!handler.alwaysShow && (Singleton.GetInstance()._isEndCredits || handler.animationBatchType == CreditsAnimationBatchType.START))
			{
				_animationList.Add(handler);
			}
		}


		// Only rectangles whose name contains "backbutton" are used, and each run of three such
		// sprites becomes one button.
		List<XmlNode> rectangleList = XMLParser.ParseXMLByElementName("Images/Credits/credits_hud", "Canvas", "Rectangle");

		int zIndex = ConsVariable.UILayerNumer;
		List<Sprite2D> buttonSpriteList = null;
		GameObject buttonGroup = null;
		
		foreach (XmlNode node in rectangleList){
			XMLNodeDetails details = XMLParser.GetNodeDetails(node);
			if (details._name.Contains("backbutton")){
				if (buttonSpriteList == null){
					buttonSpriteList = new List<Sprite2D>();
					buttonGroup = new GameObject();
					buttonGroup.name = "button " + details._name;
				}
				
				if (buttonSpriteList.Count < 3){
					Sprite2D temp = new Sprite2D();
					temp.InitSprite(details._name, "Images/Credits/" + details._filename);
					temp.SetPosition(details._x, details._y, details._width, details._height, false);
					// zIndex grows by one per sprite, so later sprites in the XML sit one layer
					// higher than earlier ones.
					temp.SetZPosition(zIndex);
					zIndex ++;
					temp.AddBoundingBoxBasedTexture();
					buttonSpriteList.Add(temp);
					temp.GetGameObject().transform.parent = buttonGroup.transform;
					
					if (buttonSpriteList.Count == 3){
						_backButton = new Button(buttonSpriteList, 50);
						_backButton.AddInterPolatedScale(buttonGroup, new Vector2(1,1), new Vector2(1.05f, 1.1f));
						_backButton.SetState(eButtonState.NORMAL);
						_backButton.SetActionUponClick("End", this);
						_backButton.SetText("BACK", buttonGroup, "FontChizz38");
						_backButton.SetSound("cancelbutton");
						// Resetting to null lets a further "backbutton" rectangle start a new
						// group, which would then replace _backButton.
						buttonSpriteList = null;
					}
				}
			}
		}


		// Starts the first animation. Later picks are triggered by handlers through the callback
		// set above.
		OnAnimationEnded();
	}
	
	void OnDisable(){
		Singleton.GetInstance().SinglesReset();
	}
	
	// Update is called once per frame
	void Update()
	{
		// Skipping input while a transition runs means no button reacts while the scene is
		// changing.
		if (Singleton.GetInstance()._transitioning) { return; }

		Singleton.GetInstance()._inputManager.MouseMove( );
		Singleton.GetInstance()._inputManager.MouseDown( );
		Singleton.GetInstance()._inputManager.MouseUp();
		
		if (!ConsVariable.AllowCheats)
		{
			return;
		}
		//controls ( skip )
		if (Input.GetKeyUp(KeyCode.Return) ||
		    Input.GetKeyUp(KeyCode.Escape)||
		    Input.GetKeyUp(KeyCode.Space))
		{
			
			End();
		}
		else if (Input.GetKeyUp(KeyCode.Keypad1))
		{
			// Keypad1 to Keypad4 play list entries 0 to 3 directly, without the random choice.
			_animationList[0].Play();
		}
		else if (Input.GetKeyUp(KeyCode.Keypad2))
		{
			_animationList[1].Play();
		}
		else if (Input.GetKeyUp(KeyCode.Keypad3))
		{			    
			_animationList[2].Play();
		}
		else if (Input.GetKeyUp(KeyCode.Keypad4))
		{
			_animationList[3].Play();
		}
	}

	public void OnAnimationEnded( )
	{
		if (_animationList.Count == 0)
			return;

		int next = Random.Range(0, _animationList.Count);

		// dont allow choosing of the same credit
		// (for debug convenience)
		if (_animationList.Count > 1)
		{
			// For example, with two entries and previous 1, it redraws until it gets 0.
			while (next == _previouslyPlayed)
				next = Random.Range(0, _animationList.Count);
		}

		_previouslyPlayed = next;

		Debug.Log(next);
		_animationList[next].Play();
	}

	public void End( ) {
		// An empty list makes later OnAnimationEnded calls return early, so no new animation
		// starts during the exit transition.
		_animationList.Clear();
		Transition t = gameObject.AddComponent <Transition> ( );
		t.Initialize (false, "mainmenu");
	}

	#region Input Handler Controls

	/// <summary>
	/// These handlers rely on _backButton having been built in Initialize.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		return _backButton.MouseDown( x, y );
	}
	
	public void MouseMove(float x, float y)
	{
		_backButton.MouseMove( x, y );
	}
	
	public bool MouseUp(float x, float y)
	{
		return _backButton.MouseUp( x, y );
	}
	#endregion
}
