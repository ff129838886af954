/*
 * Builds a popup from the "level_end" setup when the component wakes, advances it every frame, and
 * plays it again whenever Return is released.
 */
using UnityEngine;

public class AnimatedPopupTest : MonoBehaviour
{
    private AnimatedPopup _popup;
	
    public void Initialize()
    {
    }
	
    void Awake()
    {
        _popup = new AnimatedPopup ();
        _popup.Initialize ("level_end", false);
        _popup.Play ();
    }
	
    void Update()
    {
        if (_popup == null) 
		{
            return;
        }
		
        _popup.Update ();
		
        if (Input.GetKeyUp(KeyCode.Return)) {
            _popup.Play ();
        }
    }
}
