/*
 * Leaderboard rows. The base row holds a rank, names and per-checkpoint split times. A player row
 * is built from the names it is given. A local rival row invents a name and derives its splits
 * from a track path's waypoints and its class.
 */
using System.Collections.Generic;
using DRIVE.CarSetups.Core;
using DRIVE.TrackPaths;
using UnityEngine;

namespace DRIVE.UI.Windows.Career.Logbook.Leaderboards
{
    public class LeaderboardEntry
    {
        public int id;
        public int rank;
        public string name;
        public string carName;
        public string className;
        public List<float> checkpointTimes = new List<float>();
    }

    public class PlayerLeaderboardEntry : LeaderboardEntry
    {
        public PlayerLeaderboardEntry(int id, string name, string carName, string className)
        {
            this.id = id;
            this.name = name;
            this.carName = carName;
            this.className = className;
        }
    }

    public class LocalLeaderboardEntry : LeaderboardEntry
    {
        private static readonly string[] surnames = { "Virtanen", "Moreau", "Kowalski", "Lindqvist", "Rossi", "Haas", "Okafor", "Tanaka", "Novak", "Silva" };

        // A rival of the class: a steady pace over the stage (faster classes drive faster), each split
        // from the road length between checkpoints, give or take a little.
        public LocalLeaderboardEntry(TrackPathDefinition def, ClassType classType)
        {
            // Random.Range with ints excludes the upper bound, so the initial runs from A to Z and
            // every surname can be picked.
            name = $"{(char)('A' + Random.Range(0, 26))}. {surnames[Random.Range(0, surnames.Length)]}";
            className = classType.ToString();
            // Base speed grows by 4 per class step: a class whose value is 2 drives 24 units a
            // second, give or take 10%.
            float speed = (16f + 4f * (int)classType) * Random.Range(0.9f, 1.1f);
            int from = 0;
            foreach (int checkpoint in def.checkpoints)
            {
                float metres = 0f;
                // from carries over between checkpoints, so each split covers only the segments
                // since the previous checkpoint. For example, checkpoints {2, 5} sum the segments
                // from waypoint 0 to 2, then from 2 to 5. Checkpoints must ascend and must index
                // into waypoints.
                for (; from < checkpoint; from++) metres += Vector3.Distance(def.waypoints[from], def.waypoints[from + 1]);
                checkpointTimes.Add(metres / speed * Random.Range(0.97f, 1.03f));
            }
        }
    }
}
