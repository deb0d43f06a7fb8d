/*
 * Reports Steam as never initialized and not running on a Steam Deck.
 */
using UnityEngine;

namespace DRIVE.StoreSDKWrapper.Steam
{
    [DisallowMultipleComponent]
    public class SteamManager : MonoBehaviour
    {
        public static bool Initialized => false;
        public static bool IsSteamdeck => false;
    }
}
