/*
 * View model for a WPF window that runs database maintenance: backup, index defragmentation and
 * archiving of old rows, either right away on a background worker or as a Windows scheduled task.
 * The archive command disables the section, then on a BackgroundWorker sets up a DbUtilities
 * instance shared with Program and runs backup, defragmentation and archiving in that order,
 * stopping after a step that returns false or after log has seen an error marker. Program reports
 * progress through log, which appends each message to Actions on the UI dispatcher. Scheduling
 * builds command lines for the CLI tool and passes them to the OnScheduleTaskWindowOpen
 * subscriber, and clearing deletes the task by its fixed name. SQLServerName and SAPassword are
 * copied into the utilities on every run, so they must be set before archiving starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32.TaskScheduler;
using Pelvotra.M1.CLITools;
using Action = System.Action;

namespace Pelvotra.M1.DatabaseTools
{
    public class ArchiveVM : INotifyPropertyChanged
    {
        #region Fields

        private string _sSelectedSQLServerName = string.Empty;
        /// <summary>
        /// Only exposed for binding; the cutoff given to the archiving tools comes from ActualDate,
        /// not from this value.
        /// </summary>
        private DateTime _selectedDateTime = DateTime.Now.Subtract(TimeSpan.FromDays(90));
        private ObservableCollection<string> _actions = new ObservableCollection<string>();
        private bool _isSectionEnabled = true;
        /// <summary>
        /// The value must start with "Day", "Month" or "Year" for ActualDate to shift the date;
        /// ScheduleTask lowercases it and strips parentheses, so "Month(s)" becomes "months".
        /// </summary>
        private string _selectedArchiveUnit = "Month(s)";
        private bool _shouldBackupDatabase =true ;
        private bool _shouldDefragmentIndexes =true ;
        private int _archiveNumber = 2;
        /// <summary>
        /// Both ScheduleTask and ClearScheduledArchiving refer to the scheduled task by this name.
        /// </summary>
        private string _taskName = "TMArchiveTask";
        /// <summary>
        /// An empty password switches both the generated CLI lines and DbUtilities to Windows
        /// authentication.
        /// </summary>
        private string sPassword = string.Empty;
        private string _currentDBSize;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event RoutedEventHandler ExecutionResult;
        /// <summary>
        /// ScheduleTask raises this with a filled dialog view model; with no subscriber, scheduling
        /// has no visible effect.
        /// </summary>
        public delegate void ScheduleTaskWindowOpen(object sender, ScheduleDialogVM vm);
        public event ScheduleTaskWindowOpen OnScheduleTaskWindowOpen;

        #region Constructor

        public ArchiveVM()
        {
            // CodeBase is a file URI, so UriBuilder plus UnescapeDataString turn it into a local
            // path with escapes such as %20 restored; backups default to a backup_db folder next
            // to the assembly.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            _backupDirectory = Path.Combine(Path.GetDirectoryName(path), "backup_db");

            // Default name built from a yyyyMMdd stamp of today; InitDbUtilities replaces it with
            // the value from GetCurrentArchiveDb.
            _archiveDbName = "M1FE_ARCHV_" + DateTime.Now.ToString("yyyyMMdd").ToString();
        }

        #endregion

        #region Commands

        private RelayCommand _archiveCommand;
        private RelayCommand _scheduleTaskCommand;
        private RelayCommand _clearScheduledArchivingTask;

        public ICommand ArchiveCommand
        {
            get
            {
                if (_archiveCommand == null)
                {
                    // Each command is created on first access and then reused, so bindings always
                    // see the same instance.
                    _archiveCommand = new RelayCommand("Archive", param => StartCreateArchive(), param => CanArchive());
                }
                return _archiveCommand;
            }
        }

        public ICommand ScheduleTaskCommand
        {
            get
            {
                if (_scheduleTaskCommand == null)
                {
                    _scheduleTaskCommand = new RelayCommand("Schedule Task", param => ScheduleTask());
                }
                return _scheduleTaskCommand;
            }
        }

        public ICommand ClearArchivingScheduledTask
        {
            get
            {
                if (_clearScheduledArchivingTask == null)
                {
                    _clearScheduledArchivingTask = new RelayCommand(
                        "Clear Scheduled Task",
                        param => ClearScheduledArchiving(),
                        param => CanClearScheduledArchiving());
                }
                return _clearScheduledArchivingTask;
            }
        }
        public string SQLServerName
        {
            get { return _sSelectedSQLServerName; }
            set { _sSelectedSQLServerName = value; }
        }

        public string SAPassword
        {
            get { return sPassword; }
            set { sPassword = value; }
        }

        private bool CanArchive()
        {
            return true;
        }


        #endregion
        #region Properties

        /// <summary>
        /// The setter stores the raw megabyte number and the getter adds the label and unit; null
        /// means no size is known, so the binding shows nothing.
        /// </summary>
        public string CurrentDBSize
        {
            get
            {
                if (!String.IsNullOrEmpty(_currentDBSize))
                {
                    return "DB Size: " + _currentDBSize + " MB";
                }
                else
                {
                    return null;
                }
            }
            set
            {
                _currentDBSize = value;
                NotifyPropertyChanged("CurrentDBSize");
            }
        }

        /// <summary>
        /// The progress indicator's visibility is derived from this field, so both change
        /// notifications are raised.
        /// </summary>
        public bool IsSectionEnabled
        {
            get { return _isSectionEnabled; }
            set
            {
                _isSectionEnabled = value;
                NotifyPropertyChanged("IsSectionEnabled");
                NotifyPropertyChanged("IsCircularProgressBarShown");
            }
        }

        public Visibility IsCircularProgressBarShown
        {
            get
            {
                if (_isSectionEnabled)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public ObservableCollection<string> Actions
        {
            get
            {
                return _actions;
            }
        }

        public DateTime SelectedDateTime
        {
            get
            {
                return _selectedDateTime;
            }
            set
            {
                _selectedDateTime = value;
                NotifyPropertyChanged("SelectedDateTime");
            }
        }

        private string _backupDirectory;
        public string BackupDirectory
        {
            get
            {
                return _backupDirectory;
            }
            set
            {
                _backupDirectory = value;
                NotifyPropertyChanged("BackupDirectory");
            }
        }

        private string _archiveDbName;
        /// <summary>
        /// The placeholder text is for display only; ArchiveOldData reads the field directly.
        /// </summary>
        public string ArchiveDbName
        {
            get
            {
                if (String.IsNullOrEmpty(_archiveDbName))
                {
                    return "(None. A new archive will be created.)";
                }
                return _archiveDbName;
            }
            set
            {
                _archiveDbName = value;
                NotifyPropertyChanged("ArchiveDbName");
            }
        }

        public string SelectedArchiveUnit
        {
            get
            {
                return _selectedArchiveUnit;
            }
            set
            {
                _selectedArchiveUnit = value;
                NotifyPropertyChanged("SelectedArchiveUnit");
                // ActualDate depends on the unit and the number, so it is re-notified when either
                // changes.
                NotifyPropertyChanged("ActualDate");
            }
        }

        public int ArchiveNumber
        {
            get
            {
                return _archiveNumber;
            }
            set
            {
                _archiveNumber = value;
                NotifyPropertyChanged("ArchiveNumber");
                NotifyPropertyChanged("ActualDate");
            }
        }

        /// <summary>
        /// Example: ArchiveNumber 2 with "Month(s)" gives today minus two months as yyyy-MM-dd; an
        /// unrecognised unit leaves today's date unchanged. AddMonths and AddYears clamp the day to
        /// the length of the target month.
        /// </summary>
        public string ActualDate
        {
            get
            {
                int archiveValue = _archiveNumber;
                string archiveUnit = _selectedArchiveUnit;

                DateTime today = DateTime.Now;

                if (archiveUnit.StartsWith("Day"))
                {
                    today = today.AddDays((-1) * archiveValue);
                }
                else if (archiveUnit.StartsWith("Month"))
                {
                    today = today.AddMonths((-1) * archiveValue);
                }
                else if (archiveUnit.StartsWith("Year"))
                {
                    today = today.AddYears((-1) * archiveValue);
                }

                return today.ToString("yyyy-MM-dd");
            }
        }

        public bool ShouldBackupDatabase
        {
            get
            {
                return _shouldBackupDatabase;
            }
            set
            {
                _shouldBackupDatabase = value;
                NotifyPropertyChanged("ShouldBackupDatabase");
            }
        }

        public bool ShouldDefragmentIndexes
        {
            get
            {
                return _shouldDefragmentIndexes;
            }
            set
            {
                _shouldDefragmentIndexes = value;
                NotifyPropertyChanged("ShouldDefragmentIndexes");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set by log when a message carries an error marker; h_bw_DoWork checks it between steps
        /// and resets it at the start of each run.
        /// </summary>
        private bool _archivingErrorOcurred = false;
        private bool ArchiveOldData()
        {
            Options options = new Options();
            // The date is the ActualDate string and the destination is the current archive
            // database name.
            options.IsAuto = true;
            options.Dt = ActualDate;
            options.DestDb = _archiveDbName;
            // Automatically delete data, since this is an automated operation
            options.ConfirmDelete = true;
            try
            {
                // Perform the operation
                Program.DoArchiveOldData(options);
            }
            catch (Exception ex)
            {
                log("Error encountered during archiving: " + ex.Message);
                // Failure is reported through the log and the false return, not by throwing.
                return false;
            }
            return true;
        }

        private void GetCurrentDBSize()
        {
            // The size is only known after InitDbUtilities; a size of zero is treated as unknown
            // and leaves the previous text in place.
            if (null != _dbUtilities)
            {
                int dbSize = _dbUtilities.GetDbSize("M1FleetV3");
                if (dbSize != 0)
                {
                    CurrentDBSize = dbSize.ToString();
                }
            }
        }

        private string GetConnectionString()
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder
            {
                DataSource = _sSelectedSQLServerName,
                UserID = "sa",
                InitialCatalog = "master",
                Password = sPassword
            };
            return csb.ConnectionString;
        }

        private void StartCreateArchive()
        {
            // Disabling the section also shows the progress indicator; h_bw_DoWork re-enables it
            // in its finally block.
            IsSectionEnabled = false;
            BackgroundWorker h_bw = new BackgroundWorker();
            h_bw.DoWork += new DoWorkEventHandler(h_bw_DoWork);
            h_bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bw_RunWorkerCompleted);
            // The steps run on a thread-pool thread so the window stays responsive while the
            // database is busy.
            h_bw.RunWorkerAsync();
        }


        private void ScheduleTask()
        {
            ScheduleDialogVM vm = new ScheduleDialogVM();
            
            // Example: with "Month(s)" and ArchiveNumber 2, archiveCmd becomes "prev 2 months".
            string archiveUnit = _selectedArchiveUnit.ToLower().Replace("(", "").Replace(")", "");

            string archiveCmd = string.Format("prev {0} {1}", _archiveNumber, archiveUnit);

            // Extracting password or setting windows authentication
            string user = "sa";
            string password = this.sPassword;
            bool useWindowsAuthentication = String.IsNullOrEmpty(this.sPassword);

            string userStr = string.Format("-u {0} -p \"{1}\"", user, password);
            if (useWindowsAuthentication)
            {
                userStr = "--windowsauth";
            }
            // The lines are later written as batch steps: IF ERRORLEVEL 1 is true for exit codes
            // of 1 or more, so a failed backup jumps to the label and skips defragmentation and
            // archiving.
            string backup = string.Format("Pelvotra.M1.CLITools.exe -t BackupDb --destination \"{0}\" {1}", _backupDirectory, userStr);
            string branch = "IF ERRORLEVEL 1 GOTO errorHandling";
            string defragment = string.Format("Pelvotra.M1.CLITools.exe -t DefragmentDb {0}", userStr);
            string archive = string.Format("Pelvotra.M1.CLITools.exe -t ArchiveOldData --confirmdelete --date \"{0}\" {1} --auto", archiveCmd, userStr);
            string label = ":errorHandling";

            // Without a backup, the jump and its target are dropped together so the batch never
            // refers to a missing label.
            if (!_shouldBackupDatabase)
            {
                backup = "";
                branch = ""; // Since there's no backup, no need to define branch
                label = "";  // ... and no need to define error label
            }

            if (!_shouldDefragmentIndexes)
            {
                defragment = "";
            }

            // Order matters: backup, branch, defragment, archive, label. Disabled steps stay in
            // the list as empty strings.
            vm.TaskList = new List<string>() { backup, branch, defragment, archive, label };
            vm.TaskName = _taskName;

            if (OnScheduleTaskWindowOpen !=null)
            {
                OnScheduleTaskWindowOpen(this, vm);
            }
        }

        private void ClearScheduledArchiving()
        {
            using (TaskService service = new TaskService())
            using (Microsoft.Win32.TaskScheduler.Task task = service.GetTask(_taskName))
            {
                // A missing task is reported to the user instead of attempting a delete.
                if (null != task)
                {
                    service.RootFolder.DeleteTask(_taskName, true);
                    MessageBox.Show("Scheduled archiving task deleted.", "Task Deleted", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("No scheduled archiving task found.", "No Task Found", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private bool CanClearScheduledArchiving()
        {
            return true;
        }

        void h_bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it, here the UI thread, and
            // refreshes the size after the run.
            GetCurrentDBSize();
        }


        void h_bw_DoWork(object sender, DoWorkEventArgs e)
        {
            this._archivingErrorOcurred = false;
            try
            {
                // Each step runs only when the previous one returned true and log has not flagged
                // an error.
                bool success = false;

                // Init db utilities
                this.InitDbUtilities();
                
                // Start full backup
                success = this.BackupDatabase();
                if (success && !this._archivingErrorOcurred)
                {
                    success = this.DefragmentDatabase();
                }
                if (success && !this._archivingErrorOcurred)
                {
                    success = this.ArchiveOldData();
                }
            }
            catch (Exception ex)
            {
                // The step methods catch their own exceptions, so this mainly catches failures in
                // InitDbUtilities, logged with the stack trace.
                log("Error encountered during the operation: " + ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                // Runs whether the steps succeed, fail or throw, so the section is always enabled
                // again.
                IsSectionEnabled = true;
            }
        }


        private DbUtilities _dbUtilities;

        public void InitDbUtilities()
        {
            // Only the first call creates the utilities, registers them with Program and
            // subscribes log, so log messages are not duplicated; later calls only refresh the
            // connection settings.
            if (null == _dbUtilities)
            {
                _dbUtilities = Program.GetDbUtilities();
                _dbUtilities.UserName = "sa";
                _dbUtilities.ConnectionTimeout = 0;
                _dbUtilities.CommandTimeout = 0;
                Program.InitializeLogging();
                Program.SetDbUtilities(_dbUtilities);

                Program.OnLogCallback += new Program.LogCallback(log);
            }
            _dbUtilities.SQLServerName = _sSelectedSQLServerName;
            _dbUtilities.DbPassword = sPassword;
            // Windows authentication is chosen exactly when no password is set, matching the
            // switch ScheduleTask writes into the command lines.
            _dbUtilities.UseWindowsAuthentication = String.IsNullOrEmpty(sPassword);

            OnInitDbUtilities();
        }

        private void OnInitDbUtilities()
        {
            // The archive name here is what ArchiveOldData later passes on as the destination
            // database.
            ArchiveDbName = _dbUtilities.GetCurrentArchiveDb();
            GetCurrentDBSize();
        }

        private bool BackupDatabase()
        {
            try
            {
                // A skipped backup counts as success, so the chain goes on to defragmentation.
                if (!_shouldBackupDatabase)
                {
                    return true;
                }

                Options options = new Options();
                options.DestinationPath = _backupDirectory;

                // Perform the operation
                // note that _dbUtilities should be taken from program.
                Program.DoBackupDatabase(options);
            }
            catch (Exception ex)
            {
                log("Error encountered during database backup: " + ex.Message);
                return false;
            }
 
            return true;
        }


        private bool DefragmentDatabase()
        {
            try
            {
                // Like the backup, a skipped defragmentation returns true and lets archiving run.
                if (!_shouldDefragmentIndexes)
                {
                    return true;
                }

                Options options = new Options();
                // IsRebuild false asks Program for the non-rebuild defragmentation mode.
                options.IsRebuild = false;

                Program.DoDefragmentDb(options);

            }
            catch (Exception ex)
            {
                log("Error encountered during defragmentation: " + ex.Message);
                return false;
            }
            log("Defragmentation done.");
            return true;
        }

        

        private void log(string str)
        {
            // Messages containing these markers set the error flag that stops the remaining steps
            // of the current run.
            if (str.Contains("Fatal Error") ||
                str.Contains("Path is invalid..."))
            {
                _archivingErrorOcurred = true;
            }

            Action action = () =>
            {
                _actions.Add(str);
                NotifyPropertyChanged("Actions");
            };
            // log is called from the worker thread and from Program's callback, so the add is
            // marshalled to the UI thread that owns the bound collection; Invoke blocks until it
            // is done.
            Application.Current.Dispatcher.Invoke(action);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only clears the cached utilities reference; a later InitDbUtilities call would get a new
        /// one from Program.
        /// </summary>
        public void Dispose()
        {
            _dbUtilities = null;
        }

        #endregion
    }
}
