/*
 * Reads and writes stats and achievements through the GOG Galaxy stats API for StoreManager. Each
 * change is committed with StoreStatsAndAchievements right away, and the outcome arrives later
 * through the store listener. The three listeners exist only between ListenersInit and
 * ListenersDispose, which GOGManager calls after sign-in and on disable. Galaxy errors are caught
 * and logged, so callers get the default value or false instead of an exception.
 */
using DRIVE.StoreSDKWrapper.Core;
using DRIVE.StoreSDKWrapper.GOG.Utils;
using Galaxy.Api;
using UnityEngine;

namespace DRIVE.StoreSDKWrapper.GOG
{
    public class GOGStatsController : BaseStatsController
    {
        #region Private classes

        private class UserStatsAndAchievementsRetrieveListener : GlobalUserStatsAndAchievementsRetrieveListener
        {
            /// <summary>
            /// Set on success and cleared on failure of the request made by
            /// RequestUserStatsAndAchievements.
            /// </summary>
            public bool retrieved;
            public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
            {
                retrieved = true;
                Debug.Log("[GOG] User " + userID + " stats and achievements retrieved");
            }

            public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
            {
                retrieved = false;
                Debug.LogWarning(
                    "[GOG] User " + userID + " stats and achievements could not be retrieved, for reason " + failureReason);
            }
        }

        private class StatsAndAchievementsStoreListener : GlobalStatsAndAchievementsStoreListener
        {
            public override void OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason failureReason)
            {
                Debug.LogWarning("[GOG] OnUserStatsAndAchievementsStoreFailure: " + failureReason);
            }

            public override void OnUserStatsAndAchievementsStoreSuccess()
            {
                Debug.Log("[GOG] OnUserStatsAndAchievementsStoreSuccess");
            }
        }

        private class AchievementChangeListener : GlobalAchievementChangeListener
        {
            public override void OnAchievementUnlocked(string name)
            {
                Debug.Log("[GOG] Achievement: " + name + " unlocked");
            }
        }

        #endregion

        // NOTE: Stats and Achievements
        private UserStatsAndAchievementsRetrieveListener achievementRetrieveListener;
        private AchievementChangeListener achievementChangeListener;
        private StatsAndAchievementsStoreListener achievementStoreListener;

        public override int GetStatValue(StatDefinition stat, int defaultValue = 0)
        {
            try
            {
                // defaultValue is returned only when Galaxy throws; any value Galaxy reports is
                // returned as is.
                return GalaxyInstance.Stats().GetStatInt(stat.id);
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogError($"[GOG] Couldn't get stat value. Stat: {stat.id} for reason: {e}");
                return defaultValue;
            }
        }

        public override void SetStat(StatDefinition stat, int value)
        {
            try
            {
                // SetStatInt changes the value and StoreStatsAndAchievements commits it; the store
                // result goes to StatsAndAchievementsStoreListener.
                GalaxyInstance.Stats().SetStatInt(stat.id, value);
                GalaxyInstance.Stats().StoreStatsAndAchievements();

                Debug.Log("[EOS] Set stat succeeded. Stats: " + stat.id);
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogError($"[EOS] Couldn't set value. Stats: {stat.id} Code: {e}");
            }

            // The base check runs even when the Galaxy call failed, using the value that was meant
            // to be stored: PhotosTaken set from 4 to 5 leads to IsAchievementUnlocked and then
            // UnlockAchievement for ACH_PAPARAZZO.
            base.SetStat(stat, value);
        }

        public override bool IsAchievementUnlocked(AchievementDefinition achievement)
        {
            // Starts false, so a failed query reports the achievement as locked and the base check
            // may try to unlock it again.
            bool unlocked = false;
            try
            {
                uint unlockTime = 0;
                // GetAchievement fills unlocked and unlockTime through ref parameters.
                GalaxyInstance.Stats().GetAchievement(achievement.id, ref unlocked, ref unlockTime);
                Debug.Log($"[GOG] Achievement: {achievement.id} Unlocked: {unlocked} Unlock time: {unlockTime}");
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogWarning($"[GOG] Could not get status of achievement. Achievement: {achievement.id} Code: {e}");
            }

            return unlocked;
        }

        public override void UnlockAchievement(AchievementDefinition achievement)
        {
            try
            {
                // Committed right away like SetStat; AchievementChangeListener logs the unlock
                // when Galaxy reports it.
                GalaxyInstance.Stats().SetAchievement(achievement.id);
                GalaxyInstance.Stats().StoreStatsAndAchievements();
                Debug.Log("[GOG] Achievement unlocked: " + achievement.id);
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogWarning($"[GOG] Achievement couldn't be unlocked. Achievement: {achievement.id} Code: {e}");
            }
        }

        public void RequestUserStatsAndAchievements()
        {
            Debug.Log("[GOG] Requesting Stats and Achievements");
            try
            {
                // The answer arrives later at UserStatsAndAchievementsRetrieveListener, which must
                // already exist, so StartFeatures calls ListenersInit before this.
                GalaxyInstance.Stats().RequestUserStatsAndAchievements();
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogWarning("[GOG] Achievements definitions could not be retrieved for reason: " + e);
            }
        }
        
        public void ListenersInit()
        {
            // Create skips non-null fields, so a second StartFeatures keeps the existing
            // listeners.
            Listener.Create(ref achievementRetrieveListener);
            Listener.Create(ref achievementChangeListener);
            Listener.Create(ref achievementStoreListener);
        }
        
        public void ListenersDispose()
        {
            // Each field is reset to null after disposal, so a later ListenersInit creates fresh
            // listeners.
            Listener.Dispose(ref achievementStoreListener);
            Listener.Dispose(ref achievementRetrieveListener);
            Listener.Dispose(ref achievementChangeListener);
        }
    }
}
