using Xunit;

public class StartTests
{
	[Fact]
	public void TheSplashesAndTheIntroLeadToTheMainMenu()
	{
		// A click skips each of the two splashes; a click on the intro's next button ends it.
		GameRun game = new GameRun().Run("wait 40", "click 500 400", "wait 40", "click 500 400",
			"wait 100", "dump", "click 980 110", "wait 120", "dump");
		Assert.Contains("scene IntroCinematics", game.Output);
		Assert.Equal("mainmenu", game.Scene());
		Assert.Contains(game.LastDump(), line => line.Contains("playbutton"));
		Assert.Contains(game.LastDump(), line => line.EndsWith("text=\"Play\""));
		Assert.DoesNotContain("Exception", game.Log);
	}
}
