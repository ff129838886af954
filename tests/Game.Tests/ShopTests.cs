using System.Linq;
using Xunit;

/// <summary>The upgrade shop before a level: what it shows, buying, the refused purchase and the way into the level.</summary>
public class ShopTests
{
	// Screen points (bottom-left origin): main menu play, town 1 on the map, level 2's stone; in the
	// shop of funeraria_level_2 the wardrobe, the weapon table, the assistant's spot, the window's BUY
	// and the HUD's start button.
	static readonly string[] ToShop = { "click 512 498", "wait 120", "click 190 308", "wait 120", "click 467 204", "wait 250" };
	const string Wardrobe = "440 208", WeaponTable = "940 148", Assistant = "915 290", Buy = "click 332 176", Start = "click 924 44";

	static GameRun Shop(string money, params string[] commands)
	{
		GameRun game = new GameRun().SeedProfile("bob", GameRun.LevelData("1|0|0|0")
			.Concat(new[] { "newprofile=0", "money=" + money, "assistantsStates=Gus|1" }).ToArray());
		return game.RunFromMainMenu(ToShop.Concat(commands).ToArray());
	}

	[Fact]
	public void TheShopShowsItsPricesSellsAnUpgradeAndStartsTheLevel()
	{
		GameRun game = Shop("1000", "dump", "move " + WeaponTable, "wait 30", "dump", "move " + Assistant, "wait 30", "dump",
			"click " + Wardrobe, "wait 60", "dump", Buy, "wait 60", "dump", Start, "wait 120", "dump");
		string[] shop = game.Dump(0);
		Assert.Equal("scene Upgrade", shop[0]);
		foreach (string item in new[] { "/stations/group_Seat/Seat ", "/stations/group_Wardrobe/Wardrobe ", "/stations/group_Casket/Casket ",
			"/bonnie/", "/Weapons table/spatula ", "/Assistant Gus/" })
			Assert.Contains(shop, l => l.StartsWith(item));
		Assert.Contains(shop, l => l.StartsWith("/UI/textUI ") && l.EndsWith("text=\"$1,000\""));
		Assert.Contains(game.Dump(1), l => l.EndsWith("text=\"Bonnie's weapon\""));
		Assert.Contains(game.Dump(1), l => l.EndsWith("text=\"$150\""));
		Assert.Contains(game.Dump(2), l => l.EndsWith("text=\"Hire Gus\""));
		Assert.Contains(game.Dump(2), l => l.EndsWith("text=\"$500\""));
		Assert.Contains(game.Dump(3), l => l.StartsWith("/UpgradeWindow/") && l.EndsWith("text=\"Wardrobe, level 1\""));
		Assert.Contains(game.Dump(3), l => l.StartsWith("/UpgradeWindow/") && l.EndsWith("text=\"$200\""));
		Assert.Contains(game.Dump(4), l => l.StartsWith("/UI/textUI ") && l.EndsWith("text=\"$800\""));
		Assert.Equal("Interior", game.Scene());
		var saved = game.Saved("player_bob.txt");
		Assert.Equal("800", saved["money"]);
		Assert.Contains("|Wardrobe:1:", saved["upgrades"]);
	}

	[Fact]
	public void AnUpgradeDearerThanTheMoneyIsRefused()
	{
		// The hover marks it unaffordable, the click opens no window, nothing is spent.
		GameRun game = Shop("100", "move " + Wardrobe, "wait 30", "click " + Wardrobe, "wait 60", "dump", Start, "wait 120", "dump");
		string[] shop = game.Dump(0);
		Assert.Contains(shop, l => l.StartsWith("/UpgradeHover/insufficient "));
		Assert.DoesNotContain(shop, l => l.StartsWith("/UpgradeWindow/"));
		Assert.Equal("Interior", game.Scene());
		var saved = game.Saved("player_bob.txt");
		Assert.Equal("100", saved["money"]);
		Assert.Contains("|Wardrobe:0:", saved["upgrades"]);
	}

	[Fact]
	public void AStationSlotForSaleShowsItsPriceFromTheBuyablesAndBuyingItIsSaved()
	{
		// Before funeraria_level_3 a second bone table is for sale (its slot in the level has min="0").
		GameRun game = new GameRun().SeedProfile("bob", GameRun.LevelData("1|1|0|0").Concat(new[] { "newprofile=0", "money=1000" }).ToArray());
		game.RunFromMainMenu("click 512 498", "wait 120", "click 190 308", "wait 120", "click 557 200", "wait 250",
			"move 200 230", "wait 30", "dump", "click 200 230", "wait 60", Buy, "wait 60", Start, "wait 120", "dump");
		Assert.Contains(game.Dump(0), l => l.StartsWith("/stations/group_BoneTable/buy/"));
		Assert.Contains(game.Dump(0), l => l.StartsWith("/UpgradeHover/") && l.EndsWith("text=\"$250\""));
		Assert.Equal("Interior", game.Scene());
		var saved = game.Saved("player_bob.txt");
		Assert.Equal("750", saved["money"]);
		Assert.Equal("BoneTable:True", saved["buyables"]);
	}
}
