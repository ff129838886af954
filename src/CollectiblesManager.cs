/*
 * Runs a per-level collectible side quest. The constructor reads the active level's entry from the
 * collectibles XML and creates clickable static sprites and at most one wandering animal. It then
 * builds a hidden popup (title, counter text, level icon) from the squestui layout. Clicks reach
 * HitTest through the layer pushed by ActivateThisLayer. Each pickup bumps a shared counter,
 * updates the "n/total" text and slides the popup in. At the total, a two-second countdown naming
 * StartFadeUI starts the popup's leave. Update moves the animal between stations sorted into rows
 * by GenerateStationRows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

class CollectiblesManager : InputHandler
{
    /// <summary>
    /// Root object that every sprite, text, effect and timer is parented to; it also carries the
    /// WindowMovement component and is destroyed last in Destroy.
    /// </summary>
    private GameObject _parentGroup = new GameObject();
    private GameObject _timer;

    /// <summary>
    /// Its Count is the total shown in the counter text and the completion target for static
    /// pickups.
    /// </summary>
    private List<Sprite> _spritesCollectibles = new List<Sprite>();
    /// <summary>
    /// UI sprites from the squestui layout keyed by node name; ShowUI and StartFadeUI act only when
    /// a key equals _level, so the layout needs a rectangle named exactly like the level key.
    /// </summary>
    private Dictionary<string, Sprite> _icons = new Dictionary<string, Sprite>();

    public bool hit = false;
    public Sprite hitSprite;

    private Sprite _popupwindow;
    private WindowMovement _movement;
    private Text _title;
    public Text _message;
    /// <summary>
    /// Level key: the XML level name with spaces removed and lowercased, e.g. "Green Hills" becomes
    /// "greenhills"; stays empty when no level matches, which keeps the popup from ever showing.
    /// </summary>
    private string _level = string.Empty;
    /// <summary>
    /// Pickups so far; shared by static sprites and the animal, and compared with
    /// ConsVariable.AnimalMaxHit in Update and ActivateAnimal.
    /// </summary>
    private int _counter = 0;

    private AnimatedSprite _pickup;
    private AnimatedSprite _animal;
    private MoveableEntity _animalEntity;
    /// <summary>
    /// True while the animal is parked at the origin waiting for _hiddenTimer to run out.
    /// </summary>
    private bool _animalHidden;
    private float _hiddenTimer;

    /// <summary>
    /// Running depth for UI elements; each created sprite or text uses it and then adds 0.01, so
    /// later layout nodes get distinct depths.
    /// </summary>
    private float _layernumber = 100f;
    private string _textID = string.Empty;
    private int _reward = 100;

    /// <summary>
    /// Station IDs grouped by vertical screen band; ActivateAnimal picks one row and runs the
    /// animal between two of its stations.
    /// </summary>
    private List<int> _stationsRow1 = new List<int>();
    private List<int> _stationsRow2 = new List<int>();
    private List<int> _stationsRow3 = new List<int>();

    public CollectiblesManager()
    {
        _parentGroup.name = "Collectibles";
        _level = string.Empty;
        _counter = 0;
        _animalHidden = true;
        _hiddenTimer = 0f;

        // Start is called directly on the component just added; the leave callback names Hide,
        // which hides the popup once the window has left.
        _movement = _parentGroup.AddComponent<WindowMovement>();
        _movement.Start();
        _movement.SetCallbackOnLeave("Hide", this);

        List<XmlNode> levelnode = XMLParser.ParseXMLByElementName("Images/Collectibles/collectibles", "Levels", "Level");
        foreach(XmlNode node in levelnode)
        {
            XmlAttributeCollection attrib = node.Attributes;
            string levelname = attrib.GetNamedItem("name").Value;
            string levelStr = levelname.Replace(' ', '_');
            levelStr = levelStr.ToLower();

            // Level names are matched after replacing spaces with underscores and lowercasing,
            // e.g. "Green Hills" matches an active level "green_hills".
            if(levelStr == Singleton.GetInstance()._sceneElementManager._activeLevel)
            {
                _level = levelname.Replace(" ", string.Empty);
                _level = _level.ToLower();

                CreatePickUp(levelStr);

                foreach(XmlNode child in node)
                {
                    XmlAttributeCollection childAttrib = child.Attributes;
                    string filename = childAttrib.GetNamedItem("filename").Value;
                    float x = float.Parse(childAttrib.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
                    float y = float.Parse(childAttrib.GetNamedItem("posY").Value, CultureInfo.InvariantCulture);
                    float w = float.Parse(childAttrib.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
                    float h = float.Parse(childAttrib.GetNamedItem("h").Value, CultureInfo.InvariantCulture);
                    bool moving = bool.Parse(childAttrib.GetNamedItem("moving").Value);

                    // Children with moving="false" become static clickable sprites; the first
                    // moving child becomes the animal and the break stops reading further
                    // children, so at most one animal exists.
                    if(moving == false)
                    {
                        Sprite sprite = new Sprite();
                        sprite.InitSprite(filename, "Images/Collectibles/" + filename, null);
                        sprite.SetPosition(x, y, w, h);
                        sprite.SetZPosition(ConsVariable.CollectiblesLayer * 0.001f);
                        sprite.AddBoundingBoxBasedTexture();

                        _spritesCollectibles.Add(sprite);
                        sprite.GetGameObject().transform.parent = _parentGroup.transform;
                        sprite.AdjustLayering();
                    }
                    else
                    {
                        _animal = new AnimatedSprite("animal", "Images/Collectibles/" + filename, _parentGroup);
                        _animal.Play(true, 0.063f, "main");
                        _animal.SetZPosition(ConsVariable.CharacterZ);
                        _animalEntity = new MoveableEntity(_animal, 100, _animal.GetSprite(0).AdjustLayering());
                        _animalEntity.SetPosition(0f, 0f);

                        _animalHidden = true;
                        // The animal starts parked and waits 3 seconds before Update first calls
                        // ActivateAnimal.
                        _hiddenTimer = 3;

                        _animalEntity.CreateAnimalShadow(_animal.GetAnimationGroup());
                        break;
                    }
                }

                // textid and reward come from the level node itself, not its children; int.Parse
                // throws if reward is not an integer.
                _textID = attrib.GetNamedItem("textid").Value;
                _reward = int.Parse(attrib.GetNamedItem("reward").Value);

                if(Singleton.GetInstance()._zombieWindow != null)
                {
                    Singleton.GetInstance()._zombieWindow.SetSideQuestInfo("sidequest_collect_title", _textID);
                }
                else
                {
                    Debug.Log("NULL zombie window");
                }

                // Only the first matching level is used.
                break;
            }
        }

        _layernumber = ConsVariable.UILayerNumer;

        int offsetX = 0;
        // For towns 3 and 7 every UI rectangle is shifted left by 780 before it is created.
        if (Singleton.GetInstance()._currentTown == 3 || Singleton.GetInstance()._currentTown == 7)
        {
            offsetX = -780;
        }

        List<XmlNode> uiNodes = XMLParser.ParseXMLByElementName("Images/Collectibles/squestui", "Canvas", "Rectangle");
        foreach (XmlNode node in uiNodes)
        {
            XMLNodeDetails det = XMLParser.GetNodeDetails(node);
            det._x += offsetX;
            // Nodes whose name contains "text_" become Text objects; all others become sprites.
            if (CreateText(det))
            {

            }
            else
            {
                CreateSprite(det);
            }
        }

        // Runs last because it returns at once unless the level produced an animal entity.
        GenerateStationRows();
    }

    /// <summary>
    /// Sorts stations other than caskets and seats into three bands by the distance from the top of
    /// the screen to the centre of the station sprite's pixel inset.
    /// </summary>
    public void GenerateStationRows()
    {
        if(_animalEntity == null)
        {
            return;
        }

        foreach(Station station in Singleton.GetInstance()._stationManager.GetStationList())
        {
            if(station.IsCasket())
            {
                continue;
            }
            if(station.IsSeat())
            {
                continue;
            }

            Rect temp = station.GetStationSprite().GetPixelInset();
            float top = ConsVariable.SCREEN_HEIGHT - (temp.y + temp.height / 2f);
            // Under 360 is row 1, 360 to 500 inclusive is row 2, above 500 is row 3; e.g. a centre
            // at 360 or at 500 lands in row 2.
            if(top < 360)
            {
                _stationsRow1.Add(station._stationID);
            }
            else if(top >= 360 && top <= 500)
            {
                _stationsRow2.Add(station._stationID);
            }
            else if(top > 500)
            {
                _stationsRow3.Add(station._stationID);
            }
        }

        // A top or bottom row with a single station cannot give two endpoints, so it is replaced
        // by the row 2 list itself; both fields then refer to the same list object. An empty row
        // is kept as it is.
        if(_stationsRow1.Count == 1)
        {
            _stationsRow1 = _stationsRow2;
        }
        if(_stationsRow3.Count == 1)
        {
            _stationsRow3 = _stationsRow2;
        }
    }

    /// <summary>
    /// One effect animation, created hidden and reused by PlayPickup for every pickup.
    /// </summary>
    public void CreatePickUp(string level)
    {
        _pickup = new AnimatedSprite("pickup effect", "Images/Effects/mg_pickup", _parentGroup);
        _pickup.SetVisible(false);
        _pickup.SetZPosition(ConsVariable.EffectsLayer);
    }

    #region circle completion ui
    /// <summary>
    /// Hidden UI sprite from a layout node; the node whose name contains popup_window becomes the
    /// moving window's background, every other one is stored in _icons by name, and Dictionary.Add
    /// throws on a duplicate name.
    /// </summary>
    private void CreateSprite(XMLNodeDetails det)
    {
        Sprite temp = new Sprite();
        temp.InitSprite(det._name, "Images/Collectibles/" + det._filename, null);
        temp.SetPosition(det._x, det._y, det._width, det._height);
        temp.SetZPosition(_layernumber + 0.1f);
        _layernumber += 0.01f;

        temp.GetGameObject().transform.parent = _parentGroup.transform;
        temp.SetVisible(false);

        if (det._name.Contains("popup_window"))
        {
            _movement.AddSpriteToWindow(temp);
            _popupwindow = temp;
        }
        else
        {
            _icons.Add(det._name, temp);
        }
    }

    /// <summary>
    /// Returns false without creating anything for non-text nodes, so the caller falls back to
    /// CreateSprite. A node containing "questtitle" becomes the title; any other text node becomes
    /// _message, so the last such node wins.
    /// </summary>
    private bool CreateText(XMLNodeDetails det)
    {
        if(det._name.Contains("text_") == false)
        {
            return false;
        }

        Text temp = new Text();
        string text = string.Empty;
        temp.NormalText(text, _parentGroup, "FontChizz22", TextWrapMode.NEWLINE, det._width);
        
        if(det._name.Contains("questtitle"))
        {
            _title = temp;
        }
        else
        {
            _message = temp;
            if(Singleton.GetInstance()._ScaleX < 1)
            {
                det._y -= 2;
            }
        }

        // Layout rectangles are top-left based; the text goes at the rectangle's centre with y
        // flipped to bottom-origin, e.g. x 100, width 200 gives 200, and y 50, height 40 gives
        // SCREEN_HEIGHT - 70.
        temp.SetPosition(det._x + (det._width / 2), ConsVariable.SCREEN_HEIGHT - (det._y + det._height / 2),_layernumber + 1f);
        temp._width = det._width;
        temp._height = det._height;
        temp.SetVisible(false);
        _layernumber += 0.01f;

        _movement.AddTextToWindow(temp);
        return true;
    }
    #endregion

    #region nputhandler functions
    /// <summary>
    /// Stations are tested first when an animal exists; a station hit returns false so that, under
    /// PROCESS_THIS_LAYER_IF_HIT, InputManager passes the click on to later layers.
    /// </summary>
    public bool HitTest(float mx, float my)
    {
        bool hitted = false;
        hit = false;
        hitSprite = null;

        //check if station is in position
        if(_animal != null && Singleton.GetInstance()._stationManager.CollectiblesHitTest(mx, my))
        {
            Debug.Log("Station HIT");
            return false;
        }

        //check if hitted any sprite
        foreach (Sprite sprite in _spritesCollectibles)
        {
            if (sprite.HitTest(mx, my))
            {
                hitSprite = sprite;
                hitted = true;
                hit = true;
                sprite.SetVisible(false);
                _counter++;
                _message.SetText(_counter + "/" + _spritesCollectibles.Count);
                ShowUI();

                Vector2 pos = sprite.GetBottomPosition(true);
                PlayPickup(pos.x, pos.y - 15);

                // hit and hitSprite are set and cleared within the same pass, so after HitTest
                // returns they are false and null.
                hitSprite = null;
                hit = false;

                // On the last static pickup a Countdowntimer is added to the shared timer object,
                // set with 2 seconds and the name StartFadeUI.
                if (_counter == _spritesCollectibles.Count)
                {
                    if(_timer == null)
                    {
                        _timer = new GameObject();
                        _timer.name = "collectibles_showtimer";
                        _timer.transform.parent = _parentGroup.transform;
                    }

                    Countdowntimer interval = _timer.AddComponent<Countdowntimer>();
                    interval.Initialize(2f, "StartFadeUI", _timer, this);
                    interval.StartTimer();
                }
                break;
            }
        }

        // The animal is only tested when no static sprite was hit by this click.
        if(hitted == false && _animal != null)
        {
            if(_animal.HitTest(mx, my))
            {
                Vector2 pos = _animal.GetSprite(0).GetBottomPosition(false);
                PlayPickup(pos.x + 20, pos.y - 15);
                // A hit animal is stopped, parked at the origin and hidden for 3 or 4 seconds,
                // since integer Random.Range excludes its upper bound.
                _animalEntity.StopMoving();
                _animalEntity.SetPosition(0f, 0f);
                _hiddenTimer = Random.Range(3, 5);
                _animalHidden = true;
                _counter++;
                _message.SetText(_counter + "/" + ConsVariable.AnimalMaxHit);
                ShowUI();

                if(_counter == ConsVariable.AnimalMaxHit)
                {
                    if(_timer == null)
                    {
                        _timer = new GameObject();
                        _timer.name = "collectibles_showtimer";
                        _timer.transform.parent = _parentGroup.transform;
                    }

                    Countdowntimer interval = _timer.AddComponent<Countdowntimer>();
                    interval.Initialize(2f, "StartFadeUI", _timer, this);
                    interval.StartTimer();
                }

                hitted = true;
            }
        }

        return hitted;
    }

    /// <summary>
    /// The parameter only gates the call: with hitSprite null and a non-null spr it returns;
    /// otherwise spr is replaced by hitSprite, which fades over 0.5 seconds and is then cleared.
    /// </summary>
    public void StartFadeCollectible(Sprite spr = null)
    {
        if(hitSprite == null && spr != null)
        {
            return;
        }

        spr = hitSprite;
        Fadeout fade = spr.GetGameObject().AddComponent<Fadeout>();
        fade._maxtimer = 0.5f;
        fade.Initialize(spr, 0f);

        hitSprite = null;
        hit = false;
    }
    #endregion

    #region circle completion functions
    /// <summary>
    /// Does nothing unless the layout had an icon keyed by _level; otherwise makes the title,
    /// message, popup and level icon visible at full alpha, adds the icon to the moving window and
    /// starts the entry movement.
    /// </summary>
    public void ShowUI()
    {
        if (_icons.ContainsKey(_level))
        {
            if(_timer == null)
            {
                _timer = new GameObject();
                _timer.name = "collectibles_showtimer";
                _timer.transform.parent = _parentGroup.transform;
            }

            Color original;
            if (_title != null)
            {
                _title.SetVisible(true);
                original = _title.GetGuiText().material.color;
                _title.GetGuiText().material.color = Utils.changeColor(_title.GetGuiText().material.color, original.r, original.g, original.b, 1f);
            }
            
            original = _message.GetGuiText().material.color;
            _message.SetVisible(true);
            original = _message.GetGuiText().material.color;
            _message.GetGuiText().material.color = Utils.changeColor(_message.GetGuiText().material.color, original.r, original.g, original.b, 1f);

            _popupwindow.SetVisible(true);
            _popupwindow.SetAlpha(1f);
            _icons[_level].SetVisible(true);
            _icons[_level].SetAlpha(1f);
            _movement.AddSpriteToWindow(_icons[_level]);
            _movement.StartEntry();
        }
    }

    /// <summary>
    /// Starts the window's leave, whose Hide callback then hides the popup, and queues the quest
    /// text, title string and reward in the no-mess window when that window exists.
    /// </summary>
    public void StartFadeUI()
    {
        if (_icons.ContainsKey(_level))
        {
            _movement.StartLeave();
            if(Singleton.GetInstance()._noMessWindow != null)
            {
                Singleton.GetInstance()._noMessWindow.AddToQueue(_textID,
                    Singleton.GetInstance()._stringManager.GetStringFromTable("sidequest_collect_title"), _reward);
            }
        }
    }

    /// <summary>
    /// Pushes the COLLECTIBLE layer so MouseDown reaches HitTest; InputManager ignores a second
    /// push of the same layer. With a known level it also fills the title from the "squest" +
    /// _level string and resets the counter text to 0/AnimalMaxHit before showing the popup.
    /// </summary>
    public void ActivateThisLayer()
    {
        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.COLLECTIBLE, this, LayerControl.PROCESS_THIS_LAYER_IF_HIT);
        if (_level != string.Empty && _icons.ContainsKey(_level))
        {
            if(_title != null)
            {
                _title.SetTextWithResize(Singleton.GetInstance()._stringManager.GetStringFromTable("squest" + _level));
            }
            _message.SetText("0/" + ConsVariable.AnimalMaxHit);

            ShowUI();
        }
    }
    #endregion

    /// <summary>
    /// Only presses are handled; MouseUp always returns false and MouseMove does nothing.
    /// </summary>
    public bool MouseDown(float x, float y)
    {
        return HitTest(x, y);
    }

    public bool MouseUp(float x, float y)
    {
        return false;
    }

    public void MouseMove(float x, float y)
    {
        
    }

    /// <summary>
    /// Moves the shared effect to the pickup point, plays it, registers HidePickup by name on it,
    /// then plays the pickup sound.
    /// </summary>
    private void PlayPickup(float x, float y)
    {
        _pickup.SetPosition(x, y);
        _pickup.Play(false, 0.033f, "main");
        _pickup.SetVisible(true);
        _pickup.SetCallBack("HidePickup", this);

        Singleton.GetInstance().PlaySFX("powerup_pickup");
    }

    public void HidePickup()
    {
        _pickup.SetVisible(false);
    }

    /// <summary>
    /// Shows the side-quest info only when the level has static collectibles or an animal.
    /// </summary>
    public void OnBonnieEntry()
    {
        if(_spritesCollectibles.Count > 0 || _animal != null)
        {
            Singleton.GetInstance()._zombieWindow.ShowSideQuestInfo();
        }
    }

    /// <summary>
    /// Sends the animal between two stations of row 1, 2 or 3, chosen by Random.Range(1, 4); does
    /// nothing without an animal or once the counter has reached AnimalMaxHit.
    /// </summary>
    public void ActivateAnimal()
    {
        if (_animalEntity == null)
        {
            return;
        }
        if (_counter >= ConsVariable.AnimalMaxHit)
        {
            return;
        }

        _animalHidden = false;

        int rand = Random.Range(1, 4);
        List<int> rowRandom = new List<int>();
        if(rand == 1)
        {
            rowRandom = _stationsRow1;
        }
        else if(rand == 2)
        {
            rowRandom = _stationsRow2;
        }
        else
        {
            rowRandom = _stationsRow3;
        }

        // With fewer than two stations in the row no path is set. Each index comes from
        // Random.Range(0, Count - 1), so from 0 to Count - 2; equal picks move point2 up one, e.g.
        // Count 4 with picks 2 and 2 gives 2 and 3.
        if (rowRandom.Count >= 2)
        {
            int point1 = Random.Range(0, rowRandom.Count - 1);
            int point2 = Random.Range(0, rowRandom.Count - 1);

            if (point1 == point2)
            {
                point2 += 1;

                if (point2 == rowRandom.Count)
                {
                    point2 = 0;
                }
            }

            Vector2 start = Singleton.GetInstance()._stationManager.GetStationFromID(rowRandom[point1]).GetStationSprite().GetPosition(true);
            Vector2 end = Singleton.GetInstance()._stationManager.GetStationFromID(rowRandom[point2]).GetStationSprite().GetPosition(true);
            // The start and end points sit 1 and 2 units below the station positions.
            _animalEntity.SetPosition(start.x, start.y - 1f);
            _animalEntity.GoStraightToPoint(end.x, end.y - 2f);

            // The flip state follows whether the path runs right or left; it is flipped only when
            // the current state differs, and the shadow's x offset is set to 25 or -5 along with
            // it.
            if (start.x < end.x)
            {
                if (_animal.GetSprite(0).GetFlipped())
                {
                    _animal.FlipSprites();
                    _animalEntity._shadowOffset.x = 25f;
                }
            }
            else
            {
                if (_animal.GetSprite(0).GetFlipped() == false)
                {
                    _animal.FlipSprites();
                    _animalEntity._shadowOffset.x = -5f;
                }
            }

            // The animal goes 0.01 below the smaller z of the two stations and its shadow 0.001
            // below the animal, e.g. 5.2 and 5.0 give 4.99 and 4.989.
            float temp1 = Singleton.GetInstance()._stationManager.GetStationFromID(rowRandom[point1]).GetStationSprite().GetZPosition();
            float temp2 = Singleton.GetInstance()._stationManager.GetStationFromID(rowRandom[point2]).GetStationSprite().GetZPosition();
            
            if(temp2 < temp1)
            {
                _animal.SetZPosition(temp2 - (0.01f));
            }
            else
            {
                _animal.SetZPosition(temp1 - (0.01f));
            }
            
            _animalEntity._shadow.SetZPosition(_animal.GetZPosition() - 0.001f);
        }

        Debug.Log("Animal activated");
    }

    /// <summary>
    /// Per-frame driver for the animal; it stops for good once the counter reaches AnimalMaxHit,
    /// and static pickups raise the same counter.
    /// </summary>
    public void Update()
    {
        if(_animalEntity == null)
        {
            return;
        }
        if(_counter >= ConsVariable.AnimalMaxHit)
        {
            return;
        }

        float deltatime = Time.deltaTime;
        if(_animalHidden)
        {
            // Counts down only while hidden; when it reaches zero, ActivateAnimal clears
            // _animalHidden, so the countdown stops.
            _hiddenTimer -= deltatime;
            if(_hiddenTimer <= 0f)
            {
                ActivateAnimal();
            }
        }
        else
        {
            _animalEntity.Update();
            // When the entity is no longer moving it is parked at the origin and hidden for 3 or 4
            // seconds before the next run.
            if(_animalEntity.CheckMoving() == false)
            {
                _hiddenTimer = Random.Range(3, 5);
                _animalHidden = true;
                _animalEntity.SetPosition(0f, 0f);
            }
        }
    }
    
    /// <summary>
    /// Releases the UI, collectibles, animal and effect one by one, then destroys the timer and the
    /// root object.
    /// </summary>
    public void Destroy()
    {
        #region ui
        if (_popupwindow != null)
        {
            _popupwindow.DestroySprite();
            _popupwindow = null;
        }
        if (_title != null)
        {
            _title.DestroyText();
            _title = null;
        }
        if (_message != null)
        {
            _message.DestroyText();
            _message = null;
        }
        foreach (string key in _icons.Keys)
        {
            _icons[key].DestroySprite();
        }
        _icons.Clear();
        #endregion

        hitSprite = null;
        foreach (Sprite spr in _spritesCollectibles)
        {
            spr.DestroySprite();
        }
        _spritesCollectibles.Clear();

        if(_animal != null)
        {
            _animal.DestroyAnimation();
            _animalEntity.DestroyEntity();
            _animal = null;
            _animalEntity = null;
        }

        if(_pickup != null)
        {
            _pickup.DestroyAnimation();
        }

        if (_timer != null)
        {
            GameObject.Destroy(_timer);
        }
        GameObject.Destroy(_parentGroup);
    }

    /// <summary>
    /// Leave callback registered with WindowMovement in the constructor.
    /// </summary>
    public void Hide()
    {
        _popupwindow.SetVisible(false);
    }
}
