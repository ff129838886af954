/*
 * BlackOverlay builds a black sprite and gives it a BlackMonoObject. That component either fades
 * alpha between 0 and MAX_ALPHA over FADE_TIME or, with effects off, switches at once. The
 * overlay's Show and Hide record a visibility flag and forward the call.
 */
using UnityEngine;

public class BlackMonoObject : MonoBehaviour{
	public Sprite _blackSprite;

	private const float FADE_TIME = 0.2f;
	
	private bool _fading;
	private float _currentTime;
	private bool _isShowing = true;
	public float MAX_ALPHA = 0.5f;
	
	public void Show(){
		_blackSprite.SetVisible(true);

		if (!Singleton.GetInstance()._useEffects) {
			_blackSprite.SetVisible(true);
			_blackSprite.SetAlpha(MAX_ALPHA);
		}else{
			_fading = true;
			_isShowing = true;
		}
	}
	
	public void Hide(){
		if (!Singleton.GetInstance()._useEffects) {
			_blackSprite.SetVisible(false);
		} else {
			_fading = true;
			_isShowing = false;
		}
	}
	
	void Update () {
		if(!_fading) return;
		
		if(_isShowing){	//fade in
			_currentTime += Time.deltaTime;
			if(_currentTime > FADE_TIME){
				_currentTime = FADE_TIME;
				_fading = false;
			}
		} else {	//fade Out
			// Fading out counts down from the current time, so a Hide during a fade-in reverses
			// from the alpha already reached.
			_currentTime -= Time.deltaTime;
			if(_currentTime < 0){
				_currentTime =0;
				_fading = false;
				_blackSprite.SetVisible(false);
			}
		}
		
		// Alpha is proportional to time: 0.1 s of 0.2 with MAX_ALPHA 0.5 gives 0.25.
		_blackSprite.SetAlpha((_currentTime / FADE_TIME ) * MAX_ALPHA);
	}
}

public class BlackOverlay{
	private BlackMonoObject _updater;
	private bool _visible;
	
	public void Initialize(){
		Sprite spr = new Sprite ();
		spr.InitSprite ("black_layer", "Images/black", null);

		spr.SetPosition (0, 0, ConsVariable.SCREEN_WIDTH, ConsVariable.SCREEN_HEIGHT);
		spr.SetVisible (false);
		spr.SetAlpha (0.0f);
		
		_updater = spr.GetGameObject().AddComponent<BlackMonoObject>();
		_updater._blackSprite = spr;
	}

	//Set overlay Max Alpha - before Show
	public void SetMaxAlpha(float a){
		// Values are clamped into 0..1.
		if(a > 1){
			a = 1;
		} else if (a < 0){
			a = 0;
		}

		_updater.MAX_ALPHA = a;
	}

	public void SetZPosition(float z){
		_updater._blackSprite.SetZPosition (z);
	}
	
	public bool GetVisibility(){
		return _visible;
	}
	
	public void Show(){
		_visible = true;
		_updater.Show();
	}

	public void Show(float z){
		_updater._blackSprite.SetZPosition(z);
		Show();
	}
	
	public void Hide(){
		_visible = false;
		_updater.Hide();
	}
	
	public void DestroyOverlay(){
		_updater._blackSprite.DestroySprite();
	}
}
