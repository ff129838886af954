/*
 * Runs a dress-up minigame. Initialize builds sprites from an XML layout map, gives each candidate
 * dress a random SAD, NORMAL or HAPPY mood, and starts on a SAD dress with the customer's default
 * outfit showing. LeftAction and RightAction cycle through the dresses with wraparound.
 * DisplayFace shows the chosen dress, passes its mood to the parent DefaultBG, and fades in the
 * correct frame when that mood is HAPPY. Update reports the choice to the parent each frame and
 * advances the fade. SetParent must run before Initialize, which reads the parent's offset and
 * movement window.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

internal class MSuitUp : Minigame
{
    private const float FADEIN_TIME = 0.5f;

    private Vector2 _offset;
    private List<Sprite> _dresses = new List<Sprite>();
    private List<Sprite> _bodies = new List<Sprite>();
    private DefaultBG _parent;
    /// <summary>
    /// Stays -1 until Initialize sets it to a SAD slot; it indexes both _dresses and
    /// _dressHappiness, which are parallel lists.
    /// </summary>
    private int _currentDress = -1;
    private List<eFaceStates> _dressHappiness = new List<eFaceStates>();
    private Sprite _defaultDress;
    /// <summary>
    /// False until the first arrow press; until then Update reports -1 to the parent.
    /// </summary>
    private bool _actionPressed = false;
    /// <summary>
    /// Expected to be 1 to 3; it picks both the dress count and the mood mix.
    /// </summary>
    private int _difficulty = 3;
    /// <summary>
    /// True until the first arrow press, so that press reveals the current dress without stepping.
    /// DisplayFace has a parameter with the same name that hides this field.
    /// </summary>
    private bool initial = true;

    private Sprite _correctFrameSprite;
    private bool _correctFadingIn = false;
    /// <summary>
    /// Seconds since the correct-frame fade began.
    /// </summary>
    private float _fadeInPolledTime = 0;

    private AnimatedSprite _leftFlash;
    private AnimatedSprite _rightFlash;

    public int GetCurrentDress()
    {
        return _currentDress;
    }

    /// <summary>
    /// Builds every sprite in z order, assigns the moods, picks the starting SAD dress, and shows
    /// the default outfit with its face.
    /// </summary>
    public void Initialize(int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty)
    {
        string strzombie = zombiedetails._name;

        _difficulty = difficulty;
        _offset.x = 384 + _parent.offset.x;
        _offset.y = 209 + _parent.offset.y;

        List<int> dressnum = new List<int>();
        List<int> indexes = new List<int>();

        dressnum.Add(3);
        dressnum.Add(4);
        dressnum.Add(5);
        // Difficulty 1 gives 3 dresses, 2 gives 4 and 3 gives 5; any other value throws here.
        int dressmax = dressnum[_difficulty - 1];

        // A layout element missing from this map throws KeyNotFoundException at the indexers
        // below.
        Dictionary<string, XmlNode> xmlnoderef = XMLParser.ParseXMLByElementNameMap("Images/LevelDetails/Interior/Micro/SuitUp/fashion", "Canvas", "Rectangle");

        //BG
        layer += 1;


        Sprite spritebg = new Sprite();
        XMLNodeDetails nodedetailsBG = XMLParser.GetNodeDetails(xmlnoderef["bg"]);
        spritebg.InitSprite("bg", "Images/LevelDetails/Interior/Micro/SuitUp/" + nodedetailsBG._filename);
        spritebg.SetPosition(nodedetailsBG._x, nodedetailsBG._y, false);
        // Depth is layer times 0.001, and layer grows for each group drawn after this one.
        spritebg.SetZPosition(layer * .001f);
        spritebg.GetGameObject().transform.parent = mggroup.transform;
        _parent._movement.AddSpriteToWindow(spritebg);

        float x = 0; float y = 0;

        //correctFrame
        layer += 1;
        Sprite spritecorrect = new Sprite();
        XMLNodeDetails nodecorrect = XMLParser.GetNodeDetails(xmlnoderef["correct_frame"]);
        spritecorrect.InitSprite("bg", "Images/LevelDetails/Interior/Micro/SuitUp/" + nodecorrect._filename);
        spritecorrect.SetPosition(nodecorrect._x, nodecorrect._y, false);
        spritecorrect.SetZPosition(layer * .001f);
        spritecorrect.GetGameObject().transform.parent = mggroup.transform;
        spritecorrect.SetVisible(false);
        _parent._movement.AddSpriteToWindow(spritecorrect);
        _correctFrameSprite = spritecorrect;

        // Both flashes are placed from the correct frame: 230 added to y, and 30 either side on x.
        x = nodecorrect._x;
        y = nodecorrect._y + 230;

        //Default Dress

        layer += 1;
        Sprite dresssprite = new Sprite();
        // The key is the lower-cased customer name plus "d"; a name "X" gives "xd".
        XMLNodeDetails nodedress = XMLParser.GetNodeDetails(xmlnoderef[strzombie.ToLower() + "d"]);
        dresssprite.InitSprite("default", "Images/LevelDetails/Interior/Micro/SuitUp/" + nodedress._filename);
        dresssprite.SetPosition(nodedress._x, nodedress._y, false);
        dresssprite.SetZPosition(layer * .001f);
        dresssprite.GetGameObject().transform.parent = mggroup.transform;
        _defaultDress = dresssprite;
        _parent._movement.AddSpriteToWindow(dresssprite);

        //Dresses
        for (int i = 0; i < dressmax; i++)
        {
            Sprite sprite = new Sprite();
            string key = "dress0" + (i + 1);
            XMLNodeDetails nodedetails = XMLParser.GetNodeDetails(xmlnoderef[key]);
            // The texture path is built from the dress number rather than the node's filename.
            sprite.InitSprite("dress" + (i + 1), "Images/LevelDetails/Interior/Micro/SuitUp/dress0" + (i + 1));
            sprite.SetPosition(nodedetails._x, nodedetails._y, false);
            // Every dress shares the default dress's layer, since layer isn't advanced in this
            // loop.
            sprite.SetZPosition(layer * .001f);
            _dresses.Add(sprite);
            sprite.SetVisible(false);
            sprite.GetGameObject().transform.parent = mggroup.transform;
            indexes.Add(i);

            //Default this dress as normal happiness
            _dressHappiness.Add(eFaceStates.NORMAL);
            _parent._movement.AddSpriteToWindow(sprite);
        }

        //Body
        layer += 1;
        Sprite bodysprite = new Sprite();
        XMLNodeDetails nodedetailsbody = XMLParser.GetNodeDetails(xmlnoderef[strzombie.ToLower()]);
        bodysprite.InitSprite("face", "Images/LevelDetails/Interior/Micro/SuitUp/" + nodedetailsbody._filename);
        bodysprite.SetPosition(nodedetailsbody._x, nodedetailsbody._y, false);
        bodysprite.SetZPosition(layer * .001f);
        _bodies.Add(bodysprite);
        bodysprite.GetGameObject().transform.parent = mggroup.transform;
        _parent._movement.AddSpriteToWindow(bodysprite);

        //Flashes
        _leftFlash = new AnimatedSprite("micro_left_flash", "Images/Effects/micro_left_flash", mggroup);
        _leftFlash.SetPosition(x + 30, y);
        _leftFlash.SetVisible(false);
        _leftFlash._animatedSprite3D._allowPause = false;
        _leftFlash.SetCallBack("HideLeftFlash", this);

        _rightFlash = new AnimatedSprite("micro_right_flash", "Images/Effects/micro_right_flash", mggroup);
        _rightFlash.SetPosition(x - 30, y);
        _rightFlash.SetVisible(false);
        _rightFlash._animatedSprite3D._allowPause = false;
        _rightFlash.SetCallBack("HideRightFlash", this);

        //Define Happy, Normal, Sad based on _difficulty
        Dictionary<int, List<int>> happyarray = new Dictionary<int, List<int>>();
        happyarray.Add(1, new List<int>());
        happyarray.Add(2, new List<int>());
        happyarray.Add(3, new List<int>());

        happyarray[1].Add(1);
        happyarray[1].Add(1);
        happyarray[1].Add(1);

        happyarray[2].Add(1);
        happyarray[2].Add(2);
        happyarray[2].Add(1);

        happyarray[3].Add(2);
        happyarray[3].Add(2);
        happyarray[3].Add(1);

        List<eFaceStates> facestatearray = new List<eFaceStates>();
        facestatearray.Add(eFaceStates.SAD);
        facestatearray.Add(eFaceStates.NORMAL);
        facestatearray.Add(eFaceStates.HAPPY);

        for (int i = 0; i < happyarray[_difficulty].Count; i++)
        {
            for (int j = 0; j < happyarray[_difficulty][i]; j++)
            {
                // The integer Random.Range excludes its upper bound, and the picked slot is
                // removed afterwards, so no dress gets a mood twice.
                int randvalue = Random.Range(0, indexes.Count);
                _dressHappiness[indexes[randvalue]] = facestatearray[i];
                indexes.RemoveAt(randvalue);
            }
        }

        // _currentDress ends on the highest-numbered SAD dress.
        for (int i = 0; i < _dressHappiness.Count; i++)
        {
            if (_dressHappiness[i] == eFaceStates.SAD)
            {
                _currentDress = i;
            }

            if (_dressHappiness[i] == eFaceStates.HAPPY)
            {
                // For the customer with _index 1, a HAPPY dress at slot 2 is moved to slot 0.
                // Whatever mood dress 0 had is overwritten, and _currentDress moves to the now SAD
                // slot 2.
                if (zombiedetails._index == 1 && i == 2)
                {
                    _dressHappiness[i] = eFaceStates.SAD;
                    _dressHappiness[0] = eFaceStates.HAPPY;
                    _currentDress = i;
                }
            }
        }

        XMLNodeDetails nodepick = XMLParser.GetNodeDetails(xmlnoderef["header_bubble"]);
        // The header bubble's rectangle is handed to the parent for the SUITUP instructions.
        _parent.GetInstruction(eMinigamesType.SUITUP, new Rect(nodepick._x, nodepick._y, nodepick._width, nodepick._height));

        XMLNodeDetails nodeframe = XMLParser.GetNodeDetails(xmlnoderef["frame"]);
        // The frame is drawn only when its node details are non-null, one layer above the body.
        if (nodeframe != null)
        {
            Sprite frame = new Sprite();
            frame.InitSprite(nodeframe._name, "Images/LevelDetails/Interior/Micro/SuitUp/" + nodeframe._filename);
            frame.SetPosition(nodeframe._x, nodeframe._y, nodeframe._width, nodeframe._height);
            frame.SetZPosition((layer + 1) * .001f);
            frame.SetParentTransform(mggroup);
            _parent._movement.AddSpriteToWindow(frame);
        }

        // Five moods in this fixed order, happy to angry; faces and rectfaces keep the same order
        // for CreateFaces.
        List<XMLNodeDetails> nodedetailsface = new List<XMLNodeDetails>();
        nodedetailsface.Add(XMLParser.GetNodeDetails(xmlnoderef["mood_happy"]));
        nodedetailsface.Add(XMLParser.GetNodeDetails(xmlnoderef["mood_normal"]));
        nodedetailsface.Add(XMLParser.GetNodeDetails(xmlnoderef["mood_annoyed"]));
        nodedetailsface.Add(XMLParser.GetNodeDetails(xmlnoderef["mood_sad"]));
        nodedetailsface.Add(XMLParser.GetNodeDetails(xmlnoderef["mood_angry"]));

        List<Sprite> faces = new List<Sprite>();
        List<Rect> rectfaces = new List<Rect>();
        layer += 1;
        for (int i = 0; i < nodedetailsface.Count; i++)
        {
            XMLNodeDetails nodeface = nodedetailsface[i];

            Sprite faceSprite = new Sprite();
            faceSprite.InitSprite(nodeface._name, "Images/LevelDetails/Interior/Micro/SuitUp/" + nodeface._filename);
            faceSprite.SetPosition(nodeface._x, nodeface._y, nodeface._width, nodeface._height);
            faceSprite.SetZPosition(layer * .001f);
            faceSprite.GetGameObject().transform.parent = mggroup.transform;
            // Each face gets its own layer, so the flashes below sit above the last one.
            layer += 1;
            faceSprite.SetVisible(false);

            faces.Add(faceSprite);
            rectfaces.Add(new Rect(nodeface._x, nodeface._y, nodeface._width, nodeface._height));
            _parent._movement.AddSpriteToWindow(faceSprite);
        }

        _parent.CreateFaces(faces, rectfaces);
        // Shows the default outfit and sets the face to the starting SAD dress's mood.
        DisplayFace(true);

        _leftFlash.SetZPosition((layer + 1) * .001f);
        _rightFlash.SetZPosition((layer + 1) * .001f);
    }

    /// <summary>
    /// Destroys the dress, body and default-dress sprites and clears the three lists together, so
    /// dress and mood indexes stay aligned.
    /// </summary>
    public new void DestroyMe()
    {
        foreach (Sprite s in _dresses)
        {
            s.DestroySprite();
        }

        foreach (Sprite b in _bodies)
        {
            b.DestroySprite();
        }

        _dresses.Clear();
        _bodies.Clear();
        _dressHappiness.Clear();

        if (_defaultDress != null)
            _defaultDress.DestroySprite();
    }

    /// <summary>
    /// With initial true, only the default outfit and the mood are updated. Otherwise the default
    /// outfit is hidden, only the current dress is shown, and the correct-frame fade is set up.
    /// </summary>
    public void DisplayFace(bool initial = false)
    {
        _defaultDress.SetVisible(initial);

        // This path leaves the dress sprites' visibility unchanged.
        if (initial)
        {
            _parent.SetFaceState(_dressHappiness[_currentDress], true);
            return;
        }

        // The !initial test is always true here, because the initial case has already returned.
        for (int i = 0; i < _dresses.Count && !initial; i++)
        {
            bool visible = (_currentDress == i) ? true : false;
            _dresses[i].SetVisible(visible);
        }

        _parent.SetFaceState(_dressHappiness[_currentDress], true);

        // Make sure the correct outline is hidden when the user isn't on it
        if (_dressHappiness[_currentDress] == eFaceStates.HAPPY)
        {
            // The fade restarts from alpha 0 each time a HAPPY dress is reached; Update raises the
            // alpha.
            _correctFadingIn = true;
            _fadeInPolledTime = 0;
            _correctFrameSprite.SetAlpha(0f);
            _correctFrameSprite.SetVisible(true);
        }
        else
        {
            _correctFadingIn = false;
            _correctFrameSprite.SetVisible(false);
        }
    }

    /// <summary>
    /// Plays the right flash, shows the done button, and steps forward to the next dress.
    /// </summary>
    public void RightAction()
    {
        _rightFlash.SetVisible(true);
        _rightFlash.Play(false, 0.005f, "main", 0, false);
        _actionPressed = true;
        _parent._doneButton.SetVisible(true);
        _parent._doneButtonBG.SetVisible(true);

        // On the first press the index stays on the starting SAD dress. After that, with 5
        // dresses, index 4 steps to 5 and wraps to 0 below.
        if (!initial)
        {
            _currentDress++;
        }
        initial = false;

        if (_currentDress == _dresses.Count)
        {
            _currentDress = 0;
        }

        DisplayFace();
        Singleton.GetInstance()._soundManagerGameobject.PlaySFX("microgames/clothing/changeclothes");


        // With tutorials on, each press tells the tutorial manager about node 1.
        if (_parent._withTutorials)
        {
            Singleton.GetInstance()._tutorialManager.SetNode(1, true);
        }

    }

    /// <summary>
    /// Mirrors RightAction, stepping backward with its own flash.
    /// </summary>
    public void LeftAction()
    {
        _leftFlash.SetVisible(true);
        _leftFlash.Play(false, 0.005f, "main", 0, false);
        _actionPressed = true;
        _parent._doneButton.SetVisible(true);
        _parent._doneButtonBG.SetVisible(true);

        if (!initial)
        {
            _currentDress--;
        }
        initial = false;

        // Stepping back from 0 gives -1, which wraps to the last dress, e.g. 4 with 5 dresses.
        if (_currentDress < 0)
        {
            _currentDress = _dresses.Count - 1;
        }

        DisplayFace();
        Singleton.GetInstance()._soundManagerGameobject.PlaySFX("microgames/clothing/changeclothes");

        if (_parent._withTutorials)
        {
            Singleton.GetInstance()._tutorialManager.SetNode(1, true);
        }
    }

    /// <summary>
    /// Runs each frame unless auto-paused, in which case neither the report nor the fade advances.
    /// </summary>
    public void Update()
    {
        if (Singleton.GetInstance()._autoPaused)
            return;

        // Reports the dress as a 1-based number, so index 2 is sent as 3; -1 is sent before any
        // arrow press.
        _parent.SetDress(!_actionPressed ? -1 : _currentDress + 1);

        if (_correctFadingIn)
        {
            _fadeInPolledTime += Time.deltaTime;
            // Alpha is elapsed time over 0.5 seconds, so after 0.25 seconds it is 0.5. The fade
            // stops once 0.5 seconds have passed.
            _correctFrameSprite.SetAlpha(_fadeInPolledTime / FADEIN_TIME);

            if (_fadeInPolledTime >= FADEIN_TIME)
            {
                _correctFadingIn = false;
            }
        }
    }

    /// <summary>
    /// These members hide the Minigame ones with new; the mouse and AlwaysUpdate handlers do
    /// nothing here.
    /// </summary>
    public new void AlwaysUpdate() { return; }
    public new void SetParent(DefaultBG pointer) { _parent = pointer; }
    public new void MouseDown(float x, float y) { return; }
    public new void MouseUp(float x, float y) { return; }
    public new void MouseMove(float x, float y) { return; }

    /// <summary>
    /// Registered by name through SetCallBack in Initialize, with HideRightFlash as its partner.
    /// </summary>
    public void HideLeftFlash()
    {
        _leftFlash.SetVisible(false);
    }

    public void HideRightFlash()
    {
        _rightFlash.SetVisible(false);
    }
}
