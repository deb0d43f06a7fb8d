// Stand-in for the GOG Galaxy client and online services: the machine's user, stats, achievements, queued callbacks, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Galaxy.Api
{
	public record InitParams(string clientID, string clientSecret);
	public record ShutdownParams(bool preserveStaticObjects);

	public class GalaxyID
	{
		readonly ulong value;
		public GalaxyID(ulong value) => this.value = value;
		public override string ToString() => value.ToString();
	}

	public enum GogServicesConnectionState { GOG_SERVICES_CONNECTION_STATE_UNDEFINED, GOG_SERVICES_CONNECTION_STATE_CONNECTED, GOG_SERVICES_CONNECTION_STATE_DISCONNECTED, GOG_SERVICES_CONNECTION_STATE_AUTH_LOST }
	public interface IAuthListener { enum FailureReason { FAILURE_REASON_UNDEFINED, FAILURE_REASON_CONNECTION_FAILURE } }
	public interface IUserStatsAndAchievementsRetrieveListener { enum FailureReason { FAILURE_REASON_UNDEFINED, FAILURE_REASON_CONNECTION_FAILURE } }
	public interface IStatsAndAchievementsStoreListener { enum FailureReason { FAILURE_REASON_UNDEFINED, FAILURE_REASON_CONNECTION_FAILURE } }

	public abstract class GalaxyListener : IDisposable
	{
		protected GalaxyListener() => GalaxyInstance.listeners.Add(this);
		public void Dispose() => GalaxyInstance.listeners.Remove(this);
	}

	public abstract class GlobalAuthListener : GalaxyListener
	{
		public abstract void OnAuthSuccess();
		public abstract void OnAuthFailure(IAuthListener.FailureReason reason);
		public abstract void OnAuthLost();
	}

	public abstract class GlobalGogServicesConnectionStateListener : GalaxyListener
	{
		public abstract void OnConnectionStateChange(GogServicesConnectionState state);
	}

	public abstract class GlobalUserStatsAndAchievementsRetrieveListener : GalaxyListener
	{
		public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
		public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason reason);
	}

	public abstract class GlobalStatsAndAchievementsStoreListener : GalaxyListener
	{
		public abstract void OnUserStatsAndAchievementsStoreSuccess();
		public abstract void OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason reason);
	}

	public abstract class GlobalAchievementChangeListener : GalaxyListener
	{
		public abstract void OnAchievementUnlocked(string name);
	}

	public static class GalaxyInstance
	{
		public static bool LoggedOn = true;
		internal static readonly List<GalaxyListener> listeners = new();
		static readonly List<Action> queue = new();
		static bool init, signedIn, retrieved;
		// server*: kept by the online services; stats/achievements: the client's copy since the last retrieve
		static Dictionary<string, int> serverStats = new(), stats = new();
		static Dictionary<string, uint> serverAchievements = new(), achievements = new();

		public class Error : Exception
		{
			public Error(string message) : base(message) { }
		}

		static ulong Hash(string s) => BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(s)));

		static void Check(bool ok = true, string what = "User is not signed in")
		{
			if (!init || !ok)
				throw new Error(init ? what : "Galaxy is not initialized");
		}

		static void Post<T>(Action<T> call) where T : GalaxyListener => queue.Add(() =>
		{
			foreach (var l in listeners.OfType<T>().ToList())
				if (listeners.Contains(l))
					call(l);
		});

		/// <summary>
		/// Init ignores the client ID and secret and contacts nothing; it only marks the instance
		/// initialized, unlike GOG Galaxy, which uses them to identify the game.
		/// </summary>
		public static void Init(InitParams p) => init = true;
		public static void Shutdown(bool unloadModule)
		{
			(init, signedIn, retrieved) = (false, false, false);
			queue.Clear();
		}
		public static void ShutdownEx(ShutdownParams p) => Shutdown(true);

		public static void ProcessData()
		{
			Check();
			var due = queue.ToList();
			queue.Clear();
			foreach (var a in due)
				a();
		}

		static T Api<T>() where T : new()
		{
			Check();
			return new T();
		}

		public static UserService User() => Api<UserService>();
		public static FriendsService Friends() => Api<FriendsService>();
		public static StatsService Stats() => Api<StatsService>();

		public static void Reset()
		{
			Shutdown(true);
			LoggedOn = true;
			listeners.Clear();
			serverStats.Clear();
			serverAchievements.Clear();
		}

		/// <summary>
		/// The user ID comes from a hash of the operating system's user name, not from a GOG
		/// account.
		/// </summary>
		static GalaxyID Me => new GalaxyID(Hash(Environment.UserName) >> 8 | 1UL << 56);

		public class UserService
		{
			public void SignInGalaxy()
			{
				Check();
				signedIn = true;
				// Sign-in always succeeds locally; only LoggedOn decides which connection state is
				// reported.
				Post<GlobalAuthListener>(l => l.OnAuthSuccess());
				var s = LoggedOn ? GogServicesConnectionState.GOG_SERVICES_CONNECTION_STATE_CONNECTED : GogServicesConnectionState.GOG_SERVICES_CONNECTION_STATE_DISCONNECTED;
				Post<GlobalGogServicesConnectionStateListener>(l => l.OnConnectionStateChange(s));
			}

			public void SignOut()
			{
				Check();
				if (signedIn)
					Post<GlobalGogServicesConnectionStateListener>(l => l.OnConnectionStateChange(GogServicesConnectionState.GOG_SERVICES_CONNECTION_STATE_DISCONNECTED));
				signedIn = retrieved = false;
			}

			public bool SignedIn() => signedIn;
			public bool IsLoggedOn() => SignedIn() && LoggedOn;

			public GalaxyID GetGalaxyID()
			{
				Check(signedIn);
				return Me;
			}

			public string GetIDToken()
			{
				var id = GetGalaxyID().ToString();
				return $"gog.{id}.{Hash("token" + id):x16}";
			}
		}

		public class FriendsService
		{
			public string GetPersonaName()
			{
				Check(signedIn);
				// Returns the operating system's user name in place of the GOG persona name.
				return Environment.UserName;
			}
		}

		public class StatsService
		{
			public void RequestUserStatsAndAchievements()
			{
				Check(signedIn);
				var me = Me;
				if (!LoggedOn)
				{
					Post<GlobalUserStatsAndAchievementsRetrieveListener>(l => l.OnUserStatsAndAchievementsRetrieveFailure(me, IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_CONNECTION_FAILURE));
					return;
				}
				queue.Add(() =>
				{
					if (!signedIn)
						return;
					stats = new(serverStats);
					achievements = new(serverAchievements);
					retrieved = true;
				});
				Post<GlobalUserStatsAndAchievementsRetrieveListener>(l => l.OnUserStatsAndAchievementsRetrieveSuccess(me));
			}

			public int GetStatInt(string name)
			{
				Check(retrieved, "Stats not retrieved");
				return stats.GetValueOrDefault(name);
			}

			public void SetStatInt(string name, int value)
			{
				Check(retrieved, "Stats not retrieved");
				stats[name] = value;
			}

			public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
			{
				Check(retrieved, "Stats not retrieved");
				unlocked = achievements.TryGetValue(name, out unlockTime);
			}

			public void SetAchievement(string name)
			{
				Check(retrieved, "Stats not retrieved");
				if (achievements.TryAdd(name, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
					Post<GlobalAchievementChangeListener>(l => l.OnAchievementUnlocked(name));
			}

			public void StoreStatsAndAchievements()
			{
				Check(retrieved, "Stats not retrieved");
				if (!LoggedOn)
				{
					Post<GlobalStatsAndAchievementsStoreListener>(l => l.OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason.FAILURE_REASON_CONNECTION_FAILURE));
					return;
				}
				serverStats = new(stats);
				serverAchievements = new(achievements);
				Post<GlobalStatsAndAchievementsStoreListener>(l => l.OnUserStatsAndAchievementsStoreSuccess());
			}
		}
	}
}
