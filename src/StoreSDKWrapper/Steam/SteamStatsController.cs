/*
 * Steam stats controller: stats read as 0, achievements as locked, and unlocking does nothing; the
 * inherited SetStat only runs the base check, which ends in that empty unlock.
 */
using DRIVE.StoreSDKWrapper.Core;

namespace DRIVE.StoreSDKWrapper.Steam
{
    public class SteamStatsController : BaseStatsController
    {
        bool Initialized => SteamManager.Initialized;

        public override int GetStatValue(StatDefinition stat, int defaultValue = 0)
        {
            return 0;
        }

        public override bool IsAchievementUnlocked(AchievementDefinition achievement)
        {
            return false;
        }

        public override void UnlockAchievement(AchievementDefinition achievement)
        {
        }
    }
}
