/*
 * Shows the quick command button settings in an editable grid. On save, it sends each entry of
 * StaticFields.QuickCommandButtonsSettings to the core service in a separate call, and closes the
 * dialog only when every call succeeds.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The quick command buttons (StaticFields.QuickCommandButtonsSettings, the COMMAND global settings): their labels
    /// and on/off commands, saved through the core service (UpdateGlobalSettings).
    /// </summary>
    public partial class QuickCommandSettings : Window
    {
        public QuickCommandSettings()
        {
            InitializeComponent();
        }

        private void h_QuickCommandSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Sorted by AppSettingsValue so the rows follow the button order OFF1 to OFF4; ToList
            // hands the grid a new list rather than the shared one.
            dgCommands.ItemsSource = StaticFields.QuickCommandButtonsSettings.OrderBy(s => s.AppSettingsValue).ToList();
        }

        private void h_btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Pushes a cell still being edited into its row, so the value typed last is part of
            // what gets sent.
            dgCommands.CommitEdit();
            try
            {
                BasicHttpBinding binding = Utilities.CreateMtomBinding(int.MaxValue);
                SystemServiceClient clSystemCore = new SystemServiceClient(binding, new EndpointAddress(StaticFields.ServiceCoreHostAddress));
                foreach (GlobalSetting setting in StaticFields.QuickCommandButtonsSettings)
                {
                    // One call per setting: if a call throws, the settings sent before it stay
                    // saved and the window stays open showing the error.
                    clSystemCore.UpdateGlobalSettings(setting, DateTime.Now);
                }
                DialogResult = true;
            }
            catch (Exception exc)
            {
                TMClientSettings.Logger.Error("Error on QuickCommandSettings.Save: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }
    }
}
