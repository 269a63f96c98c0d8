using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Windows;

namespace Pelvotra.M1.DatabaseTools
{
    /// <summary>
    /// Main window: the SQL Server to work on, its sa password or Windows authentication, and the
    /// action to open for it.
    /// </summary>
    public class MainWindowVM : INotifyPropertyChanged
    {
        private const string cArchiveAction = "Archive";

        private readonly ObservableCollection<SQLServer> _sqlServers = new ObservableCollection<SQLServer>();
        private readonly ObservableCollection<string> _actions = new ObservableCollection<string>() { cArchiveAction };
        private string _selectedSQLServerName = string.Empty;
        private string _saPassword = string.Empty;
        private bool _useIntegratedSecurity;
        private string _selectedAction;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the archive action is chosen; the window opens the archive window.</summary>
        public event RoutedEventHandler ArchiveWindowOpen;

        public MainWindowVM()
        {
            // The servers of the network are listed as they are found, without holding the window.
            BackgroundWorker bwSeek = new BackgroundWorker();
            bwSeek.DoWork += (sender, e) => { e.Result = SqlDataSourceEnumerator.Instance.GetDataSources(); };
            bwSeek.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    return;
                }
                foreach (DataRow row in ((DataTable)e.Result).Rows)
                {
                    string sInstance = row["InstanceName"] as string;
                    _sqlServers.Add(new SQLServer(string.IsNullOrEmpty(sInstance) ? (string)row["ServerName"] : row["ServerName"] + "\\" + sInstance));
                }
            };
            bwSeek.RunWorkerAsync();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<SQLServer> SQLServers
        {
            get { return _sqlServers; }
        }

        public string SelectedSQLServerName
        {
            get { return _selectedSQLServerName; }
            set
            {
                _selectedSQLServerName = value;
                NotifyPropertyChanged("SelectedSQLServerName");
            }
        }

        /// <summary>The sa password; empty with Windows authentication, which is how the archive
        /// tasks tell the two apart.</summary>
        public string SAPassword
        {
            get { return _useIntegratedSecurity ? string.Empty : _saPassword; }
            set { _saPassword = value; }
        }

        public bool UseIntegratedSecurity
        {
            get { return _useIntegratedSecurity; }
            set
            {
                _useIntegratedSecurity = value;
                NotifyPropertyChanged("UseIntegratedSecurity");
            }
        }

        public ObservableCollection<string> Actions
        {
            get { return _actions; }
        }

        /// <summary>
        /// Choosing the archive action opens its window; the choice is cleared when the window
        /// closes so that it can be chosen again.
        /// </summary>
        public string SelectedAction
        {
            get { return _selectedAction; }
            set
            {
                _selectedAction = value;
                NotifyPropertyChanged("SelectedAction");
                if (value == cArchiveAction && ArchiveWindowOpen != null)
                {
                    ArchiveWindowOpen(this, new RoutedEventArgs());
                    _selectedAction = null;
                    NotifyPropertyChanged("SelectedAction");
                }
            }
        }
    }
}
