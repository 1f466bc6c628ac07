/*
 * Two checks on a fresh world: booting with the host set to French reaches the title screen with
 * the French code and language and no exceptions, and a listener that throws does not stop the
 * event system.
 */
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

	class Heard : ZGameEvent {}
	class Thrown : ZGameEvent {}

	[Fact]
	public void AListenerThatThrowsLeavesTheEventSystemWorking() => TestGame.InNewWorld(() =>
	{
		int nHeard = 0;
		ZEventBank bank = new ZEventBank(ZEventBank.Listener<Heard>(e => nHeard++));
		ZEventSystem.AddListener<Thrown>(e => throw new System.InvalidOperationException());
		Assert.ThrowsAny<System.Exception>(() => ZEventSystem.Raise(new Thrown()));

		// Stopping and restarting the bank after the throw shows that its listener registers again
		// and still hears Heard exactly once.
		bank.StopAll();
		bank.StartAll();
		ZEventSystem.Raise(new Heard());
		Assert.Equal(1, nHeard);
	});
}
