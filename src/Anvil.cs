/*
 * Drops an anvil sprite onto a moving entity, holds it there for a hit animation, then lifts it
 * off the top of the screen. SetTargetStation (or SetTarget) freezes the target, places the anvil
 * above it and starts the fall. Update spots the frame on which the fall ends and starts the hit
 * animation. That animation's callback StartLeave frees the target, wakes the seated zombie and
 * starts the rise, and the next arrival sets IDLE and hides the sprite. One anvil serves one
 * target at a time.
 */
using UnityEngine;

public class Anvil 
{
	public MoveableEntity _entity;
	public MoveableEntity _targetEntity;
	public HookState _state;
	public int _index;
	public Station _targetStation;

	private AnimatedSprite _anvilSprite;

	private GameObject _anvilgroup;
	/// <summary>
	/// Gap of 70 between the y callers pass and the entity's y. SetPosition adds it, so
	/// SetPosition(x, -70) puts the entity at y 0.
	/// </summary>
	private float _Yoffset;

	public Anvil(int idx)
	{
		_index = idx;

		_anvilgroup = new GameObject();
		_anvilgroup.name = "Anvil " + _index;
		
		_Yoffset = 70;

        SetState(HookState.IDLE);

		_anvilSprite = new AnimatedSprite("anvil", "Images/Stations/anvil", _anvilgroup);
		_anvilSprite.SetVisible(false);
		_entity = new MoveableEntity(_anvilSprite, ConsVariable.AnvilFallSpeed, ConsVariable.CharacterZ);

		Hide();
	}

	public void SetState(HookState newstate)
	{ _state = newstate; }

    public bool SetTarget(MoveableEntity target)
	{
		// A second target is refused while one is held; StartLeave clears it.
		if (_targetEntity != null)
		{
			return false;
		}
		_targetEntity = target;
		_targetEntity.ChangeSpeed(ConsVariable.HookSpeed);
		_targetEntity._pauseMovement = true;

        Vector2 pos = _targetEntity.GetPosition();
        SetPosition(pos.x, -_Yoffset);
		_anvilSprite.SetVisible(true);

        // The fall is set on the entity directly, not through SetPosition, so it ends 70 above the
        // target: a target at y 300 gives an end point of 230.
        pos.y = pos.y - _Yoffset;
        _entity.GoStraightToPoint(pos.x, pos.y);
		_entity.ChangeSpeed(ConsVariable.AnvilFallSpeed);
		SetState(HookState.ENTERING);
		return true;
	}

    public void SetPosition(float x, float y)
	{
		_entity.SetPosition(x, y + _Yoffset);
	}

	public void Hide()
	{
		SetState(HookState.IDLE);
		// With the offset added, the entity is parked at y -30.
		SetPosition(ConsVariable.SCREEN_WIDTH/2, -100);
	}

	public void Update()
	{
		// Sampled before Update so that arrival shows as moving-then-stopped, which holds on one
		// frame only.
		bool moving = _entity.CheckMoving();

		_entity.Update();

		if (_state == HookState.ENTERING)
		{
			if (moving && !_entity.CheckMoving())
			{
				Singleton.GetInstance()._soundManagerGameobject.PlaySFX("hit", false);
				_entity._as.SetCallBack("StartLeave", this, null);
				_entity._as.Play(false, 0.08f);
			}
		}
		else if (_state == HookState.LEAVING)
		{
			if (moving && !_entity.CheckMoving())
			{
				
				SetState(HookState.IDLE);
				_entity._as.SetVisible(false);
			}
		}
	}

	public void StartLeave()
	{
        // StartLeave reads _targetStation, which only SetTargetStation sets.
        Customer cust = _targetStation.GetOccupyingZombie();
		if (cust != null)
		{
            int idx = cust.GetIdInQDS();
            if (idx == 1 || idx == 4)
            {
                Singleton.GetInstance().PlaySFX("anvilhit_female", false);
            }
            else
            {
                Singleton.GetInstance().PlaySFX("anvilhit_male", false);
            }
		}
		Singleton.GetInstance()._tutorialManager.SetEventAccept("AnvilHit");
        SetState(HookState.LEAVING);
        _targetEntity._pauseMovement = false;

        _entity.GoStraightToPoint(_entity.GetPosition().x, -100);
        _entity.ChangeSpeed(ConsVariable.AnvilRiseSpeed);
		_targetStation.ActivateZombieOnSeat();

        _targetEntity = null;
		_targetStation = null;
	}

	public bool SetTargetStation(Station st)
	{
		if (SetTarget(st._entityRect))
		{
			_targetStation = st;
			_anvilSprite.SetZPosition(st._zStart + st._zombieZ + 0.011f);
			st._needsAnvil = false;
			return true;
		}
		return false;  
	}

    public void DestroyAnvil()
    {
        _targetEntity = null;
        if (_entity != null)
        {
            _entity.DestroyEntity();
        }
        _targetStation = null;
        _anvilSprite.DestroyAnimation();
        _anvilSprite = null;
        Object.Destroy(_anvilgroup);
    }
}
