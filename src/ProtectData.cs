/*
 * Describes a protectable side-quest character and builds it on screen: ProtectData holds its
 * name, town level, bite count, text id, position and reward, and VIP turns that data into an
 * animated sprite, a movable entity and a shadow at that position.
 */
using UnityEngine;

public class ProtectData{
    public string _name = string.Empty;
    public string _townLevel = string.Empty;
    /// <summary>
    /// New instances default to 5 bites at (500, 250) with reward 150; the constructor repeats
    /// these defaults except the reward.
    /// </summary>
    public int _bites = 5;
    public string _txtid = string.Empty;
    public int _x = 500;
    public int _y = 250;
    public int _reward = 150;

    public ProtectData(){
        _name = string.Empty;
        _townLevel = string.Empty;
        _bites = 5;
        _txtid = string.Empty;
        _x = 500;
        _y = 250;
    }
}


public class VIP{//protectable sidequesters
    public MoveableEntity _entity = null;
    public AnimatedSprite _as = null;
    public ProtectData _data = null;
    public int _life = 0;
    public Sprite _shadow = null;
    GameObject _parentObj = new GameObject();

    public VIP(ProtectData data, GameObject parent){
        _parentObj.name = "VIP";
        _parentObj.transform.parent = parent.transform;
        _data = data;
        // Life starts at one per allowed bite; the sprite, entity and shadow all use the data's x
        // and y, and the shadow takes the entity's depth.
        _life = _data._bites;
        _as = new AnimatedSprite(_data._name, "Images/SideQuest/"+_data._name+"_states", _parentObj);
        _as.SetBottomPosition(_data._x, _data._y, false);
        _as.SetSpriteBase(0.05f);
        _entity = new MoveableEntity(_as, 100, 2);
        _entity.SetPosition(_data._x, _data._y);
        _entity._as.AdjustLayering();
        _shadow = new Sprite();
        _shadow.InitSprite("shadow", "Images/Zombies/shadow", null);
        _shadow.GetGameObject().transform.parent = parent.transform;
        _shadow.SetPosition(_data._x, _data._y, true, true);
        _shadow.SetZPosition(_entity._as.GetZPosition());
    }
    public void Destroy(){
        _data = null;
        _as.DestroyAnimation();
        _entity.DestroyEntity();
        GameObject.Destroy(_parentObj);
    }
}
