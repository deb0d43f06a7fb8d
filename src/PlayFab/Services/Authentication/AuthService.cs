using DRIVE.StoreSDKWrapper.GOG;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace DRIVE.PlayFab.Services.Authentication
{
	/// <summary>
	/// Signs in to the game backend with the storefront's ID token.
	/// </summary>
	public class AuthService
	{
		public bool isLoggedViaPlayFab;

		public void Login()
		{
			var request = new LoginWithOpenIdConnectRequest { IdToken = GOGManager.GetToken(), CreateAccount = true };
			PlayFabClientAPI.LoginWithOpenIdConnect(request, result =>
			{
				isLoggedViaPlayFab = true;
				Debug.Log($"[PlayFab] Logged in as {result.PlayFabId}");
			}, error => Debug.LogError($"[PlayFab] Login failed: {error.GenerateErrorReport()}"));
		}
	}
}
