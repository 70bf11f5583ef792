using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace FitnessSyncerLibrary
{
	public static class Logging
	{
		// Adds the log file path + name + ".log" beside the appenders already configured.
		public static void initialize(string path, string name) {
			FileAppender appender = new FileAppender();
			appender.File = path + name + ".log";
			appender.Layout = new PatternLayout("%date %-5level %logger - %message%newline%exception");
			appender.ActivateOptions();
			BasicConfigurator.Configure(appender);
		}
	}
}
