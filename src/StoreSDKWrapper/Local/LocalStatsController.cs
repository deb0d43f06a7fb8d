/*
 * Keeps stats and achievement flags in PlayerPrefs: a stat under its own id, an achievement under
 * its id plus -completed set to 1. SetStat writes the value, then runs the base unlock check.
 */
using DRIVE.StoreSDKWrapper.Core;
using UnityEngine;

namespace DRIVE.StoreSDKWrapper.Local
{
    public class LocalStatsController : BaseStatsController
    {
        public override int GetStatValue(StatDefinition stat, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(stat.id, defaultValue);
        }

        public override void SetStat(StatDefinition stat, int value)
        {
            PlayerPrefs.SetInt(stat.id, value);

            base.SetStat(stat, value);
        }

        public override bool IsAchievementUnlocked(AchievementDefinition achievement)
        {
            return PlayerPrefs.HasKey($"{achievement.id}-completed") && PlayerPrefs.GetInt($"{achievement.id}-completed") == 1;
        }

        public override void UnlockAchievement(AchievementDefinition achievement)
        {
            // The check avoids rewriting a flag that is already 1.
            if (!IsAchievementUnlocked(achievement))
            {
                PlayerPrefs.SetInt($"{achievement.id}-completed", 1);
            }
        }
    }
}
