/*
 * Base for each platform's stats store: subclasses read stats and query or unlock achievements,
 * and subclasses that override SetStat store the value first, then call this base to run the
 * shared unlock check.
 */
namespace DRIVE.StoreSDKWrapper.Core
{
    public abstract class BaseStatsController
    {
        public abstract int GetStatValue(StatDefinition stat, int defaultValue = 0);

        public virtual void SetStat(StatDefinition stat, int value)
        {
            CheckAchievements(value, stat.achievements);
        }

        private void CheckAchievements(int value, params AchievementDefinition[] achievements)
        {
            foreach (AchievementDefinition achievement in achievements)
            {
                // A jump from 0 to 60 on RacesWon unlocks the 25 and 50 goals in one call, and a
                // value that later falls never locks anything again.
                if (!IsAchievementUnlocked(achievement) && value >= achievement.completionGoal)
                {
                    UnlockAchievement(achievement);
                }
            }
        }

        public abstract bool IsAchievementUnlocked(AchievementDefinition achievement);
        public abstract void UnlockAchievement(AchievementDefinition achievement);
    }
}
