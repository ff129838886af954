/*
 * Keeps one custom cursor visible and in step with the pointer. A component that survives scene
 * loads builds six CustomCursor objects once and forwards pointer motion and Fire1 presses to the
 * active one each frame. SetCursor swaps which one is active. _lock is set when the options
 * disable the custom cursor or by UseCustomCursor(false); it blocks switching and showing, so the
 * system cursor stays. HideCursor and ShowCursor toggle the component's enabled flag, which Unity
 * uses to stop and resume Update.
 */
using UnityEngine;

class CursorManager : MonoBehaviour
{
    //CONSTANTS
    private const string ZOMBIE_POINT   = "Default";
    private const string ZOMBIE_OPEN    = "Drag";
    private const string ZOMBIE_GRAB    = "Drag_Click";
    private const string HAMMER         = "Micro_BoneFix";
    private const string HAMMER_TIME    = "Micro_BoneFix_Clicked";
    private const string MALLET         = "Whack";
    private const string MALLET_TIME    = "Whack_Click";
    private const string BRUSH          = "Micro_Brush";
    private const string CROSSHAIR      = "target"; 

    CustomCursor _normalCursor;
    CustomCursor _dragCursor;
    CustomCursor _whackCursor;
    CustomCursor _boneFixCursor;
    CustomCursor _brushCursor;
    CustomCursor _crosshairCursor;

    CustomCursor _activeCursor;

    Vector3 _previousPosition;
    bool _lock;

    /// <summary>
    /// Guarded by _activeCursor, so it runs once, from Start or from ShowCursor, whichever comes
    /// first; when locked the cursors are still built but not shown.
    /// </summary>
    public void Initialize()
    {
        if (_activeCursor != null)
            return;
        if (!Singleton.GetInstance()._optionsData._customCursor)
        {
            _lock = true;
        }

        _normalCursor   = new CustomCursor(ZOMBIE_POINT, this.gameObject);
        _dragCursor     = new CustomCursor(ZOMBIE_OPEN, ZOMBIE_GRAB, this.gameObject);
        _whackCursor    = new CustomCursor(MALLET, MALLET_TIME, this.gameObject);
        _boneFixCursor  = new CustomCursor(HAMMER,HAMMER_TIME, this.gameObject);
        _brushCursor    = new CustomCursor(BRUSH, this.gameObject);
        _crosshairCursor = new CustomCursor(CROSSHAIR, this.gameObject);
        _activeCursor   = _normalCursor;

        if (!_lock)
        {
            _activeCursor.Show();
            Screen.showCursor = false;
        }
    }

    void Awake()
    {
        name = "CursorManager";
        // Keeps this object across scene loads.
        DontDestroyOnLoad(this);
        _previousPosition = new Vector3(0, 0, 0);
    }

    void Start ()
    {
        Initialize();
    }
    
    void Update ()
    {
        MouseMove();
        // If down and up arrive in the same frame only MouseDown is forwarded, since the up check
        // sits in the else.
        if (Input.GetButtonDown("Fire1"))
            _activeCursor.MouseDown();

        else if (Input.GetButtonUp("Fire1"))
            _activeCursor.MouseUp();
    }

    public bool IsActive()
    {
        if (_lock)
            return false;

        if (_activeCursor == null)
            return false;

        return _activeCursor.IsActive();
    }

    /// <summary>
    /// Scales the pointer into game coordinates and skips the cursor's MouseMove when that position
    /// equals the stored previous one.
    /// </summary>
    public void MouseMove()
    {
        Vector3 position = Input.mousePosition;
        position.x = position.x / ConsVariable._ScaleX;
        position.y = position.y / ConsVariable._ScaleY;

        if (_previousPosition == position)
            return;

        _activeCursor.MouseMove();
        _previousPosition = Input.mousePosition;
    }

    public void SetCursor(CursorType type)
    {
        if (_lock)
            return;

        CustomCursor temp = null;
        switch (type)
        {
            case CursorType.NORMAL:
                {
                    temp = _normalCursor;
                    break;
                }
            case CursorType.DRAG:
                {
                    temp = _dragCursor;
                    break;
                }
            case CursorType.WHACK:
                {
                    temp = _whackCursor;
                    break;
                }
            case CursorType.BONE_FIX:
                {
                    temp = _boneFixCursor;
                    break;
                }
            case CursorType.BRUSH:
                {
                    temp = _brushCursor;
                    break;
                }
            case CursorType.CROSSHAIR:
                {
                    temp = _crosshairCursor;
                    break;
                }
            default:
                {
                    break;
                }
        }

        // An unknown type leaves temp null, and choosing the active cursor again changes nothing.
        // Otherwise the old cursor is hidden before the new one is shown. The new cursor's
        // MouseMove is called at once instead of waiting for pointer motion.
        if (_activeCursor == temp)
            return;
        if (temp == null)
            return;

        _activeCursor.Hide();
        _activeCursor = temp;
        _activeCursor.Show();

        _activeCursor.MouseMove();
    }

    public void HideCursor(bool showOriginal)
    {
        if (_lock)
            return;

        // Disabling the component stops Update; showOriginal decides whether the system cursor
        // comes back.
        enabled = false;
        if (_activeCursor != null)
        {
            _activeCursor.Hide();
        }
        Screen.showCursor = showOriginal;
    }

    public void ShowCursor()
    {
        if (_activeCursor == null)
        {
            Initialize();
        }
            

        // Already enabled or locked means there is nothing to show.
        if (this.enabled || _lock)
            return;

        _activeCursor.Show();
        Screen.showCursor = false;

        this.enabled = true;
    }

    /// <summary>
    /// Order matters: unlocking happens before ShowCursor and locking after HideCursor, since both
    /// return early while locked.
    /// </summary>
    public void UseCustomCursor(bool showCustom)
    {
        if (showCustom)
        {
            _lock = false;
            ShowCursor();
        }
        else
        {
            HideCursor(true);
            _lock = true;
        }
    }
}
