using UnityEngine;

namespace DRIVE.StoreSDKWrapper.Epic
{
    /// <summary>
    /// This storefront is stubbed. Instance creates an empty manager on demand, and Initialized is
    /// always false.
    /// </summary>
    public class EpicManager : MonoBehaviour
    {
        protected static EpicManager instance;

        /// <summary>
        /// Singleton reference
        /// </summary>
        public static EpicManager Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }

                // The first read creates the manager and keeps it for every later read.
                return instance = new GameObject("EpicManager").AddComponent<EpicManager>();
            }
        }

        public static bool Initialized => false;
    }
}
