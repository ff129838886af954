/*
 * Runs a ring of star sprites, each following a shared six-point path through its own
 * HaloInterpolation. ReOrder spaces the stars evenly around that path. Initialize must come first:
 * it builds the path, emits the stars and creates the indicator and the optional destroy
 * animation. UpdatePoints moves the path along with its owner. ShowStar and FadeOutStar change how
 * many stars show, and StopHalo pauses them and swaps yellow for blue. DeactivateHalo hides
 * everything and blocks ShowStar and the indicator until ActivateHalo runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteHalo : MonoBehaviour {
	Texture2D tex;
	GameObject _parent;
	GameObject _group;
	public Vector2 offset = new Vector2(9, -15);
	
	List<Sprite> _sprites = new List<Sprite>();
	List<Vector2> _points = new List<Vector2>();
	List<Vector2> _opoints = new List<Vector2>();
	Dictionary<Sprite, bool> _spriteVisibility = new Dictionary<Sprite, bool>();
	List<int> _currentInterpList = new List<int>();
	/// <summary>
	/// Base lap time, also the basis for SetHaloSpeed.
	/// </summary>
	float timer = 12;
	int maxStars = 5;
	bool _stopped;
	bool _deactivated;
	Sprite _addedIndicator;
	Vector2 _position;
	
	AnimatedSprite _haloDestroy;
	
	public void StopHalo(bool value) {
		// A repeated call with the same value returns at once, so textures are not reloaded.
		if (_stopped == value) return;
		_stopped = value;
		ChangeHaloColor(!_stopped);
		foreach (Sprite spr in _sprites) {
			HaloInterpolation hi = spr.GetGameObject().GetComponent<HaloInterpolation>();
			hi._play = !value;
		}
	}
	
	

	public void ChangeHaloColor(bool yellow) {
		Texture2D tex = Singleton.GetInstance()._textureManager.GetTexture("Images/Particles/yellow star");
		if (!yellow) {
			tex = Singleton.GetInstance()._textureManager.GetTexture("Images/Particles/blue star");
		}
		foreach (Sprite spr in _sprites) {
			spr.ChangeTexture(tex);
		}
		
	}
	
	public void Initialize(GameObject parent) {
		_group = new GameObject();
		_group.name = "Halo Stars";
		
		_parent = parent;
		
		_group.transform.parent = _parent.transform;
		
		// Six placeholders, filled by UpdatePoints from _opoints.
		_points.Add (new Vector2());
		_points.Add (new Vector2());_points.Add (new Vector2());
		_points.Add (new Vector2());_points.Add (new Vector2());
		_points.Add (new Vector2());

		float temp = 32; float temp2 = 15;

		// Path corners relative to the owner, shifted by offset: 32 units left and right, 15 along
		// y.
		_opoints.Add (new Vector2(temp + offset.x, 0 + offset.y));
		_opoints.Add (new Vector2(0 + offset.x, -temp2 + offset.y));
		_opoints.Add (new Vector2(-temp + offset.x, 0 + offset.y));
		_opoints.Add (new Vector2(-temp + offset.x, 0 + offset.y));
		_opoints.Add (new Vector2(0 + offset.x, temp2 + offset.y));
		_opoints.Add (new Vector2(temp + offset.x, 0 + offset.y));
		
		tex = Singleton.GetInstance()._textureManager.GetTexture("Images/Particles/yellow star");
		for (int i = 0; i < maxStars; i ++) {
			Emit(tex, i);
		}
		ReOrder();
		
		
		_addedIndicator = new Sprite();
		_addedIndicator.InitSprite("add star indicator", "Images/Popups/addstar", null);
		_addedIndicator.SetZPosition(ConsVariable.EffectsLayer);
		_addedIndicator.SetVisible(false);
		_addedIndicator.SetParentTransform(_group);
		
		if (Singleton.GetInstance()._useEffects) {
			_haloDestroy = new AnimatedSprite("halodestroy", "Images/Effects/anim_decrease", _group);
			_haloDestroy.SetZPosition(ConsVariable.EffectsLayer);
			_haloDestroy.SetVisible(false);
		}
	}
	
	private void ReOrder() {
		// Star i starts i / maxStars of a lap ahead; e.g. with 5 stars and _time 12, star 3 gets
		// 7.2, so times is 0.6 and _polled is 6 * 0.2 = 1.2 after UpdateIndex.
		float checkpoint = 1f  / (float) maxStars;
		for (int i =0 ; i < _sprites.Count; i ++) {
			
			HaloInterpolation hi = _sprites[i].GetGameObject().GetComponent<HaloInterpolation>();
			hi._overallpolled = hi._time * (checkpoint * i);
			hi.ResetIndex();
			hi._polled = 0;
			float times = (hi._overallpolled / hi._time);
			float myP = hi._time / 2;
			// Each half-lap covers half of _time, and _polled holds the progress within the
			// current half.
			if (times < 0.5f) {
                hi._polled = (float)(myP * (times * 2));
			}
			else {
                hi._polled = (float)(myP * ((times - 0.5f) * 2));
				hi.UpdateIndex();
			}
		}
	}
	
	public void FadeOutStar(int x) {
		// Raising the count skips the fade and shows the stars at once.
		if (x > maxStars) {
			ShowStar(x); return;
		}
		int maxTimes = _sprites.Count - x;
		// Fades stars from index x upward, last first; e.g. five stars and x 3 fade stars 4 and 3,
		// and each fade calls ShowStar(3) when it ends.
		for (int i =0; i < maxTimes; i++) {
			Sprite spr = _sprites[_sprites.Count - i - 1];
			if (!_spriteVisibility[spr]) continue;
			Fadeout f = spr.GetGameObject().AddComponent<Fadeout>();
			f._maxtimer = 0.5f;
			f.Initialize(spr, 0.0f);
			f.SetCallback(this, "ShowStar", new object[] {x});
		}
		
	}
	
	public void ShowStar(int x) {
		if (_deactivated) return;
		maxStars = x;
		for (int i =0; i < _sprites.Count; i ++) {
			_sprites[i].SetVisible(i < maxStars);
		}
		ReOrder();
	}
	
	public void PlayDestroyedStar() {
		if (_haloDestroy != null) {
			_haloDestroy.SetVisible(true);
			_haloDestroy.Play(false, 0.06f, "main", 0);
			_haloDestroy.SetCallBack("HideAnimatedStar", this, null);
		}
	}
	
	public void HideAnimatedStar() {
		if (_haloDestroy != null) {
			_haloDestroy.SetVisible(false);
		}
	}
	
	public void UpdateLayering(Aabb2 bb, float z) {
        // Visible stars that overlap bb move to the halo layer, staggered by index. Stars that do
        // not overlap move to z * 0.9999. Hidden stars that overlap keep their depth.
        for (int i =0; i < _sprites.Count; i++) {
            if (_sprites[i].GetVisibility() && _sprites[i].GetBoundingBox().IsOverlapping(bb)) {
                Vector3 pos = _sprites[i].GetGameObject().transform.localPosition;
                pos.z = ConsVariable.Halolayer + i * 0.01f;
                _sprites[i].SetZPosition(pos.z);
            }
            else if (!_sprites[i].GetBoundingBox().IsOverlapping(bb)) {
                Vector3 pos = _sprites[i].GetGameObject().transform.localPosition;
                pos.z = z * 0.9999f;
                _sprites[i].SetZPosition(pos.z);
            }
        }
		
		if (_haloDestroy != null) {
			_haloDestroy.SetZPosition(z + 0.001f);
		}
	}
	
	public void UpdatePoints(Vector2 vec) {
		for (int i = 0; i < _points.Count; i ++) {
			Vector2 vv = _opoints[i];
			vv.x += vec.x;
			vv.y += vec.y;
			_points[i] = vv;
		}
		
		if (_haloDestroy != null) {
			// The animation's y is measured from the other screen edge, as SCREEN_HEIGHT minus
			// vec.y.
			_haloDestroy.SetPosition(vec.x - 10, ConsVariable.SCREEN_HEIGHT - vec.y - 3, false);
		}
		_position = vec;
	}
	
	public void DeactivateHalo() {
		// ShowStar must run before _deactivated is set, because ShowStar returns early once it is.
		ShowStar(0);
		SetHaloVisible(false);
		if (_haloDestroy != null) {
			_haloDestroy.DestroyAnimation();
		}
		_deactivated = true;
	}
	
	public void ActivateHalo() {
		_deactivated = false;
	}
	private void Emit(Texture2D tex, int x) {
		_currentInterpList.Add(0);
		Sprite spr = new Sprite();
		spr.InitSprite("halo"+x, tex);
		spr.SetZPosition(ConsVariable.ZombieBubble + x * 0.01f);
		spr.SetPosition(-100, -100, false);
		
		spr.AddBoundingBoxBasedTexture();
		_sprites.Add(spr);
		
		_spriteVisibility.Add(spr, true);
		spr.GetGameObject().transform.parent = _group.transform;
		// _sprites[x] is this sprite only because Emit is called with x equal to the current count
		// of _sprites.
		HaloInterpolation hi = _sprites[x].GetGameObject().AddComponent<HaloInterpolation>();
		hi.Initialize(_points, spr);
		hi._time = timer;
	}
	
	public int CountStars() {
		return maxStars;
	}
	
	
	public void ShowAddedStarIndicator()
	{
		if (_addedIndicator == null) return;
		if (_deactivated) return;
		
		// Adds a new PointInterpolate on every call, moving the indicator 40 units along y over
		// 1.5, with fades set at 0 to 0.1 and 0.6 to 1.
		PointInterpolate pint = _addedIndicator.GetGameObject().AddComponent<PointInterpolate>();
		pint.Initialize(
			new Vector2(_position.x + 30, _position.y), 
			new Vector2(_position.x + 30, _position.y + 40),
			1.5f, _addedIndicator);
		pint.fadeInAt = 0;
		pint.fadeInAtTill = 0.1f;
		pint.fadeOutAt = 0.6f;
		pint.fadeOutAtTill = 1f;
	}
	
	public void SetHaloVisible(bool val) {
		foreach (Sprite spr in _sprites) {
			spr.SetVisible(val);
		}
	}
	
	public void SetHaloSpeed(bool slow) {
		foreach (Sprite spr in _sprites) {
			HaloInterpolation hi = spr.GetGameObject().GetComponent<HaloInterpolation>();
			// Slow mode triples the lap time, from 12 to 36.
			hi.SetSpeed(timer * (!slow ? 1 : 3f));
		}
	}
}
