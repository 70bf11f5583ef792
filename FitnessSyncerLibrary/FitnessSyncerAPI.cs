using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace FitnessSyncerLibrary
{
	public delegate void TokenChanged(ClientToken token);

	public class FitnessSyncerAPI
	{
		// Raised for each new token obtained, at sign-in and at renewal.
		public event TokenChanged tokenChanged;

		private string baseUrl;

		public FitnessSyncerAPI(string baseUrl) {
			this.baseUrl = baseUrl;
		}

		public ClientToken createClientToken(string email, string password, string applicationToken, string applicationTokenSecret) {
			return this.requestToken(new Dictionary<string, string> { { "grant_type", "password" }, { "username", email }, { "password", password },
				{ "client_id", applicationToken }, { "client_secret", applicationTokenSecret } });
		}

		public ClientToken refreshClientToken(string refreshToken, string applicationToken, string applicationTokenSecret, string redirect) {
			return this.requestToken(new Dictionary<string, string> { { "grant_type", "refresh_token" }, { "refresh_token", refreshToken },
				{ "client_id", applicationToken }, { "client_secret", applicationTokenSecret }, { "redirect_uri", redirect } });
		}

		private ClientToken requestToken(Dictionary<string, string> form) {
			string response = WebServiceQuery.makeRequest(HttpMethod.Post, this.baseUrl + "/api/oauth/token", new FormUrlEncodedContent(form), null);
			Dictionary<string, string> answer = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
			ClientToken token = new ClientToken(answer["access_token"], answer["refresh_token"]);
			this.tokenChanged?.Invoke(token);
			return token;
		}
	}
}
