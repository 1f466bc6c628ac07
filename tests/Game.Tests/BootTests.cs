using StandIn;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootReachesTheTitleScreenInTheSystemLanguage() => TestGame.InNewWorld(() =>
	{
		EngineHost.SystemLanguage = SystemLanguage.French;
		TestGame.Boot();

		Assert.NotNull(zApplication.instance);
		Assert.Equal("fr", zApplication.instance.languageCode);
		Assert.Equal("French", Localization.language);
		Assert.Empty(EngineHost.Exceptions);
	});
}
