/*
 * Calls the game's classes directly, without a game run: a countdown timer stepped by hand, boxes
 * built from corners, and a save file written, read back and checked for damage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Rules that the game's own small classes compute: the countdown timer, bounding boxes, the save files.</summary>
public class RulesTests
{
	[Fact]
	public void ATimerReportsItsRatioAndElapsesAtItsDuration()
	{
		CountdownTimerUtil timer = new CountdownTimerUtil(1f);
		// With 30 steps a one-second timer reads half, so each Update counts 1/60 s; after 40 more
		// it has passed its end and the ratio stays at 1.
		for (int i = 0; i < 30; i++)
			timer.Update();
		Assert.Equal(0.5f, timer.GetRatio(), 3);
		Assert.False(timer.HasElapsed());
		for (int i = 0; i < 40; i++)
			timer.Update();
		Assert.True(timer.HasElapsed());
		Assert.Equal(1f, timer.GetRatio());
		timer.Reset();
		Assert.False(timer.HasElapsed());
	}

	[Fact]
	public void BoxesOverlapWhenTheyShareAnyPointAndAnEmptyBoxOverlapsNothing()
	{
		Aabb2 a = Box(0, 0, 100, 50);
		Assert.True(a.IsOverlapping(Box(90, 40, 200, 200)));
		// Edges are inclusive: a box touching only at the corner (100,50) overlaps, while one
		// starting at x 101 does not.
		Assert.True(a.IsOverlapping(Box(100, 50, 120, 60)));
		Assert.False(a.IsOverlapping(Box(101, 0, 120, 50)));
		Assert.False(a.IsOverlapping(new Aabb2()));
		Assert.True(a.Contains(new Vector2(50, 25)));
		Assert.False(a.Contains(new Vector2(50, 51)));
	}

	private static Aabb2 Box(float x1, float y1, float x2, float y2)
	{
		Aabb2 box = new Aabb2();
		box.AddToContain(new Vector2(x1, y1));
		box.AddToContain(new Vector2(x2, y2));
		return box;
	}

	[Fact]
	public void ASaveReadsBackAndADamagedOneIsFlagged()
	{
		string home = Directory.CreateTempSubdirectory("game-test-").FullName;
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
		// The key holds a | and the value holds =, a backslash and a newline, all of which must
		// survive the write to read back equal.
		Dictionary<string, string> values = new Dictionary<string, string> { { "leveldata|0", "1|2|0" }, { "note", "a=b\\c\nd" } };
		PlayerData.WriteFile(PlayerData.PlayerFilePath("Ann"), values);
		Assert.Equal(values, PlayerData.ReadFile(PlayerData.PlayerFilePath("Ann")));

		// A line without = marks Bob's file as damaged; the checker lists him and removes the
		// file, and the global file stays unflagged.
		File.WriteAllText(PlayerData.PlayerFilePath("Bob"), "money=10\nbroken line\n");
		CorruptDataChecker check = new CorruptDataChecker();
		check.CheckFiles();
		Assert.Equal(new List<string> { "Bob" }, check.corruptList);
		Assert.False(check.mainFileCorrupted);
		Assert.False(File.Exists(PlayerData.PlayerFilePath("Bob")));
	}
}
