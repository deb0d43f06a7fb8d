/*
 * Holds one achievement's id and the stat value needed to unlock it, and derives its translation
 * keys from the id, e.g. ACH_PAPARAZZO gives ACH_PAPARAZZO_NAME and ACH_PAPARAZZO_DESCRIPTION.
 */
namespace DRIVE.StoreSDKWrapper.Core
{
    public class AchievementDefinition
    {
        public readonly string id;
        public readonly int completionGoal;
        public readonly string nameTranslationKey;
        public readonly string descriptionTranslationKey;

        public AchievementDefinition(string id, int completionGoal)
        {
            this.id = id;
            this.completionGoal = completionGoal;
            nameTranslationKey = $"{id}_NAME";
            descriptionTranslationKey = $"{id}_DESCRIPTION";
        }
    }
}
