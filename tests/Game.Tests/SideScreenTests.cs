using System;
using System.Linq;
using Xunit;

/// <summary>The main menu's side screens: how to bury, the achievements room and the credits.</summary>
public class SideScreenTests
{
	[Fact]
	public void HowToBuryTurnsItsPagesAndGoesBack()
	{
		// how to play; the right arrow; then the second section's tab; then back.
		GameRun game = new GameRun().RunFromMainMenu("click 512 344", "wait 80", "click 948 96", "wait 5", "dump",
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
}
