/*
 * Starts the database tool: sets up NLog file logging from TMDbToolsSettings, binds the window to
 * a MainWindowVM, and copies the password box and the Windows authentication checkbox into it.
 * When the view-model raises ArchiveWindowOpen, it builds an ArchiveVM for the selected server and
 * shows it modally. Closing the window shuts down the application's dispatcher.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Configuration;


namespace Pelvotra.M1.DatabaseTools
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private MainWindowVM _vm = new MainWindowVM();
		private static TMDbToolsSettings tmServConfig;

		public MainWindow()
		{
			InitializeComponent();
			InitializeLogging();

			_vm.ArchiveWindowOpen += new RoutedEventHandler(h_vm_ArchiveWindowOpen);

			this.DataContext = this._vm;
			lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void h_vm_ArchiveWindowOpen(object sender, RoutedEventArgs e)
		{
			var vm = new ArchiveVM();
			// MainWindowVM's SAPassword is empty under Windows authentication, so in that case the
			// archive view-model receives an empty password.
			vm.SQLServerName = this._vm.SelectedSQLServerName;
			vm.SAPassword = this._vm.SAPassword;
			vm.InitDbUtilities();

			ArchiveWindow win = new ArchiveWindow();
			win.DataContext = vm;
			win.Owner = this;

			win.ShowDialog();
		}

		/// <summary>
		/// PasswordBox.Password cannot be bound in WPF, so each change is copied by hand.
		/// </summary>
		private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			this._vm.SAPassword = txtPassword.Password;
		}

		private void chkUseWindowsAuthentication_Checked(object sender, RoutedEventArgs e)
		{
			this._vm.UseIntegratedSecurity = true;
		}

		private void chkUseWindowsAuthentication_Unchecked(object sender, RoutedEventArgs e)
		{
			this._vm.UseIntegratedSecurity = false;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			try {
				Application.Current.Dispatcher.InvokeShutdown();
			}
			catch (Exception exc) {
			}

			base.OnClosing(e);
		}

		private static void InitializeLogging()
		{
			try {
				tmServConfig = TMDbToolsSettings.FromConfig();
			}
			catch (Exception err) {
				// Without readable settings no target is configured, and the tool runs without its
				// file log.
				return;
			}


			LoggingConfiguration config = new LoggingConfiguration();
			LogManager.ThrowExceptions = true;
			FileTarget fileTarget = new FileTarget();
			fileTarget.FileName = System.IO.Path.Combine(tmServConfig.LogDirectory, "dbtools.log");
			// Sequence numbering fills the seven-digit placeholder, giving
			// dbtools_archive_0000001.log, then 0000002 and so on.
			fileTarget.ArchiveFileName = System.IO.Path.Combine(tmServConfig.LogDirectory, "dbtools_archive_{#######}.log");

			TMArchiveSettings settings = tmServConfig.ArchiveSettings;
			if (settings.ArchiveMethod == EArchiveLogType.Size) {
				fileTarget.ArchiveEvery = NLog.Targets.FileArchivePeriod.None;
				// ArchiveAboveSize is in bytes, so the setting is read as kilobytes: 500 gives
				// 512,000 bytes.
				fileTarget.ArchiveAboveSize = tmServConfig.ArchiveSettings.ArchiveMaxSize * 1024;
			}
			else {
				fileTarget.ArchiveEvery = tmServConfig.ArchiveSettings.ArchivePeriod;
			}

			fileTarget.EnableFileDelete = true;
			fileTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Sequence;
			fileTarget.MaxArchiveFiles = tmServConfig.ArchiveSettings.ArchiveMaxFile;

			fileTarget.CreateDirs = true;
			fileTarget.Layout = "${longdate} | ${level}|${message}";
			fileTarget.Name = ("fLog");
			config.AddTarget("fLog", fileTarget);

			// Only loggers named TMDbTool at Info or above reach the file.
			LoggingRule loggingRules = new LoggingRule("TMDbTool", LogLevel.Info, fileTarget);
			config.LoggingRules.Add(loggingRules);

			LogManager.Configuration = config;
		}
	}
}
