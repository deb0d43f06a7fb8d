/*
 * Exercises the gameplay manager, the input manager and the HUD of a built example world,
 * advancing frame by frame. Start builds the world and initialises a stage. Drive and Put teleport
 * the car and step the engine, so the per-frame tracking sees each position. Private HUD and car
 * state is read by reflection through Field. Because Said counts every log since the build, a
 * count includes calls made earlier in the same test.
 */
using System.Linq;
using System.Reflection;
using DRIVE.CarSetups.Presets;
using DRIVE.Managers;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events.Gameplay;
using DRIVE.Rally.Camera;
using DRIVE.Rally.Car;
using DRIVE.Rally.Input;
using DRIVE.Rally.Managers;
using DRIVE.TrackPaths;
using DRIVE.UI.Windows.Gameplay;
using NWH.VehiclePhysics2;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// The stage run and driving input on the example's objects.
public class StageTests
{
	static GameplayManager Manager => GameplayManager.Get;
	static GameplayInputManager Input => GameplayInputManager.Get;
	static CarController Car => Manager.CurrentCarController;
	static VehicleController Vehicle => Car.GetComponent<VehicleController>();
	static GameplayWindow Hud => GameplayWindow.Get;
	/// <summary>
	/// This is the first track of the first race in the career data; its first waypoint is where
	/// the car spawns and resets.
	/// </summary>
	static TrackPathDefinition Holzberg => CareerManager.Get.teams[0].raceClasses[0].races[0].tracks[0].trackPathDefinition;

	// Twelve waypoints 50 m apart along z, the finish at the last.
	static TrackPathDefinition Straight(float distance = 550) => new TrackPathDefinition
	{
		name = "Straight", distance = distance, checkpoints = { 11 },
		waypoints = Enumerable.Range(0, 12).Select(i => new Vector3(0, 0, 50 * i)).ToList()
	};

	/// <summary>
	/// Insta.Init fills fields marked InstaBind, so a test can raise events on the controller the
	/// stage listens to.
	/// </summary>
	class Events
	{
		[InstaBind] public DRIVE.Metagame.Core.Controller controller;
	}

	// A stage after its loading screen, the HUD shown.
	static void Start(TrackPathDefinition track = null, bool preset = true, bool hud = true)
	{
		World.Build();
		// A null track falls back to Holzberg inside this helper, so Init always gets a track from
		// here; calling Init with null directly keeps the loaded road instead.
		Manager.Init(preset ? CarPresetsManager.Get.SelectedPreset : null, track ?? Holzberg);
		// Tests that start with the HUD hidden call Hud.Flow themselves to run the race start.
		Hud.gameObject.SetActive(hud);
		Engine.Step();
	}

	static int Said(string line) => World.Logs.Count(l => l.StartsWith("[Copilot] " + line));

	/// <summary>
	/// Reads a private instance field by reflection; a name with no matching non-public instance
	/// field on the runtime type fails with an exception.
	/// </summary>
	static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

	static float Progress => Field<float>(Hud, "progress");

	static bool WrongWay => Field<bool>(Hud, "wrongWayVisible");

	/// <summary>
	/// Each listed waypoint gets its own engine step, so tracking sees every position in order; one
	/// more step follows the last.
	/// </summary>
	static void Drive(TrackPathDefinition track, params int[] waypoints)
	{
		foreach (int i in waypoints)
		{
			Car.transform.position = track.waypoints[i];
			Engine.Step();
		}
		Engine.Step();
	}

	/// <summary>
	/// Here x is the sideways distance from the straight tracks' line and z the distance along it;
	/// one step lets the off-road check see the new position.
	/// </summary>
	static void Put(float x, float z)
	{
		Car.transform.position = new Vector3(x, 0, z);
		Engine.Step();
	}

	[Fact]
	public void PresetStartSpawnsCarGhostCameraRivalsAndStartsTiming()
	{
		World.Build();
		// With ghost replay saved as 0, the ghost's body stays inactive, as checked below.
		PlayerPrefs.SetInt("settings:ghostReplay", 0);
		var preset = CarPresetsManager.Get.SelectedPreset = CarPresetsManager.Get.presets[2];
		Manager.Init(preset, Holzberg);
		Engine.Step();

		Assert.True(Car.transform.position == Holzberg.waypoints[0]);
		Assert.Same(preset.carSetupDefinition, Manager.CarSetup);
		Assert.False(Manager.GhostCarPlayback.transform.GetChild(0).gameObject.activeSelf);
		// The camera starts at the car's first offset, rotated into the car's frame.
		Assert.True(Object.FindObjectOfType<CameraCarFollower>().transform.position == Car.transform.position + Car.transform.rotation * Car.CameraSetup.offsets[0]);
		var entries = Manager.trackTimes.entries;
		// Eleven rivals take ids 0 to 10, each in class XR with two splits, and the player's entry
		// is appended as the twelfth.
		Assert.Equal(Enumerable.Range(0, 11), entries.Take(11).Select(e => e.id));
		Assert.All(entries.Take(11), e => Assert.Equal(("XR", 2), (e.className, e.checkpointTimes.Count)));
		Assert.Same(Manager.playerLeaderboardEntry, entries[11]);
		// Reaching waypoint 4 passes the first checkpoint: the copilot line is said once and one
		// split is recorded.
		Drive(Holzberg, 2, 4);
		Assert.Equal(1, Said("left 3"));
		Assert.Single(Manager.playerLeaderboardEntry.checkpointTimes);
	}

	[Fact]
	public void NoPresetStartTakesTheSceneCarsAndCarChangeCyclesThem()
	{
		Start(preset: false);
		Assert.Equal("Kauri", Manager.CarSetup.name);
		var first = Car;
		// Changing car destroys the previous car object, so after a step Unity's null check on
		// first gives false.
		Manager.OnCarChangeEvent();
		Engine.Step();
		Assert.False(first);
		Assert.Equal("Vesper", Manager.CarSetup.name);
		// With two scene cars, a second change wraps back to Kauri, even without a step.
		Manager.OnCarChangeEvent();
		Assert.Equal("Kauri", Manager.CarSetup.name);

		// No track keeps the loaded road, and the rivals are built on it.
		Manager.Init(CarPresetsManager.Get.SelectedPreset, null);
		Assert.All(Manager.trackTimes.entries.Take(11), e => Assert.Equal(2, e.checkpointTimes.Count));
		// With a preset selected, changing car leaves the same car in place.
		var presetCar = Car;
		Manager.OnCarChangeEvent();
		Assert.Same(presetCar, Car);
	}

	[Fact]
	public void DrivingInputReachesTheCarEachFrameByDevice()
	{
		Start();
		ReInput.SetAxis("Throttle", 0.8f);
		ReInput.Press("Handbrake");
		Engine.Step();
		// The held handbrake reads as a full 1.
		Assert.Equal((0.8f, 0f, 1f), (Vehicle.throttle, Vehicle.brakes, Vehicle.handbrake));
		ReInput.SetAxis("Brake", 0.5f);
		ReInput.Release("Handbrake");
		Engine.Step();
		// Throttle reads 0 although its axis still holds 0.8, because a nonzero Brake suppresses
		// it.
		Assert.Equal((0f, 0.5f, 0f), (Vehicle.throttle, Vehicle.brakes, Vehicle.handbrake));

		ReInput.SetAxis("Steering", 1f);
		Engine.Step();
		// Keyboard steering ramps toward its target: one frame gives about 0.1, and two seconds
		// reach full lock.
		Assert.InRange(Vehicle.steering, 0.05f, 0.15f);
		Engine.Wait(2);
		Assert.Equal(1f, Vehicle.steering, 3);
		ReInput.UseController(ControllerType.Joystick);
		ReInput.SetAxis("Steering", 0.55f);
		Engine.Wait(2);
		// A plain joystick maps 0.55 to 0.3.
		Assert.Equal(0.3f, Vehicle.steering, 3);
		ReInput.UseController(ControllerType.Joystick, "Racing Wheel", 2);
		Engine.Step();
		// A racing wheel maps the same 0.55 to 0.5 within one step, with no ramp.
		Assert.Equal(0.5f, Vehicle.steering, 3);

		Input.inputEnabled = false;
		Engine.Step();
		// With input disabled, brakes read 0, yet the Brake axis still holds throttle at 0.
		Assert.Equal((0f, 0f), (Vehicle.throttle, Vehicle.brakes));
		ReInput.SetAxis("Brake", 0f);
		Engine.Step();
		// With only intro input left on, throttle still passes once the brake is released.
		Assert.Equal(0.8f, Vehicle.throttle);
		Input.introInputEnabled = false;
		Engine.Step();
		// With intro input also off, throttle is cut and the handbrake is held at 1, although its
		// button was released.
		Assert.Equal((0f, 1f), (Vehicle.throttle, Vehicle.handbrake));
	}

	[Fact]
	public void SteeringDeadzoneIsCutAndTheRestRescaledKeepingTheSign()
	{
		Start();
		ReInput.UseController(ControllerType.Joystick, "Racing Wheel", 2);
		// Every pair fits a cut of 0.1 followed by rescaling: (0.55 − 0.1) / 0.9 = 0.5, 0.09 falls
		// inside the cut and gives 0, and the sign carries through.
		foreach (var (input, steering) in new[] { (0.09f, 0f), (0.55f, 0.5f), (-0.55f, -0.5f), (-1f, -1f) })
		{
			ReInput.SetAxis("Steering", input);
			Engine.Step();
			Assert.Equal(steering, Vehicle.steering, 3);
		}
	}

	[Fact]
	public void CarButtonsGoFromTheDeviceThroughEventsToCarCameraAndQuality()
	{
		Start(hud: false);
		var flow = Hud.Flow();
		World.Tap("GearUp");
		// The first GearUp takes the car from 0 to 1 even before the wait.
		Assert.Equal(1, Vehicle.gear);
		Engine.Wait(3);
		World.Tap("GearUp");
		Assert.Equal(2, Vehicle.gear);
		World.Tap("GearDown");
		Assert.Equal(1, Vehicle.gear);
		World.Tap("Change Camera");
		World.Tap("Change Camera");
		World.Tap("Change Camera");
		// After three camera changes, the inside sounds are on and the outside sounds are off.
		Assert.Equal((true, false), (Field<GameObject>(Car, "insideSounds").activeSelf, Field<GameObject>(Car, "outsideSounds").activeSelf));
		World.Tap("Change Quality");
		Assert.Equal(0, QualitySettings.GetQualityLevel());

		Put(4, 60);
		// Together with the next test, this bounds the hold: release at 1.4 s cancels the reset,
		// and 1.6 s held fires it.
		ReInput.Press("Car Reset");
		Engine.Wait(1);
		Assert.True(Field<bool>(Hud, "resetTimerVisible"));
		Assert.Equal(4f, Car.transform.position.x);
		Engine.Wait(0.6f);
		Assert.True(Car.transform.position == Holzberg.waypoints[0]);
		Assert.False(Field<bool>(Hud, "resetTimerVisible"));
	}

	[Fact]
	public void ReleasingCarResetEarlyCancelsIt()
	{
		Start();
		Put(4, 60);
		Manager.OnResetCarEvent();
		Engine.Wait(1.4f);
		Manager.OnResetCarEndEvent();
		Engine.Wait(1);
		Assert.Equal(4f, Car.transform.position.x);
		Assert.False(Field<bool>(Hud, "resetTimerVisible"));
		// Passing true resets at once, with no hold.
		Manager.OnResetCarEvent(true);
		Assert.True(Car.transform.position == Holzberg.waypoints[0]);
	}

	[Fact]
	public void RaceStartTurnsInputOnAndTheFinishEndsFiveSecondsLater()
	{
		Start(hud: false);
		// This drive happens before Flow starts, so after the start the car is back at the first
		// waypoint with no splits.
		Drive(Holzberg, 2, 4);
		var flow = Hud.Flow();
		Engine.Step();
		Assert.Equal((false, true), (Input.inputEnabled, Input.introInputEnabled));
		Engine.Wait(3);
		Assert.True(Input.inputEnabled);
		Assert.True(Car.transform.position == Holzberg.waypoints[0]);
		Assert.Empty(Manager.playerLeaderboardEntry.checkpointTimes);

		Drive(Holzberg, 2, 4, 6, 8);
		// The count of 2 includes the call from the drive before Flow.
		Assert.Equal(2, Said("left 3"));
		Assert.False(Input.inputEnabled);
		Assert.Contains(World.Logs, l => l.StartsWith("[Checkpoints] Timer stopped"));
		Engine.Wait(4.9f);
		Assert.False(Manager.RaceEnded);
		Engine.Wait(0.2f);
		// The end comes between 4.9 and 5.1 s after the finish; it also completes the HUD flow and
		// hides the HUD.
		Assert.True(Manager.RaceEnded && flow.GetAwaiter().IsCompleted && !Hud.Visible);
		// All twelve entries, player included, receive distinct ranks 1 to 12.
		Assert.Equal(Enumerable.Range(1, 12), Manager.trackTimes.entries.Select(e => e.rank).OrderBy(r => r));
	}

	[Fact]
	public void AForcedEndEndsAtOnceWithThePlayerLast()
	{
		Start(hud: false);
		var flow = Hud.Flow();
		Engine.Wait(3);
		var events = new Events();
		Insta.Init(events);
		events.controller.RaiseEvent(new EndRaceEvent { forced = true });
		Engine.Step();
		Assert.True(Manager.RaceEnded && flow.GetAwaiter().IsCompleted);
		// A forced end ranks the player 12th of 12.
		Assert.Equal(12, Manager.playerLeaderboardEntry.rank);
	}

	[Fact]
	public void StageTrackingWarnsOfWrongWayPutsBackOffRoadCarsAndAdvancesProgress()
	{
		Start();
		Engine.Wait(3);
		Drive(Holzberg, 2);
		Assert.Equal(50f / 208f, Progress, 4);
		Drive(Holzberg, 4, 5);
		Engine.Wait(3.1f);
		// From waypoint 5 back to 1 is four backward steps, more than three, so one wrong-way call
		// is made.
		Drive(Holzberg, 4, 3, 2, 1);
		Assert.Equal(1, Said("WrongWay"));
		Assert.True(WrongWay);
		Engine.Wait(3.1f);
		// The warning clears only after the 3.1 s wait, on a forward step.
		Drive(Holzberg, 2);
		Assert.False(WrongWay);

		Put(-15, 50);
		Engine.Wait(1);
		Assert.Equal(1, Said("OffRoad"));
		Engine.Wait(4.1f);
		// About 5 s off the road puts the car back on waypoint 2 and shows one 5 s penalty.
		Assert.True(Car.transform.position == Holzberg.waypoints[2]);
		Assert.Equal(1, Field<int>(Hud, "penaltiesShown"));
		Assert.Contains("[Checkpoints] Penalty +5s", World.Logs);
		Put(5, 60);
		// GivePenalty returns the car to the same waypoint at once and shows a second penalty.
		Manager.GivePenalty();
		Assert.True(Car.transform.position == Holzberg.waypoints[2]);
		Assert.Equal(2, Field<int>(Hud, "penaltiesShown"));
	}

	[Fact]
	public void WrongWayNeedsMoreThanThreeBackwardStepsAndRepeatsAtMostEvery3s()
	{
		var track = Straight();
		Start(track);
		Drive(track, 1, 2, 3, 4, 5, 6, 7, 8);
		Engine.Wait(3.1f);
		Drive(track, 7, 6, 5);
		// Three backward steps, 7, 6 and 5, are not enough to warn.
		Assert.Equal(0, Said("WrongWay"));
		Drive(track, 4, 3);
		Assert.Equal(1, Said("WrongWay"));
		Engine.Wait(3.1f);
		Drive(track, 2);
		// Once 3 s have passed, a single further backward step warns again.
		Assert.Equal(2, Said("WrongWay"));
		// One forward step does not clear the warning; after the 3.1 s wait, the next forward step
		// does.
		Drive(track, 3);
		Assert.True(WrongWay);
		Engine.Wait(3.1f);
		Drive(track, 4);
		Assert.False(WrongWay);
		Engine.Wait(3.1f);
		Drive(track, 3, 2, 1);
		// From 4 back to 1 is only three steps, so no new warning is made.
		Assert.Equal(2, Said("WrongWay"));
	}

	[Fact]
	public void OffRoadBeyond12mReactsAndPutsBackAfter5sOrAtOnceBeyond20m()
	{
		var track = Straight();
		Start(track);
		Put(11, 50);
		Engine.Wait(1);
		// 11 m is within the 12 m limit.
		Assert.Equal(0, Said("OffRoad"));
		Put(13, 50);
		// At 13 m, the call comes on the first frame.
		Assert.Equal(1, Said("OffRoad"));
		Engine.Wait(4.8f);
		// With Put's step added, the car is still off the road just before 5 s, then put back.
		Assert.Equal(13f, Car.transform.position.x);
		Engine.Wait(0.2f);
		Assert.Equal(0f, Car.transform.position.x);

		Put(13, 50);
		Engine.Wait(4);
		Put(0, 50);
		Put(13, 50);
		// Coming back on the road restarts the count, so two 4 s spells off the road never trigger
		// a put-back.
		Engine.Wait(4);
		Assert.Equal(13f, Car.transform.position.x);
		Put(21, 50);
		// Beyond 20 m the put-back is immediate.
		Assert.Equal(0f, Car.transform.position.x);
		Assert.Equal(2, World.Logs.Count(l => l.StartsWith("[Checkpoints] Penalty")));
	}

	[Fact]
	public void ProgressCountsEachNewStretchOnceAndStopsAtOne()
	{
		var track = Straight(300);
		Start(track);
		// Going back and forth over 1 and 2 counts those two 50 m stretches once: 100 / 300.
		Drive(track, 1, 2, 1, 2);
		Assert.Equal(100f / 300f, Progress, 4);
		// Jumping to 4 also counts the skipped stretch: 4 × 50 = 200.
		Drive(track, 4);
		Assert.Equal(200f / 300f, Progress, 4);
		Drive(track, 5, 6, 7);
		// Waypoint 7 would be 350 m, but progress stops at 1.
		Assert.Equal(1f, Progress);
	}

	[Fact]
	public void BestCheckpointTimeSumsTheBestRivalsSplitsAndResetClearsThePlayers()
	{
		Start();
		var best = Manager.trackTimes.entries.Take(11).OrderBy(e => e.checkpointTimes.Sum()).First();
		// Asking for n splits sums the first n splits of the rival with the lowest total; n = 0
		// gives 0.
		Assert.Equal(0f, Manager.GetBestCheckpointTime(0));
		Assert.Equal(best.checkpointTimes[0], Manager.GetBestCheckpointTime(1), 4);
		Assert.Equal(best.checkpointTimes.Sum(), Manager.GetBestCheckpointTime(2), 4);
		Drive(Holzberg, 2, 4);
		Assert.Single(Manager.playerLeaderboardEntry.checkpointTimes);
		// Only the player's splits are cleared.
		Manager.ResetPlayerTimes();
		Assert.Empty(Manager.playerLeaderboardEntry.checkpointTimes);
	}

	[Fact]
	public void TheBestRivalIsTheLowestTotalNotTheFastestSplit()
	{
		Start();
		var entries = Manager.trackTimes.entries;
		entries.ForEach(e => e.checkpointTimes = new() { 30, 30 });
		entries[3].checkpointTimes = new() { 10, 55 };
		entries[7].checkpointTimes = new() { 25, 30 };
		Manager.playerLeaderboardEntry.checkpointTimes = new() { 1, 1 };
		// Rival 3 has the fastest first split, 10, but a total of 65; rival 7's total of 55 is the
		// lowest, so its 25 is used, and the player's entry is ignored.
		Assert.Equal(25f, Manager.GetBestCheckpointTime(1));
		// Asking for more splits than the two that exist gives rival 7's whole total of 55.
		Assert.Equal(55f, Manager.GetBestCheckpointTime(5));
	}

	[Fact]
	public void PauseAndSettingsCalls()
	{
		Start();
		var mixer = Field<AudioMixer>(Manager, "mixer");
		Manager.PauseGame(true);
		mixer.GetFloat("SFX", out float sfx);
		mixer.GetFloat("VoiceOvers", out float voiceOvers);
		// Pausing stops time and drops the SFX and VoiceOvers groups to −80 dB.
		Assert.Equal((0f, -80f, -80f), (Time.timeScale, Mathf.Round(sfx), Mathf.Round(voiceOvers)));
		Assert.False(Field<GameObject>(Car, "wheelSounds").activeSelf);
		Manager.PauseGame(false);
		mixer.GetFloat("SFX", out sfx);
		// Unpausing restores a time scale of 1 and 0 dB for SFX.
		Assert.Equal((1f, 0f), (Time.timeScale, sfx));
		Assert.True(Field<GameObject>(Car, "wheelSounds").activeSelf);

		var ghostBody = Manager.GhostCarPlayback.transform.GetChild(0).gameObject;
		Manager.ToggleGhost(false);
		Assert.False(ghostBody.activeSelf);
		Manager.OnSloMoEvent();
		// Slow motion toggles the time scale between 0.2 and 1.
		Assert.Equal(0.2f, Time.timeScale);
		Manager.OnSloMoEvent();
		Assert.Equal(1f, Time.timeScale);
		Manager.OnChangeDiffEvent();
		Assert.True(Vehicle.differentialLocked);

		Input.SetSensitivity(0f);
		ReInput.SetAxis("Steering", 1f);
		Engine.Wait(1);
		// A sensitivity of 0 keeps steering at 0, even after a second at full input.
		Assert.Equal(0f, Vehicle.steering);
		Input.SetSensitivity(2f);
		Engine.Step();
		// A sensitivity of 2 passes 0.1 in one step, while the default gives about 0.1.
		Assert.True(Vehicle.steering > 0.1f);
	}

	[Fact]
	public void SavedVolumesBecomeDecibelsWithSilenceFlooredAtMinus80()
	{
		Start();
		var mixer = Field<AudioMixer>(Manager, "mixer");
		PlayerPrefs.SetFloat("settings:sfxAudio", 50);
		PlayerPrefs.SetFloat("settings:voiceOverAudio", 0);
		Manager.MuteSfxAndVoiceOvers(false, false);
		mixer.GetFloat("SFX", out float sfx);
		mixer.GetFloat("VoiceOvers", out float voiceOvers);
		// A saved 50 out of 100 becomes 20·log10(0.5) ≈ −6.02 dB.
		Assert.Equal(-6.02f, sfx, 2);
		// A saved 0 would be minus infinity in decibels, so it is floored at −80.
		Assert.Equal(-80f, voiceOvers, 3);
	}

	[Fact]
	public void OnlyTheLastActiveJoystickRumblesScaledByTheRandomFactor()
	{
		Start();
		var pads = ReInput.players.GetPlayer(0).controllers.Joysticks;
		pads[0].SetVibration(0, 1f);
		ReInput.UseController(ControllerType.Joystick, null, 1);
		Engine.Step();
		Input.SetGamepadVibration(1f, 0.5f);
		// Pad 0, set rumbling beforehand, is zeroed once pad 1 becomes the active one.
		Assert.Equal((0f, 0f), (pads[0].GetVibration(0), pads[0].GetVibration(1)));
		Assert.InRange(pads[1].GetVibration(0), 0.3f, 1f);
		// Both motors share one random factor, so motor 1, given half the strength, reads half of
		// motor 0.
		Assert.Equal(pads[1].GetVibration(0) / 2, pads[1].GetVibration(1), 4);
		ReInput.UseController(ControllerType.Keyboard);
		Engine.Step();
		Input.SetGamepadVibration(1f, 1f);
		// While the keyboard is in use, no pad rumbles.
		Assert.Equal((0f, 0f), (pads[1].GetVibration(0), pads[1].GetVibration(1)));
	}
}
