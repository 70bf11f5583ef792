using Xunit;

// The program's jobs, each run as the README starts it, standard input standing for the user.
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
		this.app.Dispose();
		this.server.Dispose();
	}

	[Fact]
	public void startShowsTheWindowAndAStatusMenuWhoseItemsWork() {
		this.start();
		this.app.send("click openDashboard", "click openStream", "click createNewAccountButton", "click openConfig", "click quitUploader");
		this.app.waitFor("(exited)");
		Assert.Contains("Version 1.0", File.ReadAllText(this.home + "FitnessSyncerUploader.log"));
		Assert.EndsWith("window shown: FitnessSyncer Uploader Settings\nstatus item: FitnessSyncer Uploader, menu: Open Dashboard | Open Stream | Settings… | Quit\n"
			+ site + "dashboard\n" + site + "stream\n" + site + "sign-in\nwindow shown: FitnessSyncer Uploader Settings\n(exited)", this.app.output);
		this.server.waitFor("version=1.0 200 {\"status\":\"latest\"}");
		Assert.DoesNotContain("alert", this.app.output);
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
		Assert.DoesNotContain(tint, this.app.show("password"));
		this.app.send("click saveButton");
		Assert.EndsWith("\"me@example.com\" " + tint, this.app.show("email"));
		Assert.EndsWith("\"wrong\" " + tint, this.app.show("password"));
		this.app.send("type password secret", "click saveButton");
		this.app.waitFor("window closed");
		Assert.Equal("password: \"\" background 1 1 1 1", this.app.show("password"));
		Assert.Matches("Token\": \"\\w{32}\",\\s+\"accessToken\": \"\\w{32}\",\\s+\"user\": \"me@example.com\"", File.ReadAllText(this.home + "config.cfg"));
	}

	[Fact]
	public void foldersAreAddedAndRemovedAndCancelRefillsTheForm() {
		this.start("", "{\"values\":{\"user\":\"a@b\"},\"sections\":{\"directory\":[\"" + this.home + "\",\"/missing\"]}}");
		this.app.send("type email other@b", "click addDirectoryButton", "/tmp", "select directoryTable 1");
		Assert.Equal("directoryTable: rows [" + this.home + ", /tmp], selected 1", this.app.show("directoryTable"));
		Assert.EndsWith("(enabled)", this.app.show("removeDirectoryButton"));
		this.app.send("click removeDirectoryButton");
		Assert.Equal("directoryTable: rows [" + this.home + "], selected -1", this.app.show("directoryTable"));
		Assert.EndsWith("(disabled)", this.app.show("removeDirectoryButton"));
		this.app.send("click directoryTable 0");
		Assert.EndsWith("(enabled)", this.app.show("removeDirectoryButton"));
		this.app.send("click removeDirectoryButton", "click cancelButton");
		this.app.waitFor("window closed");
		Assert.Contains("rows [" + this.home + "]", this.app.show("directoryTable"));
		Assert.Contains("\"a@b\"", this.app.show("email"));
	}

	[Fact]
	public void aNewActivityFileIsUploadedOnceWithANotification() {
		this.start();
		this.app.send("type email me@example.com", "type password secret", "click addDirectoryButton", this.home + "..", "click saveButton");
		this.app.waitFor("window closed");
		File.WriteAllText(this.home + "notes.txt", "notes");
		File.WriteAllText(this.home + "ride.gpx", "<gpx/>");
		this.app.waitFor("notification: New Upload: Successfully uploaded " + this.home + "ride.gpx");
		this.app.send("notification");
		this.app.waitFor(site + "notebook-editor?id=1");
		Assert.Equal("<gpx/>", File.ReadAllText(this.server.folder + "/ride.gpx"));
		Assert.DoesNotContain("notes.txt", this.server.output);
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
		this.app.waitFor("window shown");
	}
}
