/*
 * Pairs a stat id with the achievements its value unlocks and derives translation keys from the
 * id, e.g. STA_PODIUM_NAME; the array must be non-null, since the unlock check loops over it.
 */
namespace DRIVE.StoreSDKWrapper.Core
{
    public class StatDefinition
    {
        public readonly string id;
        public readonly AchievementDefinition[] achievements;
        public readonly string nameTranslationKey;
        public readonly string descriptionTranslationKey;

        public StatDefinition(string id, AchievementDefinition[] achievements)
        {
            this.id = id;
            this.achievements = achievements;
            nameTranslationKey = $"{id}_NAME";
            descriptionTranslationKey = $"{id}_DESCRIPTION";
        }
    }
}
