/*
 * Controls the Windows services and scheduled tasks of the M1FE set, using the Task Scheduler
 * managed wrapper and ServiceController. The task name list drives bulk enable and disable. The
 * three service names drive bulk start and stop. Three builders register repeating tasks that run
 * an executable or a batch script located next to the running assembly. Service start and stop,
 * and task creation, print their own exceptions to the console instead of throwing them, and never
 * wait for a state change.
 */
using System;
using System.IO;
using System.Reflection;
using CommandLine;
using Microsoft.Win32.TaskScheduler;
using NLog;
using Pelvotra.M1.Configuration;
using TaskAction = Microsoft.Win32.TaskScheduler.ExecAction;
using TaskService = Microsoft.Win32.TaskScheduler.TaskService;
using System.ServiceProcess;
using Pelvotra.M1.Security;

namespace Pelvotra.M1.CLITools {
    class TaskUtilities {
        public const string Task_TMGprsWatchdog = "TMGprsWatchdog";
        public const string Task_TMGprsRestart = "TMGprsRestart";
        public const string Task_TMGatewayRestart = "TMGatewayRestart";
        public const string Task_TMGatewayQuickRestart = "TMGatewayQuickRestart";
        public const string Task_TMWatchdog = "TMGatewayQuickRestart";

        public const string Service_TMWebComm = "TMWebComm";
        public const string Service_TMGprs = "TMGprs";
        public const string Service_TMGateway = "TMGateway";

        /// <summary>
        /// These are the names that bulk enable and disable act on. The last entry is the literal
        /// name that CreateWatchdogTask registers.
        /// </summary>
        public static string[] M1FETasks = new string[] { Task_TMGprsWatchdog, Task_TMGprsRestart, Task_TMGatewayRestart,Task_TMGatewayQuickRestart, "TMWatchdog" };

        /// <summary>
        /// One TaskService connection serves the whole loop and is disposed afterwards. Scheduler
        /// exceptions are not caught here.
        /// </summary>
        public static void DisableAllM1FETasks()
        {
           using (TaskService ts = new TaskService())
            // Names with no registered task are skipped silently.
            foreach (string taskname in M1FETasks)
            {
                // The returned task object is changed in place, and nothing is registered again
                // afterwards.
                var gatewayQuickRestartTask = ts.GetTask(taskname);
                if (gatewayQuickRestartTask != null)
                gatewayQuickRestartTask.Enabled = false;

            }
        }

        /// <summary>
        /// Mirrors DisableAllM1FETasks, so names missing from the scheduler are also ignored here.
        /// </summary>
        public static void EnableAllM1FETasks()
        {
            using (TaskService ts = new TaskService())
            foreach(string taskname in M1FETasks)
            {
                var gatewayQuickRestartTask = ts.GetTask(taskname);
                if(gatewayQuickRestartTask != null)
                gatewayQuickRestartTask.Enabled = true;
                
            }
        }

        #region Service Controllers

        public static void StartTMWebComm()
        {
            StartService(Service_TMWebComm);
        }

        public static void StopTMWebComm()
        {
            StopService(Service_TMWebComm);
        }

        public static void StartTMGprs()
        {
            StartService(Service_TMGprs);
        }

        public static void StopTMGprs()
        {
            StopService(Service_TMGprs);
        }

        public static void StartTMGateway()
        {
            StartService(Service_TMGateway);
        }

        public static void StopTMGateway()
        {
            StopService(Service_TMGateway);
        }

        /// <summary>
        /// Only requests a start and returns at once. If the service is missing, already running or
        /// access is refused, the exception message is printed with the service name and swallowed.
        /// </summary>
        public static void StartService(string name)
        {
            try
            {
                ServiceController c = new ServiceController(name);
                c.Start();
           }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error starting {0} Server: {1}", name, ex.Message));
            }
        }

        /// <summary>
        /// Stops by the same pattern. A service that is already stopped or not installed produces a
        /// console message rather than an exception.
        /// </summary>
        public static void StopService(string name)
        {
            try
            {
                ServiceController c = new ServiceController(name);
                c.Stop();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error stopping {0} Server: {1}", name, ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// Stops TMWebComm, then TMGateway, then TMGprs. Each stop is only requested, so the
        /// services may still be shutting down when this returns.
        /// </summary>
        public static void StopAllM1FEServices()
        {
            StopTMWebComm();
            StopTMGateway();
            StopTMGprs();
        }

        /// <summary>
        /// Starts in the same order as the stop. A failure on one service is printed and does not
        /// keep the next one from being tried.
        /// </summary>
        public static void StartAllM1FEServices()
        {
            StartTMWebComm();
            StartTMGateway();
            StartTMGprs();
        }

        /// <summary>
        /// Rebuilds the TMWatchdog task on every call, so repeated runs leave one task with the
        /// current definition and a start time of now.
        /// </summary>
        public static void CreateWatchdogTask()
        {
            try
            {
                using (var ts = new TaskService())
                {
                // Deleting first drops any earlier triggers or actions, so the registration below
                // starts from this definition only.
                if (ts.GetTask("TMWatchdog") != null)
                    ts.RootFolder.DeleteTask("TMWatchdog",true);

                var td = ts.NewTask();

                td.RegistrationInfo.Description = "Scheduled checking of M1FE Services.";
                td.Settings.Hidden = true;

                // The daily trigger only anchors the schedule. The repetition below fires the
                // watchdog once per minute from StartBoundary.
                var dailyTrigger = new DailyTrigger((short)1);
                dailyTrigger.DaysInterval = 1;
                dailyTrigger.StartBoundary = DateTime.Now;
                dailyTrigger.Repetition.Interval = TimeSpan.FromMinutes(1);
                // A zero duration puts no end on the repetition within the day, so the one-minute
                // interval keeps running.
                dailyTrigger.Repetition.Duration = TimeSpan.Zero;
                td.Triggers.Add(dailyTrigger);

                // The executable is resolved against the running assembly's folder, so it must be
                // deployed beside this tool.
                var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                td.Actions.Add(new TaskAction(Path.Combine(folder, "Pelvotra.M1.Gateway.GprsServerWatchdog.exe"), null, null));

                // The task runs as SYSTEM with service-account logon, which is why no password is
                // passed.
                ts.RootFolder.RegisterTaskDefinition("TMWatchdog", td, TaskCreation.CreateOrUpdate,
                                                     "SYSTEM", null, TaskLogonType.ServiceAccount, null);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot create scheduled tasks. " + e.Message + ": " + e.StackTrace);
            }
        }

        /// <summary>
        /// Follows the CreateWatchdogTask pattern, keyed by Task_TMGatewayRestart, and runs a batch
        /// script from the scripts subfolder.
        /// </summary>
        public static void CreateSmsGatewayRestartTask()
        {
            try
            {
                using (var ts = new TaskService())
                {
                if (ts.GetTask(Task_TMGatewayRestart) != null)
                    ts.RootFolder.DeleteTask(Task_TMGatewayRestart,true);

                var td = ts.NewTask();

                td.RegistrationInfo.Description = "Scheduled restart of Pelvotra SMS Gateway Restart.";
                td.Settings.Hidden = true;

                var dailyTrigger = new DailyTrigger((short)1);
                dailyTrigger.DaysInterval = 1;
                dailyTrigger.StartBoundary = DateTime.Now;
                // 360 minutes gives a six-hour period. If started at 09:00, the script runs at
                // 09:00, 15:00, 21:00 and 03:00.
                dailyTrigger.Repetition.Interval = TimeSpan.FromMinutes(360);
                dailyTrigger.Repetition.Duration = TimeSpan.Zero;
                td.Triggers.Add(dailyTrigger);

                var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // A missing script is not detected at registration; it only fails when the task
                // runs.
                td.Actions.Add(new TaskAction(Path.Combine(folder, "scripts", "restart_sms_gateway_task.bat"), null, null));

                ts.RootFolder.RegisterTaskDefinition(Task_TMGatewayRestart, td, TaskCreation.CreateOrUpdate,
                                                     "SYSTEM", null, TaskLogonType.ServiceAccount, null);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot create scheduled tasks. " + e.Message + ": " + e.StackTrace);
            }
        }

        /// <summary>
        /// Same pattern again, registered under Task_TMGprsRestart.
        /// </summary>
        public static void CreateGprsGatewayRestartTask()
        {
            try
            {
                using (var ts = new TaskService())
                {
                if (ts.GetTask(Task_TMGprsRestart) != null)
                    ts.RootFolder.DeleteTask(Task_TMGprsRestart,true);

                var td = ts.NewTask();

                td.RegistrationInfo.Description = "Scheduled restart of Pelvotra GPRS Gateway Restart.";
                td.Settings.Hidden = true;

                var dailyTrigger = new DailyTrigger((short)1);
                dailyTrigger.DaysInterval = 1;
                dailyTrigger.StartBoundary = DateTime.Now;
                // Hourly repetition. If started at 09:00, it runs at 09:00, 10:00, 11:00 and so
                // on, 24 times a day.
                dailyTrigger.Repetition.Interval = TimeSpan.FromMinutes(60);
                dailyTrigger.Repetition.Duration = TimeSpan.Zero;
                td.Triggers.Add(dailyTrigger);

                var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                td.Actions.Add(new TaskAction(Path.Combine(folder, "scripts", "restart_gprs_gateway_task.bat"), null, null));

                ts.RootFolder.RegisterTaskDefinition(Task_TMGprsRestart, td, TaskCreation.CreateOrUpdate,
                                                     "SYSTEM", null, TaskLogonType.ServiceAccount, null);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot create scheduled tasks. " + e.Message + ": " + e.StackTrace);
            }
        }
    }
}
