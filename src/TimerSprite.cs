/*
 * One layer of an activity timer: a hidden sprite with a screen offset and a tint that marks work
 * or repair.
 */
using UnityEngine;

public struct TimerSprite
{
    public Sprite _sprite;
    public Vector2 _offset;
    
    public TimerSprite(string filename, int offsetX, int offsetY, int index)
    {

        _sprite = new Sprite();
        _sprite.InitSprite("timer_filename","Images/ActivityTimer/"+filename,null);
        // Each index adds 0.001 to Z, so timer layers stack in a fixed order above ZombieBubble.
        _sprite.SetZPosition(ConsVariable.ZombieBubble+0.001f*index);
        _sprite.SetVisible(false);
        _offset = new Vector2(offsetX,offsetY);

        // Files named with Layer0 keep their default colour; every other layer starts green.
        if (!filename.Contains("Layer0"))
        {
            SetWorkTexture();
        }
    }

    public void SetWorkTexture()
    {
        _sprite.SetColor(ConsVariable.timergreen);
    }

    public void SetRepairTexture()
    {
        _sprite.SetColor(ConsVariable.timerpurple);
    }
}
