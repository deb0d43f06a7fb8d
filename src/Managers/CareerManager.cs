/*
 * Keeps the career teams. In PlayerPrefs it persists the selected race class id, the selected race
 * name and each finished stage's result as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRIVE.StoreSDKWrapper.GOG;
using DRIVE.TrackPaths;
using DRIVE.UI.Windows.Career.Definitions;
using DRIVE.UI.Windows.Career.Logbook.Leaderboards;
using DRIVE.Utils;
using UnityEngine;

namespace DRIVE.Managers
{
	public class CareerManager : MonoBehaviourSingleton<CareerManager>
	{
		public class StageResult
		{
			public string date;
			public List<LeaderboardEntry> entries;
		}

		public List<TeamDefinition> teams = new List<TeamDefinition>();

		public static string GetPlayerName() => GOGManager.PlayerName;

		public RaceClassDefinition LatestSelectedRaceClass =>
			teams.SelectMany(t => t.raceClasses).FirstOrDefault(c => c.id == PlayerPrefs.GetString("career:raceClass")) ?? teams[0].raceClasses[0];

		public TeamDefinition LatestSelectedTeam => teams.First(t => t.raceClasses.Contains(LatestSelectedRaceClass));

		public string LatestSelectedRace => PlayerPrefs.GetString("career:race");

		public void SelectRaceClass(RaceClassDefinition raceClass) => PlayerPrefs.SetString("career:raceClass", raceClass.id);

		public void SelectRace(RaceDefinition race) => PlayerPrefs.SetString("career:race", race.name);

		/// <summary>
		/// Returns null for a stage without a stored result, which the race definitions read as not
		/// started.
		/// </summary>
		public StageResult GetStageResult(RaceDefinition race, TrackPathDefinition track) =>
			PlayerPrefs.HasKey(Key(race, track)) ? JsonUtility.FromJson<StageResult>(PlayerPrefs.GetString(Key(race, track))) : null;

		public void StoreStageResult(RaceDefinition race, TrackPathDefinition track, List<LeaderboardEntry> entries)
		{
			// Overwrites any earlier result for the stage and stamps it with today's local date.
			PlayerPrefs.SetString(Key(race, track), JsonUtility.ToJson(new StageResult { date = DateTime.Now.ToString("yyyy-MM-dd"), entries = entries }));
			Debug.Log($"[Career] Stage result stored: {race.name} / {track.name}");
		}

		/// <summary>
		/// Race R1 and track T1 give the key career:R1/T1.
		/// </summary>
		private static string Key(RaceDefinition race, TrackPathDefinition track) => $"career:{race.name}/{track.name}";
	}
}
