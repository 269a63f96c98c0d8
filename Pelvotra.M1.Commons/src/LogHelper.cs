/*
 * Sends each device's messages to its own dated log file under the program's folder, creating the
 * NLog file target and Info rule the first time a device is seen each day.
 */
using System;
using NLog;
using NLog.Targets;
using NLog.Config;
using System.IO;
using System.Reflection;

namespace Pelvotra.M1.Commons
{
	public class LogHelper
	{
		public const string DEVICE_LOG_BASE_DIR = "logs/devices/";
		public const string DEVICE_LOG_FILENAME_PATTERN = "device_{0}_{1}";

		public static Logger GetLoggerForDevice(string id)
		{
			// For example, id 42 gives device_42_ followed by today's yyyy-MM-dd, so a new day
			// creates a new file while older targets stay registered.
			string loggerName = string.Format(DEVICE_LOG_FILENAME_PATTERN, id, System.DateTime.Now.ToString("yyyy-MM-dd"));
			Target target = NLog.LogManager.Configuration.FindTargetByName(loggerName);
			if (target == null)
			{
				//there is no target so create a new target
				FileTarget fileTarget = new FileTarget();
				fileTarget.FileName = Path.Combine(AssemblyDirectory, DEVICE_LOG_BASE_DIR, loggerName + ".log");
				fileTarget.Layout = "${message}";

				//finish configuration
				NLog.LogManager.Configuration.AddTarget(loggerName, fileTarget);

				// The rule matches only this exact logger name, so only the logger returned below
				// writes here.
				LoggingRule loggingRule = new LoggingRule(loggerName, NLog.LogLevel.Info, fileTarget);
				NLog.LogManager.Configuration.LoggingRules.Add(loggingRule);
				// Without this call, loggers that already exist would not pick up the new rule.
				NLog.LogManager.ReconfigExistingLoggers();
			}

			return NLog.LogManager.GetLogger(loggerName);
		}

		public static string AssemblyDirectory
		{
			get
			{
				string codeBase = Assembly.GetExecutingAssembly().CodeBase;
				UriBuilder uri = new UriBuilder(codeBase);
				// Unescaping turns encoded characters such as %20 back into real path text.
				string path = Uri.UnescapeDataString(uri.Path);
				return Path.GetDirectoryName(path);
			}
		}
	}
}
