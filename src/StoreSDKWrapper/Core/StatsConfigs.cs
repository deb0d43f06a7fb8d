/*
 * Declares every tracked stat with its achievement goals as static read-only definitions, and
 * exposes them through Configs as one dictionary keyed by stat id. The dictionary is built on the
 * first Configs call and the same instance is returned afterwards, so it is shared state: anything
 * added to or removed from it is seen by every later caller, StoreManager.Stats included. Each
 * goal is reached when a controller's stored value for that stat is greater than or equal to it.
 */
using System.Collections.Generic;

namespace DRIVE.StoreSDKWrapper.Core
{
    public static class StatsConfigs
    {
        #region Private and Protected Fields
        /// <summary>
        /// Null until the first Configs call; afterwards the one dictionary every caller receives.
        /// </summary>
        private static Dictionary<string, StatDefinition> cachedConfigs;
        #endregion

        #region Methods
        public static Dictionary<string, StatDefinition> Configs()
        {
            // The ??= builds the dictionary only while the field is null. Entries go through
            // Dictionary.Add, so two stats with the same id would throw ArgumentException on that
            // first call, and a stat declared below but not listed here is still usable directly
            // but missing from lookups and loops over Configs.
            cachedConfigs ??= new Dictionary<string, StatDefinition>
            {
                { PhotosTaken.id, PhotosTaken },

                { RacesWon.id, RacesWon },
                { Podium.id, Podium },

                { HolzbergRacesCompleted.id, HolzbergRacesCompleted },
                { DryCrumbsRacesCompleted.id, DryCrumbsRacesCompleted },
                { RevontuliRacesCompleted.id, RevontuliRacesCompleted },
                { VinhVangRacesCompleted.id, VinhVangRacesCompleted },

                { CarCustomized.id, CarCustomized },

                { CarsUnlockedCL.id, CarsUnlockedCL },
                { CarsUnlockedRS.id, CarsUnlockedRS },
                { CarsUnlockedXR.id, CarsUnlockedXR },

                { ChampionshipCompletedBenzin.id, ChampionshipCompletedBenzin },
                { ChampionshipCompletedGassol.id, ChampionshipCompletedGassol },
                { ChampionshipCompletedNorthern.id, ChampionshipCompletedNorthern },
                { ChampionshipCompletedSteel.id, ChampionshipCompletedSteel },
                { StagesCompleted.id, StagesCompleted },

                { MaxSpeed.id, MaxSpeed },

                { TotalPlaytime.id, TotalPlaytime }
            };

            return cachedConfigs;
        }
        #endregion

        #region Stats
        public static readonly StatDefinition PhotosTaken = new("STA_PHOTOS_TAKEN", new[] {
            new AchievementDefinition("ACH_PAPARAZZO", 5) });

        /// <summary>
        /// Tiers are checked independently: setting the stat to 60 unlocks ACH_LOCAL_CELEBRITY and
        /// ACH_LOCAL_CHAMPION and leaves ACH_LOCAL_LEGEND locked until the value reaches 100.
        /// </summary>
        public static readonly StatDefinition RacesWon = new("STA_RACES_WON", new[] {
            new AchievementDefinition("ACH_LOCAL_CELEBRITY", 25),
            new AchievementDefinition("ACH_LOCAL_CHAMPION", 50),
            new AchievementDefinition("ACH_LOCAL_LEGEND", 100) }
        );
        
        public static readonly StatDefinition Podium = new("STA_PODIUM", new[] {
            new AchievementDefinition("ACH_HOMETOWN_HERO", 25),
            new AchievementDefinition("ACH_PRO_DRIVER", 50),
            new AchievementDefinition("ACH_HOME_FAVOURITE", 100) }
        );

        /// <summary>
        /// The four track stats share one pattern, a single achievement with goal 10.
        /// </summary>
        public static readonly StatDefinition HolzbergRacesCompleted = new("STA_HOLZBERG_RACES", new[] {
            new AchievementDefinition("ACH_HOLZBERG_RACES", 10) }
        );
        public static readonly StatDefinition DryCrumbsRacesCompleted = new("STA_DRYCRUMBS_RACES", new[] {
            new AchievementDefinition("ACH_DRYCRUMBS_RACES", 10) }
        );
        public static readonly StatDefinition RevontuliRacesCompleted = new("STA_REVONTULI_RACES", new[] {
            new AchievementDefinition("ACH_REVONTULI_RACES", 10) }
        );
        public static readonly StatDefinition VinhVangRacesCompleted = new("STA_VINHVANG_RACES", new[] {
            new AchievementDefinition("ACH_VINHVANG_RACES", 10) }
        );

        /// <summary>
        /// Goal 1 makes the first stored value of 1 unlock ACH_CAR_CUSTOMIZED_FIRST_TIME, while
        /// ACH_CAR_CUSTOMIZED needs 50.
        /// </summary>
        public static readonly StatDefinition CarCustomized = new("STA_CAR_CUSTOMIZED", new[] {
            new AchievementDefinition("ACH_CAR_CUSTOMIZED_FIRST_TIME", 1),
            new AchievementDefinition("ACH_CAR_CUSTOMIZED", 50) }
        );

        public static readonly StatDefinition CarsUnlockedCL = new("STA_CARS_UNLOCKED_CL", new[] {
            new AchievementDefinition("ACH_CARS_UNLOCKED_CL", 6) }
        );
        public static readonly StatDefinition CarsUnlockedRS = new("STA_CARS_UNLOCKED_RS", new[] {
            new AchievementDefinition("ACH_CARS_UNLOCKED_RS", 6) }
        );
        public static readonly StatDefinition CarsUnlockedXR = new("STA_CARS_UNLOCKED_XR", new[] {
            new AchievementDefinition("ACH_CARS_UNLOCKED_XR", 6) }
        );

        /// <summary>
        /// With goal 1, any stored value of 1 or more unlocks the championship achievement.
        /// </summary>
        public static readonly StatDefinition ChampionshipCompletedBenzin = new("STA_CHAMPIONSHIP_COMPLETED_BENZIN", new[] {
            new AchievementDefinition("ACH_CHAMPIONSHIP_COMPLETED_BENZIN", 1) }
        );
        public static readonly StatDefinition ChampionshipCompletedGassol = new("STA_CHAMPIONSHIP_COMPLETED_GASSOL", new[] {
            new AchievementDefinition("ACH_CHAMPIONSHIP_COMPLETED_GASSOL", 1) }
        );
        public static readonly StatDefinition ChampionshipCompletedNorthern = new("STA_CHAMPIONSHIP_COMPLETED_NORTHERN", new[] {
            new AchievementDefinition("ACH_CHAMPIONSHIP_COMPLETED_NORTHERN", 1) }
        );
        public static readonly StatDefinition ChampionshipCompletedSteel = new("STA_CHAMPIONSHIP_COMPLETED_STEEL", new[] {
            new AchievementDefinition("ACH_CHAMPIONSHIP_COMPLETED_STEEL", 1) }
        );
        public static readonly StatDefinition StagesCompleted = new("STA_STAGES_COMPLETED", new[] {
            new AchievementDefinition("ACH_STAGES_COMPLETED", 1000) }
        );

        /// <summary>
        /// Compared with &gt;= like the rest, so a single set to 210 unlocks both ACH_FEEL_THE_NEED
        /// and ACH_FAST_CURIOUS.
        /// </summary>
        public static readonly StatDefinition MaxSpeed = new("STA_MAX_SPEED", new[] {
            new AchievementDefinition("ACH_FEEL_THE_NEED", 150),
            new AchievementDefinition("ACH_FAST_CURIOUS", 200) }
        );

        /// <summary>
        /// Four tiers on one stat: a value of 4600 unlocks the 120, 3000 and 4500 goals and leaves
        /// ACH_TOO_OLD for 7500.
        /// </summary>
        public static readonly StatDefinition TotalPlaytime = new("STA_PLAYTIME", new[] {
            new AchievementDefinition("ACH_TWO_HOURS_LATER", 120),
            new AchievementDefinition("ACH_GETTING_STARTED", 3000),
            new AchievementDefinition("ACH_ARE_WE_THERE", 4500),
            new AchievementDefinition("ACH_TOO_OLD", 7500) }
        );
        #endregion
    }
}
