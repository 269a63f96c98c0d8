/*
 * Writes the headers of incoming HTTP requests to a log file per session. For each request that
 * carries an authentication header, AfterReceiveRequest joins all headers into one line, masks the
 * credential values, and logs the line at Info to a logger named by that header's value. GetLogger
 * creates the file target and rule for that logger on first use, under a lock, using the log
 * directory from TMCommServerSettings. GetSessionLogFileName keeps the file inside that directory.
 * Failures go to the main logger taken from TMWebComm, and the request passes on unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Gateway.WebComm;

namespace Pelvotra.M1.Gateway.WebComm
{
    public class MessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// Taken lazily from TMWebComm.MainLogger on a request; while it stays null, no session
        /// logging happens.
        /// </summary>
        private static Logger _objMainLogging = null;
        /// <summary>
        /// Serializes the check-and-configure step in GetLogger, so concurrent first requests for
        /// the same key don't both add a target and rule.
        /// </summary>
        private static readonly object _configLock = new object();

        #region IDispatchMessageInspector Members

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel,
                                          InstanceContext instanceContext)
        {
            if (_objMainLogging == null)
            {
                _objMainLogging = TMWebComm.MainLogger;
            }


            IncomingWebRequestContext webRequest = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection myHeaders = webRequest.Headers;
            string sessionToLog = myHeaders.Get("authentication");

            // Requests without an authentication header are not logged at all.
            if (!string.IsNullOrEmpty(sessionToLog) && _objMainLogging != null)

            {
                try
                {
                    Dictionary<string, string> sessionHeader = new Dictionary<string, string>();
                    foreach (var key in myHeaders.Keys)
                    {
                        string headerName = (String)key;
                        // The values of Authentication and Authorization are replaced with ***, so
                        // credentials are not written to the session file.
                        sessionHeader.Add(headerName, IsSecretHeader(headerName) ? "***" : myHeaders.Get(headerName));
                    }                       

                    // Example: headers authentication=s1 and Host=api give
                    // "authentication=***|Host=api". The sequence is never empty here because the
                    // authentication header is present, so Aggregate without a seed does not
                    // throw.
                    string logValue = sessionHeader.Select(x => x.Key + "=" + x.Value)
                        .Aggregate((s1, s2) => s1 + "|" + s2);
                    var logger = GetLogger(sessionToLog);
                    logger.Info(logValue);
                }
                catch (Exception ex)
                {
                    // Any error is reported to the main logger and swallowed, so the request is
                    // still processed.
                    _objMainLogging.Error("Error session logging: " + ex.Message + " " + ex.StackTrace);
                 }
            }

            // No correlation state is needed, because BeforeSendReply does nothing.
            return null;
        }

        #endregion

        private static bool IsSecretHeader(string headerName)
        {
            return string.Equals(headerName, "authentication", StringComparison.OrdinalIgnoreCase)
                || string.Equals(headerName, "authorization", StringComparison.OrdinalIgnoreCase);
        }

        public static Logger GetLogger(string key)
        {
            Logger logger = LogManager.GetLogger(key);

            lock (_configLock)
            if (!logger.IsInfoEnabled)//Is logger changed?
            {
                TMCommServerSettings objSettings = TMCommServerSettings.FromConfig();

                var fileTarget = new FileTarget();
                fileTarget.FileName = GetSessionLogFileName(objSettings.LogDirectory, key);
                fileTarget.EnableFileDelete = true;
                fileTarget.CreateDirs = true;
                fileTarget.Layout = "${longdate} | ${level}|${message}";
                fileTarget.Name = key + "_fLog";

                var rule = new LoggingRule(key, LogLevel.Info, fileTarget);

                LogManager.Configuration.AddTarget(key, fileTarget);
                LogManager.Configuration.LoggingRules.Add(rule);
                // Applies the new rule to loggers that already exist, so the re-fetch below
                // returns one with Info enabled.
                LogManager.ReconfigExistingLoggers();

                var logEvent = new LogEventInfo(LogLevel.Trace, "", key);
                logger.Log(logEvent);


                logger = LogManager.GetLogger(key);
            }
            return logger;
        }

        private static string GetSessionLogFileName(string logDirectory, string key)
        {
            string fileName = Path.Combine(logDirectory ?? string.Empty, key + ".log");
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(logDirectory) ? "." : logDirectory);
            // The trailing separator keeps a sibling directory such as logs2 from passing the
            // prefix check for logs.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullName = Path.GetFullPath(Path.Combine(baseDir, key + ".log"));
            // GetFullPath resolves "..", so a key like ../x ends up outside baseDir and is
            // rejected. Keys with "${" are rejected because NLog would expand them as layout
            // renderers in the file name.
            if (key.Contains("${") || !fullName.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Session log file name is outside of the log directory.");
            }
            // Returns the path built from the raw directory: for example, a null directory and key
            // s1 give "s1.log".
            return fileName;
        }
    }
}
