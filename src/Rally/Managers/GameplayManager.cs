/*
 * Runs one race session. Init spawns the selected car, the ghost playback and the camera setup at
 * the track spawn point, then starts checkpoints and pacenotes. The start and end race events
 * reset the race or freeze the input flags on GameplayInputManager. While input is enabled, each
 * Update asks the track path for the nearest waypoint and the distance from the road. From these
 * it flags wrong-way driving, resets the car after long or far off-road trips, and adds the
 * straight-line distance between newly reached waypoints to checkpoint progress. It also routes
 * gear, camera, car-swap, quality, slow-motion and reset events, handles pausing and mixer
 * volumes, and builds a local leaderboard used for best checkpoint split times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DRIVE.Caching;
using DRIVE.CarSetups.Definitions;
using DRIVE.CarSetups.Presets;
using DRIVE.Checkpoints;
using DRIVE.Copilot;
using DRIVE.Managers;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events.Gameplay;
using DRIVE.Pacenotes;
using DRIVE.Rally.Camera;
using DRIVE.Rally.Car;
using DRIVE.Rally.Input;
using DRIVE.TrackPaths;
using DRIVE.UI.Core;
using DRIVE.UI.Windows;
using DRIVE.UI.Windows.Career.Logbook.Leaderboards;
using DRIVE.UI.Windows.Gameplay;
using DRIVE.Util;
using DRIVE.Utils;
using NWH.VehiclePhysics2;
using UnityEngine;
using UnityEngine.Audio;

namespace DRIVE.Rally.Managers
{
	public class GameplayManager : MonoBehaviourSingleton<GameplayManager>
	{
		[Header("Cars")]
		[SerializeField] private CarController[] availableCars = default;
		[SerializeField] private GhostCarPlayback ghostCarPlaybackPrefab = default;

		public CarController CurrentCarController { get; private set; }

		public GhostCarPlayback GhostCarPlayback { get; private set; }

		public GameResources resources;
		public TrackPathController trackPathController;

		private GameObject ghostBody = null;
		/// <summary>
		/// Index into availableCars, used only when Init gets no preset; OnCarChangeEvent advances
		/// it.
		/// </summary>
		private int currentCar = 0;
		[SerializeField] private AudioMixer mixer;

		private PresetConfig currentCarPresetConfig;
		private TrackPathDefinition currentTrackPathDefinition;
		[SerializeField] private int currentWaypoint = 0;
		[SerializeField] private float distanceToRoad = 0f;
		[SerializeField] private bool carOnTrack = true;
		private float timeAwayFromRoad = 0f;
		/// <summary>
		/// Drops by one each frame the nearest waypoint index moves backwards and is reset to 0
		/// when it moves forward; once it falls below -3, on the fourth backward frame, the
		/// wrong-way warning may fire.
		/// </summary>
		private float wrongWay = 0f;
		/// <summary>
		/// Minimum number of seconds between wrong-way callouts; wrongWayTime is shared by showing
		/// and hiding the warning, so both respect the same cooldown.
		/// </summary>
		private float wrongThreshold = 3f;
		private float wrongWayTime = 0f;
		private float resetTimer;

		public CameraCarFollower CurrentCameraFollower { get; private set; }

		public CarSetupDefinition CarSetup => CurrentCarController.CarSetup;
		public TestCanvas TestCanvas { get; private set; }
		public float CurrentWaypoint => currentWaypoint;
		public float DistanceToRoad => distanceToRoad;
		public TrackPathDefinition.TrackTimes trackTimes;
		public PlayerLeaderboardEntry playerLeaderboardEntry;
		[SerializeField] private bool raceEnded = false;
		public bool RaceEnded => raceEnded;

		[SerializeField] CarController carControllerPrefab;

		void Start()
		{
			Insta.Init(this);
		}

		/// <summary>
		/// Order matters: trackPathController.Init must run first, because the null-path fallback
		/// and InitLocalTrackTimes both read the controller's current track path, and
		/// GenerateLeaderboardEntry needs currentTrackPathDefinition already set.
		/// </summary>
		public void Init(PresetConfig presetConfig, TrackPathDefinition trackPathDefinition)
		{
			currentCarPresetConfig = presetConfig;
			currentTrackPathDefinition = trackPathDefinition;
			currentWaypoint = 0;
			latestWaypointID = 0;

			trackPathController.Init(trackPathDefinition);

			if (trackPathDefinition == null)
			{
				currentTrackPathDefinition = trackPathController.currentTrackPath;
			}

			InitLocalTrackTimes();

			CarController prefabToUse;

			// With a preset, the car list shrinks to the single prefab, so a later
			// OnCarChangeEvent returns early.
			if (presetConfig != null)
			{
				availableCars = new CarController[] { carControllerPrefab };
				prefabToUse = carControllerPrefab;
			}
			else
			{
				prefabToUse = availableCars[currentCar];
			}

			CopilotController.Instance.ToggleUI(false);

			CurrentCarController = Instantiate(prefabToUse, trackPathController.SpawnPoint.position,
				trackPathController.SpawnPoint.rotation);

			CurrentCarController.Init(presetConfig);

			GhostCarPlayback = Instantiate(ghostCarPlaybackPrefab);
			ghostBody = GhostCarPlayback.transform.GetChild(0).gameObject;
			// Ghost visibility comes from the stored setting, which defaults to on.
			ToggleGhost(PlayerPrefs.GetInt("settings:ghostReplay", 1) == 1);

			CurrentCameraFollower = FindObjectOfType<CameraCarFollower>();
			CurrentCameraFollower.SetCameraPositions(CurrentCarController.CameraSetup);

			// The car is placed at the spawn point only after the camera has its positions, so
			// ResetCamera follows the placed car.
			CurrentCarController.ResetCar(trackPathController.SpawnPoint);
			CurrentCameraFollower.ResetCamera(CurrentCarController);

			// Checkpoints and pacenotes are started here only when a CheckpointsManager exists.
			if (CheckpointsManager.Get)
			{
				CheckpointsManager.Get.RaceStart(currentTrackPathDefinition);
				PacenotesManager.Get.RaceStart(currentTrackPathDefinition);
			}
		}

		public void ToggleGhost(bool active)
		{
			ghostBody.SetActive(active);
		}

		public void PauseGame(bool status)
		{
			// Unpausing always sets the time scale to 1, so slow motion that was active before the
			// pause is lost.
			Time.timeScale = status ? 0f : 1f;
			MuteSfxAndVoiceOvers(status, status);
			CurrentCarController.HandleWheelSounds(status);
		}

		public void MuteSfxAndVoiceOvers(bool sfxStatus, bool voiceOverStatus)
		{
			// Volumes are stored as 0..100 and are divided by 100 before conversion; muting forces
			// 0.
			float sfxVolume = sfxStatus ? 0.0f : PlayerPrefs.GetFloat("settings:sfxAudio", 100);
			mixer.SetFloat(SoundManager.Get.sfxMixer.name, ConvertToDecibel(sfxVolume / 100.0f));

			float voiceOverVolume = voiceOverStatus ? 0.0f : PlayerPrefs.GetFloat("settings:voiceOverAudio", 100);
			mixer.SetFloat(SoundManager.Get.voiceOversMixer.name, ConvertToDecibel(voiceOverVolume / 100.0f));
		}

		private static float ConvertToDecibel(float value)
		{
			// Example: 0.5 gives 20 × log10(0.5) ≈ -6 dB. Zero is clamped to 0.0001, which gives
			// -80 dB, and 1 gives 0 dB.
			return Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20;
		}

		public void OnGearUpEvent()
		{
			CurrentCarController.GearUp();
		}

		public void OnGearDownEvent()
		{
			CurrentCarController.GearDown();
		}

		/// <summary>
		/// An instant reset happens at once; otherwise the reset fires only if the button is held
		/// for 1.5 s, because releasing it calls OnResetCarEndEvent and cancels the coroutine.
		/// </summary>
		public void OnResetCarEvent(bool instant = false)
		{
			if (instant)
			{
				CurrentCarController.ResetCar(trackPathController.SpawnPoint);
				CurrentCameraFollower.ResetCamera(null);
				ScreenSingleton<GameplayWindow>.Get.ToggleResetTimer(false);
				return;
			}

			// The coroutine is started by name so that StopCoroutine with the same string can
			// cancel it.
			StartCoroutine("ResetCarDelayed");
			ScreenSingleton<GameplayWindow>.Get.ToggleResetTimer(true);
		}

		public void OnResetCarEndEvent()
		{
			StopCoroutine("ResetCarDelayed");
			ScreenSingleton<GameplayWindow>.Get.ToggleResetTimer(false);
		}

		IEnumerator ResetCarDelayed()
		{
			yield return new WaitForSeconds(1.5f);
			CurrentCarController.ResetCar(trackPathController.SpawnPoint);
			CurrentCameraFollower.ResetCamera(null);
			ScreenSingleton<GameplayWindow>.Get.ToggleResetTimer(false);
		}

		public void OnSloMoEvent()
		{
			// Toggles between 1 and 0.2; any other scale, such as 0 while paused, goes back to 1.
			if (Mathf.Abs(Time.timeScale - 1f) < Mathf.Epsilon)
				Time.timeScale = 0.2f;
			else
				Time.timeScale = 1f;
		}

		public void OnChangeCameraEvent()
		{
			var nextCamera = CurrentCameraFollower.ChangeCamera();
			// The car switches to its interior sound set when the camera is Inside.
			CurrentCarController.ChangeSounds(nextCamera == Camera.CameraType.Inside);
		}

		public void OnChangeDiffEvent()
		{
			CurrentCarController.ChangeDiff();
		}

		public void OnCarChangeEvent()
		{
			// Cycles through the cars, wrapping after the last one. With three cars, index 2 goes
			// to 0. The old car and ghost are destroyed before Init creates new ones from
			// availableCars[currentCar].
			if (availableCars.Length < 2) return;

			Destroy(CurrentCarController.gameObject);
			Destroy(GhostCarPlayback.gameObject);

			currentCar++;
			if (currentCar >= availableCars.Length)
			{
				currentCar = 0;
			}

			Init(null, currentTrackPathDefinition);
			CheckpointsManager.Get.ChangeCar();
		}

		public void OnQualityChangeEvent()
		{
			var currentQuality = QualitySettings.GetQualityLevel();
			currentQuality++;
			// Wraps from the highest quality level back to level 0.
			if (currentQuality >= QualitySettings.count) currentQuality = 0;

			QualitySettings.SetQualityLevel(currentQuality, true);
		}

		/// <summary>
		/// Clears the race flag and waypoint progress, re-enables both input flags, restarts
		/// checkpoints and pacenotes, then puts the car back at the spawn point right away.
		/// </summary>
		public void OnStartRaceEvent()
		{
			raceEnded = false;
			currentWaypoint = 0;
			latestWaypointID = 0;

			GameplayInputManager.Get.inputEnabled = true;
			GameplayInputManager.Get.introInputEnabled = true;

			CheckpointsManager.Get.RaceStart(currentTrackPathDefinition);
			PacenotesManager.Get.RaceStart(currentTrackPathDefinition);

			OnResetCarEvent(true);
		}

		public void EndRace()
		{
			raceEnded = true;
		}

		/// <summary>
		/// Clearing both input flags makes GameplayInputManager zero the throttle and hold the
		/// handbrake during the wait. A forced end skips the 5 s delay before the managers end the
		/// race.
		/// </summary>
		public async UniTask OnEndRaceEvent(bool forced)
		{
			CheckpointsManager.Get.StopTimer(forced);

			GameplayInputManager.Get.inputEnabled = false;
			GameplayInputManager.Get.introInputEnabled = false;

			await UniTask.Delay(forced ? 0 : 5000);

			CheckpointsManager.Get.EndRace();
			PacenotesManager.Get.EndRace();
		}

		void Update()
		{
			// Tracking stops while loading, once input is disabled (for example after the race
			// ends), or when the track has no current biome spline.
			if (ScreenSingleton<GameLoadingWindow>.Get.Visible) return;
			if (!GameplayInputManager.Get.inputEnabled) return;
			if (!trackPathController.CurrentBiomeSpline) return;

			if (trackPathController == null) Debug.LogError("trackPathController null");

			if (CurrentCarController == null) Debug.LogError("CurrentCarController null");

			// Key is used as the nearest waypoint index and Value as the distance from the road.
			var fromTo = trackPathController.GetOffroadDistance(CurrentCarController.transform.position, currentWaypoint);
			if (currentWaypoint > fromTo.Key)
			{
				wrongWay -= 1;
				if (wrongWay < -3f)
				{
					if (Time.time - wrongWayTime > wrongThreshold)
					{
						wrongWayTime = Time.time;
						CopilotController.Instance.PlayReaction(VoiceOverTypeEnum.WrongWay, 20, CopilotMoodEnum.Neutral);
						if (ScreenSingleton<GameplayWindow>.Get.Visible)
						{
							ScreenSingleton<GameplayWindow>.Get.ShowWrongWay();
						}
					}
				}
			}
			else if (currentWaypoint < fromTo.Key)
			{
				// Moving forward clears the counter at once, but hiding the warning waits for the
				// same cooldown that limits the callouts.
				wrongWay = 0;

				if (Time.time - wrongWayTime > wrongThreshold)
				{
					wrongWayTime = Time.time;
					if (ScreenSingleton<GameplayWindow>.Get.Visible)
					{
						ScreenSingleton<GameplayWindow>.Get.CloseWrongWay();
					}
				}
			}

			currentWaypoint = fromTo.Key;
			distanceToRoad = fromTo.Value;

			// Beyond 12 units from the road, the off-road timer builds up and a copilot reaction
			// is requested every frame.
			if (distanceToRoad > 12f)
			{
				timeAwayFromRoad += Time.deltaTime;
				CopilotController.Instance.PlayReaction(VoiceOverTypeEnum.OffRoad, 20, CopilotMoodEnum.Neutral);
			}
			else timeAwayFromRoad = 0;
			
			if (carOnTrack) {
				// Resets the car to the current waypoint after more than 5 s off road, or at once
				// beyond 20 units.
				if (timeAwayFromRoad > 5f || distanceToRoad > 20f)
				{
					CurrentCarController.ResetCar(trackPathController.GetWayPoint(currentWaypoint), true);
					CurrentCameraFollower.ResetCamera(null);
					timeAwayFromRoad = 0f;
					if (ScreenSingleton<GameplayWindow>.Get.Visible)
					{
						ScreenSingleton<GameplayWindow>.Get.ShowTimePenalty();
					}
				}
			}
			
			// Progress grows only when the index passes the highest one already counted, so
			// driving back and forth never counts the same stretch twice. A jump from waypoint 10
			// to 13 adds the straight-line distance between those two points, and the progress bar
			// value is clamped to 1.
			if (currentWaypoint > latestWaypointID)
			{
				var prevTransformPosition = trackPathController.GetWayPoint(latestWaypointID).position;
				var newTransformPosition = trackPathController.GetWayPoint(currentWaypoint).position;
				latestWaypointID = currentWaypoint;
				var distance = Vector3.Distance(prevTransformPosition, newTransformPosition);
				CheckpointsManager.Get.progress += distance;
				float progress = Mathf.Clamp(CheckpointsManager.Get.progress / currentTrackPathDefinition.distance, 0.0f, 1.0f);
				ScreenSingleton<GameplayWindow>.Get.UpdateProgress(progress);
			}
		}
		/// <summary>
		/// Applies the same reset to the current waypoint as an automatic off-road reset.
		/// </summary>
		public void GivePenalty()
		{
			CurrentCarController.ResetCar(trackPathController.GetWayPoint(currentWaypoint), true);
			CurrentCameraFollower.ResetCamera(null);
			timeAwayFromRoad = 0;
			if (ScreenSingleton<GameplayWindow>.Get.Visible)
			{
				ScreenSingleton<GameplayWindow>.Get.ShowTimePenalty();
			}
		}

		/// <summary>
		/// Checkpoint 0 returns 0. Otherwise the entry with the smallest total is taken among the
		/// first matches for ids 0 to 10, and its leading splits are summed, capped at its split
		/// count. For example, checkpoint 3 sums splits 0 to 2.
		/// </summary>
		public float GetBestCheckpointTime(int checkpointIndex)
		{
			if (checkpointIndex == 0)
				return 0f;

			checkpointIndex--;

			LeaderboardEntry bestTimeEntry = null;
			var bestTimeSum = float.PositiveInfinity;

			for (int i = 0; i < 11; i++)
			{
				var currentEntry = trackTimes.entries.FirstOrDefault(x => x.id == i);
				var timeSum = currentEntry.checkpointTimes.Sum();
				if (timeSum < bestTimeSum)
				{
					bestTimeSum = timeSum;
					bestTimeEntry = currentEntry;
				}
			}

			if (bestTimeEntry == null || bestTimeEntry.checkpointTimes.Count == 0)
				return 0f;

			var cpTime = 0f;
			var maxCpIndex = Mathf.Min(bestTimeEntry.checkpointTimes.Count - 1, checkpointIndex);

			for (int i = 0; i <= maxCpIndex; i++)
			{
				cpTime += bestTimeEntry.checkpointTimes[i];
			}

			return cpTime;
		}

		/// <summary>
		/// Adds 11 generated entries with ids 0 to 10, then the player's entry.
		/// </summary>
		private void InitLocalTrackTimes()
		{
			trackTimes = new TrackPathDefinition.TrackTimes()
			{
				trackName = trackPathController.currentTrackPath.name,
				carClassType = CarPresetsManager.Get.SelectedPreset.classType,
				entries = new List<LeaderboardEntry>(),
			};

			for (int i = 0; i < 11; i++)
			{
				var entry = GenerateLeaderboardEntry();
				entry.id = i;
				trackTimes.AddLeaderboardEntry(entry);
			}

			var preset = CarPresetsManager.Get.SelectedPreset;

			playerLeaderboardEntry = new PlayerLeaderboardEntry(
				0,
				CareerManager.GetPlayerName(),
				preset.carSetupDefinition.carName,
				preset.classType.ToString()
			);

			trackTimes.AddLeaderboardEntry(playerLeaderboardEntry);
		}

		/// <summary>
		/// Clears only the player's splits; the generated entries are kept.
		/// </summary>
		public void ResetPlayerTimes()
		{
			playerLeaderboardEntry.checkpointTimes.Clear();
		}

		/// <summary>
		/// Highest waypoint index already added to checkpoint progress; it is reset in Init and
		/// OnStartRaceEvent.
		/// </summary>
		int latestWaypointID = 0;

		private LocalLeaderboardEntry GenerateLeaderboardEntry()
		{
			// Uses the class type from the session preset when one was given, and otherwise from
			// the selected preset.
			return new LocalLeaderboardEntry(currentTrackPathDefinition, (currentCarPresetConfig ?? CarPresetsManager.Get.SelectedPreset).classType);
		}
	}
}
