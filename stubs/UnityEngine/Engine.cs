// Stand-in for the Unity engine (UnityEngine): time, input, screen, application and log, driven by the
// Player instead of a window and a device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		private const float FrameTime = 1f / 60f;
		private static float _timeScale = 1f;

		/// <summary>A fixed 1/60 s a frame, times timeScale.</summary>
		public static float deltaTime { get { return FrameTime * _timeScale; } }

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value; }
		}

		/// <summary>Scaled seconds since the start.</summary>
		internal static float time { get; set; }

		internal static int frameCount { get; set; }

		/// <summary>Unscaled seconds since the start, a fixed 1/60 s a frame.</summary>
		public static float realtimeSinceStartup { get { return frameCount * FrameTime; } }

		internal static void Advance()
		{
			frameCount++;
			time += deltaTime;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Minus = 45, Equals = 61,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		LeftBracket = 91, RightBracket = 93,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad1 = 257, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8,
		RightArrow = 275, LeftArrow
	}

	/// <summary>The input of the current frame, as the Player sets it.</summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
		internal static readonly bool[] _buttonDown = new bool[2];
		internal static readonly bool[] _buttonUp = new bool[2];

		public static Vector3 mousePosition { get; internal set; }

		/// <summary>True in the frame a key or a mouse button went down.</summary>
		public static bool anyKeyDown
		{
			get { return _keysDown.Count > 0 || _buttonDown[0] || _buttonDown[1]; }
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return _keysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return _keysUp.Contains(key);
		}

		/// <summary>"Fire1" is the left mouse button, "Fire2" the right one.</summary>
		public static bool GetButtonDown(string buttonName)
		{
			return _buttonDown[ButtonIndex(buttonName)];
		}

		public static bool GetButtonUp(string buttonName)
		{
			return _buttonUp[ButtonIndex(buttonName)];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return _buttonUp[button];
		}

		private static int ButtonIndex(string buttonName)
		{
			if (buttonName == "Fire1")
				return 0;
			if (buttonName == "Fire2")
				return 1;
			throw new ArgumentException("Input Button " + buttonName + " is not setup.");
		}

		internal static void Clear()
		{
			_keysDown.Clear();
			_keysUp.Clear();
			_buttonDown[0] = _buttonDown[1] = false;
			_buttonUp[0] = _buttonUp[1] = false;
		}
	}

	/// <summary>A keyboard event as OnGUI sees it in Event.current.</summary>
	public class Event
	{
		public static Event current { get; internal set; }

		public bool isKey { get; internal set; }
		public bool isMouse { get; internal set; }
		public KeyCode keyCode { get; internal set; }
		public char character { get; internal set; }
	}

	public struct Resolution
	{
		public int width;
		public int height;
	}

	public static class Screen
	{
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1024, height = 768 }; }
		}

		/// <summary>The screen stays 1024x768: only the full-screen flag of a request is kept.</summary>
		public static void SetResolution(int w, int h, bool full)
		{
			fullScreen = full;
		}
	}

	public static class Application
	{
		internal static string _levelToLoad;
		internal static bool _quitting;

		public static string loadedLevelName { get; internal set; } = "";
		public static int targetFrameRate { get; set; }

		/// <summary>Switches scene at the end of the frame.</summary>
		public static void LoadLevel(string name)
		{
			_levelToLoad = name;
		}

		/// <summary>Ends the run at the end of the frame.</summary>
		public static void Quit()
		{
			_quitting = true;
		}

		/// <summary>There is no browser: the address is only printed.</summary>
		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("open url " + url);
		}
	}

	/// <summary>The log goes to standard error, so that it stays apart from what the Player prints.</summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}

		internal static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
		}
	}
}
