using DRIVE.StoreSDKWrapper.GOG;
using DRIVE.Utils;

namespace DRIVE.Managers
{
	public class CareerManager : MonoBehaviourSingleton<CareerManager>
	{
		public static string GetPlayerName() => GOGManager.PlayerName;
	}
}
