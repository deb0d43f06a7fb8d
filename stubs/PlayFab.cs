// Stand-in for the PlayFab client SDK's OpenID Connect sign-in (the game backend; not rebuilt): player ids derived from the token.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using PlayFab.ClientModels;

namespace PlayFab.ClientModels
{
	public class LoginWithOpenIdConnectRequest
	{
		public string ConnectionId, IdToken;
		public bool? CreateAccount;
	}

	public class LoginResult
	{
		public string PlayFabId;
	}
}

namespace PlayFab
{
	public enum PlayFabErrorCode { InvalidIdToken }

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		public string GenerateErrorReport() => $"{Error}: {ErrorMessage}";
	}

	public static class PlayFabClientAPI
	{
		public static void LoginWithOpenIdConnect(LoginWithOpenIdConnectRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			// Runs synchronously with no server: any non-empty token succeeds and the ID is hashed
			// locally, unlike PlayFab, which validates the token remotely; CreateAccount is
			// ignored.
			if (string.IsNullOrEmpty(request.IdToken))
				errorCallback?.Invoke(new PlayFabError { Error = PlayFabErrorCode.InvalidIdToken, ErrorMessage = "Login refused: no ID token" });
			else
				resultCallback?.Invoke(new LoginResult { PlayFabId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.ConnectionId + "|" + request.IdToken)), 0, 8) });
		}
	}
}
