using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns fifteen dParticle sprites at random spots inside a rectangle. Each drifts along a short
/// random path with its own scale, life and target alpha. ShowParticles starts every particle, and
/// Update ticks them for as long as any particle is still active. SetPosition moves all paths to a
/// new centre, using the offsets saved by Initialize.
/// </summary>
public class RepairParticle: MonoBehaviour {
	bool _active;
	List<dParticle> _particles = new List<dParticle>();
	List<Vector2> _offsets = new List<Vector2>();
	public RepairParticle() {
		
	}
	
	public void Initialize(Rect area, GameObject _parent, float layer = -100, bool smoke = true) {
		int numberOfTextures = 15;
		float min = 0.6f; float max = 0.75f;

		if (!smoke) {
			numberOfTextures = 15;
		}
		
		_particles.Clear();
		GameObject _group = new GameObject();
		_group.name = "repair particles";
		_group.transform.parent = _parent.transform;
		
		// A layer of -100 means the default and is replaced by ConsVariable.EffectsLayer.
		if (layer == -100) {
			layer = ConsVariable.EffectsLayer;
		}
		for (int i = 0; i < numberOfTextures; i++) {
			float x = Random.Range(area.x, area.x + area.width);
			float y = Random.Range(area.y, area.y + area.height);
			
			float _startX=10;
			float _startY=10;
			float _startScaleX=1;
			float _startScaleY=1;
			float _startAlpha = 1;
			
			int color = 1;
			if (smoke) {
				// Integer Random.Range excludes its upper bound, so smoke always picks repair1 and
				// the other mode picks repair3 or repair4.
				color = Random.Range(1, 2);
				_startX = Random.Range(-5, 10);
				_startY = Random.Range(-40, 40);
				_startScaleX = Random.Range(0.7f, 0.8f);
				_startScaleY = Random.Range(1f, 1.5f);
				_startAlpha = Random.Range(0.9f, 1);
			}
			else {
				color = Random.Range(3, 5);
					_startScaleY = Random.Range(1f, 1.2f);
				_startScaleX = 0.8f;
				_startX = Random.Range(-5, 15);
					_startY = Random.Range(-45, 45);
				// Non-smoke particles raise the target alpha range to [0.8, 0.9).
				min = 0.8f; max = 0.9f;
			}

			dParticle p = new dParticle();
			p.InitSprite("repairparticle_"+i,"Images/Particles/repair" +  color, null);
			
			p.SetZPosition(layer);
			p.GetGameObject().transform.parent = _group.transform;
			
			// The goal shifts x by _startY and y by _startX from the spawn point.
			p.SetPathPositions(x, y, x + _startY, y + _startX);
			// Offsets are taken from the area's centre and stored in the same order as _particles,
			// which SetPosition relies on.
			_offsets.Add(new Vector2(x-(area.x + area.width/2), y-(area.y + area.height/2)));
			
			p.SetScales(_startScaleX, _startScaleY);
			p._life = Random.Range(0.8f, 1.5f);
			p._startAlpha = _startAlpha; p._goalAlpha = Random.Range(min, max);
			p.Hide();
			
			_particles.Add(p);
		}
	}
	public void SetPosition(float x, float y) {
		for (int i =0; i < _particles.Count; i ++) {
			dParticle p = _particles[i];
			// Each path keeps its length and direction; e.g. start (100, 50) and goal (120, 45),
			// with a new start of (300, 80), give a goal of (320, 75).
			Vector2 diff = p._goal - p._start;
			p._start = _offsets[i] + new Vector2(x, y);			
			p._goal = p._start + diff;
		}
	}

	void Update () {
		if (_active) {
			bool active = false;
			foreach (dParticle p in _particles) {
				p.Update();
				if (p._active) {
					active = true;
				}
			}
			// Ticking stops once no particle reports _active.
			_active = active;
		}
	}
	
	public void ShowParticles() {
		_active = true;
		foreach (dParticle p in _particles) {
			p.Play(true);
		}
	}
	public void HideParticles() {
		foreach (dParticle p in _particles) {
			p.Stop();
		}
	}

	public void Destroy () {
		foreach (dParticle p in _particles){
			p.DestroySprite();
		}
		_particles.Clear();
	}
}
