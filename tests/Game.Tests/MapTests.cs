/*
 * Drives a GameRun from the main menu with scripted clicks and waits, then checks what it printed.
 * Each "dump" command records a screen listing, and Dump(n) returns these in order. Scene() gives
 * the scene the run ended in, and Saved reads a save file back as key/value pairs. Profiles are
 * seeded before the run, so each test starts at a chosen point of the level progress.
 */
using System.Linq;
using Xunit;

/// <summary>From the main menu's play button: the mode choice, the town map, the replay window and the cutscenes.</summary>
public class MapTests
{
	// Screen points (bottom-left origin): main menu play; relaxed window; town 1 on the map; the
	// level stones of an open town of four levels; the map's and the replay window's buttons.
	const string Play = "click 512 498", Relaxed = "click 344 446", Ok = "click 332 246", Town1 = "click 190 308";
	const string Stone1 = "click 377 216", Stone2 = "click 467 204", Stone3 = "click 557 200", Stone4 = "click 637 216";
	const string MapBack = "click 62 56", ReplayBack = "click 364 336", ReplayPlay = "click 564 336", Skip = "click 882 730";

	/// <summary>
	/// Appends newprofile=0, the value the first test finds saved once a mode has been chosen, so a
	/// seeded profile starts past the mode choice; called with no lines, it yields only that flag.
	/// </summary>
	static string[] Profile(params string[] lines)
	{
		return lines.Concat(new[] { "newprofile=0" }).ToArray();
	}

	[Fact]
	public void ANewProfileChoosesRelaxedModeAndTheMapOpens()
	{
		GameRun game = new GameRun().SeedProfile("bob");
		// Three dumps: the mode window, the map after Ok, and the main menu after the map's back
		// button; the Output checks below search all of them at once.
		game.RunFromMainMenu(Play, "wait 60", "dump", Relaxed, "wait 5", Ok, "wait 120", "dump", MapBack, "wait 120", "dump");
		Assert.Contains("text=\"Choose your mode\"", game.Output);
		Assert.Contains("scene LevelSelect", game.Output);
		Assert.Equal("mainmenu", game.Scene());
		var saved = game.Saved("player_bob.txt");
		// Choosing relaxed mode saves 1 here and clears the new-profile flag in the same file.
		Assert.Equal("1", saved["relaxmode"]);
		Assert.Equal("0", saved["newprofile"]);
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void TheMapShowsTheOpenedTownsAndItsNextLevelLeadsToTheShop()
	{
		// Levels 1 and 2 done: level 3 is next, level 4 locked; town 2 is shown locked.
		GameRun game = new GameRun().SeedProfile("bob", Profile(GameRun.LevelData("1|2|0|0").Concat(new[] { "levelselectintro=1|0" }).ToArray()));
		// Dump 0 is the map; dump 1 follows a click on level 4's locked stone, so it still shows
		// the town; the later click on level 3, the next level, moves on to the shop.
		game.RunFromMainMenu(Play, "wait 120", "dump", Town1, "wait 120", Stone4, "wait 60", "dump", Stone3, "wait 120", "dump");
		string[] map = game.Dump(0);
		Assert.Contains(map, l => l.StartsWith("/UI/button buttonCity1/buttonCity1 "));
		Assert.DoesNotContain(map, l => l.StartsWith("/UI/button buttonCity2/"));
		Assert.Contains(map, l => l.StartsWith("/UI/city2_locked "));
		string[] town = game.Dump(1);
		Assert.Equal("scene LevelSelect", town[0]);
		Assert.Contains(town, l => l.Contains("text=\"Funeraria\""));
		Assert.Contains(town, l => l.StartsWith("/UI/slotindicator pos=542,250,"));
		Assert.Equal("Upgrade", game.Scene());
	}

	[Fact]
	public void AFinishedLevelOpensTheReplayWindowWhosePlayReplaysIt()
	{
		// In the scores list, level 2 is the second entry, 90, which the replay window is expected
		// to print.
		GameRun game = new GameRun().SeedProfile("bob", Profile(GameRun.LevelData("1|2|0|0").Concat(new[] { "scoredata|funeraria_level_=45|90|0|0" }).ToArray()));
		// Dumps: the replay window over level 2, the town after that window is closed, and the
		// level reached by replaying level 1.
		game.RunFromMainMenu(Play, "wait 120", Town1, "wait 120", Stone2, "wait 60", "dump", ReplayBack, "wait 60", "dump",
			Stone1, "wait 60", ReplayPlay, "wait 120", "dump");
		string[] replay = game.Dump(0);
		Assert.Contains(replay, l => l.EndsWith("text=\"Play again?\""));
		Assert.Contains(replay, l => l.EndsWith("text=\"90\""));
		// While the replay window is open the town's own play button is hidden; closing the window
		// brings it back.
		Assert.DoesNotContain(replay, l => l.StartsWith("/UI/button-PLAY/"));
		string[] closed = game.Dump(1);
		Assert.DoesNotContain(closed, l => l.StartsWith("/UI/Play Again/"));
		Assert.Contains(closed, l => l.StartsWith("/UI/button-PLAY/"));
		Assert.Equal("Interior", game.Scene());
	}

	[Fact]
	public void TheTutorialCutscenePlaysOnceAndSkipLeadsIntoTheLevel()
	{
		GameRun game = new GameRun().SeedProfile("bob", Profile());
		// The 200-frame wait lets the cutscene show before the dump; Skip then ends it into the
		// tutorial level.
		game.RunFromMainMenu(Play, "wait 120", Town1, "wait 120", Stone1, "wait 200", "dump", Skip, "wait 120", "dump");
		string[] cutscene = game.Dump(0);
		Assert.Equal("scene TutorialCinematics", cutscene[0]);
		Assert.Contains(cutscene, l => l.StartsWith("/frame tutorial1/tutorial1 "));
		Assert.Contains(cutscene, l => l.StartsWith("/text objects/textcine_tutorial1 ") && l.Contains("Business was dead"));
		Assert.Equal("Interior", game.Scene());
		Assert.Equal("TutorialCinematics", game.Saved("player_bob.txt")["cutscenes"]);

		// A second run on the same save takes the same path: the cutscene is not shown again, and
		// 120 frames are enough to reach the level.
		game.RunFromMainMenu(Play, "wait 120", Town1, "wait 120", Stone1, "wait 120", "dump");
		Assert.Equal("Interior", game.Scene());
	}

	[Fact]
	public void ATownsFirstLevelLeadsThroughItsIntroCutsceneToTheShop()
	{
		// Town 1 done: the second town's first level plays its intro once, then the shop opens.
		GameRun game = new GameRun().SeedProfile("bob", Profile(GameRun.LevelData("1|1|1|1", "0|0")
			.Concat(new[] { "levelselectintro=1|0", "cutscenes=TutorialCinematics" }).ToArray()));
		game.RunFromMainMenu(Play, "wait 200", "click 400 508", "wait 120", "click 467 204", "wait 200", "dump", Skip, "wait 150", "dump");
		Assert.Equal("scene T2introCinematics", game.Dump(0)[0]);
		Assert.Contains(game.Dump(0), l => l.StartsWith("/text objects/textcine_t2intro "));
		Assert.Equal("Upgrade", game.Scene());
		// Cutscenes are saved as a |-separated list, with the new one after the tutorial's, which
		// the profile already had.
		Assert.Equal("TutorialCinematics|T2introCinematics", game.Saved("player_bob.txt")["cutscenes"]);
	}
}
