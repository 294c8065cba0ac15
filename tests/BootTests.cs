/*
 * Two boot checks. With StartupCount saved as 1 before boot, the LoadingText label shows one, two
 * and three dots within 20 frames and is gone a second later. In a fresh world, it is gone within
 * 0.1 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void ReturningPlayerSeesTheLoadingLabelCycleUntilTheGameSceneIsUp()
	{
		GameHost.NewWorld();
		KeychainPrefs.SetInt("StartupCount", 1);
		GameHost.Boot();
		UILabel label = EngineHost.Find("LoadingText").GetComponent<UILabel>();
		HashSet<string> seen = new HashSet<string>();
		// 20 frames at GameHost.Frame is about 0.67 seconds, long enough to see all three dot
		// counts.
		for (int i = 0; i < 20; i++)
		{
			EngineHost.Step(GameHost.Frame);
			seen.Add(label.text);
		}
		seen.Remove(""); // blank until its first interval has passed
		Assert.True(seen.SetEquals(new[] { "Loading.", "Loading..", "Loading..." }), string.Join(",", seen));
		EngineHost.Run(1f, GameHost.Frame);
		Assert.Null(EngineHost.Find("LoadingText"));
	}

	[Fact]
	public void FirstLaunchHidesTheLoadingScreenAsSoonAsTheGameSceneIsUp()
	{
		GameHost.NewWorld();
		GameHost.Boot();
		EngineHost.Run(0.1f, GameHost.Frame);
		Assert.Null(EngineHost.Find("LoadingText"));
	}
}
