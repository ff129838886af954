/*
 * Plays a scripted popup that is described in an XML file. Initialize reads animation clip names,
 * sprite entries and an ordered list of steps, and creates hidden sprites under one parent
 * GameObject. Play starts at step 0. PlayCurrentStep runs each step; a step flagged queue moves
 * straight on to the next. Any other step moves on only when its own completion fires: the scale
 * or frame-strip callback, or the alpha, move or wait timer that Update advances each frame. After
 * the last step, End hides or destroys the sprites, may show a level recap, and invokes the
 * callback registered through SetCallback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Globalization;

public class AnimatedPopup
{
    /// <summary>
    /// Target object, public method name and arguments for the reflective call in ProcessCallBack.
    /// </summary>
    private object _callbackParent;
    private string _callback;
    private object[] _param;

    /// <summary>
    /// Counts every Popup entry, including black_background and unknown types, and is added to
    /// ConsVariable.MiniGamesLogoEnd to give each later sprite a higher z value.
    /// </summary>
    private int _layer;
    private GameObject _parent;

    /// <summary>
    /// State of the single active alpha fade; _alphaQueue tells OnAlphaEnd whether the step already
    /// advanced when it was queued.
    /// </summary>
    private NumericProcess _numericProcess;
    private Sprite2D _alphaSprite;
    private bool _alphaQueue;

    private NumericProcess _waitTimer;

    private NumericProcess _moveTimer;
    private Sprite2D _moveSprite;
    private bool _moveQueue;
    private Sprite bgSprite;

    /// <summary>
    /// Keyed by the image file name or the xml name, which is what a step's name refers to; a
    /// duplicate key makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<string, Sprite2D> _imageList;
    private Dictionary<string, AnimatedSprite2D> _animationList;
    private List<AnimatedPopupStep> _animationSteps;
    /// <summary>
    /// Exists only during Initialize, so LoadAnimatedUnity can look up clips by name.
    /// </summary>
    private Dictionary<string, AnimationClip> _animationClips;

    private int _currentStep;
    /// <summary>
    /// Set between Play and End; Play does nothing while it is true.
    /// </summary>
    public bool _active;

    private int _endZombieCount;
    private int _endResult;
    private bool _showRecap;
    private bool _autoDestroy = true;
    public  AnimatedPopup() { }

    public void Initialize(string name, bool autoDestroy = true)
    {
        _autoDestroy = autoDestroy;
        _parent = new GameObject();
        _parent.name = "AnimatedPopup";

        //load animation clips
        _animationClips = new Dictionary<string, AnimationClip>();
        // Clips are loaded before the sprites because animated_unity entries attach them by name;
        // a missing clip only logs a warning.
        List<XmlNode> nodeList = XMLParser.ParseXMLByElementName("Images/Popups/Animated/"+name, "AnimationClips", "Clip");
        foreach (XmlNode node in nodeList)
        {
            string clipname = node.Attributes.GetNamedItem("name").Value;
            AnimationClip animationClip = (AnimationClip)Resources.Load("Animation/Popups/" + clipname, typeof(AnimationClip));
            if (animationClip == null)
            {
                Debug.LogWarning("Could not find animation clip " + clipname);
            }
            else
            {
                _animationClips.Add(clipname, animationClip);
            }
        }

        _imageList = new Dictionary<string, Sprite2D>();
        _animationList = new Dictionary<string, AnimatedSprite2D>();
        nodeList.Clear();
        nodeList = XMLParser.ParseXMLByElementName("Images/Popups/Animated/" + name, "Popup", "Sprite");

        _layer = 0;
        // Sprite order in the XML sets the layer, so later entries draw at a higher z.
        foreach (XmlNode node in nodeList)
        {
            if (node.Attributes.GetNamedItem("type").Value == "animated")
            {
                LoadAnimatedSprite(node, name);
            }
            else if (node.Attributes.GetNamedItem("type").Value == "image")
            {
                LoadImageSprite(node, name);
            }
            else if (node.Attributes.GetNamedItem("type").Value == "animated_unity")
            {
                LoadAnimatedUnity(node, name);
            }
            else if (node.Attributes.GetNamedItem("type").Value == "black_background")
            {
                SetBlackBackground();
            }
            _layer++;
        }

        // Steps keep their XML order; _currentStep indexes this list.
        _animationSteps = new List<AnimatedPopupStep>();
        nodeList.Clear();
        nodeList = XMLParser.ParseXMLByElementName("Images/Popups/Animated/" + name, "Steps", "Animation");
        foreach (XmlNode node in nodeList)
        {
            AnimatedPopupStep step = new AnimatedPopupStep();
            step.SetValues(node);
            _animationSteps.Add(step);
        }

        // Clips have already been added to the sprites' Animation components, so the lookup table
        // is dropped.
        _animationClips.Clear();
        _animationClips = null;
    }

    private void LoadAnimatedSprite(XmlNode node, string name)
    {
        string xmlname = node.Attributes.GetNamedItem("xml").Value;
        float x = float.Parse(node.Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
        float y = float.Parse(node.Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
        // The frames and the timeline XML come from the popup's folder under the xml name.
        Filmstrip fm = new Filmstrip("Images/Popups/Animated/" + name + "/xml/" + xmlname, "Images/Popups/Animated/" + name + "/" + xmlname, true, false);

        AnimatedSprite2D animation = new AnimatedSprite2D(name, fm.GetSprites());
        animation.GetAnimationController().SetTimelines(fm._maptimelines);
        // Stays inactive until a play or play_batch step activates it.
        animation.GetAnimationGroup().SetActiveRecursively(false);
        animation.SetZPosition(ConsVariable.MiniGamesLogoEnd + _layer);
        animation.GetAnimationGroup().transform.parent = _parent.transform;
        animation._centers = fm._centers;
        animation.SetBottomPosition(x, y, true);

        _animationList.Add(xmlname, animation);
    }

    /// <summary>
    /// Returns the sprite so LoadAnimatedUnity can add an Animation component to the same object.
    /// </summary>
    private Sprite2D LoadImageSprite(XmlNode node, string name)
    {
        Sprite2D image = new Sprite2D();
        string imagename = node.Attributes.GetNamedItem("image").Value;
        image.InitSprite("popup-" + name, "Images/Popups/Animated/" + name + "/" + imagename);
        float x = float.Parse(node.Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
        float y = float.Parse(node.Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);

        image.SetBottomPosition(x, y);
        image.SetZPosition(ConsVariable.MiniGamesLogoEnd + _layer);
        image.SetParentTransform(_parent);
        image.SetVisible(false);

        _imageList.Add(imagename, image);
        return image;
    }

    private void LoadAnimatedUnity(XmlNode node, string name)
    {
        Sprite2D image = LoadImageSprite(node, name);
        image.GetGameObject().AddComponent<Animation>();
        // playAutomatically is off, so clips run only when a play_clip step calls Play.
        image.GetGameObject().animation.playAutomatically = false;
        foreach (XmlNode clip in node.ChildNodes)
        {
            string clipname = clip.Attributes.GetNamedItem("name").Value;
            if (!_animationClips.ContainsKey(clipname))
            {
                Debug.LogWarning("Could not find animation clip " + clipname);
            }
            else
            {
                image.GetGameObject().animation.AddClip(_animationClips[clipname], clipname);
            }
        }
    }

    /// <summary>
    /// A black sprite sized 1024x768 on the UI layer; it stays hidden until Play shows it.
    /// </summary>
    private void SetBlackBackground()
    {
        bgSprite = new Sprite();
        bgSprite.InitSprite("popup-bg", "Images/Popups/Animated/black");

        bgSprite.SetPosition(0, 0, 1024, 768);
        bgSprite.ScaleSprite(512f);
        bgSprite.SetZPosition(ConsVariable.UILayerNumer);
        bgSprite.SetParentTransform(_parent);
        bgSprite.SetVisible(false);
    }

    public void Play()
    {
        if (_active)
        {
            return;
        }
        // Every run restarts from the first step.
        _currentStep = 0;

        if (bgSprite != null)
            bgSprite.SetVisible(true);
        _active = true;
        PlayCurrentStep();
    }

    private void PlayCurrentStep()
    {
        // Running past the last index (or an empty list) ends the popup.
        if (_animationSteps.Count <= _currentStep)
        {
            End();
            return;
        }
        AnimatedPopupStep step = _animationSteps[_currentStep];

        switch (step.type)
        {
            case AnimatedPopupType.hide: _imageList[step.name].SetVisible(false); break;
            case AnimatedPopupType.show: _imageList[step.name].SetVisible(true); break;
            case AnimatedPopupType.scale: RescaleImage(step); break;
            case AnimatedPopupType.alpha: InterpolateAlpha(step); break;
            case AnimatedPopupType.move: InterpolateImage(step); break;
            case AnimatedPopupType.play: PlayFrameStrip(step); break;
            case AnimatedPopupType.hide_anim: _animationList[step.name].SetVisible(false); break;
            case AnimatedPopupType.play_batch: PlayFrameStripBatch(step); break;
            // Hides every animation named in the step's batch.
            case AnimatedPopupType.hide_batch: foreach (string frame in step.batch) _animationList[frame].SetVisible(false); break;
            case AnimatedPopupType.play_clip: _imageList[step.name].GetGameObject().animation.Play(step.clip, AnimationPlayMode.Queue); break;
            case AnimatedPopupType.play_sfx: Singleton.GetInstance().PlaySFX(step.name, false); break;
            case AnimatedPopupType.wait: StartWaitTimer(step); break;
            // The step's x value is used as the background alpha.
            case AnimatedPopupType.bg_alpha: bgSprite.SetAlpha(step.x); break;

        }
        // A queued step moves on at once by recursion. For example, with steps [show (queued),
        // play], show runs, the index becomes 1, play registers OnFrameStripEnd, and that callback
        // raises the index to 2, which reaches End.
        if (step.queue)
        {
            _currentStep++;
            step.Clear();
            PlayCurrentStep();
        }
    }

    /// <summary>
    /// Order matters: visuals are hidden or destroyed first, then the recap is shown, and the
    /// callback runs last.
    /// </summary>
    private void End()
    {
        _active = false;
        if (bgSprite != null)
            bgSprite.SetVisible(false);
        if (_autoDestroy)
        {
            Destroy();
        }
        else
        {
            // Without auto-destroy, only image sprites are hidden; frame-strip animations keep
            // their current state.
            foreach (Sprite2D sprite in _imageList.Values)
            {
                sprite.SetVisible(false);
            }
        }

        if (_showRecap)
        {
            bool show = true;
            //check if popup was a level fail caused by protect from zombie
            if (Singleton.GetInstance()._protectFromZombieManager != null && Singleton.GetInstance()._protectFromZombieManager._endLevel)
            {
                show = false;
                Singleton.GetInstance()._uiManager.ProtectionFailedRecap();
            }
            if (show)
            {
                Singleton.GetInstance()._uiManager.CreateLevelRecap(_endZombieCount, _endResult);
            }
        }
        ProcessCallBack();
    }

    public void Destroy()
    {
        // Nulling the timers stops Update from driving any step after teardown.
        _numericProcess = null;
        _moveTimer = null;
        _waitTimer = null;
        foreach (AnimatedSprite2D sprite in _animationList.Values)
        {
            sprite.DestroyAnimation();
        }
        _animationList.Clear();
        _animationList = null;

        foreach (Sprite2D sprite in _imageList.Values)
        {
            sprite.DestroySprite();
        }
        _imageList.Clear();
        _imageList = null;
    }

    /// <summary>
    /// Must run every frame; alpha, wait and move steps advance only here.
    /// </summary>
    public void Update()
    {
        UpdateAlphaTimer();
        UpdateWaitTimer();
        UpdateMoveTimer();
    }

    private void RescaleImage(AnimatedPopupStep step)
    {
        Sprite2D sprite2D = _imageList[step.name];
        // Each scale step adds a new InterpolatedScale component to the popup's parent object.
        InterpolatedScale ScaleManager = _parent.AddComponent<InterpolatedScale>();
        Vector2 from = new Vector2(step.fromX, step.fromY);
        Vector2 end = new Vector2(step.x, step.y);

        ScaleManager.Initialize(from, end, step.duration, sprite2D);
        // A non-queued step raises the index before it starts, so OnScaleEnd resumes at the next
        // step.
        if (!step.queue)
        {
            _currentStep++;
            ScaleManager.SetCallback(this, "OnScaleEnd", null);
        }
        ScaleManager.WillPlay(true);
    }

    public void OnScaleEnd()
    {
        PlayCurrentStep();
    }

    private void InterpolateAlpha(AnimatedPopupStep step)
    {
        // Starting a new fade replaces any fade still running.
        _numericProcess = new NumericProcess(step.alphaFrom, step.alphaTo, step.duration);
        _alphaQueue = step.queue;
        _alphaSprite = _imageList[step.name];
    }

    private void OnAlphaEnd()
    {
        _alphaSprite = null;
        _numericProcess = null;
        if (!_alphaQueue)
        {
            _currentStep++;
            PlayCurrentStep();
        }
    }

    /// <summary>
    /// Writes the interpolated alpha each frame and fires OnAlphaEnd on the frame the process
    /// finishes.
    /// </summary>
    private void UpdateAlphaTimer()
    {
        if (_alphaSprite == null)
        {
            return;
        }
        if (_numericProcess == null || _numericProcess.IsFinished())
        {
            return;
        }
        _numericProcess.Update();
        _alphaSprite.SetAlpha(_numericProcess.GetCurrentValue());

        if (_numericProcess.IsFinished())
        {
            OnAlphaEnd();
        }
    }

    private void InterpolateImage(AnimatedPopupStep step)
    {
        _moveSprite = _imageList[step.name];
        // Only y is interpolated, from fromY to y; x stays as it is in UpdateMoveTimer.
        _moveTimer = new NumericProcess(step.fromY, step.y, step.duration);
        _moveQueue = step.queue;
    }

    private void OnMoveEnd()
    {
        _moveSprite = null;
        _moveTimer = null;
        if (!_moveQueue)
        {
            _currentStep++;
            PlayCurrentStep();
        }
    }

    private void UpdateMoveTimer()
    {
        if (_moveSprite == null)
        {
            return;
        }
        if (_moveTimer == null || _moveTimer.IsFinished())
        {
            return;
        }
        _moveTimer.Update();
        _moveSprite.SetPosition(_moveSprite.GetPosition().x, _moveTimer.GetCurrentValue());

        if (_moveTimer.IsFinished())
        {
            OnMoveEnd();
        }
    }

    private void PlayFrameStrip(AnimatedPopupStep step)
    {
        AnimatedSprite2D animation = _animationList[step.name];
        animation.GetAnimationGroup().SetActiveRecursively(true);
        // Plays once without looping, at 0.06 per frame; only a non-queued step registers the
        // completion callback.
        animation.GetAnimationController().Play(false, 0.06f);
        if (!step.queue)
        {
            animation.GetAnimationController().SetCallBack("OnFrameStripEnd", this);
        }
    }

    /// <summary>
    /// No callback is registered, so the step sequence moves on only if this step is queued.
    /// </summary>
    private void PlayFrameStripBatch(AnimatedPopupStep step)
    {
        foreach (string frame in step.batch)
        {
            AnimatedSprite2D animation = _animationList[frame];
            animation.GetAnimationController().Play(false, 0.06f);
            animation.GetAnimationGroup().SetActiveRecursively(true);
        }
    }

    public void OnFrameStripEnd()
    {
        _currentStep++;
        PlayCurrentStep();
    }

    private void StartWaitTimer(AnimatedPopupStep step)
    {
        // Counts from 0 to duration over duration; only IsFinished is checked.
        _waitTimer = new NumericProcess(0, step.duration, step.duration);
    }

    private void OnWaitEnd()
    {
        _waitTimer = null;
        _currentStep++;
        PlayCurrentStep();
    }

    private void UpdateWaitTimer()
    {
        if (_waitTimer == null || _waitTimer.IsFinished())
        {
            return;
        }
        _waitTimer.Update();

        if (_waitTimer.IsFinished())
        {
            OnWaitEnd();
        }
    }

    /// <summary>
    /// Read by End; needrecap decides whether a recap is created at all.
    /// </summary>
    public void SetEndData(int zombieCount,int endresult,bool needrecap = false)
    {
        _showRecap = needrecap;
        _endZombieCount = zombieCount;
        _endResult = endresult;
    }

    public void ProcessCallBack()
    {
        if (_callbackParent == null)
        {
            return;
        }

        // GetMethod finds only public methods; a name that is not found is silently skipped.
        MethodInfo method_info = _callbackParent.GetType().GetMethod(_callback);
        if (method_info != null)
        {
            method_info.Invoke(_callbackParent, _param);
        }
        // Cleared so the callback fires at most once per SetCallback.
        _callbackParent = null;
    }

    public void SetCallback(object parent, string callbackfunction, object[] param)
    {
        _param = param;
        _callbackParent = parent;
        _callback = callbackfunction;
    }
}
