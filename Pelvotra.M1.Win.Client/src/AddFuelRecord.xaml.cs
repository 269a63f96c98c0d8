/*
 * Shows a dialog for entering or editing one fuel purchase and saves it through the fuel record
 * business service. The caller sets Fuel and MaintenanceMode before showing the window. On load it
 * gets the shared logger, applies the language resources and copies the record into the controls.
 * On OK it reads the date and parses the two text boxes back into the same record object, then
 * sends an add or an update and closes with a true DialogResult. Any failure shows a warning and
 * is logged, and the service client is closed in every case.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MelraVex;
using NLog;
using Pelvotra.M1.Configuration;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for AddFuelRecord.xaml
    /// </summary>
    public partial class AddFuelRecord : Window
    {
        /// <summary>
        /// The record is changed in place, so after OK the caller's own object holds the edited
        /// values.
        /// </summary>
        Business.FuelRecord fRecord;
        public Business.FuelRecord Fuel
        {
            get { return fRecord; }
            set { fRecord = value; }
        }

        /// <summary>
        /// Zero means a new record is added; any other value updates an existing one.
        /// </summary>
        int nMaintenanceMode;
        public int MaintenanceMode
        {
            get { return nMaintenanceMode; }
            set { nMaintenanceMode = value; }
        }

        Logger objMainLogging;

        public AddFuelRecord()
        {
            InitializeComponent();
        }

        //This event method saves the fuel record through the business service
        private void h_btnOk_Clik(object sender, RoutedEventArgs e)
        {
            FuelRecordServiceClient objService = null;
            try
            {
                EndpointAddress endpointCoreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                EndpointAddress endpointBusinessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding oCoreServiceBinding = new BasicHttpBinding();
                oCoreServiceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                oCoreServiceBinding.UseDefaultWebProxy = true;
                oCoreServiceBinding.TextEncoding = System.Text.Encoding.UTF8;
                oCoreServiceBinding.MaxBufferSize = 655360; //655360 bytes = 640K
                oCoreServiceBinding.MaxReceivedMessageSize = 655360; //655360 bytes = 640K

                // MTOM encoding with a 640K cap on both buffer and received size, so larger
                // replies are rejected by the binding.
                BasicHttpBinding oBusServiceBinding = new BasicHttpBinding();
                oBusServiceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                oBusServiceBinding.UseDefaultWebProxy = true;
                oBusServiceBinding.TextEncoding = System.Text.Encoding.UTF8;
                oBusServiceBinding.MaxBufferSize = 655360; //655360 bytes = 640K
                oBusServiceBinding.MaxReceivedMessageSize = 655360; //655360 bytes = 640K

                //Creating the fuel record service client
                objService = new FuelRecordServiceClient(oBusServiceBinding, endpointBusinessAddress);

                // If Fuel was never set, this throws and the user sees the warning instead of a
                // save.
                fRecord.DateTimePurchased = dtFilterStartDate.SelectedDate;
                fRecord.FuelValue = 0;
                // Empty or non-numeric text becomes 0, e.g. "abc" gives 0 and "12.5" gives 12.5 in
                // a culture using a dot decimal separator.
                if (txtFuelValue.Text.Length > 0)
                {
                    double n;
                    bool isNumeric = double.TryParse(txtFuelValue.Text, out n);
                    if (isNumeric == false) { n = 0; }
                    fRecord.FuelValue = n;
                }
                fRecord.AmountValue = 0;
                if (txtFuelCost.Text.Length > 0)
                {
                    double n;
                    bool isNumeric = double.TryParse(txtFuelCost.Text, out n);
                    if (isNumeric == false) { n = 0; }
                    fRecord.AmountValue = n;
                }

                if (nMaintenanceMode == 0)
                {
                    objService.AddFuelRecord(fRecord);
                }
                else
                {
                    objService.UpdateFuelRecord(fRecord);
                }

                // Setting DialogResult closes the dialog and tells ShowDialog the save succeeded;
                // it is only reached after the service call returned.
                this.DialogResult = true;
            }
            catch (Exception oEx)
            {
                MessageBox.Show("There was an error saving the fuel record to database.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Relies on Window_Loaded having fetched the logger first.
                objMainLogging.Error("An error occurred on AddFuelRecord.h_btnOk_Clik while saving: " + oEx.Message + " " + oEx.StackTrace);
            }
            finally
            {
                Utilities.CloseClients(objService);
            }
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void h_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            // Rounds to two decimals, e.g. 3.14159 becomes 3.14; the re-raised change is already
            // rounded, so it settles after one pass.
            slider.Value = Math.Round(e.NewValue, 2);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Getting logger handler from static class variable
            objMainLogging = TMClientSettings.Logger;

            //Switching the resource dictionary to the current language
            Utilities.SetLanguageResource(this, string.Empty);

            DisplayFuelRecord();
        }

        private void DisplayFuelRecord()
        {
            // With no record the controls keep their XAML defaults.
            if (fRecord != null)
            {
                dtFilterStartDate.SelectedDate = fRecord.DateTimePurchased;
                // ToString and the later TryParse both use the current culture, so the shown
                // values parse back unchanged.
                txtFuelValue.Text = fRecord.FuelValue.ToString();
                txtFuelCost.Text = fRecord.AmountValue.ToString();
            }
        }
    }
}
