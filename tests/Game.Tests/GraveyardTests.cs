using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The graveyard games, played as a user plays them. Their zombies move at random, so each test reads the
/// screen (a dump) before it clicks, in one running game (Live).
/// </summary>
public class GraveyardTests
{
	[Fact]
	public void StoneDefenceHitsARisingZombieAndAPickUpGivesPowerShots()
	{
		// The first town's first level, replayed (town 1 at 190,308, its first stone, the replay window's play).
		using (Live game = Live.AfterLevel("1|0|0|0", "0|0", "scoredata|funeraria_level_=45|0|0|0", "click 190 308", "wait 120", "click 377 216", "wait 60",
			"click 564 336"))
		{
			// The three zombies rise from their graves together; the stone flies up from Johnny to the middle one.
			List<string> dump = game.WaitFor(d => Zombies(d).Count == 3);
			Vec middle = Zombies(dump).Values.OrderBy(p => p.X).ElementAt(1);
			game.Send("click " + (int)middle.X + " " + (int)(middle.Y - 40), "wait 60");
			dump = game.Dump();
			Assert.Equal("$10", Score(dump));
			// Level 1 drops a pick-up for every hit; clicking it gives five power shots, one used per throw.
			Vec pickUp = Pos(dump.Single(l => Regex.IsMatch(l, @"^/(dual|triple|scatter)_powerup pos=")));
			game.Send("click " + (int)pickUp.X + " " + (int)pickUp.Y, "wait 10");
			Assert.Contains(game.Dump(), l => l.EndsWith("text=\"x 5\""));
			// A click on Johnny's launch point itself gives no direction: nothing is thrown, the game goes on.
			game.Send("click 512 228", "wait 10");
			Assert.Contains(game.Dump(), l => l.EndsWith("text=\"x 5\""));
			game.Send("click 512 600", "wait 10");
			Assert.Contains(game.Dump(), l => l.EndsWith("text=\"x 4\""));
			string score = game.Continue();
			Assert.Equal("LevelSelect", game.Scene());
			Assert.Equal(score, Best(game, "STONEDEFA", 0));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void WhackAWalkingZombieThenDragItIntoAGrave()
	{
		// The first town's last level, replayed through the shop (its start button at 924,44).
		using (Live game = Live.AfterLevel("1|1|1|1", "0|0", "scoredata|funeraria_level_=45|90|60|90", "click 190 308", "wait 120", "click 637 216",
			"wait 60", "click 564 336", "wait 250", "click 924 44"))
		{
			// A zombie shows once it rises in its grave; when it has run out of patience it walks off to the exit.
			Dictionary<string, Vec> risen = new Dictionary<string, Vec>();
			List<string> dump = game.WaitFor(d =>
			{
				foreach (KeyValuePair<string, Vec> z in Zombies(d))
				{
					if (!risen.ContainsKey(z.Key))
						risen[z.Key] = z.Value;
				}
				return Zombies(d).Any(z => !z.Value.Equals(risen[z.Key]));
			});
			string walker = Zombies(dump).First(z => !z.Value.Equals(risen[z.Key])).Key;
			Vec grave = GraveOf(risen[walker]);
			// Each click on it sends Johnny to whack it; it takes two or three whacks. The zombies may stand in
			// each other's way, so the click goes to a part of it that no other zombie covers.
			for (int i = 0; i < 30 && Score(dump) == "$0"; i++)
			{
				Vec? z = FreePoint(dump, walker);
				game.Send(z == null ? "wait 1" : "click " + (int)z.Value.X + " " + (int)z.Value.Y);
				dump = game.WaitFor(d => Score(d) != "$0", 10, 6);
			}
			Assert.Equal("$10", Score(dump));
			// Whacked, it stands still for a moment: drag it into its grave.
			Vec? held = FreePoint(dump, walker);
			for (int i = 0; i < 20 && held == null; i++)
				held = FreePoint(game.WaitFor(d => true, 2), walker);
			game.Send("down " + (int)held.Value.X + " " + (int)held.Value.Y, "wait 2", "move " + grave.X + " " + grave.Y, "wait 2",
				"up " + grave.X + " " + grave.Y, "wait 10");
			// It lies in the grave: hidden, or (when its patience is low) shown in it.
			Vec buried;
			if (Zombies(game.Dump()).TryGetValue(walker, out buried))
				Assert.True(Math.Abs(buried.X - grave.X) <= 60 && Math.Abs(buried.Y - grave.Y) <= 60);
			// The closing game of the first town leads to its cutscene.
			string score = game.Continue();
			Assert.Equal("TransitionTown2", game.Scene());
			Assert.Equal(score, Best(game, "WHACKA", 0));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void WhackTheRisingZombiesInTheOrderOfTheHeads()
	{
		// The second town's (400,508) second level.
		using (Live game = Live.AfterLevel("1|1|1|1", "1|1", "scoredata|hollywood_=70|100", "click 400 508", "wait 120", "click 557 200",
			"wait 60", "click 564 336", "wait 250", "click 924 44"))
		{
			// The heads at the top, left to right, are the order; customer n of grave_2 is Gramps, Granny, Dandy, Diva.
			List<string> dump = game.Dump();
			string[] types = { "gramps", "granny", "dandy", "diva" };
			List<string> pattern = dump.Where(l => l.Contains("/sprite heads_")).OrderBy(l => Rect(l).X)
				.Select(l => Regex.Match(l, @"heads_(\w+)").Groups[1].Value).ToList();
			Assert.Equal(3, pattern.Count);
			foreach (string head in pattern)
			{
				string zombie = "customer" + Array.IndexOf(types, head) + "/";
				dump = game.WaitFor(d => Zombies(d).Keys.Any(k => k.Contains(zombie)));
				Vec z = Zombies(dump).First(k => k.Key.Contains(zombie)).Value;
				game.Send("click " + (int)z.X + " " + (int)z.Y, "wait 2");
			}
			dump = game.Dump();
			Assert.Equal("$100", Score(dump));
			Assert.Equal(3, dump.Count(l => l.Contains("/sprite check_")));
			string score = game.Continue();
			Assert.Equal("TransitionTown3", game.Scene());
			Assert.Equal(score, Best(game, "WHACKB", 1));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void ArrangeTheZombiesByMovingEachToAFreeNextDoorGrave()
	{
		// The second town's first level.
		using (Live game = Live.AfterLevel("1|1|1|1", "1|0", "scoredata|hollywood_=70|0", "click 400 508", "wait 120", "click 467 204",
			"wait 60", "click 564 336", "wait 250", "click 924 44"))
		{
			// Five graves, ids 0 1 2 over 3 4; zombie n (Gramps, Granny, Dandy) belongs in grave n.
			int[] graves = new int[5];
			List<string> dump = game.Dump();
			for (int i = 0; i < 5; i++)
				graves[i] = -1;
			foreach (KeyValuePair<string, Vec> z in Zombies(dump))
				graves[ArrangeGrave(z.Value)] = int.Parse(Regex.Match(z.Key, @"customer(\d)").Groups[1].Value);
			// A free grave that is not next door does not take a zombie: it goes back to its own.
			int from = Enumerable.Range(0, 5).First(i => graves[i] != -1 && Enumerable.Range(0, 5).Any(j => graves[j] == -1 && j != i && !NextDoor(i).Contains(j)));
			Drag(game, from, Enumerable.Range(0, 5).First(j => graves[j] == -1 && j != from && !NextDoor(from).Contains(j)));
			Assert.Equal(from, ArrangeGrave(Zombies(game.Dump()).First(z => z.Key.Contains("customer" + graves[from] + "/")).Value));
			foreach (int[] move in Solve(graves))
				Drag(game, move[0], move[1]);
			string score = game.Continue();
			Assert.True(int.Parse(score) > 500);
			Assert.Equal("LevelSelect", game.Scene());
			Assert.Equal(score, Best(game, "ARRANGEB", 1));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	// ---- what the screen shows ----

	struct Vec
	{
		public float X, Y;
		public Vec(float x, float y) { X = x; Y = y; }
	}

	static Vec Pos(string line)
	{
		Match m = Regex.Match(line, @" pos=([-\d.]+),([-\d.]+)");
		return new Vec(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
	}

	static Vec Rect(string line)
	{
		Match m = Regex.Match(line, @" rect=([-\d.]+),([-\d.]+)");
		return new Vec(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
	}

	/// <summary>The zombies shown, by path, at the centre of their picture.</summary>
	static Dictionary<string, Vec> Zombies(List<string> dump)
	{
		return dump.Where(l => Regex.IsMatch(l, @"^/zombies/Group Customer customer\d/zombie\d/zombie\d pos="))
			.ToDictionary(l => l.Substring(0, l.IndexOf(" pos=")), Pos);
	}

	/// <summary>The best score saved for the game in the town (the profile keeps one per town).</summary>
	static string Best(Live game, string name, int town)
	{
		return game.Run.Saved("player_Digger.txt")["graveyard|" + name].Split('|')[town];
	}

	static string Score(List<string> dump)
	{
		return Regex.Match(dump.First(l => l.StartsWith("/UI/textUI0 ")), "text=\"([^\"]*)\"").Groups[1].Value;
	}

	/// <summary>
	/// A point of the zombie's picture (100x150 about its centre) that no other zombie's covers, nor a dropped
	/// power-up (64x64 about its centre, bouncing 80 up and down), which a press would pick up instead.
	/// </summary>
	static Vec? FreePoint(List<string> dump, string zombie)
	{
		Dictionary<string, Vec> zombies = Zombies(dump);
		List<Vec> powerUps = dump.Where(l => l.StartsWith("/powerups/")).Select(Pos).ToList();
		Vec c = zombies[zombie];
		IEnumerable<Vec> points = Enumerable.Range(-4, 9).SelectMany(dx => Enumerable.Range(-6, 13).Select(dy => new Vec(c.X + 10 * dx, c.Y + 10 * dy)));
		foreach (Vec p in points.OrderBy(p => Math.Abs(p.X - c.X) + Math.Abs(p.Y - c.Y)))
		{
			if (!zombies.Any(z => z.Key != zombie && Math.Abs(p.X - z.Value.X) <= 50 && Math.Abs(p.Y - z.Value.Y) <= 75)
				&& !powerUps.Any(u => Math.Abs(p.X - u.X) <= 45 && Math.Abs(p.Y - u.Y) <= 115))
				return p;
		}
		return null;
	}

	/// <summary>The click point of the yard grave (64x64 at 280+200i,260) whose zombie stood at p.</summary>
	static Vec GraveOf(Vec p)
	{
		int i = (int)Math.Round((p.X - 330) / 200);
		return new Vec(312 + 200 * i, 768 - 292);
	}

	// The arrangement B graves: 64x64 at (320|520|720, 250) and (320|520, 420); a zombie on one stands at left+80, 768-top.
	static readonly int[][] ArrangeGraves = { new[] { 320, 250 }, new[] { 520, 250 }, new[] { 720, 250 }, new[] { 320, 420 }, new[] { 520, 420 } };

	static int ArrangeGrave(Vec p)
	{
		return Array.FindIndex(ArrangeGraves, g => Math.Abs(p.X - (g[0] + 80)) < 2 && Math.Abs(p.Y - (768 - g[1])) < 2);
	}

	static void Drag(Live game, int from, int to)
	{
		int[] a = ArrangeGraves[from], b = ArrangeGraves[to];
		game.Send("down " + (a[0] + 32) + " " + (768 - a[1] - 32), "wait 2", "move " + (b[0] + 32) + " " + (768 - b[1] - 32), "wait 2",
			"up " + (b[0] + 32) + " " + (768 - b[1] - 32), "wait 10");
	}

	/// <summary>The next-door graves as the game counts them: three to a row.</summary>
	static List<int> NextDoor(int i)
	{
		List<int> n = new List<int>();
		if (i - 3 >= 0) n.Add(i - 3);
		if (i + 3 < 5) n.Add(i + 3);
		if (i + 1 < 5 && (i + 1) % 3 != 0) n.Add(i + 1);
		if (i - 1 >= 0 && (i - 1) % 3 != 2) n.Add(i - 1);
		return n;
	}

	/// <summary>The fewest next-door moves (from, to) that bring zombie n to grave n.</summary>
	static List<int[]> Solve(int[] start)
	{
		string goal = "012--";
		string first = string.Concat(start.Select(n => n < 0 ? "-" : n.ToString()));
		Dictionary<string, Tuple<string, int, int>> back = new Dictionary<string, Tuple<string, int, int>> { { first, null } };
		Queue<string> queue = new Queue<string>(new[] { first });
		while (!back.ContainsKey(goal))
		{
			string s = queue.Dequeue();
			for (int b = 0; b < 5; b++)
			{
				if (s[b] != '-')
					continue;
				foreach (int a in NextDoor(b).Where(a => s[a] != '-'))
				{
					char[] t = s.ToCharArray();
					t[b] = s[a];
					t[a] = '-';
					string next = new string(t);
					if (!back.ContainsKey(next))
					{
						back[next] = Tuple.Create(s, a, b);
						queue.Enqueue(next);
					}
				}
			}
		}
		List<int[]> moves = new List<int[]>();
		for (string s = goal; back[s] != null; s = back[s].Item1)
			moves.Insert(0, new[] { back[s].Item2, back[s].Item3 });
		return moves;
	}

	/// <summary>
	/// The built game run as GameRun runs it, but kept open: commands go in one at a time and each dump is read
	/// back before the next command is chosen.
	/// </summary>
	sealed class Live : IDisposable
	{
		public readonly GameRun Run = new GameRun();
		readonly LiveGame _game;

		/// <summary>What the game has logged so far.</summary>
		public string Log
		{
			get { return _game.Log; }
		}

		Live(string[] profile)
		{
			Run.SeedProfile("Digger", new[] { "newprofile=0" }.Concat(profile).ToArray());
			_game = new LiveGame(Run);
		}

		public static Live AfterLevel(string town1Levels, string town2Levels, string scores, params string[] toLevel)
		{
			Live live = new Live(GameRun.LevelData(town1Levels, town2Levels).Concat(new[] { scores, "levelselectintro=1|0",
				"cutscenes=TutorialCinematics|T2introCinematics", "tutorial=funeraria_level_0|when_zombie_did_wake|end_first_level|messy|AssistantEntry",
				"zombiesplayed=zombie1|zombie2", "perfect_notified=1" }).ToArray());
			live.Send(GameRun.ToMainMenu);
			live.Send("click 512 498", "wait 120");
			live.Send(toLevel);
			// A side quest's window waits for its continue (444,246). A level that was finished before ends
			// with the replay recap; its continue is at 444,256.
			live.WaitFor(d =>
			{
				if (d.Any(l => l.StartsWith("/ZombieInfoWindow/button-CONTINUE/sprite ")))
					live.Send("click 444 246");
				return d.Any(l => l.Contains("/sprite longbutton_recapbutton1-default "));
			}, 120);
			live.Send("wait 60", "click 444 256");
			live.WaitFor(d => d[0] == "scene Minigame" && d.Any(l => l.StartsWith("/johnny/")), 30);
			live.Send("wait 300");
			return live;
		}

		public void Send(params string[] commands)
		{
			_game.Do(commands);
		}

		public List<string> Dump()
		{
			return _game.Dump().ToList();
		}

		public string Scene()
		{
			return Dump()[0].Substring("scene ".Length);
		}

		/// <summary>
		/// Dumps every few frames until the condition holds (at most two minutes of play), or until the given
		/// number of dumps, when the last one is returned.
		/// </summary>
		public List<string> WaitFor(Func<List<string>, bool> done, int frames = 5, int dumps = 0)
		{
			for (int i = 0; i < (dumps > 0 ? dumps : 7200 / frames); i++)
			{
				Send("wait " + frames);
				List<string> dump = Dump();
				if (done(dump) || i == dumps - 1)
					return dump;
			}
			throw new TimeoutException("the game did not get there");
		}

		/// <summary>Plays on until the recap, reads its total and clicks its continue button.</summary>
		public string Continue()
		{
			WaitFor(d => d.Any(l => l.Contains("longbutton_recap-default")), 30);
			Send("wait 120");
			string total = Regex.Match(Dump().Last(l => l.StartsWith("/UI/UI_LevelRecap/textUI_LevelRecap0 ") && l.Contains("text=\"$")),
				"text=\"\\$([^\"]*)\"").Groups[1].Value;
			Send("click 512 257", "wait 200");
			return total.Replace(",", "");
		}

		public void Dispose()
		{
			_game.Dispose();
		}
	}
}
