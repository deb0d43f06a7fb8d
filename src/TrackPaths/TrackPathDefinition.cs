/*
 * A stage's path: its waypoints, its checkpoints as waypoint indices and its pacenotes by
 * waypoint. TrackTimes holds one class's leaderboard entries for a stage.
 */
using System.Collections.Generic;
using DRIVE.CarSetups.Core;
using DRIVE.Pacenotes;
using DRIVE.UI.Windows.Career.Logbook.Leaderboards;
using UnityEngine;

namespace DRIVE.TrackPaths
{
	public class TrackPathDefinition
	{
		public string name;
		public float distance;
		public List<Vector3> waypoints = new List<Vector3>();
		public List<int> checkpoints = new List<int>();
		public List<Pacenote> pacenotes = new List<Pacenote>();

		public class TrackTimes
		{
			public string trackName;
			public ClassType carClassType;
			public List<LeaderboardEntry> entries;

			/// <summary>
			/// entries has no initializer, so it must be set before entries are added.
			/// </summary>
			public void AddLeaderboardEntry(LeaderboardEntry entry) => entries.Add(entry);
		}
	}
}
