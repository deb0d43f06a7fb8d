/*
 * Checks the store layer built on the Galaxy SDK and the PlayFab auth service: sign-in at start,
 * stats and achievements, listener cleanup, logged errors before stats load, and the local
 * controller. SignedIn builds the world and waits 0.1 s, which lets the asynchronous sign-in and
 * stat retrieval finish before a test reads the manager.
 */
using System;
using System.Linq;
using DRIVE.PlayFab.Core;
using DRIVE.PlayFab.Services.Authentication;
using DRIVE.StoreSDKWrapper;
using DRIVE.StoreSDKWrapper.Core;
using DRIVE.StoreSDKWrapper.GOG;
using DRIVE.StoreSDKWrapper.Local;
using Galaxy.Api;
using UnityEngine;
using Xunit;

public class StoreTests
{
	private static StoreManager SignedIn()
	{
		World.Build();
		Engine.Wait(0.1f);
		return StoreManager.Get;
	}

	[Fact]
	public void SigningInAtStartRetrievesStatsLogsInToTheBackendAndQuitShutsDown()
	{
		SignedIn();
		GOGManager gog = GOGManager.Instance;
		Assert.True(GOGManager.Initialized);
		Assert.Equal(Environment.UserName, GOGManager.PlayerName);
		Assert.Contains(World.Logs, l => l.EndsWith("stats and achievements retrieved"));
		Assert.Contains($"[GOG] Successfully signed in as user: {GOGManager.myGalaxyID} with name: {Environment.UserName}", World.Logs);
		Assert.True(PFService.Get<AuthService>().isLoggedViaPlayFab);
		Assert.True(gog.IsSignedIn() && gog.IsLoggedOn());
		Assert.NotEmpty(GOGManager.GetToken());

		// A second copy, as from a scene loaded again, goes without touching the live manager.
		new GameObject("GOGManager").AddComponent<GOGManager>();
		Engine.Step();
		// A single init log shows the second copy did not start the SDK again, and the live
		// manager's callback still reports the unlock.
		Assert.Single(World.Logs, "[GOG] Initializing GalaxyPeer instance...");
		StoreManager.Get.SetStatValue(StatsConfigs.PhotosTaken, 5);
		GalaxyInstance.ProcessData();
		Assert.Contains("[GOG] Achievement: ACH_PAPARAZZO unlocked", World.Logs);

		gog.SignOut();
		Assert.False(gog.IsSignedIn());
		Engine.Quit();
		// After quit, the SDK throws on use and the token reads as an empty string.
		Assert.Throws<GalaxyInstance.Error>(() => GalaxyInstance.User());
		Assert.Equal("", GOGManager.GetToken());
	}

	[Fact]
	public void OfflineAuthSkipsTheNameAndTheConnectedStateStillLogsIn()
	{
		World.Build();
		// The sign-in already reported CONNECTED; the services drop before the callbacks arrive.
		GalaxyInstance.LoggedOn = false;
		Engine.Wait(0.1f);
		// In offline mode the sign-in log carries no user name.
		Assert.Contains($"[GOG] Successfully signed in as user: {GOGManager.myGalaxyID} - Offline mode", World.Logs);
		Assert.True(PFService.Get<AuthService>().isLoggedViaPlayFab);
	}

	[Fact]
	public void DisablingTheManagerDisposesBothManagersListeners()
	{
		StoreManager store = SignedIn();
		GOGManager gog = GOGManager.Instance;
		gog.gameObject.SetActive(false);
		// Deactivating the GOG object disposes and nulls both listeners.
		Assert.Null(gog.authListener);
		Assert.Null(gog.gogServicesConnectionStateListener);

		store.SetStatValue(StatsConfigs.PhotosTaken, 5);
		GalaxyInstance.ProcessData();
		// Unlocking still logs through the store manager, but the disposed listeners' callbacks no
		// longer log.
		Assert.Contains("[GOG] Achievement unlocked: ACH_PAPARAZZO", World.Logs);
		Assert.DoesNotContain("[GOG] Achievement: ACH_PAPARAZZO unlocked", World.Logs);
		Assert.DoesNotContain("[GOG] OnUserStatsAndAchievementsStoreSuccess", World.Logs);
	}

	[Fact]
	public void StatsGoThroughGogAndEachReachedGoalUnlocksOnce()
	{
		StoreManager store = SignedIn();
		AchievementDefinition paparazzo = StatsConfigs.PhotosTaken.achievements[0];
		for (int i = 0; i < 4; i++) store.IncrementStatValue(StatsConfigs.PhotosTaken);
		// Paparazzo's goal is 5: four increments leave it locked, and the fifth unlocks it.
		Assert.False(store.IsAchievementUnlocked(paparazzo));
		store.IncrementStatValue(StatsConfigs.PhotosTaken);
		Assert.Equal(5, store.GetStatValue(StatsConfigs.PhotosTaken));
		Assert.True(store.IsAchievementUnlocked(paparazzo));

		store.SetStatValue(StatsConfigs.RacesWon, 60);
		store.SetStatValue(StatsConfigs.RacesWon, 70);
		Assert.Equal(new[] { true, true, false }, StatsConfigs.RacesWon.achievements.Select(store.IsAchievementUnlocked));
		// ACH_LOCAL_CHAMPION's unlock is logged only once across the two calls.
		Assert.Single(World.Logs, "[GOG] Achievement unlocked: ACH_LOCAL_CHAMPION");
	}

	[Fact]
	public void BeforeStatsAreRetrievedReadsGiveTheDefaultAndGalaxyErrorsAreLogged()
	{
		World.Build();
		StoreManager store = StoreManager.Get;
		// Before stats are retrieved, a read returns the caller's default, here 7.
		Assert.Equal(7, store.GetStatValue(StatsConfigs.Podium, 7));

		// The failed read gives 0, so the increment restarts from it and reaches the first goal of 1.
		store.IncrementStatValue(StatsConfigs.CarCustomized, 1);
		Assert.Contains(World.Logs, l => l.StartsWith("[GOG] Couldn't get stat value. Stat: STA_CAR_CUSTOMIZED"));
		Assert.Contains(World.Logs, l => l.StartsWith("[EOS] Couldn't set value. Stats: STA_CAR_CUSTOMIZED"));
		Assert.Contains(World.Logs, l => l.StartsWith("[GOG] Achievement couldn't be unlocked. Achievement: ACH_CAR_CUSTOMIZED_FIRST_TIME"));
		// The period after the bare name keeps ACH_CAR_CUSTOMIZED_FIRST_TIME from matching this
		// check.
		Assert.DoesNotContain(World.Logs, l => l.Contains("ACH_CAR_CUSTOMIZED. "));
	}

	[Fact]
	public void LocalControllerKeepsStatsAndUnlocksInPlayerPrefs()
	{
		// This uses a cleared engine and no built world, so only the local controller and
		// PlayerPrefs are involved.
		Engine.Clear();
		var local = new LocalStatsController();
		local.SetStat(StatsConfigs.MaxSpeed, 160);
		Assert.Equal(160, local.GetStatValue(StatsConfigs.MaxSpeed));
		// An unlock is stored as 1 under the achievement name plus "-completed"; 160 reaches the
		// first MaxSpeed goal but not the second.
		Assert.Equal(1, PlayerPrefs.GetInt("ACH_FEEL_THE_NEED-completed"));
		Assert.False(local.IsAchievementUnlocked(StatsConfigs.MaxSpeed.achievements[1]));
	}
}
