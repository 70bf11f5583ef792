using FitnessSyncerLibrary;
using Xunit;

// What the program does, each run as the README starts it, standard input standing for the user.
public class AppTests : IDisposable
{
	private const string site = "open https://www.activitylog.example/", tint = "background 0.937 0.804 0.722 1";
	private Run server;
	private Run app;
	private string home = Directory.CreateTempSubdirectory().FullName + "/Library/FitnessSyncerUploader/";

	private void start(string serverArguments = "", string config = "{}") {
		this.server ??= Run.server(serverArguments);
		Directory.CreateDirectory(this.home);
		File.WriteAllText(this.home + "config.cfg", config);
		this.app = new Run("src/FitnessSyncerUploaderMac", "", ("HOME", this.home + "../.."), ("ACTIVITYLOG_URL", this.server.url));
	}

	public void Dispose() {
		this.app?.Dispose();
		this.server.Dispose();
	}

	[Fact]
	public void startShowsTheWindowAndAStatusMenuWhoseItemsWork() {
		this.start();
		this.app.send("click openDashboard", "click openStream", "click createNewAccountButton", "click openConfig", "click quitUploader");
		this.app.waitFor("(exited)");
		Assert.Contains("Version 1.0", File.ReadAllText(this.home + "FitnessSyncerUploader.log"));
		Assert.EndsWith("window shown: FitnessSyncer Uploader Settings\nstatus item: FitnessSyncer Uploader, menu: Open Dashboard | Open Stream | Settings… | Quit\n"
			+ site + "dashboard\n" + site + "stream\n" + site + "sign-in\nwindow shown: FitnessSyncer Uploader Settings\n(exited)\n", this.app.output);
		Assert.DoesNotContain("alert", this.app.output);
		this.server.waitFor("version=1.0 200 {\"status\":\"latest\"}");
	}

	[Fact]
	public void signInSavesTokensAndClosesTheWindowOnlyWhenTheFormIsRight() {
		this.start();
		this.app.send("click saveButton");
		Assert.Contains("email: \"\" " + tint, this.app.show());
		this.app.send("type email me@example.com", "click saveButton");
		// No password and no stored token.
		Assert.Contains("password: \"\" " + tint, this.app.show());
		this.app.send("type password wrong");
		Assert.Contains("password: \"wrong\" background 1 1 1 1", this.app.show());
		this.app.send("click saveButton");
		Assert.Contains("email: \"me@example.com\" " + tint + "\npassword: \"wrong\" " + tint, this.app.show());
		this.app.send("type email me@example.com", "type password secret", "click saveButton", "show");
		Assert.Contains("window closed", this.app.waitFor("password: \"\" background 1 1 1 1") + this.app.output);
		Assert.Matches("Token\": \"\\w{32}\",\\s+\"accessToken\": \"\\w{32}\",\\s+\"user\": \"me@example.com\"", File.ReadAllText(this.home + "config.cfg"));
	}

	[Fact]
	public void foldersAreAddedAndRemovedAndCancelRefillsTheForm() {
		string folder = Directory.CreateTempSubdirectory().FullName;
		this.start("", "{\"sections\":{\"directory\":[\"" + folder + "\",\"/missing\"]}}");
		this.app.send("click addDirectoryButton", "/tmp", "select directoryTable 1");
		Assert.Contains("rows [" + folder + ", /tmp], selected 1\naddDirectoryButton: Add… (enabled)\nremoveDirectoryButton: Remove (enabled)", this.app.show());
		this.app.send("click removeDirectoryButton");
		Assert.Contains("rows [" + folder + "], selected -1\naddDirectoryButton: Add… (enabled)\nremoveDirectoryButton: Remove (disabled)", this.app.show());
		this.app.send("click directoryTable 0");
		Assert.Contains("Remove (enabled)", this.app.show());
		this.app.send("click removeDirectoryButton", "click cancelButton");
		Assert.Contains("window closed", this.app.show());
		Assert.Contains("rows [" + folder + "]", this.app.show());
		// A watched folder deleted since is dropped from the table too.
		Directory.Delete(folder);
		this.app.send("click openConfig", "click cancelButton");
		Assert.Contains("rows []", this.app.show());
	}

	[Fact]
	public void aNewActivityFileIsUploadedOnceWithARenewedTokenAndANotification() {
		this.server = Run.server();
		Environment.SetEnvironmentVariable("ACTIVITYLOG_URL", this.server.url);
		ClientToken token = new FitnessSyncerAPI("https://www.activitylog.example").createClientToken("me@example.com", "secret", "app", "appSecret");
		this.start("", "{\"values\":{\"accessToken\":\"expired\",\"refreshToken\":\"" + token.refreshToken + "\"},\"sections\":{\"directory\":[\"" + this.home + "\"]}}");
		this.app.waitFor("status item");
		File.WriteAllText(this.home + "notes.txt", "notes");
		File.WriteAllText(this.home + "ride.gpx", "<gpx/>");
		this.app.waitFor("notification: New Upload: Successfully uploaded " + this.home + "ride.gpx");
		this.app.send("notification");
		this.app.waitFor(site + "notebook-editor?id=1");
		this.server.waitFor("upload 1 ride.gpx 6 bytes");
		Assert.DoesNotContain("notes.txt", this.server.output);
		Assert.DoesNotContain("expired", File.ReadAllText(this.home + "config.cfg"));
		// With the service gone, a new file stays queued.
		this.server.Dispose();
		File.WriteAllText(this.home + "run.fit", "run");
		this.app.waitFor("Could not upload");
		Assert.Equal(this.home + "run.fit", File.ReadAllText(this.home + "queue.cfg").Trim());
	}

	[Theory]
	[InlineData("optional", "Yes", "upgrade? [Yes | No]\n" + site + "Downloads\nwindow shown")]
	[InlineData("optional", "No", "upgrade? [Yes | No]\nwindow shown")]
	[InlineData("mandatory", "", "operation. [OK]\n" + site + "Downloads\n(exited)")]
	public void aNewerVersionIsOffered(string upgrade, string answer, string expected) {
		this.start("--latest 1.2 --upgrade " + upgrade);
		this.app.send(answer);
		this.app.waitFor(expected.Split('\n').Last());
		Assert.Contains(expected, this.app.output);
	}

	[Fact]
	public void aVersionCheckWithNoAnswerIsOnlyLogged() {
		this.server = Run.server();
		this.server.Dispose();
		this.start();
		this.app.waitFor("Could not check version; ignoring");
	}
}
