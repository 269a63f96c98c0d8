/*
 * Lets a user pick a CSV file, choose which columns hold each device's name, IMEI and mobile
 * number, preview the parsed rows, then register the previewed devices through the device service.
 * Browsing reads the first line to fill the three column pickers and default the mapping to
 * columns 0, 1 and 2, then builds the preview. The pickers update the column fields that a refresh
 * uses. The devToAdd collection is shared by the preview list and ProcessAdd, so the devices sent
 * are the ones last previewed.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Core;
using System.IO;

namespace Pelvotra.M1.Win.Client
{    
    public partial class MultiDeviceFeeder : Window
    {
        /// <summary>
        /// Zero-based field indexes into each split CSV line, defaulted by ReadInitialCsv and
        /// changed by the combo box handlers.
        /// </summary>
        private int nNameColumn;
        private int nIMEIColumn;
        private int nMobileColumn;
        private string csvFilePath = String.Empty;

        /// <summary>
        /// Set as the preview list's source in the constructor, so clearing or adding here updates
        /// the list directly.
        /// </summary>
        private ObservableCollectionExt<Device> devToAdd = new ObservableCollectionExt<Device>();

        public MultiDeviceFeeder()
        {
            InitializeComponent();

            lvPreview.ItemsSource = devToAdd;
        }

        private void btnBrowseCsv_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "CSV files (.csv)|*.csv";
            fileDialog.Multiselect = false;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtCSVFile.Text = csvFilePath = fileDialog.FileName;

                // Order matters: ReadInitialCsv sets the column indexes that PreviewData then
                // reads.
                ReadInitialCsv();
                PreviewData();
            }
        }

        private void h_btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            PreviewData();
        }

        private void PreviewData()
        {
            try
            {
                // Cleared first so a refresh replaces the preview instead of appending to it.
                devToAdd.Clear();

                StreamReader csvReader = new StreamReader(csvFilePath);
                string strCsvLine = String.Empty;
                bool bFirstLine = true;

                try
                {
                    do
                    {
                        strCsvLine = csvReader.ReadLine();
                        // The first line is skipped only while the header checkbox is checked.
                        if (!(chkFirstRow.IsChecked.Value && bFirstLine))
                            if (strCsvLine != null)
                            {
                                // Fields are split on every comma with no quote handling. For
                                // example, "Truck 1,3561,0712" with the default mapping gives Name
                                // "Truck 1", IMEI "3561", Mobile "0712". A column index past a
                                // line's field count throws, and the outer catch shows the error
                                // while rows already added stay in the preview.
                                string[] splitted = strCsvLine.Split(new char[] { ',' });
                                Device dev = new Device();
                                dev.Name = splitted[nNameColumn];
                                dev.IMEI = splitted[nIMEIColumn];
                                dev.Mobile_No = splitted[nMobileColumn];
                                devToAdd.Add(dev);
                            }
                        bFirstLine = false;

                    } while (strCsvLine != null && strCsvLine.Length > 0);
                }
                finally
                {
                    csvReader.Close();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot read csv file specified. " + ex.Message);
            }
        }

        /// <summary>
        /// Reads initial csv
        /// </summary>
        private void ReadInitialCsv()
        {
            try
            {
                using (StreamReader csvReader = new StreamReader(csvFilePath))
                {
                    string lineOne = csvReader.ReadLine();
                    // Only the first line's field count is used, so a first line "a,b,c,d" offers
                    // indexes 0 to 3 in each picker.
                    string[] splittedStr = lineOne.Split(new char[] { ',' });
                    cboNameColumnNo.Items.Clear();
                    cboIMEIColumnNo.Items.Clear();
                    cboMobileColumnNo.Items.Clear();
                    for (int i = 0; i < splittedStr.Length; i++)
                    {
                        cboNameColumnNo.Items.Add(i.ToString());
                        // The defaults are reassigned on every pass, which leaves them at 0, 1 and
                        // 2 once the loop ends.
                        cboNameColumnNo.SelectedIndex = 0;
                        nNameColumn = 0;

                        cboIMEIColumnNo.Items.Add(i.ToString());
                        cboIMEIColumnNo.SelectedIndex = 1;
                        nIMEIColumn = 1;

                        cboMobileColumnNo.Items.Add(i.ToString());
                        cboMobileColumnNo.SelectedIndex = 2;
                        nMobileColumn = 2;
                    }

                    csvReader.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot read csv file specified. " + ex.Message);
            }
        }

        private void cboMobileColumnNo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedValue is the index string added by ReadInitialCsv, so it parses back to a
            // column number. It is null after the items are cleared.
            if (cboMobileColumnNo.SelectedValue != null) nMobileColumn = int.Parse(cboMobileColumnNo.SelectedValue.ToString());
        }

        private void cboIMEIColumnNo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cboIMEIColumnNo.SelectedValue != null) nIMEIColumn = int.Parse(cboIMEIColumnNo.SelectedValue.ToString());
        }

        private void cboNameColumnNo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cboNameColumnNo.SelectedValue != null) nNameColumn = int.Parse(cboNameColumnNo.SelectedValue.ToString());
        }

        private void ProcessAdd()
        {
            // Builds an MTOM binding to the configured host address, with sent and received
            // message sizes capped at 655360 bytes.
            System.ServiceModel.EndpointAddress conAddress = new System.ServiceModel.EndpointAddress(StaticFields.ServiceCoreHostAddress);
            System.ServiceModel.BasicHttpBinding bind = new System.ServiceModel.BasicHttpBinding();
            bind.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
            bind.UseDefaultWebProxy = true;
            bind.TextEncoding = System.Text.Encoding.UTF8;
            bind.MaxBufferSize = 655360;
            bind.MaxReceivedMessageSize = 655360;
            DeviceServiceClient client = new DeviceServiceClient(bind, conAddress);

            int nFailed = 0;
            int nSuccess = 0;

            foreach (Device dev in devToAdd)
            {
                try
                {
                    // A device is added only when no existing device matches its name, its mobile
                    // number, or its IMEI looked up through the phone search. Any match counts as
                    // a failure.
                    if (client.GetDeviceByName(dev.Name) == null && client.GetDeviceByPhone(dev.Mobile_No) == null && client.GetDeviceByPhone(dev.IMEI) == null)
                    {
                        // Every new device gets these fixed defaults and is added under the
                        // logged-in user's ID.
                        dev.Alerts = "3|9|4|8|7|10|16|";
                        dev.CommMedium = 1;
                        dev.Password = "0000";
                        dev.Flag = true;
                        client.AddDevice(dev, StaticFields.LoggedUser.User_ID);
                        nSuccess++;
                    }
                    else
                    {
                        nFailed++;
                    }
                }
                catch (Exception)
                {
                    // A service error counts as a failure and the loop moves on, so one bad device
                    // does not stop the others.
                    nFailed++;
                    continue;
                }
            }

            Utilities.CloseClients(client);

            // Each previewed device adds one to either count, so the two numbers sum to the
            // preview size.
            MessageBox.Show("Successfully added: " + nSuccess.ToString() + " Failed: " + nFailed.ToString());
        }

        private void btnProceed_Click(object sender, RoutedEventArgs e)
        {
            ProcessAdd();
        }
    }
}
