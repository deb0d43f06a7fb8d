/*
 * Times one stage. RaceStart resets the clock, and while running, Update adds frame time and
 * records a split whenever the car's waypoint reaches the next checkpoint. The last split enqueues
 * an EndRaceEvent on the shared Controller. Penalties add seconds to the clock, and EndRace ranks
 * the stage's entries before handing over to GameplayManager.
 */
using System.Linq;
using DRIVE.Metagame.Core;
using DRIVE.Metagame.Events.Gameplay;
using DRIVE.Rally.Managers;
using DRIVE.TrackPaths;
using DRIVE.Utils;
using UnityEngine;

namespace DRIVE.Checkpoints
{
	public class CheckpointsManager : MonoBehaviourSingleton<CheckpointsManager>
	{
		public float progress;
		[SerializeField] private float penaltySeconds = 5f;
		[SerializeField] private float time;
		[SerializeField] private bool running;
		[SerializeField] private int nextCheckpoint;
		private float lastCheckpointTime;
		private TrackPathDefinition definition;
		[InstaBind] private Controller controller;

		public override void Awake()
		{
			base.Awake();
			Insta.Init(this);
		}

		public void RaceStart(TrackPathDefinition def)
		{
			definition = def;
			time = lastCheckpointTime = progress = 0f;
			nextCheckpoint = 0;
			running = true;
			GameplayManager.Get.ResetPlayerTimes();
			Debug.Log($"[Checkpoints] Timing {def.name}");
		}

		public void AddPenalty()
		{
			time += penaltySeconds;
			Debug.Log($"[Checkpoints] Penalty +{penaltySeconds}s");
		}

		public void StopTimer(bool forced)
		{
			running = false;
			Debug.Log($"[Checkpoints] Timer stopped at {time:0.00}s{(forced ? " (forced)" : "")}");
		}

		// A new car runs untimed until the next start.
		public void ChangeCar()
		{
			running = false;
			Debug.Log("[Checkpoints] Car changed, timer stopped");
		}

		// Ranks every entry of the stage by its total time; an entry that misses splits comes last.
		public void EndRace()
		{
			var trackTimes = GameplayManager.Get.trackTimes;
			int rank = 1;
			// Entries with fewer splits than checkpoints sort as float.MaxValue. Splits of 30 and
			// 32 total 62 and rank ahead of any entry missing a split, and ranks run from 1 in
			// that order.
			foreach (var entry in trackTimes.entries.OrderBy(e => e.checkpointTimes.Count < definition.checkpoints.Count ? float.MaxValue : e.checkpointTimes.Sum()))
			{
				entry.rank = rank++;
			}
			Debug.Log($"[Checkpoints] {trackTimes.trackName}: place {GameplayManager.Get.playerLeaderboardEntry.rank} of {trackTimes.entries.Count}");
			GameplayManager.Get.EndRace();
		}

		void Update()
		{
			if (!running) return;
			time += Time.deltaTime;
			// Checkpoints are waypoint indices. Once all are passed, the clock still runs until
			// StopTimer or ChangeCar.
			if (nextCheckpoint >= definition.checkpoints.Count || GameplayManager.Get.CurrentWaypoint < definition.checkpoints[nextCheckpoint]) return;

			// Splits are stored per leg: passing at 30 s and then at 62 s records 30 and 32.
			GameplayManager.Get.playerLeaderboardEntry.checkpointTimes.Add(time - lastCheckpointTime);
			lastCheckpointTime = time;
			// nextCheckpoint is advanced first, so the best time is asked for by the 1-based
			// number of the checkpoint just passed.
			float best = GameplayManager.Get.GetBestCheckpointTime(++nextCheckpoint);
			Debug.Log($"[Checkpoints] Checkpoint {nextCheckpoint}: {time:0.00}s, {time - best:+0.00;-0.00}s to the best rival");
			// The event is enqueued rather than raised, so the end of the race waits until no
			// handler of the top loop is running.
			if (nextCheckpoint == definition.checkpoints.Count) controller.EnqueueEvent(new EndRaceEvent());
		}
	}
}
