/*
 * Backs a dialog that registers a recurring Windows scheduled task. The constructor sets up the
 * create and cancel commands and defaults the start to midnight of the next Sunday (today if today
 * is Sunday), repeating every seven days. The create command writes each string in TaskList as one
 * line of a .bat file next to the executing assembly. It then deletes any task with the same name
 * and registers a daily trigger that runs that batch file under the SYSTEM account. After a
 * successful registration, and whenever cancel runs, OnCancelScheduledTask is raised.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Pelvotra.M1.DatabaseTools
{
   public class ScheduleDialogVM : System.ComponentModel.INotifyPropertyChanged
   {
      /// <summary>
      /// Names both the registered task and the batch file, which is lowercased, so "TMTask" gives
      /// tmtask.bat.
      /// </summary>
      private string _taskName = "TMTask";
      private ICommand _createScheduledTaskCommand;
      private ICommand _cancelScheduledTaskCommand;

      private DateTime _startDate;
      private DateTime _startTime;
      private int _recurDays;
      private List<string> _taskList;

      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

      public event EventCancelScheduleTask OnCancelScheduledTask;

      public delegate void EventCancelScheduleTask(object sender, EventArgs e);

      public ScheduleDialogVM()
      {
         // Both commands can always run, because their can-execute functions always return true.
         this._createScheduledTaskCommand = new RelayCommand("Create Scheduled Task", param => this.CreateScheduledTask(), param => this.CanCreateScheduledTask());
         this._cancelScheduledTaskCommand = new RelayCommand("Cancel Scheduled Task", param => this.CancelScheduledTask(), param => this.CanCancelScheduledTask());

         _taskList = new List<string>();

         DateTime nextSunday = getDateTimeNextSunday();
         // Both fields hold a full date and time. DateStart and TimeStart each rebuild their value
         // using parts of the other.
         this._startDate = new DateTime(nextSunday.Year, nextSunday.Month, nextSunday.Day, 0, 0, 0);
         this._startTime = new DateTime(nextSunday.Year, nextSunday.Month, nextSunday.Day, 0, 0, 0);
         this._recurDays = 7;
      }

      protected void NotifyPropertyChanged(string propertyName)
      {
         if (this.PropertyChanged != null) {
            this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
         }
      }

      public List<string> TaskList {
         get { return this._taskList; }
         set { this._taskList = value; }
      }

      public DateTime DateStart {
         get { return this._startDate; }
         set {
            // Takes the date from value and the hour and minute from _startTime, and drops
            // seconds. For example, picking day 10 while the time is 06:30 stores day 10 at 06:30.
            this._startDate = new DateTime(value.Year, value.Month, value.Day, this._startTime.Hour, this._startTime.Minute, 0);
            NotifyPropertyChanged("DateStart");
         }
      }

      public DateTime TimeStart {
         get { return this._startTime; }
         set {
            // Takes the hour and minute from value and the date from _startDate.
            // CreateScheduledTask reads only the clock part of _startTime.
            this._startTime = new DateTime(this._startDate.Year, this._startDate.Month, this._startDate.Day, value.Hour, value.Minute, 0);
            NotifyPropertyChanged("TimeStart");
         }
      }

      public int RecurDays {
         get { return _recurDays; }
         set {
            _recurDays = value;
            NotifyPropertyChanged("RecurDays");
         }
      }

      public string TaskName {
         get { return _taskName; }
         set { _taskName = value; }
      }

      public ICommand CreateScheduledTaskCommand {
         get { return this._createScheduledTaskCommand; }
      }

      public ICommand CancelScheduledTaskCommand {
         get { return this._cancelScheduledTaskCommand; }
      }

      public Boolean CanCancelScheduledTask()
      {
         return true;
      }

      private void CreateScheduledTask()
      {
         try {
				string batchJob = createBatchJob();

            using (TaskService ts = new TaskService()) {

            // A task that already has this name is deleted before the new definition is
            // registered.
            var task = ts.GetTask(this._taskName);
            if (task != null) {
               ts.RootFolder.DeleteTask(_taskName, true);
            }
            // Task object
				TaskDefinition td = ts.NewTask();
				td.RegistrationInfo.Description = "Scheduled archiving and maintenance for Pelvotra M1 Fleet Enterprise";

				// Task object trigger
				var daily = new DailyTrigger((short)_recurDays);

				// The trigger starts on the day from _startDate at the clock time from _startTime.
				daily.StartBoundary = new DateTime(this._startDate.Year, this._startDate.Month, this._startDate.Day, this._startTime.Hour, this._startTime.Minute, this._startTime.Second);
				daily.Repetition.Interval = new TimeSpan(_recurDays,0,0,0);

				td.Triggers.Add(daily);

				// Runs the batch file with no arguments, using its own folder as the working
				// directory.
				var taskAction = new ExecAction(batchJob, null, null);
				taskAction.WorkingDirectory = System.IO.Path.GetDirectoryName(batchJob);
				
				td.Actions.Add(taskAction);

            // Registers under the SYSTEM service account with no password, and CreateOrUpdate
            // replaces a task with the same name.
            ts.RootFolder.RegisterTaskDefinition(this._taskName, td, TaskCreation.CreateOrUpdate, "SYSTEM", null, TaskLogonType.ServiceAccount, null);

            MessageBox.Show("Task created. You can monitor task status from the logs of M1FE Tools.", "Task Created", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Reuses the cancel path to raise OnCancelScheduledTask once the task is registered.
            this.CancelScheduledTask();
            }
         }
         catch (Exception ex) {
            // A failure in any step (writing the batch file, deleting or registering the task) is
            // shown in a message box and not rethrown.
            MessageBox.Show("Failed to schedule the task. " + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }

      private string createBatchJob()
      {
			// CodeBase is a file URI. UriBuilder.Path plus unescaping turns it into a local path,
			// for example turning %20 back into a space.
			string fullPath2CurrentExe = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
			UriBuilder uri = new UriBuilder(fullPath2CurrentExe);
			string pathFileSource = Uri.UnescapeDataString(uri.Path);

			string pathDir = System.IO.Path.GetDirectoryName(pathFileSource);
			string batchJob = System.IO.Path.Combine(pathDir, _taskName.ToLower() + ".bat");

         // Passing false overwrites the file on each call, so it holds only the current TaskList.
         // An empty list gives an empty file.
         using (TextWriter tw = new StreamWriter(batchJob, false)) {

            foreach (string strCmd in _taskList) {
               tw.WriteLine(strCmd);
            }

            tw.Close();
         }

         return batchJob;
      }

      private Boolean CanCreateScheduledTask()
      {
         return true;
      }

      private void CancelScheduledTask()
      {
         if (OnCancelScheduledTask != null) {
            // Passes null instead of EventArgs, so handlers cannot use e.
            OnCancelScheduledTask(this, null);
         }
      }

      private DateTime getDateTimeNextSunday()
      {
         DateTime resultDT = DateTime.Now;

         int iDayOfWeek = (int)resultDT.DayOfWeek;
			// Adds one day at a time until the day is Sunday, which takes at most six steps and
			// keeps the current time of day. On a Sunday it returns now unchanged.
			for (; iDayOfWeek != (int)DayOfWeek.Sunday; iDayOfWeek = (int)resultDT.DayOfWeek) {
				resultDT = resultDT.AddDays(1);
			}

         return resultDT;
      }
   }
}
