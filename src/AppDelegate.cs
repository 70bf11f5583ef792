/*
 * Sets up the app at launch: builds the settings window controller, gives it the designer menu for
 * its status-bar item, shows the window, and wires menu items to open the dashboard page, the
 * stream page or the settings window.
 */
using Foundation;
using AppKit;

namespace FitnessSyncerUploaderMac
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		private MainWindowController mainWindowController;

		public AppDelegate ()
		{
		}

		public override void WillFinishLaunching (NSNotification notification)
		{
			// Reading Window loads the nib and runs the controller's AwakeFromNib, which copies
			// the stored menu onto the status item, so setMenu has to come first.
			this.mainWindowController = new MainWindowController ();
			this.mainWindowController.setMenu(genericMenu);
			mainWindowController.Window.MakeKeyAndOrderFront (this);
			openDashboard.Activated += (sender, e) => {
				this.openUrl("https://www.activitylog.example/dashboard");
			};
			openStream.Activated += (sender, e) => {
				this.openUrl("https://www.activitylog.example/stream");
			};
			openConfig.Activated += (sender, e) => {
				this.mainWindowController.ShowWindow(sender as NSObject);
			};
		}

		private void openUrl(string url) {
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}

		[Outlet]
		private NSMenu genericMenu { get; set; }

		[Outlet]
		private NSMenuItem openConfig { get; set; }

		[Outlet]
		private NSMenuItem openDashboard { get; set; }

		[Outlet]
		private NSMenuItem openStream { get; set; }

		[Outlet]
		private NSMenuItem quitUploader { get; set; }

		/// <summary>
		/// Disposes each outlet wrapper and clears its reference, so a second call finds nulls and
		/// does nothing.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (openConfig != null) {
				openConfig.Dispose ();
				openConfig = null;
			}
			if (openDashboard != null) {
				openDashboard.Dispose ();
				openDashboard = null;
			}
			if (openStream != null) {
				openStream.Dispose ();
				openStream = null;
			}
			if (quitUploader != null) {
				quitUploader.Dispose ();
				quitUploader = null;
			}
			if (genericMenu != null) {
				genericMenu.Dispose ();
				genericMenu = null;
			}
		}
	}
}
