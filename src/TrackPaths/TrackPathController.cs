using System.Collections.Generic;
using UnityEngine;

namespace DRIVE.TrackPaths
{
	public class TrackPathController : MonoBehaviour
	{
		// How many waypoints before and after the last known one are searched for the nearest.
		[SerializeField] private int searchRange = 3;
		private readonly List<Transform> waypoints = new List<Transform>();

		public TrackPathDefinition currentTrackPath { get; private set; }
		public GameObject CurrentBiomeSpline { get; private set; }
		public Transform SpawnPoint => waypoints[0];

		public void Init(TrackPathDefinition def)
		{
			// No definition keeps the road that is loaded.
			if (def == null) return;
			currentTrackPath = def;
			if (CurrentBiomeSpline) Destroy(CurrentBiomeSpline);
			CurrentBiomeSpline = new GameObject(def.name);
			waypoints.Clear();
			int last = def.waypoints.Count - 1;
			for (int i = 0; i <= last; i++)
			{
				// Each waypoint faces along the road, towards the next one (the last towards where it came from).
				int from = Mathf.Min(i, last - 1);
				var waypoint = new GameObject($"Waypoint {i}").transform;
				waypoint.SetParent(CurrentBiomeSpline.transform);
				waypoint.position = def.waypoints[i];
				waypoint.rotation = Quaternion.LookRotation(def.waypoints[from + 1] - def.waypoints[from]);
				waypoints.Add(waypoint);
			}
			Debug.Log($"[TrackPath] {def.name}: {waypoints.Count} waypoints, {def.checkpoints.Count} checkpoints");
		}

		public Transform GetWayPoint(int index) => waypoints[index];

		// Key: the waypoint nearest to the position, searched around fromWaypoint; Value: the distance
		// from the road, the nearest point on the segments between the searched waypoints.
		public KeyValuePair<int, float> GetOffroadDistance(Vector3 position, int fromWaypoint)
		{
			int nearest = fromWaypoint;
			float nearestDistance = float.MaxValue, road = float.MaxValue;
			int end = Mathf.Min(fromWaypoint + searchRange, waypoints.Count - 1);
			for (int i = Mathf.Max(fromWaypoint - searchRange, 0); i <= end; i++)
			{
				var point = waypoints[i].position;
				float distance = Vector3.Distance(position, point);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearest = i;
				}
				if (i == end) road = Mathf.Min(road, distance);
				else
				{
					var segment = waypoints[i + 1].position - point;
					float along = Mathf.Clamp01(Vector3.Dot(position - point, segment) / segment.sqrMagnitude);
					road = Mathf.Min(road, Vector3.Distance(position, point + segment * along));
				}
			}
			return new KeyValuePair<int, float>(nearest, road);
		}
	}
}
