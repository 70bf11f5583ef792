using FitnessSyncerLibrary;
using Xunit;

public class LibraryTests
{
	[Fact]
	public void pendingFilesStayQueuedAndARefusedTokenIsRenewedOnce() {
		using Run server = Run.server();
		Environment.SetEnvironmentVariable("ACTIVITYLOG_URL", server.url);
		string baseUrl = "https://www.activitylog.example", folder = Directory.CreateTempSubdirectory().FullName + "/";
		FitnessSyncerAPI api = new FitnessSyncerAPI(baseUrl);
		RefreshToken refreshToken = new RefreshToken(api, "app", "appSecret", baseUrl);
		List<string> extensions = new List<string> { "fit" };
		// Neither token is known, so nothing can be sent.
		Uploader refused = new Uploader(api, folder + "queue.cfg", new ClientToken("unknown", "unknown"), refreshToken, baseUrl, extensions);
		foreach (string name in new[] { "a.fit", "b.txt", "a.fit", "c.FIT" }) {
			File.WriteAllText(folder + name, name);
			refused.addFile(folder + name);
		}
		Assert.Equal(new[] { folder + "a.fit", folder + "c.FIT" }, File.ReadAllLines(folder + "queue.cfg"));
		server.waitFor("/api/oauth/token 400");
		ClientToken token = api.createClientToken("me@example.com", "secret", "app", "appSecret");
		List<string> changed = new List<string>();
		api.tokenChanged += newToken => changed.Add(newToken.accessToken);
		Uploader uploader = new Uploader(api, folder + "queue.cfg", new ClientToken("expired", token.refreshToken), refreshToken, baseUrl, extensions);
		server.waitFor("upload 2 c.FIT 5 bytes");
		Assert.Contains("upload 1 a.fit 5 bytes", server.output);
		Assert.Single(changed);
		Assert.Empty(File.ReadAllLines(folder + "queue.cfg"));
	}
}
