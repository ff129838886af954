/*
 * Light bulb sprite placed under a parent transform that switches between off and on textures;
 * _isOn follows the last switch.
 */
using UnityEngine;

public class LightBulb : Sprite
{
    private bool _isOn;

    public LightBulb(float layer, float x, float y, GameObject _parent)
    {
        InitSprite("light_bulb", "Images/Stations/bulb_off", null);
        SetZPosition(layer);
        SetParentTransform(_parent);
        SetPosition(x, y, false, true);
        _isOn = false;

        AdjustLayering();
    }

    public void SwitchOn()
    {
        _isOn = true;
        // The texture is fetched from the shared texture manager on each switch.
        ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Stations/bulb_on"));
    }

    public void SwitchOff()
    {
        _isOn = false;
        ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture("Images/Stations/bulb_off"));
    }

    public bool IsOn()
    {
        return _isOn;
    }
}
