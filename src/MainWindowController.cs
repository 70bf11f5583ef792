/*
 * Runs the settings window and the background upload pipeline. AwakeFromNib wires the controls,
 * creates the status-bar item, builds the API client, token refresher and uploader from saved
 * tokens, loads the saved directories, and asks the server whether a newer release exists. Saving
 * checks the form, trades a typed password for tokens, stores user and directories, and restarts
 * the watchers; cancelling only reloads the form. Each upload callback raises a system
 * notification that opens the uploaded item when clicked.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using AppKit;
using FitnessSyncerLibrary;
using Newtonsoft.Json;

namespace FitnessSyncerUploaderMac
{
	[Register ("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
		private static ILog log = LogManager.GetLogger("com.fitnesssyncer");

		private const string baseUrl = "https://www.activitylog.example";
		private const string applicationToken = "<APPLICATION_TOKEN>";
		private const string applicationTokenSecret = "<APPLICATION_TOKEN_SECRET>";
		private const string redirect = "https://www.activitylog.example/fsuauth";

		/// <summary>
		/// The same extension list is given to the uploader and to every watcher.
		/// </summary>
		List<string> extensions = new List<string> { "fit", "tcx", "gpx", "kml", "kmz", "pwx" };

		private DirectoryDataSource directoryDataSource;
		private Config config = new Config();
		/// <summary>
		/// One watcher per configured directory that exists; loadConfiguration(false) rebuilds the
		/// whole list.
		/// </summary>
		private List<FileWatcher> fileWatcher = new List<FileWatcher>();
		private Uploader uploader;
		private FitnessSyncerAPI api;
		private RefreshToken refreshToken;
		/// <summary>
		/// The click handler reads this field at click time rather than a value captured per
		/// notification.
		/// </summary>
		private string lastUploadId;
		/// <summary>
		/// Guards the one-time registration of the notification center handlers, which would
		/// otherwise be added again on every upload.
		/// </summary>
		private bool notificationCenterConfigured;

		private NSColor normalColor;
		/// <summary>
		/// Tint for fields that failed validation; normalColor is captured from the email field in
		/// AwakeFromNib so it can be restored.
		/// </summary>
		private NSColor errorColor = NSColor.FromDeviceRgba(0.937f, 0.804f, 0.722f, 1.0f);

		private NSStatusItem notify;
		private NSMenu notifyMenu;

		public MainWindowController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
		}

		public MainWindowController () : base ("MainWindow")
		{
		}

		/// <summary>
		/// Must be called before the window loads, because AwakeFromNib copies this menu onto the
		/// status item.
		/// </summary>
		public void setMenu(NSMenu menu) {
			this.notifyMenu = menu;
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// The data source needs the table outlet, which is set only once the nib is loaded, so
			// it is created here rather than in a constructor.
			directoryDataSource = new DirectoryDataSource (this.directoryTable);
			this.Window.Level = NSWindowLevel.Floating;
			saveButton.Activated += (sender, e) => {
				save();
			};
			cancelButton.Activated += (sender, e) => {
				cancel();
			};
			createNewAccountButton.Activated += (sender, e) => {
				this.openUrl("https://www.activitylog.example/sign-in");
			};
			addDirectoryButton.Activated += (sender, e) => {
				NSOpenPanel openPanel = new NSOpenPanel();
				openPanel.AllowsMultipleSelection = false;
				openPanel.CanChooseDirectories = true;
				openPanel.CanChooseFiles = false;
				openPanel.CanCreateDirectories = false;
				openPanel.CanHide = false;
				openPanel.CanSelectHiddenExtension = true;
				// The sheet runs asynchronously; the path is added only when the user confirms
				// with OK, and nothing is stored until Save.
				openPanel.BeginSheet(this.Window, delegate(nint result) {
					if (result == (long)NSModalResponse.OK) {
						directoryDataSource.addDirectory(openPanel.Url.Path);
					}
				});
			};
			removeDirectoryButton.Activated += (sender, e) => {
				int row = (int)directoryTable.SelectedRow;
				if (row == -1) {
					// If this happens, check the logic in Activated for the table below
					log.Error("Button should not have been enabled; selected row is -1!");
					return;
				}
				directoryDataSource.removeDirectory(row);
				// Disabled after a removal so another row has to be chosen before the next one.
				removeDirectoryButton.Enabled = false;
			};
			directoryTable.DataSource = directoryDataSource;
			directoryTable.AllowsMultipleSelection = false;
			directoryTable.Activated += (sender, e) => {
				// The clicked row is selected, and the remove button then follows the resulting
				// selection.
				directoryTable.SelectRow(directoryTable.ClickedRow, false);
				removeDirectoryButton.Enabled = directoryTable.SelectedRow != -1;
			};
			directoryTable.SelectionIsChanging += delegate(object sender, EventArgs e) {
				removeDirectoryButton.Enabled = directoryTable.SelectedRow != -1;
			};
			// Sets the starting state, since the handlers above only run on later changes.
			removeDirectoryButton.Enabled = directoryTable.SelectedRow != -1;
			// Captured before any error tint is applied, so this is the stock background that the
			// editing handlers and save restore.
			normalColor = email.BackgroundColor;
			// Editing either field clears the tint on both, since a failed login tints both.
			email.EditingBegan += delegate(object sender, EventArgs e) {
				email.BackgroundColor = normalColor;
				password.BackgroundColor = normalColor;
			};
			password.EditingBegan += delegate(object sender, EventArgs e) {
				email.BackgroundColor = normalColor;
				password.BackgroundColor = normalColor;
			};
			this.notify = NSStatusBar.SystemStatusBar.CreateStatusItem(16);
			using (Stream icon = File.OpenRead(NSBundle.MainBundle.ResourcePath + "/FitnessSyncer-16x16.icns")) {
				this.notify.Image = NSImage.FromStream(icon);
			}
			this.notify.Menu = notifyMenu;
			this.notify.Title = "FitnessSyncer Uploader";
			this.notify.ToolTip = "FitnessSyncer Uploader uploads your health and fitness items to the FitnessSyncer Notebook";
			String path = MainClass.getDefaultPath();
			this.api = new FitnessSyncerAPI(baseUrl);
			this.refreshToken = new RefreshToken(this.api, applicationToken, applicationTokenSecret, redirect);
			this.api.tokenChanged += new TokenChanged(this.saveToken);
			// The uploader starts with the tokens last stored in config, empty strings on first
			// run; its queue file lives in the per-user config directory.
			this.uploader = new Uploader(api, Path.Combine(path, "queue.cfg"), new ClientToken(this.config.get("accessToken", string.Empty), this.config.get("refreshToken", string.Empty)), this.refreshToken, baseUrl, extensions);
			this.uploader.uploadedFile += new UploadedFile(this.uploadedFile);
			// false: stop any watchers, clear the upload queue, then start watchers for the saved
			// directories.
			this.loadConfiguration(false);
			try {
				// Sends this bundle's short version; the reply is read as a flat string map
				// holding either an error key or status and upgrade keys.
				string response = FitnessSyncerLibrary.WebServiceQuery.makeRequest("https://www.activitylog.example/Downloads/versionCheck.json?product=UploaderMac&version=" + NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString"));
				Dictionary<string, string> versionInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
				if (versionInfo.ContainsKey("error")) {
					log.Error("Received an error getting the latest version: " + response);
				} else {
					// Only newer leads to action; latest and any other status do nothing.
					switch (versionInfo["status"]) {
						case "latest":
							break;
						case "newer":
							// Any upgrade value other than optional is treated as required: the
							// user is told, the download page opens, and the current thread exits.
							if (versionInfo["upgrade"] != "optional") {
								this.showMessageBox("A manditory upgrade is available for FitnessSyncer Uploader. After clicking OK, this will open a browser window to complete the operation.", "New Version");
								this.openUrl("https://www.activitylog.example/Downloads");
								NSThread.Exit();
							} else if (this.showMessageBoxYesNo("A newer version of FitnessSyncer Uploader is available. Would you like to upgrade?", "New Version")) {
								this.openUrl("https://www.activitylog.example/Downloads");
							}
							break;
					}
				}
			} catch (Exception e) {
				log.Warn("Could not check version; ignoring", e);
			}
		}

		/// <summary>
		/// true only refreshes the form from config; false also stops the watchers, clears the
		/// upload queue and builds new watchers. Directories that no longer exist are neither
		/// listed nor watched, so a later save drops them from config.
		/// </summary>
		private void loadConfiguration(bool fromCancel) {
			this.email.StringValue = this.config.get("user", string.Empty);
			this.directoryDataSource.clear();
			if (!fromCancel) {
				if (this.fileWatcher.Count != 0) {
					log.Info("Stopping File Watchers");
					foreach (FileWatcher watcher in this.fileWatcher) {
						watcher.stop();
					}
					this.fileWatcher.Clear();
				}
				this.uploader.clearQueue();
			}
			if (!fromCancel) {
				log.Info("Starting File Watchers");
			}
			foreach (string pathToWatch in this.config.getSection("directory")) {
				if (Directory.Exists(pathToWatch)) {
					this.directoryDataSource.addDirectory(pathToWatch);
					if (!fromCancel) {
						fileWatcher.Add( new FileWatcher(this.uploader, pathToWatch, this.extensions) );
					}
				} else {
					log.Info("Not watching " + pathToWatch + " as it does not exist");
				}
			}
		}

		/// <summary>
		/// Called by the uploader after each upload; if NSUserNotification can't be created, the
		/// upload goes unannounced.
		/// </summary>
		private void uploadedFile(string file, string uploadId) {
			this.lastUploadId = uploadId;
			NSUserNotification notification = null;  
			try
			{
				notification = new NSUserNotification();
			}  
			catch  
			{  
				log.Info("Notification API is not available!");  
				return;
			}  
			notification.Title = "New Upload";  
			notification.InformativeText = "Successfully uploaded " + file;  
			notification.DeliveryDate = NSDate.Now;  
			notification.SoundName = NSUserNotification.NSUserNotificationDefaultSoundName;  
			NSUserNotificationCenter center = NSUserNotificationCenter.DefaultUserNotificationCenter;
			if (!notificationCenterConfigured) {
				center.DidActivateNotification += delegate(object s, UNCDidActivateNotificationEventArgs e) {
					this.openUrl("https://www.activitylog.example/notebook-editor?id=" + lastUploadId);
				};
				// Returning true shows the notification even while this app is frontmost.
				center.ShouldPresentNotification = delegate(NSUserNotificationCenter c, NSUserNotification n) {
					return true;
				};
				notificationCenterConfigured = true;
			}
			center.ScheduleNotification(notification);
		}

		/// <summary>
		/// Also the API's tokenChanged handler, so refreshed tokens are stored right away.
		/// </summary>
		private void saveToken(ClientToken creds) {
			log.Info("Saving new tokens");
			this.config.set("refreshToken", creds.refreshToken);
			this.config.set("accessToken", creds.accessToken);
			this.config.save();
		}

		new public MainWindow Window {
			get { return (MainWindow)base.Window; }
		}

		/// <summary>
		/// Order of checks: the email must be non-empty, a typed password is traded for new tokens,
		/// then an access token, new or stored, must exist. Each failure tints and focuses a field
		/// and leaves the window open. Example: a blank password with a stored token saves
		/// directly, while a blank password on first run tints the password field.
		/// </summary>
		private void save() {
			if (this.email.StringValue.Length == 0) {
				this.email.BackgroundColor = errorColor;
				this.email.BecomeFirstResponder();
				return;
			}
			this.email.BackgroundColor = normalColor;
			String accessToken = this.config.get("accessToken", string.Empty);
			if (this.password.StringValue.Length != 0) {
				log.Info("Attempting to get a new token");
				try {
					ClientToken token = this.api.createClientToken(this.email.StringValue, this.password.StringValue, applicationToken, applicationTokenSecret);
					saveToken(token);
					accessToken = token.accessToken;
				} catch (Exception e) {
					log.Warn("Exception getting tokens", e);
					this.email.BackgroundColor = errorColor;
					this.password.BackgroundColor = errorColor;
					this.password.BecomeFirstResponder();
					return;
				}
				// Cleared only after a successful exchange, so the password does not stay in the
				// form.
				this.password.StringValue = string.Empty;
			}
			if (accessToken.Length == 0) {
				this.password.BackgroundColor = errorColor;
				this.password.BecomeFirstResponder();
				return;
			}
			this.password.BackgroundColor = normalColor;
			this.config.set("user", this.email.StringValue);
			// Config is saved before loadConfiguration(false) reads it again, so the watchers
			// start on the directories just chosen.
			this.config.setSection("directory", this.directoryDataSource.getItems());
			this.config.save();
			this.loadConfiguration(false);
			Close ();
		}

		private void cancel() {
			// true drops unsaved form edits but keeps the running watchers and queue.
			this.loadConfiguration(true);
			Close ();
		}

		private void openUrl(string url) {
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}

		public void showMessageBox(string message, string title) {
			NSAlert alert = new NSAlert();
			alert.MessageText = title;
			alert.InformativeText = message;
			alert.RunModal();
		}

		public bool showMessageBoxYesNo(string message, string title) {
			NSAlert alert = new NSAlert();
			alert.MessageText = title;
			alert.InformativeText = message;
			alert.AddButton("Yes");
			alert.AddButton("No");
			// Yes is the first button added, so only a click on Yes returns true.
			return alert.RunModal() == (long)NSAlertButtonReturn.First;
		}

		[Outlet]
		private NSTabViewItem accountTabView { get; set; }

		[Outlet]
		private NSButton addDirectoryButton { get; set; }

		[Outlet]
		private NSButton cancelButton { get; set; }

		[Outlet]
		private NSButton createNewAccountButton { get; set; }

		[Outlet]
		private NSTabViewItem directoriesTabView { get; set; }

		[Outlet]
		private NSTableView directoryTable { get; set; }

		[Outlet]
		private NSTextField email { get; set; }

		[Outlet]
		private NSSecureTextField password { get; set; }

		[Outlet]
		private NSButton removeDirectoryButton { get; set; }

		[Outlet]
		private NSButton saveButton { get; set; }

		private void ReleaseDesignerOutlets ()
		{
			if (addDirectoryButton != null) {
				addDirectoryButton.Dispose ();
				addDirectoryButton = null;
			}
			if (cancelButton != null) {
				cancelButton.Dispose ();
				cancelButton = null;
			}
			if (createNewAccountButton != null) {
				createNewAccountButton.Dispose ();
				createNewAccountButton = null;
			}
			if (directoryTable != null) {
				directoryTable.Dispose ();
				directoryTable = null;
			}
			if (email != null) {
				email.Dispose ();
				email = null;
			}
			if (password != null) {
				password.Dispose ();
				password = null;
			}
			if (removeDirectoryButton != null) {
				removeDirectoryButton.Dispose ();
				removeDirectoryButton = null;
			}
			if (saveButton != null) {
				saveButton.Dispose ();
				saveButton = null;
			}
			if (accountTabView != null) {
				accountTabView.Dispose ();
				accountTabView = null;
			}
			if (directoriesTabView != null) {
				directoriesTabView.Dispose ();
				directoriesTabView = null;
			}
		}
	}
}
