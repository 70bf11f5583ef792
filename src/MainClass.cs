/*
 * Program entry. It prepares the per-user config directory under the home Library folder and sets
 * up log4net and the shared logging helper there. It then logs a startup banner with the bundle's
 * short version string, sends unhandled exceptions to the log, and hands control to the Cocoa run
 * loop.
 */
using log4net;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using AppKit;
using Foundation;
using FitnessSyncerLibrary;

namespace FitnessSyncerUploaderMac
{
	static class MainClass
	{
		private static ILog log = LogManager.GetLogger("com.fitnesssyncer");

		static void Main (string[] args)
		{
			NSApplication.Init ();
			// The directory is created before Logging.initialize, which is given this path.
			String path = getDefaultPath ();
			if (!Directory.Exists (path)) {
				Directory.CreateDirectory (path);
			}
			log4net.Config.BasicConfigurator.Configure();
			Logging.initialize (path, "FitnessSyncerUploader");
			log.Info ("FitnessSyncer Uploader for Mac Version " + NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString"));
			log.Info ("Copyright 2014 by ElleRix, Inc.");
			log.Info ("All Rights Reserved.");
			log.Info (string.Empty);
			log.Info ("Using " + path + " for config");
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(unhandledExceptionHandler);
			NSApplication.Main (args);
		}

		private static void unhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args) {
			Exception e = (Exception) args.ExceptionObject;
			log.Error ("Uncaught exception", e);
		}

		public static String getDefaultPath() {
			String userFolderPath = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
			String path = Path.Combine(userFolderPath, "Library", "FitnessSyncerUploader");
			// Path.Combine leaves no trailing slash, so one is added; for a home of /Users/a the
			// result is /Users/a/Library/FitnessSyncerUploader/.
			if (!path.EndsWith ("/")) {
				path += "/";
			}
			return path;
		}
	}
}
