/*
 * Builds a hover panel that shows the title, description and price of an upgrade or purchase for a
 * station, the main character's weapon or equipment, or an assistant. Initialize reads the panel's
 * layout from an XML canvas, creates one text or sprite per node, and records each node's offset
 * in XML order. Each Hover method then fills in the texts, works out an anchor point near the
 * target, places every element through SetPosition and starts a fade-in. The matching NotHovering
 * method starts a fade-out. Update, called each frame, advances the shared NumericProcess that
 * drives both fades.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/**
 * The hover window that appears when the player is hovering over an upgradeable item
 * This handles the UI in the hover window.
 */
public class UpgradeHover
{

    GameObject _parentTransform;
    /// <summary>
    /// One entry per created element, in XML node order. SetPosition reads fixed indexes 0 and 2 to
    /// 8, so reordering or adding nodes in the XML changes which element each index belongs to.
    /// </summary>
    List<Vector2> _offsets;

    /// <summary>
    /// Z value handed to each new element and then incremented, so later XML nodes get a larger
    /// value. Texts use the negated value.
    /// </summary>
    float _layerNumber;

    Sprite _bg;
    Sprite _insufficient;
    Sprite _box;

    Text _title;
    Text _body;
    Text _price;

    //Hover Targets
    Station _targetStation;
    MainCharacter _targetCharacter;
    Assistant _targetAssistant;

    /// <summary>
    /// Size and origin of the "upgrade_bg" node, used by SetPosition to keep the panel inside the
    /// screen.
    /// </summary>
    Rect _bgRect;

    bool _characterEquipmentFocus; //false is weapon, true is equipment

    /// <summary>
    /// Set at once by Show and Hide, before the fade finishes. The Hover methods check it to decide
    /// whether a repeated hover is ignored.
    /// </summary>
    bool _visible;

    /// <summary>
    /// At most one of _hiding and _showing is true. Both are false once a fade has finished.
    /// </summary>
    bool _hiding;
    bool _showing;
    NumericProcess _numProcess;

    //upgrades
    Sprite _bonusFasterIcon;
    Sprite _bonusPatienceIcon;
    Sprite _bonusStarIcon;


    public UpgradeHover()
    {


    }

    /**
     * 
     * XML structure should contain all items with unique names, which is matched to certain type or graphic. 
     * 
     * Text objects are anything with "text_" prefix
     * 
     * Backgrounds should have "bg" in them.
     * 
     */
    public void Initialize()
    {
        // Root object for the sprites. Deactivating it hides the whole panel, and destroying it in
        // Destroy removes the parented sprites with it.
        _parentTransform = new GameObject();
        _parentTransform.name = "UpgradeHover";

        //We want everything to live on UILayerNumer + 10 so that this stays above the overlay and game menu alerts
        //Keep in mind, we're making the zorder major number the NEGATIVE OF THE LAYER NUMBER ADDED.
        //So UpgradeHover should actually be pushed back, just has zorder relative to upgrade number that is correct.
        List<XmlNode> list = XMLParser.ParseXMLByElementName("Images/LevelDetails/UpgradeWindow/upgradehover", "Canvas", "Rectangle");
        _layerNumber = ConsVariable.UILayerNumer + 10;
        _offsets = new List<Vector2>();

        foreach (XmlNode node in list)
        {
            XMLNodeDetails det = XMLParser.GetNodeDetails(node);

            // Text nodes add their own offset and raise the layer inside CreateText, so they skip
            // the sprite path.
            if (CreateText(det))
            {
                continue;
            }
            Sprite sprite = CreateSprite(det);
            if (sprite != null)
            {
                sprite.GetGameObject().transform.parent = _parentTransform.transform;
            }

            // CreateSprite already stores this sprite. This step also hides it so the panel starts
            // without the warning.
            if (det._name.Contains("insufficient"))
            {
                _insufficient = sprite;
                _insufficient.SetZPosition(_layerNumber);
                _insufficient.SetVisible(false);
            }
        }

        // _numProcess is still null here, so Hide takes its early branch and deactivates the root
        // at once instead of fading.
        Hide();
        _numProcess = new NumericProcess(0.0f, 1.0f, 0.35f);
        // Leaves the process finished, so Update does nothing until Show or Hide resets it.
        _numProcess.ForceEnd();
    }

    /**
     * Update called through Menu
     * Handles fading animations, etc
     */
    public void Update()
    {
        // Returns early when no fade is running, so the process is not advanced needlessly.
        if (!_hiding && !_showing)
        {
            return;
        }

        _numProcess.Update();

        if (_hiding)
        {
            // The process runs from 0 to 1 in both directions, so fading out inverts it. For
            // example, a value of 0.25 gives an alpha of 0.75.
            SetAlpha(1.0f - _numProcess.GetCurrentValue());
        }
        else if (_showing)
        {
            SetAlpha(_numProcess.GetCurrentValue());
        }

        // The texts stay hidden for the whole fade and only appear when a fade-in completes. A
        // finished fade-out also deactivates the root.
        if (_numProcess.IsFinished())
        {
            _title.SetVisible(_showing);
            _body.SetVisible(_showing);
            _price.SetVisible(_showing);
            if (_hiding)
            {
                _parentTransform.SetActiveRecursively(false);
            }
            _hiding = false;
            _showing = false;
        }
    }

    /// <summary>
    /// Fades only the sprites. Texts are shown or hidden, not faded.
    /// </summary>
    private void SetAlpha(float a)
    {
        _bg.SetAlpha(a);
        _insufficient.SetAlpha(a);

        _bonusFasterIcon.SetAlpha(a);
        _bonusPatienceIcon.SetAlpha(a);
        _bonusStarIcon.SetAlpha(a);

        _box.SetAlpha(a);
    }

    /**
     * Resets the item that was being hovered over (first viewed item should be the last viewed)
     */
    public void ResetTargets()
    {
        _targetStation = null;
        _targetAssistant = null;
        _targetCharacter = null;
    }

    //create text nodes: The ones with "text_" in them
    private bool CreateText(XMLNodeDetails det)
    {
        if (!det._name.Contains("text_"))
        {
            return false;
        }
        // Text nodes need at least one underscore. The title and body roles come from substrings
        // of the name, and any other text node becomes the price.
        string[] strs = det._name.Split('_');
        if (strs.Length < 2)
        {
            return false;
        }
        
        Text text = new Text();
        if(det._name.Contains("title"))
        {
            text.TextWithOutline("----", _parentTransform, "FontChizz22", TextWrapMode.NONE, 100, 1);
            _title = text;
        }
        else if (det._name.Contains("body"))
        {
            text.NormalText("----", _parentTransform, "FontChizz18", TextWrapMode.NEWLINE, det._width);
            text.SetColor(ConsVariable.lightyellow);
            _body = text;
        }
        else
        {
            text.TextWithOutline("----", _parentTransform, "FontChizz28", TextWrapMode.RESIZE, det._width, 1);
            text.SetColor(ConsVariable.orange, Color.black);
            _price = text;
        }
        // Texts are placed at the node's centre with y flipped against SCREEN_HEIGHT. Their offset
        // is stored unflipped, and SetPosition applies the same flip.
        text.SetPosition((float)(det._x + det._width / 2), ConsVariable.SCREEN_HEIGHT - (float)(det._y + det._height / 2), _layerNumber * -1);
        
        _offsets.Add(new Vector2((float)(det._x + det._width / 2), (float)(det._y + det._height/2)));
        text._width = det._width;
        text._height = det._height;
        _layerNumber++;
        
        return true;
    }

    //create sprite nodes
    private Sprite CreateSprite(XMLNodeDetails det)
    {
        Sprite sprite = null;
        if (det == null)
        {
            return sprite;
        }
        string baseString = "Images/LevelDetails/UpgradeWindow/";
        sprite = new Sprite();
        sprite.InitSprite(det._name, baseString + det._filename, null);
        sprite.SetPosition((float)det._x, (float)det._y, (float)det._width, (float)det._height);
        sprite.SetZPosition(_layerNumber);
        _layerNumber++;

        // "upgrade_bg_box" must be tested before "upgrade_bg" because it also contains that
        // substring.
        if (det._name.Contains("upgrade_bg_box"))
        {
            _box = sprite;
        }
        else if (det._name.Contains("upgrade_bg"))
        {
            _bg = sprite;
            _bgRect = new Rect(det._x, det._y, det._width, det._height);
        }
        else if (det._name.Contains("insufficient"))
        {
            _insufficient = sprite;
        }
        else if (det._name.Contains("bonus_"))
        {
            // The bonus icon is chosen by file name, not by node name. An unknown file name leaves
            // the sprite unassigned, but its offset is still recorded.
            switch (det._filename)
            {
                case "bonus_faster":
                    _bonusFasterIcon = sprite;
                    break;
                case "bonus_patience":
                    _bonusPatienceIcon = sprite;
                    break;
                case "bonus_star":
                    _bonusStarIcon = sprite;
                    break;
                default:
                    break;
            }
        }

        // Sprite offsets are the node's top-left corner, unlike text offsets, which are centres.
        _offsets.Add(new Vector2((float)det._x, (float)det._y));
        return sprite;
    }
    
    /**
     * Method called on station HoverOn event
     */
    public void HoverOnStation(Station st)
    {
        //if target is same or if we are already visible with another hover, ignore.
        if (_targetStation == st || _targetCharacter != null || _targetAssistant != null)
        {
            // A different station while visible is not ignored. The panel switches to it and
            // restarts the fade-in.
            if (_visible)
            {
                return;
            }
        }
        ResetTargets();

        //new target
        _targetStation = st;

        // The new station is already stored as the target, so the matching NotHoveringStation call
        // can still hide an older panel.
        if (st._stationLevel == UpgradeLevel.THIRD)
        {
            Debug.Log("Station is at Max Level");
            return;
        }

        string title;
        string body = "";
        string cost;
        bool canBuy = true;

        string stationName = st.GetStationDetails()._action;

        if (st._isBuyable)
        {
            title = Singleton.GetInstance()._stringManager.GetStringFromTable("purchaseTitle");
            int price = Singleton.GetInstance()._buyableManager.GetPriceStation(st.GetStationName());
            // "$#,0" adds a dollar sign and thousands separators with no decimals. For example,
            // 1500 becomes "$1,500".
            cost = price.ToString("$#,0");
            body = Singleton.GetInstance()._stringManager.GetStringFromTable(stationName + "buy");

            canBuy = Singleton.GetInstance()._buyableManager.CanBuyStation(st);
        }
        else
        {

            // One past the current level. A level whose integer value is 1 gives 2, and the key
            // becomes stationName + "upgradetitle2". Value 0 uses the bare "upgradetitle" key.
            int upgradeLevel = (int)st._stationLevel+1;
            //convert - upgradetitle -> full
            string stationBodyLevel = stationName + "upgradetitle";
            if (upgradeLevel > 1)
            {
                stationBodyLevel += upgradeLevel.ToString();
            }

            title = Singleton.GetInstance()._stringManager.GetStringFromTable("upgradeTitle");
            stationBodyLevel = stationName + "upgradetitle";
            if (upgradeLevel > 1)
            {
                stationBodyLevel += upgradeLevel.ToString();
            }
            body = Singleton.GetInstance()._stringManager.GetStringFromTable(stationBodyLevel);

            List<float> prices = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices(st.GetStationName());

            // Prices are indexed by the current level, so the entry at index 0 is the cost of the
            // first upgrade.
            cost = ((int)prices[(int)st._stationLevel]).ToString("$#,0");
            canBuy = Singleton.GetInstance()._stationManager.CheckUpgradable(st);
        }


        _title.SetText(title);
        _body.SetTextWithResize(body);
        _price.SetTextWithResize(cost);


        //make sure I don't cover up the station here
        Vector2 pos = st.GetStationSprite().GetBoundingBox().GetCenter();
        pos.x += 30;
        // Converts the station centre into the panel's flipped y space and raises it by 100.
        pos.y = ConsVariable.SCREEN_HEIGHT - pos.y - 100; 
        if (st.IsCasket())
        {
            // Moves the panel away from a casket: to the left on the right half of the 1024-wide
            // screen (x over 512), and to the right otherwise.
            if (pos.x > 512)
            {
                pos.x -= 50;
            }
            else 
            {
                pos.x += 50;
            }
        }
        else if (st.IsSeat())
        {
            pos.y = 300;
        }

        SetPosition(pos, false);
        // Show must run before the bonus colouring below. It resets all three icons to dark grey,
        // and the code below then brightens the icons that apply.
        Show(true);
        
        if (!st._isBuyable)
        {

            // An icon is lit if its keyword appears in the station's callback names or equals its
            // upgrade name.
            if (st._callbackFunctionNames.Contains("completetask"))
            {
                _bonusFasterIcon.SetColor(new Color(1,1,1,1));
            }
            if (st._callbackFunctionNames.Contains("addpatiencerate"))
            {
                _bonusPatienceIcon.SetColor(new Color(1, 1, 1, 1));
            }
            if (st._callbackFunctionNames.Contains("addrevivalmeter"))
            {
                _bonusStarIcon.SetColor(new Color(1, 1, 1, 1));
            }
            switch (st._upgradeName)
            {
                case "completetask":
                    _bonusFasterIcon.SetColor(new Color(1, 1, 1, 1));
                    break;
                case "addpatiencerate":
                    _bonusPatienceIcon.SetColor(new Color(1, 1, 1, 1));
                    break;
                case "addrevivalmeter":
                    _bonusStarIcon.SetColor(new Color(1, 1, 1, 1));
                    break;
                default:
                    break;
            }
        }
        // Set after Show, which does not touch this sprite, so it keeps whatever state was last
        // set.
        _insufficient.SetVisible(!canBuy);
    }

    /**
     * Method called by character HoverOn event
     * Equipment flag determines weapon or equipment
     */
    public void HoverCharacter(MainCharacter character, bool upgradeEquipment = true, float x = -1, float y = -1)
    {
        //if target is same or if we are already visible with another hover, ignore.
        if (_targetStation != null || _targetCharacter == character || _targetAssistant != null)
        {
            if (_visible)
            {
                return;
            }
        }
        ResetTargets();
        _targetCharacter = character; 
        _characterEquipmentFocus = upgradeEquipment;

        string title, body, cost;


        string stationBodyLevel = "beupgradetitle";
        bool canBuy = true;
        Vector2 pos = character._activeAnimation._animatedSprite3D.GetBottomPosition(true);
        // Both coordinates must differ from -1 to override the animation's bottom position, so
        // passing only x has no effect.
        if (x != - 1 && y != -1)
        {
            pos = new Vector2(x, y);
        }


        if (upgradeEquipment == true)
        {
            title = Singleton.GetInstance()._stringManager.GetStringFromTable("bonnieupgrade");
            int upgradeLevel = character.GetStats().UpgradeEquipmentLevel;
            // The current equipment level is the price index. Its string key uses level + 1, for
            // example "beupgrade2" when the level is 1.
            float price = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices("BonnieEquipment")[upgradeLevel];
            cost = price.ToString("$#,0");
            canBuy = character.CanUpgrade("BonnieEquipment");


            //convert - upgradetitle -> full
            stationBodyLevel = "beupgrade";
            upgradeLevel++;
            if (upgradeLevel > 1)
            {
                stationBodyLevel += upgradeLevel.ToString();
            }
            body = Singleton.GetInstance()._stringManager.GetStringFromTable(stationBodyLevel);

            // Places the panel to the left of the character on the right half of the screen, and
            // to the right of it otherwise.
            if (pos.x > 512)
            {
                pos.x -= 300;
            }
            else
            {
                pos.x += 80;
            }
            pos.y -= 50;
            
        }
        else
        {
            title = Singleton.GetInstance()._stringManager.GetStringFromTable("weaponupgrade");
            int upgradeLevel = character.GetStats().UpgradeWeaponLevel;
            cost = Singleton.GetInstance()._upgradeManager.GetStationUpgradePrices("BonnieWeapon")[upgradeLevel].ToString("$#,0");
            canBuy = character.CanUpgrade("BonnieWeapon");


            //convert - upgradetitle -> full
            stationBodyLevel = "bwupgrade";
            upgradeLevel++;
            if (upgradeLevel > 1)
            {
                stationBodyLevel += upgradeLevel.ToString();
            }
            body = Singleton.GetInstance()._stringManager.GetStringFromTable(stationBodyLevel);

            // For a weapon, the panel is anchored beside the weapon item table rather than the
            // character. Its y is flipped against SCREEN_HEIGHT using the table's bottom edge.
            Rect r = Singleton.GetInstance()._weaponsManager._itemTable.GetPixelInset();

            if (r.x > 512)
            {
                pos.x = r.x - 50;
            }
            else
            {
                pos.x = r.x + r.width;
            }
            pos.y = ConsVariable.SCREEN_HEIGHT - r.y - r.height;
            
        }

        _title.SetText(title);
        _body.SetTextWithResize(body);
        _price.SetTextWithResize(cost);


        // A final nudge keeps the anchor away from the right and bottom edges before SetPosition
        // applies its own bounds.
        if (pos.x > 900)
        {
            pos.x -= 150;
        }
        if (pos.y < 150)
        {
            pos.y += 150;
        }

        SetPosition(pos, true);
        // Characters get no bonus icons, and centerPrice shifts the price and box to fill that
        // space.
        Show(false);

        _insufficient.SetVisible(!canBuy);
    }

    /**
     * Method called by assistant HoverOn event
     */
    public void HoverAssistant(Assistant asst)
    {
        //if target is same or if we are already visible with another hover, ignore.
        if (_targetStation != null || _targetCharacter != null || _targetAssistant == asst)
        {
            if (_visible)
            {
                return;
            }
        }

        // This check runs before ResetTargets, so a locked assistant leaves the previous target
        // and panel state untouched.
        if (asst._lockState != assistantLockState.UNLOCKED)
        {
            Debug.Log("Assistant cannot be upgraded, lockstate at: " + asst._lockState.ToString());
            return;
        }
        ResetTargets();

        _targetAssistant = asst;


        string baseString = asst.GetAssistantData()._filepath;

        string title = Singleton.GetInstance()._stringManager.GetStringFromTable("assistantupgrade");
        _title.SetText(title);


        //convert - upgradetitle -> full
        string body = Singleton.GetInstance()._stringManager.GetStringFromTable( baseString + "upgradetitle");
        _body.SetTextWithResize(body);

        string cost = asst.GetAssistantCost().ToString("$#,0");

        _price.SetTextWithResize(cost);

        // The player can afford it when the cost is at or below the active profile's money. Equal
        // amounts count as affordable.
        bool canBuy = asst.GetAssistantCost() <= ProfileManager.GetInstance().GetActiveProfile().money;


        Vector2 pos = asst._entity.GetPosition();
        pos.x += 50;
        pos.y -= 80; 
        // Near the right edge, the anchor is moved from 50 right of the assistant to 300 left of
        // it.
        if (pos.x > 800)
        {
            pos.x = asst._entity.GetPosition().x - 300;
        }
        SetPosition(pos, true);
        Show(false);

        _insufficient.SetVisible(!canBuy);
    }


    /**
     * Show the window with fade
     */
    public void Show(bool hasUpgradeBonus)
    {
        _visible = true;
        // Reactivates the root, which a finished fade-out had turned off.
        _parentTransform.SetActiveRecursively(true);
        if (hasUpgradeBonus)
        {
            _bonusStarIcon.SetVisible(true);
            _bonusFasterIcon.SetVisible(true);
            _bonusPatienceIcon.SetVisible(true);

            _bonusStarIcon.SetColor(new Color(.1f,.1f,.1f));
            _bonusFasterIcon.SetColor(new Color(.1f, .1f, .1f));
            _bonusPatienceIcon.SetColor(new Color(.1f, .1f, .1f));
            
        }
        else
        {
            _bonusStarIcon.SetVisible(false);
            _bonusFasterIcon.SetVisible(false);
            _bonusPatienceIcon.SetVisible(false);
        }

        // Only true before Initialize has created the process. In that case the panel appears with
        // no fade state changed.
        if (_numProcess == null)
        {
            return;
        }
        _hiding = false;
        _showing = true;
        _numProcess.Reset(0.35f);
        _title.SetVisible(false);
        _body.SetVisible(false);
        _price.SetVisible(false);
        // Starts from fully transparent. Update raises the alpha as the process advances, and the
        // texts stay hidden until it ends.
        SetAlpha(0);
    }

    /**
     * Hide the window with fade
     */
    public void Hide()
    {
        _visible = false;
        if (_numProcess == null)
        {
            // Used during Initialize, before the process exists. It hides the root at once with no
            // fade.
            _parentTransform.SetActiveRecursively(false);
            return;
        }
        _title.SetVisible(false);
        _body.SetVisible(false);
        _price.SetVisible(false);
        _hiding = true;
        _showing = false;
        _numProcess.Reset(0.35f) ;
        // Starts fully opaque so that Update can fade out from 1.
        SetAlpha(1);
    }

    /**
     * Set the position of the window given the pos (the spawning position)
     * Changes the pos based on bounds placed as well.
     */
    public void SetPosition(Vector2 pos, bool centerPrice)
    {
        // Moves the panel a full background width to the left when its centre would pass x = 900.
        if (pos.x + _bgRect.width/2 > 900)
        {
            pos.x -= _bgRect.width;
        }
        //don't overlap ontop of the theromstat or the pda buttons
        if (pos.y > 100)
        {
            // Anchors above 100 move up by three quarters of the panel height, then anything below
            // 100 is clamped to 100. For example, y = 120 with a height of 200 becomes -30, then
            // 100. An anchor of exactly 100 is left unchanged.
            pos.y -= _bgRect.height * 3 / 4;
        }
        
        if (pos.y < 100)
        {
            pos.y = 100;
        }

        // 53 shifts the box and price sideways when the bonus icons are hidden.
        int extra = centerPrice == false? 0 : 53;

        // The box shares the background's offset at index 0, so index 1 is never read here.
        _bg.SetPosition(pos.x + _offsets[0].x, pos.y + _offsets[0].y, false, true);
        _box.SetPosition(pos.x + _offsets[0].x + extra, pos.y + _offsets[0].y, false, true);

        // Texts use a flipped y (SCREEN_HEIGHT minus the sprite-space y), matching how CreateText
        // first placed them.
        _title.SetPosition(pos.x + _offsets[2].x, ConsVariable.SCREEN_HEIGHT - (pos.y + _offsets[2].y));
        _body.SetPosition(pos.x + _offsets[3].x, ConsVariable.SCREEN_HEIGHT - (pos.y + _offsets[3].y));
        _price.SetPosition(pos.x + _offsets[4].x+extra, ConsVariable.SCREEN_HEIGHT - (pos.y + _offsets[4].y));

        _insufficient.SetPosition(pos.x + _offsets[5].x, pos.y + _offsets[5].y, false, true);

        _bonusPatienceIcon.SetPosition(pos.x + _offsets[6].x, pos.y + _offsets[6].y, false, true);
        _bonusStarIcon.SetPosition(pos.x + _offsets[7].x, pos.y + _offsets[7].y, false, true);
        _bonusFasterIcon.SetPosition(pos.x + _offsets[8].x, pos.y + _offsets[8].y, false, true);

    }


    /**
     * Remove the hover for character if not hovering on a character
     */
    public void NotHoveringCharacter(bool equipment)
    {
        // Hides only when the call is for the item currently shown (equipment or weapon). Leaving
        // the weapon does not close an equipment panel.
        if (_characterEquipmentFocus )
        {
            if (equipment && _targetCharacter != null && _visible)
            {
                Hide();
            }
        }
        if (!_characterEquipmentFocus && !equipment && _targetCharacter != null && _visible)
        {
            Hide();
        }
    }

    /**
     * Remove the hover for station if not hovering on a station
     */
    public void NotHoveringStation()
    {
        // Applies only while a station is the target, so leaving a station does not hide a
        // character or assistant panel.
        if ( _targetStation != null  && _visible)
        {
            Hide();
        }
    }

    /**
     * Remove the hover for assistant if not hovering on a assistant
     */
    public void NotHoveringAssistant()
    {
        if (_targetAssistant != null && _visible)
        {
            Hide();
        }
    }

    /**
     * Cleanup
     */
    public void Destroy()
    {
        if (_title != null)
        {
            _title.DestroyText();
        }
        _title = null;
        if (_body != null)
        {
            _body.DestroyText();
        }
        _body = null;
        if (_price != null)
        {
            _price.DestroyText();
        }
        _price = null;
        _targetCharacter = null;
        _targetAssistant = null;
        _targetStation = null;
        // Empties the offsets so that a later Initialize starts indexing again from 0.
        _offsets.Clear();

        if (_insufficient != null)
        {
            _insufficient.DestroySprite();
        }

        _bonusFasterIcon.DestroySprite();
        _bonusPatienceIcon.DestroySprite();
        _bonusStarIcon.DestroySprite();

        // Destroying the root also destroys the sprites parented to it in Initialize, such as the
        // background and box.
        GameObject.Destroy(_parentTransform);
    }


}
