/*
 * Runs the in-level powerup shelf: it reads the level's item-table layout and unlocked bottles
 * from XML, places them, and reacts to mouse input. A click on a bottle fades it and sets
 * activateFunction. PlayUps then slides the shower in, its entrance callback StartShower plays the
 * particles and starts a 1.5 second timer, and that timer calls the named activation method, which
 * sends the shower away and affects customers while uses of that kind remain. Hovering enlarges
 * bottles and shows a description panel, and Update pulses the hypnotic overlay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using MetricsManagement;
using System.Globalization;

class PowerUpManager : InputHandler{
    /// <summary>
    /// Each constant serves as a profile unlock name, as the filename attribute matched in the XML,
    /// and as the key into _ups and _dicUps.
    /// </summary>
    private const string CHAMOMILE = "chamomile";
    private const string HOLYWATER = "holywater";
    private const string HYPNOTICPILL = "hypnoticpill";

    /// <summary>
    /// Holds exactly the three keys added in the constructor; LoadUpsInScene may flip a value to
    /// true but never adds keys, so ContainsKey also tells whether an XML filename is a known
    /// powerup.
    /// </summary>
    private Dictionary<string, bool> _unlockedPowerups = null;

    /// <summary>
    /// Bottle sprites grouped by powerup filename; the table sprite is never stored here, so every
    /// key is one of the three constants.
    /// </summary>
    Dictionary<string, List<Sprite> > _ups = new Dictionary<string, List<Sprite> >();
    /// <summary>
    /// Translates a clicked bottle's filename into the enum passed to ActivateUps(POWERUPS); the
    /// lookup in MouseDown always succeeds because _ups only ever holds these keys.
    /// </summary>
    Dictionary<string, POWERUPS> _dicUps = new Dictionary<string, POWERUPS>();
    /// <summary>
    /// One particle emitter per enum value, filled at the end of LoadUpsInScene and played by
    /// StartShower; it stays empty if LoadUpsInScene returns early.
    /// </summary>
    Dictionary<POWERUPS, PowerUpParticle> _particles = new Dictionary<POWERUPS, PowerUpParticle>();
    string _clickedUps = string.Empty;
    /// <summary>
    /// Name of the method the shower timer calls on this object after the particles start;
    /// ActivateUps(POWERUPS) empties it first, so an unmatched enum value leaves it empty and
    /// StartShower falls back to StartLeave.
    /// </summary>
    string activateFunction = string.Empty;

    /// <summary>
    /// Remaining uses per powerup, set by SetInitialValues and decremented by the matching
    /// activation method: _hypnotic by HypnoticActivate, _garlic by GarlicActivate, _holywater by
    /// HolywaterActivate.
    /// </summary>
    int _hypnotic = 0;
    int _garlic = 0;
    int _holywater = 0;

    public bool _enabled = false;

    GameObject _showertimer = null;

    Sprite _shower = null;
    public WindowMovement _showerMovement = null;
    List<Sprite> _sprayEffect = new List<Sprite>();
    LevelCustomerManager _referenceCustomerManager= null;
    AnimatedSprite _shine = null;
    List<Texture2D> _textures = new List<Texture2D>();
    GameObject _group = null;
    public Sprite _table = null;
    /// <summary>
    /// Sparkle anchor points, one per bottle at its bottom edge (y plus height), nudged by +23 and
    /// +19 in PlayShineEffect.
    /// </summary>
    List<Vector2> _shinePos = new List<Vector2>();
    /// <summary>
    /// Four overlay sprites placed at the screen corners, created only when effects are enabled;
    /// with effects off the list stays empty and the overlay steps do nothing.
    /// </summary>
    List<Sprite2D> _hypnoticEffects = new List<Sprite2D>();
    /// <summary>
    /// Seconds of overlay left, set to ConsVariable.hypnoticTimer by HypnoticActivate and counted
    /// down in Update.
    /// </summary>
    float _hypnoticEffectTimer = 0;
    /// <summary>
    /// Counts down from 1 toward 0 and wraps back to 1, giving a one-second cycle for the overlay
    /// alpha.
    /// </summary>
    float _hypnoticPulse = 0;
    float _hypnoticalpha = 0;
    
    bool allowshine = false;
    Sprite _itemBG = null;
    Text _itemDefinition = null;
    Text _itemTitle = null;
    List<Rect> _itemRects = new List<Rect>();
    /// <summary>
    /// Position of the hovered bottle's key in _ups enumeration order, or -1; picks the body text
    /// from _itemStrings.
    /// </summary>
    int hitPowerup = -1;
    List<string> _itemStrings = new List<string>();
    /// <summary>
    /// While positive, every mouse handler returns at once, so bottles can be neither hovered nor
    /// clicked; within this class only the constructor sets it.
    /// </summary>
    public float _repairTime = 0;
    /// <summary>
    /// The profile's unlocks seed _unlockedPowerups before LoadUpsInScene runs, because loading may
    /// unlock more bottles and skips any still locked.
    /// </summary>
    public PowerUpManager(StationManager stm, LevelCustomerManager cm){
        List<string> unlocked = ProfileManager.GetInstance().GetActiveProfile()._unlockedPowerups;
        _unlockedPowerups = new Dictionary<string, bool>();
        _unlockedPowerups.Add(CHAMOMILE, unlocked.Contains(CHAMOMILE));
        _unlockedPowerups.Add(HOLYWATER, unlocked.Contains(HOLYWATER));
        _unlockedPowerups.Add(HYPNOTICPILL, unlocked.Contains(HYPNOTICPILL));

        _dicUps.Add(CHAMOMILE, POWERUPS.HYPNOTIC);
        _dicUps.Add(HOLYWATER, POWERUPS.HOLYWATER);
        _dicUps.Add(HYPNOTICPILL, POWERUPS.GARLIC);

        // The table, bottles, shower, spray, shine and timer objects are parented to this object,
        // so destroying it in DestroyPowerManager removes them together.
        _group = new GameObject();
        _group.name = "Powerup group";
        _referenceCustomerManager = cm;
        LoadUpsInScene();
        _enabled = false;
        activateFunction = string.Empty;
        _repairTime = 0;
    }

    public void ActivateUps(){
        // Registers this handler with the input manager on the POWERUPS layer with
        // PROCESS_THIS_LAYER_IF_HIT; unlike the ActivateUps(POWERUPS) overload it uses no powerup.
        _enabled = true;
        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.POWERUPS, this, LayerControl.PROCESS_THIS_LAYER_IF_HIT);
    }

    //function that loads the powerups in the scene
    public void LoadUpsInScene(){
        // Z depth for bottle sprites; it starts at 1 and, once the table is placed, becomes the
        // table's AdjustLayering result for the sprites that follow it.
        float layer = 1f;
        Dictionary<string, XmlAttributeCollection> tobeloadSprites = new Dictionary<string, XmlAttributeCollection>();
        List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/Powerups/powerups", "Levels", "Level");
        //look for itemtable layout
        foreach(XmlNode n in nodes){
            XmlAttributeCollection attributes = n.Attributes;
            // Level names are normalised by replacing spaces with underscores and lowercasing
            // before comparison, so "Old Manor" matches an active level of "old_manor".
            string level = attributes.GetNamedItem("name").Value.Replace(' ', '_').ToLower();
            if(level == Singleton.GetInstance()._activeLevel){//look for the layout of the itemtable when in this particular level
                foreach(XmlNode xn in n.ChildNodes){
                    if(xn.Attributes.GetNamedItem("filename").Value == "itemtable1"){
                        tobeloadSprites.Add("itemtable1", xn.Attributes);
                    }
                }
                // Only the first element matching the active level is searched for the table
                // layout.
                break;
            }
        }

        // Without an itemtable1 entry for the active level nothing is built: no bottles, shower,
        // particles or shine, so _ups stays empty and the mouse handlers never find a hit.
        if(tobeloadSprites.Count == 0){
            return;
        }

        List<XmlNode> details = XMLParser.ParseXMLByElementName("Images/Powerups/powerup_level_details", "Powerups", "Powerup");
        foreach(XmlNode n in details){
            XmlAttributeCollection attributes = n.Attributes;
            string level = attributes.GetNamedItem("level").Value.Replace(' ', '_').ToLower();
            string filename = attributes.GetNamedItem("filename").Value;
            //unlock powerup if not yet unlocked, as well as set the powerup as active
            if(level == Singleton.GetInstance()._activeLevel){
                // A detail row for the active level unlocks its powerup permanently through the
                // profile; rows for other levels only matter when their powerup is already
                // unlocked.
                if(_unlockedPowerups.ContainsKey(filename)){
                    if(!_unlockedPowerups[filename]){
                        _unlockedPowerups[filename] = true;
                        ProfileManager.GetInstance().GetActiveProfile().ActivePowerup(filename);
                    }
                }
                else{
                    Debug.LogWarning("[PowerUpManager] Could not find powerup " + filename);
                }
            }

            //only load if it is unlocked
            if(_unlockedPowerups.ContainsKey(filename) && _unlockedPowerups[filename]){
                // Dictionary.Add throws on a repeated key, so each unlocked filename may appear in
                // only one row of the details file.
                tobeloadSprites.Add(filename, attributes);
            }
        }

        int count = 0;
        // Shift added to every sprite placed after the table, moving layout coordinates onto the
        // table's map position; it stays zero until the table entry is processed.
        Vector2 addoffset = new Vector2(0,0);
        foreach(string s in tobeloadSprites.Keys){
            XmlAttributeCollection attributes = tobeloadSprites[s];
            string filename = attributes.GetNamedItem("filename").Value; 
            // The invariant culture makes decimal points in the XML parse the same under any
            // system locale.
            float x = float.Parse(attributes.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
            float y = float.Parse(attributes.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
            float w = float.Parse(attributes.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
            float h = float.Parse(attributes.GetNamedItem("h").Value, CultureInfo.InvariantCulture);

            Sprite spr = new Sprite();
            spr.InitSprite(filename, "Images/powerups/" + filename, null);
            spr.SetPosition(x+addoffset.x, y+addoffset.y, w, h);
            spr.Set3DWorldPosition(0, 0, layer+0.001f);
            spr.AddBoundingBoxBasedTexture();
            spr.GetGameObject().transform.parent = _group.transform;
            count++;
            // Any filename containing "table" is treated as the table: it gets a sprite base, sets
            // the layer and offset for later sprites, and is kept in _table.
            if(filename.Contains("table")){
                spr._spriteBase = 0.2f;
                layer = spr.AdjustLayering();
                addoffset = PositionTable(spr, x, y, w, h);
				_table = spr;
            }
            else{
                if(!_ups.ContainsKey(filename)){
                    _ups.Add(filename, new List<Sprite>());
                }
                InterpolatedScale _upsScale = spr.GetGameObject().AddComponent<InterpolatedScale>();
                // Hover growth runs from (1,1) to (1.2,1.1) with 0.2; MouseMove drives it through
                // WillPlay with each hit result.
                _upsScale.Initialize(new Vector2(1.0f, 1.0f), new Vector2(1.2f, 1.1f), 0.2f, spr);
                _ups[filename].Add(spr);
                _shinePos.Add(new Vector2(x+addoffset.x, y+h+addoffset.y));//add the position of the bottom of the bottle(bottom of the panel)
                allowshine = true;
            }
        }

        // The shower, spray and description panel are built only when at least one bottle was
        // loaded.
        if(_ups.Count > 0){
            _shower = new Sprite();
            _shower.InitSprite("showerhead", "Images/powerups/shower_head", null);
            _shower.GetGameObject().transform.parent = _group.transform;
            _shower.Set3DWorldPosition(0, 0, ConsVariable.showerLayer-1);
            // The shower head is placed at x 512, y 23 before it is added to the window movement,
            // then moved to y -100; entry is set to 0.8 and leaving to 0.4.
            _shower.SetPosition(512, 23, true, true);

            _showerMovement = _group.AddComponent<WindowMovement>();
            _showerMovement.Start();
            _showerMovement.AddSpriteToWindow(_shower);
            _shower.SetPosition(512, -100, true, true);
            _showerMovement.SetEntryTime(0.8f);
            _showerMovement.SetLeaveTime(0.4f);

            Sprite spr = new Sprite();
            spr.InitSprite("effect", "Images/powerups/spray1", null);
            spr.GetGameObject().transform.parent = _group.transform;
            spr.Set3DWorldPosition(0, 0, ConsVariable.showerLayer);
            spr.SetPosition(512, -768, false, true);
            Rect tempRect = spr.GetRect();
            // Negating both width and height flips spray1 on both axes, while spray2 below only
            // negates its height; both start hidden and scale from zero up to 1.1.
            tempRect.width *= -1;
            tempRect.height *= -1;
            spr.SetRect(tempRect);
            InterpolatedScale _newscale = spr.GetGameObject().AddComponent<InterpolatedScale>();
            _newscale.Initialize(new Vector2(0.0f, 0.0f), new Vector2(1.1f, 1.1f), 0.75f, spr);
            _newscale._center = false;
            spr.SetVisible(false);
            _sprayEffect.Add(spr);

            spr = new Sprite();
            spr.InitSprite("effect", "Images/powerups/spray2", null);
            spr.GetGameObject().transform.parent = _group.transform;
            spr.Set3DWorldPosition(0, 0, ConsVariable.showerLayer);
            spr.SetPosition(512, -768, false, true);
            tempRect = spr.GetRect();
            tempRect.height *= -1;
            spr.SetRect(tempRect);
            _newscale = spr.GetGameObject().AddComponent<InterpolatedScale>();
            _newscale.Initialize(new Vector2(0.0f, 0.0f), new Vector2(1.1f, 1.1f), 0.75f, spr);
            _newscale._center = false;
            spr.SetVisible(false);
            _sprayEffect.Add(spr);

            if(Singleton.GetInstance()._useEffects){
                for(int i = 0; i< 4; i++){
                    Sprite2D spr2 = new Sprite2D();
                    spr2.InitSprite("hypnotic"+i, "Images/powerups/hypnoticeffect");
                    spr2.AddBoundingBoxBasedTexture();
                    // Odd i takes x = SCREEN_WIDTH and i of 2 or more takes y = SCREEN_HEIGHT, so
                    // i = 0..3 give (0,0), (W,0), (0,H) and (W,H).
                    float x = ((i%2 != 0) ? ConsVariable.SCREEN_WIDTH : 0);
                    
                    float y = ((i >= 2) ? ConsVariable.SCREEN_HEIGHT : 0);
                    spr2.SetPosition(x, y, true, true);
                    spr2.Set3DWorldPosition(0,0,ConsVariable.EffectsLayer);
                    spr2.SetVisible(false);
                    _hypnoticEffects.Add(spr2);
                }
                _hypnoticEffectTimer = 0;
                _hypnoticPulse = 0;
            }
            CreateItemDescription();
        }

        // Keyed by enum so StartShower can look up the emitter from the value carried through the
        // shower callback.
        _particles.Add(POWERUPS.HYPNOTIC, 
            new PowerUpParticle("Images/powerups/gold spray", 500, 69f, 
            1.0f, 0.3f, 0.9f, POWERUPS.HYPNOTIC));
        _particles.Add(POWERUPS.HOLYWATER, 
            new PowerUpParticle("Images/powerups/blue spray", 500, 69f, 
            1.0f, 0.3f, 0.9f, POWERUPS.HOLYWATER));
        _particles.Add(POWERUPS.GARLIC, 
            new PowerUpParticle("Images/powerups/white powder", 100, 69f, 
            1.0f, 0.5f, 0.9f, POWERUPS.GARLIC));

        // The shine animation is built inactive and hidden; PlayShineEffect positions and shows
        // it.
        Filmstrip filmstrip = new Filmstrip("Images/Effects/xml/anim_shine", "Images/Effects/anim_shine", true, false); 
        _shine = new AnimatedSprite("whackz", filmstrip.GetSprites());
        _shine.GetAnimationController().SetTimelines(filmstrip._maptimelines);
        _shine.GetAnimationGroup().SetActiveRecursively(false);
        _shine.Set3DWorldPosition(0,0,ConsVariable.EffectsLayer);
        _shine._centers = filmstrip._centers;
        _shine.GetAnimationGroup().transform.parent = _group.transform;
        _shine.SetVisible(false);

        _shinePos.Clear();
        if(_shinePos.Count > 0){
            PlayShineEffect();
        }
    }
    //loads the text in the itemtable
    public void CreateItemDescription(){
        // The panel is positioned from the item table's map position, so nothing is built without
        // a table.
        if(_table == null){
            return;
        }
        List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/powerups/poweruptext", "Canvas", "Rectangle");
        _itemRects.Clear();
        // The panel sits beside the table: a table right of centre shifts it 280 left, otherwise
        // 20 right, and y is fixed at 15; with a half width of 512, a table at x 800 gives 520 and
        // one at x 300 gives 320.
        Vector2 offset = Singleton.GetInstance()._map.GetPositionFromID(Singleton.GetInstance()._map._itemTableID);
        if(offset.x > (ConsVariable.SCREEN_WIDTH/2)){
            offset.x = offset.x-280;
        }
        else{
            offset.x = offset.x+20;
        }
        offset.y = 15;
        // Each rectangle is recorded; names containing "text" and "title" make the title, other
        // "text" names the body, and the rest the background, so a later entry of a kind replaces
        // an earlier one.
        foreach(XmlNode n in nodes){
            XMLNodeDetails details = XMLParser.GetNodeDetails(n);
            _itemRects.Add(new Rect(details._x+offset.x, details._y+offset.y, details._width, details._height));
            if(details._name.Contains("text")){
                if(details._name.Contains("title")){
                    _itemTitle = new Text();
                    _itemTitle.TextWithOutline(Singleton.GetInstance()._stringManager.GetStringFromTable("special_textfieldtitle"),_group, "FontChizz28", TextWrapMode.NONE, 100, 1f);
                    // Text is centred in its rectangle with y taken as SCREEN_HEIGHT minus the
                    // centre, the opposite direction from the sprite positions set from the same
                    // rectangles.
                    _itemTitle.SetPosition(details._x+offset.x+details._width/2,ConsVariable.SCREEN_HEIGHT-(details._y+offset.y+details._height/2), ConsVariable.UILayerNumer+0.1f);
                    _itemTitle.SetVisible(false);
                }
                else{
                    _itemDefinition = new Text();
                    _itemDefinition.NormalText(string.Empty, _group, "FontChizz18", TextWrapMode.NEWLINE, 220);
                    _itemDefinition.SetColor(ConsVariable.whiteoutline);
                    _itemDefinition.SetPosition(details._x+offset.x+details._width/2,ConsVariable.SCREEN_HEIGHT-(details._y+offset.y+details._height/2), ConsVariable.UILayerNumer+0.1f);
                    _itemDefinition.SetVisible(false);
                }
            }
            else{
                _itemBG = new Sprite();
                _itemBG.InitSprite(details._name, "Images/powerups/"+details._filename, _group);
                _itemBG.SetPosition(details._x+offset.x, details._y+offset.y, details._width, details._height);
                _itemBG.SetZPosition(ConsVariable.UILayerNumer);
                _itemBG.SetVisible(false);
            }
        }
        // Three body strings indexed by hitPowerup in MouseMove; a hovered index of 3 or more
        // leaves the previous text shown.
        _itemStrings.Add(Singleton.GetInstance()._stringManager.GetStringFromTable("special_textfieldbody1"));
        _itemStrings.Add(Singleton.GetInstance()._stringManager.GetStringFromTable("special_textfieldbody2"));
        _itemStrings.Add(Singleton.GetInstance()._stringManager.GetStringFromTable("special_textfieldbody3"));
    }

    //positions the table since every level can differ with where the item table is positioned
    public Vector2 PositionTable(Sprite spr, float x, float y, float w, float h){
        Vector2 offset = new Vector2(0,0);
        int _tableid = Singleton.GetInstance()._map._itemTableID;
        // With no item table in the map (id -1) the sprite keeps its XML position and the offset
        // stays zero.
        if(_tableid == -1) {
            Debug.Log("No item table found in this level");
            return offset;
        }
        Vector2 pos = Singleton.GetInstance()._map.GetPositionFromID(Singleton.GetInstance()._map._itemTableID);
        spr.SetPosition(pos.x, pos.y, true, true);
        // With map position (600,400), w 200, h 100 and XML (50,80) the offset is (450,270), so a
        // bottle at XML (60,90) is placed at (510,360).
        offset.x = pos.x-(w/2)-x;
        offset.y = pos.y-(h/2)-y;
        return offset;
    }

    //there are little sparkles on the bottles, function is in charge of playing these sparkles 
    public void PlayShineEffect(){
        // Returns with no anchors, or once any powerup use has cleared allowshine, which ends the
        // sparkle cycle.
        if(_shinePos.Count <= 0){
            return;
        }
        if(!allowshine){
            return;
        }
        int randomspot = UnityEngine.Random.Range(0, _shinePos.Count-1);
        _shine.SetBottomPosition(_shinePos[randomspot].x+23, _shinePos[randomspot].y+19, false);
        _shine.SetVisible(true);
        _shine.GetAnimationController().Play(false, 0.01f, "main", 0, false);//play the bottom of the bottles shine effect
        // When the animation finishes it calls HideShine, which schedules the next
        // PlayShineEffect, so sparkle, hide and wait repeat.
        _shine.GetAnimationController().SetCallBack("HideShine", this, null);
    }
        
    //hides the shine effect, and then sets a timer to play the effect at a later time
    public void HideShine(){
        _shine.SetVisible(false);
        GameObject countdown = null;
        // A new timer object is created for each cycle under _group, and the wait is a random 10
        // to 20 seconds.
        countdown = new GameObject();
        countdown.name = "shine effect";
        countdown.transform.parent = _group.transform;
        Countdowntimer _newtimer = countdown.AddComponent<Countdowntimer>();
        _newtimer.Initialize(Random.Range(10f,20f), "PlayShineEffect", countdown, this, null);
        _newtimer.StartTimer();
    }

    //starts the powerup particle - powder or spray
    public void PlayUps(POWERUPS ups){
        _showerMovement.StartEntry();
        // The enum is boxed into the callback parameters so it reaches StartShower once the shower
        // has finished entering.
        object[] param = new object[1];
        param[0] = ups;
        _showerMovement.SetCallbackOnEntrance("StartShower", this, param);
    }

    //function thats called once the items have  started coming out the shower
    public void StartShower(POWERUPS ups){
        if(Singleton.GetInstance().Paused()){//if the game is paused then this function shouldn't run,
            Singleton.GetInstance().PowerUpAfterPause(ups);//therefore send to main game manager to keep track of the powerup used.
            return;
        }

        // Indexing throws if ups has no emitter; LoadUpsInScene adds all three enum values.
        _particles[ups].Play();//initializes and runs the powerup particle
        // One timer object is created lazily and reused; each call adds another Countdowntimer
        // component to it.
        if(_showertimer == null){
            _showertimer = new GameObject();
            _showertimer.name = "shower timer";
            _showertimer.transform.parent = _group.transform;
        }

        float timeoffset = 1.5f;
        Countdowntimer _cd = _showertimer.AddComponent<Countdowntimer>();
        // With no activation name the timer only calls StartLeave on the shower movement and no
        // effect is applied.
        if(activateFunction == string.Empty){
            _cd.Initialize(timeoffset, "StartLeave", _showertimer, _showerMovement, null);
            Debug.LogError("No activateFunction!");
        }
        else{
            _cd.Initialize(timeoffset, activateFunction, _showertimer, this, null);
        }
        _cd.StartTimer();

        // GARLIC is the enum used for the HYPNOTICPILL bottle, hence the pill sound; the other two
        // play the spray sound.
        if(ups == POWERUPS.GARLIC){
            Singleton.GetInstance().PlaySFX("item_pill", false);
        }
        else{
            Singleton.GetInstance().PlaySFX("item_spray", false);
        }
    }

    //fades the spray effects
    public void FadeEffect(){
        for(int i = 0; i < _sprayEffect.Count; i++){
            // Each call adds a fresh Fadeout to every spray sprite, with a half-second duration
            // set after Initialize.
            Fadeout _fadeout = _sprayEffect[i].GetGameObject().AddComponent<Fadeout>();
            _fadeout.Initialize(_sprayEffect[i], 0);
            _fadeout._maxtimer = 0.5f;
        }
    }

    //starts fading the powerup bottle by hiding it
    public void StartFadeUps(Sprite spr = null){
        if(spr == null){
            return;
        }

        // A bottle already carrying a Fadeout is left alone, so repeated clicks do not stack
        // fades.
        if(spr.GetGameObject().GetComponent<Fadeout>() != null){
            return;
        }
        Fadeout _fadeout = spr.GetGameObject().AddComponent<Fadeout>();
        _fadeout._maxtimer = 0.5f;
        _fadeout.Initialize(spr, 0);
        spr._FadeOut = true;
    }

    //mouse down event, check if the bottle was clicked on to activate the powerup
    public bool MouseDown(float x, float y){
        if(_repairTime > 0){
            return false;
        }

        // No click is accepted while the shower's state is anything but HIDDEN, keeping one
        // powerup in flight at a time; with no shower this check is skipped.
        if(_showerMovement != null){
            if(_showerMovement._state != windowState.HIDDEN){
                return false;
            }
        }

        bool found = false;
        // The first bottle whose HitTest passes wins; the inner break stops at that sprite and the
        // outer check leaves the key loop.
        foreach(string s in _ups.Keys){
            foreach(Sprite spr in _ups[s]){
                found = spr.HitTest(x, y);
                if(found){
                    _clickedUps = s;
                    StartFadeUps(spr);
                    break;
                }
            }
            if(found)
                break;
        }

        if(found){
            // _clickedUps always names a key of _dicUps here because _ups holds only the three
            // constants as keys.
            ActivateUps(_dicUps[_clickedUps]);
        }
        return found;
    }

    //placeholder for mouse up event, not really necessary for this
    public bool MouseUp(float x, float y){
        if(_repairTime > 0){
            return false;
        }
        bool found = false;
        return found;
    }
    
    //checks if mouse is hitting a powerup, if it is then grow the bottle, show powerup name plate under bottle
    public void MouseMove(float x, float y){
        if(_repairTime > 0){
            return;
        }
        // Every bottle's scale is told on each move whether it is hit, so the hover state follows
        // the pointer; hitPowerup keeps the key position of the last hit bottle.
        hitPowerup = -1;
        int checkforPowerup = -1;
        // hitPowerup counts keys, not sprites: if keys enumerate as holywater then chamomile,
        // hovering a chamomile bottle gives 1 and selects the second body string.
        foreach(string s in _ups.Keys){
            checkforPowerup++;
            for(int i = 0; i < _ups[s].Count; i++){
                Sprite spr = _ups[s][i];
                InterpolatedScale _opScale = spr.GetGameObject().GetComponent<InterpolatedScale>();
                bool _hit = spr.HitTest(x, y);
                if(_opScale != null){
                    _opScale.WillPlay(_hit);
                }
                if(_hit)
                    hitPowerup = checkforPowerup;
            }
        }
        if(_itemDefinition != null){
            // The panel stays hidden while a goal notification is showing, even with a bottle
            // hovered.
            bool vis = ((hitPowerup != -1) && !Singleton.GetInstance()._uiManager._goalNotificationShowing);
            _itemDefinition.SetVisible(vis);
            _itemTitle.SetVisible(vis);
            _itemBG.SetVisible(vis);
            if(vis && hitPowerup < _itemStrings.Count){
                _itemDefinition.SetTextWithResize(_itemStrings[hitPowerup]);
            }
        }
    }

    //hides the item description
    public void HideItemDefinition(){
        if(_itemDefinition != null){
            bool vis = false;
            _itemDefinition.SetVisible(vis);
            _itemTitle.SetVisible(vis);
            _itemBG.SetVisible(vis);
        }
    }

    //set initial amount of bottles for each type
    public void SetInitialValues(int hypno, int garlic, int hwater){
        // Activation methods consume these counts; at zero they only send the shower away, while
        // the bottle still fades on click.
        _hypnotic = hypno;
        _garlic = garlic;
        _holywater = hwater;
    }
    
    //initialize powerup based on powerup type
    public void ActivateUps(POWERUPS ups){
        // Cleared first so a value from an earlier use cannot carry over; the default case leaves
        // it empty.
        activateFunction = string.Empty;
        Singleton.GetInstance().PlaySFX("item_use", false);
        // Each case sets the timer target, bumps an achievement and flags the use in the level
        // metrics, pairing HYPNOTIC with chamomile and GARLIC with the hypnotic pill.
        switch(ups){
            case POWERUPS.HYPNOTIC:
            activateFunction = "HypnoticActivate";
            Singleton.GetInstance()._achievementManager.IncrementAchievement("helthy");
            Singleton.GetInstance()._metricsManager._activeLevelData.usedChamomile = true;
            break;
            case POWERUPS.GARLIC:
            activateFunction = "GarlicActivate";
            Singleton.GetInstance()._achievementManager.IncrementAchievement("groggy");
            Singleton.GetInstance()._metricsManager._activeLevelData.usedHypnoticPill = true;
            break;
            case POWERUPS.HOLYWATER:
            activateFunction = "HolywaterActivate";
            Singleton.GetInstance()._achievementManager.IncrementAchievement("spiritheal");
            Singleton.GetInstance()._metricsManager._activeLevelData.usedHolyWater = true;
            break;
            default:
            break;
        }
        PlayUps(ups);
    }

    //call back when holywater bottle is clicked, function gets called once power has been played
    public void HolywaterActivate(){
        // The shower is sent away before the count check, so it leaves even when no uses remain.
        _showerMovement.StartLeave();
        if(_holywater <= 0){//no more holywaters
            return;
        }
        List<Customer> ents = _referenceCustomerManager.GetAllCustomers();
        foreach(Customer e in ents){
            // Walking customers are skipped; each other one shows the star indicator and gains one
            // patience level.
            if(e.IsWalking())
                continue;
            e.halo.ShowAddedStarIndicator();
            e.IncrementPatienceLevel(1);
        }
        _holywater--;
        // Any successful use clears allowshine, stopping the sparkle cycle for all bottles.
        allowshine = false;
    }

    //call back when hypnotic bottle is clicked
    public void HypnoticActivate(){
        _showerMovement.StartLeave();
        if(_hypnotic <= 0){
            return;
        }
        List<Customer> ents = _referenceCustomerManager.GetAllCustomers();
        foreach(Customer e in ents){
            // Only customers idle, processing, at the casket or held get the hypnotic timer, and
            // their patience is updated once right away with the current frame's delta.
            if(e._state == CustomerState.IDLE || e._state == CustomerState.PROCESSING || 
                e._state == CustomerState.ATCASKET || e._state == CustomerState.HELD){
                e._hypnotic = ConsVariable.hypnoticTimer;
                e.UpdatePatience(Time.deltaTime);
            }
        }
        _hypnotic--;
        allowshine = false;
        // Starts the overlay at full pulse; Update counts both down and hides the overlays when
        // the timer runs out.
        _hypnoticEffectTimer = ConsVariable.hypnoticTimer;
        _hypnoticPulse = 1;
        foreach(Sprite2D spr in _hypnoticEffects){
            spr.SetVisible(true);
        }
    }

    //call back when garlic bottle is clicked, function gets called once power has been played
    public void GarlicActivate(){
        _showerMovement.StartLeave();
        if(_garlic <= 0){
            return;
        }
        List<Customer> ents = _referenceCustomerManager.GetAllCustomers();
        foreach(Customer e in ents){
            // Unlike holy water, only walking customers are considered, and each one past the
            // entrance check is whacked with its hit counter plus one.
            if(!e.IsWalking()){
                continue;
            }
            Vector2 pos = e._entity.GetPosition();
            if(pos.y > Singleton.GetInstance()._map.GetEntrancePosition().y){//ensures the zombie/hooman is not past the 
                e.ZombieIsWhacked(e._hitCounter+1);                          //entrance, aka outside of the house
            }
        }
        _garlic--;
        allowshine = false;
    }

    //update function mainly for the hypnotic powerup, allows hypnotic effect overlay to start fading
    public void Update(float delta){
        // Does nothing unless the overlay timer is running; it needs the elapsed time each frame.
        if(_hypnoticEffectTimer > 0){
            _hypnoticEffectTimer -= delta;
            // On the frame the timer reaches zero the overlays are hidden and the alpha is left as
            // it was.
            if(_hypnoticEffectTimer <= 0){
                foreach(Sprite2D spr in _hypnoticEffects){
                    spr.SetVisible(false);
                }
                return;
            }
            _hypnoticPulse -= delta;
            if(_hypnoticPulse <= 0){
                _hypnoticPulse = 1;
            }

            // Alpha follows |pulse - 0.5| / 0.5: pulse 1 gives 1, 0.75 gives 0.5, 0.5 gives 0 and
            // 0.25 gives 0.5, so the overlay fades out and back in each second.
            if(_hypnoticPulse > 0.5f){
                _hypnoticalpha = (_hypnoticPulse-0.5f)/0.5f;
            }
            else
            {
                _hypnoticalpha = (0.5f-_hypnoticPulse)/0.5f;
            }
            foreach(Sprite2D spr in _hypnoticEffects){
                spr.SetAlpha(_hypnoticalpha);
            }
        }
    }

    //hides the hypnotic effect
    public void HideHypnoticEffets(){
        // Hides the overlays without resetting _hypnoticEffectTimer, so Update keeps counting down
        // and setting alpha until the timer ends.
        foreach(Sprite2D spr in _hypnoticEffects){
            spr.SetVisible(false);
        }
    }

    //destroys power ups - sprites and animations are also destroyed
    public void DestroyPowerManager(){
        // Sprites held in fields are destroyed explicitly; the bottles, shower and timer objects
        // are parented to _group and go when it is destroyed at the end.
        if(_showerMovement != null){
            _showerMovement.DestroyMovement();
        }
        if(_table != null){
            _table.DestroySprite();
        }
        _table = null;
        _textures.Clear();
        _referenceCustomerManager = null;
        foreach(Sprite spr in _sprayEffect){
            spr.DestroySprite();
        }
        _sprayEffect.Clear();
        foreach(Sprite2D spr in _hypnoticEffects){
            spr.DestroySprite();
        }
        _hypnoticEffects.Clear();
        if(_shine != null){
            _shine.DestroyAnimation();
        }
        _ups.Clear();
        _dicUps.Clear();
        _particles.Clear();
        _sprayEffect.Clear();
        Object.Destroy(_group);
    }
}
