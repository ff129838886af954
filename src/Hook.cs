/*
 * Drives a hook sprite that drops from above the screen onto a target entity, opens partway down,
 * closes when it stops, then follows the target. SetTarget starts the ENTERING state. Update moves
 * the hook and plays the open and close animations. The close animation's callback, StartLeave,
 * switches to LEAVING, where Update keeps the hook fixed to the target. RemoveTarget and Hide
 * return the hook to IDLE off screen.
 */
using UnityEngine;

public class Hook
{
    public MoveableEntity _entity;
    public MoveableEntity _targetEntity;
    public HookState _state;

	public Assistant _asst;
	public float _Yoffset;

    private GameObject _hookgroup;
    private AnimatedSprite _hookSprite;

    private float _openY;

	public bool isAssistant = false;

	/// <summary>
	/// Cooldown of 0.5 seconds set by RemoveTarget; while it is positive, SetTarget refuses new
	/// targets, so the hook cannot reattach at once.
	/// </summary>
	float _idleTimer;

    public Hook()
    {
        _hookgroup = new GameObject();
        _hookgroup.name = "Hook";
		
		_Yoffset = 60;
        _state = HookState.IDLE;
        _hookSprite = new AnimatedSprite("hook", "Images/Stations/hook", _hookgroup);
        _hookSprite.SetVisible(false);

        _entity = new MoveableEntity(_hookSprite, ConsVariable.HookSpeed, ConsVariable.CharacterZ);
		
        _openY = 50;
		
        Reset();
        Hide();


    }

    public void Update()
    {
        if(_state == HookState.ENTERING)
        {
            // The moving flag is read before _entity.Update so that a stop within this frame
            // (moving before, not after) is seen, and Close runs once.
            bool checkmovement = _entity.CheckMoving();

            Vector2 pos = _entity.GetPosition();
            float currenty = pos.y;

            _entity.Update();
            // Opens only on the frame y crosses _openY from at or below to above; with _openY 200,
            // a step from 195 to 205 opens it.
            if(checkmovement && currenty <= _openY)
            {
                if(_entity.GetPosition().y > _openY)
                {
                    Open();
                }
            }

            if(checkmovement && !_entity.CheckMoving())
            {
                Close();
            }
        }
        else if(_state == HookState.LEAVING)
        {
            if(_targetEntity != null)
            {
                Vector2 pos = _targetEntity.GetPosition();
                // A normal target gets the hook half its height above its position; an assistant
                // gets a full height.
                pos.y -= _targetEntity.GetRect().height/(!isAssistant ? 2 : 1);
                pos.x += 6;
                SetPosition(pos.x, pos.y);
            }
        }

        if(_idleTimer > 0)
        {
            _idleTimer -= Time.deltaTime;
        }
    }

    public void SetState(HookState newstate)
    {
        _state = newstate;

        if(_state == HookState.ENTERING) 
        {
            _hookSprite.SetVisible(true);
        }
        else if(_state == HookState.IDLE) 
        {
			_hookSprite.SetVisible(false);
        }
    }

    public bool SetTarget(MoveableEntity target)
    {
        if(_targetEntity != null)
            return false;
        if(_idleTimer > 0) return false;

        _targetEntity = target;
        
		_Yoffset = 60;

		_targetEntity.ChangeSpeed(ConsVariable.HookSpeed);
        _targetEntity._pauseMovement = true;
        Vector2 targetpos = _targetEntity.GetPosition();
        // The start point is y -30, since SetPosition adds 20 to -50.
        SetPosition(targetpos.x, -50.0f);

		targetpos.y -= _Yoffset;

        _entity.GoStraightToPoint(targetpos.x, targetpos.y);
        // With a target at y 300, the hook heads for y 240 and opens after passing y 200, 40 units
        // before it stops.
        _openY = targetpos.y - 100;

        SetState(HookState.ENTERING);
        Reset();

        Singleton.GetInstance()._soundManagerGameobject.PlaySFX("stretcherzombiepickup", true);

		_asst = null;
        return true;
    }

    public void SetZPosition(float z)
    {
        _hookSprite.SetZPosition(z);
    }

    public void RemoveTarget()
    {
        _idleTimer = 0.5f;
        _targetEntity = null;
        Singleton.GetInstance()._soundManagerGameobject.StopSFX("stretcherzombiepickup");
        Hide();
    }


    /// <summary>
    /// The 20-unit y shift applies to every placement, including Hide and the LEAVING follow step.
    /// </summary>
    public void SetPosition(float x, float y)
    {
        float yoffset = 20;
         _entity.SetPosition(x, y+yoffset);
    }

    public void Open()
    {
        _hookSprite.Play(false, 0.15f, "open", 0, false);
    }

    public void Close()
    {
        // StartLeave is registered as the close animation's callback, so LEAVING begins from that
        // callback, not here.
        _hookSprite.SetCallBack("StartLeave",this,null);
        _hookSprite.Play(false, 0.15f, "close", 0, false);
    }

    public void Reset()
    {
        _hookSprite.Play(false, 0.075f, "main", 0, false);
		_asst = null;
    }

    public void StartLeave()
    {
        SetState(HookState.LEAVING);
        // Needs _targetEntity set; this releases the pause that SetTarget placed on the target.
        _targetEntity._pauseMovement = false;
        _hookSprite.RemoveCallBack();
    }

    public void Hide()
    {
        Reset();
        SetState(HookState.IDLE);
        SetPosition(ConsVariable.SCREEN_WIDTH/2, -100.0f);
    }

    public void DestroyHook()
    {
		_asst = null;
        if (_hookSprite != null)
        {
            _hookSprite.DestroyAnimation();
        }
        _hookSprite = null;
        GameObject.Destroy(_hookgroup);
    }


}

public enum HookState
{
    ENTERING,
    IDLE,
    LEAVING,
}
