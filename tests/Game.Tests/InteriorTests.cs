using System.Linq;
using Xunit;

/// <summary>
/// A level (scene Interior) reached from the main menu: its loading and start, serving zombies,
/// the side quests, the pause window, its end and the tutorial level.
/// </summary>
public class InteriorTests
{
	// Screen points (bottom-left origin) of funeraria_level_1: the first zombie on its stretcher, the
	// bone table and the zombie lying on it, the casket, the HUD's pause button, the zombie info
	// window's continue button.
	const string OnStretcher = "630 513", BoneTable = "440 208", OnBoneTable = "490 178", Casket = "850 338";
	const string Pause = "click 230 43", InfoContinue = "click 444 246";
	// The pause window's buttons, the confirmation's yes, the help window's back.
	const string Resume = "click 444 516", Options = "click 444 446", Help = "click 444 376", MainMenu = "click 444 236",
		Retry = "click 444 166", Yes = "click 212 296", HelpBack = "click 444 196";

	/// <summary>Tutorials and zombie introductions already seen: level 1 of the first town is played.</summary>
	const string Via = "cutscene_queue=Interior";
	static readonly string[] Seen = { "newprofile=0", "cutscenes=TutorialCinematics", "zombiesplayed=zombie1|zombie2", Via,
		"tutorial=funeraria_level_0|when_zombie_did_wake|end_first_level|messy" };

	[Fact]
	public void TheLevelLoadsShowsItsStartAndAZombieArrivesAndLosesPatience()
	{
		// A profile that has not met Gramps yet: his introduction opens when he is knocked out on
		// his stretcher, and his patience (the halo's stars) then runs down, a star each 8 seconds.
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0", "cutscenes=TutorialCinematics", Via,
			"tutorial=funeraria_level_0|when_zombie_did_wake|end_first_level|messy");
		PlayLevel1(game, "wait 180", "dump", "wait 420", "dump", InfoContinue, "wait 60", "dump", "wait 960", "dump");
		string[] start = Dump(game, 0);
		Assert.Equal("scene Interior", start[0]);
		Assert.True(Shows(start, "/AnimatedPopup/sprite popup-levelstart "));
		Assert.Equal("$0", Text(start, "/UI/textcurrentmoney "));
		Assert.Equal("$40", Text(start, "/UI/textgoaltext "));
		Assert.True(Shows(start, "/backgrounds/door/door "));
		string[] arrived = Dump(game, 1);
		Assert.Equal("Gramps", Text(arrived, "/ZombieInfoWindow/textZombieInfoWindow0 "));
		Assert.True(Shows(arrived, "/zombies/Group Customer customer0/zombie1/zombie1 pos=630,513,"));
		Assert.False(Shows(arrived, "/zombies/Group Customer customer1/zombie1/"));
		Assert.Equal(5, Stars(Dump(game, 2), 0));
		Assert.Equal(3, Stars(Dump(game, 3), 0));
		Assert.Equal("zombie1", game.Saved("player_Ann.txt")["zombiesplayed"]);
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void AZombieIsServedStationByStationAndPays()
	{
		// Gus the assistant is hired: he works the casket. A click on the floor walks Bonnie to its
		// nearest waypoint; a station clicked queues her task, and a right-button release cancels it.
		GameRun game = new GameRun().SeedProfile("Ann", Seen.Concat(new[] { "assistantsStates=Gus|1" }).ToArray());
		PlayLevel1(game, new[] { "wait 560", "click 300 150", "wait 60", "dump" }
			.Concat(Drag(OnStretcher, BoneTable)).Concat(new[] { "click " + BoneTable, "wait 20", "dump", "rclick 700 400", "wait 60", "dump",
			"click " + BoneTable, "wait 300", "dump" }).Concat(Drag(OnBoneTable, Casket)).Concat(new[] { "wait 300", "dump" }).ToArray());
		string[] walked = Dump(game, 0);
		Assert.True(Shows(walked, "/bonnie/animationNames[x]/animationNames[x] pos=345,203,"));
		string[] queued = Dump(game, 1);
		Assert.True(Shows(queued, "/zombies/Group Customer customer0/zombie1/zombie1 pos=490,178,"));
		Assert.True(Shows(queued, "/bonnie/queue1 "));
		string[] cancelled = Dump(game, 2);
		Assert.False(Shows(cancelled, "/bonnie/queue1 "));
		Assert.False(Shows(cancelled, "/bonnie/animationNames[x]/animationNames[x] pos=425,303,"));
		string[] worked = Dump(game, 3);
		Assert.True(Shows(worked, "/bonnie/animationNames[x]/animationNames[x] pos=425,303,"));
		Assert.Equal("$0", Text(worked, "/UI/textcurrentmoney "));
		string[] paid = Dump(game, 4);
		Assert.Equal("$30", Text(paid, "/UI/textcurrentmoney "));
		Assert.False(Shows(paid, "/zombies/Group Customer customer0/zombie1/"));
		Assert.True(Shows(paid, "/bonnie/animationNames[x]/animationNames[x] pos=425,303,"));
		Assert.True(Shows(paid, "/Assistant Gus/assistant1/assistant1 "));
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void AZombieReleasedOnAStationItDoesNotWantGoesBackToItsStretcher()
	{
		// The first zombie wants the bone table; the casket does not take it.
		GameRun game = new GameRun().SeedProfile("Ann", Seen);
		PlayLevel1(game, new[] { "wait 560", "down " + OnStretcher, "wait 2", "move 700 400", "wait 2", "move " + Casket, "wait 2", "dump",
			"up " + Casket, "wait 10", "dump" });
		Assert.True(Shows(Dump(game, 0), "/zombies/Group Customer customer0/zombie1/zombie1 pos=930,338,"));
		string[] back = Dump(game, 1);
		Assert.True(Shows(back, "/zombies/Group Customer customer0/zombie1/zombie1 pos=630,488,"));
		Assert.True(Shows(back, "/stations/group_Seat/Seat pos=580,478,"));
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void ThePauseWindowOffersHelpOptionsResumeRetryAndTheMainMenu()
	{
		GameRun game = new GameRun().SeedProfile("Ann", Seen);
		PlayLevel1(game, "wait 400", Pause, "wait 60", "dump", Help, "wait 60", "dump", HelpBack, "wait 60", Options, "wait 60", "dump",
			"click 676 136", "wait 60", "dump", Resume, "wait 120", "dump", Pause, "wait 60", Retry, "wait 60", "dump", Yes, "wait 220", "dump",
			"wait 100", Pause, "wait 60", MainMenu, "wait 60", Yes, "wait 120", "dump");
		string[] paused = Dump(game, 0);
		Assert.True(Shows(paused, "/PauseWindow/sprite window "));
		Assert.Equal("Paused", Text(paused, "/PauseWindow/textPauseWindow0 "));
		Assert.True(Shows(Dump(game, 1), "/TutorialWindow/sprite page "));
		Assert.True(Shows(Dump(game, 2), "/OptionsWindow/sprite window "));
		Assert.True(Shows(Dump(game, 3), "/PauseWindow/sprite window "));
		Assert.False(Shows(Dump(game, 4), "/PauseWindow/"));
		Assert.Equal("Retry\\n", Text(Dump(game, 5), "/ConfirmationWindow/textConfirmationWindow0 "));
		string[] again = Dump(game, 6);
		Assert.Equal("scene Interior", again[0]);
		Assert.True(Shows(again, "/AnimatedPopup/sprite popup-levelstart "));
		Assert.Equal("mainmenu", game.Scene());
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void TheLevelEndsWithItsRecapAndIsSavedAndAFailedLevelIsReplayed()
	{
		// The first zombie is served (it messes up the bone table, which Bonnie then cleans), the
		// second one escapes: a perfect run's notice, the no-mess bonus, the end popup, the recap, and
		// the town's first graveyard game after this level.
		GameRun game = new GameRun().SeedProfile("Ann", Seen.Take(4).Concat(new[] { "tutorial=funeraria_level_0|when_zombie_did_wake|end_first_level" }).ToArray());
		PlayLevel1(game, new[] { "wait 560" }.Concat(Drag(OnStretcher, BoneTable)).Concat(new[] { "click " + BoneTable, "wait 300" })
			.Concat(Drag(OnBoneTable, Casket)).Concat(new[] { "dump", "click " + Casket, "wait 300", "click " + BoneTable, "wait 4200", "dump",
			InfoContinue, "wait 60", "dump", "wait 200", "dump", "wait 200", "dump", "click 512 146", "wait 60", "dump" }).ToArray());
		Assert.True(Shows(Dump(game, 0), "/BoneTable-dirt/BoneTable-dirt "));
		Assert.Equal("Perfect!", Text(Dump(game, 1), "/PerfectNotificationWindow/textPerfectNotificationWindow0 "));
		string[] bonus = Dump(game, 2);
		Assert.Equal("No-mess bonus", Text(bonus, "/No Mess/textNo Mess0 "));
		Assert.Contains(bonus, l => l.StartsWith("/No Mess/textNo Mess0 ") && l.EndsWith("text=\"$50\""));
		Assert.True(Shows(Dump(game, 3), "/AnimatedPopup/sprite popup-level_end "));
		string[] recap = Dump(game, 4);
		Assert.Contains(recap, l => l.StartsWith("/UI/UI_LevelRecap/textUI_LevelRecap0 ") && l.EndsWith("text=\"Zombies prepared: 1 out of 2\""));
		Assert.Contains(recap, l => l.StartsWith("/UI/UI_LevelRecap/textUI_LevelRecap0 ") && l.EndsWith(" at=637,248 text=\"$80\""));
		Assert.Equal("Continue", Text(recap, "/UI/longbutton-longbutton_recap/textlongbutton-longbutton_recap0 "));
		Assert.Equal("Minigame", game.Scene());
		var saved = game.Saved("player_Ann.txt");
		Assert.Equal("3|0|0|0", saved["leveldata|funeraria_level_"]);
		Assert.Equal("80|0|0|0", saved["scoredata|funeraria_level_"]);
		Assert.Equal("1|0|0|0", saved["serveddata|funeraria_level_"]);
		Assert.Equal("1|0|0|0", saved["escapeddata|funeraria_level_"]);
		Assert.Equal("80", saved["money"]);
		Assert.DoesNotContain("at Interior", game.Log);

		// Only the bone table's work is done: the messed table earns no bonus, both escape, and the
		// recap's first button replays the level.
		GameRun failed = new GameRun().SeedProfile("Ann", Seen.Take(4).Concat(new[] { "perfect_notified=1",
			"tutorial=funeraria_level_0|when_zombie_did_wake|end_first_level" }).ToArray());
		PlayLevel1(failed, new[] { "wait 560" }.Concat(Drag(OnStretcher, BoneTable)).Concat(new[] { "click " + BoneTable, "wait 5200", "dump",
			"click 344 146", "wait 300", "dump" }).ToArray());
		string[] lost = Dump(failed, 0);
		Assert.Contains(lost, l => l.EndsWith("text=\"Zombies prepared: 0 out of 2\""));
		Assert.Equal("Retry", Text(lost, "/UI/longbutton-longbutton_recap/textlongbutton-longbutton_recap0 "));
		Assert.Equal("Map", Text(lost, "/UI/longbutton-longbutton_GoToMap/textlongbutton-longbutton_GoToMap0 "));
		Assert.Equal("interior", failed.Scene());
		Assert.False(failed.Saved("player_Ann.txt").ContainsKey("leveldata|funeraria_level_"));
		Assert.DoesNotContain("Exception", failed.Log);
	}

	[Fact]
	public void TheTutorialLevelsBubblesLeadThroughServingTheFirstZombie()
	{
		// A profile that has not played: the first level is the tutorial level.
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0", "cutscenes=TutorialCinematics", Via);
		PlayLevel1(game, new[] { "wait 440", "dump", "wait 160", "dump", "click 512 300", "wait 10", "dump", "down " + OnStretcher, "wait 2",
			"move 600 300", "wait 2", "move 440 215", "wait 2", "dump", "up 440 215", "wait 10", "dump", "click " + BoneTable, "wait 300", "dump",
			"down " + OnBoneTable, "wait 2", "move 700 300", "wait 2", "move 850 340", "wait 2", "up 850 340", "wait 10", "dump",
			"click " + Casket, "wait 360", "dump", "click 512 300", "wait 30", "dump" });
		string[] bubbles = { "Welcome to the parlour!", "on stretchers.", "Press on the zombie", "onto the bone table", "Now click the bone table",
			"into the casket", "Click the casket", "Served!" };
		for (int i = 0; i < bubbles.Length; i++)
			Assert.Contains(bubbles[i], Text(Dump(game, i), "/Tutorials/tutorial window/texttutorial window0 ").Replace("\\n", " "));
		string[] end = Dump(game, 8);
		Assert.Equal("$30", Text(end, "/UI/textcurrentmoney "));
		Assert.False(Shows(end, "/Tutorials/tutorial window/texttutorial window0 "));
		Assert.False(Shows(end, "/zombies/Group Customer customer0/zombie1/"));
		Assert.DoesNotContain("Exception", game.Log);
	}

	/// <summary>From the main menu's play button to the first town's first level.</summary>
	static GameRun PlayLevel1(GameRun game, params string[] commands)
	{
		return game.RunFromMainMenu(new[] { "click 512 498", "wait 60" }.Concat(commands).ToArray());
	}

	/// <summary>A drag: press at a point, move through the middle of the room, release at another.</summary>
	static string[] Drag(string from, string to)
	{
		return new[] { "down " + from, "wait 2", "move 600 300", "wait 2", "move " + to, "wait 2", "up " + to, "wait 5" };
	}

	/// <summary>The lines of the run's n-th dump (from 0); its first line names the scene.</summary>
	static string[] Dump(GameRun game, int n)
	{
		return ("scene " + ("\n" + game.Output).Split("\nscene ")[n + 1]).Split('\n');
	}

	static bool Shows(string[] dump, string start)
	{
		return dump.Any(line => line.StartsWith(start));
	}

	static string Text(string[] dump, string start)
	{
		string line = dump.First(l => l.StartsWith(start) && l.Contains(" text=\""));
		return line.Substring(line.IndexOf(" text=\"") + 7).TrimEnd('"');
	}

	static int Stars(string[] dump, int zombie)
	{
		return dump.Count(line => line.StartsWith("/zombies/Group Customer customer" + zombie + "/Halo Stars/halo"));
	}
}
