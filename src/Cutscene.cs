/*
 * Plays one XML-driven cutscene whose file name comes from the Singleton and then hands off to the
 * scene mapped to it. Start loads the transition map, frames and timed captions through
 * Initialize, marks the cutscene completed in the active profile and builds the skip and continue
 * buttons. Update adds up elapsed time in milliseconds, starts each frame once its start time
 * passes and shows captions whose showAt has passed for the last-loaded frame. A caption can pause
 * playback through TriggerPause until the continue button calls NextTextTransition. Any finished
 * frame or the skip button leads to EndCutScene, which must read the Singleton's cutscene name
 * before clearing it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;


internal class Cutscene : MonoBehaviour
{
    /// <summary>
    /// Index of the caption currently being handled; -1 means none, which lets Update scan for
    /// captions that are due.
    /// </summary>
    private int _textIndex ;
    private Dictionary<string, string> _nxtSceneMap = new Dictionary<string, string>();
    private Dictionary<string, CutSceneFrame> _frames = new Dictionary<string, CutSceneFrame>();
    private Dictionary<string, List<CutsceneText>> _cutsceneTexts = new Dictionary<string, List<CutsceneText>>(); 
    /// <summary>
    /// Seconds of unpaused playback since the cutscene began; Update turns it into milliseconds for
    /// all timing checks.
    /// </summary>
    private float polled;
    /// <summary>
    /// Holds the name of the last frame read in Initialize; only that frame's captions are ever
    /// shown.
    /// </summary>
    private string _playingFrame = string.Empty;
    private Button _skipButton;
    private Button _continueButton;
    private bool _pause;
    private bool _ended;
     
    void Start()
    {
        Transition trans = this.gameObject.AddComponent<Transition>();
        trans.Initialize(true, null);
        _textIndex = -1;

        // Initialize fills _nxtSceneMap here, before EndCutScene can look the cutscene's name up
        // in it.
        Initialize("Images/cinematics/" + Singleton.GetInstance()._cutsceneXML);
        Debug.Log("CUTSCENE Start" + Singleton.GetInstance()._cutsceneXML);

        ProfileManager.GetInstance().GetActiveProfile()._cutsceneCompleted.Add(Singleton.GetInstance()._cutsceneXML);
        ProfileManager.GetInstance().GetActiveProfile().SaveCutscenes();

        //building skip button
        if (_skipButton == null)
        {
            GameObject clickcutscene = new GameObject();
            clickcutscene.name = "skipButton";
            // Skip is placed at y 6 and continue at y 710; both are 160 by 52 on the UI layer.
            _skipButton = new Button("SKIP", "SKIP", new Vector2(850, 6), new Vector2(160f, 52f), ConsVariable.UILayerNumer, clickcutscene, "FontChizz38");
            _skipButton.SetActionUponClick("EndCutScene", this);
        }
        if (_continueButton == null)
        {
            GameObject clkcnt = new GameObject();
            clkcnt.name = "continueButton";
            _continueButton = new Button("CONTINUE", "CONTINUE", new Vector2(850, 710), new Vector2(160f, 52f), ConsVariable.UILayerNumer, clkcnt, "FontChizz38");
            _continueButton.SetActionUponClick("NextTextTransition", this);
            _continueButton.SetVisible(false);
        }
        _pause = false;
    }

    public void Initialize(string xml)
    {
        GameObject textCoditions = new GameObject();
        textCoditions.name = "text objects";
        List<XmlNode> transitionLists = XMLParser.ParseXMLByElementName("Images/cinematics/cutscenetransition", "Transitions", "Transition");
        foreach (XmlNode node in transitionLists)
        {
            // Dictionary.Add throws if two transitions share the same "from" name.
            _nxtSceneMap.Add(node.Attributes.GetNamedItem("from").Value, node.Attributes.GetNamedItem("to").Value);
        }

        transitionLists = XMLParser.ParseXMLByElementName(xml, "Intro", "Frame");
        foreach (XmlNode node in transitionLists)
        {
            CutSceneFrame frame = new CutSceneFrame();
            frame.Initialize(node);
            _frames.Add(frame._framename, frame);
            // Overwritten on every pass, so after the loop this names the final Frame element.
            _playingFrame = frame._framename;
        }

        // Captions for every frame in the shared file are loaded, keyed by frame name, whether or
        // not that frame is in this cutscene.
        transitionLists = XMLParser.ParseXMLByElementName("Images/cinematics/textCinematics", "Intro", "Frame");
        foreach (XmlNode frame in transitionLists)
        {

           var frameName = frame.Attributes.GetNamedItem("name").Value;
           _cutsceneTexts.Add(frameName, new List<CutsceneText>());

            foreach (XmlNode node in frame)
            {
                if (node.Name == "Text")
                {
                    XmlAttributeCollection attrCol = node.Attributes;
                    string id = attrCol.GetNamedItem("id").Value;
                    Debug.Log("id: " + id);
                    string text = Singleton.GetInstance()._stringManager.GetStringFromTable(id);
                    // Parsed with the invariant culture, so a decimal point in these attributes
                    // reads the same under any locale.
                    float posX = float.Parse(attrCol.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
                    float posY = float.Parse(attrCol.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
                    float showAt = float.Parse(attrCol.GetNamedItem("showAt").Value, CultureInfo.InvariantCulture);
                    float time = float.Parse(attrCol.GetNamedItem("time").Value, CultureInfo.InvariantCulture); ;

                    Text frameText = new Text();
                    frameText.NormalText(text, textCoditions, id, TextWrapMode.NONE, 100);
                    // The y value is flipped against a 768-pixel height: posY 100 becomes 668.
                    frameText.SetPosition(posX, 768f - posY, 200);
                    frameText.SetVisible(false);
                    frameText.SetColor(Color.white);
                    CutsceneText cutText = new CutsceneText();
                    cutText._text = frameText;
                    cutText._showAt = showAt;
                    // The time attribute is in milliseconds and is stored in seconds, so 2500
                    // becomes 2.5, while showAt stays in milliseconds.
                    cutText._timer = time / 1000.0f;
                    _cutsceneTexts[frameName].Add(cutText);
                }
            }
        }
    }

    void Update()
    {
        // While a transition runs, nothing advances, not even the buttons.
        if (Singleton.GetInstance()._transitioning)
            return;

        //update button stuff
        UpdateButtons();

        if (_pause)
            return;

        polled += Time.deltaTime;
        float polledTime = polled * 1000;

        foreach (CutSceneFrame frame in _frames.Values)
        {
            frame.UpdatePolled(polledTime);
            // _framestartend.x is the frame's start time in milliseconds.
            if (polledTime >= frame._framestartend.x)
            {
                if (!frame._playing)
                    frame.Play();
                else
                    frame.UpdateUnplayed();
            }

            // Any finished frame ends the scene; EndCutScene starts its outgoing transition only
            // once.
            if (frame.FrameFinishedPlaying())
            {
                EndCutScene();
            }
        }

        // Captions are scanned only when none is active; ShowText sets _textIndex, and
        // TriggerPause with no argument resets it to -1.
        if (_textIndex < 0)
        {
            
            if (_cutsceneTexts.ContainsKey(_playingFrame))
            {
                for (int n = 0; n < _cutsceneTexts[_playingFrame].Count; n++)
                {
                    CutsceneText theText = _cutsceneTexts[_playingFrame][n];
                    // Strictly later than showAt, and only captions not yet marked played are
                    // shown.
                    if (polledTime > theText._showAt && theText._played == false)
                    {
                        this.ShowText(n);
                    }
                }
            }
        }
    }

    private void UpdateButtons()
    {
        Vector2 mousePos = Input.mousePosition;
        //update buttons
        _skipButton.MouseMove(mousePos.x, mousePos.y);
        _continueButton.MouseMove(mousePos.x, mousePos.y);

        // A release is handled before a press within the same frame.
        if (Input.GetButtonUp("Fire1"))
        {
            _skipButton.MouseUp(mousePos.x, mousePos.y);
            _continueButton.MouseUp(mousePos.x, mousePos.y);
        }
        if (Input.GetButtonDown("Fire1"))
        {
            _skipButton.MouseDown(mousePos.x, mousePos.y);
            _continueButton.MouseDown(mousePos.x, mousePos.y);
        }
    }

    public void EndCutScene()
    {
        // The guard keeps repeated calls, one per finished frame per Update, from adding more
        // Transition components.
        if (_ended)
            return;
        _ended = true;
        Transition trans = this.gameObject.AddComponent<Transition>();
        // Throws KeyNotFoundException if the cutscene name has no entry in the transition map.
        trans.Initialize(false, _nxtSceneMap[Singleton.GetInstance()._cutsceneXML]);
        Singleton.GetInstance()._cutsceneXML = string.Empty;
    }
    
    void OnDisable()
    {
        Debug.Log(" CLEARING SPACE ");
        // Singleton state is reset whenever this component is disabled.
        Singleton.GetInstance().SinglesReset();
    }

    /// <summary>
    /// Continue button handler: hides the button, resumes playback and fades the caption that
    /// paused it, if its index is valid.
    /// </summary>
    public void NextTextTransition()
    {
        _continueButton.SetVisible(false);
        _pause = false;
        Singleton.GetInstance().GlobalResume();
        if (_cutsceneTexts.ContainsKey(_playingFrame))
        {
            if (_textIndex >= 0 && _textIndex < _cutsceneTexts[_playingFrame].Count)
            {
                _cutsceneTexts[_playingFrame][_textIndex].FadeMe();
            }
        }

    }  
    
    /// <summary>
    /// Moves to the following caption; past the end nothing is shown, but _textIndex stays
    /// incremented.
    /// </summary>
    public void NextText()
    {
        _textIndex++;
        this.ShowText(_textIndex);
        
    }
    
    public void ShowText(int index)
    {
        if (_cutsceneTexts.ContainsKey(_playingFrame))
        {
            if (index >= 0 && index < _cutsceneTexts[_playingFrame].Count)
            {
                _textIndex = index;
                // The caption gets this component and its index so it can call back into this
                // class.
                _cutsceneTexts[_playingFrame][index].process(this, _textIndex);
            }
        }
        
    }
    
    /// <summary>
    /// Shows the continue button, pauses this cutscene and the game globally, and records which
    /// caption caused it; the default of -1 marks no caption as active.
    /// </summary>
    public void TriggerPause(int index = -1)
    {
        _continueButton.SetVisible(true);
        _pause = true;
        Singleton.GetInstance().GlobalPause();
        _textIndex = index;
    }
}
