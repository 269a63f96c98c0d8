/*
 * Dialog that lists port names COM1 through COM255, leaving out any in ExistingComs, and offers a
 * baud rate list and a mobile number box. The caller sets ExistingComs before showing it,
 * Window_Loaded fills both lists, and OK copies the chosen port into SelectedPort and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO.Ports;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for COMPortListSelection.xaml
    /// </summary>
    public partial class COMPortListSelection : Window
    {


        private List<string> _existingComs;
        private string sSelected;
        private ERecordMaintenaceMode _eMode;

        public ERecordMaintenaceMode Mode
        {
            get { return _eMode; }
            set { _eMode = value; }
        }

        public List<string> ExistingComs
        {
            get { return this._existingComs; }
            set { this._existingComs = value; }
        }

        public string SelectedPort
        {
            get { return sSelected; }
        }

        public string MobileNumber
        {
            get { return txtMobileNum.Text; }
            set {  txtMobileNum.Text = value; }
        }

        public int BaudRate
        {
            // Parses the selected list item, so it needs a selection and should be read after the
            // window has loaded.
            get { return Int32.Parse(cboBaudRate.SelectedItem.ToString()); }
            set { cboBaudRate.SelectedItem = value; }
        }

        public COMPortListSelection()
        {
            InitializeComponent();
        }

        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // SelectedPort stays null until this runs.
            sSelected = cboCOMList.SelectedItem.ToString();
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> sComList = SetComList();
           
            IEnumerable<string> differenceQuery;
            if (_existingComs != null)
            {
                // Except keeps the order and drops names already used, so existing {COM3} leaves
                // COM1, COM2, COM4 up to COM255.
                differenceQuery = sComList.Except(_existingComs);
                cboCOMList.ItemsSource = differenceQuery;
            }
            else
            {
                cboCOMList.ItemsSource = sComList;
            }
            cboCOMList.SelectedIndex = 0;

            //Baud Rate
            List<int> lstBaudRate = Utilities.BaudRateList();
            cboBaudRate.ItemsSource = lstBaudRate;
            // This runs after the list is bound, so this default replaces any BaudRate set before
            // loading.
            cboBaudRate.SelectedItem = 115200;

        }


        private List<string> SetComList()
        {
            List<string> comlist = new List<string>();
            // Builds 255 names, COM1 to COM255, without checking which ports are present.
            for (int i = 1; i < 256; i++)
            {
                comlist.Add("COM" + i.ToString());
            }


            return comlist;
        }

    }



}
