/*
 * Runs the GOG Galaxy SDK as one persistent Unity object: when enabled it initializes the SDK,
 * creates its listeners and starts sign-in, then pumps Galaxy callbacks every frame once
 * initialization succeeded. A successful sign-in reaches AuthenticationListener, which stores the
 * Galaxy user id, starts the GOG stats controller held by StoreManager and logs into PlayFab when
 * the user is online; the connection-state listener starts that login when the connection comes up
 * later. Disabling disposes its own listeners and the stats controller's, and quitting shuts the
 * SDK down.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using DRIVE.PlayFab.Core;
using DRIVE.PlayFab.Services.Authentication;
using DRIVE.StoreSDKWrapper.Core;
using DRIVE.StoreSDKWrapper.GOG.Utils;
using DRIVE.Utils;
using Galaxy.Api;
using UnityEngine;

namespace DRIVE.StoreSDKWrapper.GOG
{
    public class GOGManager : MonoBehaviour
    {
        protected static GOGManager instance;
        /// <summary>
        /// Set only by Init; gates the per-frame ProcessData call and the static Initialized flag.
        /// </summary>
        private bool isInitialized;

        // NOTE: Galaxy initialization
        private const string ClientID = "YOUR_CLIENT_ID";
        private const string ClientSecret = "YOUR_CLIENT_SECRET";

        // NOTE: Galaxy user variables
        public static GalaxyID myGalaxyID;
        /// <summary>
        /// Set by OnAuthSuccess only when the user is logged on.
        /// </summary>
        public static string PlayerName;

        // NOTE: Listeners
        public AuthenticationListener authListener;
        public GOGServicesConnectionStateListener gogServicesConnectionStateListener;

        /// <summary>
        /// Singleton reference
        /// </summary>
        public static GOGManager Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }

                // AddComponent runs Awake and then OnEnable on the new component right away, so
                // Awake stores it in instance and this first read already starts Galaxy init and
                // sign-in.
                return new GameObject("GOGManager").AddComponent<GOGManager>();
            }
        }

        /// <summary>
        /// Cash when is initialized
        /// </summary>
        public static bool Initialized => Instance != null && Instance.isInitialized;

        // ReSharper disable once UnusedMember.Local
        private void Awake()
        {
            // Try select the current instance
            if (instance != null)
            {
                // A later copy destroys itself so that only one object drives the Galaxy client.
                // Destroy waits for the end of the frame, so the copy is disabled first: it then
                // gets neither OnEnable nor OnDisable.
                enabled = false;
                Destroy(gameObject);
                return;
            }

            // Kept across scene loads, so the listeners and the Update pump outlive the scene that
            // created it.
            instance = this;
            isInitialized = false;

            DontDestroyOnLoad(gameObject);

            Debug.Log("[GOG] GOG Galaxy initialized", this);
        }

        // ReSharper disable once UnusedMember.Local
        private void OnEnable()
        {
            // Init runs first so SignInGalaxy talks to an initialized SDK; listeners are created
            // before the sign-in so that its result, delivered later through ProcessData in
            // Update, finds AuthenticationListener in place.
            Init();
            ListenersInit();
            SignInGalaxy();
        }

        // ReSharper disable once UnusedMember.Local
        private void OnDisable()
        {
            ListenersDispose();
            // The stats controller's listeners are created in StartFeatures after a successful
            // sign-in, so they are released here together with the manager's own.
            if (MonoBehaviourSingleton<StoreManager>.Get.statsControllers.FirstOrDefault(s => s is GOGStatsController) is GOGStatsController gogStatsController)
            {
                gogStatsController.ListenersDispose();
            }
        }

        // ReSharper disable once UnusedMember.Local
        private void OnApplicationQuit()
        {
            // The static reference is cleared and the component removed before the SDK is shut
            // down; the editor path uses ShutdownEx and builds use Shutdown.
            instance = null;

            Destroy(this);

            if (Application.isEditor)
            {
                GalaxyInstance.ShutdownEx(new ShutdownParams(true));
            }
            else
            {
                GalaxyInstance.Shutdown(true);
            }
        }

        /// <summary>
        /// Update galaxy every frame
        /// </summary>
        private void Update()
        {
            // Initialized goes through Instance, which is this object after Awake; a failed Init
            // keeps it false, so no Galaxy calls are made from here.
            if (!Initialized)
            {
                return;
            }

            // ProcessData delivers pending Galaxy callbacks, so the auth, connection and stats
            // listeners only fire from inside this call.
            GalaxyInstance.ProcessData();
        }

        private void ListenersInit()
        {
            // Create leaves an existing listener in place, so re-enabling the object does not make
            // a second one.
            Listener.Create(ref authListener);
            Listener.Create(ref gogServicesConnectionStateListener);
        }

        private void ListenersDispose()
        {
            Listener.Dispose(ref authListener);
            Listener.Dispose(ref gogServicesConnectionStateListener);
        }

        private void Init()
        {
            var initParams = new InitParams(ClientID, ClientSecret);

            Debug.Log("[GOG] Initializing GalaxyPeer instance...");
            try
            {
                GalaxyInstance.Init(initParams);
                // Only a successful Init sets the flag; a GalaxyInstance.Error is logged and
                // leaves it false, which stops the Update pump.
                isInitialized = true;
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogError($"[GOG] Failed to initialize GOG Galaxy: Code: {e}", this);
                isInitialized = false;
            }
        }

        /// <summary>
        /// Called from OnAuthSuccess: looks up the GOG controller in StoreManager, creates its
        /// listeners, then requests the user's stats and achievements; does nothing when no
        /// GOGStatsController is registered.
        /// </summary>
        public void StartFeatures()
        {
            if (MonoBehaviourSingleton<StoreManager>.Get.statsControllers.FirstOrDefault(s => s is GOGStatsController) is GOGStatsController gogStatsController)
            {
                gogStatsController.ListenersInit();
                gogStatsController.RequestUserStatsAndAchievements();
            }
        }

        public void SignInGalaxy()
        {
            Debug.Log("[GOG] Signing user in using Galaxy client...");
            try
            {
                GalaxyInstance.User().SignInGalaxy();
            }
            catch (GalaxyInstance.Error ex)
            {
                Debug.LogError($"[GOG] SignInGalaxy failed. Code: {ex}");
            }
        }

        public void SignOut()
        {
            Debug.Log("[GOG] Singing user out...");
            try
            {
                GalaxyInstance.User().SignOut();
            }
            catch (GalaxyInstance.Error ex)
            {
                Debug.LogError($"[GOG] SignOut failed. Code: {ex}");
            }
        }

        public bool IsSignedIn()
        {
            bool isSigned = false;
            try
            {
                isSigned = GalaxyInstance.User().SignedIn();
                Debug.Log($"[GOG] User SignedIn: {isSigned}");
            }
            catch (GalaxyInstance.Error ex)
            {
                Debug.LogError($"[GOG] Could not check user signed in. Code: {ex}");
            }

            return isSigned;
        }

        /// <summary>
        /// Tells online from offline sign-in: OnAuthSuccess uses it to skip the PlayFab login. Like
        /// IsSignedIn, it returns false when Galaxy throws.
        /// </summary>
        public bool IsLoggedOn()
        {
            bool isLoggedOn = false;
            try
            {
                isLoggedOn = GalaxyInstance.User().IsLoggedOn();
                Debug.Log($"[GOG] User logged on: {isLoggedOn}");
            }
            catch (GalaxyInstance.Error ex)
            {
                Debug.LogError($"[GOG] Could not check user logged on status. Code: {ex}");
            }

            return isLoggedOn;
        }

        /// <summary>
        /// Returns an empty token when GetIDToken throws, after logging the error.
        /// </summary>
        public static string GetToken()
        {
            string token = "";
            try
            {
                token = GalaxyInstance.User().GetIDToken();
            }
            catch (GalaxyInstance.Error ex)
            {
                Debug.LogError($"[GOG] SignInGalaxy failed. Code: {ex}");
            }

            return token;
        }

        /// <summary>
        /// Listens when the Authenticated is Success or Fail
        /// </summary>
        public class AuthenticationListener : GlobalAuthListener
        {
            public override async void OnAuthSuccess()
            {
                myGalaxyID = GalaxyInstance.User().GetGalaxyID();
                Instance.StartFeatures();

                // Signed in but not logged on means offline: the persona name and PlayFab login
                // are skipped, and the connection listener can start the login once online.
                if (Instance.IsLoggedOn())
                {
                    PlayerName = GalaxyInstance.Friends().GetPersonaName();
                    // The PlayFab login runs after yielding to LastPostLateUpdate, at the end of
                    // this frame's player loop and outside the ProcessData call that delivered
                    // this callback.
                    await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
                    PFService.Get<AuthService>().Login();
                    Debug.Log($"[GOG] Successfully signed in as user: {myGalaxyID} with name: {PlayerName}");
                }
                else
                {
                    Debug.Log($"[GOG] Successfully signed in as user: {myGalaxyID} - Offline mode");
                }
            }

            public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
            {
                Debug.LogError($"[GOG] Failed to sign in. Code: {failureReason}");
            }

            public override void OnAuthLost()
            {
                Debug.LogError("[GOG] Authorization lost");
            }
        }

        public class GOGServicesConnectionStateListener : GlobalGogServicesConnectionStateListener
        {
            public override void OnConnectionStateChange(GogServicesConnectionState connectionState)
            {
                Debug.Log($"[GOG] Connection state to GOG services changed to {connectionState}");
                // Covers a sign-in that began offline: once GOG services connect, PlayFab login
                // starts if AuthService has not logged in yet.
                if (connectionState == GogServicesConnectionState.GOG_SERVICES_CONNECTION_STATE_CONNECTED && !PFService.Get<AuthService>().isLoggedViaPlayFab)
                {
                    PFService.Get<AuthService>().Login();
                }
            }
        }
    }
}
