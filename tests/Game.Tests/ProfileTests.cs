using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>Creating, changing and deleting profiles, and the prompts for saves that do not read back.</summary>
public class ProfileTests
{
	// Button centres (bottom-left origin): the windows' buttons are hit on the 64x64 placeholder at their layout's
	// top-left (Images/LevelDetails/ProfileWindow and ConfirmationWindow/prompt).
	const string ChangePlayer = "click 150 60", SecondPanel = "click 340 450", Select = "click 210 180",
		Delete = "click 674 180", Back = "click 834 46", Create = "click 210 300", Yes = "click 210 300", Ok = "click 444 76";

	[Fact]
	public void ANameTypedOnTheFirstStartBecomesTheActiveProfileAndSurvivesANewStart()
	{
		GameRun game = new GameRun().RunFromMainMenu("type Ann", "key Return", "wait 60", "dump");
		Assert.Equal("Ann", Welcome(game));
		Assert.DoesNotContain(game.LastDump(), l => l.StartsWith("/CreateProfileWindow "));
		Assert.Equal("Ann", game.Saved("playerdata.txt")["All_Players"]);
		Assert.Equal("Ann", game.Saved("playerdata.txt")["Active_User"]);
		Assert.Equal("1", game.Saved("player_Ann.txt")["newprofile"]);

		game.RunFromMainMenu("dump");
		Assert.Equal("Ann", Welcome(game));
		Assert.DoesNotContain(game.LastDump(), l => l.StartsWith("/CreateProfileWindow "));
	}

	[Fact]
	public void TheProfilesWindowSelectsAndDeletesASavedPlayer()
	{
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0");
		File.WriteAllText(Path.Combine(game.Saves, "player_Bob.txt"), "newprofile=0\nmoney=70\n");
		File.WriteAllText(Path.Combine(game.Saves, "playerdata.txt"), "All_Players=Ann:Bob\nActive_User=Ann\n");

		game.RunFromMainMenu(ChangePlayer, "wait 60", SecondPanel, Select, "wait 60", "dump");
		Assert.Equal("Bob", Welcome(game));
		Assert.Equal("Bob", game.Saved("playerdata.txt")["Active_User"]);

		// A new start: Bob is still the one welcomed; deleting him asks first, then the list keeps Ann only.
		game.RunFromMainMenu("dump", ChangePlayer, "wait 60", SecondPanel, Delete, "wait 60", "dump", Yes, "wait 60",
			Back, "wait 60", "dump");
		Assert.Contains("at=150,116 text=\"Bob\"", game.Output);
		Assert.Contains(game.Output.Split('\n'), l => l.StartsWith("/DeleteProfileWindow/") && l.EndsWith("text=\"Bob\""));
		Assert.DoesNotContain(game.LastDump(), l => l.StartsWith("/ProfilesWindow ") || l.StartsWith("/DeleteProfileWindow "));
		Assert.Equal("Ann", Welcome(game));
		Assert.Equal("Ann", game.Saved("playerdata.txt")["All_Players"]);
		Assert.Equal("Ann", game.Saved("playerdata.txt")["Active_User"]);
		Assert.False(File.Exists(Path.Combine(game.Saves, "player_Bob.txt")));
	}

	[Fact]
	public void ASaveThatDoesNotReadBackBringsItsPrompt()
	{
		// The global file: the profile list is lost, so the prompt stands over the create window.
		GameRun game = new GameRun().SeedProfile("Ann", "newprofile=0");
		File.WriteAllText(Path.Combine(game.Saves, "playerdata.txt"), "All_Players=Ann\nbroken line\n");
		game.RunFromMainMenu("dump", Ok, "wait 60", "dump");
		Assert.Contains("text=\"" + Text("AppDataCorrupted") + "\"", game.Output.Replace("\\n", " "));
		Assert.DoesNotContain(game.LastDump(), l => l.StartsWith("/PromptWindow "));
		Assert.Contains(game.LastDump(), l => l.StartsWith("/CreateProfileWindow "));

		// A player's file: that player stays, starting again from the defaults.
		game = new GameRun().SeedProfile("Ann", "newprofile=0", "money=5\\q");
		game.RunFromMainMenu("dump", Ok, "wait 60", "dump");
		Assert.Contains("text=\"" + Text("PlayerDataCorrupted") + "\"", game.Output.Replace("\\n", " "));
		Assert.DoesNotContain(game.LastDump(), l => l.StartsWith("/PromptWindow "));
		Assert.Equal("Ann", Welcome(game));
		Assert.False(File.Exists(Path.Combine(game.Saves, "player_Ann.txt")));
	}

	[Fact]
	public void TheCreateWindowRefusesAnEmptyOrATakenName()
	{
		// Nothing typed, only characters that are not letters or digits, or a name typed and rubbed out.
		GameRun game = new GameRun().RunFromMainMenu("key Return", "type !?", "key Return", Create,
			"type A", "key Backspace", "key Return", Create, "wait 30", "dump");
		Assert.Contains(game.LastDump(), l => l.StartsWith("/CreateProfileWindow "));
		Assert.Equal("Player", game.Saved("playerdata.txt")["Active_User"]);
		Assert.Equal(new[] { "player_Player.txt" }, Directory.GetFiles(game.Saves, "player_*").Select(Path.GetFileName));

		// A name that differs from a saved one only in case.
		game = new GameRun().SeedProfile("Ann", "newprofile=0");
		game.RunFromMainMenu(ChangePlayer, "wait 60", SecondPanel, "wait 60", "type ann", "key Return", "wait 60", "dump");
		Assert.Contains("text=\"" + Text("profileChecker") + "\"", string.Join("\n", game.LastDump()).Replace("\\n", " "));
		Assert.Equal("Ann", game.Saved("playerdata.txt")["All_Players"]);
	}

	/// <summary>The name the main menu welcomes (its text_name label).</summary>
	static string Welcome(GameRun game)
	{
		string line = game.LastDump().Single(l => l.Contains(" at=150,116 text="));
		return line.Substring(line.IndexOf("text=\"") + 6).TrimEnd('"');
	}

	/// <summary>A text of the TextBank the game reads.</summary>
	static string Text(string key)
	{
		XDocument bank = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "TextBank.xml"));
		return bank.Root.Elements("String").Single(s => (string)s.Attribute("id") == key).Value;
	}
}
