/*
 * Builds a group of scaled copies of one texture that fly from a fixed start point to random
 * screen points. The first constructor gives each hidden sprite its own inactive countdown timer,
 * set up with InterpMe and a random delay, so particles launch staggered once Play runs. The
 * second constructor attaches a paused PointInterpolate to each sprite straight away. Play
 * triggers both kinds: it starts and activates every timer, shows every sprite at full alpha and
 * unpauses any PointInterpolate already attached.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

internal class PowerUpParticle
{
	private GameObject _group;
	private List<Sprite> _sprites = new List<Sprite>();
	private List<Countdowntimer> _timers = new List<Countdowntimer>();

	public PowerUpParticle(string f, int particleCount, float z, 
		float timed, float min, float max, POWERUPS type)
	{
		_group = new GameObject();
		_group.name = "group_" + f;
		for (int i = 0; i < particleCount; i++)
		{
			string key = f;
			Sprite sprite = new Sprite();
			sprite.InitSprite(key, key, null);
			sprite.SetPosition(470f, 680f);
			sprite.SetZPosition(z);
			sprite.GetGameObject().transform.parent = _group.transform;
			sprite.SetVisible(false);
			_sprites.Add(sprite);
			// Each particle gets its own scale in [min, max], applied to both the width and the
			// height of its pixel inset.
			float scale = UnityEngine.Random.Range(min, max);
			Rect rect = sprite.GetRect();
			rect.width *= scale;
			rect.height *= scale;
			sprite.SetPixelInset(rect);
			sprite.SetAlpha(0f);
			GameObject timerObject = new GameObject();
			timerObject.name = "timer to emit";
			// The timer object stays inactive until Play activates it, together with StartTimer.
			timerObject.SetActiveRecursively(false);
			Countdowntimer timer = timerObject.AddComponent<Countdowntimer>();
			timerObject.active = false;
			object[] param = new object[] { sprite, type };
			timerObject.transform.parent = _group.transform;
			// The delay is drawn from [0, timed), and the sprite and power-up type are passed as
			// InterpMe's two arguments.
			timer.Initialize(UnityEngine.Random.Range(0f, timed), "InterpMe", timerObject, this, param);
			_timers.Add(timer);
		}
	}

	public PowerUpParticle(string f, int particleCount, float z)
	{
		_group = new GameObject();
		_group.name = "group_" + f;
		for (int i = 0; i < particleCount; i++)
		{
			string textureName = f;
			// The integer Range overloads exclude the upper bound, so x falls in 50..989 and y in
			// 0..299.
			Vector2 vec = new Vector2(UnityEngine.Random.Range(50, 990), UnityEngine.Random.Range(0, 300));
			// The texture variant follows the target x: below 300 it adds "1", above 700 it adds
			// "2", otherwise the base name is kept; e.g. x 800 loads f + "2".
			if (vec.x < 300f)
			{
				textureName = textureName + "1";
			}
			else if (vec.x > 700f)
			{
				textureName = textureName + "2";
			}
			Sprite sprite = new Sprite();
			sprite.InitSprite(textureName, textureName, null);
			sprite.SetPosition(512f, 0f);
			sprite.SetZPosition(z);
			sprite.GetGameObject().transform.parent = _group.transform;
			_sprites.Add(sprite);
			float scale = UnityEngine.Random.Range(0.1f, 0.3f);
			Rect rect = sprite.GetRect();
			rect.width *= scale;
			rect.height *= scale;
			sprite.SetPixelInset(rect);
			PointInterpolate interpolate = sprite.GetGameObject().AddComponent<PointInterpolate>();
			interpolate.Initialize(new Vector2(480f, 710f), vec, UnityEngine.Random.Range(0.4f, 0.8f), sprite);
			interpolate.fadeOutAt = 0.9f;
			interpolate.fadeOutAtTill = 1f;
			// Left paused here; Play sets _update to true.
			interpolate._update = false;
			_sprites[i].SetAlpha(0f);
		}
	}

	public void InterpMe(Sprite spr, POWERUPS type)
	{
		Vector2 vec = new Vector2(UnityEngine.Random.Range(50, 990), UnityEngine.Random.Range(0, 600));
		Vector2 vec2 = new Vector2(470f, 680f);
		float speed = UnityEngine.Random.Range(1f, 1.5f);
		// GARLIC keeps the (470, 680) start and a speed in [1, 1.5). Every other type starts from
		// (508, 720), uses a speed in [0.5, 0.75) and swaps in a texture variant chosen by target
		// x, as the second constructor does.
		if (type != POWERUPS.GARLIC)
		{
			vec2.x = 508f;
			vec2.y = 720f;
			speed = UnityEngine.Random.Range(0.5f, 0.75f);
			// The base texture name is the sprite's _name with its "sprite " prefix removed.
			string textureName = spr._name.Replace("sprite ", string.Empty);
			if (vec.x < 300f)
			{
				textureName = textureName + "1";
			}
			else if (vec.x > 700f)
			{
				textureName = textureName + "2";
			}
			spr.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture(textureName));
		}
		// A new PointInterpolate is added on every call.
		PointInterpolate interpolate = spr.GetGameObject().AddComponent<PointInterpolate>();
		interpolate._update = false;
		interpolate.Initialize(vec2, vec, speed, spr);
		interpolate.ForceUpdate();
		interpolate.fadeOutAt = 0.9f;
		interpolate.fadeOutAtTill = 1f;
		spr.SetAlpha(1f);
	}

	public void Play()
	{
		for (int i = 0; i < _timers.Count; i++)
		{
			_timers[i].StartTimer();
			_timers[i].gameObject.active = true;
		}
		for (int j = 0; j < _sprites.Count; j++)
		{
			_sprites[j].SetVisible(true);
			_sprites[j].SetAlpha(1f);
			if (_sprites[j].GetGameObject().GetComponent<PointInterpolate>() != null)
			{
				_sprites[j].GetGameObject().GetComponent<PointInterpolate>()._update = true;
			}
		}
	}
}
