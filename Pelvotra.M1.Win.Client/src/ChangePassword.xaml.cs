/*
 * Lets the logged-in user set a new password. The OK handler checks that the two entries match,
 * keeps the value in a field and starts a BackgroundWorker. On the worker thread, the progress
 * grid is shown through the Dispatcher, and a salted hash of the new password is written into the
 * shared logged-in user object and sent to the security service. The completion handler hides the
 * progress grid, then either shows the error text captured in a field or closes the dialog with a
 * true result.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Security;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.ServiceModel;

using Microsoft.Expression.Drawing.Core;


using System.Security.Cryptography;
using System.ServiceModel.Channels;


namespace Pelvotra.M1.Win.Client
{
	/// <summary>
	/// Interaction logic for ChangePassword.xaml
	/// </summary>
	public partial class ChangePassword : Window
	{
		string sPassword = string.Empty;
		string sLastError = string.Empty;
		public ChangePassword()
		{
			InitializeComponent();
			Title = this.FindResource("ChangePwd").ToString() + " : " + StaticFields.LoggedUser.Username;
		}

		private void h_btnOk_Click(object sender, RoutedEventArgs e)
		{
			// On a mismatch, sPassword is left as it was and no worker is started.
			if (txtPwd.Password == txtConfirm.Password)
				sPassword = txtPwd.Password;
			else
			{
				MessageBox.Show(this.FindResource("PasswordMismatch").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += new DoWorkEventHandler(h_bw_DoWork);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bw_RunWorkerCompleted);
			bw.RunWorkerAsync();
		}

		void h_bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Progress is hidden before the error check, so it disappears whether the update
			// failed or succeeded.
			Dispatcher.Invoke(new Action<bool>(SetVisibilityProgress), false);
			if (!string.IsNullOrEmpty(sLastError))
			{
				MessageBox.Show(sLastError, this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			DialogResult = true;
		}

		void h_bw_DoWork(object sender, DoWorkEventArgs e)
		{
			// DoWork runs off the UI thread, so the progress grid has to be changed through the
			// Dispatcher.
			Dispatcher.Invoke(new Action<bool>(SetVisibilityProgress), true);
			ChangedPwd();

		}
		void ChangedPwd()
		{
			// Cleared so that an error from an earlier attempt does not make this attempt look
			// failed.
			sLastError = string.Empty;
			Pelvotra.M1.Win.Client.TMSecurityService.UserServiceClient svc = null;
			// Kept so the catch block can put the in-memory user back if the update fails.
			var oldPassword = StaticFields.LoggedUser.Password;
			try
			{
				EndpointAddress address = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
				BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
				basicHttpBinding.OpenTimeout = new TimeSpan(0, 30, 0);
				basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
				basicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
				basicHttpBinding.UseDefaultWebProxy = true;
				basicHttpBinding.TextEncoding = Encoding.UTF8;
				basicHttpBinding.MaxBufferSize = 655360;
				basicHttpBinding.MaxReceivedMessageSize = 655360L;
				svc = new Pelvotra.M1.Win.Client.TMSecurityService.UserServiceClient(basicHttpBinding, address);
				// The stored form is lowercase hex of the MD5 of password plus salt, then ":" and
				// the salt. The 16-byte digest gives 47 characters with dashes and 32 without, so
				// the value is 32 + 1 + 8 = 41 characters.
				string strSalt = Utilities.RandomString(8);
				string strValue = sPassword + strSalt;
				byte[] pwdBuffer = Encoding.UTF8.GetBytes(strValue);
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				byte[] digest = md5.ComputeHash(pwdBuffer);
				string strPwd = BitConverter.ToString(digest).Replace("-", string.Empty).ToLower();
				StaticFields.LoggedUser.Password = strPwd + ":" + strSalt;
				svc.UpdateUser(StaticFields.LoggedUser);
				svc.Close();
			}
			catch (Exception ex)
			{
				// Undoes the change to the shared user so it matches the value the service still
				// holds.
				StaticFields.LoggedUser.Password = oldPassword;
				if (svc != null)
					svc.Abort();
				// Read by the completion handler, which shows it instead of closing the dialog.
				sLastError = ex.Message;
			}
		}

		private void h_ChangedPassword_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs after the constructor and replaces its title with one built from a different
			// resource key.
			Title = this.FindResource("ChangePassword").ToString() + " : " + StaticFields.LoggedUser.Username; 
		}

		private void SetVisibilityProgress(bool IsVisible)
		{
			grdProgress.Visibility = IsVisible ? Visibility.Visible : Visibility.Hidden;
		}
		private void h_btnCancel_Click(object sender, RoutedEventArgs e)
		{

		}
	}
}
