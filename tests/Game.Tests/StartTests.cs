using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartLoadsTheFirstScene()
	{
		GameRun game = new GameRun().Run("wait 1", "dump");
		Assert.Equal("splash", game.Scene());
	}
}
