/*
 * Sends stat operations to each registered platform controller; Awake fills the list with one
 * GOGStatsController. Writes go to every controller, reads keep the last controller's value, and
 * an achievement counts as unlocked when any controller reports it.
 */
using System.Collections.Generic;
using System.Linq;
using DRIVE.StoreSDKWrapper.Core;
using DRIVE.StoreSDKWrapper.GOG;
using DRIVE.Utils;
using UnityEngine;

namespace DRIVE.StoreSDKWrapper
{
    public class StoreManager : MonoBehaviourSingleton<StoreManager>
    {
        public List<BaseStatsController> statsControllers;
        public Dictionary<string, StatDefinition> Stats => StatsConfigs.Configs();

        public override void Awake()
        {
            base.Awake();

            // Add here other platforms availables
            statsControllers = new List<BaseStatsController>();
            statsControllers.Add(new GOGStatsController());
        }

        private void IsAchUnlocked()
        {
            foreach ((string statKey, StatDefinition stat) in StatsConfigs.Configs())
            {
                foreach (AchievementDefinition ach in stat.achievements)
                {
                    Debug.LogError($"StatKey: {statKey} " + $"Is achievement unlocked: {ach.id} - {IsAchievementUnlocked(ach)}");
                }
            }
        }

        /// <summary>
        /// Increment the stat value of the stat platform
        /// </summary>
        /// <param name="stat">Stat desired</param>
        /// <param name="value">Increment amount</param>
        public void IncrementStatValue(StatDefinition stat, int value = 1)
        {
            // Each controller adds value to its own stored count: with GOG at 4 and value 1,
            // SetStat gets 5, which unlocks ACH_PAPARAZZO for PhotosTaken.
            foreach (BaseStatsController statsController in statsControllers)
            {
                int previusValue = statsController.GetStatValue(stat);
                previusValue += value;
                statsController.SetStat(stat, previusValue);
            }
        }

        /// <summary>
        /// Passes value unchanged to every controller, unlike IncrementStatValue, which adds to
        /// each controller's own reading.
        /// </summary>
        public void SetStatValue(StatDefinition stat, int value)
        {
            foreach (BaseStatsController statsController in statsControllers)
            {
                statsController.SetStat(stat, value);
            }
        }

        public int GetStatValue(StatDefinition stat, int defaultValue = 0)
        {
            int value = defaultValue;
            // Every controller is queried, but only the last one's answer is kept; with an empty
            // list the method returns defaultValue.
            foreach (BaseStatsController statsController in statsControllers)
            {
                value = statsController.GetStatValue(stat, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// False when the list is empty.
        /// </summary>
        public bool IsAchievementUnlocked(AchievementDefinition achievement)
        {
            // Find the first controller that returns true
            return statsControllers.Any(c => c.IsAchievementUnlocked(achievement));
        }
    }
}
