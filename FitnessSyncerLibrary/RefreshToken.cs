namespace FitnessSyncerLibrary
{
	// Renews a ClientToken with its refresh token; the api raises tokenChanged with the new one.
	public class RefreshToken
	{
		private FitnessSyncerAPI api;
		private string applicationToken;
		private string applicationTokenSecret;
		private string redirect;

		public RefreshToken(FitnessSyncerAPI api, string applicationToken, string applicationTokenSecret, string redirect) {
			this.api = api;
			this.applicationToken = applicationToken;
			this.applicationTokenSecret = applicationTokenSecret;
			this.redirect = redirect;
		}

		public ClientToken refresh(ClientToken token) {
			return this.api.refreshClientToken(token.refreshToken, this.applicationToken, this.applicationTokenSecret, this.redirect);
		}
	}
}
