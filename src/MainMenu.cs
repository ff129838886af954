/*
 * Builds the main menu scene from an XML layout, links its buttons to scene transitions and popup
 * windows, and animates the background. Start registers the menu as an input layer and loads
 * profile data. It then walks the layout nodes in file order, and each node becomes an animated
 * sprite, a text or a plain sprite; a sprite whose name contains "button" and the next two sprites
 * form one Button. Update feeds mouse input through the shared input manager to the buttons,
 * scrolls the cloud pair and hides the dark overlay once the menu is the top input layer again.
 * Background animations repeat through Countdowntimer objects that call methods by name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

class MainMenu : MonoBehaviour, InputHandler
{
    #region VARIABLES
    /// <summary>
    /// Buttons built from the layout, in file order; the mouse handlers try them in this order and
    /// stop at the first that claims the event.
    /// </summary>
    private List<Button> _buttonInUI = new List<Button>();
    private GameObject _backgroundGroup;
    /// <summary>
    /// Looping background animations that ReplayAnimation reschedules at random intervals;
    /// OnDisable destroys them all.
    /// </summary>
    private List<AnimatedSprite> _animations = new List<AnimatedSprite>();
    /// <summary>
    /// Holds two sprites once a clouds node is read: the layout sprite and a copy 1024 units to its
    /// right, so the pair scroll as a repeating strip.
    /// </summary>
    private List<Sprite> _clouds = new List<Sprite>();
    /// <summary>
    /// Scroll speed in units per second; at 20 a cloud takes about 102 seconds to travel from 1024
    /// to -1024.
    /// </summary>
    private float _cloudspeed = 20.0f;
    private AnimatedSprite _bats;
    private AnimatedSprite _rightHand;
    private AnimatedSprite _leftHand;

    /// <summary>
    /// Label showing the active player's name; Update rewrites it every frame.
    /// </summary>
    private Text _name;
    /// <summary>
    /// Set when play is chosen, so every later mouse event is ignored while the scene transitions.
    /// </summary>
    private bool _disableInput;
    /// <summary>
    /// Every layout text; ShowBlack darkens them and Update restores their colour when the overlay
    /// hides.
    /// </summary>
    private List<Text> _UITexts = new List<Text>();

    private BlackOverlay _black;
    /// <summary>
    /// Next depth to assign: each created element takes the current value and adds 0.001, so later
    /// layout nodes sit at greater z.
    /// </summary>
    private float _layerNumber = 0;
    #endregion

    #region INITIALIZATION
    void Start()
    {
        Application.targetFrameRate = 60;

        Transition transition = gameObject.AddComponent<Transition>();
        transition.Initialize(true, null);
        Singleton.GetInstance()._Interior = false;
        Singleton.GetInstance()._sceneType = sceneType.MAINMENU;
        Singleton.GetInstance().CheckCutSceneSave();
        // Registers this object as the MAINGAME layer; Update later compares the top layer with
        // MAINGAME to tell when a popup has closed.
        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);

        ProfileManager.GetInstance().GetActiveProfile().LoadLevelStates();
        ProfileManager.GetInstance().GetActiveProfile().LoadScoreData();
        ProfileManager.GetInstance().GetActiveProfile().LoadServedData();
        ProfileManager.GetInstance().GetActiveProfile().LoadEscapedData();

        // Options data is loaded only when the scene is not opening straight into the options
        // window.
        if (!Singleton.GetInstance()._ShowOptions)
        {
            Singleton.GetInstance()._optionsData.LoadData();
        }


        #region XML_READ
        _backgroundGroup = new GameObject();
        _backgroundGroup.name = "UI";

        List<Sprite> buttonGroup = null;
        GameObject buttonsParent = null;
        Button button = null;
        string buttonName = null;

        // Each Rectangle under Canvas is one menu element, read in file order; the order matters
        // because button sprites are grouped by adjacency and depth grows per element.
        List<XmlNode> unwantedStuff = XMLParser.ParseXMLByElementName(
            "Images/mainmenu/mainmenu", "Canvas", "Rectangle");
        foreach (XmlNode node in unwantedStuff)
        {
            XMLNodeDetails det = XMLParser.GetNodeDetails(node);

            // IF NEEDS TO BE AN ANIMATION
            if (CreateAnimatedSprite(det))
            {
                // Animated and text nodes skip the sprite path, so they never join an open button
                // group.
                continue;
            }

            // IF NEEDS TO BE A TEXT
            if (CreateText(det, _layerNumber))
            {
                continue;
            }

            // OTHERWISE IS A SPRITE
            // INIT SPRITE
            Sprite sprite = new Sprite();
            sprite.InitSprite(det._name, "Images/mainmenu/" + det._filename, null);
            sprite.SetPosition(det._x, det._y, det._width, det._height);
            sprite.SetZPosition(_layerNumber);
            _layerNumber += 0.001f;

            // A "button" name opens a group only when none is open, so the next two sprites join
            // it whatever their names are.
            if (det._name.Contains("button") && buttonGroup == null)
            {
                buttonGroup = new List<Sprite>();
                buttonName = det._name;
                buttonsParent = new GameObject();
                buttonsParent.name = "button " + det._name;
            }
            else if (_clouds.Count == 0 && det._name.Contains("clouds"))
            {
                // The first clouds sprite gets a twin 1024 units to its right; _layerNumber has
                // already grown by 0.001, so subtracting it again puts the twin at the original's
                // depth.
                Sprite secondSpriteClouds = new Sprite();
                secondSpriteClouds.InitSprite(det._name, "Images/mainmenu/" + det._filename, null);
                secondSpriteClouds.SetPosition(det._x + 1024, det._y, det._width, det._height);
                secondSpriteClouds.SetZPosition(_layerNumber - 0.001f);
                secondSpriteClouds.SetParentTransform(_backgroundGroup);
                _clouds.Add(sprite);
                _clouds.Add(secondSpriteClouds);
            }

            // IF NEEDS TO BE A BUTTON
            if (buttonGroup != null && buttonGroup.Count < 3)
            {
                // Sprites are added until the group holds three.
                sprite.AddBoundingBoxBasedTexture();
                buttonGroup.Add(sprite);
                sprite.GetGameObject().transform.parent = buttonsParent.transform;

                if (buttonGroup != null && buttonGroup.Count == 3)
                {
                    // The third sprite completes the Button. Its callback is chosen from the first
                    // sprite's name (buttonName), but the achievement/credits check reads det,
                    // which is the third sprite's node.
                    button = new Button(buttonGroup, 50);
                    if (!det._name.Contains("achievement") && !det._name.Contains("credits"))
                    {
                        button.AddInterPolatedScale(buttonsParent, new Vector2(1.0f, 1.0f), new Vector2(1.05f, 1.1f));
                    }

                    button.SetState(eButtonState.NORMAL);
                    SetCallBackForButton(button, buttonName);
                    _buttonInUI.Add(button);

                    // Clearing the group lets the next "button" node open a new one.
                    buttonGroup = null;
                }
            }
            else
            {
                // Plain sprites go under the UI root; the latest button parent is moved there too,
                // and moving it again on later sprites changes nothing.
                sprite.GetGameObject().transform.parent = _backgroundGroup.transform;
                if (buttonsParent != null)
                {
                    buttonsParent.transform.parent = _backgroundGroup.transform;
                }
            }
        }
        #endregion

        _black = new BlackOverlay();
        _black.Initialize();
        // Placed 2.5 above the last element's depth so the overlay covers the whole layout.
        _black.SetZPosition(_layerNumber + 2.5f);

        _layerNumber += 0.001f;
        Singleton.GetInstance()._soundManagerGameobject.StopAllBGM();
        Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/mainmenu", true);

        bool showCreateProfile = false;
        // Creation is forced with no profiles, or with exactly one profile still named
        // DefaultProfile; with two or more profiles showCreateProfile stays false.
        if (ProfileManager.GetInstance().GetAllPlayers().Count <= 1)
        {
            if (ProfileManager.GetInstance().GetAllPlayers().Count == 0)
            {
                showCreateProfile = true;
            }
            else
            {
                showCreateProfile = ProfileManager.GetInstance().GetActiveProfile()._playername == ConsVariable.DefaultProfile;
            }
        }

        // CHECK IF THERE NEEDS TO BE A PLAYER CREATION
        if ((ProfileManager.GetInstance()._tempProfileAdded) || showCreateProfile)
        {
            ShowCreateProfile();
        }
        // CHECK IF WE NEED TO GO TO OPTIONS
        else if (Singleton.GetInstance()._ShowOptions)
        {
            // The flag is cleared after opening, so the next visit to the menu does not reopen
            // options.
            EnterOptions();
            Singleton.GetInstance()._ShowOptions = false;
        }

        Singleton.GetInstance()._cursorManager.SetCursor(CursorType.NORMAL);

        // A corrupted main file takes precedence over corrupted player files; both branches reuse
        // or lazily create the prompt, show one message, then clear both the flag and the list so
        // the prompt appears once.
        if (Singleton.GetInstance()._mainFileCorrupted)
        {
            if (Singleton.GetInstance()._promptWindow == null)
            {
                PromptWindow prompt = new PromptWindow();
                prompt.Initialize();
                Singleton.GetInstance()._promptWindow = prompt;
            }
            Singleton.GetInstance()._promptWindow.SetString(string.Empty, "AppDataCorrupted", "OK", true);
            Singleton.GetInstance()._promptWindow._repeatName = true;
            Singleton.GetInstance()._mainFileCorrupted = false;
            Singleton.GetInstance()._corruptedFiles.Clear();
        }
        else if (Singleton.GetInstance()._corruptedFiles.Count > 0)
        {
            if (Singleton.GetInstance()._promptWindow == null)
            {
                PromptWindow prompt = new PromptWindow();
                prompt.Initialize();
                Singleton.GetInstance()._promptWindow = prompt;
            }
            Singleton.GetInstance()._promptWindow.SetString(string.Empty, "PlayerDataCorrupted", "OK", true);
            Singleton.GetInstance()._promptWindow._repeatName = true;
            Singleton.GetInstance()._mainFileCorrupted = false;
            Singleton.GetInstance()._corruptedFiles.Clear();
        }
    }

    /// <summary>
    /// Handles nodes named with "text" that have at least one underscore; the second segment is the
    /// string-table key, so "text_play" shows the entry "play". Names also containing "name" become
    /// the player label instead. The parameter shadows the field, so the increment below does not
    /// move the field's depth.
    /// </summary>
    bool CreateText(XMLNodeDetails det, float _layerNumber)
    {
        if (!det._name.Contains("text"))
        {
            return false;
        }

        string[] words = det._name.Split('_');
        if (words.Length < 2)
        {
            return false;
        }

        Text text = new Text();

        string playerName = "player name here";
        text.NormalText(playerName, _backgroundGroup, "FontChizz38", TextWrapMode.RESIZE, det._width);
        // x is the node's centre; y is the centre flipped from the screen bottom. Example: y=100,
        // height=40 gives SCREEN_HEIGHT - 120.
        text.SetPosition(det._x + (det._width / 2), ConsVariable.SCREEN_HEIGHT - (det._y + (det._height / 2)), _layerNumber + 0.01f);
        text._width = det._width;
        text._height = det._height;
        text.SetColor(ConsVariable.stonegreen);
        _layerNumber += 0.001f;

        if (det._name.Contains("name"))
        {
            _name = text;
        }
        else
        {
            text.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable(words[1]));
        }
        _UITexts.Add(text);
        return true;
    }

    /// <summary>
    /// Handles "filmstrip" nodes: bats get their own fly cycle, hand_walk nodes become the left or
    /// right hand, and any other name loops through ReplayAnimation.
    /// </summary>
    bool CreateAnimatedSprite(XMLNodeDetails det)
    {
        if (!det._name.Contains("filmstrip"))
        {
            return false;
        }

        AnimatedSprite animatedSprite = new AnimatedSprite(det._name, "Images/mainmenu/" + det._filename, _backgroundGroup);
        animatedSprite.SetParent(_backgroundGroup);
        animatedSprite.SetZPosition(_layerNumber);
        animatedSprite.SetPosition(det._x + (det._width / 2), det._y + (det._height / 2), true);
        _layerNumber += 0.001f;

        // CHECK IF NEEDS TO BE BATS
        if (det._name.Contains("bats"))
        {
            _bats = animatedSprite;
            PlayBatAnimation();
        }
        else if (det._name.Contains("hand_walk"))
        {
            if (det._name.Contains("right"))
            {
                _rightHand = animatedSprite;
            }
            else
            {
                _leftHand = animatedSprite;
            }

            // Hands are parked at (-150, 700) until PlayHandAnimation moves them.
            animatedSprite.SetPosition(-150.0f, 700.0f, true);

            // The walk starts only when the second hand arrives, whichever hand comes first in the
            // layout.
            if (_leftHand != null && _rightHand != null)
            {
                PlayHandAnimation();
            }
        }
        else
        {
            // ACTIVATE ANIMATION
            ReplayAnimation(animatedSprite);
            _animations.Add(animatedSprite);
        }

        return true;
    }

    /// <summary>
    /// Plays the sprite once, then schedules a call to itself by name with the same sprite as
    /// argument, so the animation repeats for the life of the scene. The delay is 4–8 seconds, or
    /// 10–14 for "climb" animations, and each cycle makes a new timer GameObject.
    /// </summary>
    public void ReplayAnimation(AnimatedSprite anim)
    {
        anim.Play(false, 0.033f, "main", 0, false);

        GameObject obj = new GameObject();
        obj.name = "animation_timer";
        Countdowntimer timer = obj.GetComponent<Countdowntimer>();
        if (timer == null)
        {
            timer = obj.AddComponent<Countdowntimer>();
        }

        object[] agr = new object[1];
        agr[0] = anim;

        float min = 4.0f;
        if (anim._animatedSprite3D._name.Contains("climb"))
        {
            min += 6.0f;
        }
        timer.Initialize(UnityEngine.Random.Range(min, min + 4.0f), "ReplayAnimation", obj, this, agr);
        timer.StartTimer();
    }

    /// <summary>
    /// Flies the bats from a random x between 550 and 700, 255 units below the top of the screen,
    /// to 50 above it over 3.5 seconds, drifting 150–300 units left or right. The timer then calls
    /// this method again after 7–10 seconds.
    /// </summary>
    public void PlayBatAnimation()
    {
        if (_bats == null)
        {
            return;
        }

        _bats.Play(true, 0.033f, "main", 0, false);

        PointInterpolate pointInter = _bats.GetAnimationGroup().GetComponent<PointInterpolate>();

        if (pointInter == null)
        {
            pointInter = _bats.GetAnimationGroup().AddComponent<PointInterpolate>();
        }

        float xDestination = UnityEngine.Random.Range(550.0f, 700.0f);
        float moveX = UnityEngine.Random.Range(150.0f, 300.0f);
        // The integer Range excludes its maximum, so it yields 0–98; 50 of those 99 values are
        // even, which gives a slightly better than even chance of drifting left.
        if (UnityEngine.Random.Range(0, 99) % 2 == 0)
        {
            moveX *= -1.0f;
        }

        pointInter.Initialize(
            new Vector2(xDestination, ConsVariable.SCREEN_HEIGHT - 255.0f),
            new Vector2(xDestination + moveX, ConsVariable.SCREEN_HEIGHT + 50.0f), 3.5f, _bats);
        GameObject obj = new GameObject();
        obj.name = "animation_bats_timer";
        obj.transform.parent = _bats.GetAnimationGroup().transform;
        Countdowntimer timer = obj.GetComponent<Countdowntimer>();
        if (timer == null)
        {
            timer = obj.AddComponent<Countdowntimer>();
        }
        timer.Initialize(UnityEngine.Random.Range(7.0f, 10.0f), "PlayBatAnimation", obj, this, null);
        timer.StartTimer();
    }

    /// <summary>
    /// Picks one hand at random and walks it along y=20 over 4 seconds, the left hand from 1100 to
    /// -100 and the right from -100 to 1100. It repeats after 10–15 seconds.
    /// </summary>
    public void PlayHandAnimation()
    {
        bool playRightHand = false;
        if (UnityEngine.Random.Range(0, 99) % 2 == 0)
        {
            playRightHand = true;
        }

        AnimatedSprite anim = _leftHand;
        float moveX1 = 1100.0f;
        float moveX2 = -100.0f;
        if (playRightHand)
        {
            anim = _rightHand;
            moveX1 = -100.0f;
            moveX2 = 1100.0f;
        }

        // A missing hand returns before a timer is scheduled, which ends the repeat cycle.
        if (anim == null)
        {
            return;
        }

        anim.Play(true, 0.06f, "main", 0, false);

        PointInterpolate pointInter = anim.GetAnimationGroup().GetComponent<PointInterpolate>();

        if (pointInter == null)
        {
            pointInter = anim.GetAnimationGroup().AddComponent<PointInterpolate>();
        }

        pointInter.Initialize(new Vector2(moveX1, 20.0f), new Vector2(moveX2, 20.0f), 4.0f, anim);
        GameObject obj = new GameObject();
        obj.name = "animation_hand_timer";
        obj.transform.parent = anim.GetAnimationGroup().transform;
        Countdowntimer timer = obj.GetComponent<Countdowntimer>();
        if (timer == null)
        {
            timer = obj.AddComponent<Countdowntimer>();
        }
        timer.Initialize(UnityEngine.Random.Range(10.0f, 15.0f), "PlayHandAnimation", obj, this, null);
        timer.StartTimer();
    }

    #endregion

    #region BUTTON_FUNCTIONs
    /// <summary>
    /// A new profile first gets the mode window, which calls this method again on leave; the
    /// new-profile flag is cleared by then, so the second call proceeds. A pending cutscene queue
    /// overrides LevelSelect as the target, is cleared, and marks _fromInterior.
    /// </summary>
    public void EnterLevelSelect()
    {
        if (ShowModeConfirmation())
        {
            return;
        }

        // DISABLE ALL INPUT
        _disableInput = true;
        Debug.Log("ACTIVE PLAYER: " + ProfileManager.GetInstance().GetActiveProfile()._playername);
        Singleton.GetInstance()._fromInterior = false;
        Transition transition = gameObject.AddComponent<Transition>();
        String str = ProfileManager.GetInstance().GetActiveProfile().LoadCutsceneQueue();
        if (str == String.Empty)
        {
            str = "LevelSelect";
        }
        else
        {
            ProfileManager.GetInstance().GetActiveProfile().SaveCutsceneQueue(String.Empty); // RESET CUTSCENE STRING
            Singleton.GetInstance()._fromInterior = true;
        }

        Debug.Log("TRANSITIONING TO: " + str);
        transition.Initialize(false, str);
    }

    /// <summary>
    /// Returns true only for a new profile, after showing the lazily created relaxed-mode window
    /// and clearing the flag so it is shown once.
    /// </summary>
    public bool ShowModeConfirmation()
    {
        if (!ProfileManager.GetInstance().GetActiveProfile()._newProfile)
        {
            return false;
        }

        if (Singleton.GetInstance()._relaxedWindow == null)
        {
            GameObject confirmGameObject = new GameObject();
            confirmGameObject.name = "relaxedwindow";
            RelaxedWindow confirmEpisode = confirmGameObject.AddComponent<RelaxedWindow>();
            confirmEpisode.Init();
            Singleton.GetInstance()._relaxedWindow = confirmEpisode;
        }
       
        Singleton.GetInstance()._relaxedWindow.Show();
        Singleton.GetInstance()._relaxedWindow.SetCallbackOnLeave("EnterLevelSelect", this, null);
        ProfileManager.GetInstance().GetActiveProfile()._newProfile = false;

        return true;
    }

    public void EnterOptions()
    {
        Debug.Log("Entering EnterOptions");
        Singleton.GetInstance()._stringManager.GetStringFromTable("TEST");

        if (Singleton.GetInstance()._optionsWindow == null)
        {
            GameObject optionsGameObject = new GameObject();
            OptionsWindow options = optionsGameObject.AddComponent<OptionsWindow>();
            options.Init();
            Singleton.GetInstance()._optionsWindow = options;
        }
        // The window and the dark overlay open together; Update hides the overlay once MAINGAME is
        // the top input layer again.
        Singleton.GetInstance()._optionsWindow.Show(false);
        ShowBlack();
    }

    public void EnterCredits()
    {
        Debug.Log("Entering EnterCredits");
        Transition transition = gameObject.AddComponent<Transition>();

        // _isEndCredits is cleared unless cheats are allowed.
        if (!ConsVariable.AllowCheats)
        {
            Singleton.GetInstance()._isEndCredits = false;
        }
        String str = "CreditsAnimations";

        transition.Initialize(false, str);
    }

    public void QuitMainmenu()
    {
        Debug.Log("Entering QuitMainmenu");
        // The confirmation window is created once, kept on the singleton and reused; confirming
        // runs ExitGame by name.
        if (Singleton.GetInstance()._confirmationWindow == null)
        {
            ConfirmationWindow confirm = new ConfirmationWindow();
            confirm.Initialize();
            Singleton.GetInstance()._confirmationWindow = confirm;
        }

        Singleton.GetInstance()._confirmationWindow.SetString("confirmexit", "exitgame", true, true);
        Singleton.GetInstance()._confirmationWindow.SetConfirmationAction("ExitGame");
    }

    /// <summary>
    /// Only logs; SetCallBackForButton disables this button.
    /// </summary>
    public void Minigames()
    {
        Debug.Log("Entering QuitMainmenu");
    }

    /// <summary>
    /// Opens the lazily created profiles window with the overlay; ShowCreateProfile relies on this
    /// to make the window exist.
    /// </summary>
    public void ChangePlayer()
    {
        Debug.Log("Entering ChangePlayer");
        if (Singleton.GetInstance()._profileWindow == null)
        {
            ProfilesWindow profile = new ProfilesWindow();
            profile.Initialize();
            Singleton.GetInstance()._profileWindow = profile;
        }
        Singleton.GetInstance()._profileWindow.Show(true);
        ShowBlack();
    }

    public void HowToPlay()
    {
        Transition transition = gameObject.AddComponent<Transition>();
        String str = "howtobury";

        Debug.Log("TRANSITIONING TO: " + str);
        transition.Initialize(false, str);
    }

    #endregion

    #region BUTTON_FUNCTIONS
    /// <summary>
    /// Matches substrings in this order and the first match wins; a name matching none keeps its
    /// name but gets no click action.
    /// </summary>
    public void SetCallBackForButton(Button button, string name)
    {
        button._buttonname = name;
        if (name.Contains("playbutton"))
        {
            button.SetActionUponClick("EnterLevelSelect", this);
            button.SetSound("zombielaugh");
        }
        else if (name.Contains("optionsbutton"))
        {
            button.SetActionUponClick("EnterOptions", this);
        }
        else if (name.Contains("creditsbutton"))
        {
            button.SetActionUponClick("EnterCredits", this);
        }
        else if (name.Contains("quitbutton"))
        {
            button.SetActionUponClick("QuitMainmenu", this);
        }
        else if (name.Contains("changebutton"))
        {
            button.SetActionUponClick("ChangePlayer", this);
        }
        else if (name.Contains("minigamesbutton"))
        {
            button.SetActionUponClick("Minigames", this);
            button.SetDisabled(true);
        }
        else if (name.Contains("instructions"))
        {
            button.SetActionUponClick("HowToPlay", this);
        }
        else if (name.Contains("achievement"))
        {
            button.SetActionUponClick("ViewAchievements", this);
        }
    }
    #endregion

    #region UPDATES
    /// <summary>
    /// Returns false while input is disabled; otherwise it returns whether any button took the
    /// press, stopping at the first.
    /// </summary>
    public bool MouseDown(float x, float y)
    {
        if (_disableInput)
        {
            return false;
        }

        bool pressed = false;

        foreach (Button b in _buttonInUI)
        {
            pressed = b.MouseDown(x, y);
            if (pressed)
            {
                break;
            }
        }

        return pressed;
    }

    /// <summary>
    /// Every button receives each move, with no early stop.
    /// </summary>
    public void MouseMove(float x, float y)
    {
        if (_disableInput)
        {
            return;
        }

        foreach (Button b in _buttonInUI)
        {
            b.MouseMove(x, y);
        }
    }

    public bool MouseUp(float x, float y)
    {
        if (_disableInput)
        {
            return false;
        }

        bool pressed = false;

        foreach (Button b in _buttonInUI)
        {
            pressed = b.MouseUp(x, y);
            if (pressed)
            {
                break;
            }
        }

        return pressed;
    }

    /// <summary>
    /// The name label is refreshed before the transition check, so it updates during transitions
    /// too; input is polled as move, down, then up only when no transition is running.
    /// </summary>
    void Update()
    {
        if (_name != null && ProfileManager.GetInstance().GetActiveProfile() != null)
        {
            _name.SetTextWithResize(ProfileManager.GetInstance().GetActiveProfile()._playername);
        }
        if (Singleton.GetInstance()._transitioning)
        {
            return;
        }
        Singleton.GetInstance()._inputManager.MouseMove();
        Singleton.GetInstance()._inputManager.MouseDown();
        Singleton.GetInstance()._inputManager.MouseUp();

        // The overlay hides once popups have left the input stack, leaving MAINGAME on top.
        if (_black != null && _black.GetVisibility() &&
            Singleton.GetInstance()._inputManager.GetTopLayer() == eInputLayers.MAINGAME)
        {
            _black.Hide();

            foreach (Text t in _UITexts)
            {
                t.SetColor(ConsVariable.stonegreen);
            }
        }

        foreach (Sprite cloud in _clouds)
        {
            Vector2 pos = cloud.GetPosition(false);

            pos.x -= (Time.deltaTime * _cloudspeed);

            // Wraps at -1024 back to 1024; the twin starts 1024 to the right, so the two stay
            // roughly a screen apart.
            if (pos.x <= -1024.0f)
            {
                pos.x = 1024.0f;
            }

            cloud.SetPosition(pos.x, pos.y, false, true);
        }
    }

    /// <summary>
    /// Tears down the popup windows, animations, bats and overlay, then nulls three singleton
    /// window references so the next menu creates fresh ones.
    /// </summary>
    void OnDisable()
    {
        if (Singleton.GetInstance()._relaxedWindow != null)
        {
            Singleton.GetInstance()._relaxedWindow.Destroy();
        }

        if (Singleton.GetInstance()._createWindow != null)
        {
            Singleton.GetInstance()._createWindow.Destroy();
        }

        if (Singleton.GetInstance()._profileWindow != null)
        {
            Singleton.GetInstance()._profileWindow.Destroy();
        }

        if (Singleton.GetInstance()._optionsWindow != null)
        {
            Singleton.GetInstance()._optionsWindow.Destroy();
        }

        foreach (AnimatedSprite anim in _animations)
        {
            anim.DestroyAnimation();
        }
        _animations.Clear();

        if (_bats != null)
        {
            _bats.DestroyAnimation();
        }
        _bats = null;

        if (_black != null)
        {
            _black.DestroyOverlay();
        }

        Singleton.GetInstance()._relaxedWindow = null;
        Singleton.GetInstance()._createWindow = null;
        Singleton.GetInstance()._profileWindow = null;
        Singleton.GetInstance().SinglesReset();
    }

    /// <summary>
    /// ChangePlayer makes sure the profile window exists before its create form opens.
    /// </summary>
    void ShowCreateProfile()
    {
        ChangePlayer();
        Singleton.GetInstance()._profileWindow.ShowCreateWindow(Singleton.GetInstance()._stringManager.GetStringFromTable("typename"));
        ShowBlack();
    }

    public void ViewAchievements()
    {
        Transition transition = gameObject.AddComponent<Transition>();
        String str = "achievements";

        Debug.Log("TRANSITIONING TO: " + str);
        transition.Initialize(false, str);
    }

    /// <summary>
    /// Shows the overlay and darkens every layout text; Update reverses both.
    /// </summary>
    void ShowBlack()
    {
        _black.Show();
        foreach (Text t in _UITexts)
        {
            t.SetColor(ConsVariable.stonegreen_dark);
        }
    }

    #endregion
}
