/*
 * Builds and runs the level-select map screen. While the input manager has a LOADING layer, Update
 * calls LoadByPercent once per frame, and _loadIdx steps it through stages 0 to 7. Those stages
 * parse the layout XML and create sprites, buttons, texts, animations and ambients, mostly under
 * one "UI" GameObject. Once loading ends, Update passes mouse input through the input manager to
 * MouseMove, MouseDown and MouseUp. These switch between the scrolling two-screen map and a
 * focused view of one city's level stones, tracked by _bigCitiesDisplayed. Progress comes from the
 * player data's per-city list of levelState, and the chosen town and level are written to the
 * Singleton. Intro, walking and fade sequences run through callbacks registered by method name.
 * OnDisable pops the input layer, saves the profile and destroys what was created.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Globalization;

/// <summary>
/// A MonoBehaviour that is also an InputHandler. Stage 0 pushes it onto the MAINGAME input layer,
/// which is how the mouse methods below get called.
/// </summary>
internal class LevelSelect : MonoBehaviour, InputHandler
{
    /// <summary>
    /// Seconds the new-town slot icons keep fading. Update passes the elapsed time itself as the
    /// alpha, so the value reaches 1 after one second, and the fade flag is cleared once it reaches
    /// 2.
    /// </summary>
    private const float LEVEL_ICON_FADETIME = 2f;

    /// <summary>
    /// Root object named "UI" that parents most created sprites, texts and both WindowMovement
    /// components. It is destroyed as a whole at the end of OnDisable.
    /// </summary>
    private GameObject _backgroundGroup;
    /// <summary>
    /// The sprite whose file name contains "black". It is shown only in the focused-city view, and
    /// its z value sets blackLayerNumber.
    /// </summary>
    private Sprite _blackLayer;
    private Sprite _fogLayer;
    /// <summary>
    /// True while one city is focused and its level stones are shown. Only SetFocus writes it, and
    /// the input, arrow and back-button code all branch on it.
    /// </summary>
    private bool _bigCitiesDisplayed;
    /// <summary>
    /// Two decorative animations placed beside the focused city using that town's filmstrip rects;
    /// they are created hidden in stage 6.
    /// </summary>
    private AnimatedSprite _zombie1;
    private AnimatedSprite _zombie2;
    /// <summary>
    /// Created in stage 5. Update shows the play and back buttons again once IsActive reports
    /// false.
    /// </summary>
    private ReplayWindow replayWindow;
    private Button _playButton;
    private Button _backButton;
    private Button _rightArrow;
    private Button _leftArrow;
    /// <summary>
    /// Marker set over one level stone in LevelChoosen. Its hover copy is scaled by an
    /// InterpolatedScale attached to the marker.
    /// </summary>
    private Sprite _slotIndicator;
    private Sprite _slotIndicatorHover;
    private Sprite _townPanel;
    private Text _townName;
    /// <summary>
    /// Second WindowMovement used only for the town-name panel and its text. It uses a 0.3 entry
    /// time and no bounce, and is started leaving so the panel begins off screen.
    /// </summary>
    private WindowMovement _townNameMovement;
    /// <summary>
    /// Glow and hand animations put on the first unplayed stone of the focused city. The hand's end
    /// callback starts DelayedTransition, which loads the level.
    /// </summary>
    private AnimatedSprite _newLevelGlow;
    private AnimatedSprite _newLevelHand;
    /// <summary>
    /// Set by LevelChoosen when the indicator stone has state 0. When true, play and click paths
    /// wait for the hand animation instead of starting the Transition at once.
    /// </summary>
    private bool _showNewLevelAmbients;
    /// <summary>
    /// One-shot "new level" animation over the latest unlocked city. Its callback is
    /// HideNewLevelAnim.
    /// </summary>
    private AnimatedSprite _newLevelAnim;
    /// <summary>
    /// Carriage dot and its path mover for the walk to a newly unlocked town. While
    /// _flCarriage._moving is true, Update does not forward mouse input and both arrow handlers
    /// return early.
    /// </summary>
    private Sprite _walkSprite;
    private QueuedMovement _flCarriage;
    /// <summary>
    /// Fade state for _levelSpriteIcons, started by OnWalkEnd and advanced by Update. The
    /// accumulator holds seconds, which are used directly as the alpha.
    /// </summary>
    private bool _newLevelIconsFading;
    private float _levelIconFadePolledItem;
    /// <summary>
    /// True from ShowLevelSelectIntro until EndIntro. While set, Update runs UpdateIntro instead of
    /// forwarding mouse input.
    /// </summary>
    private bool _introActivated;
    /// <summary>
    /// Set by SetupTownLevels to the last city whose previous city's final level is finished.
    /// CheatLevels sets it to the last city.
    /// </summary>
    private int _highestCity;
    /// <summary>
    /// Main map movement. It holds the scrolling sprites, buttons and ambients; AllowInput gates
    /// every input handler, and MoveLeft or MoveRight switch between the two map halves.
    /// </summary>
    private WindowMovement _movement;
    private InputManager _inputmanager;
    /// <summary>
    /// Loading stage. It starts at the default 0, Update raises it by one after each LoadByPercent
    /// call, and stage 7 sets it to -1, which ends loading.
    /// </summary>
    private int _loadIdx;
    /// <summary>
    /// "anim_" nodes collected in stage 1 and turned into animations in stage 2. They wait a stage
    /// because the falling sprites they attach to must exist first.
    /// </summary>
    private List<XMLNodeDetails> _animList;

    /// <summary>
    /// Numbers read from the Type attribute of ambientsLS.xml. Any other value is ignored by
    /// LoadAmbient.
    /// </summary>
    public enum ambientType
    {
        INTERPOLATION = 1,
        ANIMATION = 2
    }

    /// <summary>
    /// Every Button created, in creation order. The input handlers walk it in that order.
    /// </summary>
    private List<Button> _buttonInUI = new List<Button>();

    /// <summary>
    /// Parallel stone texture lists; each "type_" node adds one entry to all four. LevelChoosen
    /// picks index levelState + 1, or 0 when the previous level has state 0. So there must be at
    /// least as many entries as the highest state value plus two.
    /// </summary>
    private List<Texture2D> _textureTypeStone = new List<Texture2D>();
    private List<Texture2D> _textureTypeStoneHover = new List<Texture2D>();
    private List<Vector2> _textureTypeStoneSize = new List<Vector2>();
    private List<Vector2> _textureTypeStoneHoverSize = new List<Vector2>();
    /// <summary>
    /// Focused-city images, collected eight at a time by ProcessBigCities. LevelChoosen indexes
    /// them by city index.
    /// </summary>
    private List<Sprite> _bigCitiesList = new List<Sprite>();
    /// <summary>
    /// One stone and one hover stone per "icon_leveldefault" rect, built in stage 4. LevelChoosen
    /// and the mouse handlers index them by level number, so every city needs at least as many
    /// rects as it has levels.
    /// </summary>
    private List<Sprite> _levelSelection = new List<Sprite>();
    private List<Sprite> _levelSelectionHover = new List<Sprite>();
    /// <summary>
    /// Built together from "locked" nodes; entry i-1 belongs to city i, since city 0 has none.
    /// </summary>
    private List<Sprite> _padlocks = new List<Sprite>();
    private List<Sprite> _grayedCities = new List<Sprite>();

    /// <summary>
    /// Clickable layouts keyed by their number of positions. Dictionary.Add throws if two layouts
    /// share a count.
    /// </summary>
    private Dictionary<int, List<Vector2>> _layoutLevels = new Dictionary<int, List<Vector2>>();

    /// <summary>
    /// Running z value. Each created element takes the current value and then increases it, usually
    /// by 0.1, so later XML entries get larger z values.
    /// </summary>
    private float _layerNumber = 0.001f;
    /// <summary>
    /// Town index to rects from "filmstrip_" nodes. CreateFingerZombies needs town 0 to have at
    /// least two rects, and ShowFingerZombies uses rects 0 and 1 of any town it finds.
    /// </summary>
    private Dictionary<int, List<Rect>> _townZombieCoords = new Dictionary<int, List<Rect>>();

    /// <summary>
    /// Three-sprite city buttons in XML order; the position in this list is the town index used
    /// with the player data.
    /// </summary>
    private List<Button> _cities = new List<Button>();
    /// <summary>
    /// Index within _buttonInUI of the city button under the mouse, or -1. It is rebuilt on every
    /// MouseMove.
    /// </summary>
    private int indexHoveredCity = -1;
    /// <summary>
    /// Rects that set where each stone goes in stage 4.
    /// </summary>
    private List<Rect> _graveIconRects = new List<Rect>();
    /// <summary>
    /// Slot positions from "slotgoal" nodes. Each is stored relative to _mainlevelslot as it was
    /// when the slot was read.
    /// </summary>
    private List<Rect> _levelslots = new List<Rect>();
    /// <summary>
    /// Starts at the origin, so the first ten slots keep absolute coordinates. When the tenth
    /// arrives, it becomes their bounding box, and later slots are stored relative to its corner.
    /// </summary>
    private Rect _mainlevelslot = new Rect(0, 0, 1, 1);
    private List<AnimatedSprite> _mapAnimSprites = new List<AnimatedSprite>();
    /// <summary>
    /// Map slot icons of the town just being unlocked. They stay hidden until OnWalkEnd shows them
    /// and starts the fade.
    /// </summary>
    private List<Sprite> _levelSpriteIcons = new List<Sprite>();
    /// <summary>
    /// Default 100. CheckSpriteAssignments resets it to the black layer's z, and ambients and city
    /// slot icons are placed just below it.
    /// </summary>
    private float blackLayerNumber = 100;
    /// <summary>
    /// Last value ShowLevelPanel passed to SetLabelText, kept so the label changes only when the
    /// hovered button changes.
    /// </summary>
    private int _hoveredTown = -1;
    private int _slotIndicatorIdx = -1;
    private List<Rect> _buttonRects = new List<Rect>();
    /// <summary>
    /// Town index being unlocked in this visit, or -1. Stages 5 and 6 set it when a returning
    /// player has just finished a town's last level; the intro and cheat keys set it as well.
    /// </summary>
    private int _newlevel = -1;
    /// <summary>
    /// Index into _fallingSpriteList of the city currently dropping during the intro. It is -1
    /// outside the intro.
    /// </summary>
    private int _focusedCity = -1;
    /// <summary>
    /// One falling copy per base "buttonCity" sprite, in XML order. CreateMapAnimSprites ties
    /// left-half ambients to entries 0 to 3 and right-half ones to entries 4 to the end.
    /// </summary>
    private List<FallingSprite> _fallingSpriteList = new List<FallingSprite>();
    private FadeEntranceQueue _fadeEntranceQueue = new FadeEntranceQueue();
    /// <summary>
    /// Keeps Update from handling input until stage 7 has finished.
    /// </summary>
    private bool _needLoad = true;

    /// <summary>
    /// Load the window by certain percentage. Each pass down next few classes are created.
    /// </summary>
    private void LoadByPercent()
    {
        // -1 means loading has already finished, so later calls do nothing.
        if (_loadIdx == -1)
            return;
        // Active/Pushlayer of InputManager
        if (_loadIdx == 0)
        {
            // Stage 0 sets up input and the root objects that every later stage adds to.
            // PROCESS_BELOW_LAYERS lets lower input layers keep receiving events.
            Singleton.GetInstance().CheckCutSceneSave();
            Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);
            _backgroundGroup = new GameObject();
            _backgroundGroup.name = "UI";
            // The WindowMovement's Start is called right away, and the component is then forced
            // into NORMAL state.
            _movement = _backgroundGroup.AddComponent<WindowMovement>();
            _movement.Start();
            _movement._state = windowState.NORMAL;
            // The town-name movement begins leaving, so the name panel starts hidden until a town
            // is hovered or focused.
            _townNameMovement = _backgroundGroup.AddComponent<WindowMovement>();
            _townNameMovement.SetEntryTime(0.3f);
            _townNameMovement._noBounce = true;
            _townNameMovement.StartLeave();
            SetLoadLayerText("Loading map");
        }

        // Creating UI Backgrounds
        if (_loadIdx == 1)
        {
            #region Background UI

            List<Sprite> buttonList = null;
            List<Sprite> bigcities = null;
            GameObject button_grouper = null;
            GameObject buttonCity_grouper = null;
            Button button = null;
            string buttonName = null;
            List<XmlNode> _nodes;
            // Stage 1 reads every Rectangle in levelselect.xml. The tests below run in a fixed
            // order and the first match consumes the node, so a name fitting two prefixes goes to
            // the earlier handler.
            _buttonRects.Clear();

            // Parses XML and gets list of Rectangle elements
            _nodes = XMLParser.ParseXMLByElementName("Images/LevelSelect/levelselect", "Canvas", "Rectangle");
            // z values restart at the UI base layer for the map elements.
            _layerNumber = ConsVariable.UILayerNumer;

            _animList = new List<XMLNodeDetails>();
            // Creates Sprites
            foreach (XmlNode node in _nodes)
            {
                XMLNodeDetails det = XMLParser.GetNodeDetails(node);

                // BUTTONS
                if (det._name.Contains("type_"))
                {
                    // Loads the normal stone texture and its unpadded size. The size lookup uses
                    // the same path with backslashes as separators.
                    string so = "Images/LevelSelect/" + det._filename;
                    string so_aux = so.Replace("/", @"\");
                    _textureTypeStone.Add(Singleton.GetInstance()._textureManager.GetTexture(so));
                    _textureTypeStoneSize.Add(Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2(so_aux));

                    // The hover texture is the same file name with "_hover" appended, and it is
                    // stored at the same index.
                    so = "Images/LevelSelect/" + det._filename + "_hover";
                    so_aux = so.Replace("/", @"\");
                    _textureTypeStoneHover.Add(Singleton.GetInstance()._textureManager.GetTexture(so));
                    _textureTypeStoneHoverSize.Add(Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2(so_aux));
                    continue;
                }

                // ANIMATED SPRITES
                if (det._name.Contains("anim_"))
                {
                    _animList.Add(det);
                    continue;
                }

                // TEXT
                if (CreateText(det)) continue;

                // LEVELSLOT GRAVE
                if (ProcessGraveRect(det)) continue;

                // BUTTONS
                if (CreateButton(det)) continue;

                // FILMSTRIP
                if (GetFilmstripDetails(det)) continue;

                // Whatever no handler above took becomes a plain positioned sprite. It may still
                // be captured as a named layer, given a falling copy, or absorbed into a button or
                // big-city group below.
                Sprite spr = new Sprite();
                spr.InitSprite(det._name, "Images/LevelSelect/" + det._filename, null);
                spr.SetPosition(det._x, det._y, det._width, det._height);
                spr.SetZPosition(_layerNumber);
                _layerNumber += 0.1f;
                CheckSpriteAssignments(det, spr);
                // While a city button group is open, its grouping object is re-parented under the
                // root on each following node.
                if (button_grouper != null)
                    button_grouper.transform.parent = _backgroundGroup.transform;

                // Base city sprites get a separate falling copy for the intro; the sprite itself
                // goes on to the button grouping.
                ProcessFallingSprite(det);

                // ProcessButton takes city sprites three at a time. The Button argument passed
                // here is always null, because ProcessButton builds its own.
                if (ProcessButton(ref buttonList, button, ref button_grouper, ref buttonName, det, spr))
                    continue;

                // Once a "Big" node starts a group, it and the next seven sprites are taken as
                // focused-city images and are not parented under the root here.
                if (ProcessBigCities(ref bigcities, ref buttonCity_grouper, det, spr))
                    continue;

                spr.SetParentTransform(_backgroundGroup);
            }
            #endregion

            SetLoadLayerText("Animated sprites");
        }

        #region Load animated/moving sprites
        if (_loadIdx == 2)
        {
            // Stage 2 needs _fallingSpriteList from stage 1, because every map animation is handed
            // to some of the falling sprites.
            CreateMapAnimSprites(_animList);
            SetLoadLayerText("Loading particle accelerator.");
        }
        if (_loadIdx == 3)
        {
            // Stage 3 needs the arrow buttons that CreateButton made in stage 1; without them this
            // line throws.
            _rightArrow.SetVisible(false);
            _leftArrow.SetVisible(false);
            LevelClickableLayouts();
            SetLoadLayerText("Loading lifter");
        }

        if (_loadIdx == 4)
        {
            // Stage 4 makes one stone and one hover stone per grave rect, all starting with the
            // first stone texture. The hover stone is moved 3 units left and down and set 0.001
            // lower in z. Both stay hidden until LevelChoosen gives them the right texture and
            // position.
            for (int i = 0; i < _graveIconRects.Count; ++i)
            {
                
                Sprite spr = new Sprite();
                spr.InitSprite("Level " + (i + 1), _textureTypeStone[0]);

                spr.SetPosition(_graveIconRects[i].x, _graveIconRects[i].y, false, true);

                Sprite sHover = new Sprite();
                sHover.InitSprite("Levelhover " + (i + 1), _textureTypeStoneHover[0]);

                sHover.SetPosition(_graveIconRects[i].x - 3, _graveIconRects[i].y - 3, false, true);

                spr.SetZPosition(_layerNumber);
                sHover.SetZPosition(_layerNumber - 0.001f);
                _layerNumber += 0.1f;

                _levelSelection.Add(spr);
                _levelSelectionHover.Add(sHover);

                spr.SetVisible(false);
                sHover.SetVisible(false);

                spr.AddBoundingBoxBasedTexture();
            }
            SetLoadLayerText("Loading time machine");
        }

        if(_loadIdx == 5)
        {
            // Stage 5 runs when returning from a level. If the level just played was the town's
            // last, for example level 5 of a 5-level town 2, then _newlevel becomes 3 unless town
            // 2 is the last city. It must be set before SetupCityLevelSprites, which collects that
            // town's icons for the fade-in.
            if (Singleton.GetInstance()._fromInterior)
            {
                List<string> cityNames = Singleton.GetInstance()._playerData.GetLevelNames();
                Dictionary<string, List<levelState>> _cities = Singleton.GetInstance()._playerData.GetLevelDictionary();
                // The local _cities holds the player's level dictionary and hides the button list,
                // so the bound below uses this._cities.
                if (_cities[cityNames[Singleton.GetInstance()._currentTown]].Count == Singleton.GetInstance()._currentLevelInTown) //latestcompleted level completed in city
                {
                    if (Singleton.GetInstance()._currentTown < this._cities.Count - 1) //they are not in the last city
                    {
                        _newlevel = Singleton.GetInstance()._currentTown + 1;
                    }
                }
            }


            // City slot icons go one z unit below the black layer.
            SetupCityLevelSprites(blackLayerNumber - 1);

            // The replay window's layer is the running layer cast to int plus 20.
            replayWindow = new ReplayWindow();
            replayWindow._layerNumber = (int)_layerNumber + 20;
            replayWindow.CreateRePlayLevel(_backgroundGroup);

            SetLoadLayerText("Load took 1239859 hours to complete.");
        }

        if (_loadIdx == 6)
        {
            // Stage 6 makes the zombies and then decides the opening view: an unlock walk, the
            // focused town just played, the last town entered, or the plain map.
            CreateFingerZombies((int)_layerNumber + 1);

            bool arrowsVis = true;
            List<string> cityNames = Singleton.GetInstance()._playerData.GetLevelNames();
            Dictionary<string, List<levelState>> levelDictionary = Singleton.GetInstance()._playerData.GetLevelDictionary();
            //perform transition here since we know where it's going to scroll to.

            if (Singleton.GetInstance()._fromInterior) //means level was just completed
            {
                // Same test as stage 5, but this time _currentTown advances to the new town.
                // _newlevel keeps the same value that stage 5 gave it.
                if (levelDictionary[cityNames[Singleton.GetInstance()._currentTown]].Count == Singleton.GetInstance()._currentLevelInTown) //latestcompleted level completed in city
                {
                    if (Singleton.GetInstance()._currentTown < _cities.Count - 1) //they are not in the last city
                    {

                        Singleton.GetInstance()._currentTown++;
                        _newlevel = Singleton.GetInstance()._currentTown;
                        // Towns from index 4 on lie on the second map screen, so RightPressed
                        // scrolls there before the walk starts.
                        if (Singleton.GetInstance()._currentTown > 3)
                        {
                            Debug.Log("Moving right currentTown is " + Singleton.GetInstance()._currentTown);
                            RightPressed();
                        }
                        else
                        {
                            Debug.Log("Not moving right. CurrentTown is " + Singleton.GetInstance()._currentTown);
                        }


                        // If the new town's first level still has state 0, the carriage walks
                        // there and OnWalkEnd fades the icons in. Otherwise the icons are shown at
                        // once.
                        if ((int)levelDictionary[cityNames[Singleton.GetInstance()._currentTown]][0] == 0)
                        {
                            LoadWalkingAnimation();
                        }
                        else
                        {

                            foreach (Sprite icon in _levelSpriteIcons)
                            {
                                icon.SetVisible(true);
                            }
                        }
                    }
                }
                // If no town was unlocked, the screen reopens the focused view of the town just
                // played, and the return flag is cleared.
                if (_newlevel == -1)
                {
                    _newLevelAnim.SetVisible(false);
                    arrowsVis = false;
                    LevelChoosen(Singleton.GetInstance()._currentTown);
                    Singleton.GetInstance()._fromInterior = false;
                }
            }
            else if (Singleton.GetInstance()._lastTownEntered != -1 && Singleton.GetInstance()._lastTownEntered < _cities.Count)
            {

                LevelChoosen(Singleton.GetInstance()._lastTownEntered);
                Singleton.GetInstance()._lastTownEntered = -1;
                arrowsVis = false;
            }

            // With 8 cities, towns 4 to 7 count as the second half. The map scrolls right and
            // UpdateHorizontalMovement(5) is called on it at once.
            if (Singleton.GetInstance()._currentTown >= _cities.Count / 2)
            {
                RightPressed();
                _movement.UpdateHorizontalMovement(5);
                if(!_bigCitiesDisplayed)
                    _leftArrow.SetVisible(arrowsVis);
            }
            else
            {
                // On the first half, the right arrow appears only if the last city, shown or
                // grayed, is visible.
                if (_bigCitiesDisplayed)
                {
                    HideArrows();
                }
                else
                {
                    if (_cities[_cities.Count - 1].GetVisibility() || _grayedCities[_grayedCities.Count - 1].GetVisibility())
                        {
                            if(!_bigCitiesDisplayed)
                                _rightArrow.SetVisible(true);
                        }
                }
            }

            SetLoadLayerText("Starting time machine...");
        }

        if (_loadIdx == 7)
        {
            // Stage 7 ends loading: ambients are created, input is allowed through _needLoad,
            // _loadIdx becomes -1 so the increment in Update stops, and the menu music starts.
            LoadAmbients();
            Singleton.GetInstance()._cursorManager.SetCursor(CursorType.NORMAL);

            SetLoadLayerText("This very long load never happened.");
            _needLoad = false;
            _loadIdx = -1;
            Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/mainmenu", true);

            // Unlocking town index 4 counts toward the "almost" achievement.
            if (_newlevel == 4)
            {
                Singleton.GetInstance()._achievementManager.IncrementAchievement("almost");
            }

            Singleton.GetInstance()._upgradeManager.CheckAchievementTrigger();

            //horribly hacky thing
            if ( _bigCitiesDisplayed)
            {
                HideArrows();
            }
        }

        #endregion
    }

    void Awake()
    {
        // Caps the frame rate at 60 and caches the input manager that Update queries. It also adds
        // the loading overlay whose text SetLoadLayerText changes.
        Application.targetFrameRate = 60;
        _inputmanager = Singleton.GetInstance()._inputManager;
        this.gameObject.AddComponent<CLoadingLayer>();
    }

    private void SetLoadLayerText(string s)
    {
        // The stage text is shown only when cheats are allowed; otherwise the overlay picks a
        // random line.
        CLoadingLayer component = this.gameObject.GetComponent<CLoadingLayer>();
        if (component != null)
        {
            if (ConsVariable.AllowCheats)
                component.SetText(s);
            else
                component.SetRandomText();
        }
    }

    /// <summary>
    /// town 0 means "use _newlevel", so the walk can't be requested for town 0 directly. The call
    /// does nothing while the intro runs. For towns other than 1, the city button is swapped for
    /// its grayed sprite, and OnWalkEnd swaps it back.
    /// </summary>
    private void LoadWalkingAnimation(int town=0)
    {
	    Debug.Log("LoadWalkingAnimation() _introActivated " + _introActivated);
        if (_introActivated) 
            return;
	
	    if (town == 0) 
            town = _newlevel;
	
        Debug.Log ("Town level " + town);

        if (town != 1)
        {
            _cities[town].SetVisible(false);
            _grayedCities[town - 1].SetVisible(true);
        }

        // The carriage is parented to this GameObject, not to the UI root, and sits one z unit
        // above the running layer.
        _walkSprite = new Sprite();
        _walkSprite.InitSprite("loca_carriage", "Images/LevelSelect/dot");
        _walkSprite.Set3DWorldPosition(0, 0, _layerNumber + 1);
        _walkSprite.SetParentTransform(base.gameObject);

        // Points come from newtown_travelpath.xml. When the path ends, QueuedMovement calls
        // OnWalkEnd by name.
        _flCarriage = new QueuedMovement(_walkSprite, LoadPathXML(town));
        _flCarriage.SetCallBack("OnWalkEnd", this, null);
        _flCarriage.Play();
    }

    private List<QMPath> LoadPathXML(int town)
    {
        // Takes only the first Path whose one-based town_id equals town + 1. Each child gives a
        // point with 0.3 as its second QMPath argument. If no path matches, the list is empty.
        List<XmlNode> parse = XMLParser.ParseXMLByElementName("Images/LevelSelect/newtown_travelpath", "Paths", "Path");
        List<QMPath> qmpList = new List<QMPath>();

        foreach (XmlNode node in parse)
        {
	        int currentTown = int.Parse(node.Attributes.GetNamedItem("town_id").Value);
            if (currentTown != town +1)
                continue;

	        foreach(XmlNode childNode in node.ChildNodes)
	        {
                float x = float.Parse(childNode.Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
                float y = float.Parse(childNode.Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);

                qmpList.Add(new QMPath(new Vector2(x, y), 0.3f));
	        }
		    break;
        }
        return qmpList;
    }

    public void OnWalkEnd()
    {

        Debug.Log("OnWalkEnd()");

        // The arrival shows the new-level animation once, hides the carriage, and starts the icon
        // fade from alpha 0.
        _newLevelAnim.SetVisible(true);
        _newLevelAnim.Play(false, 0.033f, "main");
        _walkSprite.SetVisible(false);

        foreach (Sprite icon in _levelSpriteIcons)
        {
            icon.SetVisible(true);
            icon.SetAlpha(0);
        }
        _newLevelIconsFading = true;
        _levelIconFadePolledItem = 0;

        // Cheat walks keep _newlevel at -1, so no city swap is done for them.
        if (_newlevel == -1)
            return;
        _cities[_newlevel].SetVisible(true);
        _grayedCities[_newlevel - 1].SetVisible(false);
    }

    public void CreateMapAnimSprites(List<XMLNodeDetails> _detList)
    {
        // Map ambients use the UI base layer plus 2, rising by 0.001 each, so they don't share a z
        // value.
        float layer = ConsVariable.UILayerNumer + 2;
        foreach (XMLNodeDetails det in _detList)
        {
            // Names need at least three parts split by '_'. The first two name the asset folder,
            // so "anim_mill_2" would load ambients/anim_mill.
            string[] name_split = det._name.Split('_');
            if (name_split.Length < 3)
                continue;
            string actualName = name_split[0] + "_" + name_split[1];

            AnimatedSprite anim = new AnimatedSprite("mapsprite_" + actualName, "Images/Levelselect/ambients/" + actualName);
            anim.SetZPosition(layer);
            anim.SetPosition(det._x + det._width / 2, det._y, true);
            anim.Play(true, 0.05f, "main");
            layer += 0.001f;
            _mapAnimSprites.Add(anim);

            _movement.AddAnimatedSpriteToWindow(anim);

            // Ambients left of SCREEN_WIDTH attach to falling sprites 0 to 3 (the first map
            // screen). Those further right attach to index 4 up to the last, with a true flag.
            // Fewer than four falling sprites makes the left case index past the list.
            int i = 0;
            int max = 3;
            if (det._x >= ConsVariable.SCREEN_WIDTH)
            {
                i = 4;
                max = _fallingSpriteList.Count - 1;
            }
            for (; i <= max; ++i)
            {
                _fallingSpriteList[i].AddAnimatedEntity(anim, det._x >= ConsVariable.SCREEN_WIDTH);
            }
        }
    }

    /// <summary>
    /// Returns false for names with fewer than three parts, so such nodes drop through to plain
    /// sprite creation. The third part is one-based, so "filmstrip_x_3" files its rect under town
    /// 2, in XML order.
    /// </summary>
    public bool GetFilmstripDetails(XMLNodeDetails det)
    {
        if (!det._name.Contains("filmstrip_"))
            return false;

        Rect zombieCoords = new Rect(det._x, det._y, det._width, det._height);

        string[] name_split = det._name.Split('_');
        if (name_split.Length < 3)
            return false;
        int town = int.Parse(name_split[2]) - 1;

        if (_townZombieCoords.ContainsKey(town))
        {
            _townZombieCoords[town].Add(zombieCoords);
        }
        else
        {
            _townZombieCoords.Add(town, new List<Rect>());
            _townZombieCoords[town].Add(zombieCoords);
        }
        return true;
    }

    public void CreateFingerZombies(int layerNumber)
    {
        // The zombies are first placed at the centers of town 0's rects 1 and 0, and
        // ShowFingerZombies moves them later. Town 0 must have two filmstrip rects, or this
        // throws.
        List<Rect> zombieCoords = _townZombieCoords[0];
        _zombie1 = new AnimatedSprite("zombie1", "Images/Levelselect/zombies/zombie1");
        _zombie1.SetParent(_backgroundGroup);
        _zombie1.SetZPosition(layerNumber);
        _zombie1.SetPosition(zombieCoords[1].x + zombieCoords[1].width / 2, zombieCoords[1].y + zombieCoords[1].height / 2, false);
        _zombie1.Play(true, 0.05f, "main");
        _zombie1.SetVisible(false);

        _zombie2 = new AnimatedSprite("zombie2", "Images/Levelselect/zombies/zombie2");
        _zombie2.SetParent(_backgroundGroup);
        _zombie2.SetZPosition(layerNumber);
        _zombie2.SetPosition(zombieCoords[0].x +zombieCoords[0].width/2, zombieCoords[0].y + zombieCoords[0].height / 2, false);
        _zombie2.Play(true, 0.05f, "main");
        _zombie2.SetVisible(false);

        // Glow and hand are created hidden and unplaced; LevelChoosen puts them on the right
        // stone.
        _newLevelGlow = new AnimatedSprite("anim_rise", "Images/Levelselect/ambients/anim_rise", null);
        _newLevelGlow.SetParent(_backgroundGroup);
        _newLevelGlow.SetVisible(false);
        _newLevelHand = new AnimatedSprite("anim_level", "Images/Levelselect/ambients/anim_level", null);
        _newLevelHand.SetParent(_backgroundGroup);
        _newLevelHand.SetVisible(false);
    }

    private void LoadAmbients()
    {
        List<XmlNode> theNode = XMLParser.ParseXMLByElementName("Images/LevelSelect/ambients/ambientsLS", "Ambients", "Ambient");
        foreach (XmlNode node in theNode)
        {
            // Type is cast straight to ambientType; a number outside 1 and 2 reaches the empty
            // default case.
            ambientType type = (ambientType)int.Parse(node.Attributes.GetNamedItem("Type").Value);
            LoadAmbient(node.Attributes, type);
        }

    }

    private void LoadAmbient(XmlAttributeCollection attrib, ambientType type)
    {
        switch (type)
        {
            case ambientType.INTERPOLATION:
                LoadAmbientInterpolation(attrib);
                break;
            case ambientType.ANIMATION:
                LoadAmbientAnimation(attrib);
                break;
            default:
                break;
        }
    }

    private void LoadAmbientAnimation(XmlAttributeCollection attrib)
    {
        // Numbers are parsed with the invariant culture, so the XML uses '.' as decimal point
        // whatever the system locale. A missing attribute makes GetNamedItem return null, which
        // throws here.
        float posX = float.Parse(attrib.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
        float posY = float.Parse(attrib.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
        float time = float.Parse(attrib.GetNamedItem("time").Value, CultureInfo.InvariantCulture);
        string fileName = attrib.GetNamedItem("filename").Value;

        AnimatedSprite anim = new AnimatedSprite(fileName, "Images/Levelselect/ambients/" + fileName);
        anim.SetParent(_backgroundGroup);
        // Animated ambients sit 0.2 below blackLayerNumber in z and scroll with the map, because
        // they are added to _movement.
        anim.SetZPosition(blackLayerNumber - 0.2f);
        anim.SetPosition(posX, posY, false);
        anim.Play(true, time, "main");

        _movement.AddAnimatedSpriteToWindow(anim);
    }

    private void LoadAmbientInterpolation(XmlAttributeCollection attrib)
    {
        Sprite spr = new Sprite();
        float posX = float.Parse(attrib.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
        float posY = float.Parse(attrib.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
        float toX = float.Parse(attrib.GetNamedItem("toX").Value, CultureInfo.InvariantCulture);
        float toY = float.Parse(attrib.GetNamedItem("toY").Value, CultureInfo.InvariantCulture);
        float time = float.Parse(attrib.GetNamedItem("time").Value, CultureInfo.InvariantCulture);
        string fileName = attrib.GetNamedItem("filename").Value;

        spr.InitSprite("ambient_" + fileName, "Images/LevelSelect/ambients/" + fileName);
        spr.SetPosition(posX, posY, false, true);
        // The sprite moves from (posX, posY) to (toX, toY) over time and loops. Alpha starts at 0,
        // the fade-in window is set to 0–0.1 and the fade-out window to 0.9–1.
        PointInterpolate pi = spr.GetGameObject().AddComponent<PointInterpolate>();

        spr.SetAlpha(0);

        pi.Initialize(new Vector2(posX, posY), new Vector2(toX, toY), time, spr);
        pi._loop = true;
        pi.fadeInAt = 0;
        pi.fadeInAtTill = 0.1f;
        pi.fadeOutAt = 0.9f;
        pi.fadeOutAtTill = 1;
        // Interpolated ambients sit 2 below blackLayerNumber, under the animated ones at 0.2
        // below.
        spr.SetZPosition(blackLayerNumber - 2f);

        if (_movement != null)
            _movement.AddPointInterpolate(pi);
    }

    /// <summary>
    /// Only the first matching branch runs, in the order shown, so a name fitting two tests gets
    /// only the first role.
    /// </summary>
    private void CheckSpriteAssignments(XMLNodeDetails det, Sprite spr)
    {
        if (det._filename.Contains("black"))
        {
            _blackLayer = spr;
            _blackLayer.SetVisible(false);
            // The caller already raised _layerNumber by 0.1 after setting this sprite's z, so
            // subtracting 0.1 gives the black layer's own z.
            blackLayerNumber = _layerNumber - 0.1f;
        }
        else if (det._name.Contains("fog"))
        {
            _fogLayer = spr;
            _fogLayer.SetVisible(false);
        }
        else if (det._name.Contains("panel_townname"))
        {
            _townPanel = spr;
            _townPanel.SetVisible(false);
            _townNameMovement.AddSpriteToWindow(_townPanel);
        }
        else if (det._name.Contains("slotindicator"))
        {
            _slotIndicator = spr;
            spr.SetVisible(false);

            // The hover marker is 3 units bigger on each side than the marker, about one z unit
            // lower. Its scale animation goes to 1.03 by 1.01 over 0.2, and LevelChoosen sets it
            // up again with 1.03 by 1.03.
            _slotIndicatorHover = new Sprite();
            _slotIndicatorHover.InitSprite("indicatorHover", "Images/LevelSelect/level_slot-indicator_hover");
            _slotIndicatorHover.SetZPosition(_layerNumber - 1f - 0.001f);
            Rect r = spr.GetPixelInset();
            _slotIndicatorHover.SetPosition(r.x-3, r.y-3, r.width+6, r.height+6);

            InterpolatedScale sc = _slotIndicator.GetGameObject().AddComponent<InterpolatedScale>();
            sc.Initialize(new Vector2(1, 1), new Vector2(1.03f, 1.01f), 0.2f, _slotIndicatorHover);
            _slotIndicatorHover.SetVisible(false);
        }
        else if (det._name == "panel")
        {
            // Only the node named exactly "panel" leaves an extra 0.1 z gap above it.
            _layerNumber += 0.1f;
        }
        else if (det._name.Contains("map_bg") || det._name.Contains("watermark"))
        {
            _movement.AddSpriteToWindow(spr);
        }
        else if (det._name.Contains("locked"))
        {
            // A locked-city sprite keeps its place in _grayedCities, which lines up with city
            // index minus one. A 64 by 76 padlock is centered on its rect: a node at x 100 with
            // width 200 puts the padlock at 100 + 100 − 32 = 168.
            _grayedCities.Add(spr);
            _movement.AddSpriteToWindow(spr);

            Sprite padlock = new Sprite();
            float w = 64; float h = 76; //already know from actual textures , pass 0 in Initlaizesprites to give it calculated but let in case of lag
            padlock.InitSprite(det._name, "Images/LevelSelect/lock");
            padlock.SetPosition(det._x + det._width / 2 - w / 2, det._y + det._height / 2 - h / 2, w, h);
            padlock.SetZPosition(_layerNumber);
            _movement.AddSpriteToWindow(padlock);
            _padlocks.Add(padlock);

            _layerNumber += 0.1f;
        }
    }

    private void SetupCityLevelSprites(float layer)
    {
        Debug.Log("ACTIVE PLAYER (LEVELSELECT): "+ProfileManager.GetInstance().GetActiveProfile()._playername);

        List<string> cityNames = Singleton.GetInstance()._playerData.GetLevelNames();
        Dictionary<string, List<levelState>> levelDictionary = Singleton.GetInstance()._playerData.GetLevelDictionary();
        int latestLevel = 0;

        // Flag 0 of _levelselectIntro says whether the intro cutscene has played. Until it has,
        // neither real nor grayed cities are shown.
        bool cutscenePlayed = ProfileManager.GetInstance().GetActiveProfile()._levelselectIntro[0]; //make sure cutscene is played before making city visible
        for (int i = 1; i < _cities.Count; ++i)
        {
            // City i is locked while city i − 1 still has any NOT_FINISHED level. latestLevel ends
            // as the last city whose previous city is fully done: with city 0 done and city 1 not,
            // it is 1, city 1 is shown, and city 2 is grayed.
            bool shouldShow = levelDictionary[cityNames[i - 1]].Contains(levelState.NOT_FINISHED);
            latestLevel = shouldShow ? latestLevel : i;
            _cities[i].SetVisible(shouldShow ? false : cutscenePlayed); //bool is false so it's min batching, don't want cities visible for animation in end level transition
            _grayedCities[i - 1].SetVisible(!shouldShow ? false : cutscenePlayed);
            _padlocks[i - 1].SetVisible(false);
        }
        ProfileManager.GetInstance().GetActiveProfile()._currentTown = latestLevel;

        // When the latest unlocked city is on the second half, the arrows follow the Singleton's
        // current town: the left arrow from town 4 on, the right arrow below it.
        if (latestLevel >= 4)
        {
            _leftArrow.SetVisible(Singleton.GetInstance()._currentTown >= 4 ? true : false);
            _rightArrow.SetVisible(Singleton.GetInstance()._currentTown < 4 ? true : false);
        }
            
        // The new-level animation is parented to the root, not to the scrolling movement. So a
        // city center beyond SCREEN_WIDTH is moved back one screen: with a width of 1024, x 1300
        // becomes 276.
        AnimatedSprite newLevelAnim = new AnimatedSprite("anim_new level", "Images/Levelselect/ambients/anim_new level");
        newLevelAnim.SetParent(_backgroundGroup);
        newLevelAnim.SetZPosition(105f);
        newLevelAnim.Play(true, 0.05f, "main");

        Vector2 pos = _cities[latestLevel].GetCenter();
        float actualx = pos.x;
        if (actualx > ConsVariable.SCREEN_WIDTH)
            actualx -= ConsVariable.SCREEN_WIDTH;
        newLevelAnim.SetPosition(actualx, pos.y, true);

        _newLevelAnim = newLevelAnim;
        _newLevelAnim.SetCallBack("HideNewLevelAnim", this, null);

        if (ProfileManager.GetInstance().GetActiveProfile()._currentTown != latestLevel)
        {
            _newLevelAnim.SetVisible(true);
            _newLevelAnim.Play(false, 0.033f, "main");
        }
        else
        {
            _newLevelAnim.SetVisible(false);
        }

        // SetupTownLevels must come before ShowLevelSelectIntro, because the intro hides the icons
        // that SetupTownLevels collects.
        SetupTownLevels(layer);

        if (Singleton.GetInstance()._CheatLevels)
            CheatLevels();

        ShowLevelSelectIntro();
    }

    private void SetupTownLevels(float layer) //helper function for the above function
    {
        List<string> cityNames = Singleton.GetInstance()._playerData.GetLevelNames();
        Dictionary<string, List<levelState>> levelDictionary = Singleton.GetInstance()._playerData.GetLevelDictionary();

        for (int i = 0; i < _cities.Count; ++i)
        {
            int levelsInCity = levelDictionary[cityNames[i]].Count;

            // City i gets slot icons only when the last level of city i − 1 is not NOT_FINISHED.
            // Locked cities are skipped.
            if ( i > 0)
            {
                 if ((int)levelDictionary[cityNames[i - 1]][levelDictionary[cityNames[i - 1]].Count - 1] != (int)levelState.NOT_FINISHED)
                    _highestCity = i;
                else
                    continue;
            }

            // Centers the levels in the slot row. With 10 slots and 5 levels, 5 − 2 = 3, then
            // minus 1 gives 2. With 12 levels the start is clamped to 0. startPos + levels must
            // not pass the number of slots.
            int _startPos = _levelslots.Count / 2 - levelsInCity / 2;
            const int byHowMuch = 4;
            if (_startPos < 0) //sucks but don't know a better way
                _startPos = 0;
            else if (_startPos > 0)
                _startPos -= 1;

            Vector2 pPos = _cities[i].GetBottomPosition();

            // Cities with under 7 levels move their icons right by 10 + 3 per level and down by 10
            // + 1 per level. Towns 4 to 7 then get their own shifts.
            if (levelsInCity < 7)
            {
                pPos.x += 10 + levelsInCity * 3;
                pPos.y -= 10 + levelsInCity;
            }
            else
            {
                pPos.x += 6;
            }

            if (i == 4)
            {
                pPos.x -= 30;
            }
            else if (i == 5)
            {
                pPos.x +=32;
            }
            else if (i == 6)
            {
                pPos.x -= 5;
            }
            else if (i == 7) 
            {
                pPos.x -= 15;
                pPos.y -= 15;
            }


            for (int j = 0; j < levelsInCity; ++j)
            {
                int offset = _startPos + j;
                Sprite spr = new Sprite();
                string imgName = "Images/LevelSelect/map_slot-";

                if ((int)levelDictionary[cityNames[i]][j] == 0)
                    imgName += "locked";
                else if (levelDictionary[cityNames[i]][j] == levelState.FINISHED)
                    imgName += "goal";
                else if (levelDictionary[cityNames[i]][j] == levelState.EXPERT)
                    imgName += "expert";
                else if (levelDictionary[cityNames[i]][j] == levelState.PERFECT)
                    imgName += "perfect";

                spr.InitSprite("levelinfo_" + _cities[i]._buttonname, imgName);
                // Each icon goes at city bottom + slot offset, moved left by 4 × (10 − i) and down
                // by 50. For city 2 the left shift is 32.
                spr.SetPosition(pPos.x + _levelslots[offset].x - byHowMuch*(10-i), pPos.y + _levelslots[offset].y - 50f, false, true);
                spr.SetZPosition(layer);
                spr.GetGameObject().transform.parent = _backgroundGroup.transform;

                // Icons of the town after _currentTown are kept hidden for the fade. In stage 5,
                // _currentTown has not advanced yet, so this is the town in _newlevel.
                if ( _newlevel != -1 && i == Singleton.GetInstance()._currentTown+1 && Singleton.GetInstance()._currentTown >= 0)
                {
                    _levelSpriteIcons.Add(spr);
                    spr.SetVisible(false);
                }
                _movement.AddSpriteToWindow(spr);

            }
        }
    }

    public bool ProcessGraveRect(XMLNodeDetails det)
    {
        // Grave rects are taken first; any other node goes on to the slot check.
        if (det._name.Contains("icon_leveldefault"))
        {
            Rect _graveRect = new Rect(det._x, det._y, det._width, det._height);
            _graveIconRects.Add(_graveRect);
            return true;
        }
        return ProcessLevelSlot(det);
    }

    public bool ProcessLevelSlot(XMLNodeDetails det)
    {
        if (det._name.Contains("slotgoal"))
        {
            Rect _levelslot = new Rect(det._x - _mainlevelslot.x, det._y - _mainlevelslot.y, det._width, det._height);
            _levelslots.Add(_levelslot);

            // When the tenth slot arrives, the box runs from slot 0's x and slot 9's y to slot 9's
            // right edge and slot 4's bottom edge. Slots read after it are stored relative to that
            // corner.
            if (_levelslots.Count == 10)
                _mainlevelslot = new Rect(_levelslots[0].x, _levelslots[9].y,
                                          _levelslots[9].x + _levelslots[9].width - _levelslots[0].x,
                                          _levelslots[4].y + _levelslots[4].height - _levelslots[9].y);

            return true;
        }
        return false;
    }

    private void LevelClickableLayouts()
    {
        List<XmlNode> parse = XMLParser.ParseXMLByElementName("Images/LevelSelect/layouts", "Layouts", "Layout");
        foreach (XmlNode node in parse)
        {
            // Only child elements named "position" are read, each as an invariant-culture x and y.
            List<Vector2> order_tile = new List<Vector2>();
            foreach (XmlNode layout in node)
            {
                if (layout.Name != "position")
                    continue;
                XmlAttributeCollection attribs = layout.Attributes;
                Vector2 item;
                item.x = float.Parse(attribs.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
                item.y = float.Parse(attribs.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
                order_tile.Add(item);
            }
            _layoutLevels.Add(order_tile.Count, order_tile);
        }
    }

    private bool ProcessBigCities(ref List<Sprite> bigcities, ref GameObject _grouper, XMLNodeDetails det, Sprite spr)
    {
        bool retVal = false;
        // A "Big" node opens a new group only if none is open. After that, every sprite takes the
        // next place until eight are held, whatever its name, and then the group closes.
        if (det._name.Contains("Big") && bigcities == null)
        {
            bigcities = new List<Sprite>();
            _grouper = new GameObject();

            _grouper.name = "Big " + det._name;
        }

        if (bigcities != null && bigcities.Count < 8 )
        {
            // Big-city images start hidden under their own group object. LevelChoosen shows one,
            // and BackbuttonPressed hides them all.
            spr.SetVisible(false);
            spr.GetGameObject().transform.parent = _grouper.transform;
            _bigCitiesList.Add(spr);
            bigcities.Add(spr);
            retVal = true;

            if (bigcities != null && bigcities.Count == 8)
            {
                bigcities = null;
                _grouper = null;
            }
        }
        return retVal;
    }

    private void ProcessFallingSprite(XMLNodeDetails det)
    {
        // Only base city sprites get a falling copy; hover and click frames do not. x past the
        // first screen is moved back by SCREEN_WIDTH, and the copy sits 4 z units above the
        // running layer.
        if (!det._name.Contains("buttonCity") || det._name.Contains("hover")
            || det._name.Contains("click"))
        {
            return;
        }
        Sprite spr = new Sprite();
        spr.InitSprite(det._name, "Images/LevelSelect/" + det._filename);
        if (det._x >= ConsVariable.SCREEN_WIDTH)
            spr.SetPosition(det._x - ConsVariable.SCREEN_WIDTH, det._y, det._width, det._height);
        else
            spr.SetPosition(det._x, det._y, det._width, det._height);
        spr.SetZPosition(_layerNumber + 4);
        FallingSprite fs = new FallingSprite(spr);
        // The falling copy calls OnFallEnd when it lands and ShowGrayedCity partway through its
        // fall.
        fs.SetEndCallBack("OnFallEnd",this, null);
        fs.SetMidCallBack("ShowGrayedCity", this, null);
        _fallingSpriteList.Add(fs);
    }

    private bool ProcessButton(ref List<Sprite> buttonList, Button button, ref GameObject buttonGroup, ref string buttonName, XMLNodeDetails det, Sprite spr)
    {
        bool retVal = false;
        if (!det._name.Contains("buttonCity"))
            return retVal;

        // The first city sprite opens a group and gives the button its name. A new _buttonRects
        // list is made for each group and handed to the button, so earlier buttons keep their own
        // rects.
        if (det._name.Contains("button") && buttonList == null)
        {
            buttonList = new List<Sprite>();
            buttonName = det._name;
            buttonGroup = new GameObject();

            buttonGroup.name = "button " + det._name;

            _buttonRects = new List<Rect>();
        }

        int iSwitch = 3; //doing this if more types added
        if (buttonList != null && buttonList.Count < iSwitch)
        {
            spr.AddBoundingBoxBasedTexture();
            _buttonRects.Add(new Rect(det._x, det._y, det._width, det._height));

            buttonList.Add(spr);
            spr.GetGameObject().transform.parent = buttonGroup.transform;
            retVal = true;

            // The third sprite completes the button. City buttons grow to 1.05 on both axes when
            // scaled, and each is added to _cities at the next town index.
            if (buttonList != null && buttonList.Count == iSwitch)
            {

                button = new Button(buttonList, 50);
                button._buttonname = buttonGroup.name;
                button._buttonSpriteRects = _buttonRects;

                Vector2 imgpushAmount = new Vector2(1, 1.05f);
                bool isCityButton = false;
                if (button._buttonname.Contains("City"))
                {
                    imgpushAmount.x = 1.05f;
                    imgpushAmount.y = 1.05f;
                    _cities.Add(button);
                    isCityButton = true;
                }
                else
                {
                    string[] name_spl = det._name.Split('_');
                    string name = "textname";
                    if (name_spl.Length > 1)
                        name = name_spl[1];

                    button.SetText(name, buttonGroup, "FontChizz38");
                }

                // From the fifth city on, the button is moved back one screen before its scale
                // component is added, then returned to its position.
                if (isCityButton && _cities.Count > 4)
                {
                    Vector2 origPos = button.GetPosition();
                    button.MoveSetPosition(origPos.x - ConsVariable.SCREEN_WIDTH, origPos.y, true);
                    button.AddInterPolatedScale(buttonGroup, new Vector2(1, 1), imgpushAmount);
                    button.MoveSetPosition(origPos.x, origPos.y, true);
                }
                else
                {
                    button.AddInterPolatedScale(buttonGroup, new Vector2(1, 1), imgpushAmount);
                }

                // The callback is chosen from the first sprite's node name, whose last character
                // is the one-based town number.
                SetCallBackForButton(button, buttonName);
                _buttonInUI.Add(button);
                buttonList = null;
                buttonGroup = null;

                _movement.AddButtonToWindow(button);
            }
        }
        return retVal;
    }

    /// <summary>
    /// Clicking a city calls this with the zero-based town index. It lays out that town's stones in
    /// an arch, marks the next level and plays the fade-in sequence. It does nothing if a town is
    /// already focused.
    /// </summary>
    public void LevelChoosen(int ix) //callback from me
    {
        Debug.Log("Level Chosen " + ix);
        if (_bigCitiesDisplayed)
            return;

        _fadeEntranceQueue.Clear(); //whatever was being played, lets not bother with it now

        if (ix >= 4)
        {
            RightPressed();
        }
        else
        {
            LeftPressed();
        }

        // Choosing the last big-city image counts toward the "wanderer" achievement.
        if (_bigCitiesList.Count - 1 == ix)
        {
            Singleton.GetInstance()._achievementManager.IncrementAchievement("wanderer");
        }

        ShowFingerZombies(ix);
        SetFocus(true);
        SetLabelText(-100);

        string cityName = Singleton.GetInstance()._playerData.GetLevelNames()[ix];
        List<levelState> levelList = Singleton.GetInstance()._playerData.GetLevelDictionary()[cityName];

        bool transition = false;
        float movement = 90;
        float thirdPolAmount = 10;
        float yVal = 600;
        bool evenLevelCount = false;

        if (levelList.Count % 2 == 0)
            evenLevelCount = true;

        // Integer division comes before the float conversion, so 5 levels give 2, not 2.5.
        float halfLevels = levelList.Count / 2;
        float xVal = 0;
        float yDec = 0;
        for (int i = 0; i < levelList.Count; ++i)
        {
            // Stones are 90 apart around the screen center, and y drops with the square of the
            // distance from the middle. For 5 levels: i = 0 gives x = center − 180 and y = 600 − 4
            // × 0.5 × 8 = 584. i = 2 gives y = 600. i = 3 gives x = center + 87.5 and y = 595.5.
            xVal = ConsVariable.SCREEN_WIDTH/2 - movement * (halfLevels - i);
            yDec = Mathf.Abs(halfLevels - i);
            // An even count moves every stone 45 right and measures right-side stones from one
            // more place out. With 4 levels, stone 0 is 2 places out at center − 135, and stone 3
            // is also 2 places out at center + 135 − 10.
            if (evenLevelCount)
            {
                xVal += movement / 2;
                if (i > halfLevels)
                    yDec = Mathf.Abs((halfLevels - i-1));
            }
            if (yDec > 0 && i > halfLevels)
                xVal -= (5 * yDec * yDec)/2;

            yVal = 600 - yDec * yDec * 0.5f * (thirdPolAmount - yDec);

            Sprite spr = _levelSelection[i];
            Sprite sprH = _levelSelectionHover[i];

            // The texture index is the state plus one. A stone whose previous level has state 0
            // uses texture 0 instead.
            int iSwitch = (int)levelList[i] + 1;
            if (i > 0) if ((int)levelList[i - 1] == 0) iSwitch = 0;

            spr.ChangeTexture(_textureTypeStone[iSwitch], _textureTypeStoneSize[iSwitch].x, _textureTypeStoneSize[iSwitch].y);
            sprH.ChangeTexture(_textureTypeStoneHover[iSwitch], _textureTypeStoneHoverSize[iSwitch].x, _textureTypeStoneHoverSize[iSwitch].y);

            spr.SetBottomPosition(xVal, yVal, true, true);
            Vector2 pos = spr.GetPosition(true);
            sprH.SetPosition(pos.x,pos.y, true, true);


            // The indicator goes on the first stone with state 0, or on the last stone if none has
            // it. The transition flag keeps later matches from moving it.
            if (levelList[i] == 0 || i == levelList.Count - 1)
            {
                if (!transition)
                {
                    transition = true;

                    _slotIndicator.SetPosition(pos.x - 15, pos.y - 50, true, true);
                    _slotIndicatorHover.SetPosition(pos.x - 15, pos.y - 50, true, true);
                    _slotIndicatorIdx = i;

                    // The indicator and its hover take the stone's local z with its sign flipped,
                    // plus a small offset.
                    float imgZvalue = spr.GetGameObject().transform.localPosition.z;

                    _slotIndicator.SetZPosition((imgZvalue + 0.001f) * -1);
                    _slotIndicatorHover.SetZPosition((imgZvalue + 0.0011f) * -1);

                    InterpolatedScale indicatorScale = _slotIndicator.GetGameObject().GetComponent<InterpolatedScale>();
                    indicatorScale.Initialize(new Vector2(1, 1), new Vector2(1.03f, 1.03f), 0.2f, _slotIndicatorHover);

                    // Only an unplayed marked stone gets the glow and hand, and its flag makes
                    // PlayButtonPressed and MouseDown wait for the hand animation.
                    if ((int)levelList[i] == 0)
                    {
                        _newLevelGlow.SetPosition(pos.x, pos.y, true);
                        _newLevelGlow.SetZPosition((imgZvalue + 0.001f) * -1);
                        _newLevelHand.SetPosition(pos.x, pos.y, true);
                        _newLevelHand.SetZPosition((imgZvalue - 0.001f) * -1);
                        _showNewLevelAmbients = true;
                    }
                    else
                    {
                        _showNewLevelAmbients = false;
                    }
                }
            }
            spr.SetVisible(true);
            sprH.SetVisible(false);
        }

        // 3D Positions the level city
        _bigCitiesList[ix].SetVisible(true);
        // From here on _currentTown is the focused town, which MouseDown, MouseMove and
        // PlayButtonPressed all read.
        Singleton.GetInstance()._currentTown = ix;

        // Entrance order: city image, each stone, the indicator, then both zombies. The glow
        // callback is registered only when the new-level ambients apply.
        _fadeEntranceQueue.AddTownImage(_bigCitiesList[ix]);
        for (int i = 0; i < levelList.Count; ++i)
            _fadeEntranceQueue.AddLevelButton(_levelSelection[i]);
        _fadeEntranceQueue.AddLevelButton(_slotIndicator);
        _fadeEntranceQueue.AddFingerPuppets(_zombie1);
        _fadeEntranceQueue.AddFingerPuppets(_zombie2);

        if (_showNewLevelAmbients) _fadeEntranceQueue.SetCallBack("FadeEntranceEnd", this, null);
        else _fadeEntranceQueue.RemoveCallBack();

        _slotIndicatorHover.SetVisible(false);
        _fadeEntranceQueue.Play();
    }

    /// <summary>
    /// Callback from FadeEntraceQueue.
    /// </summary>
    public void FadeEntranceEnd()
    {
        // Runs only when LevelChoosen registered it, meaning the marked stone is unplayed.
        _newLevelGlow.SetVisible(true);
        _newLevelGlow.Play(true, 0.035f, "main");
    }

    #region Button Callbacks
    public void PlayButtonPressed()
    {
        Singleton.GetInstance()._isReplay = false;
        // Remembers the town so stage 6 reopens it after the level.
        Singleton.GetInstance()._lastTownEntered = Singleton.GetInstance()._currentTown;
        List<string> cityNames = Singleton.GetInstance()._playerData.GetLevelNames();
        Dictionary<string, List<levelState>> levelDictionary = Singleton.GetInstance()._playerData.GetLevelDictionary();
        if (_bigCitiesDisplayed)
        {
            // In the focused view, the first NOT_FINISHED level is played, as a one-based number.
            // If none is unfinished, the last level is taken: states FINISHED, NOT_FINISHED,
            // NOT_FINISHED give 2.
            int currentCity = Singleton.GetInstance()._currentTown;
            // Singleton.GetInstance()._currentLevelInTown is the level they are playing first
            for (int i = 0; i < levelDictionary[cityNames[currentCity]].Count; ++i)
            {
                if ((int)levelDictionary[cityNames[currentCity]][i] == (int)levelState.NOT_FINISHED
                    || (i + 1) == levelDictionary[cityNames[currentCity]].Count)
                {
                    Singleton.GetInstance()._currentLevelInTown = i + 1;//completed All levels
                    Debug.Log("Singleton.GetInstance()._currentLevelInTown = " + Singleton.GetInstance()._currentLevelInTown);

                    break;
                }
            }

            // Town 0 level 1 plays TutorialCinematics until the profile lists it as completed, and
            // Interior after that. Music stops only before the cutscene.
            if (Singleton.GetInstance()._currentLevelInTown == 1 && Singleton.GetInstance()._currentTown == 0) // city1Level1
            {
                bool hasPlayedCutscene = ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Contains("TutorialCinematics");
                string levelToLoad = hasPlayedCutscene ? "Interior" : "TutorialCinematics";
                Singleton.GetInstance()._cutsceneXML = "TutorialCinematics";
                if (!hasPlayedCutscene)
                    Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
                Debug.Log("PlayButtonPressed() - " + Singleton.GetInstance()._currentLevelInTown);
                if (_showNewLevelAmbients)
                {
                    _newLevelHand.SetVisible(true);
                    _newLevelHand.Play(false, 0.015f, "main");
                    _newLevelHand.RemoveCallBack();
                    _newLevelHand.SetCallBack("DelayedTransition", this, new object[] { levelToLoad });
                }
                else
                {
                    Transition tr = this.gameObject.AddComponent<Transition>();
                    tr.Initialize(false, levelToLoad);
                }
            }
            else if ((int)levelDictionary[cityNames[currentCity]][Singleton.GetInstance()._currentLevelInTown - 1] != (int)levelState.NOT_FINISHED)
            {
                ShowReplay(Singleton.GetInstance()._currentLevelInTown - 1);
                //play replay animation
            }
            else
            {
                string levelToLoad = GetCinematic();
                if (levelToLoad != "Upgrade")
                    Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
                Debug.Log("PlayButtonPressed() 2 - " + Singleton.GetInstance()._currentLevelInTown);
                if (_showNewLevelAmbients)
                {
                    _newLevelHand.SetVisible(true);
                    _newLevelHand.Play(false, 0.015f, "main");
                    _newLevelHand.RemoveCallBack();
                    _newLevelHand.SetCallBack("DelayedTransition", this, new object[] { levelToLoad });
                }
                else
                {
                    Transition tr = this.gameObject.AddComponent<Transition>();
                    tr.Initialize(false, levelToLoad);
                }
            }
        }
        else
        {
            // From the map view, the first town with a NOT_FINISHED level is focused. If none is
            // left, town 7 is focused and its label is set.
            bool transition = false;
            for (int i = 0; i < _cities.Count; ++i)
            {
                bool breakNextLoop = false;
                for (int j = 0; j < levelDictionary[cityNames[i]].Count; ++j)
                {
                    if ((int)levelDictionary[cityNames[i]][j] == (int)levelState.NOT_FINISHED)
                    {
                        //At this point, the first level we come to that is not completed is the level you want to go to
                        //But what if this city is still locked?
                        //transition = true; so we transition to next city with last level.
                        transition = true;
                        LevelChoosen(i);
                        breakNextLoop = true;
                        break;
                    }
                }
                if (breakNextLoop)
                    break;
            }
            if (!transition)
            {
                LevelChoosen(7); //select last city
                SetLabelText(7);
            }
        }
    }

    public string GetCinematic()
    {
        // From town index 1 on, the next screen is the town's intro cutscene, named "T" +
        // one-based town + "introCinematics" (town 2 gives "T3introCinematics"), until the profile
        // lists it as completed. After that it is Upgrade.
        string levelToLoad = "Upgrade";
        bool hasPlayedCutscene = false;
        if (Singleton.GetInstance()._currentTown >= 1)
        {
            string cutsceneName = "T" + (Singleton.GetInstance()._currentTown + 1).ToString() + "introCinematics";
            hasPlayedCutscene = ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Contains(cutsceneName);
            levelToLoad = hasPlayedCutscene ? "Upgrade" : cutsceneName;
        }
        // _cutsceneXML is written whenever the cutscene has not played; for town 0 that writes
        // "Upgrade".
        if (!hasPlayedCutscene)
            Singleton.GetInstance()._cutsceneXML = levelToLoad;

        return levelToLoad;
    }

    public void BackbuttonPressed()
    {
        // From the map view, Back leaves for the main menu and clears the remembered town. From
        // the focused view it only returns to the map.
        if (!_bigCitiesDisplayed)//main city
        {
            Singleton.GetInstance()._lastTownEntered = -1;
            Transition transition = this.gameObject.AddComponent<Transition>();
            transition.Initialize(false, "mainmenu");

            return;
        }
        // Stops any entrance still running before hiding stones, city images and new-level
        // effects.
        _fadeEntranceQueue.Stop();
        SetFocus(false);
        _hoveredTown = -1;

        for (int i = 0; i < _levelSelection.Count; ++i)
        {
            Sprite tmp = _levelSelection[i];
            tmp.SetVisible(false);
        }

        foreach (Sprite cityz in _bigCitiesList)
        {
            cityz.SetVisible(false);
        }

        _newLevelGlow.SetVisible(false);
        _newLevelHand.SetVisible(false);
    }
    #endregion

    public void SetFocus(bool val)
    {
        _bigCitiesDisplayed = val;
        _blackLayer.SetVisible(val);
        _fogLayer.SetVisible(val);
        _slotIndicator.SetVisible(val);
        _slotIndicatorHover.SetVisible(false);
        // Arrows are shown only on the map. On leaving focus they are set again by half: the left
        // arrow from town 4 on, the right arrow below it.
        _leftArrow.SetVisible(!val);
        _rightArrow.SetVisible(!val);

        if (!val)
        {
            _leftArrow.SetVisible(Singleton.GetInstance()._currentTown >= 4 ? true : false);
            _rightArrow.SetVisible(Singleton.GetInstance()._currentTown < 4 ? true : false);
            HideZombies();
            _townNameMovement.StartLeave();
        }
        else
        {
            _townNameMovement.StartEntry();
            _townPanel.SetVisible(true);
        }
    }

    public void SetCallBackForButton(Button button, string name)
    {
        object[] obj = new object[1];
        // The name checks are not exclusive, so a name matching several tests gets each action in
        // turn, and the last one set stays.
        if (name.Contains("PLAY"))
        {
            button.SetActionUponClick("PlayButtonPressed", this);
            _playButton = button;
        }

        if (name.Contains("buttonCity") && !name.Contains("hover") && !name.Contains("click"))
        {
            // Turns the last character into a zero-based town, so "…City3" gives 2. Only one digit
            // is read, and a name not ending in a digit throws.
            obj[0] = int.Parse(name[name.Length - 1].ToString()) - 1;
            button.SetActionUponClick("LevelChoosen", this, obj);
        }

        if (name.Contains("BACK"))
        {
            _backButton = button;
            button.SetActionUponClick("BackbuttonPressed", this);
            _backButton.SetSound("cancelbutton");
        }

        if (name.Contains("buttonarrow_right"))
        {
            button.SetActionUponClick("RightPressed", this);
        }

        if (name.Contains("buttonarrow_left"))
        {
            button.SetActionUponClick("LeftPressed", this);
        }
    }

    private bool CreateText(XMLNodeDetails det)
    {
        if (!det._name.Contains("text_"))
            return false;

        string[] split = det._name.Split('_');
        if (split.Length < 2)
            return false;

        Text txt = new Text();

        string theText = Singleton.GetInstance()._stringManager.GetStringFromTable("profile");
        // The text is centered on the node rect, and y is flipped to count from the screen bottom.
        // With a SCREEN_HEIGHT of 768, a node at y 100 with height 40 lands at y 648.
        int _x = det._x + det._width / 2;
        int _y = ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2);

        // Town-name nodes use the second name part as the string-table key. The cash text shows
        // the profile's money formatted as "$#,0", so 12345 becomes "$12,345", and it is placed
        // from the left edge.
        if (det._name.Contains("townname"))
        {
            theText = Singleton.GetInstance()._stringManager.GetStringFromTable(split[1]);
            txt.TextWithOutline(theText, _backgroundGroup, "FontChizz34");
            _townName = txt;
        }
        else if(det._name.Contains("total"))
        {
           txt.TextWithOutline(theText, _backgroundGroup, "FontChizz22");
           txt.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable("totalcash"));
        }
        else if (det._name.Contains("text_cash"))
        {
            txt.NormalText(theText, _backgroundGroup, "FontChizz28", TextWrapMode.RESIZE, det._width);
            txt.SetColor(Color.black);
            txt.SetTextWithResize(ProfileManager.GetInstance().GetActiveProfile().money.ToString("$#,0"));
            _x = det._x;
        }

        txt.SetPosition(_x, _y, _layerNumber + 1f);
        txt._width = det._width;
        txt._height = det._height;
        // Each text raises the running layer by a whole unit, while other elements raise it by
        // 0.1.
        _layerNumber ++;

        if (det._name.Contains("townname"))
        {
            _townNameMovement.AddTextToWindow(_townName);
        }
        return true;
    }

    private bool CreateButton(XMLNodeDetails det)
    {
        if (!det._name.Contains("button_") && !det._name.Contains("buttonarrow"))
            return false;

        // The second name part is the button's label and part of its object name. Names without an
        // underscore fall through to the later handlers.
        string[] split = det._name.Split('_');
        if (split.Length < 2)
            return false;

        GameObject buttonNormal = new GameObject();
        buttonNormal.name = "button-" + split[1];

        string font = "FontChizz38";
        if (det._name.Contains("PLAY"))
            font = "FontChizz38";

        Button button = new Button(det._name, split[1], new Vector2(det._x, det._y), new Vector2(det._width, det._height), _layerNumber, buttonNormal, font);
        _layerNumber += 0.1f;

        _buttonInUI.Add(button);
        SetCallBackForButton(button, button._buttonname);
        buttonNormal.transform.parent = _backgroundGroup.transform;

        // Both arrows start hidden; stage 6, SetFocus and the arrow handlers decide when they
        // show.
        if (det._name.Contains("buttonarrow_right"))
        {
            _rightArrow = button;
            button.SetVisible(false);
        }

        if (det._name.Contains("buttonarrow_left"))
        {
            _leftArrow = button;
            button.SetVisible(false);
        }

        return true;
    }

    public void DelayedTransition(string levelToLoad)
    {
        Debug.Log("transitioning to level: " + Singleton.GetInstance()._currentLevelInTown);
        // Called by name from the hand animation's callback, with the level name given when the
        // callback was set.
        Transition tr = _backgroundGroup.AddComponent<Transition>();
        tr.Initialize(false, levelToLoad);
    }

    public bool MouseDown(float x, float y)
    {
        bool buttonPressed = false;
        // Clicks are ignored while the map or its overlays are moving.
        if (!_movement.AllowInput())
            return buttonPressed;

        // A city click focuses the town during the loop. The cached value tells a click that has
        // just opened the focused view, which returns at once, from one made inside it, which goes
        // on to the stone checks.
        bool bigCitiesCached = _bigCitiesDisplayed;
        foreach (Button a in _buttonInUI)
        {
            if (a._buttonname.Contains("buttonCity") && _bigCitiesDisplayed)
                continue;

            buttonPressed = a.MouseDown(x, y);
            if (buttonPressed)
            {
                if ( !_bigCitiesDisplayed || (!bigCitiesCached && _bigCitiesDisplayed))
                {
                    return true;
                }
            }
        }

        List<string> cityNames = Singleton.GetInstance()._playerData.GetLevelNames();
        List<levelState> levelStates = Singleton.GetInstance()._playerData.GetLevelDictionary()[cityNames[Singleton.GetInstance()._currentTown]];
        // Checks each stone of the current town with an alpha threshold of 0.1 and acts on the
        // first hit. _currentLevelInTown is set to the one-based level before deciding what to
        // load.
        for (int i = 0; i < levelStates.Count; ++i)
        {
            if (_levelSelection[i].HitTestWithAlpha(x, y, 0.1f))
            {
                Singleton.GetInstance()._currentLevelInTown = i + 1;
                Debug.Log("Singleton.GetInstance()._currentLevelInTown = " + Singleton.GetInstance()._currentLevelInTown);
                bool isLevelOk = true;
                if (i > 0)
                {
                    isLevelOk = Singleton.GetInstance()._CheatLevels || !(levelStates[i - 1] == levelState.NOT_FINISHED);
                }
                // A stone with a non-zero state has been played, so it opens the replay window
                // instead of loading.
                if ((int)levelStates[i] != 0)
                {
                    ShowReplay(i);
                    //play replay animation
                }
                else if (i == 0 &&Singleton.GetInstance()._currentTown == 0)// city1Level1
                {
                    string levelToLoad = "Upgrade";
                    if (Singleton.GetInstance()._currentTown == 0)
                    {
                        bool hasPlayedCutscene = ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Contains("TutorialCinematics");
                        levelToLoad = hasPlayedCutscene ? "Interior" : "TutorialCinematics";
                        if (!hasPlayedCutscene)
                            Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
                        Singleton.GetInstance()._cutsceneXML = "TutorialCinematics";
                    }
                    Debug.Log("MouseDown() - " + Singleton.GetInstance()._currentLevelInTown);
                    if (_showNewLevelAmbients)
                    {
                        _newLevelHand.SetVisible(true);
                        _newLevelHand.Play(false, 0.015f, "main");
                        _newLevelHand.RemoveCallBack();
                        _newLevelHand.SetCallBack("DelayedTransition", this, new object[] { levelToLoad });
                    }
                    else
                    {
                        Transition tr = _backgroundGroup.AddComponent<Transition>();
                        tr.Initialize(false, levelToLoad);
                    }
                    
                }
                else if( isLevelOk)
                {
                    string levelToLoad = GetCinematic();
	                if (levelToLoad != "Upgrade") 
		                Singleton.GetInstance()._soundManagerGameobject.StopAllBGM ();
				
	                Debug.Log("MouseDown() 2 - " + Singleton.GetInstance()._currentLevelInTown);
					
	                if (_showNewLevelAmbients)
                    {
                        _newLevelHand.SetVisible(true);
                        _newLevelHand.Play(false, 0.015f, "main");
                        _newLevelHand.RemoveCallBack();
                        _newLevelHand.SetCallBack("DelayedTransition", this, new object[] { levelToLoad });
                    }
                    else
                    {
                        Transition tr = this.gameObject.AddComponent<Transition>();
                        tr.Initialize(false, levelToLoad);
                    }
                }
                break;
            }
        }
        return buttonPressed;
    }

    public void MouseMove(float x, float y)
    {
        if (!_movement.AllowInput())
            return;

        // Positions outside 0 to 1024 × _ScaleX are ignored.
        if (x < 0 || x > 1024f * ConsVariable._ScaleX)
            return;

        indexHoveredCity = -1;
        for (int i = 0; i < _buttonInUI.Count; ++i)
        {
            Button _button = _buttonInUI[i];
            // In the focused view, city buttons get no hover so they don't react under the
            // overlay.
            if (!_bigCitiesDisplayed || !_cities.Contains(_button))
            {
                if (_button.MouseMove(x, y))
                {
                    if (_cities.Contains(_button))
                    {
                        indexHoveredCity = i;
                    }
                }
            }
        }
        ShowLevelPanel(indexHoveredCity);

        // Keeps _currentTown within the city names list before it is used as an index below.
        if (Singleton.GetInstance()._currentTown >= Singleton.GetInstance()._playerData.GetLevelNames().Count)
        {
            Singleton.GetInstance()._currentTown = Singleton.GetInstance()._playerData.GetLevelNames().Count - 1;
        }
        if (!_bigCitiesDisplayed)
            return;

        List<string> cityNames = Singleton.GetInstance()._playerData.GetLevelNames();
        List<levelState> levelStates = Singleton.GetInstance()._playerData.GetLevelDictionary()[cityNames[Singleton.GetInstance()._currentTown]];

        for (int i = 0; i < levelStates.Count; ++i)
        {
            bool isLevelOk = true;
            if (i > 0)
                isLevelOk = Singleton.GetInstance()._CheatLevels || !(levelStates[i - 1] == levelState.NOT_FINISHED);
            // Only levels that can be entered, the first one or those after a finished level, show
            // a hover stone.
            if ((i > 0 && isLevelOk == true || i == 0))
            {
                bool hit = _levelSelection[i].HitTestWithAlpha(x, y, 0.1f);
                if (hit && !_levelSelectionHover[i].GetVisibility())
                {
                    _levelSelectionHover[i].SetVisible(true);
                }
                else if (!hit && _levelSelectionHover[i].GetVisibility())
                {
                    _levelSelectionHover[i].SetVisible(false);
                }
                UpdateSlotIndicator(hit, i);
            }

        }
    }

    /// <summary>
    /// Without the InterpolatedScale added for the slot indicator, nothing is done. A hit on a
    /// stone other than the indicator's while the hover is shown stops the scale and hides it. Any
    /// other hit starts it.
    /// </summary>
    private void UpdateSlotIndicator(bool hit, int idx)
    {
        if (_slotIndicator.GetGameObject().GetComponent<InterpolatedScale>() == null)
            return;

        if (hit)
        {
            if (idx != _slotIndicatorIdx && _slotIndicatorHover.GetVisibility())
            {
                _slotIndicator.GetGameObject().GetComponent<InterpolatedScale>().WillPlay(false);
                _slotIndicatorHover.SetVisible(false);
            }
            else
            {
                _slotIndicator.GetGameObject().GetComponent<InterpolatedScale>().WillPlay(true);
                _slotIndicatorHover.SetVisible(true);
            }
        }
        else
        {
            _slotIndicator.GetGameObject().GetComponent<InterpolatedScale>().WillPlay(false);
            _slotIndicatorHover.SetVisible(false);
        }
    }

    public bool MouseUp(float x, float y)
    {
        bool buttonPressed = false;
        if (!_movement.AllowInput())
            return buttonPressed;

        // In the focused view city buttons are skipped, and the first button that reports a
        // release ends the loop.
        foreach (Button a in _buttonInUI)
        {
            if (!_bigCitiesDisplayed || !_cities.Contains(a))
                buttonPressed = a.MouseUp(x, y);
            if (buttonPressed)
                break;
        }
        return buttonPressed;
    }

    private void Update()
    {
        // While loading, each frame runs one stage and then advances the index. After stage 7 sets
        // -1, the index stays there.
        if (_inputmanager.LayerExist(eInputLayers.LOADING))
        {
            LoadByPercent();
            _loadIdx = _loadIdx != -1 ? ++_loadIdx : _loadIdx;
            return;
        }

        if (Singleton.GetInstance()._transitioning)
            return;

        if (_needLoad)
            return;

        // Mouse input is forwarded only when no intro runs and no carriage is walking. Otherwise
        // UpdateIntro runs, and it returns early when no city is falling.
        if (!_introActivated && (_flCarriage == null || !_flCarriage._moving))
        {
            Singleton.GetInstance()._inputManager.MouseMove();
            Singleton.GetInstance()._inputManager.MouseDown();
            Singleton.GetInstance()._inputManager.MouseUp();
        }
        else
        {
            UpdateIntro();
        }

        // After the replay window closes, the play and back buttons that ShowReplay hid are shown
        // again.
        if (_playButton != null)
            if (!_playButton.GetVisibility() && !replayWindow.IsActive())
            {
                _playButton.SetVisible(true);
                _backButton.SetVisible(true);
            }

        _fadeEntranceQueue.Update();

        // The carriage moves only when the map allows input, so it doesn't walk during a scroll.
        if (_flCarriage != null &&_movement.AllowInput())
            _flCarriage.Update(Time.deltaTime);

        if (_newLevelIconsFading)
        {
            _levelIconFadePolledItem += Time.deltaTime;
            foreach (Sprite icon in _levelSpriteIcons)
            {
                icon.SetAlpha(_levelIconFadePolledItem);
            }
            if (_levelIconFadePolledItem >= LEVEL_ICON_FADETIME)
            {
                _newLevelIconsFading = false;
            }
        }

        // Keys below work only with cheats allowed: C unlocks all cities once, T forces the intro,
        // and keypad 1 to 8 walk the carriage to that town index.
        if (!ConsVariable.AllowCheats)
            return;

        if (Input.GetKeyUp(KeyCode.C) && Singleton.GetInstance()._CheatLevels == false)
        {
			Singleton.GetInstance()._CheatLevels = true;
			CheatLevels();
        }
        else if (Input.GetKeyUp(KeyCode.T) && !_introActivated)
        {
            ShowLevelSelectIntro(true);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad1))
        {
            LoadWalkingAnimation(1);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad2))
        {
            LoadWalkingAnimation(2);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad3))
        {
            LoadWalkingAnimation(3);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad4))
        {
            LoadWalkingAnimation(4);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad5))
        {
            LoadWalkingAnimation(5);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad6))
        {
            LoadWalkingAnimation(6);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad7))
        {
            LoadWalkingAnimation(7);
        }
        else if (Input.GetKeyUp(KeyCode.Keypad8))
        {
            LoadWalkingAnimation(8);
        }
    }

    public void ShowLevelSelectIntro(bool forced = false)
    {
        bool cutscenePlayed = ProfileManager.GetInstance().GetActiveProfile()._levelselectIntro[0];
        bool enteredLevelSelect = ProfileManager.GetInstance().GetActiveProfile()._levelselectIntro[1];

        // The intro runs only if the cutscene has played and the entry flag is set, unless forced.
        if (!enteredLevelSelect || !cutscenePlayed)
        {
            if (!forced) 
                return;
        }

        _introActivated = true;
        // Clears the entry flag so the intro doesn't play on the next visit.
        ProfileManager.GetInstance().GetActiveProfile()._levelselectIntro[1] = false;
        for (int i = 1; i < _cities.Count; ++i)
        {
            _cities[i].SetVisible(false);
            _grayedCities[i - 1].SetVisible(false);
            _padlocks[i - 1].SetVisible(false);
        }
        foreach (Sprite icon in _levelSpriteIcons)
        {
            icon.SetVisible(false);
        }
        // The drop sequence starts at falling sprite 1, so city 0 stays in place, and _newlevel is
        // set to town 1.
        _focusedCity = 1;
        _newlevel = 1;
    }

    private void UpdateIntro()
    {
        if (!_movement.AllowInput())
            return;

        // Runs only with a valid falling index. It starts the current city's fall if needed, then
        // updates every falling sprite so earlier ones finish.
        if (_fallingSpriteList.Count <= _focusedCity)
            return;

        if (_focusedCity < 0)
            return;

        if (!_fallingSpriteList[_focusedCity].IsPlaying())
        {
            _fallingSpriteList[_focusedCity].Play();
        }

        foreach (FallingSprite fs in _fallingSpriteList)
        {
            fs.Update();
        }
    }

    public void OnFallEnd()
    {
        // When a fall ends, the next city starts. The first dropped city keeps its real button;
        // the others hide the button, since ShowGrayedCity shows their grayed sprite. The map
        // scrolls right when index 4 is reached.
        if (_focusedCity != 1)
        {
            _cities[_focusedCity].SetVisible(false);
        }
        _focusedCity++;

        if (_focusedCity == 4)
        {
            RightPressed();
        }
        else if (_focusedCity == 8)
        {
            LeftPressed();
            GameObject timerObj = new GameObject();
            timerObj.name = "time walking";
            Countdowntimer timer = timerObj.AddComponent<Countdowntimer>();
            timer.Initialize(2.0f, "EndIntro", timerObj, this, null);
            timer.StartTimer();
        }
    }

    public void ShowGrayedCity()
    {
        // Called partway through a fall: the first dropped city shows its real button, and the
        // later ones show their grayed sprite.
        if (_focusedCity == 1)
        {
            _cities[_focusedCity].SetVisible(true);
        }
        else
        {
            _grayedCities[_focusedCity - 1].SetVisible(true);
        }
    }

    public void EndIntro()
    {
        // Ends the intro and walks the carriage to town 1 through the default path of
        // LoadWalkingAnimation.
        _introActivated = false;
        _newlevel = 1; //just some arbitrary one no one sees
        LoadWalkingAnimation();
    }

    public void SetLabelText(int townIdx = -100)
    {
              
        // -100 means "use the current town", and the focused view always labels the current town.
        // On the map, the label is cleared and leaves first, so -1 leaves it hidden, while other
        // values set the name and bring it back.
        if (townIdx == -100 || _bigCitiesDisplayed)
            townIdx = Singleton.GetInstance()._currentTown;

        if (!_bigCitiesDisplayed)
	    {
            _townName.SetText(string.Empty);
            _townNameMovement.StartLeave();
	    }

        if (_bigCitiesDisplayed)
        {
            string val = Singleton.GetInstance()._playerData.GetLevelNames()[townIdx];
            string text = Singleton.GetInstance()._stringManager.GetStringFromTable(val);
            _townName.SetText(text);
        }
        else if (townIdx != -1)
        {
            string val = Singleton.GetInstance()._playerData.GetLevelNames()[townIdx];
            string text = Singleton.GetInstance()._stringManager.GetStringFromTable(val);
            _townName.SetText(text);
            _townNameMovement.StartEntry();
            _townPanel.SetVisible(true);
        }
    }

    public void ShowReplay(int townIdx)
    {
        // Callers pass the zero-based level index. Update shows the play and back buttons again
        // when the window closes.
        _playButton.SetVisible(false);
        _backButton.SetVisible(false);
        replayWindow.ShowMe(townIdx);
    }

    private void ShowLevelPanel(int hoveredTown)
    {
        // Sets the label only when the hovered index changes, so the name panel doesn't restart
        // its entry on every mouse move.
        if (_hoveredTown != hoveredTown)
        {
            _hoveredTown = hoveredTown;
            SetLabelText(_hoveredTown);
        }
    }

    private void CheatLevels()
    {
        // Shows every city and hides the grayed sprites. The arrows are set by the current town's
        // half, so only one shows.
        for (int i = 0; i < _cities.Count; ++i)
        {
            _cities[i].SetVisible(true);
            if (i > 0)
                _grayedCities[i - 1].SetVisible(false);
        }

        _highestCity = _cities.Count - 1;
        _leftArrow.SetVisible(Singleton.GetInstance()._currentTown >= 4 ? true : false);
        _rightArrow.SetVisible(!_leftArrow.GetVisibility());
    }
    #region Button Callbacks 2

    public void RightPressed()
    {
        // Both scroll handlers are ignored while the carriage walks. RightPressed moves the map
        // left to show the second half, and LeftPressed does the reverse; each swaps which arrow
        // is visible.
        if (_flCarriage != null && _flCarriage._moving)
            return;
        _movement.MoveLeft();
        _rightArrow.SetVisible(false);
        _leftArrow.SetVisible(true);
    }

    public void LeftPressed()
    {
        if (_flCarriage != null && _flCarriage._moving)
            return;
        _movement.MoveRight();
        _rightArrow.SetVisible(true);
        _leftArrow.SetVisible(false);
    }
    public void HideArrows()
    {
        if (_rightArrow != null)
            _rightArrow.SetVisible(false);

        if (_leftArrow != null)
            _leftArrow.SetVisible(false);

    }
    #endregion

    public void ShowFingerZombies(int townIndex)
    {
        if (_zombie2 == null || _zombie1 == null)
            return;

        // Only towns with filmstrip rects get zombies. A random whole number from 0 to 10 decides
        // which one is flipped: even flips zombie1, odd flips zombie2. Each is then placed
        // bottom-center on rect 1 and rect 0.
        if (_townZombieCoords.ContainsKey(townIndex))
        {
            List<Rect> zombieCoords = _townZombieCoords[townIndex];
            int rand = (int)UnityEngine.Random.Range(0f, 10f);
            if (rand % 2 == 0)
            {
                _zombie1.FlipSprites();
            }
            else
            {
                _zombie2.FlipSprites();
            }
            _zombie1.SetBottomPosition(zombieCoords[1].x + zombieCoords[1].width / 2, zombieCoords[1].y + zombieCoords[1].height, true);
            _zombie2.SetBottomPosition(zombieCoords[0].x + zombieCoords[0].width / 2, zombieCoords[0].y + zombieCoords[0].height, true);
            _zombie2.SetVisible(true);
            _zombie1.SetVisible(true);
        }
    }

    public void HideZombies()
    {
        _zombie1.SetVisible(false);
        _zombie2.SetVisible(false);
    }

    public void HideNewLevelAnim()
    {
        _newLevelAnim.SetVisible(false);
    }

    void OnDisable()
    {
        // On disable the input layer is popped and the profile saved first. Then every created
        // element is released before the root object is destroyed, and the Singleton is reset
        // last.
        Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.MAINGAME);
        ProfileManager.GetInstance().GetActiveProfile().SaveData(); //save just incase something went wrong during loading levels
        _movement.DestroyMovement();

        foreach (Button _item in _buttonInUI)
        {
            _item.DestroyCallbacks();
        }

        _buttonInUI.Clear();
        _textureTypeStone.Clear();
        _textureTypeStoneHover.Clear();

        foreach (Sprite _item in _bigCitiesList)
        {
            _item.DestroySprite();
        }
        _bigCitiesList.Clear();

        foreach (Sprite _item in _levelSelection)
        {
            _item.DestroySprite();
        }
        _levelSelection.Clear();

        foreach (Sprite _item in _levelSelectionHover)
        {
            _item.DestroySprite();
        }
        _levelSelectionHover.Clear();

        foreach (Sprite _item in _padlocks)
        {
            _item.DestroySprite();
        }
        _padlocks.Clear();

        foreach (Sprite _item in _grayedCities)
        {
            _item.DestroySprite();
        }

        _grayedCities.Clear();
        // The black and fog layers are destroyed without a null check, so both must have been
        // found in stage 1.
        _blackLayer.DestroySprite();
        _blackLayer = null;
        _fogLayer.DestroySprite();
        _fogLayer = null;


        _layoutLevels.Clear();
        _townZombieCoords.Clear();

        if (_newLevelAnim != null)
            _newLevelAnim.DestroyAnimation();
        _newLevelAnim = null;

        if (_newLevelGlow != null)
            _newLevelGlow.DestroyAnimation();
        _newLevelGlow = null;

        if (_newLevelHand != null)
            _newLevelHand.DestroyAnimation();
        _newLevelHand = null;

        foreach (Button _item in _cities)
        {
            _item.DestroyCallbacks();
        }

        _cities.Clear();

        foreach (AnimatedSprite _item in _mapAnimSprites)
        {
            _item.DestroyAnimation();
        }

        _mapAnimSprites.Clear();

        foreach (Sprite _item in _levelSpriteIcons)
        {
            _item.DestroySprite();
        }

        _levelSpriteIcons.Clear();

        foreach (FallingSprite item in _fallingSpriteList)
        {
            item.DestroyFallingSprite();
        }

        _fallingSpriteList.Clear();


        // Destroying the root removes everything still parented under it, including the texts and
        // both WindowMovement components.
        Destroy(_backgroundGroup);
        Singleton.GetInstance().SinglesReset();
    }
}
