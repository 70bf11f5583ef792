using FitnessSyncerLibrary;
using Xunit;

/// <summary>
/// The upload rules, against the server stand-in, with ACTIVITYLOG_URL pointing at it.
/// </summary>
public class LibraryTests : IDisposable
{
	private const string baseUrl = "https://www.activitylog.example";
	private Run server = Run.server();
	private FitnessSyncerAPI api = new FitnessSyncerAPI(baseUrl);
	private string folder = Directory.CreateTempSubdirectory().FullName + "/";

	public LibraryTests() => Environment.SetEnvironmentVariable("ACTIVITYLOG_URL", this.server.url);

	public void Dispose() => this.server.Dispose();

	private Uploader uploader(ClientToken token, params string[] files) {
		Uploader uploader = new Uploader(this.api, this.folder + "queue.cfg", token, new RefreshToken(this.api, "app", "appSecret", baseUrl), baseUrl, new List<string> { "fit", "gpx" });
		foreach (string file in files) {
			File.WriteAllText(this.folder + file, file);
			uploader.addFile(this.folder + file);
		}
		return uploader;
	}

	[Fact]
	public async Task refusedAccessTokenIsRenewedOnceAndTheFileSent() {
		ClientToken token = this.api.createClientToken("me@example.com", "secret", "app", "appSecret");
		List<ClientToken> changed = new List<ClientToken>();
		this.api.tokenChanged += changed.Add;
		TaskCompletionSource<string> uploaded = new TaskCompletionSource<string>();
		Uploader uploader = this.uploader(new ClientToken("expired", token.refreshToken));
		uploader.uploadedFile += (file, uploadId) => uploaded.SetResult(file + " " + uploadId);
		File.WriteAllText(this.folder + "ride.fit", "ride");
		uploader.addFile(this.folder + "ride.fit");
		Assert.Equal(this.folder + "ride.fit 1", await uploaded.Task.WaitAsync(TimeSpan.FromMinutes(1)));
		Assert.NotEqual(token.refreshToken, Assert.Single(changed).refreshToken);
	}

	[Fact]
	public void pendingFilesStayInTheQueueFileAndUnlistedOnesAreIgnored() {
		// Neither token is known, so nothing can be sent yet.
		this.uploader(new ClientToken("unknown", "unknown"), "a.fit", "b.txt", "a.fit", "c.GPX");
		Assert.Equal(new[] { this.folder + "a.fit", this.folder + "c.GPX" }, File.ReadAllLines(this.folder + "queue.cfg"));
		this.server.waitFor("/api/oauth/token 400");
		this.uploader(this.api.createClientToken("me@example.com", "secret", "app", "appSecret"));
		this.server.waitFor("upload 2 c.GPX 5 bytes");
		Assert.Contains("upload 1 a.fit 5 bytes", this.server.output);
	}
}
