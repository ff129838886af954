using System.Linq;
using Xunit;

/// <summary>The main menu's side screens: how to bury, the achievements room and the credits.</summary>
public class SideScreenTests
{
	[Fact]
	public void HowToBuryTurnsItsPagesAndGoesBack()
	{
		// how to play; the right arrow; then the second section's tab; then back.
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0").RunFromMainMenu("click 512 344", "wait 80", "click 948 96", "wait 5", "dump",
			"click 150 508", "wait 5", "dump", "click 130 40", "wait 60", "dump");
		string[] dumps = game.Output.Split("scene ");
		Assert.StartsWith("howtobury", dumps[1]);
		Assert.Contains("text=\"Click a station to send Bonnie to work it.\"", dumps[1]);
		Assert.Contains("/sprite arrowright_locked", dumps[1]);
		Assert.Contains("text=\"Whack the zombies that rise from their graves.\"", dumps[2]);
		Assert.DoesNotContain("/button arrowleft/sprite", dumps[2]);
		Assert.Equal("mainmenu", game.Scene());
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void TheAchievementsRoomShowsTheEarnedTilesAndDescribesTheOneUnderTheMouse()
	{
		// Two of the twenty achievements earned, one begun (footwork needs 5).
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0", "achievements=cadaver:1:0|lightout:50:0|footwork:2:0");
		game.RunFromMainMenu("click 512 278", "wait 80", "move 502 628", "wait 20", "dump", "click 130 40", "wait 80", "dump");
		string room = game.Output.Split("scene ")[1];
		Assert.StartsWith("achievements", room);
		Assert.Contains("/ACHIEVEMNETS/cadaver_default", room);
		Assert.Contains("/ACHIEVEMNETS/lightout_default", room);
		Assert.Contains("/ACHIEVEMNETS/footwork_locked", room);
		Assert.Equal(18, room.Split('\n').Count(line => line.Contains("_locked")));
		Assert.Contains("text=\"Whack 5 zombie\\nassistants.\"", room);
		Assert.Contains("text=\"2 / 5\"", room);
		Assert.Equal("mainmenu", game.Scene());
		Assert.DoesNotContain("Exception", game.Log);
	}

	[Fact]
	public void TheCreditsShowTheirEntriesInTurnAndGoBack()
	{
		// Each entry shows for 4 s between half-second fades; back is clicked before the last one ends.
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0").RunFromMainMenu("click 512 212", "wait 80", "dump", "wait 300", "dump",
			"click 130 40", "wait 60", "dump");
		string[] dumps = game.Output.Split("scene ");
		Assert.StartsWith("CreditsAnimations", dumps[1]);
		Assert.Contains("text=\"Made by\"", dumps[1]);
		Assert.Contains("text=\"The parlour crew\\nTheir zombie friends\\n\"", dumps[1]);
		Assert.Contains("text=\"Thanks\"", dumps[2]);
		Assert.Contains("text=\"You, for playing\\n\"", dumps[2]);
		Assert.Equal("mainmenu", game.Scene());
		Assert.DoesNotContain("Exception", game.Log);
	}
}
