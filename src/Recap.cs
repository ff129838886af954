/*
 * Builds and runs the end-of-level recap window, which shows the previous, new and extra cash and
 * a continue button. The constructor pauses movements and captures the stored score for the
 * current level and the running total. CreateReplayRecap reads layout rectangles from an XML
 * resource and turns each one into a button, a text or a sprite, all parented to one window object
 * whose WindowMovement animates entry. The continue button starts the leave animation, and its
 * callback hides the window and moves to the next level. Mouse events are forwarded to the
 * buttons.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

class Recap : InputHandler
{
    public List<Button> buttons;
    private GameObject _backgroundGroup;
    /// <summary>
    /// Depth counter, raised by 0.01 per element so that each element gets its own z;
    /// CreateReplayRecap replaces the start value.
    /// </summary>
    private float _layerNumber = 300f;
    public int _prevScore;
    private int _currentScore;

    public UIManager _uiManager;
    private WindowMovement _movement;

    public Recap()
    {
        buttons = new List<Button>();
        Singleton.GetInstance().PauseMovements();
        string town = Singleton.GetInstance()._playerData.GetLevelNames()[Singleton.GetInstance()._currentTown];
        // Subtracting 1 turns _currentLevelInTown into the list index; if it is 0, the index is -1
        // and GetScoreAtLevel returns 0.
        _prevScore = Singleton.GetInstance()._playerData.GetScoreAtLevel(town, Singleton.GetInstance()._currentLevelInTown - 1);
        _currentScore = Singleton.GetInstance()._currentLevel.GetTotal();
    }
    public void CreateReplayRecap()
    {
        _backgroundGroup = new GameObject();
        _backgroundGroup.name = "ReplayRecapWindow";
        Singleton.GetInstance()._uiManager.GetResultIcon();

        _movement = _backgroundGroup.AddComponent<WindowMovement>();
        _movement.Start();
        // HideWindow is registered as the call to make when the window leaves.
        _movement.SetCallbackOnLeave("HideWindow", this, null);

        const string xml_base = "Images/LevelDetails/LevelRecap/replayrecap";
        const string xml_parentname = "Canvas";
        const string xml_node = "Rectangle";
        List<XmlNode> uielements = XMLParser.ParseXMLByElementName(xml_base, xml_parentname, xml_node);
        _layerNumber = ConsVariable.UILevelRecapLayer;
        foreach (XmlNode n in uielements)
        {
            XMLNodeDetails node_det;
            node_det = XMLParser.GetNodeDetails(n);

            // The order of the tests matters: a name with "button" and an underscore becomes a
            // button, a name with "text_" becomes a text, and anything else, including names those
            // methods reject, becomes a sprite.
            if (CreateButton(node_det))
            {
                continue;
            }

            if (CreateText(node_det))
            {
                continue;
            }

            Sprite spr_det = CreateSprite(node_det);

            //always create from top left
            spr_det.GetGameObject().transform.parent = _backgroundGroup.transform;

            // For names containing "black", the rectangle is applied again after the sprite has
            // been moved under the window object.
            if (node_det._name.Contains("black"))
            {
                spr_det.SetPosition(node_det._x, node_det._y, node_det._width, node_det._height);
            }

            _movement.AddSpriteToWindow(spr_det);
        }
        // Entry starts only after every element has been registered with the window.
        _movement.StartEntry();
    }

    private Sprite CreateSprite(XMLNodeDetails det)
    {
        Sprite spriteButton = null;
        if (det == null)
            return spriteButton;

        string folder = "Images/LevelDetails/LevelRecap/";
        string image = det._filename;
        spriteButton = new Sprite();
        spriteButton.InitSprite(det._name, folder + image, null);
        spriteButton.SetPosition(det._x, det._y, det._width, det._height);
        // Sprites sit 0.1 above the counter, while buttons and texts use +1.0, which keeps them on
        // a separate depth band.
        spriteButton.SetZPosition(_layerNumber + 0.1f);
        _layerNumber += 0.01f;

        return spriteButton;
    }

    private bool CreateButton(XMLNodeDetails det)
    {
        if (!det._name.Contains("button"))
            return false;

        // The second underscore-separated part names the object and is passed to Button, e.g.
        // "recapbutton1_continue" gives "continue".
        string[] node_split = det._name.Split('_');
        if (node_split.Length < 2)
        {
            return false;
        }

        _layerNumber += 0.01f;

        GameObject button_obj = new GameObject();
        button_obj.name = "button-" + node_split[1];

        Button button = new Button(det._name, node_split[1], new Vector2(det._x, det._y), new Vector2(det._width, det._height),
                            _layerNumber + 1.0f, button_obj, "FontChizz38");

        // Names containing "longbutton" get their label moved by 3.
        if(det._name.Contains("longbutton"))
        {
            button._textYOffset = 3.0f;
        }

        SetCallBackForButton(button, det._name);

        button_obj.transform.parent = _backgroundGroup.transform;

        buttons.Add(button);
        _movement.AddButtonToWindow(button);

        return true;
    }

    private bool CreateText(XMLNodeDetails det)
    {
        if (!det._name.Contains("text_"))
            return false;

        string[] node_split = det._name.Split('_');
        if (node_split.Length < 2)
        {
            return false;
        }

        Text tx = new Text();
        String text = "text here";
        if( det._name.Contains("value"))
        {
            // "value" texts are numbers computed from the captured scores rather than table
            // strings.
            text = CreateTextValue(det._name);
            tx.TextWithOutline(text, _backgroundGroup, "FontChizz28", TextWrapMode.NONE, 100, 1.0f);
            tx.SetColor(ConsVariable.darkbrown, ConsVariable.darkyellow);
        }
        else
        {
        	// Other texts look up the string table by the second name part, e.g.
        	// "text_recap_title" looks up "recap" and uses the larger font.
        	text = Singleton.GetInstance()._stringManager.GetStringFromTable(node_split[1]);
            if(det._name.Contains("title"))
            {
            	tx.TextWithOutline(text, _backgroundGroup, "FontChizz38", TextWrapMode.NONE, 100, 1.0f);
            }
            else
            {
            	tx.TextWithOutline(text, _backgroundGroup, "FontChizz28", TextWrapMode.NONE, 100, 1.0f);
            }
        }

        // The XML y is measured from the top, and the text is placed at the rectangle's centre
        // with y flipped, e.g. y = 100, height = 40 gives SCREEN_HEIGHT - 120.
        tx.SetPosition(det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2), _layerNumber + 1.0f);
        tx._width = det._width;
        tx._height = det._height;

        _layerNumber += 0.01f;
        _movement.AddTextToWindow(tx);
        return true;
    }

    //note that this works only for recap-score box
    private string CreateTextValue(string text)
    {
        String newText = "0";
        if (text.Contains("extraearned"))
        {
            // Extra cash is clamped at zero, e.g. a previous 30 and current 50 gives 20, while a
            // previous 50 and current 30 gives 0.
            int cash_earned = _currentScore - _prevScore;
            if (cash_earned < 0)
                cash_earned = 0;
            newText = cash_earned.ToString();
        }
        else if (text.Contains("newcash"))
        {
            newText = _currentScore.ToString();
        }
        else
        {
            // Any other value text shows the previous score.
            newText = _prevScore.ToString();
        }
        return newText;
    }

    public void SetCallBackForButton(Button button, string name)
    {
        if (name.Contains("recapbutton1"))
        {
            button.SetActionUponClick("ClickedContinue", this);
        }
    }

    public void ClickedContinue()
    {
        _movement.StartLeave();
    }
    
    public void HideWindow()
    {
        _backgroundGroup.SetActiveRecursively(false);
        Singleton.GetInstance()._uiManager.GotoNextLevel();
    }

    public bool MouseDown(float x, float y)
    {
        //insert hook for click score board
        if (_uiManager != null && _uiManager._animateScore)
        {
            // A click during the score animation snaps the tally to its target, and the same click
            // is still passed on to the buttons.
            _uiManager._animateScore = false;
            _uiManager._currentScore = _uiManager._targetScore;
            Singleton.GetInstance().PlaySFX("collectcash",false);
            _uiManager._scoreTallyText.SetText(_uiManager._currentScore.ToString("$#,0"));
        }

        bool bhit = false;
        // Stops at the first button that reports a hit; the result is that of the last button
        // tested.
        foreach (Button button in buttons)
        {
            bhit = button.MouseDown(x, y);
            if (bhit)
                break;
        }
        return bhit;
    }

    public bool MouseUp(float x, float y)
    {
        bool bhit = false;
        foreach (Button button in buttons)
        {
            bhit = button.MouseUp(x, y);
            if (bhit)
                break;
        }
        return bhit;
    }

    public void MouseMove(float x, float y)
    {
        foreach (Button button in buttons)
        {
            button.MouseMove(x, y);
        }
    }
}
