using UnityEngine;
using System.Collections.Generic;

public class BulletManager
{
    private List<Bullet> _bullets = new List<Bullet>();

    private float _reloadTimer;
    private float _powerBulletTimer;

    //power up ability
    public int _maxShots;
    public shotType _shotType;

    //trail
    private List<Bullet> _trailSource = new List<Bullet>();
    private List<BulletTrail> _trails = new List<BulletTrail>();
    private List<BulletTrail> _targettrail = new List<BulletTrail>();
    private float _trailTimer = ConsVariable.StoneDef_BulletTrailInterval;

    //gameobject only
    private GameObject _BulletGameObject = new GameObject(); //root level gameobject that holds the shot timers

    /// <summary>
    /// Constructor of Bullet Manager
    /// </summary>
    /// <param name="maxBullet">Maximum amount of bullets are in this scene</param>
    public BulletManager(int maxBullet = 1)
    {
        // Every shot-delay timer object created in FireOtherShots is parented under this root
        // object.
        _BulletGameObject.name = "Bullet Manager";

        _maxShots = 0;

        _shotType = shotType.SINGLE;

        // With maxBullet 1 the multi-shot branches never run, because FireBullet needs more than
        // one bullet before it fires extra shots.
        for (int i = 0; i < maxBullet; i++)
            AddBullet();

        // Fifteen trail sprites per bullet, so 3 bullets give 45. ShowTrailAt takes the first one
        // whose timer has run out and shows nothing when none is free.
        for (int i = 0; i < maxBullet*15; i++)
        {
            BulletTrail bt = new BulletTrail(
				-10f, 
				-10f,
				"bullettrail"
			);
            bt.Hide();
            _trails.Add(bt);
        }

        // Ten aiming-guide dots. ShowTargetTrail splits the aim line into this many equal steps.
        for (int i = 0; i < 10; i++)
        {
            BulletTrail bt = new BulletTrail(-10f, -10f, "targeting");
            _targettrail.Add(bt);
        }

    }

    /// <summary>
    /// Add a new bullet
    /// </summary>
    public void AddBullet()
    {
        _bullets.Add(new Bullet());
    }

    /// <summary>
    /// Get a new bullet
    /// </summary>
    /// <returns>Bullet</returns>
    public Bullet GetFreeBullet()
    {
        Bullet b = null;

        // Bullet 0 is handed out only when every bullet is free, so a volley cannot start while
        // any shot from the previous one is still in flight.
        bool reload = CheckFreeBullets();

        if (reload && _bullets.Count > 0)
            b = _bullets[0];

        return b;
    }

    /// <summary>
    /// Check for command to reload on bullets on main buble
    /// </summary>
    /// <returns>boolean , if True, no bullet is moving, so STONEDEF can refill its own bullets</returns>
    public bool CheckFreeBullets()
    {
        bool reload = true;

        foreach (Bullet b in _bullets)
            if (!b._free)
            {
                reload = false;
                break;
            }

        return reload;
    }

    /// <summary>
    /// Gets any new and unused bullets for usage
    /// </summary>
    /// <returns>new Bullet object</returns>
    public Bullet GetNewBullet()
    {
        Bullet b = null;

        bool reload = true;

        foreach (Bullet tb in _bullets)
            if (tb._state != bulletState.NEW)
            {
                reload = false;
                break;
            }

        if (reload && _bullets.Count > 0)
            b = _bullets[0];

        return b;
    }

    /// <summary>
    /// Gets the bullets used for this object
    /// </summary>
    /// <returns>list of bullets</returns>
    public List<Bullet> GetBullets()
    {
        return _bullets;
    }

    /// <summary>
    /// Fires a new bullet into the screen given the screen x and y
    /// </summary>
    /// <param name="x">x on screen where to fire at</param>
    /// <param name="y">y on screen where to fire at</param>
    public void FireBullet(float x, float y)
    {
        Bullet b = GetFreeBullet();

        if (b != null)
        {
            if (!b.Use(new Vector2(x, y)))
                return;

            // Bullet 0 is already fired at this point. The extra shots reuse bullets 1 and up, so
            // a single-bullet pool never fires power-up shots.
            if (_shotType != shotType.SINGLE && _bullets.Count > 1)
                FireOtherShots(x, y);
            
            // This runs after the extra shots are fired. FireOtherShots may have reset _shotType
            // to SINGLE on the last power shot, and then only bullet 0 gets a trail.
            SetupTrails();

            Singleton.GetInstance()._mainCharacter.StoneDefFire(x);
        }
    }

    /// <summary>
    /// Setup settings for bullet trails
    /// </summary>
    public void SetupTrails()
    {
        _trailSource.Clear();

        EmptyTrails();

        //set timer to the point where next trail appears immediately
        _trailTimer = ConsVariable.StoneDef_BulletTrailInterval;

        // TRIPLE and SCATTER leave max at the pool size, so every bullet leaves a trail.
        int max = _bullets.Count;

        //diff bullet shot definition
        if (_shotType == shotType.SINGLE)
            max = 1;
        else if (_shotType == shotType.DUAL)
            max = 2;

        for (int i = 0; i < _bullets.Count; i++)
        {
            if (i < max)
                _trailSource.Add(_bullets[i]);
            else
                break;
        }      
    }

    /// <summary>
    /// Fire the bullets  
    /// </summary>
    /// <param name="x">target x</param>
    /// <param name="y">target y</param>
    public void FireOtherShots(float x, float y)
    {
        int amt = 0;

        bool real_fire = false;

        //diff bullet shot definition
        if (_shotType == shotType.DUAL)
        {
            amt = 1;
        }
        else if (_shotType == shotType.TRIPLE)
        {
            amt = 2;
        }
        else if (_shotType == shotType.SCATTER)
        {
            real_fire = true;
            // Scatter fires bullets 1 and 2 at once. Dual and triple instead delay each extra shot
            // with a timer.
            FireScatterShot(x, y);
        }

        //timers that delay firing of each bullets
        int i;
        for (i = 0; i < amt; i++)
        {
            real_fire = true;

            float time = ConsVariable.StoneDef_FireRate;

            GameObject newGo = new GameObject();

            newGo.name = "bulletTimer" + i.ToString();

            Countdowntimer comp = newGo.AddComponent<Countdowntimer>();

            object[] arg = new object[3];

            arg[0] = x;
            arg[1] = y;
            // Bullet index: the first delayed shot uses bullet 1, the second uses bullet 2.
            arg[2] = i + 1;
            comp.Initialize(
                time + (i * time),
                "FireShot",
                newGo,
                this,
                arg
            );

            newGo.transform.parent = _BulletGameObject.transform;

            comp.StartTimer();
        }

        // A power shot is used up only when an extra shot was really queued. A DUAL or TRIPLE type
        // still costs a charge even if its delayed shot later finds the bullet busy.
        if (real_fire)
        {
            _maxShots--;

            //clear power up after max reach
            if (_maxShots <= 0)
            {
                _maxShots = 0;

                _shotType = shotType.SINGLE;

                //set delay before new power ups show
                _powerBulletTimer = ConsVariable.StoneDef_PowerBulletDelay;
            }
        }
    }

    /// <summary>
    /// Fire scatter shot using triangles
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    private void FireScatterShot(float x, float y)
    {
        //get the gradient from target to start
        float m = (y - ConsVariable.StoneDef_StartY) / 
            (x - ConsVariable.StoneDef_StartX);

        float angle = Mathf.Atan(m);

        float dist = Vector2.Distance(
            new Vector2(ConsVariable.StoneDef_StartX, ConsVariable.StoneDef_StartY),
            new Vector2(x, y)
        );

        float factor = 1f;

        // Atan only returns angles between -pi/2 and pi/2, so targets left of the start point are
        // mirrored by flipping the x offset.
        if (x < ConsVariable.StoneDef_StartX)
            factor = -1f;

        float x1 = ConsVariable.StoneDef_StartX + dist * Mathf.Cos(angle + ConsVariable.StoneDef_ScatterSpread) * factor;
        float x2 = ConsVariable.StoneDef_StartX + dist * Mathf.Cos(angle - ConsVariable.StoneDef_ScatterSpread) * factor;
        // Abs keeps both scatter targets on the start's side of increasing Y, whatever sign the
        // rotated angle ends up with.
        float y1 = ConsVariable.StoneDef_StartY + Mathf.Abs(dist * Mathf.Sin(angle + ConsVariable.StoneDef_ScatterSpread));
        float y2 = ConsVariable.StoneDef_StartY + Mathf.Abs(dist * Mathf.Sin(angle - ConsVariable.StoneDef_ScatterSpread));

        // Scatter needs at least three bullets. With fewer, only the centre shot fires, yet the
        // charge is still used.
        if (_bullets.Count >= 3)
        {
            _bullets[1].Use(new Vector2(x1, y1));
            _bullets[2].Use(new Vector2(x2, y2));
        }
    }

    /// <summary>
    /// Fire other shot to target defined by param
    /// </summary>
    /// <param name="x">target x</param>
    /// <param name="y">target y</param>
    /// <param name="bIdx">bullets index to fire</param>
    public void FireShot(float x, float y, int bIdx)
    {
        // The bullet may have been reused or fired again before the timer fired. An out-of-range
        // or busy bullet skips the shot silently.
        if (bIdx < 0 || bIdx >= _bullets.Count || !_bullets[bIdx]._free)
            return;

        _bullets[bIdx].Use(new Vector2(x, y));
    }

    /// <summary>
    /// Check if we need to reload bullets(all bullets did hit target)
    /// </summary>
    private void CheckForReload()
    {
        bool reload = true;

        foreach (Bullet b in _bullets)
            if (b._state == bulletState.NEW)
            {
                reload = false;
                break;
            }

        if (reload)
            _reloadTimer = 3f;
    }

    public void ResetBullets()
    {
        float y = 600f;
        float x = 570f;

        foreach(Bullet b in _bullets)
        {
            // DidHit runs before the state is forced back to NEW, so any state it sets is
            // overwritten.
            b.DidHit();
            b._state = bulletState.NEW;
            // Bullets line up 20 units apart, starting at 570,600.
            b.SetPosition(x, y);
            x += 20f;
        }
    }

    public void Update()
    {
        if (_reloadTimer > 0f)
        {
            _reloadTimer -= Time.deltaTime;

            // ResetBullets runs once, on the frame the timer crosses below zero. Setting it to
            // exactly 0 stops the branch from running again.
            if (_reloadTimer < 0f)
            {
                _reloadTimer = 0f;
                ResetBullets();
            }
        }

        if (_powerBulletTimer > 0f)
        {
            _powerBulletTimer -= Time.deltaTime;
            if (_powerBulletTimer < 0f)
                _powerBulletTimer = 0f;
        }

        UpdateTrails();
    }

    public void UpdateTrails()
    {
        _trailTimer -= Time.deltaTime;

        if (_trailTimer < 0f)
        {
            _trailTimer = ConsVariable.StoneDef_BulletTrailInterval;

            foreach (Bullet b in _trailSource)
            {
                if (b._state == bulletState.THROWN)
                {
                    Vector2 pos = b.GetSprite().GetPosition(true);

                    ShowTrailAt(pos.x, pos.y);
                }
            }
        }

        // Every trail is updated each frame, including hidden ones, so their timers keep counting
        // down to free them for reuse.
        foreach (BulletTrail bt in _trails)
            bt.Update(Time.deltaTime);
    }

	/// <summary>
	/// Show the trail that have just been spawn at these coordinates
	/// </summary>
	/// <param name="x">x to show the trail</param>
	/// <param name="y">y to show the trail</param>
    public void ShowTrailAt(float x, float y)
    {
        foreach (BulletTrail bt in _trails)
            if (bt._timer <= 0f)
            {
                bt.ShowTrail(x, y);
                break;
            }
    }

    /// <summary>
    /// Allow checking of power up
    /// </summary>
    /// <returns></returns>
    public bool AllowPowerUp()
    {
        // An exact comparison works here because Update clamps the timer to 0f.
        return _powerBulletTimer == 0f;
    }

    /// <summary>
    /// Does the power up function
    /// </summary>
    /// <param name="type">shotType</param>
    public void PowerUp(shotType type)
    {
        _shotType = type;
        // Picking up a new power-up replaces the current type and refills the charges, without
        // adding to what is left.
        _maxShots = ConsVariable.StoneDef_MaxPowerShots;
    }

    public void EmptyTrails()
    {
        foreach (BulletTrail bt in _trails)
            bt.Hide();
    }

    public void ShowTargetTrail(float x, float y)
    {
        // Input comes in screen space. Dividing by the scale gives a point in the same unscaled
        // space as the start X and start Y.
        x /= ConsVariable._ScaleX;
        y /= ConsVariable._ScaleY;

        float v1x = ConsVariable.StoneDef_StartX;
        float v1y = ConsVariable.StoneDef_StartY;

        float dY = (v1y - y) / _targettrail.Count;
        float dX = (v1x - x) / _targettrail.Count;

        for (int i = 0; i < _targettrail.Count; i++)
        {
            // Y is flipped against the screen height. Dot i sits i/10 of the way from the start
            // toward the target, so dot 0 is on the start and the target itself gets no dot.
            _targettrail[i].SetPosition(v1x - i * dX, ConsVariable.SCREEN_HEIGHT - v1y + i * dY);
        }
    }

    public void HideTargetTrail()
    {
        for (int i = 0; i < _targettrail.Count; i++)
        {
            // Hidden by moving the dots off-screen to -10,-10, the same spot used at construction.
            _targettrail[i].SetPosition(-10f, -10F);
        }
    }
}
