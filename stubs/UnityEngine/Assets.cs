// Stand-in for the Unity engine (UnityEngine): assets (Resources, text, textures, materials, clips,
// prefabs) and the GUI and animation components. Nothing is drawn or heard: what would be is kept as state.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Reads the game's data files from the Resources folder beside the program, as Unity reads
	/// Assets/Resources: "a/b" is Resources/a/b.xml (or .txt). Art and sound were never part of the
	/// source: an image gives a blank placeholder texture, a clip a placeholder clip, and a prefab
	/// a GameObject with the engine components its callers take from it.
	/// </summary>
	public static class Resources
	{
		public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			string file = DataFile(path);
			if (file != null)
				return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
			if (path.StartsWith("Prefab/"))
				return Prefab(path.Substring("Prefab/".Length));
			return null;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (typeof(Texture).IsAssignableFrom(systemTypeInstance))
				return new Texture2D(Texture2D.PlaceholderSize, Texture2D.PlaceholderSize, Color.white) { name = path };
			if (systemTypeInstance == typeof(AnimationClip))
				return new AnimationClip { name = path.Substring(path.LastIndexOf('/') + 1) };
			if (systemTypeInstance == typeof(AudioClip))
				return new AudioClip { name = path };
			Object asset = Load(path);
			return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static void UnloadUnusedAssets()
		{
		}

		private static string DataFile(string path)
		{
			foreach (string ext in new[] { ".xml", ".txt" })
			{
				string file = Path.Combine(Folder, path + ext);
				if (File.Exists(file))
					return file;
			}
			return null;
		}

		private static GameObject Prefab(string prefabName)
		{
			GameObject go = new GameObject(prefabName, true);
			if (prefabName == "GuiTexturePrefab")
				go.AddComponent<GUITexture>();
			else if (prefabName.StartsWith("Font"))
				go.AddComponent<GUIText>().fontSize = int.Parse(prefabName.Substring(prefabName.Length - 2));
			return go;
		}
	}

	public class TextAsset : Object
	{
		private readonly string _text;

		internal TextAsset(string text)
		{
			_text = text;
		}

		public override string ToString()
		{
			return _text;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		internal const int PlaceholderSize = 64;
		private Color[] _pixels;

		public Texture2D(int width, int height) : this(width, height, new Color(0f, 0f, 0f, 0f))
		{
		}

		internal Texture2D(int width, int height, Color fill)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
			for (int i = 0; i < _pixels.Length; i++)
				_pixels[i] = fill;
		}

		/// <summary>Coordinates outside the texture are clamped to its edge.</summary>
		public Color GetPixel(int x, int y)
		{
			x = Math.Max(0, Math.Min(width - 1, x));
			y = Math.Max(0, Math.Min(height - 1, y));
			return _pixels[y * width + x];
		}

		public Color[] GetPixels()
		{
			return (Color[])_pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length < _pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, _pixels, _pixels.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					_pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
		}

		public void Apply()
		{
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public void SetColor(string propertyName, Color value)
		{
			if (propertyName == "_Color")
				color = value;
		}

		internal Material Copy()
		{
			return new Material { color = color, name = name };
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();

		internal override Component CloneFor(GameObject go)
		{
			Renderer copy = (Renderer)base.CloneFor(go);
			copy.material = material.Copy();
			return copy;
		}
	}

	public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter }

	public enum TextAlignment { Left, Center, Right }

	public class GUIElement : Behaviour
	{
		public virtual Rect GetScreenRect()
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
	}

	/// <summary>A label: its text is measured as if each character were half the font size wide.</summary>
	public class GUIText : GUIElement
	{
		public string text = "";
		public Material material = new Material();
		public Vector2 pixelOffset;
		public int fontSize;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;

		internal override Component CloneFor(GameObject go)
		{
			GUIText copy = (GUIText)base.CloneFor(go);
			copy.material = material.Copy();
			return copy;
		}

		public override Rect GetScreenRect()
		{
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Math.Max(longest, line.Length);
			float w = longest * fontSize * 0.5f;
			float h = lines.Length * fontSize;
			float x = pixelOffset.x, y = pixelOffset.y - h;
			switch (anchor)
			{
				case TextAnchor.UpperCenter: case TextAnchor.MiddleCenter: x -= w / 2f; break;
			}
			switch (anchor)
			{
				case TextAnchor.MiddleLeft: case TextAnchor.MiddleCenter: y += h / 2f; break;
			}
			return new Rect(x, y, w, h);
		}
	}

	/// <summary>A 2D image placed on the screen by its pixel inset.</summary>
	public class GUITexture : GUIElement
	{
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public Texture texture;
	}

	public class GUISkin : Object
	{
	}

	/// <summary>A clip's curves were never part of the source: a placeholder clip only lasts its length.</summary>
	public class AnimationClip : Object
	{
		internal float length = 1f;
	}

	public enum WrapMode { Once = 1 }
	public enum PlayMode { StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationPlayMode { Stop = 0, Queue = 1 }

	/// <summary>Plays clips by name, one at a time, with a queue; it keeps which clip plays and for how long.</summary>
	public class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
		private readonly Queue<string> _queued = new Queue<string>();
		private string _playing;
		private float _time;

		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public AnimationClip clip;

		internal override Component CloneFor(GameObject go)
		{
			Animation copy = new Animation { playAutomatically = playAutomatically, wrapMode = wrapMode, clip = clip };
			copy.Attach(go);
			foreach (KeyValuePair<string, AnimationClip> pair in _clips)
				copy._clips[pair.Key] = pair.Value;
			return copy;
		}

		public bool isPlaying { get { return _playing != null; } }

		public void AddClip(AnimationClip newClip, string newName)
		{
			_clips[newName] = newClip;
			if (clip == null)
				clip = newClip;
		}

		public bool Play()
		{
			if (clip == null)
				return false;
			if (!_clips.ContainsKey(clip.name))
				_clips[clip.name] = clip;
			return Play(clip.name);
		}

		public bool Play(string animationName)
		{
			if (!_clips.ContainsKey(animationName))
				return false;
			_queued.Clear();
			_playing = animationName;
			_time = 0f;
			return true;
		}

		public bool Play(string animationName, AnimationPlayMode mode)
		{
			if (mode == AnimationPlayMode.Queue && _playing != null)
			{
				PlayQueued(animationName);
				return true;
			}
			return Play(animationName);
		}

		/// <summary>There is one layer: the play mode changes nothing.</summary>
		public void PlayQueued(string animationName, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopAll)
		{
			if (!_clips.ContainsKey(animationName))
				return;
			if (queue == QueueMode.PlayNow || _playing == null)
				Play(animationName);
			else
				_queued.Enqueue(animationName);
		}

		public void Stop()
		{
			_queued.Clear();
			_playing = null;
		}

		public void Stop(string animationName)
		{
			if (_playing == animationName)
				_playing = null;
		}

		private void Update()
		{
			if (_playing == null)
				return;
			_time += Time.deltaTime;
			if (_time < _clips[_playing].length)
				return;
			_playing = null;
			if (_queued.Count > 0)
				Play(_queued.Dequeue());
		}
	}

	/// <summary>A placeholder for a sound file: its name and a length of one second.</summary>
	public class AudioClip : Object
	{
		internal float length = 1f;
	}

	/// <summary>There is no sound device: a source keeps its clip, volume and whether it plays.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		private float _time = -1f;

		public bool isPlaying { get { return _time >= 0f; } }

		public void Play()
		{
			_time = clip != null ? 0f : -1f;
		}

		public void Stop()
		{
			_time = -1f;
		}

		private void Update()
		{
			if (_time < 0f)
				return;
			_time += Time.deltaTime;
			if (!loop && _time >= clip.length)
				_time = -1f;
		}
	}
}
