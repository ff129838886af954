using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Runs the game's start, the Player, as a user runs it: its commands on standard input, one a line.
/// Each run gets its own folder, used as the user's data directory (where the saves go) and as the
/// working directory.
/// </summary>
public sealed class GameRun
{
	public string Home { get; } = Directory.CreateTempSubdirectory("game-test-").FullName;

	/// <summary>What the Player printed: the dumps and the printed addresses.</summary>
	public string Output { get; private set; } = "";

	/// <summary>What the game logged.</summary>
	public string Log { get; private set; } = "";

	/// <summary>From the start to the main menu: a click skips each splash, the intro's next button ends it.</summary>
	public static readonly string[] ToMainMenu = { "wait 40", "click 500 400", "wait 40", "click 500 400", "wait 100", "click 980 110", "wait 120" };

	/// <summary>The folder of the save files.</summary>
	public string Saves { get { return Path.Combine(Home, "ParlourSaves"); } }

	/// <summary>Seeds a saved profile, made active, with the given "key=value" lines of its own.</summary>
	public GameRun SeedProfile(string name, params string[] lines)
	{
		Directory.CreateDirectory(Saves);
		File.WriteAllText(Path.Combine(Saves, "playerdata.txt"), "All_Players=" + name + "\nActive_User=" + name + "\n");
		File.WriteAllText(Path.Combine(Saves, "player_" + name + ".txt"), string.Join("\n", lines) + "\n");
		return this;
	}

	/// <summary>
	/// A saved profile's progress lines, "leveldata|town=state|state...", for every town of the map:
	/// the given states for the first towns, the rest unplayed (a profile always holds them all).
	/// </summary>
	public static string[] LevelData(params string[] states)
	{
		string[] towns = { "funeraria_level_", "hollywood_", "old_west_", "arizona_desert_", "mexican_saloon_", "chinatown_", "factory_", "uptown_america_" };
		return towns.Select((town, i) => "leveldata|" + town + "=" + (i < states.Length ? states[i] : "0|0")).ToArray();
	}

	/// <summary>The keys and values of a save file, as the game wrote them.</summary>
	public Dictionary<string, string> Saved(string file)
	{
		return File.ReadAllLines(Path.Combine(Saves, file)).Where(l => l.Contains('='))
			.ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
	}

	public GameRun RunFromMainMenu(params string[] commands)
	{
		return Run(ToMainMenu.Concat(commands).ToArray());
	}

	public GameRun Run(params string[] commands)
	{
		string exe = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Game.exe" : "Game");
		ProcessStartInfo start = new ProcessStartInfo(exe)
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = Home,
		};
		start.Environment["XDG_DATA_HOME"] = Home;
		using (Process game = Process.Start(start))
		{
			var log = game.StandardError.ReadToEndAsync();
			var output = game.StandardOutput.ReadToEndAsync();
			game.StandardInput.Write(string.Join("\n", commands) + "\n");
			game.StandardInput.Close();
			if (!game.WaitForExit(300000))
			{
				game.Kill();
				throw new TimeoutException("the game did not end");
			}
			Output = output.Result;
			Log = log.Result;
		}
		return this;
	}

	/// <summary>The last dump's lines; its first line names the scene.</summary>
	public string[] LastDump()
	{
		string[] lines = Output.Split('\n');
		int start = Array.FindLastIndex(lines, l => l.StartsWith("scene "));
		return start < 0 ? new string[0] : lines.Skip(start).TakeWhile((l, i) => i == 0 || !l.StartsWith("scene ")).ToArray();
	}

	/// <summary>The lines of the run's n-th dump, counted from 0; its first line names the scene.</summary>
	public string[] Dump(int n)
	{
		return ("scene " + ("\n" + Output).Split("\nscene ")[n + 1]).Split('\n');
	}

	public string Scene()
	{
		string[] dump = LastDump();
		return dump.Length == 0 ? null : dump[0].Substring("scene ".Length);
	}

	/// <summary>Whether a dump shows an object whose line starts so.</summary>
	public static bool Shows(string[] dump, string start)
	{
		return dump.Any(line => line.StartsWith(start));
	}

	/// <summary>The text of the first object whose line starts so.</summary>
	public static string Text(string[] dump, string start)
	{
		string line = dump.First(l => l.StartsWith(start) && l.Contains(" text=\""));
		return line.Substring(line.IndexOf(" text=\"") + 7).TrimEnd('"');
	}

	/// <summary>A zombie's patience: the stars of its halo.</summary>
	public static int Stars(string[] dump, int zombie)
	{
		return dump.Count(line => line.StartsWith("/zombies/Group Customer customer" + zombie + "/Halo Stars/halo"));
	}
}

/// <summary>
/// The game played while it runs, as a user plays it: the test reads a dump before its next move,
/// as the microgames deal their bones, suits and dishes at random.
/// </summary>
sealed class LiveGame : IDisposable
{
	private readonly Process _game;
	private readonly StringBuilder _log = new StringBuilder();

	public LiveGame(GameRun run)
	{
		ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Game.exe" : "Game"))
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = run.Home,
		};
		start.Environment["XDG_DATA_HOME"] = run.Home;
		_game = Process.Start(start);
		_game.ErrorDataReceived += (sender, e) => { lock (_log) _log.AppendLine(e.Data); };
		_game.BeginErrorReadLine();
	}

	/// <summary>What the game logged so far.</summary>
	public string Log { get { lock (_log) return _log.ToString(); } }

	public void Do(params string[] commands)
	{
		foreach (string command in commands)
			_game.StandardInput.WriteLine(command);
		_game.StandardInput.Flush();
	}

	/// <summary>The screen now: a dump, read up to the Player's answer to a command it does not know.</summary>
	public string[] Dump()
	{
		Do("dump", "end-of-dump");
		List<string> lines = new List<string>();
		string line;
		while ((line = ReadLine()) != null && line != "unknown command: end-of-dump")
			lines.Add(line);
		return lines.SkipWhile(l => !l.StartsWith("scene ")).ToArray();
	}

	/// <summary>The game's next printed line; a game that prints nothing for a minute has hung.</summary>
	string ReadLine()
	{
		var line = _game.StandardOutput.ReadLineAsync();
		if (!line.Wait(60000))
			throw new TimeoutException("the game hung");
		return line.Result;
	}

	public void Dispose()
	{
		_game.StandardInput.Close();
		if (!_game.WaitForExit(60000))
			_game.Kill();
		_game.Dispose();
	}
}
