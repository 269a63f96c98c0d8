/*
 * Lists the security service's accounts in lvAccounts when the window loads, and deletes the
 * selected one after a Yes/No confirmation. Every call builds its own UserServiceClient through
 * CreateUserServiceClient. The list is fetched again after each delete attempt, whether the delete
 * succeeded or failed.
 */
using System;
using System.ServiceModel;
using System.Windows;
using Pelvotra.M1.Win.Client.TMSecurityService;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>The accounts of the security service (GetAccounts); the selected one can be deleted (DeleteAccount).</summary>
    public partial class Account : Window
    {
        public Account()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so it needs no Account instance; each call returns a new client for the security
        /// host address.
        /// </summary>
        internal static UserServiceClient CreateUserServiceClient()
        {
            return new UserServiceClient(Utilities.CreateMtomBinding(int.MaxValue), new EndpointAddress(StaticFields.ServiceSecurityHostAddress));
        }

        private void LoadAccounts()
        {
            try
            {
                // If the service call fails, the previous ItemsSource stays in place, and the
                // error is logged with its stack trace and shown.
                lvAccounts.ItemsSource = CreateUserServiceClient().GetAccounts();
            }
            catch (Exception exc)
            {
                TMClientSettings.Logger.Error("Error on Account.LoadAccounts: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        private void h_Account_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAccounts();
        }

        private void h_btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Pelvotra.M1.Security.Account selected = lvAccounts.SelectedItem as Pelvotra.M1.Security.Account;
            if (selected == null)
            {
                return;
            }
            // Any answer but Yes, including closing the box, cancels the delete.
            if (MessageBox.Show("Delete account " + selected.AccountName + "?", Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                CreateUserServiceClient().DeleteAccount(selected.ID);
            }
            catch (Exception exc)
            {
                TMClientSettings.Logger.Error("Error on Account.DeleteAccount: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
            // This runs after the try block, so the list is reloaded even when DeleteAccount
            // threw.
            LoadAccounts();
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
