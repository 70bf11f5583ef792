namespace FitnessSyncerLibrary
{
	public class ClientToken
	{
		public string accessToken;
		public string refreshToken;

		public ClientToken(string accessToken, string refreshToken) {
			this.accessToken = accessToken;
			this.refreshToken = refreshToken;
		}
	}
}
