/*
 * Builds an achievement popup from an XML layout and runs its show, timed hide and cleanup.
 * Initialize makes a group object with a WindowMovement, whose entrance and leave callbacks point
 * at ShowText and HideWindow. Each layout rectangle becomes a text or a sprite that moves with the
 * window. SetupAchievement sets the text, starts the entry movement with the texts hidden, and
 * starts a Countdowntimer that calls HideTransition, which hides the texts and starts the leave
 * movement. HideWindow deactivates the group and may run a parent's callback by reflection.
 * Initialize must run first, since the other methods use the group, movement and texts it creates.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class AchievementPopup
{
    private GameObject _backgroundGroup;
    private List<Sprite2D> _sprList = new List<Sprite2D>();
    private GameObject _timer;
    private Text _achievementText;   // achievement text
    private Text _title;
    /// <summary>
    /// Initialize overwrites this value. Each sprite or text created afterwards raises it by 0.01,
    /// so later elements get distinct depths.
    /// </summary>
    private float _layerNumber = 100f;

    private AchievementDetails _achievement;
    private WindowMovement _movement;

    /// <summary>
    /// True from ShowWindow until HideWindow runs.
    /// </summary>
    public bool _active;

    private object _parent;
    /// <summary>
    /// SetCallback sets these, and InvokeCallback reads them. The callback is looked up by method
    /// name on the parent object.
    /// </summary>
    private bool _hasCallback = false;
    private string _callbackFunction = "";    

    public AchievementPopup()
    { 
    }

    public void Initialize(AchievementDetails achievement)
    {
        _achievement = achievement;

        _backgroundGroup = new GameObject();
        _backgroundGroup.name = "AchievementsPopups";
        _layerNumber = ConsVariable.UIAchievementLayer;

        _movement = _backgroundGroup.AddComponent<WindowMovement>();
        _movement.Start();
        // Method names are passed as strings that match HideWindow and ShowText below, so renaming
        // either method breaks this link.
        _movement.SetCallbackOnLeave("HideWindow", this);
        _movement.SetCallbackOnEntrance("ShowText", this);

        List<XmlNode> list = XMLParser.ParseXMLByElementName("Images/Popups/Achievements/achievement_popup", "Canvas", "Rectangle");

        foreach (XmlNode node in list)
        {
            XMLNodeDetails nodeDetails = XMLParser.GetNodeDetails(node);

            // Icon rectangles are kept only if their name contains the achievement's item, so one
            // layout can carry icons for many achievements.
            if (nodeDetails._name.Contains("icon") && !nodeDetails._name.Contains(_achievement.item))
            { 
                continue;
            }

            // Text rectangles are consumed here and get no sprite.
            if (CreateText(nodeDetails))
            {
                continue;
            }

            Sprite2D spr = CreateSprite(nodeDetails);
            _sprList.Add(spr);
            spr.GetGameObject().transform.parent = _backgroundGroup.transform;

            // add to movement so all sprites move together
            _movement.AddSprite2DToWindow(spr);
        }

        // Starts hidden. This also calls InvokeCallback, which does nothing unless SetCallback ran
        // before Initialize.
        HideWindow();
    }

    public void DestroyPopup()
    {
        if (_achievementText != null)
        {
            _achievementText.DestroyText();
        }

        if (_title != null)
        {
            _title.DestroyText();
        }

        if (_sprList != null)
        {
            foreach (Sprite2D spr in _sprList)
            {
                spr.DestroySprite();
            }
            _sprList.Clear();
        }
    }

    private Sprite2D CreateSprite(XMLNodeDetails det)
    {
        Sprite2D spr = null;

        if (det == null)
        {
            return spr;
        }

        string StartAchievement = det._filename;

        spr = new Sprite2D();
        spr.InitSprite(det._name, "Images/Popups/Achievements/" + StartAchievement);
        spr.SetPosition(det._x, det._y, det._width, det._height);
        // The sprite sits 0.1 past the current layer, and the layer then grows. For example, with
        // layer L the first sprite gets L+0.1 and the second gets L+0.11.
        spr.SetZPosition(_layerNumber + 0.1f);
        _layerNumber += 0.01f;

        return spr;      
    }

    private bool CreateText(XMLNodeDetails det)
    {
        // Only names containing "text_" become texts. After splitting on '_', the second segment
        // is the string-table key used for the title.
        if (!det._name.Contains("text_"))
        {
            return false;
        }

	    string[] name = det._name.Split('_');
	    if (name.Length < 2)
	    {
	        return false;
        }
        
        Text txt = new Text();        

        // Placeholder text that SetupAchievement later replaces for the body text.
        string log = "achievement";
        if (det._name.Contains("achievementtitle"))
        {
            log = Singleton.GetInstance()._stringManager.GetStringFromTable(name[1]);

            // achievement title
            txt.NormalText(log, _backgroundGroup, "FontChizz26", TextWrapMode.RESIZE, det._width);
	        txt.SetTextWithResize(log);
            txt.SetColor(ConsVariable.lightyellow);
            _title = txt;
        }
        else
        {
            // achievement text
            txt.NormalText(log, _backgroundGroup, "FontChizz28", TextWrapMode.RESIZE, det._width);
            txt.SetColor(new Color(0.6f, 0.8f, 0.08f));
            _achievementText = txt;
        }

        // Layout y runs down from the top, so it is changed to a centre measured from the bottom.
        // For example, y 100 with height 40 gives SCREEN_HEIGHT − 120. Depth is the layer plus 1,
        // clear of the sprites' +0.1 offsets.
        txt.SetPosition( det._x + det._width / 2, ConsVariable.SCREEN_HEIGHT - (det._y + det._height/2),
                                                 _layerNumber+1);
        txt._width = det._width;
        txt._height = det._height;

        _layerNumber += 0.01f;

        return true;
    }

    public void HideTransition()
    {
        // Assumes the layout produced both a title and a body text. Otherwise these calls
        // dereference null.
        _achievementText.SetVisible(false);
        _title.SetVisible(false);
	    _movement.StartLeave();
    }

    public void HideWindow()
    {
        _backgroundGroup.SetActiveRecursively(false);

        _active = false;
        InvokeCallback();
    }

    public void ShowWindow()
    {
        _active = true;
	    // The texts stay hidden during entry, and ShowText reveals them when the entrance movement
	    // calls back.
	    _movement.StartEntry();
        _backgroundGroup.SetActiveRecursively(true);

        _achievementText.SetVisible(false);
        _title.SetVisible(false);
    }

    public void ShowText()
    {
        _achievementText.SetVisible(true);
        _title.SetVisible(true);
    }

    public void SetupAchievement(string text)
    {              
        _achievementText.SetTextWithResize(text);
        ShowWindow();
        CreateTimer();
    }

    private void CreateTimer()
    {
        // The timer GameObject is created once and reused, and a Countdowntimer component is added
        // on each call.
        if (_timer == null)
        {
            _timer = new GameObject();
            _timer.name = "timerAchievementPopup";
        }

        Countdowntimer timerComp = _timer.AddComponent<Countdowntimer>();
        timerComp.Initialize(ConsVariable.AchievementPopupTime, "HideTransition", _timer, this);

        timerComp._allowPause = false; // no timer pausing in achievements.
        _timer.GetComponent<Countdowntimer>().StartTimer();
    }

    public void SetCallback(string cback, object parent)
    {
        _callbackFunction = cback;
        _parent = parent;
        _hasCallback = true;
    }

    public void InvokeCallback()
    {
        // Does nothing unless SetCallback was given a non-null parent.
        if (!_hasCallback || _parent == null)
        {
            return;
        }

        // Type.GetMethod(string) finds only public methods and throws AmbiguousMatchException if
        // the name is overloaded. Invoking with null arguments requires a method with no
        // parameters.
        MethodInfo mi = _parent.GetType().GetMethod(_callbackFunction);

        if (mi != null)
        {
            mi.Invoke(_parent, null);
        }
        else
        {
            Debug.Log("ERROR: NULL METHOD IN CALLBACK");
        }
    }
}
