/*
 * Builds a cloud of looping dust sprites scattered over a rectangle and plays them as a group.
 * Initialize creates each dParticle with a random start point, drift, scale, lifetime and alpha
 * range, and parents them all under one new GameObject. SetPosition can then move the whole cloud,
 * Update steps every particle each frame, and ShowParticles and HideParticles start and end
 * looping. Each dParticle interpolates its position, size and alpha along its own path over its
 * lifetime, then restarts if it is looping and hides itself if not.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class DustParticle : MonoBehaviour {
	private bool _active;
	private List<dParticle> _particles = new List<dParticle>();
	/// <summary>
	/// Each particle's start offset from the area's center. It sits at the same index as its
	/// particle in _particles, so SetPosition can re-anchor the cloud.
	/// </summary>
	private List<Vector2> _offsets = new List<Vector2>();

	public void Initialize(int particleCount, Rect area, GameObject _parent, bool customer = false) {
		_particles.Clear();
		GameObject group = new GameObject();
		group.name = "dust particles";
		group.transform.parent = _parent.transform;
		for (int i = 0; i < particleCount; i++) {
			float startX = Random.Range(area.x, area.x + area.width);
			float startY = Random.Range(area.y, area.y + area.height);
			// These calls use UnityEngine's integer Random.Range, whose upper bound is exclusive.
			// So moveY is a whole number from -5 to 9 and moveX is one from -40 to 39.
			float moveY = Random.Range(-5, 10);
			float moveX = Random.Range(-40, 40);
			float startScale = Random.Range(0.6f, 0.8f);
			float goalScale = Random.Range(1f, 1.5f);
			// Customer clouds start only within the first 30% of the area's height above area.y,
			// and they drift, scale and grow less.
			if (customer) {
				startY = Random.Range(area.y, area.y + area.height * 0.3f);
				moveY = Random.Range(-3, 10);
				moveX = Random.Range(-30, 30);
				startScale = Random.Range(0.4f, 0.6f);
				goalScale = Random.Range(0.9f, 1.2f);
			}
			// The first half of the indexes uses dust1 and the rest use dust2. With particleCount
			// 5, 5 / 2 is 2, so indexes 0-1 get dust1 and indexes 2-4 get dust2.
			int textureNumber = i >= particleCount / 2 ? 2 : 1;
			dParticle particle = new dParticle();
			particle.InitSprite("dustparticle", "Images/Particles/dust" + textureNumber);
			particle.SetZPosition(ConsVariable.EffectsLayer);
			particle.GetGameObject().transform.parent = group.transform;
			particle.SetPathPositions(startX, startY, startX + moveX, startY + moveY);
			// Example: area (0, 0, 100, 50) and start (80, 10) store offset (30, -15) from the
			// center (50, 25).
			_offsets.Add(new Vector2(startX - (area.x + area.width / 2), startY - (area.y + area.height / 2)));
			particle.SetScales(startScale, goalScale);
			particle._life = Random.Range(0.8f, 1.5f);
			particle._startAlpha = Random.Range(0.8f, 1f);
			particle._goalAlpha = Random.Range(0.5f, 0.6f);
			particle.Hide();
			_particles.Add(particle);
		}
	}

	/// <summary>
	/// Keeps each particle's drift vector and moves its start to the new center plus its stored
	/// offset, so the cloud keeps its shape.
	/// </summary>
	public void SetPosition(float x, float y) {
		for (int i = 0; i < _particles.Count; i++) {
			dParticle particle = _particles[i];
			Vector2 travel = particle._goal - particle._start;
			particle._start = _offsets[i] + new Vector2(x, y);
			particle._goal = particle._start + travel;
		}
	}

	private void Update() {
		// _active turns off once no particle is still active. A stopped cloud then skips updating
		// until ShowParticles runs again.
		if (_active) {
			bool anyActive = false;
			foreach (dParticle particle in _particles) {
				particle.Update();
				if (particle._active)
					anyActive = true;
			}
			_active = anyActive;
		}
	}

	public void ShowParticles() {
		_active = true;
		foreach (dParticle particle in _particles) {
			// Play returns without starting when effects are off in Singleton, which leaves the
			// particle inactive; Update then clears _active on its next pass.
			particle.Play(true);
		}
	}

	public void HideParticles() {
		foreach (dParticle particle in _particles) {
			// Stop only ends looping: each particle finishes its current cycle and then hides.
			particle.Stop();
		}
	}

	public void Destroy() {
		foreach (dParticle particle in _particles) {
			particle.DestroySprite();
		}
		_particles.Clear();
	}
}

/// <summary>
/// A sprite that moves from _start to _goal over _life seconds, scaling from _startScale toward
/// _goalScale and fading from _startAlpha toward _goalAlpha.
/// </summary>
public class dParticle : Sprite {
	public Vector2 _start;
	public Vector2 _goal;
	public float _life;
	public float _timer;
	public bool _active;
	public bool _loop;
	private Vector2 _startSize;
	public float _startScale = 1f;
	public float _goalScale = 1f;
	public float _startAlpha = 1f;
	public float _goalAlpha = 1f;

	public dParticle() {
		_life = 0f;
		_timer = 0f;
	}

	public void SetPathPositions(float x1, float y1, float x2, float y2) {
		_start = new Vector2(x1, y1);
		_goal = new Vector2(x2, y2);
		SetPosition(x1, y1, false, true);
	}

	/// <summary>
	/// _startSize is the sprite's current rect size times the start scale, and SetRatio multiplies
	/// it by the interpolated scale. Call this after InitSprite and before Show.
	/// </summary>
	public void SetScales(float start, float end) {
		_startScale = start;
		_goalScale = end;
		Rect rect = GetRect();
		float width = rect.width * _startScale;
		float height = rect.height * _startScale;
		_startSize = new Vector2(width, height);
	}

	public void Hide() {
		SetVisible(false);
		_active = false;
	}

	public void Show() {
		_active = true;
		_timer = 0f;
		SetVisible(true);
		// Draws the sprite at ratio 0.0001, just past the start of its path, as soon as it becomes
		// visible.
		SetRatio(0.0001f);
	}

	public void Play(bool loop = false) {
		if (!Singleton.GetInstance()._useEffects) return;
		_loop = loop;
		Show();
	}

	public void Stop() {
		_loop = false;
	}

	public void SetRatio(float ratio) {
		Vector2 pos = Utils.VectorInterpolate(ratio, _start, _goal);
		float scale = Utils.Interpolate(ratio, _startScale, _goalScale);
		Rect rect = GetRect();
		rect.width = _startSize.x * scale;
		rect.height = _startSize.y * scale;
		// pos is treated as the center: x is shifted left by half the width, and y is mirrored
		// against SCREEN_HEIGHT after being shifted by half the height.
		rect.x = pos.x - rect.width / 2;
		rect.y = ConsVariable.SCREEN_HEIGHT - (pos.y - rect.height / 2);
		SetPosition(rect.x, rect.y, rect.width, rect.height);
		SetAlpha(Utils.Interpolate(ratio, _startAlpha, _goalAlpha));
	}

	public void Update() {
		if (!_active) return;
		// A zero or negative _life goes straight to the else branch, which hides the particle
		// without ever drawing it.
		if (_timer < _life) {
			_timer += Time.deltaTime;
			// At the end of a cycle, a looping particle restarts: Show resets _timer to 0, so the
			// SetRatio below draws the start of the path. A non-looping particle hides, and the
			// final SetRatio is applied while it is hidden.
			if (_timer >= _life) {
				_timer = _life;
				if (_loop)
					Show();
				else
					Hide();
			}
			SetRatio(_timer / _life);
		}
		else {
			_timer = _life;
			_active = false;
			Hide();
		}
	}
}
