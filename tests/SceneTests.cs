using Xunit;

[Collection("Game")]
public class SceneTests
{
	[Fact]
	public void FrameCounterOptionDrawsTheFrameRateUnderTheTopBar()
	{
		var printed = Game.Run("scene-framerate.txt", "new-game.txt", "scene-framerate-play.txt");
		Assert.DoesNotContain("Exception", printed);
		var screen = printed.Substring(printed.LastIndexOf("Label 10,51,300,26 Day 1"));
		foreach (var tab in new[] { "Units", "Storage", "Queue", "Resources", "Design" })
			Assert.Contains(",160,28 " + tab + "\n", screen);
		Assert.Matches(@"\nLabel 8,82,180,24 \d+\.\d\d\r?\n", screen);
	}
}
