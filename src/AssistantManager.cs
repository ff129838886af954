/*
 * Owns every assistant on a level and drives them from input, the frame loop and a delayed timer.
 * The constructor registers the manager as an input layer, then builds the list from the assistant
 * details and the active profile's lock states. Each frame, Update ticks every assistant and
 * caches whether any is still entering and whether a door must stay open. After SetupForUpgrades
 * turns on upgrade mode, mouse moves and clicks go through UpgradeHoverTest and UpgradeHitTest,
 * which feed the hover display and the upgrade window, and UpgradeAssistant spends profile money
 * to level an assistant up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssistantManager : InputHandler
{
    /// <summary>
    /// Layer given to the constructor; CreateAssistants passes the same value to each Assistant it
    /// creates.
    /// </summary>
    public int _layerNumber;
    /// <summary>
    /// An assistant's position in this list equals its _index, because _index is set to Count just
    /// before Add; GetAssistantFromIndex relies on that.
    /// </summary>
    private List<Assistant> _assistantList = new List<Assistant>();
    /// <summary>
    /// True when no assistant is in the ENTERING state. Update recomputes it each frame, so it is
    /// also true when the list is empty.
    /// </summary>
    public bool _allAssistantsEntered;
    /// <summary>
    /// Set by SetupForUpgrades once at least one assistant exists; UpgradeHitTest and
    /// UpgradeHoverTest do nothing while it is false.
    /// </summary>
    public bool _upgrade;
    /// <summary>
    /// Cached each frame by Update, using the same rule that NeedDoorOpen evaluates on demand.
    /// </summary>
    public bool _updateDoorOpen;

    /// <summary>
    /// Latest text from UpgradeHoverTest, refreshed on every mouse move; empty when nothing is
    /// hovered or upgrade mode is off.
    /// </summary>
    public string _hoveredString = string.Empty;

    public AssistantManager(int layer, int levelNumber, bool interior = true)
    {
        // PROCESS_BELOW_LAYERS lets input continue on to lower layers after this one. The manager
        // is registered before any assistant exists.
        Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.ASSITANT, this, LayerControl.PROCESS_BELOW_LAYERS);
        _layerNumber = layer;
        CreateAssistants(levelNumber, layer, interior);
        _allAssistantsEntered = false;
        _upgrade = false;
    }

    /// <summary>
    /// For each details entry, the profile is first seeded with a LOCKED entry and the stored state
    /// is then read back. In an interior level, a LOCKED entry whose minimum level is reached
    /// becomes a zombie whose entry is scheduled by a timer. The break then ends the whole loop, so
    /// at most one locked assistant is made and later entries are not visited. Non-locked entries
    /// that have an assistant point on the map become real assistants at that waypoint.
    /// </summary>
    public void CreateAssistants(int level, int layer, bool interior)
    {
        for(int i = 0; i < Singleton.GetInstance()._qdsManager.CountAssistantDetails(); i++)
        {
            AssistantDetails details = Singleton.GetInstance()._qdsManager.GetAssistantDetails(i);
            ProfileManager.GetInstance().GetActiveProfile().AddAssistantLockedData(assistantLockState.LOCKED, details._name);
            assistantLockState assistState = ProfileManager.GetInstance().GetActiveProfile().GetAssistantState(details._name);
            if(assistState == assistantLockState.LOCKED)
            {
                if (interior)
                {
                    if(!AllowStartAssistant(details, level))
                    {
                        continue;
                    }
                    Assistant asst = new Assistant(i, layer, assistantLockState.LOCKED);
                    asst._index = _assistantList.Count;
                    _assistantList.Add(asst);
                    asst.SetAsZombie();
                    GameObject gmObject = new GameObject();
                    gmObject.name = "timer " + details._filepath;
                    Countdowntimer timer = gmObject.AddComponent<Countdowntimer>();
                    // Relaxed mode halves the delay: with an entrance time of 10, the zombie is
                    // triggered after 5 seconds.
                    float multipler = Singleton.GetInstance()._relaxedMode ? 0.5f : 1.0f;
                    // The timer calls ActivateAssistant by name on this manager, which starts the
                    // first inactive non-assistant.
                    timer.Initialize(ConsVariable.AssistantEntranceTime * multipler, "ActivateAssistant", gmObject, this);
                    timer.StartTimer();
                    break;
                }
            }

            if(Singleton.GetInstance()._map.HasAssistantPoint(details._index) && (assistState != assistantLockState.LOCKED))
            {
                Assistant asst = new Assistant(i, layer, assistState);
                asst._index = _assistantList.Count;
                _assistantList.Add(asst);
                asst._waypointId = Singleton.GetInstance()._map.GetAssistantWaypoint(details._index);
                asst.SetAsAssistant();
                // Seeding the first last-waypoint slot lets CheckAssistantOnPoint treat the
                // assistant as standing on its waypoint before it has walked anywhere.
                asst._entity._lastWaypointID[0] = asst._waypointId;
                asst._lockState = assistState;
                // Only outside levels place the entity directly and show an upgrade marker. The
                // marker appears only for UNLOCKED assistants, so LEVELEDUP ones get none.
                if (!interior)
                {
                    Vector2 position = Singleton.GetInstance()._map.GetPositionFromID(asst._waypointId);
                    asst._entity.SetPosition(position.x, position.y);
                    if(assistState == assistantLockState.UNLOCKED)
                    {
                        // The marker sits 15 units left of the assistant's position.
                        asst.CreateUpgradeIndicator(position.x - 15.0f, position.y, ConsVariable.EffectsLayer);    
                    }
                }
                asst.PlayAnimation("idle_front", "main", 0.0f, true);
            }
        }
    }

    /// <summary>
    /// Returns false for null details or when the level is below the minimum; a level equal to the
    /// minimum is allowed.
    /// </summary>
    public bool AllowStartAssistant(AssistantDetails asstDetail, int level)
    {
        if(asstDetail == null)
        {
            return false;
        }
        if(level < asstDetail._minimumLevel)
        {
            return false;
        }
        return true;
    }

    public bool MouseDown(float x, float y)
    {
        // A click only acts through the upgrade hit test, which returns false unless upgrade mode
        // is on.
        bool hit = UpgradeHitTest(x, y);

        return hit;
    }

    public void MouseMove(float x, float y)
    {
        _hoveredString = UpgradeHoverTest(x, y);
    }

    public bool MouseUp(float x, float y)
    {
        // A mouse release is never consumed.
        bool hit = false;

        return hit;
    }

    /// <summary>
    /// Starts only the first inactive zombie on each call, so each timer firing brings in one.
    /// </summary>
    public void ActivateAssistant()
    {
        foreach(Assistant asst in _assistantList)
        {
            if (!asst._isAssistant && asst.IsInactive())
            {
                asst.StartEntryAsZombie();
                return;
            }
        }
    }

    public void Update()
    {
        // Despite its name, this flags any assistant still ENTERING; the result is inverted into
        // _allAssistantsEntered.
        bool allEntered = false;
        _updateDoorOpen = false;
        foreach (Assistant asst in _assistantList)
        {
            asst.Update(Time.deltaTime);
            if(asst._state == AssistantState.ENTERING)
            {
                allEntered = true;
            }
            if (!_updateDoorOpen)
            {
                if (asst._entity._doorOpen && asst._state != AssistantState.WHACKED_LEAVING)
                {
                    _updateDoorOpen = true;
                }
            }
        }

        _allAssistantsEntered = !allEntered;
    }

    /// <summary>
    /// A walking assistant that overlaps a station's sprite box takes that station's z range:
    /// _zStart when its center is above the box center, otherwise _zEnd. When several stations
    /// overlap, the last one in the list wins, because each match overwrites the z.
    /// </summary>
    public void ProcessLayerOrdering(List<Station> stations)
    {
        foreach (Assistant asst in _assistantList)
        {
            if (!asst.IsWalking())
            {
                continue;
            }

            Vector2 assistPos = asst._boundingBox.GetCenter();
            foreach (Station st in stations)
            {
                Aabb2 stationSpriteBox = st.GetStationSprite().GetBoundingBox();
                if (stationSpriteBox.IsOverlapping(asst._boundingBox))
                {
                    Vector2 center = stationSpriteBox.GetCenter();
                    if(assistPos.y > center.y)
                    {
                        asst._entity._as.SetZPosition(st._zStart);
                    }
                    else
                    {
                        asst._entity._as.SetZPosition(st._zEnd);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only zombies are hit-tested. Returns the first hit in list order, or null.
    /// </summary>
    public Assistant GetHitAssistant(float x, float y)
    {
        Assistant hitCustomer = null;

        foreach (Assistant cust in _assistantList)
        {
            if (cust._isAssistant)
            {
                continue;
            }
            if (cust.HitTest(x, y))
            {
                hitCustomer = cust;
                break;
            }
        }

        return hitCustomer;
    }

    /// <summary>
    /// Works like GetHitAssistant but ignores zombies that are WHACKED or WHACKED_LEAVING and keeps
    /// searching past them.
    /// </summary>
    public bool GetHitAssistantTest(float x, float y)
    {
        foreach (Assistant cust in _assistantList)
        {
            if (cust._isAssistant)
            {
                continue;
            }
            if (cust.HitTest(x, y))
            {
                if (cust._state != AssistantState.WHACKED && cust._state != AssistantState.WHACKED_LEAVING)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public Assistant GetAssistantFromIndex(int index)
    {
        Assistant assistant = null;
        if(index >= 0 && index < _assistantList.Count)
        {
            assistant = _assistantList[index];
        }
        return assistant;
    }

    /// <summary>
    /// Needs both a matching station type and a real assistant; a zombie of that type is skipped.
    /// </summary>
    public Assistant GetAssistantofStation(Station st)
    {
        foreach(Assistant asst in _assistantList)
        {
            if(st._type == asst._stationType && asst._isAssistant)
            {
                return asst;
            }
        }
        return null;
    }

    /// <summary>
    /// Decided by the first assistant whose station type matches: if that one is a zombie the
    /// result is false, even when a later entry is a real assistant.
    /// </summary>
    public bool HasAssistant(Station st)
    {
        if(st == null)
        {
            return false;
        }

        foreach (Assistant asst in _assistantList)
        {
            if (st._type == asst._stationType)
            {
                return asst._isAssistant;
            }
        }

        return false;
    }

    /// <summary>
    /// Every assistant, zombies included, is activated, set idle and placed 0.001 from the
    /// character depth. The sprite's current rect is saved as its upgrade hit area. _upgrade is set
    /// inside the loop, so an empty list leaves upgrade mode off.
    /// </summary>
    public void SetupForUpgrades()
    {
        foreach(Assistant asst in _assistantList)
        {
            asst.Activate();
            asst.SetState(AssistantState.IDLE);
            asst._entity._as.SetZPosition(ConsVariable.CharacterZ - 0.001f);
            _upgrade = true;

            asst._upgradeHitRect = asst._entity._as.GetSprite(0).GetRect();
        }
    }

    /// <summary>
    /// Assistants without an upgrade indicator are skipped. The first whose indicator or upgrade
    /// rect contains the point opens the upgrade window, and the click is consumed.
    /// </summary>
    public bool UpgradeHitTest(float x, float y)
    {
        if(!_upgrade)
        {
            return false;
        }

        foreach(Assistant asst in _assistantList)
        {
            if(asst._upgradeIndicator == null)
            {
                continue;
            }
            if (asst._upgradeIndicator.HitTest(x, y) || asst.HitTestUpgrade(x, y))
            {
                Singleton.GetInstance()._upgradeWindow.SetupWindowAsst(asst);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Succeeds only for an UNLOCKED assistant the profile can afford; cost equal to money is
    /// enough. Example: money 500 and cost 300 leaves 200, and the state becomes LEVELEDUP on both
    /// the assistant and the profile. Any other case, including an assistant that is already
    /// LEVELEDUP, logs the lack-of-money message and returns false.
    /// </summary>
    public bool UpgradeAssistant(Assistant asst)
    {
        if (asst.GetAssistantCost() <= ProfileManager.GetInstance().GetActiveProfile().money && asst._lockState == assistantLockState.UNLOCKED)
        {
            string assistantName = asst.GetAssistantName();
            Debug.Log("Upgrading assistant " + assistantName);
            ProfileManager.GetInstance().GetActiveProfile().money -= asst.GetAssistantCost();
            asst._lockState = assistantLockState.LEVELEDUP;
            ProfileManager.GetInstance().GetActiveProfile().SaveData();
            ProfileManager.GetInstance().GetActiveProfile().SetAssistantLockState(assistantName, assistantLockState.LEVELEDUP);
            asst._upgradeIndicator.SetVisible(false);
            asst.PlayAnimation("upgrade_preview", "main", 0.0f, true);
            return true;
        }
        Debug.Log("Lacking money! Assistant cost is " + asst.GetAssistantCost());
        return false;
    }

    /// <summary>
    /// Every assistant is checked, so overlapping hits leave the text of the last one, and
    /// assistants not hovered go back to their normal sprite. Any state other than UNLOCKED, LOCKED
    /// included, is reported as max level. Example: a hovered UNLOCKED assistant with cost 300
    /// gives text ending in upgrade: 300.
    /// </summary>
    public string UpgradeHoverTest(float x, float y)
    {
        if (!_upgrade)
        {
            return string.Empty;
        }

        string text = string.Empty;
        bool hit = false;
        foreach (Assistant asst in _assistantList)
        {
            if(asst.HitTestUpgrade(x, y))
            {
                hit = true;
                text = "Assistant " + asst.GetAssistantName();
                if (asst._lockState == assistantLockState.UNLOCKED)
                {
                    text += " upgrade: " + asst.GetAssistantCost();
                    Singleton.GetInstance()._upgradehover.HoverAssistant(asst);
                    asst.UseUpgradeSprite(true);
                }
                else
                {
                    text += " is at max level.";
                }
            }
            else
            {
                asst.UseUpgradeSprite(false);
            }
        }

        // The hover display is cleared only when no assistant was hit at all.
        if(!hit)
        {
            Singleton.GetInstance()._upgradehover.NotHoveringAssistant();
        }

        return text;
    }

    /// <summary>
    /// Sends each assistant's lock state to both the console and the debug text; LOCKED lines leave
    /// out the behaviour state.
    /// </summary>
    public void PrintAssistantStates()
    {
        foreach (Assistant asst in _assistantList)
        {
            if (asst._lockState == assistantLockState.LOCKED)
            {
                Debug.Log("Assistant " + asst.GetAssistantName() + " is LOCKED");
                Singleton.GetInstance().SetDebugText("Assistant " + asst.GetAssistantName() + " is LOCKED");
            }
            else if(asst._lockState == assistantLockState.UNLOCKED)
            {
                Debug.Log("Assistant " + asst.GetAssistantName() + " is UNLOCKED - " + asst._state);
                Singleton.GetInstance().SetDebugText("Assistant " + asst.GetAssistantName() + " is UNLOCKED - " + asst._state);
            }
            else if (asst._lockState == assistantLockState.LEVELEDUP)
            {
                Debug.Log("Assistant " + asst.GetAssistantName() + " is LEVELEDUP - "+ asst._state);
                Singleton.GetInstance().SetDebugText("Assistant " + asst.GetAssistantName() + " is LEVELEDUP - " + asst._state);
            }
        }
    }

    /// <summary>
    /// Evaluates fresh the same rule that Update caches in _updateDoorOpen.
    /// </summary>
    public bool NeedDoorOpen()
    {
        foreach (Assistant asst in _assistantList)
        {
            if (asst._entity._doorOpen && asst._state != AssistantState.WHACKED_LEAVING)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Considers only non-locked assistants that are standing still, and matches on their first
    /// last-waypoint slot.
    /// </summary>
    public bool CheckAssistantOnPoint(int waypoint)
    {
        foreach(Assistant asst in _assistantList)
        { 
            if(asst._lockState == assistantLockState.LOCKED)
            {
                continue;
            }

            if(asst.IsWalking())
            {
                continue;
            }
            if(waypoint == asst._entity._lastWaypointID[0])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the live list, so a caller's changes affect the manager.
    /// </summary>
    public List<Assistant> GetAssistantList()
    {
        return _assistantList;
    }

    /// <summary>
    /// The null check makes any later call do nothing; after the first call the list reference is
    /// null.
    /// </summary>
    public void DestroyAssistantManager()
    {
        if(_assistantList != null)
        {
            foreach (Assistant asst in _assistantList)
            {
                asst.DestroyAssistant();
            }

            _assistantList.Clear();
            _assistantList = null;
        }
    }
}
