// Stand-in for the PlayFab client SDK's OpenID Connect sign-in: accounts in memory, player ids derived from the token.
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
		public string PlayFabId, SessionTicket;
		public bool NewlyCreated;
	}
}

namespace PlayFab
{
	public enum PlayFabErrorCode { Unknown, InvalidIdToken, AccountNotFound }

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		public string GenerateErrorReport() => $"{Error}: {ErrorMessage}";
	}

	public static class PlayFabClientAPI
	{
		static readonly HashSet<string> accounts = new();

		public static void LoginWithOpenIdConnect(LoginWithOpenIdConnectRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			var id = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.ConnectionId + "|" + request.IdToken)), 0, 8);
			var e = string.IsNullOrEmpty(request.IdToken) ? PlayFabErrorCode.InvalidIdToken : !accounts.Contains(id) && request.CreateAccount != true ? PlayFabErrorCode.AccountNotFound : PlayFabErrorCode.Unknown;
			if (e != PlayFabErrorCode.Unknown)
				errorCallback?.Invoke(new PlayFabError { Error = e, ErrorMessage = "Login refused: " + e });
			else
				resultCallback?.Invoke(new LoginResult { PlayFabId = id, NewlyCreated = accounts.Add(id), SessionTicket = id + "-" + Guid.NewGuid().ToString("N") });
		}
	}
}
