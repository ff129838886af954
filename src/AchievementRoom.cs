using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Builds the achievement screen from the layout file: each tile shows its unlocked or locked art,
/// and hovering a tile fades in an info window with title, description and progress.
/// </summary>
internal class AchievementRoom : MonoBehaviour, InputHandler
{
	private GameObject _backgroundGroup;
	
    private int _layerNumber;
	
    private Button _backButton;
	
    /// <summary>
    /// All of these per-achievement maps are keyed by the achievement's item name, which is also
    /// the first underscore-separated part of the tile's filename in the layout file.
    /// </summary>
    private Dictionary<string, AchievementDetails> _achievementItems = new Dictionary<string, AchievementDetails>();
	
    private Dictionary<string, bool> _unlockedAchievements = new Dictionary<string, bool>();
	
    private Dictionary<string, Sprite> _achievementSprites = new Dictionary<string, Sprite>();
	
    private Dictionary<string, Sprite> _hoverAchievementSprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// Sprite under the cursor last frame. When _isGlowHover is true it is a hover overlay that has
    /// to be hidden on leave; otherwise it is the base tile, which stays visible.
    /// </summary>
    private Sprite _hoveredSprite;
    private bool _isGlowHover;
	
    private Dictionary<string, string> _achievementProgressString = new Dictionary<string, string>();
	
    private Dictionary<string, Vector2> _infoWindowPosition = new Dictionary<string, Vector2>(); // storing the extra item's window naming conventions, and their x,y values (NO WIDTH OR HEIGHT! (DO NOT NEED THEM ANYWAYS!))
    private Sprite _infoSprite;
    private Sprite _infoSpriteBox;
    /// <summary>
    /// Seconds for the info window to fade fully in or out.
    /// </summary>
    private const float FADE_TIME = .2f;
    private Text _infoTitle;
    private Vector2 _titleOffset = new Vector2();
    private Text _infoDescription;
    private Vector2 _descriptionOffset = new Vector2();
    private Text _infoProgress;
    private Vector2 _progressOffset = new Vector2();
    private Vector2 _windowPosition = new Vector2();
    private bool _visible;
    private bool _hiding;
    private bool _showing;
    /// <summary>
    /// Seconds elapsed in the current fade; reset to 0 each time a show or hide starts.
    /// </summary>
    private float _polledTime;
	
    // Use this for initialization
    void Start() {
        Transition script = gameObject.AddComponent<Transition> ();
        script.Initialize (true);
        Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/mainmenu", true);
		
		
        // Progression must be reloaded before the loop below reads unlock state and progress
        // strings.
        Singleton.GetInstance()._achievementManager.LoadPlayerProgression(); // need to refresh our data so it is up to date for us to read in
        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);
		
		
        // Init our variables
        _backgroundGroup = new GameObject ();
        _backgroundGroup.name = "ACHIEVEMNETS";
		
        foreach (AchievementDetails details in Singleton.GetInstance()._achievementManager.GetPlayerAchievements().Values) {
            bool unlocked = Singleton.GetInstance()._achievementManager.IsAchievementDone (details.name);
			
            // Add throws on a duplicate key, so two achievements sharing the same item name would
            // stop Start here.
            _achievementItems.Add (details.item, details);
            _unlockedAchievements.Add (details.item, unlocked);
            _achievementProgressString.Add (details.item, Singleton.GetInstance()._achievementManager.GetProgressString (details.name));
        }
        // Create the background, images, and button
        List<XmlNode> createUI = XMLParser.ParseXMLByElementName ("Images/Achievements/achievement_room", "Canvas", "Rectangle");
        // Every created sprite takes the next z value from here, so layout order in the file
        // decides draw order.
        _layerNumber = ConsVariable.UILayerNumer; // our usual starting number
		
        List<Sprite> buttonGroup = null;
        GameObject buttonGO = null;
        foreach (XmlNode node in createUI) {
            XMLNodeDetails det = XMLParser.GetNodeDetails (node);
			
            // First, check if this node is our "window_position" node.  If it is,
            // we want to store it and move onto the next node.....
            // But, first we are flipping our y against 768 because the positions are reversed and start at 0,0 at the bottom left instead of the top left
            if (det._name.Contains("_position")) {
                // Stored without the "_position" suffix so ShowInfo can look it up by item name,
                // e.g. "bomb_position" at y 100 is stored as "bomb" at (x, 668).
                _infoWindowPosition.Add(det._name.Replace("_position", string.Empty), new Vector2(det._x, ConsVariable.SCREEN_HEIGHT - det._y));
                continue;
            }
			
            // Second, check if this node is any of the "background" nodes
            if (CreateBackground (det)) {
                continue;
            }
			
            // Third, check if this node is any of the "info ui" nodes
            if (CreateInfoUI (det)) {
                continue;
            }
			
            // Fourth, check if this node is any of our "button" nodes
            if (det._name.Contains("backbutton")) {
                if(buttonGroup==null)
                {
                    buttonGroup = new List<Sprite>();
                    buttonGO = new GameObject();
                    buttonGO.name = string.Concat("button ",det._name);
                }
				
                if (buttonGroup.Count < 3) {
                    Sprite button = new Sprite ();
                    button.InitSprite (det._name, "Images/Achievements/" + det._filename);
                    button.SetPosition (det._x, det._y, det._width, det._height);
                    button.SetZPosition (_layerNumber);
                    _layerNumber++;
                    button.AddBoundingBoxBasedTexture ();
                    buttonGroup.Add(button);
                    button.GetGameObject().transform.parent=buttonGO.transform;
					
                    if(buttonGroup.Count==3)
                    {
                        // The button is only built once all three sprites exist; if fewer than
                        // three nodes are present, _backButton stays null and the mouse handlers
                        // would throw.
                        _backButton=new Button(buttonGroup,50);
                        _backButton.AddInterPolatedScale(buttonGO,new Vector2(1f,1f),new Vector2(1.05f,1.1f));
                        _backButton.SetState(eButtonState.NORMAL);
                        _backButton.SetActionUponClick("BackbuttonPressed",this);
                        _backButton.SetText("BACK",buttonGO,"FontChizz38");
                        _backButton.SetSound("cancelbutton");
                        buttonGroup=null;
                    }
                }
                
                // Finally, check if this node is one of the achievement slots
            } else {
                CheckSpriteAssignments(det);
            }
        }
    }

    /// <summary>
    /// Returns true only when the node is the background image and has been consumed.
    /// </summary>
    bool CreateBackground(XMLNodeDetails det)
    {
        if (!det._filename.Contains ("achievements_bg")) {
            return false;
        }
        
        Sprite temp = new Sprite();
        temp.InitSprite(det._name, "Images/Achievements/" + det._filename);
        temp.SetPosition(det._x, det._y, det._width, det._height);
        temp.SetZPosition(_layerNumber);
        _layerNumber ++;		
        
        return true;
    }
    
    bool CreateInfoUI(XMLNodeDetails det)
    {
        // let's check if we are generating a window first...
        // these 0, 0's are set by the main bg imageset.
        if (det._name.Contains("window"))
        {
            // Every window node overwrites this, so the last window node in the file becomes the
            // origin the text offsets below are measured from. Window nodes must come before the
            // text nodes for the offsets to be right.
            _windowPosition = new Vector2(det._x, ConsVariable.SCREEN_HEIGHT - det._y);
            if (det._name.Contains("box")) // If it is the box, just spawn it
            {
                _infoSpriteBox = new Sprite();
                _infoSpriteBox.InitSprite(det._name, "Images/Achievements/" + det._filename);
                _infoSpriteBox.SetPosition(det._x, det._y, det._width, det._height);
                _infoSpriteBox.SetZPosition(_layerNumber);
                _infoSpriteBox.AddBoundingBoxBasedTexture();
                _infoSpriteBox.SetVisible(false);
            }
            else
            {
                _infoSprite = new Sprite();
                _infoSprite.InitSprite(det._name, "Images/Achievements/" + det._filename);
                _infoSprite.SetPosition(det._x, det._y, det._width, det._height);
                _infoSprite.SetZPosition(_layerNumber);
                _infoSprite.AddBoundingBoxBasedTexture();
                _infoSprite.SetVisible(false);
            }
            _layerNumber ++;
            return true;
        }
        // now we know it is one of the 3 text windows...
        // calculate the size and position of the textfields nes.
        // figure out the offsets, so we know where we need to spawn the next bit of text (my api freaks out if i spawn two of the same items in the same spot, seems stupid)
        float x = det._x + det._width / 2; // this x and y are both at the center of the node...
        // Converts to bottom-left origin at the node's centre, e.g. y 100 with height 40 gives
        // SCREEN_HEIGHT - 120.
        float y = ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2);
        
        if (det._name.Contains("textfield_title"))
        {
            // The offset relative to the window lets ShowInfo move the text along with the window
            // wherever it is placed.
            _titleOffset = new Vector2(x - _windowPosition.x, y - _windowPosition.y);
            
            _infoTitle = new Text();
            _infoTitle.TextWithOutline("TITLE",gameObject,"FontCopperplate22",TextWrapMode.NONE,100,1f);
            _infoTitle.SetColor(ConsVariable.stonegreen,ConsVariable.darkbrown);
            _infoTitle.SetPosition(x, y, _layerNumber + 1f);
            _infoTitle._width = det._width;
            _infoTitle._height = det._height;
            _infoTitle.SetVisible(false);
            _layerNumber ++;
            return true;
        }
        else if (det._name.Contains("textfield_description"))
        {
            _descriptionOffset = new Vector2(x - _windowPosition.x, y - _windowPosition.y);
            
            _infoDescription = new Text();
            _infoDescription.TextWithOutline("DESCRIPTION",gameObject,"FontChizz22",TextWrapMode.NEWLINE,det._width,1f);
            _infoDescription.SetColor(ConsVariable.darkyellow,ConsVariable.darkbrown);
            _infoDescription.SetPosition(det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2), _layerNumber + 1f);
            _infoDescription._width = det._width;
            _infoDescription._height = det._height;
            _infoDescription.SetVisible(false);
            _layerNumber ++;
            return true;
        }
        else if (det._name.Contains("textfield_number"))
        {
            _progressOffset = new Vector2(x - _windowPosition.x, y - _windowPosition.y);
            
            _infoProgress = new Text();
            _infoProgress.NormalText("0 / 1",gameObject,"FontChizz22", TextWrapMode.NONE, 100);
            _infoProgress.SetColor(ConsVariable.stonegreen);
            _infoProgress.SetPosition(det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2), _layerNumber + 1f);
            _infoProgress._width = det._width;
            _infoProgress._height = det._height;
            _infoProgress.SetVisible(false);
            _layerNumber ++;
            return true;
        }
        
        // if it is none of those return false so we can finish processing this node differently.
        return false; 
    }
    
    /// <summary>
    /// Creates one tile sprite for a node, choosing which art applies from the unlock state: locked
    /// art only for locked achievements, default and hover art only for unlocked ones.
    /// </summary>
    void CheckSpriteAssignments(XMLNodeDetails det)
    {
        // we need to figure out if it's a default or hover sprite, or a locked sprite...
        string[] filenameParts = det._filename.Split('_');
        // A filename without underscores yields the whole name here.
        string achievementName = filenameParts[0];
		
        if (!_achievementItems.ContainsKey (achievementName)) {
			Debug.LogWarning("Achievement Item [" + achievementName + "] does not exist");
            return;
        }
        // if we have a locked item, but the player HAS unlocked it, break out of this function to prevent the locked asset from being spawned on it's tile
        if (det._filename.Contains ("locked") && _unlockedAchievements [achievementName]) {
            return;
        }
		
		// if it is a hover item, but the achievement is locked, we dont need that guy, get outta here
        if (det._name.Contains ("hover") && !_unlockedAchievements [achievementName]) {
            return;
        }
		
		// if we are a default image, but our item is locked, break out of this function
        if (det._name.Contains ("default") && !_unlockedAchievements [achievementName]) {
            return;
        }
		
        Sprite item = new Sprite ();
        item.InitSprite (det._name, "Images/Achievements/" + det._filename);
        item.SetPosition (det._x, det._y, det._width, det._height);
        item.SetZPosition (_layerNumber);
        item.AddBoundingBoxBasedTexture ();
        _layerNumber ++;
		
        if (det._name.Contains ("hover")) {
            item.SetVisible (false);
            _hoverAchievementSprites.Add (achievementName, item);
        } else {
            item.SetVisible (true);
            // Add throws if two non-hover nodes resolve to the same achievement, so each
            // achievement must end up with exactly one visible tile sprite.
            _achievementSprites.Add (achievementName, item);
        }
        
        item.GetGameObject().transform.parent = _backgroundGroup.transform;
    }
	
    void OnDisable(){
        Singleton.GetInstance().SinglesReset();
    }
	
    public void BackbuttonPressed()
    {
        Transition script = gameObject.AddComponent<Transition> ();
        script.Initialize (false, "mainmenu");
    }
	
    public bool MouseDown(float x, float y)
    {
        return _backButton.MouseDown(x,y);
    }
	
    public void MouseMove (float x, float y)
    {
        _backButton.MouseMove(x,y);
        // While the cursor stays on the same tile nothing changes, which keeps the fade from
        // restarting every frame.
        if (_hoveredSprite != null && _hoveredSprite.HitTestWithAlpha (x, y, .1f))
        {
            return;
        }
        foreach (string name in _unlockedAchievements.Keys)
        {
            // Indexing throws if an achievement has no tile sprite in the layout, so every
            // achievement needs one.
            if (_achievementSprites [name].HitTestWithAlpha (x, y, .1f))
            {
                ShowInfo (name, x, y);
                if (_unlockedAchievements [name])
                {
                    _hoverAchievementSprites[name].SetVisible (true);
                    // Only a hover overlay is hidden when switching tiles; base tiles must stay
                    // visible.
                    if (_hoveredSprite != null && _isGlowHover)
                    {
                        _hoveredSprite.SetVisible (false);
                    }
                    _hoveredSprite = _hoverAchievementSprites[name];
                    _isGlowHover = true;
                }
                else
                {
                    if (_hoveredSprite != null && _isGlowHover)
                    {
                        _hoveredSprite.SetVisible (false);
                    }
                    _hoveredSprite = _achievementSprites [name];
                    _isGlowHover = false;
                }
                return;
            }
        }
        if (_hoveredSprite != null)
        {
            if (_isGlowHover)
            {
                _hoveredSprite.SetVisible(false);
            }
            _hoveredSprite = null;
        }
        HideInfo ();
    }
	
    public bool MouseUp (float x, float y)
    {
        return _backButton.MouseUp(x,y);
    }
	
    private void ShowInfo (string itemName, float x, float y)
    {
        _visible = true;
        _infoSprite.SetVisible (true);
        _infoSpriteBox.SetVisible(true);
        _infoTitle.SetVisible (true);
        _infoDescription.SetVisible (true);
        _infoProgress.SetVisible(true);
		
        if (_infoWindowPosition.ContainsKey(itemName))
        {
            x = _infoWindowPosition[itemName].x;
            y = _infoWindowPosition[itemName].y;
        }
        else
        {
            // Without a fixed position, the window is flipped toward the screen centre of a
            // 1024x768 layout so it stays on screen, e.g. x 700 moves left by the window width.
            if (x > 512f)
            {
                x -= _infoSprite.GetBoundingBox().GetSize().x; // move it to the left . . .
            }
            if (y < 384f)
            {
                y += _infoSprite.GetBoundingBox().GetSize().y;
            }
        }
		
        // The sprites take top-left coordinates while the text takes bottom-left, hence 768 - y
        // here only.
        _infoSprite.SetPosition (x, ConsVariable.SCREEN_HEIGHT - y, false, false);
        _infoSpriteBox.SetPosition (x, ConsVariable.SCREEN_HEIGHT - y, false, false);
        _infoTitle.SetPosition (x + _titleOffset.x, y + _titleOffset.y);
        _infoDescription.SetPosition (x + _descriptionOffset.x, y + _descriptionOffset.y);
        _infoProgress.SetPosition (x + _progressOffset.x, y + _progressOffset.y);
        _infoTitle.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable(_achievementItems [itemName].name));
        _infoDescription.SetTextWithResize(Singleton.GetInstance()._stringManager.GetStringFromTable(_achievementItems [itemName].name + "_desc"));
        _infoProgress.SetText (_achievementProgressString [itemName]);
        // Achievements with no progress string show no progress box.
        if (_achievementProgressString [itemName] == string.Empty)
        {
            _infoSpriteBox.SetVisible (false);
        }
        // The text stays hidden during the fade-in and is shown by ShowFinished once the alpha
        // reaches 1.
        _infoTitle.SetVisible (false);
        _infoDescription.SetVisible (false);
        _infoProgress.SetVisible (false);
        _showing = true;
        _hiding = false;
        _polledTime = 0;
        // Zero delta applies alpha 0 at once, so the window starts fully transparent.
        UpdateDescriptionAlpha (0);
    }
	
    private void HideInfo ()
    {
        if (!_visible)
        {
            return;
        }
        _visible = false; // just so we don't call it 30 times afterwards
        _infoTitle.SetVisible (false);
        _infoDescription.SetVisible (false);
        _infoProgress.SetVisible(false);
        _showing = false;
        _hiding = true;
        _polledTime = 0;
        UpdateDescriptionAlpha (0);
    }
	
    private void HideFinished ()
    {
        _infoSprite.SetVisible (false);
        _infoSpriteBox.SetVisible(false);
    }
	
    private void ShowFinished ()
    {
        _infoTitle.SetVisible (true);
        _infoDescription.SetVisible (true);
        _infoProgress.SetVisible(true);
    }
	
    private void SetAlpha (float a)
    {
        _infoSprite.SetAlpha (a);
        _infoSpriteBox.SetAlpha (a);
    }
	
    private void UpdateDescriptionAlpha (float delta)
    {
        if (_hiding)
        {
            _polledTime += delta;
            // Alpha can fall below 0 on the last frame before it finishes; the sprites are then
            // hidden anyway.
            SetAlpha (1 - _polledTime / FADE_TIME);
            if (_polledTime >= FADE_TIME)
            {
                _hiding = false;
                HideFinished ();
            }
        }
        else if (_showing)
        {
            _polledTime += delta;
            SetAlpha (_polledTime / FADE_TIME);
            if (_polledTime >= FADE_TIME)
            {
                // Clamps the overshoot from the last frame's delta.
                SetAlpha (1);
                _showing = false;
                ShowFinished ();
            }
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        // Input and fades are frozen while a scene transition runs.
        if (Singleton.GetInstance()._transitioning) return;
        
        // check mouse input
        Singleton.GetInstance()._inputManager.MouseMove ();
        Singleton.GetInstance()._inputManager.MouseDown ();
        Singleton.GetInstance()._inputManager.MouseUp ();
		
        UpdateDescriptionAlpha (Time.deltaTime);
		
        if (ConsVariable.AllowCheats) {
            if (Input.GetKeyUp (KeyCode.Return)) {
                Vector2 tempPos = _infoSprite.GetPosition(false);
                Debug.Log(tempPos.x + ", "+_infoSprite.GetPosition(false).y);
            } else if (Input.GetKeyUp (KeyCode.S)) {
                _infoSprite.SetPosition (_infoSprite.GetPosition(false).x, _infoSprite.GetPosition(false).y, false, false);
            }
        }
    }
}
