/*
 * A single fading trail dot: ShowTrail places it and starts its timer, Update fades it and reports
 * expiry, and Hide ends it early.
 */
using UnityEngine;

public class BulletTrail{
	Sprite _sBullet;
	public float _timer;
	
	public BulletTrail(float x,float y,string file = "bullettrail"){
		_sBullet = new Sprite();
		_sBullet.InitSprite("bullet trail", "Images/LevelDetails/Exterior/stonedef/"+file,null);
		_sBullet.SetZPosition(ConsVariable.BulletZLayer);
		_sBullet.SetPosition(x,y,true,true);
		_sBullet.AddBoundingBoxBasedTexture();
		_timer = 0;
	}
	public void ShowTrail(float x , float y){
		// Skipped when the scale product is below 1, such as 0.8 by 1; only x is scaled.
		if(ConsVariable._ScaleX * ConsVariable._ScaleY < 1) {
			return ;
		}
		SetPosition(x * ConsVariable._ScaleX,y);
		_sBullet.SetVisible(true);
		_timer = ConsVariable.StoneDef_BulletTrailLife;
	}
	
	public void SetPosition(float x, float y){
		float s = 8;
		// Centres an 8 by 8 sprite, so (100,50) draws from (96,46).
		_sBullet.SetPosition(x-s/2, y-s/2, s, s);
	}
	
	public bool Update( float delta){
		_timer -= delta;
		if(_timer <0) {
			_timer = 0;
			return false;
		} else {
			// Alpha falls linearly, giving 0.5 at half life.
			_sBullet.SetAlpha(_timer/ConsVariable.StoneDef_BulletTrailLife);
		}
		return true;
	}
	public void Hide() {
		_timer = 0;
		_sBullet.SetVisible(false);
	}
}
