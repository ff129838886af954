using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The main menu's options window and its quit confirmation.</summary>
public class OptionsTests
{
	// Centres (bottom-left origin) of Images/LevelDetails/OptionsWindow/options and ConfirmationWindow/confirmation:
	// the slider knobs at their start values, the check buttons, and the buttons' 64x64 placeholders.
	const string Options = "click 512 410", Apply = "click 210 130", Cancel = "click 674 130", FullScreen = "click 920 548",
		CustomCursor = "click 920 448", Effects = "click 920 348", Quit = "click 512 146", Yes = "click 210 300", No = "click 674 300";

	[Fact]
	public void ApplySavesTheOptionsCancelKeepsThemAndANewStartReadsThemBack()
	{
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0");
		// Music dragged near the bar's end, sound to its start, custom cursor on, effects off; then, reopened, music
		// dragged back and full screen off, cancelled; opened once more to see what it holds.
		game.RunFromMainMenu(Options, "wait 60", "down 174 486", "move 300 486", "up 300 486", "down 174 366", "move 50 366",
			"up 50 366", CustomCursor, Effects, Apply, "wait 60",
			Options, "wait 60", "down 300 490", "move 120 490", "up 120 490", FullScreen, Cancel, "wait 60",
			Options, "wait 60", "dump");
		ShowsTheAppliedOptions(game);
		var saved = game.Saved("playerdata.txt");
		Assert.Equal(0.93f, float.Parse(saved["bgm"], CultureInfo.InvariantCulture), 2);
		Assert.Equal("0", saved["sfx"]);
		Assert.Equal("1", saved["fullscreen"]);
		Assert.Equal("1", saved["customcursor"]);
		Assert.Equal("0", saved["usevfx"]);

		game.RunFromMainMenu(Options, "wait 60", "dump");
		ShowsTheAppliedOptions(game);
	}

	static void ShowsTheAppliedOptions(GameRun game)
	{
		string[] dump = game.LastDump();
		// A knob's x is the bar's start (105) plus its value times the bar's length (210), less half its 64 pixels.
		Assert.Contains(dump, l => l.Contains("sprite BGM-knob") && l.Contains("rect=268,"));
		Assert.Contains(dump, l => l.Contains("sprite SFX-knob") && l.Contains("rect=73,"));
		Assert.Contains(dump, l => l.Contains("sprite checkbtn_fullscreen-on "));
		Assert.Contains(dump, l => l.Contains("sprite checkbtn_customcursor-on "));
		Assert.Contains(dump, l => l.Contains("sprite checkbtn_usevfx-off "));
	}

	[Fact]
	public void QuitAsksFirstAndYesEndsTheGameWithTheSurveyAddressPrinted()
	{
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0");
		File.WriteAllText(Path.Combine(game.Home, "bfdata.xml"),
			"<bfdata>\n\t<surveylink name=\"endsurvey\" url=\"https://example.com/endsurvey\" />\n</bfdata>\n");
		game.RunFromMainMenu(Quit, "wait 60", "dump", No, "wait 60", "dump", Quit, "wait 60", Yes, "wait 10", "dump");
		Assert.Contains("text=\"Do you really want to quit the game?\"", game.Output);
		Assert.DoesNotContain(game.LastDump(), l => l.StartsWith("/ConfirmationWindow "));
		Assert.Contains("open url https://example.com/endsurvey", game.Output);
		// The game ended on yes: the dump asked for after it was never printed.
		Assert.Equal(2, game.Output.Split('\n').Count(l => l.StartsWith("scene ")));
	}
}
