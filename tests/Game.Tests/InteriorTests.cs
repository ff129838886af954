using System.Linq;
using Xunit;
using static GameRun;

/// <summary>
/// A level (scene Interior) reached from the main menu: its loading and start, serving zombies,
/// the side quests, the pause window, its end and the tutorial level.
/// </summary>
public class InteriorTests
{
	// Screen points (bottom-left origin) of funeraria_level_1: the first zombie on its stretcher, the
	// bone table and the zombie lying on it, the casket, the HUD's pause button, the zombie info
	// window's continue button, the options window's cancel.
	const string OnStretcher = "630 513", BoneTable = "440 208", OnBoneTable = "490 178", Casket = "850 338";
	const string Pause = "click 230 43", InfoContinue = "click 444 246", OptionsCancel = "click 676 136";
	// The pause window's buttons, the confirmation's yes, the help window's back.
	const string Resume = "click 444 516", Options = "click 444 446", Help = "click 444 376", MainMenu = "click 444 236",
		Retry = "click 444 166", Yes = "click 212 296", HelpBack = "click 444 196";

	/// <summary>From the main menu's play button: the map, the first town, its first level's stone.</summary>
	static readonly string[] ToLevel1 = { "click 512 498", "wait 120", "click 190 308", "wait 120", "click 377 216", "wait 62" };
	/// <summary>Level 2's stone opens the shop first; its start button opens the level.</summary>
	static readonly string[] ToLevel2 = { "click 512 498", "wait 120", "click 190 308", "wait 120", "click 467 204", "wait 250", "click 924 44", "wait 58" };

	/// <summary>
	/// A profile that has seen the tutorial cutscene and the given tutorials, with the first town's
	/// level states.
	/// </summary>
	static string[] Profile(string tutorials, string levels, params string[] lines)
	{
		return GameRun.LevelData(levels).Concat(new[] { "newprofile=0", "cutscenes=TutorialCinematics", "tutorial=" + tutorials })
			.Concat(lines).ToArray();
	}

	/// <summary>The tutorial level and its bubbles done, the mess tutorial too.</summary>
	const string AllTutorials = "funeraria_level_0|when_zombie_did_wake|end_first_level|messy";
	const string Met = "zombiesplayed=zombie1|zombie2";
	/// <summary>The mess tutorial still to come: level 1's first zombie always messes up the bone table.</summary>
	const string FirstLevelTutorials = "funeraria_level_0|when_zombie_did_wake|end_first_level";

	[Fact]
	public void TheLevelLoadsShowsItsStartAndAZombieArrivesAndLosesPatience()
	{
		// The level loads behind the loading layer (a tip on it), then the start popup plays. A profile
		// that has not met Gramps yet: his introduction opens when he is knocked out on his
		// stretcher, and his patience (the halo's stars) then runs down, a star each 8 seconds.
		GameRun game = new GameRun().SeedProfile("Ann", Profile(AllTutorials, "0|0|0|0"));
		Play(game, ToLevel1.Take(5).ToArray(), "wait 40", "dump", "wait 202", "dump", "wait 420", "dump", InfoContinue, "wait 60", "dump",
			"wait 960", "dump");
		string[] loading = game.Dump(0);
		Assert.Equal("scene Interior", loading[0]);
		Assert.True(Shows(loading, "/loading layer/sprite loading_black "));
		Assert.StartsWith("Tip: ", Text(loading, "/loading layer/textloading layer "));
		string[] start = game.Dump(1);
		Assert.True(Shows(start, "/AnimatedPopup/sprite popup-levelstart "));
		Assert.Equal("$0", Text(start, "/UI/textcurrentmoney "));
		Assert.Equal("$40", Text(start, "/UI/textgoaltext "));
		Assert.True(Shows(start, "/backgrounds/door/door "));
		string[] arrived = game.Dump(2);
		Assert.Equal("Gramps", Text(arrived, "/ZombieInfoWindow/textZombieInfoWindow0 "));
		Assert.True(Shows(arrived, "/zombies/Group Customer customer0/zombie1/zombie1 pos=630,513,"));
		Assert.False(Shows(arrived, "/zombies/Group Customer customer1/zombie1/"));
		Assert.Equal(5, Stars(game.Dump(3), 0));
		Assert.Equal(3, Stars(game.Dump(4), 0));
		Assert.Equal("zombie1", game.Saved("player_Ann.txt")["zombiesplayed"]);
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void AZombieIsServedStationByStationAndPays()
	{
		// Gus the assistant is hired: he works the casket. A click on the floor walks Bonnie to its
		// nearest waypoint; a station clicked queues her task, and a right-button release cancels it.
		GameRun game = new GameRun().SeedProfile("Ann", Profile(AllTutorials, "0|0|0|0", Met, "assistantsStates=Gus|1"));
		Play(game, ToLevel1, new[] { "wait 560", "click 300 150", "wait 60", "dump" }
			.Concat(Drag(OnStretcher, BoneTable)).Concat(new[] { "click " + BoneTable, "wait 20", "dump", "rclick 700 400", "wait 60", "dump",
			"click " + BoneTable, "wait 300", "dump" }).Concat(Drag(OnBoneTable, Casket)).Concat(new[] { "wait 300", "dump" }).ToArray());
		string[] walked = game.Dump(0);
		Assert.True(Shows(walked, "/bonnie/animationNames[x]/animationNames[x] pos=345,203,"));
		string[] queued = game.Dump(1);
		Assert.True(Shows(queued, "/zombies/Group Customer customer0/zombie1/zombie1 pos=490,178,"));
		Assert.True(Shows(queued, "/bonnie/queue1 "));
		string[] cancelled = game.Dump(2);
		Assert.False(Shows(cancelled, "/bonnie/queue1 "));
		Assert.False(Shows(cancelled, "/bonnie/animationNames[x]/animationNames[x] pos=425,303,"));
		string[] worked = game.Dump(3);
		Assert.True(Shows(worked, "/bonnie/animationNames[x]/animationNames[x] pos=425,303,"));
		Assert.Equal("$0", Text(worked, "/UI/textcurrentmoney "));
		string[] paid = game.Dump(4);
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
		GameRun game = new GameRun().SeedProfile("Ann", Profile(AllTutorials, "0|0|0|0", Met));
		Play(game, ToLevel1, new[] { "wait 560", "down " + OnStretcher, "wait 2", "move 700 400", "wait 2", "move " + Casket, "wait 2", "dump",
			"up " + Casket, "wait 10", "dump" });
		Assert.True(Shows(game.Dump(0), "/zombies/Group Customer customer0/zombie1/zombie1 pos=930,338,"));
		string[] back = game.Dump(1);
		Assert.True(Shows(back, "/zombies/Group Customer customer0/zombie1/zombie1 pos=630,488,"));
		Assert.True(Shows(back, "/stations/group_Seat/Seat pos=580,478,"));
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void TheSideQuestsOfTheSecondLevelRunRepairPowerUpCollectiblesAndTheVisitor()
	{
		// Level 2: the mayor visits, the item table is broken, three bones lie about, the holy water
		// waits on the table. Bonnie repairs the table, the bones are picked up (their reward shows on
		// the bonus board), the holy water gives every waiting zombie a star back, and the awakened
		// Granny bites the mayor three times: the visit fails.
		GameRun game = new GameRun().SeedProfile("Ann", Profile(AllTutorials, "1|0|0|0", Met));
		Play(game, ToLevel2, "wait 350", "dump", InfoContinue, "wait 30", "click 90 168", "wait 360", "click 270 388", "wait 5",
			"click 720 368", "wait 5", "click 940 148", "wait 60", "dump", "wait 120", "dump", "wait 190", "click 55 223", "wait 200", "dump",
			"wait 1600", "dump");
		string[] start = game.Dump(0);
		Assert.Equal("Protect the mayor", Text(start, "/ZombieInfoWindow/textZombieInfoWindow0 "));
		Assert.True(Shows(start, "/Protect Ally/VIP/mayor/mayor "));
		Assert.True(Shows(start, "/Powerup group/itemtable1 pos=90,168,"));
		Assert.True(Shows(start, "/Repairs/"));
		Assert.Equal("3/3", Text(game.Dump(1), "/Collectibles/textCollectibles pos=0,0,102 scale=1,1 at=919,693"));
		string[] reward = game.Dump(2);
		Assert.Equal("Collect them all", Text(reward, "/No Mess/textNo Mess0 "));
		Assert.Contains(reward, l => l.StartsWith("/No Mess/textNo Mess0 ") && l.EndsWith("text=\"$100\""));
		Assert.Equal(5, Stars(reward, 0));
		string[] sprayed = game.Dump(3);
		Assert.False(Shows(sprayed, "/Powerup group/holywater "));
		Assert.Equal(2, Stars(sprayed, 0));
		string[] fainted = game.Dump(4);
		Assert.Equal("The mayor fainted! The visit is\\nover.", Text(fainted, "/UI/UI_LevelRecap/textUI_LevelRecap "));
		Assert.Equal("Retry", Text(fainted, "/UI/longbutton-longbutton_Retry/textlongbutton-longbutton_Retry0 "));
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void AZombieMetForTheFirstTimeIsIntroducedAfterTheSideQuestsWindow()
	{
		// Level 2 opens with its side quests' window; Granny, not met yet, is introduced when she
		// is knocked out, in a window that shows her alone.
		GameRun game = new GameRun().SeedProfile("Ann", Profile(AllTutorials, "1|0|0|0", "zombiesplayed=zombie1"));
		Play(game, ToLevel2, "wait 350", InfoContinue, "wait 1200", "dump");
		string[] granny = game.Dump(0);
		Assert.Equal("Granny", Text(granny, "/ZombieInfoWindow/textZombieInfoWindow0 "));
		Assert.False(Shows(granny, "/ZombieInfoWindow/sprite sidequesticon "));
		Assert.Equal("zombie1|zombie2", game.Saved("player_Ann.txt")["zombiesplayed"]);
	}

	[Fact]
	public void ThePauseWindowOffersHelpOptionsResumeRetryAndTheMainMenu()
	{
		GameRun game = new GameRun().SeedProfile("Ann", Profile(AllTutorials, "0|0|0|0", Met));
		Play(game, ToLevel1, "wait 400", Pause, "wait 60", "dump", Help, "wait 60", "dump", HelpBack, "wait 60", Options, "wait 60", "dump",
			OptionsCancel, "wait 60", "dump", Resume, "wait 120", "dump", Pause, "wait 60", Retry, "wait 60", "dump", Yes, "wait 220", "dump",
			"wait 100", Pause, "wait 60", MainMenu, "wait 60", Yes, "wait 120", "dump");
		string[] paused = game.Dump(0);
		Assert.True(Shows(paused, "/PauseWindow/sprite window "));
		Assert.Equal("Paused", Text(paused, "/PauseWindow/textPauseWindow0 "));
		Assert.True(Shows(game.Dump(1), "/TutorialWindow/sprite page "));
		Assert.True(Shows(game.Dump(2), "/OptionsWindow/sprite window "));
		Assert.True(Shows(game.Dump(3), "/PauseWindow/sprite window "));
		Assert.False(Shows(game.Dump(4), "/PauseWindow/"));
		Assert.Equal("Retry\\n", Text(game.Dump(5), "/ConfirmationWindow/textConfirmationWindow0 "));
		string[] again = game.Dump(6);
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
		GameRun game = new GameRun().SeedProfile("Ann", Profile(FirstLevelTutorials, "0|0|0|0", Met));
		Play(game, ToLevel1, new[] { "wait 560" }.Concat(Drag(OnStretcher, BoneTable)).Concat(new[] { "click " + BoneTable, "wait 300" })
			.Concat(Drag(OnBoneTable, Casket)).Concat(new[] { "dump", "click " + Casket, "wait 300", "click " + BoneTable, "wait 4200", "dump",
			InfoContinue, "wait 60", "dump", "wait 200", "dump", "wait 200", "dump", "click 512 146", "wait 60", "dump" }).ToArray());
		Assert.True(Shows(game.Dump(0), "/BoneTable-dirt/BoneTable-dirt "));
		Assert.Equal("Perfect!", Text(game.Dump(1), "/PerfectNotificationWindow/textPerfectNotificationWindow0 "));
		string[] bonus = game.Dump(2);
		Assert.Equal("No-mess bonus", Text(bonus, "/No Mess/textNo Mess0 "));
		Assert.Contains(bonus, l => l.StartsWith("/No Mess/textNo Mess0 ") && l.EndsWith("text=\"$50\""));
		Assert.True(Shows(game.Dump(3), "/AnimatedPopup/sprite popup-level_end "));
		string[] recap = game.Dump(4);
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
		Assert.DoesNotContain("Exception", game.Log);

		// Only the bone table's work is done: the messed table earns no bonus, both escape, and the
		// recap's first button replays the level.
		GameRun failed = new GameRun().SeedProfile("Ann", Profile(FirstLevelTutorials, "0|0|0|0", Met, "perfect_notified=1"));
		Play(failed, ToLevel1, new[] { "wait 560" }.Concat(Drag(OnStretcher, BoneTable)).Concat(new[] { "click " + BoneTable, "wait 5200", "dump",
			"click 344 146", "wait 300", "dump" }).ToArray());
		string[] lost = failed.Dump(0);
		Assert.Contains(lost, l => l.EndsWith("text=\"Zombies prepared: 0 out of 2\""));
		Assert.Equal("Retry", Text(lost, "/UI/longbutton-longbutton_recap/textlongbutton-longbutton_recap0 "));
		Assert.Equal("Map", Text(lost, "/UI/longbutton-longbutton_GoToMap/textlongbutton-longbutton_GoToMap0 "));
		Assert.Equal("interior", failed.Scene());
		Assert.Equal("0|0|0|0", failed.Saved("player_Ann.txt")["leveldata|funeraria_level_"]);
		Assert.DoesNotContain("Exception", failed.Log);
	}

	[Fact]
	public void TheTutorialLevelsBubblesLeadThroughServingBothZombiesToItsEnd()
	{
		// A profile that has not played: the first level is the tutorial level. The second zombie
		// wakes and walks off: Bonnie whacks it back to sleep (the clicks follow its path), and it is
		// served like the first. The last bubble, the recap, the saved tutorial, and on to level 1.
		GameRun game = new GameRun().SeedProfile("Ann", Profile(string.Empty, "0|0|0|0"));
		string[] whacks = { "547 490", "511 482", "476 473", "440 465", "404 456", "369 447", "335 435", "302 419", "269 402", "236 386", "214 375" };
		Play(game, ToLevel1, new[] { "wait 440", "dump", "wait 160", "dump", "click 512 300", "wait 10", "dump", "down " + OnStretcher, "wait 2",
			"move 600 300", "wait 2", "move 440 215", "wait 2", "dump", "up 440 215", "wait 10", "dump", "click " + BoneTable, "wait 300", "dump",
			"down " + OnBoneTable, "wait 2", "move 700 300", "wait 2", "move 850 340", "wait 2", "up 850 340", "wait 10", "dump",
			"click " + Casket, "wait 360", "dump", "click 512 300", "wait 30", "dump", "wait 120" }
			.Concat(whacks.SelectMany(at => new[] { "click " + at, "wait 20" })).Concat(new[] { "wait 30" })
			.Concat(Drag("223 379", BoneTable)).Concat(new[] { "click " + BoneTable, "wait 300" }).Concat(Drag(OnBoneTable, Casket))
			.Concat(new[] { "click " + Casket, "wait 360", "dump", "click 512 300", "wait 300", "dump", "click 512 149", "wait 100", "dump",
			"click 882 730", "wait 400", "dump" }).ToArray());
		string[] bubbles = { "Welcome to the parlour!", "on stretchers.", "Press on the zombie", "onto the bone table", "Now click the bone table",
			"into the casket", "Click the casket", "Served!" };
		for (int i = 0; i < bubbles.Length; i++)
			Assert.Contains(bubbles[i], Text(game.Dump(i), "/Tutorials/tutorial window/texttutorial window0 ").Replace("\\n", " "));
		string[] served = game.Dump(8);
		Assert.Equal("$30", Text(served, "/UI/textcurrentmoney "));
		Assert.False(Shows(served, "/Tutorials/tutorial window/texttutorial window0 "));
		Assert.False(Shows(served, "/zombies/Group Customer customer0/zombie1/"));
		string[] closing = game.Dump(9);
		Assert.Contains("first day", Text(closing, "/Tutorials/tutorial window/texttutorial window0 ").Replace("\\n", " "));
		Assert.Equal("$54", Text(closing, "/UI/textcurrentmoney "));
		Assert.Contains(game.Dump(10), l => l.StartsWith("/UI/UI_LevelRecap/textUI_LevelRecap0 ") && l.EndsWith("text=\"Zombies prepared: 2 out of 2\""));
		Assert.Equal("scene Localvl1Cinematics", game.Dump(11)[0]);
		var saved = game.Saved("player_Ann.txt");
		Assert.Equal("funeraria_level_0|when_zombie_did_wake|end_first_level", saved["tutorial"]);
		Assert.Equal("54", saved["money"]);
		// Level 1, not the tutorial level again: it has a clock.
		Assert.Equal("Interior", game.Scene());
		Assert.True(Shows(game.LastDump(), "/UI/arrow clock_arrow01/sprite clock_arrow"));
		Assert.DoesNotContain("Exception", game.Log);
	}

	static GameRun Play(GameRun game, string[] path, params string[] commands)
	{
		return game.RunFromMainMenu(path.Concat(commands).ToArray());
	}

	/// <summary>A drag: press at a point, move through the middle of the room, release at another.</summary>
	static string[] Drag(string from, string to)
	{
		return new[] { "down " + from, "wait 2", "move 600 300", "wait 2", "move " + to, "wait 2", "up " + to, "wait 5" };
	}

}
