/*
 * Career data, where teams own race classes, classes own races and races own tracks, each track
 * with its reward. Track and race completion is read from CareerManager's stored stage results,
 * and a race's leaderboard combines those results.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DRIVE.CarSetups.Core;
using DRIVE.CarSetups.Definitions;
using DRIVE.Managers;
using DRIVE.TrackPaths;
using DRIVE.UI.Popups;
using DRIVE.UI.Windows.Career.Logbook.Leaderboards;
using UnityEngine;

namespace DRIVE.UI.Windows.Career.Definitions
{
    public class TeamDefinition
    {
        public string name;
        public BiomesManager.BiomeEnum biomeType;
        public List<RaceClassDefinition> raceClasses;
    }

    public class RaceClassDefinition
    {
        public string id;
        public ClassType classType;
        public List<RaceDefinition> races;
    }

    public class RaceTrackDefinition
    {
        public TrackPathDefinition trackPathDefinition;
        public RewardDefinition reward;
    }

    public class RewardDefinition
    {
        public string id;
        public string carName;

        public async UniTask UnlockReward()
        {
            // An unset flag reads 0, so the first unlock counts as new and sets the flag. Later
            // calls show the plain reward text, and the popup opens either way.
            bool isNew = PlayerPrefs.GetInt("reward:" + id) == 0;
            if (isNew)
            {
                PlayerPrefs.SetInt("reward:" + id, 1);
                Debug.Log($"[Career] Reward unlocked: {carName}");
            }
            await RewardPopup.Get.Flow(carName, isNew);
        }
    }

    public class RaceDefinition
    {
        public enum RaceTrackStatus { NotStarted, InProgress, Completed }

        public string name;
        public CarSetupDefinition raceCarSetup;
        public List<RaceTrackDefinition> tracks;

        public RaceTrackStatus GetRallyTrackStatus(TrackPathDefinition track) =>
            CareerManager.Get.GetStageResult(this, track) != null ? RaceTrackStatus.Completed : RaceTrackStatus.NotStarted;

        public RaceTrackStatus GetRallyRaceStatus()
        {
            int completed = tracks.Count(t => GetRallyTrackStatus(t.trackPathDefinition) == RaceTrackStatus.Completed);
            // Three tracks with one done give InProgress, none done gives NotStarted and all done
            // gives Completed; a race with no tracks counts as Completed.
            return completed == tracks.Count ? RaceTrackStatus.Completed : completed > 0 ? RaceTrackStatus.InProgress : RaceTrackStatus.NotStarted;
        }

        // One entry per rival id and one for the player over the completed stages: its stage times, ranked by their sum.
        public List<LeaderboardEntry> GetRaceLocalLeaderboard()
        {
            var results = tracks.Select(t => CareerManager.Get.GetStageResult(this, t.trackPathDefinition)).Where(r => r != null).ToList();
            // The player's entries group under -1 whatever their id, and rivals group by id. Each
            // group keeps its first entry's details and turns per-stage splits into per-stage
            // totals. A rival with stage totals 62 and 70 gets [62, 70], summing to 132.
            var entries = results.SelectMany(r => r.entries).GroupBy(e => e.name == CareerManager.GetPlayerName() ? -1 : e.id)
                .Select(g => new LeaderboardEntry { id = g.First().id, name = g.First().name, carName = g.First().carName, className = g.First().className, checkpointTimes = g.Select(e => e.checkpointTimes.Sum()).ToList() })
                .OrderBy(e => e.checkpointTimes.Sum()).ToList();
            // Ranks run from 1 to n, and equal sums keep their grouping order.
            for (int i = 0; i < entries.Count; i++) entries[i].rank = i + 1;
            return entries;
        }
    }
}
