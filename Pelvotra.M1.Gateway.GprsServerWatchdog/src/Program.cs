/*
 * Console tool that checks three Windows services in turn, TMGprs, TMGateway and TMWebComm, and
 * starts any whose status is Stopped. For each start it appends a timestamped line to watchdog.log
 * in a logs folder beside the executable. Each check has its own try, so a failure with one
 * service is written to standard error, sets exit code 1 and still lets the next check run.
 */
using System;
using System.ServiceProcess;
using System.IO;

namespace Pelvotra.M1.Gateway.GprsServerWatchdog
{
    public class Program
    {
        /// <summary>
        /// A service in any status other than Stopped, such as StartPending or Paused, is left
        /// alone.
        /// </summary>
        private static void Main(string[] args)
        {
            // Attempt to see if service has stopped
            try
            {
                ServiceController aServiceController = new ServiceController("TMGprs");
                if (aServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    // Start only requests the start and returns; the log line is written whether
                    // or not the service then comes up.
                    aServiceController.Start();

                    var folder = Path.Combine(Path.GetDirectoryName(
                        System.Reflection.Assembly.GetExecutingAssembly().Location), "logs");
                    var logFileName = Path.Combine(folder, "watchdog.log");

                    // Opens the log in append mode. If the logs folder does not exist, the
                    // constructor throws after the start request was already made, and the catch
                    // reports it.
                    var logFile = new StreamWriter(logFileName, true);
                    // The timestamp is month-day-year with an hh hour, which is the 12-hour clock,
                    // and has no AM/PM part.
                    logFile.WriteLine("{0} {1}", DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss"), "GPRS Server Status: Stopped... Restarting");
                    logFile.Close();
                }
            } catch (Exception ex) { Console.Error.WriteLine(ex); Environment.ExitCode = 1; }

            // Attempt to see if service has stopped
            try
            {
                ServiceController aServiceController = new ServiceController("TMGateway");
                if (aServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    aServiceController.Start();

                    var folder = Path.Combine(Path.GetDirectoryName(
                        System.Reflection.Assembly.GetExecutingAssembly().Location), "logs");
                    var logFileName = Path.Combine(folder, "watchdog.log");

                    var logFile = new StreamWriter(logFileName, true);
                    logFile.WriteLine("{0} {1}", DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss"), "Message Server Status: Stopped... Restarting");
                    logFile.Close();
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); Environment.ExitCode = 1; }

            // Attempt to see if service has stopped
            try
            {
                ServiceController aServiceController = new ServiceController("TMWebComm");
                if (aServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    aServiceController.Start();

                    var folder = Path.Combine(Path.GetDirectoryName(
                        System.Reflection.Assembly.GetExecutingAssembly().Location), "logs");
                    var logFileName = Path.Combine(folder, "watchdog.log");

                    var logFile = new StreamWriter(logFileName, true);
                    logFile.WriteLine("{0} {1}", DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss"), "Comm Server Status: Stopped... Restarting");
                    logFile.Close();
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); Environment.ExitCode = 1; }
        }
    }
}
