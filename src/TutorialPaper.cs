/*
 * Shows a tutorial bubble built from an XML layout under a given parent: one outlined text plus
 * sprites. Every layout rectangle is stored in _rectangles in layout order. Sprite i is placed
 * with rectangle i, and the last rectangle is treated as the text's, so the pairing holds only
 * when the text rectangle comes last. SetPosition places everything relative to the text's centre.
 * Update runs two per-frame animations: a finger bob that steps through the sprites, and a fade
 * through four states. SetText and SetVisible start these animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class TutorialPaper
{
    private GameObject _groupObject = new GameObject();
    private List<Sprite2D> _sprites = new List<Sprite2D>();
    private Text _text;

    private float _fingerTimer;
    /// <summary>
    /// Index of the sprite that is currently bobbing, or -1 for none. Restarts always begin at 1,
    /// so sprite 0 never bobs.
    /// </summary>
    private int _movingFinger = -1;
    private List<Rect> _rectangles = new List<Rect>();
    /// <summary>
    /// Screen offset of the layout origin, computed in SetPosition and added to every rectangle.
    /// </summary>
    private float _startY;
    private float _startX;

    public bool _hasContinue = false;
    public string _continueId = string.Empty;

    // fade states
    private bool _visibility = true;
    private float _fadeTimer;
    /// <summary>
    /// 0 is hidden, 1 is fading in, 2 is fully shown and 3 is fading out.
    /// </summary>
    public int _fadeState = 0;


    public TutorialPaper()
    {
    }

    public void CreateTutorialWindow(GameObject parent)
    {
        _groupObject.name = "tutorial window";
        _groupObject.transform.parent = parent.transform;

        List<XmlNode> list = XMLParser.ParseXMLByElementName("Images/LevelDetails/TutorialWindow/tutoriallayout", "Canvas", "Rectangle");

        foreach ( XmlNode node in list )
        {
            XMLNodeDetails nodeDetails = XMLParser.GetNodeDetails(node);

            if (nodeDetails._name.Contains("text"))
            {
                _text = new Text();

                _text.TextWithOutline("tutorialText", _groupObject, "FontChizz22", TextWrapMode.NEWLINE, nodeDetails._width, 1f);
                _text.SetColor(ConsVariable.tutorialbrown, ConsVariable.tutorialwhite);
                _text.SetPosition(nodeDetails._x + nodeDetails._width/2, ConsVariable.SCREEN_HEIGHT - (nodeDetails._y + nodeDetails._height/2), ConsVariable.TutorialLayer + 0.001f);
                _text.SetVisible(false);

                _hasContinue = false;
            }
            else
            {
                Sprite2D spr = CreateSprite(nodeDetails);
                spr.GetGameObject().transform.parent = _groupObject.transform;
                _sprites.Add(spr);
                spr.SetVisible(false);
            }

            // Every rectangle is recorded here, including the text's.
            _rectangles.Add(new Rect(nodeDetails._x, nodeDetails._y, nodeDetails._width, nodeDetails._height));
        }

        _visibility = false;
        _groupObject.SetActiveRecursively(false);
        _fadeState = 0;
    }

    private Sprite2D CreateSprite(XMLNodeDetails det)
    {
        Sprite2D spr = null;

        if (det == null)
        {
            return spr;
        }

        string addPath = "Images/LevelDetails/TutorialWindow/";
        spr = new Sprite2D();
        spr.InitSprite(det._name, addPath + det._filename);
        spr.SetPosition(det._x, det._y, det._width, det._height);
        // Depth steps by 0.001 per sprite already made. The text uses TutorialLayer + 0.001, the
        // same depth as the second sprite.
        spr.SetZPosition(ConsVariable.TutorialLayer + 0.001f * _sprites.Count);

        return spr;
    }

    public void SetText(string s)
    {
        // The last two characters are read as a code. "Cc" or "Ce" is stripped and remembered, so
        // "Tap hereCc" shows "Tap here" with _continueId "Cc". Strings shorter than two characters
        // make Substring throw.
        string code = s.Substring(s.Length - 2);

        if (code == "Cc" || code == "Ce")
        {
            _hasContinue = true;
            _continueId = code;
            s = s.Remove(s.Length - 2);
        }
        else
        {
            _hasContinue = false;
            _continueId = string.Empty;            
        }

        _text.SetTextWithResize(s);
        // Restarts the finger sequence at sprite 1 without resetting _fingerTimer.
        _movingFinger = 1;
    }

    public void SetPosition(float x, float y)
    {
        Rect last = _rectangles[_rectangles.Count - 1];

        _text.SetPosition(x, y);
        // (x, y) is the text centre with y measured up. The offset removes half the text rectangle
        // and its layout position. For example, a text rectangle at x 50, width 200, with x = 400
        // gives _startX 250, so a rectangle at layout x 50 lands at 300.
        float newStartX = x - last.width/2f - last.x;
        float newStartY = ConsVariable.SCREEN_HEIGHT - y - last.height/2f - last.y;

        // if the position changed while visible, restart the fade in
        if (_startX != newStartX || _startY != newStartY)
        {
            if (_visibility)
            {
                // Forcing state 0 makes SetVisible(true) restart the fade from nearly transparent.
                _fadeState = 0;
                SetVisible(true);
            }
        }

        _startX = newStartX;
        _startY = newStartY;

        for (int i = 0; i < _sprites.Count; i++)
        {
            _sprites[i].SetPosition(_startX + _rectangles[i].x, _startY + _rectangles[i].y, _rectangles[i].width, _rectangles[i].height);            
        }
    }

    public void SetVisible( bool val )
    {
        if (val)
        {
            _movingFinger = 1;
            _fingerTimer = 0f;
        }

        // A hide request counts only while fading in or shown. Hiding while already hidden or
        // fading out is ignored.
        if ( val == false && (_fadeState == 1 || _fadeState == 2))
        {
            _fadeState = 3;
            _fadeTimer = 0f;
            _text.SetVisible(false);
        }
        else if (val == true && (_fadeState == 0 || _fadeState == 3))
        {
            _fadeState = 1;
            _fadeTimer = 0f;

            // set alpha to low value 
            _visibility = true;
            _groupObject.SetActiveRecursively(true);
            SetAlpha(0.001f);
            _text.SetVisible(false);
        }
    } 

    /// <summary>
    /// Skips the fade and sets the state directly. It leaves the text visibility and sprite alpha
    /// unchanged.
    /// </summary>
    public void ForceSetVisiblity(bool val)
    {
        _visibility = val;
        _groupObject.SetActiveRecursively(val);

        if (val)
        {
            _fadeState = 2;
        }
        else
        {
            _fadeState = 0;
        }
    }

    public bool GetVisibile()
    {
        return _visibility;
    }

    public void Destroy()
    {
        foreach (Sprite2D spr in _sprites)
        {
            spr.DestroySprite();
        }

        if (_text != null)
        {
            _text.DestroyText();
        }

        _rectangles.Clear();
        _sprites.Clear();

        GameObject.Destroy(_groupObject);
    }

    /// <summary>
    /// Moves down from the text centre by half the text rectangle's height, giving the lower edge
    /// of the text area.
    /// </summary>
    public Vector2 GetCCTextPosition()
    {
        Vector2 pos = _text.GetPosition();
        pos.y -= _rectangles[_rectangles.Count - 1].height/2f;
        return pos;
    }
   
    public void Update()
    {
        // moving finger stuff
        if (_visibility && _movingFinger > 0)
        {
            float delta = Time.deltaTime;
            // Each bob lasts 2 × UPTIME. The offset grows linearly to MOVEY and back, so it is 10
            // at 0.06s, 20 at 0.12s and 10 at 0.18s. At 0.24s the sprite returns to rest and the
            // next sprite starts.
            float UPTIME = 0.12f;
            float MOVEY = 20f;

            _fingerTimer += delta;

            if (_fingerTimer < UPTIME)
            {
                _sprites[_movingFinger].SetPosition(_rectangles[_movingFinger].x + _startX, _rectangles[_movingFinger].y + _startY - MOVEY * (_fingerTimer)/UPTIME, _rectangles[_movingFinger].width, _rectangles[_movingFinger].height);
            }
            else if (_fingerTimer < 2 * UPTIME)
            {
                _sprites[_movingFinger].SetPosition(_rectangles[_movingFinger].x + _startX, _rectangles[_movingFinger].y + _startY - MOVEY * (2 * UPTIME - _fingerTimer) / UPTIME, _rectangles[_movingFinger].width, _rectangles[_movingFinger].height);
            }
            else
            {
                _sprites[_movingFinger].SetPosition(_rectangles[_movingFinger].x + _startX, _rectangles[_movingFinger].y + _startY, _rectangles[_movingFinger].width, _rectangles[_movingFinger].height);

                _fingerTimer = 0f;
                _movingFinger++;

                if (_movingFinger >= _sprites.Count)
                {
                    // After the last sprite has bobbed, the sequence stops until SetText or
                    // SetVisible(true) restarts it.
                    _movingFinger = -1;
                }
            }
        }

        // fading stuff
        if (_fadeState == 1 || _fadeState == 3)
        {
            _fadeTimer += Time.deltaTime;
            // Both fades take 0.5s. Fading in sets alpha to t/0.5, so 0.25s gives 0.5.
            float TOTALTIME = 0.5f;

            // catch errors with overflow of time.
            if (_fadeTimer >= TOTALTIME)
            {
                _fadeTimer = TOTALTIME;
            }

            if (_fadeState == 1)
            {
                SetAlpha(_fadeTimer/TOTALTIME);

                if (_fadeTimer >= TOTALTIME)
                {
                    _fadeState = 2;
                    // The text is shown only once the sprites are fully opaque.
                    _text.SetVisible(true);
                }
            }
            else
            {
                SetAlpha(1 - _fadeTimer / TOTALTIME);

                if (_fadeTimer >= TOTALTIME)
                {
                    _fadeState = 0;
                    // At the end of the fade-out, the whole group is deactivated and _visibility
                    // is cleared.
                    ForceSetVisiblity(false);                    
                }
            }
        }
    }

    public void SetAlpha(float alpha)
    {
        foreach ( Sprite2D spr in _sprites)
        {
            spr.SetAlpha(alpha);
        }
    }
}
