/*
 * A reusable projectile. The constructor builds the bullet sprite and two hidden smoke sprites
 * once. Use launches the bullet from a fixed start point, through an aim point, out to the screen
 * edge by means of a PointInterpolate component. ReachDistance marks it free again when that
 * flight ends. _free stops a bullet in flight from being relaunched, and FadeFX, DidHit and Pause
 * act on the current shot.
 */
using UnityEngine;

public class Bullet {
	Sprite _sBullet;
	Vector2 end;
	Vector2 start;
	public bulletState _state;
	Sprite _fx;
	Sprite _fx2;
	/// <summary>
	/// False from a successful Use until ReachDistance runs; Use refuses to launch while it is
	/// false.
	/// </summary>
	public bool _free = true;
	Fadeout _fxFade;
	Fadeout _fxFade2;
	
	public Bullet(){
		_sBullet = new Sprite();
		_sBullet.InitSprite("bullet", "Images/LevelDetails/Exterior/stonedef/bullet",null);
		_sBullet.SetZPosition(ConsVariable.BulletZLayer);
		_sBullet.SetPosition(-50,-50,true,true);
		_sBullet.AddBoundingBoxBasedTexture();
		_state = bulletState.NEW;
		
		_fx = new Sprite();
		_fx.InitSprite("bulletsmoke", "Images/Effects/smokehit",null);
		_fx.SetZPosition(ConsVariable.BulletZLayer);
		_fx.SetPosition(-100,-100,false,true);
		
		_fx2 = new Sprite();
		_fx2.InitSprite("bulletsmoke2", "Images/Effects/smokehit",null);
		_fx2.SetZPosition(ConsVariable.BulletZLayer);
		_fx2.SetPosition(-100,-100,false,true);
		
		_fxFade = _fx.GetGameObject().AddComponent<Fadeout>();
		// Kept false so the smoke sprites survive each fade and FadeFX can replay them.
		_fxFade._destroyAfter = false;
		_fxFade._maxtimer = 0.5f;
		_fx.SetVisible(false);
		
		_fxFade2 = _fx2.GetGameObject().AddComponent<Fadeout>();
		_fxFade2._destroyAfter = false;
		_fxFade2._maxtimer = 0.5f;
		_fx2.SetVisible(false);
		
	}
	public void FadeFX(){
		Vector2 pos = _sBullet.GetPosition(true);
		// The two puffs sit 8 units left and right of the bullet, one 2 units higher and one 2
		// units lower, each reset to full alpha before fading.
		_fx.SetPosition(pos.x-8, pos.y+2, true, true);
		_fx.SetVisible(true);
		_fx.SetAlpha(1.0f);
		_fxFade.Initialize(_fx, 0f);
		_fxFade.fading = true;
		
		_fx2.SetPosition(pos.x+8, pos.y -2, true, true);
		_fx2.SetVisible(true);
		_fx2.SetAlpha(1.0f);
		_fxFade2.Initialize(_fx2, 0f);
		_fxFade2.fading = true;
		
	}
	public Sprite GetSprite(){
		return _sBullet;
	}
	public void ReachDistance(){
		_free = true;
		_state = bulletState.USED;
		// Parks the sprite off screen and removes the interpolator, so the next Use adds a new
		// one.
		_sBullet.SetPosition(-100,-100,false,true);
		PointInterpolate tm = _sBullet.GetGameObject().GetComponent<PointInterpolate>();
		if(tm != null) {
			Object.Destroy(tm);
		}
	}
	
	public bool Use(Vector2 vec){
		if(!_free) 
			return false;
		// The aim point is divided by the scale factors before it is compared with the start; at
		// scale 2, an aim of (400,300) becomes (200,150).
		vec.x = vec.x / ConsVariable._ScaleX;
		vec.y = vec.y / ConsVariable._ScaleY;
		start.x = ConsVariable.StoneDef_StartX;
		start.y = ConsVariable.StoneDef_StartY;
		if(vec.x == start.x && vec.y == start.y)
			return false;
		Rect rec = new Rect(0,0,ConsVariable.SCREEN_WIDTH,ConsVariable.SCREEN_HEIGHT);
		bool idle = true;
		float i = 1;
		// Extends the launch-to-aim line in steps of 0.1 until it leaves the screen, so the shot
		// passes the aim point; with i=1 the first candidate is the aim point itself. An aim point
		// equal to the start gives no direction, so that shot is refused above.
		while(idle){
			end = Utils.VectorInterpolate(i,start,vec);
			idle = rec.Contains(end);
			i += 0.1f;
		}
		
		
		PointInterpolate interpolator = _sBullet.GetGameObject().GetComponent<PointInterpolate>();
		if(interpolator == null) {
			interpolator = _sBullet.GetGameObject().AddComponent<PointInterpolate>();
		}
		
		interpolator.Initialize(start, end, ConsVariable.StoneDef_BulletSpeed,_sBullet);
		// Registers ReachDistance by name as the interpolator's callback, which frees the bullet.
		interpolator.SetCallback(this,"ReachDistance",null);
		_free = false;
		_state = bulletState.THROWN;
		return true;
	}
	
	public void DidHit(){
		PointInterpolate interpolator = _sBullet.GetGameObject().GetComponent<PointInterpolate>();
		if(interpolator != null) {
			// Routes a hit through the interpolator's callback, registered in Use as
			// ReachDistance, instead of resetting the bullet here.
			interpolator.ProcessCallBack();
		}
	}
	
	public void Pause(bool value){
		PointInterpolate interpolator = _sBullet.GetGameObject().GetComponent<PointInterpolate>();
		if(interpolator != null) {
			// The argument is stored as is in _update; with no interpolator there is no shot to
			// affect.
			interpolator._update = value;
		}
	}
	
	public void SetPosition(float x, float y){
		_sBullet.SetPosition(x,y,true,true);
		_sBullet.SetVisible(true);
	}
}
