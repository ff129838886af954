// Stand-in for the Unity engine (UnityEngine): the player, the start of the program. It does the
// engine's part and no more: it loads the first scene, then runs frames on the commands it reads from
// standard input, one a line, and stops at the end of the input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public static class Player
	{
		public const string FirstScene = "splash";

		/// <summary>
		/// A scene is an engine asset and is not written: each scene name that the code loads maps to
		/// the controller class that builds it, with the few Inspector values it needs, and the few
		/// child objects that its code finds in its children.
		/// </summary>
		private sealed class SceneSetup
		{
			public readonly string[] Components;
			public readonly Dictionary<string, object> Fields;
			public readonly SceneSetup[] Children;

			public SceneSetup(string[] components, Dictionary<string, object> fields = null, params SceneSetup[] children)
			{
				Components = components;
				Fields = fields ?? new Dictionary<string, object>();
				Children = children;
			}
		}

		private static readonly Dictionary<string, SceneSetup> Scenes = BuildScenes();

		private static Dictionary<string, SceneSetup> BuildScenes()
		{
			Dictionary<string, SceneSetup> scenes = new Dictionary<string, SceneSetup>();
			scenes[FirstScene] = new SceneSetup(new[] { "SplashScreen" });
			scenes["Flush"] = new SceneSetup(new[] { "Flush" });
			scenes["mainmenu"] = new SceneSetup(new[] { "MainMenu" });
			scenes["LevelSelect"] = scenes["levelselect"] = new SceneSetup(new[] { "LevelSelect" });
			scenes["Interior"] = scenes["interior"] = new SceneSetup(new[] { "Interior" });
			scenes["Upgrade"] = new SceneSetup(new[] { "Upgrade" });
			scenes["Minigame"] = new SceneSetup(new[] { "MinigameScript" });
			scenes["howtobury"] = new SceneSetup(new[] { "HowToBury" });
			scenes["achievements"] = new SceneSetup(new[] { "AchievementRoom" });
			// The credits text, and one credits scene of the START batch (animationBatchType's default)
			// whose child plays one clip.
			scenes["CreditsAnimations"] = new SceneSetup(new[] { "CreditsAnimated" }, null,
				new SceneSetup(new[] { "CreditsText" }),
				new SceneSetup(new[] { "CreditsAnimationHandler" }, null,
					new SceneSetup(new[] { "UnityEngine.Animation" },
						new Dictionary<string, object> { { "clip", new AnimationClip { name = "credits" } } })));
			scenes["IntroCinematics"] = new SceneSetup(new[] { "FadeTransition", "CutSceneUi" },
				new Dictionary<string, object>
				{
					{ "textId", "introtext" },
					{ "nextScene", "mainmenu" },
					{ "skipScene", "mainmenu" },
					{ "textList", new List<string>() },
					{ "positions", new List<Vector2>() },
					{ "autoContinueTimer", new List<float>() },
				});
			SceneSetup cutscene = new SceneSetup(new[] { "Cutscene" });
			foreach (string name in new[] { "TutorialCinematics", "Localvl1Cinematics", "Town8EndCinematics " })
				scenes[name] = cutscene;
			for (int town = 2; town <= 8; town++)
			{
				scenes["T" + town + "introCinematics"] = cutscene;
				scenes["TransitionTown" + town] = cutscene;
			}
			return scenes;
		}

		public static int Main(string[] args)
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			Run(Console.In, Console.Out);
			return 0;
		}

		/// <summary>Loads the first scene and runs the commands until the input ends or the game quits.</summary>
		public static void Run(TextReader input, TextWriter output)
		{
			LoadScene(FirstScene);
			string line;
			while (!Application._quitting && (line = input.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				Execute(line, output);
			}
			output.Flush();
		}

		private static void Execute(string line, TextWriter output)
		{
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string rest = space < 0 ? "" : line.Substring(space + 1);
			switch (command)
			{
				case "click":
					Mouse(rest, 0, true, false);
					Mouse(rest, 0, false, true);
					break;
				case "rclick":
					Mouse(rest, 1, true, false);
					Mouse(rest, 1, false, true);
					break;
				case "down":
					Mouse(rest, 0, true, false);
					break;
				case "move":
					Mouse(rest, 0, false, false);
					break;
				case "up":
					Mouse(rest, 0, false, true);
					break;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
					Input._keysDown.Add(key);
					Frame(new Event { isKey = true, keyCode = key });
					Input._keysUp.Add(key);
					Frame();
					break;
				case "type":
					foreach (char c in rest)
					{
						KeyCode code = KeyFor(c);
						Input._keysDown.Add(code);
						Frame(new Event { isKey = true, keyCode = code, character = c });
					}
					break;
				case "wait":
					int frames = int.Parse(rest);
					for (int i = 0; i < frames && !Application._quitting; i++)
						Frame();
					break;
				case "dump":
					Dump(output);
					break;
				case "quit":
					Application.Quit();
					break;
				default:
					output.WriteLine("unknown command: " + line);
					break;
			}
			output.Flush();
		}

		private static void Mouse(string position, int button, bool down, bool up)
		{
			string[] parts = position.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			Input.mousePosition = new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), 0f);
			Input._buttonDown[button] = down;
			Input._buttonUp[button] = up;
			Frame();
		}

		private static KeyCode KeyFor(char c)
		{
			if (c >= 'a' && c <= 'z')
				return KeyCode.A + (c - 'a');
			if (c >= 'A' && c <= 'Z')
				return KeyCode.A + (c - 'A');
			if (c >= '0' && c <= '9')
				return KeyCode.Alpha0 + (c - '0');
			return c == ' ' ? KeyCode.Space : KeyCode.None;
		}

		/// <summary>
		/// One frame: the typed key goes to OnGUI, each behaviour that has not started starts, every
		/// live behaviour updates, then what was destroyed goes and a level that was asked for loads.
		/// </summary>
		private static void Frame(Event guiEvent = null)
		{
			if (Application._quitting)
				return;
			Behaviour[] live = EngineLoop._behaviours.ToArray();
			if (guiEvent != null)
			{
				Event.current = guiEvent;
				foreach (Behaviour b in live)
				{
					if (b.IsLive)
						EngineLoop.Send(b, "OnGUI");
				}
				Event.current = null;
			}
			foreach (Behaviour b in live)
			{
				if (b.IsLive && !b._started)
				{
					b._started = true;
					EngineLoop.Send(b, "Start");
				}
			}
			foreach (Behaviour b in live)
			{
				if (b.IsLive && b._started)
					EngineLoop.Send(b, "Update");
			}
			EngineLoop.EndOfFrame();
			Time.Advance();
			Input.Clear();
			if (Application._levelToLoad != null)
			{
				string level = Application._levelToLoad;
				Application._levelToLoad = null;
				LoadScene(level);
			}
		}

		private static void LoadScene(string name)
		{
			SceneSetup setup;
			if (!Scenes.TryGetValue(name, out setup))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it is not in the scene table");
				return;
			}
			EngineLoop.ClearScene();
			Application.loadedLevelName = name;
			Build(name, setup, null);
		}

		private static void Build(string scene, SceneSetup setup, GameObject parent)
		{
			string last = setup.Components[setup.Components.Length - 1];
			GameObject root = new GameObject(last.Substring(last.LastIndexOf('.') + 1));
			if (parent != null)
				root.transform.parent = parent.transform;
			foreach (string componentName in setup.Components)
			{
				Type type = Assembly.GetExecutingAssembly().GetType(componentName);
				if (type == null)
				{
					Debug.LogError("The scene " + scene + " needs the class " + componentName);
					continue;
				}
				Component c = (Component)Activator.CreateInstance(type, true);
				// Inspector values are in place before Awake, as Unity deserialises them.
				foreach (KeyValuePair<string, object> field in setup.Fields)
				{
					FieldInfo f = type.GetField(field.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f != null)
						f.SetValue(c, field.Value);
				}
				c.Attach(root);
				root._components.Add(c);
				EngineLoop.Added(c);
			}
			foreach (SceneSetup child in setup.Children)
				Build(scene, child, root);
		}

		/// <summary>Prints the loaded scene's name and each active object with its place and any text.</summary>
		public static void Dump(TextWriter output)
		{
			output.WriteLine("scene " + Application.loadedLevelName);
			foreach (GameObject go in EngineLoop._objects.ToArray())
			{
				if (go.transform.parent == null)
					DumpTree(go, "", output);
			}
		}

		private static void DumpTree(GameObject go, string parentPath, TextWriter output)
		{
			if (go._destroyed || !go.activeSelf)
				return;
			string path = parentPath + "/" + go.name;
			StringBuilder line = new StringBuilder(path);
			Vector3 p = go.transform.position;
			Vector3 s = go.transform.lossyScale;
			line.Append(" pos=").Append(Format(p.x)).Append(',').Append(Format(p.y)).Append(',').Append(Format(p.z));
			line.Append(" scale=").Append(Format(s.x)).Append(',').Append(Format(s.y));
			foreach (Component c in go._components)
			{
				GUITexture tex = c as GUITexture;
				if (tex != null && tex.enabled)
				{
					Rect r = tex.pixelInset;
					line.Append(" rect=").Append(Format(r.x)).Append(',').Append(Format(r.y)).Append(',').Append(Format(r.width)).Append(',').Append(Format(r.height));
				}
				GUIText text = c as GUIText;
				if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
				{
					line.Append(" at=").Append(Format(text.pixelOffset.x)).Append(',').Append(Format(text.pixelOffset.y));
					line.Append(" text=\"").Append(text.text.Replace("\n", "\\n")).Append('"');
				}
			}
			output.WriteLine(line.ToString());
			foreach (Transform child in go.transform._children.ToArray())
				DumpTree(child.gameObject, path, output);
		}

		private static string Format(float f)
		{
			return Math.Round(f, 1).ToString(CultureInfo.InvariantCulture);
		}
	}
}
