using Xunit;

/// <summary>
/// The program's jobs, each run as the README starts it, standard input standing for the user.
/// </summary>
public class AppTests : IDisposable
{
	private const string tint = "background 0.937 0.804 0.722 1";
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
		this.app.Dispose();
		this.server.Dispose();
	}

	[Fact]
	public void startLogsTheVersionAndShowsTheWindowAndStatusItem() {
		this.start();
		this.app.waitFor("status item: FitnessSyncer Uploader, menu: Open Dashboard | Open Stream | Settings… | Quit");
		Assert.Contains("window shown: FitnessSyncer Uploader Settings", this.app.output);
		Assert.Contains("Version 1.0", File.ReadAllText(this.home + "FitnessSyncerUploader.log"));
		this.server.waitFor("version=1.0 200 {\"status\":\"latest\"}");
		Assert.DoesNotContain("alert", this.app.output);
	}

	[Fact]
	public void menuAndAccountButtonOpenTheirPagesAndQuitEnds() {
		this.start();
		foreach (string outlet in new[] { "openDashboard", "openStream", "createNewAccountButton", "openConfig", "quitUploader" }) {
			this.app.send("click " + outlet);
		}
		this.app.waitFor("(exited)");
		Assert.EndsWith("/dashboard\nopen https://www.activitylog.example/stream\nopen https://www.activitylog.example/sign-in\nwindow shown: FitnessSyncer Uploader Settings\n(exited)", this.app.output);
	}

	[Fact]
	public void signInSavesTokensAndClosesTheWindowOnlyWhenTheFormIsRight() {
		this.start();
		this.app.send("click saveButton");
		Assert.EndsWith(tint, this.app.show("email"));
		this.app.send("type email me@example.com");
		Assert.DoesNotContain(tint, this.app.show("email"));
		// No password and no stored token.
		this.app.send("click saveButton");
		Assert.EndsWith(tint, this.app.show("password"));
		this.app.send("type password wrong");
		this.app.send("click saveButton");
		Assert.EndsWith("\"me@example.com\" " + tint, this.app.show("email"));
		Assert.DoesNotContain("closed", this.app.output);
		this.app.send("type password secret");
		this.app.send("click saveButton");
		this.app.waitFor("window closed");
		Assert.Equal("password: \"\" background 1 1 1 1", this.app.show("password"));
		Assert.Matches("\"refreshToken\": \"\\w+\",\\s+\"accessToken\": \"\\w+\",\\s+\"user\": \"me@example.com\"", File.ReadAllText(this.home + "config.cfg"));
	}

	[Fact]
	public void foldersAreAddedAndRemovedAndCancelRefillsTheForm() {
		this.start("", "{\"values\":{\"user\":\"a@b\"},\"sections\":{\"directory\":[\"" + this.home + "\",\"/missing\"]}}");
		this.app.send("type email other@b");
		this.app.send("click addDirectoryButton");
		this.app.send("/tmp");
		this.app.send("select directoryTable 1");
		Assert.Equal("directoryTable: rows [" + this.home + ", /tmp], selected 1", this.app.show("directoryTable"));
		Assert.EndsWith("(enabled)", this.app.show("removeDirectoryButton"));
		this.app.send("click removeDirectoryButton");
		Assert.Equal("directoryTable: rows [" + this.home + "], selected -1", this.app.show("directoryTable"));
		Assert.EndsWith("(disabled)", this.app.show("removeDirectoryButton"));
		this.app.send("click directoryTable 0");
		Assert.EndsWith("(enabled)", this.app.show("removeDirectoryButton"));
		this.app.send("click removeDirectoryButton");
		this.app.send("click cancelButton");
		this.app.waitFor("window closed");
		Assert.Contains("rows [" + this.home + "]", this.app.show("directoryTable"));
		Assert.Contains("\"a@b\"", this.app.show("email"));
	}

	[Fact]
	public void aNewActivityFileIsUploadedOnceWithANotification() {
		this.start();
		this.app.send("type email me@example.com");
		this.app.send("type password secret");
		this.app.send("click addDirectoryButton");
		this.app.send(this.home + "..");
		this.app.send("click saveButton");
		this.app.waitFor("window closed");
		File.WriteAllText(this.home + "notes.txt", "notes");
		File.WriteAllText(this.home + "ride.gpx", "<gpx/>");
		this.app.waitFor("notification: New Upload: Successfully uploaded " + this.home + "ride.gpx");
		this.app.send("notification");
		this.app.waitFor("open https://www.activitylog.example/notebook-editor?id=1");
		Assert.Equal("<gpx/>", File.ReadAllText(this.server.folder + "/ride.gpx"));
		Assert.DoesNotContain("notes.txt", this.server.output);
	}

	[Theory]
	[InlineData("optional", "Yes", "[Yes | No]\nopen https://www.activitylog.example/Downloads\nwindow shown")]
	[InlineData("optional", "No", "Would you like to upgrade? [Yes | No]\nwindow shown")]
	[InlineData("mandatory", "", "A manditory upgrade is available for FitnessSyncer Uploader. After clicking OK, this will open a browser window to complete the operation. [OK]\nopen https://www.activitylog.example/Downloads\n(exited)")]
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
		this.app.waitFor("window shown");
	}
}
