/*
 * Holds one tutorial step: its string key, hitbox, on-screen text and arrow points. CreateTexts
 * must supply the Text before ActivateText runs. ActivateText looks up the message, reads a
 * two-letter continue marker from its end, then positions, colours and sizes the text by interior
 * mode and key. Destroy releases the hitbox and drops both references.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

class TutorialNode
{
    public string textId = String.Empty;
    public Aabb2 hitbox;
    public Text text;
    public Vector2 textPosition;
    public int nodeNumber;
    public tutorialEventType updatetype;
    public string _eventcommand = "NONE";
    public Vector2 _arrowStart;
    public Vector2 _arrowEnd;
    public int _continueType = 0;
    public int _index = 0;


    public void CreateTexts(Text t)
    {
        text = t;
    }

    public void ActivateText()
    {
        _continueType = 0;
        text.SetPosition(textPosition.x, textPosition.y, ConsVariable.TutorialLayer);
        string message = Singleton.GetInstance()._stringManager.GetStringFromTable(textId);
        // If the key has no string, the text has been positioned but its content is not changed.
        if (message == null)
            return;

        // A "Cc" suffix gives type 1 and "Ce" gives type 2, and the suffix is then removed, e.g.
        // "Tap hereCc" shows "Tap here" with type 1; a message shorter than two characters makes
        // Substring throw.
        string special = message.Substring(message.Length - 2);
        if (special == "Cc")
        {
            _continueType = 1;
        }
        else if (special == "Ce")
        {
            _continueType = 2;
        }
        if (_continueType > 0)
        {
            message = message.Remove(message.Length - 2);
        }
        else
        {
            // Messages without a marker are placed 15 units lower.
            text.SetPosition(textPosition.x, textPosition.y-15.0f, ConsVariable.TutorialLayer);
        }

        if (Singleton.GetInstance()._Interior)
        {
            // Interior mode sets only the width and returns before SetTextWithResize, so the
            // message is not applied in that case.
            text._maxWidth = (int)(210.0f * ConsVariable._ScaleX);
            return;
        }
        else
        {
            if (textId == "tutorial_arrangeB")
            {
                text.SetColor(new UnityEngine.Color(1.0f, 0.949f, 0.0f));
                text.SetPosition(textPosition.x, textPosition.y, ConsVariable.TutorialLayer);
                text._maxWidth = (int)(260.0f * ConsVariable._ScaleX);
            }
            else
            {
                text.SetColor(new UnityEngine.Color(1.0f, 0.949f, 0.0f));
                text.SetPosition(textPosition.x - 30.0f, textPosition.y, ConsVariable.TutorialLayer);
                text._maxWidth = (int)(300.0f * ConsVariable._ScaleX);
            }
        }

        text.SetTextWithResize(message);
    }
    public void ChangeHitBox(Aabb2 newHitBox)
    {
        hitbox = newHitBox;
    }
    public void Destroy()
    {
        if (hitbox != null)
        {
            hitbox.Destroy();
        }
        hitbox = null;
        text = null;

    }
}
