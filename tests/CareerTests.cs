/*
 * Exercises the career races window end to end. Each test rebuilds the world, writes stage results
 * through CareerManager, opens the logbook, then advances frames, taps named inputs and clicks
 * objects found by name, and asserts on their texts, page indices, the current selection and the
 * logs. Page indices come from Stages, which flattens a team's classes, races and tracks in order,
 * so the results written by Complete or Store decide where the book opens. Order matters: Build
 * runs first, results are stored before Open, and only a test's first Open expects the
 * championships tutorial.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using DRIVE.CarSetups.Presets;
using DRIVE.Managers;
using DRIVE.Rally.Managers;
using DRIVE.StoreSDKWrapper;
using DRIVE.StoreSDKWrapper.Core;
using DRIVE.TrackPaths;
using DRIVE.UI.Navigation.Glyphs.Core;
using DRIVE.UI.Popups;
using DRIVE.UI.Windows;
using DRIVE.UI.Windows.Career;
using DRIVE.UI.Windows.Career.Definitions;
using DRIVE.UI.Windows.Career.Logbook.Leaderboards;
using DRIVE.UI.Windows.Career.Logbook.Pages;
using DRIVE.UI.Windows.Gameplay;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The career logbook on the example's menu and stage objects: Team Benzin's pages are
// 0-1 Holzberg Cup (CL) and 2-3 Holzberg Trophy (RS).
public class CareerTests
{
	/// <summary>
	/// Holds the window's Flow task from Open until a later Back tap, so a test can check that the
	/// flow has finished; every Open overwrites it.
	/// </summary>
	UniTask flow;

	static CareerRacesWindow Window => CareerRacesWindow.Get;
	static CareerManager Career => CareerManager.Get;
	static string Player => CareerManager.GetPlayerName();
	/// <summary>
	/// Builds the expected CarKeys text; a null side leaves out the page clause, which is the form
	/// used when the playable race is not on the spread in view.
	/// </summary>
	static string Keys(string classType, string side) => $"{classType} keys #E54C19{(side == null ? "" : $" on the {side} page")}";
	/// <summary>
	/// Null when nothing is selected, thanks to the null-conditional access.
	/// </summary>
	static string Selected => EventSystem.current.currentSelectedGameObject?.name;
	/// <summary>
	/// Reports whether the page raycasts are on, that is, whether page elements take clicks.
	/// </summary>
	static bool Clickable => Window.GetComponent<PageRaycastMapper>().isEnabled;

	/// <summary>
	/// GameObject.Find sees only active objects, so a hidden or missing object makes this throw
	/// rather than return a text.
	/// </summary>
	static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

	/// <summary>
	/// Each entry pairs a race with one of its tracks, in class, race and track order, so an
	/// entry's index equals its logbook page index; team 0 gives four entries, pages 0 to 3.
	/// </summary>
	static (RaceDefinition race, TrackPathDefinition track)[] Stages(int team = 0) =>
		Career.teams[team].raceClasses.SelectMany(c => c.races).SelectMany(r => r.tracks.Select(t => (r, t.trackPathDefinition))).ToArray();

	/// <summary>
	/// Writes results for team 0 only, all in the Kauri car, and splits each time into two equal
	/// checkpoints: a time of 30 becomes 15 and 15.
	/// </summary>
	static void Store(int page, params (int id, string name, int rank, float time)[] entries) =>
		Career.StoreStageResult(Stages()[page].race, Stages()[page].track, entries.Select(e => new LeaderboardEntry { id = e.id, name = e.name, rank = e.rank, carName = "Kauri", checkpointTimes = { e.time / 2, e.time / 2 } }).ToList());

	/// <summary>
	/// Marks each listed page finished with a single player result at rank 1, with two 10-second
	/// checkpoints.
	/// </summary>
	static void Complete(int team, params int[] pages)
	{
		foreach (var (race, track) in pages.Select(p => Stages(team)[p]))
			Career.StoreStageResult(race, track, new() { new LeaderboardEntry { name = Player, rank = 1, checkpointTimes = { 10, 10 } } });
	}

	/// <summary>
	/// Wait(0.5f) runs 30 frames at the 1/60 s step, so the scene's Start calls and opening flows
	/// have settled before the test acts.
	/// </summary>
	static void Build()
	{
		World.Build();
		Engine.Wait(0.5f);
	}

	// Opens the logbook; the first time the championships tutorial shows and is closed.
	void Open(bool first = true)
	{
		flow = Window.Flow();
		// One frame lets the flow's first step run before the tutorial is checked; on later opens
		// the assertion requires that the tutorial stays hidden.
		Engine.Step();
		Assert.Equal(first, TutorialChampionshipsPopup.Get.Visible);
		if (first) World.Tap("Cancel");
		Engine.Wait(0.1f);
	}

	// The mouse: the glyph manager sees it on the next frame, then the click.
	static void Click(string name)
	{
		ReInput.UseController(ControllerType.Mouse);
		Engine.Step();
		// The click is dropped if any raycaster above the object is disabled or the button is not
		// interactable; the following step runs whatever the click queued.
		Engine.Click(GameObject.Find(name));
		Engine.Step();
	}

	[Fact]
	public void OpeningShowsTheFirstUnfinishedSpreadItsClassAndKeysAndBackCleansUp()
	{
		Build();
		// With pages 0 and 1 done, the whole Cup is finished, so the book opens on spread 2-3 and
		// the bracket marks the RS class.
		Complete(0, 0, 1);
		Open();
		Assert.Equal((2, 3), (Window.GetLeftPage().pageIndex, Window.GetRightPage().pageIndex));
		Assert.Equal(("Page 2", "Page 3"), (Text("LeftPage"), Text("RightPage")));
		Assert.Equal(("Holzberg CL", "[Holzberg RS]"), (Text("Class1"), Text("Class2")));
		Assert.Equal(("Class RS", "Team Benzin - Holzberg"), (Text("ClassBand"), Text("TeamBand")));
		Assert.Equal((Keys("RS", "left"), "Kauri (RS)"), (Text("CarKeys"), Text("CarHolder")));
		// The submit button name is empty while the logbook is open and comes back as "Submit"
		// after Back.
		Assert.Equal("", RewiredGlyphManager.Get.InputModule.submitButton);

		World.Tap("Cancel");
		// Back finishes the flow within the same tap, with no extra frames.
		Assert.True(flow.GetAwaiter().IsCompleted);
		Assert.False(Window.Visible);
		Assert.Empty(Object.FindObjectsOfType<DRIVE.UI.Windows.Career.Logbook.Pages.Controllers.PageController>());
		Assert.Equal("Submit", RewiredGlyphManager.Get.InputModule.submitButton);
		Assert.Equal("Holzberg art", HomeWindow.Get.GetComponent<Text>().text);

		Open(first: false);
		Assert.True(Window.Visible);
	}

	[Theory]
	[InlineData(0, "STA_CHAMPIONSHIP_COMPLETED_BENZIN")]
	[InlineData(1, "STA_CHAMPIONSHIP_COMPLETED_NORTHERN")]
	[InlineData(2, "STA_CHAMPIONSHIP_COMPLETED_GASSOL")]
	[InlineData(3, "STA_CHAMPIONSHIP_COMPLETED_STEEL")]
	public void CompletingTheLastRaceOfTheLastClassCountsTheTeamsChampionshipOnce(int team, string stat)
	{
		Build();
		// Selects the team's first class so that the team's own championship is the one under
		// test.
		Career.SelectRaceClass(Career.teams[team].raceClasses[0]);
		int last = Stages(team).Length - 1;
		Complete(team, Enumerable.Range(0, last).ToArray());
		Open();
		World.Tap("Cancel");
		// Finishing every stage but the last, then opening and closing, must leave every
		// championship stat at 0.
		Assert.All(StatsConfigs.Configs().Values.Where(s => s.id.StartsWith("STA_CHAMPIONSHIP")), s => Assert.Equal(0, StoreManager.Get.GetStatValue(s)));

		Complete(team, last);
		// Two opens after the final stage prove the stat is counted once, not once per open.
		for (int i = 0; i < 2; i++)
		{
			Open(first: false);
			World.Tap("Cancel");
		}
		var definition = StatsConfigs.Configs()[stat];
		Assert.Equal(1, StoreManager.Get.GetStatValue(definition));
		Assert.True(StoreManager.Get.IsAchievementUnlocked(definition.achievements[0]));
		// Across all championship stats the sum is 1, so no other team is credited.
		Assert.Equal(1, StatsConfigs.Configs().Values.Where(s => s.id.StartsWith("STA_CHAMPIONSHIP")).Sum(s => StoreManager.Get.GetStatValue(s)));
	}

	// Starting spread (even index, rounded down) and the playable page (first available not completed, else the last).
	[Theory]
	[InlineData(new int[0], 0, "CL", "left")]
	[InlineData(new[] { 0 }, 0, "CL", "right")]
	[InlineData(new[] { 0, 2 }, 0, "CL", "right")]
	[InlineData(new[] { 0, 1, 2 }, 2, "RS", "right")]
	[InlineData(new[] { 0, 1, 2, 3 }, 2, null, null)]
	public void TheBookOpensOnTheSpreadOfTheFirstUnfinishedPageWithThePlayableRacesKeys(int[] completed, int left, string classType, string side)
	{
		Build();
		// Trace for {0, 2}: page 1 is the first unfinished page, so the book opens on spread 0
		// with page 1 playable on the right; when all four are done it opens on the last spread,
		// 2, with no keys.
		Complete(0, completed);
		Open();
		Assert.Equal(left, Window.GetLeftPage().pageIndex);
		Assert.Equal(classType == null ? "" : Keys(classType, side), Text("CarKeys"));

		// Submit starts gameplay only when there is a playable race.
		World.Tap("Submit");
		Assert.Equal(classType != null, GameplayWindow.Get.Visible);
	}

	[Fact]
	public void ChoosingAClassAndTheDriveButtonTurnPagesBothWaysAndReleaseTheOldOnes()
	{
		Build();
		Open();
		// Class RS lies on spread 2-3, so the page turns from right to left; during the turn the
		// old left page and the new right page are both shown.
		Click("Class2");
		Assert.Equal("Page 2 | Page 1 turning right to left", Text("PageFlip"));
		Assert.Equal(("Page 0", "Page 3"), (Text("LeftPage"), Text("RightPage")));
		Engine.Wait(0.5f);
		Assert.Equal(("Page 2", "Page 3", ""), (Text("LeftPage"), Text("RightPage"), Text("PageFlip")));
		// Keys has no page clause because the playable page 0 is no longer in view.
		Assert.Equal(("Class RS", "[Holzberg RS]", Keys("CL", null)), (Text("ClassBand"), Text("Class2"), Text("CarKeys")));
		Assert.Equal("holzberg_rs", Career.LatestSelectedRaceClass.id);
		// The turned-away page is no longer active under that name.
		Assert.Null(GameObject.Find("Page 0"));

		// The playable race is off the spread: the drive button turns back to it, then starts it.
		World.Tap("Submit");
		Assert.Equal(("Page 0", "Page 3", "Page 2 | Page 1 turning left to right"), (Text("LeftPage"), Text("RightPage"), Text("PageFlip")));
		Engine.Wait(0.5f);
		Assert.Equal((0, "Class CL", Keys("CL", "left")), (Window.GetLeftPage().pageIndex, Text("ClassBand"), Text("CarKeys")));
		// Even counting inactive ones, only the four pages' controllers exist after turning both
		// ways.
		Assert.Equal(4, Object.FindObjectsOfType<DRIVE.UI.Windows.Career.Logbook.Pages.Controllers.PageController>(true).Length);
		World.Tap("Submit");
		Assert.True(GameplayWindow.Get.Visible);
	}

	[Fact]
	public void ChoosingAClassGoesToThePlayableRaceInItOrElseToItsFirstPage()
	{
		Build();
		var cup = Career.teams[0].raceClasses[0].races[0];
		// With two extra tracks the Cup covers pages 0 to 3 and the Trophy covers pages 4 and 5.
		cup.tracks.AddRange(new[] { "Holzberg 1b", "Holzberg 2b" }.Select(n => new RaceTrackDefinition { trackPathDefinition = new TrackPathDefinition { name = n }, reward = cup.tracks[0].reward }));
		Complete(0, 0, 1, 2);
		Open();
		Click("Class2");
		Engine.Wait(0.5f);
		// The Trophy has no playable race yet, so choosing it shows its first page, 4; the Cup
		// holds the playable page 3, so choosing it shows spread 2.
		Assert.Equal(4, Window.GetLeftPage().pageIndex);
		Click("Class1");
		Engine.Wait(0.5f);
		Assert.Equal(2, Window.GetLeftPage().pageIndex);
		World.Tap("Cancel");

		Complete(0, 3);
		Open(first: false);
		// Once page 3 is done, the playable page 4 is where the book opens, and the Cup, with
		// nothing playable left, goes to its first page, 0.
		Assert.Equal(4, Window.GetLeftPage().pageIndex);
		Click("Class1");
		Engine.Wait(0.5f);
		Assert.Equal(0, Window.GetLeftPage().pageIndex);
	}

	// The playable stage after its loading: the countdown, the physics moves the scene's car along the road, the
	// finish, back in the book the reward is closed.
	static void DriveStage(int page)
	{
		Assert.True(GameplayWindow.Get.Visible);
		// 3.1 s covers the countdown; each waypoint then gets one frame with the car placed on it,
		// and 5.5 s lets the finish play out until the window closes.
		Engine.Wait(3.1f);
		foreach (var waypoint in Stages()[page].track.waypoints)
		{
			GameObject.Find("Car(Clone)").transform.position = waypoint;
			Engine.Step();
		}
		Engine.Wait(5.5f);
		Assert.False(GameplayWindow.Get.Visible);
		Assert.Equal("New car unlocked: Kauri", Text("RewardPopup"));
		World.Tap("Cancel");
		Engine.Wait(0.1f);
	}

	[Fact]
	public void TheWholeBookIsDrivenStageByStageEachStoredAndRewardedOnceAndReopeningCountsTheChampionship()
	{
		Build();
		Open();
		// Holding Submit for one frame shows the loading window with the first car preset chosen,
		// and releasing it moves on to the stage.
		ReInput.Press("Submit");
		Engine.Step();
		Assert.True(GameLoadingWindow.Get.Visible);
		Assert.Same(CarPresetsManager.Get.presets[0], CarPresetsManager.Get.SelectedPreset);
		ReInput.Release("Submit");
		Engine.Step();
		Assert.False(GameLoadingWindow.Get.Visible);
		DriveStage(0);
		Assert.StartsWith("CL Holzberg Cup: Holzberg 1 - completed, P1 ", Text("Page 0"));
		Assert.Equal(("CL Holzberg Cup: Holzberg 2 - playable", Keys("CL", "right")), (Text("Page 1"), Text("CarKeys")));
		Assert.NotNull(GameObject.Find("RaceLeaderboard 1"));
		Assert.Equal(("button.drive", "button.back"), (Text("Drive"), Text("Back")));
		Assert.Equal("Holzberg art, Holzberg Cup", HomeWindow.Get.GetComponent<Text>().text);

		Click("Reward 0");
		Assert.Equal("Reward: Kauri", Text("RewardPopup"));
		// Opening the reward popup by clicking adds no second unlock.
		Assert.Single(World.Logs, "[Career] Reward unlocked: Kauri");
		World.Tap("Cancel");

		for (int page = 1; page < 4; page++)
		{
			World.Tap("Submit");
			DriveStage(page);
		}
		// Four stages give exactly four stored results and four reward unlocks: one of each per
		// stage.
		Assert.Equal((4, 4), (World.Logs.Count(l => l.StartsWith("[Career] Stage result stored")), World.Logs.Count(l => l == "[Career] Reward unlocked: Kauri")));
		var championship = StatsConfigs.Configs()["STA_CHAMPIONSHIP_COMPLETED_BENZIN"];
		// Reopening twice keeps the championship stat at 1 and logs the achievement only once.
		for (int i = 0; i < 2; i++)
		{
			World.Tap("Cancel");
			Open(first: false);
			Assert.Equal(1, StoreManager.Get.GetStatValue(championship));
		}
		Assert.Single(World.Logs, "[GOG] Achievement unlocked: " + championship.achievements[0].id);
	}

	[Fact]
	public void BackWhileLoadingIsDroppedAndBackDuringTheStageRetiresItWithNothingStored()
	{
		Build();
		Open();
		ReInput.Press("Submit");
		Engine.Step();
		ReInput.Release("Submit");
		// This Back arrives while loading and is ignored: gameplay still starts.
		World.Tap("Cancel");
		Assert.True(GameplayWindow.Get.Visible);
		Engine.Wait(3.1f);
		// The car is left partway along the road, at waypoint 4, before it retires.
		GameObject.Find("Car(Clone)").transform.position = Stages()[0].track.waypoints[4];
		Engine.Step();
		World.Tap("Cancel");
		Engine.Wait(0.1f);
		Assert.False(GameplayWindow.Get.Visible);
		// Retiring stores nothing: page 0 stays playable, has no race leaderboard, and no
		// exception was logged.
		Assert.Equal("CL Holzberg Cup: Holzberg 1 - playable", Text("Page 0"));
		Assert.Null(GameObject.Find("RaceLeaderboard 0"));
		Assert.DoesNotContain(World.Logs, l => l.Contains("Exception"));
	}

	[Fact]
	public void EachPageElementOpensItsPopupAndRestoresTheBarsAndSelection()
	{
		Build();
		// Pages 0 to 2 are done, so spread 2-3 shows page 2's finished elements and page 3's
		// wishlist.
		Complete(0, 0, 1, 2);
		Open();
		foreach (var (element, popup, content) in new[]
		{
			("Photo 2", "PhotoPopup", "Photo taken 20"), ("Reward 2", "RewardPopup", "New car unlocked: Kauri"),
			("TrackLeaderboard 2", "LeaderboardPopup", "RS leaderboard\n1. " + Player), ("RaceLeaderboard 2", "LeaderboardPopup", "RS leaderboard\n1. " + Player),
			("Wishlist 3", "WishlistPopup", "More championships are coming. Wishlist now!")
		})
		{
			Click(element);
			Assert.StartsWith(content, Text(popup));
			// The Drive label is empty while a popup is up, and page raycasts stay on only behind
			// the reward popup.
			Assert.Equal(("", element.StartsWith("Reward")), (Text("Drive"), Clickable));
			World.Tap("Cancel");
			Assert.Null(GameObject.Find(popup));
			Assert.Equal(("button.drive", "button.back", true), (Text("Drive"), Text("Back"), Clickable));
			// After a popup closes the selection returns to the element that opened it, except for
			// the wishlist, which gives the selection to TrackLeaderboard 2.
			Assert.Equal(element == "Wishlist 3" ? "TrackLeaderboard 2" : element, Selected);
		}

		// An empty leaderboard opens nothing, and the window is restored all the same.
		Click("TrackLeaderboard 3");
		Assert.False(LeaderboardPopup.Get.Visible);
		Assert.Equal(("button.drive", "TrackLeaderboard 3"), (Text("Drive"), Selected));
	}

	[Fact]
	public void TheTrackLeaderboardListsByRankAndTheRaceOneBySummedStageTimes()
	{
		Build();
		Complete(0, 0, 1);
		Store(2, (0, "A. Rival", 2, 30), (1, "B. Rival", 3, 40), (0, Player, 1, 20));
		Store(3, (0, "C. Rival", 1, 10), (1, "D. Rival", 2, 25), (0, Player, 3, 50));
		Open();
		Click("TrackLeaderboard 2");
		// The track board sorts by stored rank, and times show with two decimals.
		Assert.Equal($"RS leaderboard\n1. {Player} Kauri 20.00\n2. A. Rival Kauri 30.00\n3. B. Rival Kauri 40.00", Text("LeaderboardPopup"));
		World.Tap("Cancel");
		Click("RaceLeaderboard 3");
		// Race totals add both stages: 30 + 10 = 40 for A. Rival, 40 + 25 = 65 for B. Rival, and
		// 20 + 50 = 70 for the player, listed lowest first.
		Assert.Equal($"RS leaderboard\n1. A. Rival Kauri 40.00\n2. B. Rival Kauri 65.00\n3. {Player} Kauri 70.00", Text("LeaderboardPopup"));
	}

	[Fact]
	public void WithAGamepadPagesTakeNoClicksAndEachControllerChangeReselectsThePageElement()
	{
		Build();
		Complete(0, 0);
		Open();
		ReInput.UseController(ControllerType.Joystick);
		Engine.Step();
		// On a gamepad the page raycasts go off and the first page element is selected.
		Assert.Equal((false, "TrackLeaderboard 0"), (Clickable, Selected));
		// The mouse click is dropped because the page raycaster is off.
		Engine.Click(GameObject.Find("TrackLeaderboard 0"));
		Engine.Step();
		Assert.False(LeaderboardPopup.Get.Visible);

		EventSystem.current.SetSelectedGameObject(null);
		// Changing to another joystick, with a different name and id, counts as a controller
		// change and restores the cleared selection.
		ReInput.UseController(ControllerType.Joystick, "Racing Wheel", 2);
		Engine.Step();
		Assert.Equal("TrackLeaderboard 0", Selected);

		Click("TrackLeaderboard 0");
		Assert.True(LeaderboardPopup.Get.Visible);
	}

	// Scene order: the bar buttons, Class1, Class2, then page 0's elements; the south button opens or chooses the selected one.
	[Fact]
	public void WithAGamepadTheSelectionMovesAndTheSouthButtonOpensOrChoosesTheSelectedElement()
	{
		Build();
		Complete(0, 0);
		Open();
		ReInput.UseController(ControllerType.Joystick);
		Engine.Step();
		// Trace from TrackLeaderboard 0: +1 gives RaceLeaderboard 0, -1 goes back, +2 gives Photo
		// 0, +1 gives Reward 0, and -4 reaches Class2.
		foreach (var (steps, element, popup) in new[] { (1, "RaceLeaderboard 0", null), (-1, "TrackLeaderboard 0", "LeaderboardPopup"), (2, "Photo 0", "PhotoPopup"), (1, "Reward 0", "RewardPopup"), (-4, "Class2", null) })
		{
			for (int i = 0; i < System.Math.Abs(steps); i++)
			{
				// Each move sets the axis for one frame and then zeroes it for the next, so every
				// pass counts as one separate step.
				ReInput.SetAxis("Horizontal", steps);
				Engine.Step();
				ReInput.SetAxis("Horizontal", 0);
				Engine.Step();
			}
			// While an element is selected with a gamepad, the Drive label reads button.select.
			Assert.Equal((element, "button.select"), (Selected, Text("Drive")));
			if (popup == null) continue;
			World.Tap("Submit");
			Assert.True(GameObject.Find(popup));
			World.Tap("Cancel");
			Assert.Equal(element, Selected);
		}

		// Pressing Submit on Class2 chooses the RS class, which turns the book to spread 2.
		World.Tap("Submit");
		Engine.Wait(0.5f);
		Assert.Equal((2, "[Holzberg RS]"), (Window.GetLeftPage().pageIndex, Text("Class2")));
	}
}
