using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static GameRun;

/// <summary>
/// The microgames of the parlour, each opened as Bonnie works the station that asks for it in a level
/// reached through the map and the shop, played, and its result handed back to the zombie.
/// </summary>
public class MicrogameTests
{
	// Screen points (bottom-left origin): the microgame's Done button and arrows; the first and the
	// second zombie on their stretchers; the stations at the left and right middle tables, the casket.
	const string Done = "click 901 53", Left = "click 332 136", Right = "click 692 136";
	const string First = "630 513", Second = "500 513", LeftTable = "440 208", RightTable = "640 208", Casket = "850 338";
	// The level stones of town 1 on the map, levels 1 to 4.
	static readonly string[] Stone = { null, "377 216", "467 204", "557 200", "637 216" };

	[Fact]
	public void TheCasketIsCleanedOfItsDirtAndBugs()
	{
		// Level 4: Granny's voodoo doll first, then her casket as a microgame (difficulty 2).
		using (LiveGame game = Open(4, Second, RightTable, "wait 1100"))
		{
			game.Do(VoodooSpirits);
			game.Do("wait 200");
			Serve(game, "690 178", Casket);
			string[] casket = game.Dump();
			Assert.True(Shows(casket, "/MINIGAME/casket "));
			Assert.True(Shows(casket, "/MINIGAME/dirt0"));
			Assert.Equal("Clean the casket!", Text(casket, "/MINIGAME/textMINIGAME0 "));
			// Every spot of either layout is clicked twice: a stubborn one (a bug) takes two.
			foreach (string spot in new[] { "372 546", "492 466", "612 386", "392 366", "512 526", "612 286" })
				game.Do("click " + spot, "click " + spot);
			game.Do("wait 5");
			string[] clean = game.Dump();
			Assert.True(Shows(clean, "/MINIGAME/zombie Faces/mood_happy "));
			Assert.True(Shows(clean, "/AnimatedPopup/sprite popup-ultra_loca "));
			// The casket was her last task: she pays two fees, the casket's cash and a tip into the level's cash.
			game.Do("wait 200");
			string[] paid = game.Dump();
			Assert.Equal(Bill(paid, 1).Trim(), Text(paid, "/UI/textcurrentmoney "));
			Assert.True(int.Parse(Bill(paid, 1).Trim().Substring(1)) >= 40);
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void TheBonesAreClickedBackIntoPlace()
	{
		// Level 1: the second zombie's bone table is a microgame (difficulty 1, two bones out of place).
		using (LiveGame game = Open(1, Second, LeftTable, "wait 1100"))
		{
			string[] bones = game.Dump();
			Assert.Equal("Fix the bones!", Text(bones, "/MINIGAME/textMINIGAME0 "));
			// Each bone shows one of its three forms; the first is the right one, a click shows the next.
			foreach (Match bone in bones.Select(l => Regex.Match(l, @"^/MINIGAME/\w+ \w+/[a-z]+(\d)[a-z]* pos=([\d.]+),([\d.]+),")).Where(m => m.Success))
				for (int i = 0; i < (4 - int.Parse(bone.Groups[1].Value)) % 3; i++)
					game.Do("click " + bone.Groups[2].Value + " " + bone.Groups[3].Value, "wait 2");
			string[] fixedBones = game.Dump();
			Assert.True(Shows(fixedBones, "/MINIGAME/zombie Faces/mood_happy "));
			Assert.True(Shows(fixedBones, "/MINIGAME/correct_frame "));
			game.Do(Done, "wait 200");
			Assert.Equal(" $30", Bill(game.Dump(), 1));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void TheSuitIsChosenWithTheArrowsAndTheLevelIsPaid()
	{
		// Level 2: Gramps first; the side quest's window is closed before he comes.
		using (LiveGame game = Open(2, First, LeftTable, "wait 520", "click 444 246", "wait 500"))
		{
			string[] wardrobe = game.Dump();
			Assert.Equal("Pick the right suit!", Text(wardrobe, "/MINIGAME/textMINIGAME0 "));
			Assert.True(Shows(wardrobe, "/MINIGAME/default "));
			string[] suit = null;
			for (int press = 0; press < 4 && (suit == null || !Shows(suit, "/MINIGAME/mood_happy ")); press++)
			{
				game.Do(Right, "wait 2");
				suit = game.Dump();
			}
			Assert.True(Shows(suit, "/MINIGAME/mood_happy "));
			Assert.True(Shows(suit, "/MINIGAME/dress"));
			game.Do(Done, "wait 200");
			Assert.Equal(" $30", Bill(game.Dump(), 0));
			// Into the casket: he pays his bill, the casket's fee and a tip into the level's cash.
			Serve(game, "490 178", Casket);
			game.Do("wait 300");
			string[] paid = game.Dump();
			Assert.Equal(Bill(paid, 0).Trim(), Text(paid, "/UI/textcurrentmoney "));
			Assert.True(int.Parse(Bill(paid, 0).Trim().Substring(1)) >= 40);
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void TheFoodIsChosenWithTheArrows()
	{
		// Level 3: the second zombie, Gramps, is fed (difficulty 1: four dishes, one he likes).
		using (LiveGame game = Open(3, Second, RightTable, "wait 1100"))
		{
			string[] dish = game.Dump();
			Assert.Equal("Serve the right dish!", Text(dish, "/MINIGAME/textMINIGAME0 "));
			Assert.True(Shows(dish, "/MINIGAME/zombie_gramps "));
			for (int press = 0; press < 3 && !Shows(dish, "/MINIGAME/mood_happy "); press++)
			{
				game.Do(Left, "wait 2");
				dish = game.Dump();
			}
			Assert.True(Shows(dish, "/MINIGAME/mood_happy "));
			game.Do(Done, "wait 5");
			Assert.True(Shows(game.Dump(), "/AnimatedPopup/sprite popup-ultra_loca "));
			// Feeding earns no cash of its own: the bill holds the station's fee.
			game.Do("wait 200");
			string[] fed = game.Dump();
			Assert.False(Shows(fed, "/MINIGAME"));
			Assert.Equal(" $10", Bill(fed, 1));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void TheVialIsFilledToItsMark()
	{
		// Level 2: Granny, the second zombie, at the formalin (difficulty 1: one vial).
		using (LiveGame game = Open(2, Second, RightTable, "wait 520", "click 444 246", "wait 1000"))
		{
			string[] vial = game.Dump();
			Assert.Equal("Fill each vial to its mark!", Text(vial, "/MINIGAME/textMINIGAME0 "));
			Assert.Equal("Fill", Text(vial, "/MINIGAME/fillbutton1/textfillbutton10 "));
			// Held for nine frames the liquid stands within the mark wherever the mark was put.
			game.Do("down 480 81", "wait 8", "up 480 81", "wait 2");
			string[] full = game.Dump();
			Assert.True(Shows(full, "/MINIGAME/vialcorrect1 "));
			Assert.True(Shows(full, "/MINIGAME/zombie Faces/mood_happy "));
			game.Do(Done, "wait 200");
			Assert.Equal(" $30", Bill(game.Dump(), 1));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void TheMakeUpFliesToItsMarks()
	{
		// Level 3: Granny first; her two make-up items lie on the two guides in either order.
		using (LiveGame game = Open(3, First, LeftTable, "wait 650"))
		{
			string[] face = game.Dump();
			Assert.Equal("Put on the make-up!", Text(face, "/MINIGAME/textMINIGAME0 "));
			Assert.True(Shows(face, "/MINIGAME/powdermark "));
			game.Do("click 182 176", "wait 30", "click 842 176");
			string[] madeUp = WaitFor(game, "/AnimatedPopup/sprite popup-ultra_loca ", 120);
			Assert.True(Shows(madeUp, "/MINIGAME/powderdone "));
			Assert.True(Shows(madeUp, "/MINIGAME/cottonballdone "));
			Assert.True(Shows(madeUp, "/MINIGAME/mood_happy "));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void TheMarkingsOnThePhotoAreSnapped()
	{
		// Level 4: Gramps first (difficulty 2: three of his five markings are asked for).
		using (LiveGame game = Open(4, First, LeftTable, "wait 650"))
		{
			string[] photo = game.Dump();
			Assert.Equal("Snap the markings!", Text(photo, "/MINIGAME/textMINIGAME0 "));
			game.Do("click 440 498", "click 580 498", "click 720 498", "click 500 328", "click 660 328", "wait 3");
			string[] snapped = game.Dump();
			Assert.True(Shows(snapped, "/MINIGAME/zombie Faces/mood_happy "));
			Assert.True(Shows(snapped, "/MINIGAME/correct_frame "));
			Assert.True(Shows(snapped, "/AnimatedPopup/sprite popup-ultra_loca "));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void TheSpiritsAreFoundOnTheDollAndReleased()
	{
		// Level 4: Granny at the voodoo doll (difficulty 2: four spirits of one of four layouts).
		using (LiveGame game = Open(4, Second, RightTable, "wait 1100"))
		{
			game.Do("move 400 548", "wait 2");
			string[] doll = game.Dump();
			Assert.Equal("Find the spirits!", Text(doll, "/MINIGAME/textMINIGAME0 "));
			Assert.True(Shows(doll, "/MINIGAME/zombie_granny "));
			game.Do(VoodooSpirits);
			game.Do("wait 3");
			string[] released = game.Dump();
			Assert.Equal(4, released.Count(l => l.StartsWith("/MINIGAME/mg_voodoometer_") && !l.Contains("_glow")));
			Assert.True(Shows(released, "/MINIGAME/mood_happy "));
			game.Do("wait 30");
			Assert.True(Shows(game.Dump(), "/AnimatedPopup/sprite popup-ultra_loca "));
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	[Fact]
	public void AMicrogameLeftAloneEndsSadWhenItsTimeRunsOut()
	{
		// Level 2's wardrobe (difficulty 1: 15 seconds); nothing is chosen.
		using (LiveGame game = Open(2, First, LeftTable, "wait 520", "click 444 246", "wait 500"))
		{
			Assert.Equal(5, Stars(game.Dump(), 0));
			game.Do("wait 600");
			string[] running = game.Dump();
			Assert.True(Shows(running, "/MINIGAME/default "));
			Assert.False(Shows(running, "/AnimatedPopup/sprite popup-omz "));
			// Time is up with the face still sad: the sad end popup plays.
			WaitFor(game, "/AnimatedPopup/sprite popup-omz ", 600);
			// The zombie earns only the station's fee and loses patience.
			game.Do("wait 200");
			string[] after = game.Dump();
			Assert.False(Shows(after, "/MINIGAME"));
			Assert.Equal(" $10", Bill(after, 0));
			Assert.True(Stars(after, 0) < 5);
			Assert.DoesNotContain("Exception", game.Log);
		}
	}

	/// <summary>A click on each point where a spirit of any layout may hide.</summary>
	static readonly string[] VoodooSpirits = { "click 400 548", "click 560 548", "click 720 548", "click 480 388", "click 640 388",
		"click 400 228", "click 560 228", "click 720 228" };

	/// <summary>
	/// A profile whose next level in town 1 is the given one, played from the main menu through the map
	/// and the shop; after the given commands a zombie is served from a point to a station, whose
	/// microgame then opens.
	/// </summary>
	static LiveGame Open(int level, string zombie, string station, params string[] wait)
	{
		string[] states = { "0|0|0|0", "0|0|0|0", "1|0|0|0", "1|1|0|0", "1|1|1|0" };
		GameRun run = new GameRun().SeedProfile("bob", GameRun.LevelData(states[level]).Concat(new[] { "newprofile=0",
			"cutscenes=TutorialCinematics", "zombiesplayed=zombie1|zombie2", "tutorial=funeraria_level_0|when_zombie_did_wake|end_first_level|messy" }).ToArray());
		LiveGame game = new LiveGame(run);
		game.Do(GameRun.ToMainMenu);
		game.Do("click 512 498", "wait 120", "click 190 308", "wait 120", "click " + Stone[level], "wait 250", "click 924 44");
		game.Do(wait);
		Serve(game, zombie, station);
		return game;
	}

	/// <summary>Drags a zombie onto a station and clicks the station: Bonnie walks there and works it.</summary>
	static void Serve(LiveGame game, string zombie, string station)
	{
		game.Do("down " + zombie, "wait 2", "move 600 300", "wait 2", "move " + station, "wait 2", "up " + station, "wait 5", "click " + station, "wait 200");
	}

	/// <summary>The screen once it shows a line, looked at every ten frames for at most the given frames.</summary>
	static string[] WaitFor(LiveGame game, string start, int frames)
	{
		string[] dump = game.Dump();
		for (int waited = 0; waited < frames && !Shows(dump, start); waited += 10)
		{
			game.Do("wait 10");
			dump = game.Dump();
		}
		Assert.True(Shows(dump, start), start);
		return dump;
	}

	/// <summary>The bill shown over a zombie: what its served stations have earned.</summary>
	static string Bill(string[] dump, int zombie)
	{
		return Text(dump, "/zombies/Group Customer customer" + zombie + "/textGroup Customer customer" + zombie + "0 ");
	}
}
