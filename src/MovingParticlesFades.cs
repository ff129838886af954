/*
 * Sends five bubble sprites along curves through a shared list of points, and reuses each sprite
 * for the next curve when it finishes. _points and _totalTime are public and must be filled before
 * Start, with at least three points. Start loads the bubble texture and calls Emit five times.
 * Emit attaches a BezierInterpolation over the first three points and registers ReuseMe as its
 * callback, which gives each finished particle the next three points.
 */
using UnityEngine;
using System.Collections.Generic;

internal class MovingParticlesFades : MonoBehaviour {
	private List<Texture2D> _textures;
	private GameObject _group;
	public float _totalTime;
	/// <summary>
	/// The index of the first of the three control points used by the latest reuse. All particles
	/// share it, so each finished particle advances it for the next one.
	/// </summary>
	private int _currentInterp;
	public List<Vector2> _points = new List<Vector2>();

	public MovingParticlesFades(List<string> filepaths) {
		foreach (string path in filepaths) {
			Texture2D texture = Singleton.GetInstance()._textureManager.GetTextureIfExitst(path);
			if (texture != null)
				_textures.Add(texture);
		}
		for (int i = 0; i < 5; i++) {
			Emit();
		}
	}

	private void Start() {
		_group = new GameObject();
		_group.name = "particle Group";
		_textures = new List<Texture2D>();
		List<string> filepaths = new List<string>();
		filepaths.Add("Images/Particles/Bubble");
		foreach (string path in filepaths) {
			Texture2D texture = Singleton.GetInstance()._textureManager.GetTexture(path);
			if (texture != null)
				_textures.Add(texture);
		}
		for (int i = 0; i < 5; i++) {
			Emit();
		}
	}

	public void Emit() {
		iParticle particle = new iParticle();
		// The integer Random.Range excludes its upper bound, so any loaded texture can be picked.
		particle.InitSprite("particle emitted", _textures[Random.Range(0, _textures.Count)]);
		particle.GetGameObject().transform.parent = _group.transform;

		List<Vector2> controlPoints = new List<Vector2>();
		for (int i = 0; i < 3; i++) {
			controlPoints.Add(_points[i]);
		}

		BezierInterpolation interpolation = particle.GetGameObject().AddComponent<BezierInterpolation>();
		// Each run takes _totalTime divided by the number of whole three-point groups, counted
		// with integer division. Example: 9 points and a _totalTime of 6 give 3 groups and 2
		// seconds per run.
		float segments = _points.Count / 3;
		interpolation._time = _totalTime / segments;
		interpolation.Initialize(controlPoints, particle);
		// ReuseMe is passed by name, so the method must keep that name.
		interpolation.SetCallback(this, "ReuseMe", new object[] { particle });
	}

	public void ReuseMe(iParticle spr) {
		spr.SetVisible(true);
		// Example with 7 points: the index moves from 0 to 3, since 3 + 3 = 6 fits, then to 6,
		// where 9 > 7 wraps it back to 0.
		_currentInterp += 3;
		// Wrap back when fewer than three points remain for a full segment.
		if (_currentInterp + 3 > _points.Count)
			_currentInterp = 0;

		List<Vector2> controlPoints = new List<Vector2>();
		for (int i = 0; i < 3; i++) {
			controlPoints.Add(_points[i + _currentInterp]);
		}

		BezierInterpolation interpolation = spr.GetGameObject().GetComponent<BezierInterpolation>();
		float segments = _points.Count / 3;
		interpolation._time = _totalTime / segments;
		interpolation.Initialize(controlPoints, spr);
		interpolation.SetCallback(this, "ReuseMe", new object[] { spr });
	}
}

internal class iParticle : Sprite {
	public bool used;

	public iParticle() {
		used = false;
	}
}
