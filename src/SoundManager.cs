using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the music and the sound effects, one AudioSource on this object for each sound that
/// plays. There is one music at a time, loaded from its path ("audio/music/mainmenu"); effects are
/// named ("click", "microgames/casket/casket_brush") and loaded from "audio/sfx/" + name, one
/// source per name. A new sound starts at the player's volume setting (Singleton._BGMvolume or
/// _SFXvolume); SetVolumeBGM/SetVolumeSFX change the sounds playing now, as the options sliders and
/// the sound fader do. The object is kept through scene changes.
/// </summary>
public class SoundManager : MonoBehaviour
{
	private AudioSource _music = null;
	private string _musicPath = string.Empty;
	private Dictionary<string, AudioSource> _effects = new Dictionary<string, AudioSource>();

	void Awake()
	{
		gameObject.name = "SoundManager";
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// A finished effect gives its source up; a finished music is kept, so the same path asked for
	/// again starts it over.
	/// </summary>
	void Update()
	{
		List<string> finished = new List<string>();
		foreach (KeyValuePair<string, AudioSource> effect in _effects)
		{
			if (!effect.Value.isPlaying)
				finished.Add(effect.Key);
		}
		foreach (string name in finished)
		{
			Destroy(_effects[name]);
			_effects.Remove(name);
		}
	}

	/// <summary>
	/// Replaces the music with the clip at path. If that music is already playing it goes on
	/// uninterrupted, so scenes that share a music do not restart it; StopAllBGM first restarts it.
	/// </summary>
	public void PlayBGM(string path, bool loop)
	{
		if (_music != null && _musicPath == path && _music.isPlaying)
		{
			_music.loop = loop;
			return;
		}

		StopAllBGM();
		_music = Play(path, loop, Singleton.GetInstance()._BGMvolume);
		_musicPath = path;
	}

	/// <summary>
	/// Plays the named effect from "audio/sfx/" + name. The same name playing already starts over.
	/// </summary>
	public void PlaySFX(string name, bool loop = false)
	{
		AudioSource source;
		if (_effects.TryGetValue(name, out source))
		{
			source.loop = loop;
			source.volume = Singleton.GetInstance()._SFXvolume;
			source.Play();
			return;
		}

		source = Play("audio/sfx/" + name, loop, Singleton.GetInstance()._SFXvolume);
		_effects.Add(name, source);
	}

	public void StopSFX(string name)
	{
		AudioSource source;
		if (_effects.TryGetValue(name, out source))
		{
			source.Stop();
			Destroy(source);
			_effects.Remove(name);
		}
	}

	public void StopAllBGM()
	{
		if (_music != null)
		{
			_music.Stop();
			Destroy(_music);
		}
		_music = null;
		_musicPath = string.Empty;
	}

	public void StopAllSFX()
	{
		foreach (AudioSource source in _effects.Values)
		{
			source.Stop();
			Destroy(source);
		}
		_effects.Clear();
	}

	public void StopAllSounds()
	{
		StopAllBGM();
		StopAllSFX();
	}

	public void SetVolumeBGM(float volume)
	{
		if (_music != null)
			_music.volume = volume;
	}

	public void SetVolumeSFX(float volume)
	{
		foreach (AudioSource source in _effects.Values)
		{
			source.volume = volume;
		}
	}

	private AudioSource Play(string path, bool loop, float volume)
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = (AudioClip)Resources.Load(path, typeof(AudioClip));
		if (source.clip == null)
			Debug.LogWarning("SoundManager - no sound at " + path);
		source.loop = loop;
		source.volume = volume;
		source.Play();
		return source;
	}
}
