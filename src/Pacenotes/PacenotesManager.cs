/*
 * Plays pacenotes in list order. RaceStart sets the track and rewinds, and each Update hands the
 * copilot every note whose waypoint the car has reached. EndRace clears the track so no more notes
 * play.
 */
using DRIVE.Copilot;
using DRIVE.Rally.Managers;
using DRIVE.TrackPaths;
using DRIVE.Utils;
using UnityEngine;

namespace DRIVE.Pacenotes
{
	public class Pacenote
	{
		public int waypoint;
		public string note;
	}

	public class PacenotesManager : MonoBehaviourSingleton<PacenotesManager>
	{
		[SerializeField] private int nextNote;
		private TrackPathDefinition definition;

		public void RaceStart(TrackPathDefinition def)
		{
			definition = def;
			nextNote = 0;
		}

		public void EndRace()
		{
			definition = null;
		}

		void Update()
		{
			// A loop, so several notes reached in the same frame all play in that frame.
			while (definition != null && nextNote < definition.pacenotes.Count
				&& definition.pacenotes[nextNote].waypoint <= GameplayManager.Get.CurrentWaypoint)
			{
				CopilotController.Instance.PlayPacenote(definition.pacenotes[nextNote++].note);
			}
		}
	}
}
