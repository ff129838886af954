using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// <c>HowToBury</c> class.
///
/// <para>
/// This class handles the menu that shows up to show users how to play the game more easily.
/// </para>
/// </summary>
class HowToBury : MonoBehaviour,InputHandler 
{
    //background group gameObject
    private GameObject _backgroundGroup;

    // layer for how to play menu items
    private int _layerNumber;
    private int _pageStartLayerNumber;

    //this will hold buttons in UI
    private List<Button> _buttonInUI;

    //this will hold Sprite2D list that create a button
    private List<Sprite2D> _buttonList;

    //this will hold the button group gameobject
    private GameObject _buttonGroup;

    //this will hold the active selection of a how to bury textbox
    private Sprite2D _activeSprite;

    //this will hold the locked selection of a howtobury textbox
    private Sprite2D _lockedSprite;

    //this will hold all the page sprites
    private List<Sprite2D> _pageAssets;

    //this will hold all texts
    private List<Text> _pageTexts;

    //this will hold all text for every section
    private Dictionary<string, Text> _activeButtonTextList;

    //this will hold all tutorial sections
    private List<TutorialSection> _tutorialList;

    //this will hold all sections button
    private Dictionary<string, Button> _sectionButtons;

    //this will hold all active sections button
    private Dictionary<string, Sprite2D> _activeButtons;

    //this will hold all visible page button
    private List<Button> _buttonInPage;

    //this will hold the active section
    private TutorialSection _activeTutorial;

    //this will hold the active page
    private TutorialPage _activePage;

    // this will hold the index of the current page
    private int _currentPage;

    //this will hold the reference of Right Arrow button
    private Button _rightNavButton;

    //this will hold the reference of Left Arrow button
    private Button _leftNavButton;

    //this will hold the reference of Right disabled button
    private Sprite2D _rightDisabledButton;

    //this will hold the reference of Left disabled button
    private Sprite2D _leftDisabledButton;

    #region Loading
    // Use this for initialization
    void Start() {

        Transition trans = gameObject.AddComponent<Transition>();
        trans.Initialize(true, null);

        Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/mainmenu", true);
        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);

        //Init tutorial List
        _tutorialList = new List<TutorialSection>();

        //Init active Button Text list
        _activeButtonTextList = new Dictionary<string, Text>();

        List<XmlNode> xmlList = XMLParser.ParseXMLByElementName("Images/HowToBury/ui_path", "path", "section");

        // load all section and page for the tutorial
        foreach (XmlNode section in xmlList) {
            // extract all pages
            List<TutorialPage> tempPageList = new List<TutorialPage>();
            foreach (XmlNode pages in section.ChildNodes) {
                // extract all buttons for every unlocked pages
                Dictionary<string, string> tempButtonList = new Dictionary<string, string>();
                foreach (XmlNode button in pages.ChildNodes) {
                    if (button.Name == "button") {
                        tempButtonList.Add(button.Attributes.GetNamedItem("name").Value, button.Attributes.GetNamedItem("link").Value);
                    }
                }
                //init page struct info                
                TutorialPage tempPage = new TutorialPage();
                tempPage.name = pages.Attributes.GetNamedItem("name").Value;
                tempPage.buttonList = tempButtonList;
                tempPageList.Add(tempPage);
            }

            // init section struct info
            TutorialSection tempSection = new TutorialSection();
            tempSection.name = section.Attributes.GetNamedItem("name").Value;
            tempSection.pageList = tempPageList;
            _tutorialList.Add(tempSection);
        }


        int tutorialCount = 0;

        _backgroundGroup = new GameObject();
        _backgroundGroup.name = "HOW_TO_BURY";

        //init Section Button Dictionary
        _sectionButtons = new Dictionary<string, Button>();

        //init Active Buttons Dictionary
        _activeButtons = new Dictionary<string, Sprite2D>();


        // Loading UIBackground
        List<XmlNode> backgroundXMLList = XMLParser.ParseXMLByElementName("Images/HowToBury/how_to_bury_ui", "Canvas", "Rectangle");

        _layerNumber = ConsVariable.UILayerNumer;

        //init List of UI Button
        _buttonInUI = new List<Button>();


        foreach (XmlNode oneNode in backgroundXMLList) {
            XMLNodeDetails det = XMLParser.GetNodeDetails(oneNode);

            //if text field is name
            if (ProcessText(det)) {
                continue;
            }

            // create the background texture
            Sprite2D texture = new Sprite2D();
            texture.InitSprite(det._name, "Images/HowToBury/" + det._filename);
            texture.SetPosition(det._x, det._y, det._width, det._height, false);
            texture.SetZPosition(_layerNumber);
            ++_layerNumber;

            
            if (ProcessButton(det, texture, ref tutorialCount)) {
                continue;
            }
        }


        //init start of tutorial page layer
        _pageStartLayerNumber = _layerNumber;

        _buttonGroup = null;
        _activeSprite = null;
        _lockedSprite = null;

        //init list of page asset
        _pageAssets = new List<Sprite2D>();

        //init list of page text
        _pageTexts = new List<Text>();

        //init list of page button that are active
        _buttonInPage = new List<Button>();

        // Shows the first section as soon as loading ends, so at least one section must exist in
        // the XML. On the first call _activeTutorial is still a default struct whose name is null,
        // which is why OnSectionButtonClicked skips un-highlighting a previous tab.
        OnSectionButtonClicked(_tutorialList[0].name);

    }
    #endregion

    #region Process Buttons
    /// <summary>
    /// Builds buttons from three consecutive layout rectangles, which are collected in _buttonList
    /// until the third arrives. The layout must therefore list each button's three state images
    /// together, with any "locked" or "hoveron" rectangle placed before them. A stray rectangle
    /// shifts every later grouping. Returns true whenever the name marks a button or arrow, even
    /// while a group is still incomplete.
    /// </summary>
    private bool ProcessButton( XMLNodeDetails det, Sprite2D spr, ref int tutorialCount) { 

            // process button
            if (!det._name.Contains("button") && !det._name.Contains("arrow")) {
                return false;
            }

            // if button name contains locked
            if (det._name.Contains("locked")) {
                //set the locked sprite in reference
                _lockedSprite = spr;

                //set locked sprite to visible false
                spr.SetVisible(false);

                // The locked sprite is held until the next three-image button completes. That
                // button decides whether to show it, as the disabled arrow or as the placeholder
                // for a tab with no section.
                return true;
            }

            // if button name contains hoveron
            if (det._name.Contains("hoveron")) {
                // tutorialCount indexes the section whose tab is built next. A hoveron rectangle
                // must come before its tab's three images, and there must be no more hoveron
                // rectangles than sections, or this index runs past the list.
                string text = Singleton.GetInstance()._stringManager.GetStringFromTable("btn_" + _tutorialList[tutorialCount].name);


                //init the tutorial button text
                Text btnText = new Text();
                btnText.TextWithOutline(text, _backgroundGroup, "FontChizz22", TextWrapMode.NONE, 100);
                btnText.SetColor(ConsVariable.orange, ConsVariable.whiteoutline);
                if (Singleton.GetInstance()._ScaleX >= 1) {
                    btnText.SetPosition(det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2), _layerNumber + 0.5f);
                }
                else {
                    btnText.SetPosition(det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2) + 5, _layerNumber + 0.5f);
                }

                btnText._width = det._width;
                btnText._height = det._height;

                btnText.SetVisible(false);

                // Keyed by section name, so two sections with the same name throw here on Add.
                _activeButtonTextList.Add(_tutorialList[tutorialCount].name, btnText);

                //init 
                _activeSprite = spr;

                //set active sprite to invisible
                spr.SetVisible(false);

                return true;
            }


            //init button list
            if (_buttonList == null) {
                _buttonList = new List<Sprite2D>();
                _buttonGroup = new GameObject();
                _buttonGroup.name = "button " + det._name;
            }

            //add as a button list
            if (_buttonList.Count < 3) {
                // add the bounding box texture
                spr.AddBoundingBoxBasedTexture();

                //add button to the list
                _buttonList.Add(spr);

                //add sprite to the gameobject as a child
                spr.GetGameObject().transform.parent = _buttonGroup.transform;

                //this will be the last loop
                if (_buttonList.Count == 3) {
                    //init button
                    Button btn = new Button(_buttonList, 50);
                    btn.SetState(eButtonState.NORMAL);

                    // Runs while tutorialCount still points at this tab's section. Tab buttons
                    // increment it, so tabs are matched to sections in the order they appear in
                    // the layout.
                    GetBtnFunctionAndCaption(ref btn, ref tutorialCount, det._name);

                    _buttonInUI.Add(btn);
                    _buttonList = null;
                    // Clearing the locked sprite keeps one button's disabled image from being
                    // attached to the next button.
                    _lockedSprite = null;
                }
            }

            return true;
        }

    private void GetBtnFunctionAndCaption(ref Button btn,ref int tutorialCount, string name) {
        if (name.Contains("tutorial_button")) {
            // A tutorial_button beyond the number of sections has no section to open. It is hidden
            // and its locked image shown instead, which assumes a locked rectangle came right
            // before it.
            if (tutorialCount <= _tutorialList.Count - 1) {
                object[] parameters = {
                    _tutorialList[tutorialCount].name,
                };
                btn.SetActionUponClick("OnSectionButtonClicked", this, parameters);
                btn._textMaxWidth += 50;
                btn.SetText("btn_" + _tutorialList[tutorialCount].name, _buttonGroup, "FontChizz22");

                //get button position
                if (Singleton.GetInstance()._ScaleX < 1) {
                    Vector2 temp = btn._buttonText.GetPosition();
                    btn._buttonText.SetPosition(temp.x, temp.y += 5);
                }               

                _sectionButtons.Add(_tutorialList[tutorialCount].name, btn);
                // Stores the hoveron sprite most recently seen, so each tab needs its own hoveron
                // rectangle before it. All highlight sprites are otherwise the same reference.
                _activeButtons.Add(_tutorialList[tutorialCount].name, _activeSprite);
                tutorialCount++;
            } else {
                btn.SetVisible(false);
                _lockedSprite.SetVisible(true);
            }
            return;
        }

        if (name.Contains("arrowleft")) {
            //init left button
            btn.SetActionUponClick("PreviousPage", this);
            _leftNavButton = btn;
            // The arrow's disabled image is the locked sprite read just before its three states.
            // LoadNavArrows calls SetVisible on it without a null check, so the layout must
            // provide one.
            _leftDisabledButton = _lockedSprite;
        }
        else if (name.Contains("arrowright")) {
            //init right button
            btn.SetActionUponClick("NextPage", this);
            _rightNavButton = btn;
            _rightDisabledButton = _lockedSprite;
        }
        // if this is how to bury 'play' icon set visibility to false
        else {
            if (name.Contains("play")) {
                btn.SetVisible(false);
                return;
            }

            if (name.Contains("back")) {
                btn.SetActionUponClick("BackbuttonPressed", this);
                btn.SetText("BACK", _buttonGroup, "FontChizz38");
                btn.SetSound("cancelbutton");
                return;
            }
        }

        // Any button not matched above, including an arrow-named one that falls through, is
        // hidden, and its locked image is shown if there is one.
        btn.SetVisible(false);
        if (_lockedSprite != null) {
            _lockedSprite.SetVisible(true);
        }
    }

    /// <summary>
    /// Page link buttons use the same three-rectangle grouping as the UI buttons. The click target
    /// is taken from the filename of the third rectangle, minus "_clicked". For example,
    /// "go_clicked" is looked up as "go" in the page's buttonList.
    /// </summary>
    private void ProcessPageLink(XMLNodeDetails det, Sprite2D spr) {
        if (!det._name.Contains("btn")) {
            return;
        }

        //init button list
        if (_buttonList == null) {
            _buttonList = new List<Sprite2D>();
            _buttonGroup = new GameObject();
            _buttonGroup.name = "btn " + det._name;
        }

        //add as a button list
        if (_buttonList.Count < 3) {
            // add the bounding box texture
            spr.AddBoundingBoxBasedTexture();

            //add button to the list
            _buttonList.Add(spr);

            //add sprite to the gameobject as a child
            spr.GetGameObject().transform.parent = _buttonGroup.transform;

            //this will be the last loop
            if (_buttonList.Count == 3) {
                //init button
                Button btn = new Button(_buttonList, 50);
                object[] parameters = {
                    det._filename.Replace("_clicked",string.Empty),
                };
                btn.SetActionUponClick("PageButtonClicked", this, parameters);
                btn.SetState(eButtonState.NORMAL);

                _buttonInPage.Add(btn);
                _buttonList = null;
                _lockedSprite = null;
            }
        }
    }

    /// <summary>
    /// Returns true when the rectangle is a text field, so the caller creates no sprite for it. A
    /// non-empty header marks page text: the string key becomes header + filename, and the text is
    /// tracked for removal by ClearPage. For example, section "basics" and file "intro" give the
    /// key "basics_intro".
    /// </summary>
    private bool ProcessText(XMLNodeDetails det, string header = "") {
        if (!det._name.Contains("textfield")) {
            return false;
        }

        string text = Singleton.GetInstance()._stringManager.GetStringFromTable(header + det._filename);
        string fontName = "FontChizz38";
        Color textColor = ConsVariable.darkyellow;

        //init a new text for every paragraph
        Text para = new Text();

        if (header != string.Empty) {
            if (det._name.Contains("title")) {
                fontName = "FontChizz34";
                para.NormalText(text, _backgroundGroup, fontName, TextWrapMode.NEWLINE, det._width);
                para.SetColor(textColor);
            }
            else if (_activePage.name == "menu") {
                fontName = "FontChizz18";
                para.TextWithOutline(text, _backgroundGroup, fontName, TextWrapMode.RESIZE, det._width);
                para.SetColor(ConsVariable.timergreen,ConsVariable.darkbrown);
            }
            else {
                fontName = "FontChizz18";
                textColor = ConsVariable.lightyellow;
                para.NormalText(text, _backgroundGroup, fontName, TextWrapMode.NEWLINE, det._width);
                para.SetColor(textColor);
            }


        } else {
            para.TextWithOutline(text, _backgroundGroup, fontName, TextWrapMode.NEWLINE, det._width);
            para.SetColor(textColor, ConsVariable.darkbrown);
            
        }

        // Text sits one layer above the current z, and the counter still advances, so the
        // following rectangle is drawn above this text.
        para.SetTextWithResize(text);

        para.SetPosition(det._x + det._width / 2,
            ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2),
            _layerNumber + 1
        );

        para._width = det._width;
        para._height = det._height;
        ++_layerNumber; 

        // if this is a page text then add it to list of page text
        if (header != string.Empty) {
            _pageTexts.Add(para);
        }


        return true;
    }

    #endregion

    #region Actions
    /// <summary>
    /// callback function when a section button is pressed
    /// </summary>
    public void OnSectionButtonClicked(string name) {
        Debug.Log(name);
        //disable current page object
        if (_activeTutorial.name != null) {
            // Restores the old tab's normal button and hides its highlight. All three dictionaries
            // must share keys, because a section without a tab throws KeyNotFoundException.
            _sectionButtons[_activeTutorial.name].SetVisible(true);
            _activeButtons[_activeTutorial.name].SetVisible(false);
            _activeButtonTextList[_activeTutorial.name].SetVisible(false);
        }

        _sectionButtons[name].SetVisible(false);
        _activeButtons[name].SetVisible(true);
        _activeButtonTextList[name].SetVisible(true);


        foreach (var section in _tutorialList) {
            if (section.name == name) {
                _activeTutorial = section;
                LoadSection();
                break;
            }
        }
    }

    public void NextPage() {
        // if pagelist is empty or if the current page is the last page
        if (_activeTutorial.pageList == null || _currentPage >= _activeTutorial.pageList.Count - 1) {
            return;
        }

        ++_currentPage;
        _activePage = _activeTutorial.pageList[_currentPage];

        LoadPage();
    }

    public void PreviousPage() {
        // if current page is 0
        if (_currentPage <= 0) {
            return;
        }
        --_currentPage;
        // Assumes a section is active. _currentPage is only above zero after pages have been
        // loaded.
        _activePage = _activeTutorial.pageList[_currentPage];

        LoadPage();
    }

    public void BackbuttonPressed() {

        //init transition
        Transition trans = gameObject.AddComponent<Transition>();
        trans.Initialize(false, "mainmenu");
    }

    public void PageButtonClicked(string buttonFileName) {
        // if button file name cannot be found
        if (_activePage.buttonList.ContainsKey(buttonFileName) == false) {
            return;
        }

        string nextPageName = _activePage.buttonList[buttonFileName];

        // if valid, find the next page in the page list and load it
        for (int i = 0; i <= _activeTutorial.pageList.Count - 1; i++) {
            TutorialPage page = _activeTutorial.pageList[i];
            if (page.name == nextPageName) {
                _activePage = page;
                _currentPage = i;
                LoadPage();
                break;
            }
        }
    }
    #endregion

    #region Loading Page content, buttons, nav buttons

    /// <summary>
    /// Only page-owned objects are destroyed. Tabs, arrows and the back button in _buttonInUI
    /// persist across pages.
    /// </summary>
    private void ClearPage() {
        foreach (Sprite2D spr in _pageAssets) {
            spr.DestroySprite();
        }
        _pageAssets.Clear();

        foreach (Text txt in _pageTexts) {
            txt.DestroyText();
        }
        _pageTexts.Clear();

        foreach (Button btn in _buttonInPage) {
            btn.DestroySprites();
        }
        _buttonInPage.Clear();
    }
    private void LoadSection() {
        // Every section needs at least one page, or this index throws.
        _activePage = _activeTutorial.pageList[0];
        _currentPage = 0;
        LoadPage();
    }

    private void LoadPage() {
        // clear uncessary page objects from the previous page
        ClearPage();

        // Loading UIBackground
        List<XmlNode> backgroundXMLList = XMLParser.ParseXMLByElementName(
                "Images/HowToBury/" + _activeTutorial.name + "/" + _activePage.name,
                "Canvas",
                "Rectangle"
            );


        // reset start layer number
        _layerNumber = _pageStartLayerNumber;

        foreach (XmlNode oneNode in backgroundXMLList) {
            XMLNodeDetails det = XMLParser.GetNodeDetails(oneNode);

            //if text field is name
            if (ProcessText(det, _activeTutorial.name + '_')) {
                continue;
            }

            // create the background texture
            Sprite2D texture = new Sprite2D();
            texture.InitSprite(det._name, "Images/HowToBury/" + _activeTutorial.name + "/" + det._filename);
            texture.SetPosition(det._x, det._y, det._width, det._height, false);
            texture.SetZPosition(_layerNumber);
            _pageAssets.Add(texture);
            ++_layerNumber;

            ProcessPageLink(det, texture);
        }

        // load navigational arrow buttons
        LoadNavArrows();
    }

    private void LoadNavArrows() {
        // if there's only one page, disable both nav arrows
        if (_activeTutorial.pageList.Count == 1) {
            _leftNavButton.SetVisible(false);
            _leftDisabledButton.SetVisible(false);
            _rightNavButton.SetVisible(false);
            _rightDisabledButton.SetVisible(false);
        } else {
            // checks if current page is the first page
            // visible state is opposite to disabled state
            // therefore hide arrow button if its disabled
            Boolean disabled = _currentPage <= 0;
            _leftNavButton.SetVisible(!disabled);
            _leftDisabledButton.SetVisible(disabled);

            // checks if current page is the last page
            // visible state is opposite to disabled state
            // therefore hide arrow button if its disabled
            disabled = _currentPage >= _activeTutorial.pageList.Count - 1;
            _rightNavButton.SetVisible(!disabled);
            _rightDisabledButton.SetVisible(disabled);
        }
    }
    #endregion

    #region Inputs 
    /// <summary>
    /// UI buttons are checked before page buttons, and the first button that handles the press
    /// consumes it.
    /// </summary>
    public bool MouseDown(float x, float y) {
        foreach (Button btn in _buttonInUI) {
            if (btn.MouseDown(x, y)) {
                return true;
            }
        }
        foreach (Button btn in _buttonInPage) {
            if (btn.MouseDown(x, y)) {
                return true;
            }
        }
        return false;
    }

    public void MouseMove(float x, float y) {
        foreach (Button btn in _buttonInUI) {
            btn.MouseMove(x, y);
        }
        foreach (Button btn in _buttonInPage) {
            btn.MouseMove(x, y);
        }
    }

    public bool MouseUp(float x, float y) {
        foreach (Button btn in _buttonInUI) {
            if (btn.MouseUp(x, y)) {
                return true;
            }
        }
        foreach (Button btn in _buttonInPage) {
            if (btn.MouseUp(x, y)) {
                return true;
            }
        }
        return false;
    }

    void Update() {
         // Input is not polled while a scene transition runs, so clicks during a fade cannot start
         // a second transition or change the page.
         if(Singleton.GetInstance()._transitioning) {
            return ;
        }

        Singleton.GetInstance()._inputManager.MouseMove();
        Singleton.GetInstance()._inputManager.MouseDown();
        Singleton.GetInstance()._inputManager.MouseUp();
    }
    #endregion
}
