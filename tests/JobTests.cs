using Xunit;

/// <summary>One short test a job (the jobs of the game as the start runs them), through the start's input.</summary>
public class JobTests
{
	const string ToFuntown = "Return\n\nReturn\n\nReturn\n\nRightArrow\n30:\n";

	[Fact]
	public void MenuShowsTheWorldCardAndItsProgress()
	{
		var game = new Game().Play(ToFuntown);
		Assert.Equal("FUNTOWN", game.Last("Top"));
		Assert.Equal("ATOMIKS 0/140", game.Last("Bottom"));
	}
}
