/*
 * Runs the fuel record tab of the main window. It adds and edits records through the AddFuelRecord
 * dialog, deletes them through the business service, pages the list and turns the loaded records
 * into chart points. After an add, edit, delete or page move the handlers call GetFuelRecords to
 * reload. GetFuelRecordSummaryData groups arrFuelRecords by day, month or year into
 * objCurrentFuelValueChartDisplay, and BindChartFuel splits that list into a fuel series and a
 * cost series. The same partial class also holds handlers for the search boxes, device settings,
 * the live tracking refresh, the map data editor and zone display on both maps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using System.Collections;
using System.Text;

using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;
using Xceed.Wpf.DataGrid.Export;

using System.Xml.Linq;
using System.Xml.XPath;
using System.ServiceModel;
using Xceed.Wpf.DataGrid.Styles;
using System.Windows.Media.Animation;
using GMap.NET.WindowsPresentation;
using System.ServiceModel.Channels;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MelraVex;
using GMap.NET.MapProviders;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Pelvotra.M1.Business;
using Pelvotra.M1.Configuration;

using Pelvotra.M1.Security;
using System.ServiceModel.Description;

using Pelvotra.M1.Communication;

using System.Windows.Controls.DataVisualization.Charting;
namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opens the add dialog for a new fuel record stamped with the current time and tied to the
        /// selected asset. On the device tab the asset is the selected device's assigned asset; on
        /// the other tabs it is the selected tree item's asset. Only an asset of Type 0 is
        /// accepted. Any other type, or a device with no assigned asset, ends the handler without a
        /// dialog. With nothing selected, AssetID stays 0.
        /// </summary>
        private void h_btnAddFuel_Click(object sender, RoutedEventArgs e)
        {           
                Pelvotra.M1.Business.FuelRecord fs = new Pelvotra.M1.Business.FuelRecord();
                fs.DateTimePurchased = DateTime.Now;
                int nID = 0;
                if (bIsTabPelvotraSelected)
                {
                    if (devSelected != null)
                    {
                        if (devSelected.AssetCoreAssigned == null)
                            return;
                        else if (devSelected.AssetCoreAssigned.Type == 0)
                            nID = devSelected.AssetCoreAssigned.ID;
                        else
                            return;
                    }
                }
                else
                {
                    if (selectedTreeItem != null)
                    {
                        if (selectedTreeItem.AssetCore.Type == 0)
                            nID = selectedTreeItem.AssetCore.ID;
                        else
                            return;
                    }
                }
                fs.AssetID = nID;
                // MaintenanceMode 0 opens the dialog for adding; the edit handler passes 1 for the
                // same dialog.
                AddFuelRecord fuelDialog = new AddFuelRecord
                {
                    Fuel = fs,
                    MaintenanceMode = 0,
                    Owner = this,
                    Title = this.FindResource("AddFuelRecord").ToString()
                };
                // ShowDialog returns a nullable bool. Only true reloads the list; false or null
                // leaves it as it is.
                if (fuelDialog.ShowDialog().GetValueOrDefault())
                    GetFuelRecords();  

        }
        /// <summary>
        /// Reloads with the current filter and page.
        /// </summary>
        private void h_btnRefereshFuelData_Click(object sender, RoutedEventArgs e)
        {
            GetFuelRecords();
        }
        /// <summary>
        /// Splits objCurrentFuelValueChartDisplay into two label/value series, one per chart
        /// column, with each point labelled by XName.
        /// </summary>
        private void BindChartFuel()
        {
            List<KeyValuePair<string, double>> item1 = new List<KeyValuePair<string, double>>();
            List<KeyValuePair<string, double>> item2 = new List<KeyValuePair<string, double>>();

            foreach (FuelValueChartDisplay fs in objCurrentFuelValueChartDisplay)
            {
                // XName holds a month name, a year or a day number, depending on the branch
                // GetFuelRecordSummaryData took, so it is turned into text here; both values are
                // parsed back into double from their text form.
                item2.Add(new KeyValuePair<string, double>(fs.XName.ToString(), double.Parse(fs.FuelValue.ToString())));
                item1.Add(new KeyValuePair<string, double>(fs.XName.ToString(), double.Parse(fs.FuelCost.ToString())));
            }
            // Fuel amounts go to one column and costs to the other, in the same order.
            chrtcolFuelRecords.ItemsSource = item2;
            chrtcolFuelCost.ItemsSource = item1;
            

        }
        /// <summary>
        /// Rebuilds objCurrentFuelValueChartDisplay from arrFuelRecords, summing FuelValue and
        /// AmountValue per bucket. The bucket size follows the rounded length of the fuel filter
        /// range. With no records loaded it returns at once and the previous chart data stays.
        /// Every record needs DateTimePurchased set, because .Value is read for each one.
        /// </summary>
        public void GetFuelRecordSummaryData()
        {
            
            if (arrFuelRecords == null)            
                return;
            
            // Each rounded day count falls into exactly one of the three branches below (31 or
            // fewer, 32 to 365, 366 or more).
            TimeSpan diff = dtEndFuelFilter.Subtract(dtStartFuelFilter);
            // A range of 32 to 365 rounded days is grouped by month. For example, 1 Jan to 31 Mar
            // is about 89 days and gives the buckets "Jan", "Feb" and "Mar". Only the month is
            // used as the key, so the same month of two years shares one bucket, and buckets are
            // ordered by month number.
            if (Math.Round(diff.TotalDays) > 31 && Math.Round(diff.TotalDays) <= 365)
            {
                var s = from f in arrFuelRecords
                        group f by new { month = f.DateTimePurchased.Value.ToString("MMM"), monthvalue = f.DateTimePurchased.Value.Month } into d
                        orderby d.Key.monthvalue
                        select new { month = d.Key.month, totalfuelvalue = d.Sum(f => f.FuelValue), totalfuelcost = d.Sum(f => f.AmountValue) };

                // Each branch replaces the list with a new one, so the chart never mixes points
                // from two bucket sizes.
                objCurrentFuelValueChartDisplay = new List<FuelValueChartDisplay>();
                foreach (var item in s)
                {
                    FuelValueChartDisplay fu = new FuelValueChartDisplay();
                    fu.XName = item.month;
                    fu.FuelValue = item.totalfuelvalue;
                    fu.FuelCost = item.totalfuelcost;
                    fu.Name = item.month;
                    objCurrentFuelValueChartDisplay.Add(fu);
                }
                
            }
            else if (Math.Round(diff.TotalDays) >= 366)
            {
                var s = from f in arrFuelRecords
                        group f by new { year = f.DateTimePurchased.Value.Year } into d
                        orderby d.Key.year
                        select new { year = d.Key.year, totalfuelvalue = d.Sum(f => f.FuelValue), totalfuelcost = d.Sum(f => f.AmountValue) };

                objCurrentFuelValueChartDisplay = new List<FuelValueChartDisplay>();
                foreach (var item in s)
                {
                    FuelValueChartDisplay fu = new FuelValueChartDisplay();
                    fu.XName = item.year;
                    fu.FuelValue = item.totalfuelvalue;
                    fu.FuelCost = item.totalfuelcost;
                    fu.Name = item.year.ToString();
                    objCurrentFuelValueChartDisplay.Add(fu);
                }
                
            }
            else if (Math.Round(diff.TotalDays) <= 31)
            {
                var s = from f in arrFuelRecords
                        group f by new { day = f.DateTimePurchased.Value.Day } into d
                        orderby d.Key.day
                        select new { day = d.Key.day, totalfuelvalue = d.Sum(f => f.FuelValue), totalfuelcost = d.Sum(f => f.AmountValue) };

                objCurrentFuelValueChartDisplay = new List<FuelValueChartDisplay>();
                foreach (var item in s)
                {
                    FuelValueChartDisplay fu = new FuelValueChartDisplay();
                    fu.XName = item.day;
                    fu.FuelValue = item.totalfuelvalue;
                    fu.FuelCost = item.totalfuelcost;
                    fu.Name = item.day.ToString();
                    objCurrentFuelValueChartDisplay.Add(fu);
                }
            }
            
        }
        /// <summary>
        /// Edit and delete are offered only while a row is selected, and then only as far as the
        /// security token grants each button's access code.
        /// </summary>
        private void h_lvFuel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvFuelList.SelectedItem != null)
            {
                // HasAccess takes the access code as a string.
                btnEditFuel.IsEnabled = StaticFields.SecToken.HasAccess(2005.ToString());
                btnDeleteFuel.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
            }
            else
            {
                btnEditFuel.IsEnabled = false;
                btnDeleteFuel.IsEnabled = false;
            }
        }
        /// <summary>
        /// Opens the same dialog in MaintenanceMode 1 on the selected record itself. The asset
        /// checks mirror the add handler: a device with no assigned asset, or an asset whose Type
        /// isn't 0, ends the handler without a dialog.
        /// </summary>
        private void h_btnEditFuel_Click(object sender, RoutedEventArgs e)
        {            
                Pelvotra.M1.Business.FuelRecord fs = ((Pelvotra.M1.Business.FuelRecord)lvFuelList.SelectedItem);
                int nID = 0;
                if (bIsTabPelvotraSelected)
                {
                    if (devSelected != null)
                    {
                        if (devSelected.AssetCoreAssigned == null)
                            return;
                        else if (devSelected.AssetCoreAssigned.Type == 0)
                            nID = devSelected.AssetCoreAssigned.ID;
                        else
                            return;
                    }
                }
                else
                {
                    if (selectedTreeItem != null)
                    {
                        if (selectedTreeItem.AssetCore.Type == 0)
                            nID = selectedTreeItem.AssetCore.ID;
                        else
                            return;
                    }
                }
                AddFuelRecord fuelDialog = new AddFuelRecord
                {
                    Fuel = fs,
                    MaintenanceMode = 1,
                    Owner = this,
                    Title = this.FindResource("AddFuelRecord").ToString()
                };
                if (fuelDialog.ShowDialog().GetValueOrDefault())
                    GetFuelRecords();  
        }
        /// <summary>
        /// Deletes the selected record through the business fuel service and then reloads the list.
        /// Any failure is logged and thrown on to the caller.
        /// </summary>
        private void h_btnDeleteFuel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EndpointAddress serviceCoreEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress serviceBusinessEndpointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding serviceCoreBinding = new BasicHttpBinding();
                // Uses MTOM encoding with UTF-8 text and a 655360-byte buffer and message limit; a
                // larger reply fails on receive.
                serviceCoreBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceCoreBinding.UseDefaultWebProxy = true;
                serviceCoreBinding.TextEncoding = Encoding.UTF8;
                serviceCoreBinding.MaxBufferSize = 655360;
                serviceCoreBinding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding serviceBusinessBinding = new BasicHttpBinding();
                serviceBusinessBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBusinessBinding.UseDefaultWebProxy = true;
                serviceBusinessBinding.TextEncoding = Encoding.UTF8;
                serviceBusinessBinding.MaxBufferSize = 655360;
                serviceBusinessBinding.MaxReceivedMessageSize = 655360;

                FuelRecordServiceClient ws = new FuelRecordServiceClient(serviceBusinessBinding, serviceBusinessEndpointAddress);

                Pelvotra.M1.Business.FuelRecord fs = ((Pelvotra.M1.Business.FuelRecord)lvFuelList.SelectedItem);

                // The reload runs only after the delete call returns without an exception.
                ws.DeleteFuelRecord(fs);
                GetFuelRecords();
                
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_btnDeleteFuel_Click. " + ex.Message);
                throw ex;
            }                       
        }
        /// <summary>
        /// One handler serves the four paging buttons, told apart by sender. The bounds checks read
        /// the page text boxes, but the change is made to nCurrentFuelPage, which is then written
        /// back to the text box so the two stay equal. For example, on page 3 of 5, Prev gives 2,
        /// Next gives 4 and Last gives 5. On page 1, First and Prev leave the page unchanged, but
        /// the list is still reloaded. Text that isn't an integer makes int.Parse throw.
        /// </summary>
        private void h_btnNavigateButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnFuelMoveFirst)
            {
                if (int.Parse(txtFuelCurrentPage.Text) > 1)
                {                     
                    nCurrentFuelPage = 1;                                     
                }
            }
            else if (sender == btnFuelMovePrev)
            {
                if (int.Parse(txtFuelCurrentPage.Text) > 1)
                {                    
                    nCurrentFuelPage -= 1;                                        
                }
            }
            else if (sender == btnFuelMoveNext)
            {
                if (int.Parse(txtFuelCurrentPage.Text) < int.Parse(txtFuelMaxPage.Text))
                {
                    nCurrentFuelPage += 1;                    
                }
            }
            else if (sender == btnFuelMoveLast)
            {
                if (int.Parse(txtFuelCurrentPage.Text) < int.Parse(txtFuelMaxPage.Text))
                {
                    nCurrentFuelPage = int.Parse(txtFuelMaxPage.Text);                    
                }
            }
            // This write-back keeps the text box, which the next click's bounds checks read, equal
            // to the field.
            txtFuelCurrentPage.Text = nCurrentFuelPage.ToString();
            GetFuelRecords();            
        }
        /// <summary>
        /// When the page box loses focus, a page above the maximum is pulled down to it; for
        /// example, 9 with 5 pages becomes 5. There is no lower bound here.
        /// </summary>
        private void h_txtFuelCurrentPage_LostFocus(object sender, RoutedEventArgs e)
        {
            if (nCurrentFuelPage > int.Parse(txtFuelMaxPage.Text))
            {
                nCurrentFuelPage = int.Parse(txtFuelMaxPage.Text);
                txtFuelCurrentPage.Text = nCurrentFuelPage.ToString();
            }
        }
        /// <summary>
        /// Rejects typed input whose first character is not a digit; only that first character is
        /// checked.
        /// </summary>
        private void h_txtFuelCurrentPage_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsNumber(e.Text, 0))
                e.Handled = true;
        }
        /// <summary>
        /// Totals the fuel bought and its cost for one asset between the two dates and writes them
        /// into avs. Passing avs by ref lets the result reach the caller's variable. A null answer
        /// from the service sets both totals to 0. On any error the method only logs, so avs keeps
        /// whatever it held before.
        /// </summary>
        public void GetTotalFuelPurchased(int nAssetID, DateTime dtStart, DateTime dtEnd, ref AssetValueChartDisplay avs)
        {
            try
            {
                
                EndpointAddress serviceCoreEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress serviceBusinessEndpointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                
                BasicHttpBinding serviceCoreBinding = new BasicHttpBinding();
                serviceCoreBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceCoreBinding.UseDefaultWebProxy = true;
                serviceCoreBinding.TextEncoding = Encoding.UTF8;
                serviceCoreBinding.MaxBufferSize = 655360;
                serviceCoreBinding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding serviceBusinessBinding = new BasicHttpBinding();
                serviceBusinessBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBusinessBinding.UseDefaultWebProxy = true;
                serviceBusinessBinding.TextEncoding = Encoding.UTF8;
                serviceBusinessBinding.MaxBufferSize = 655360;
                serviceBusinessBinding.MaxReceivedMessageSize = 655360;

                FuelRecordServiceClient ws = new FuelRecordServiceClient(serviceBusinessBinding, serviceBusinessEndpointAddress);
                
                
                Pelvotra.M1.Business.FuelRecord[] fs = ws.GetFuelRecord(nAssetID, dtStart, dtEnd);
                if(fs != null)                
                {
                    // Sums FuelValue and AmountValue over the returned records; an empty array
                    // sums to 0.
                    avs.FuelPurchased = fs.Sum(p => p.FuelValue);
                    avs.FuelCost = fs.Sum(p => p.AmountValue);
                }
                else
                {
                    avs.FuelPurchased = 0d;
                    avs.FuelCost = 0d;
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.GetTotalFuelPurchased. " + ex.Message);                    
            }
        }
        /// <summary>
        /// Fills the search box suggestions from the active tab's list. On the device tab a device
        /// matches when its name, mobile number or IMEI contains the typed text; name and mobile
        /// ignore case, while for IMEI only the typed text is lowercased. On the other tabs the
        /// match is on DisplayString, ignoring case.
        /// </summary>
        private void h_autocompletebox_Populating(object sender, PopulatingEventArgs e)
        {
            if(tbPelvotraList.IsSelected)
            {               
                IEnumerable<DeviceDisplay> filterData = devAssignedDisplayList.Where(d => d.Name.ToLower().Contains(autoCompleteBox1.Text.ToLower())
                                                        || d.Mobile_No.ToLower().Contains(autoCompleteBox1.Text.ToLower())
                                                        || d.IMEI.Contains(autoCompleteBox1.Text.ToLower()));
                autoCompleteBox1.ValueMemberPath = "Name";
                autoCompleteBox1.ItemsSource = (from l in filterData select l).ToList();

                // PopulateComplete tells the box the new ItemsSource is ready to show.
                autoCompleteBox1.PopulateComplete();
                            
            }
            else
            {
                IEnumerable<BusinessDisplayObject> filterData = bussDisplayList.Where(d => d.DisplayString.ToLower().Contains(autoCompleteBox2.Text.ToLower()) );
                autoCompleteBox2.ValueMemberPath = "DisplayString";
                autoCompleteBox2.ItemsSource = (from l in filterData select l).ToList();

                autoCompleteBox2.PopulateComplete();
            }
        }
        /// <summary>
        /// Picking a suggestion runs the search at once.
        /// </summary>
        private void h_autocompletebox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SearchTMAsset();            
        }
        /// <summary>
        /// Marks the searched item as selected in the active list. On the device tab, the first
        /// device whose name equals the text, or whose IMEI contains it, is selected and its group
        /// expanded. When no group has that Group_ID, the group with ID -1 is expanded instead. On
        /// the other tabs, the exact DisplayString match is selected and the tab for its asset Type
        /// is brought forward: 0 for vehicles, 1 for personnel, 2 for other.
        /// </summary>
        void SearchTMAsset()
        {
            if (tbPelvotraList.IsSelected)
            {
                DeviceDisplay devAssignedSearched = devAssignedDisplayList.Where(d => d.Name == autoCompleteBox1.Text
                                                        || d.IMEI.Contains(autoCompleteBox1.Text)).FirstOrDefault();
                if(devAssignedSearched != null)
                {
                    devAssignedSearched.IsSelected = true;
                    DeviceGroupDisplay groupsloc = devGroupDisplayAssigned.Where(d => d.ID == devAssignedSearched.DeviceCore.Group_ID).FirstOrDefault();
                    if (groupsloc != null)
                        groupsloc.IsExpanded = true;
                    else
                    {
                        //last group
                        DeviceGroupDisplay lastgroup = devGroupDisplayAssigned.Where(d => d.ID == -1).FirstOrDefault();
                        if (lastgroup != null)
                            lastgroup.IsExpanded = true;
                    }
                }
            }
            else
            {
                BusinessDisplayObject bussSearched = bussDisplayList.Where(d => d.DisplayString == autoCompleteBox2.Text).FirstOrDefault();
                if (bussSearched != null)
                {
                    bussSearched.IsSelected = true;
                    if (bussSearched.AssetCore.Type == 0)
                        tbVehicleList.IsSelected = true;
                    else if (bussSearched.AssetCore.Type == 1)
                        tbPersonnelList.IsSelected = true ;
                    else if (bussSearched.AssetCore.Type == 2)
                        tbOtherList.IsSelected = true;


                    AssetGroupDisplay groupsloc = (from d in assetGroups
                                                        where d.ID == bussSearched.DeviceCore.Group_ID
                                                        select d).FirstOrDefault();
                }
            }            
        
        }

        /// <summary>
        /// Starts the live tracking worker only when it exists and is idle, because RunWorkerAsync
        /// throws on a busy BackgroundWorker.
        /// </summary>
        private void h_btnRefreshLiveTracking_Click(object sender, RoutedEventArgs e)
        {
            if (bwLiveTracking != null)
            {
                if (!bwLiveTracking.IsBusy)
                {
                    bwLiveTracking.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Opens the zone and landmark editor at the main map's position and zoom. After the editor
        /// closes, zones and landmarks are reloaded so the map shows its edits.
        /// </summary>
        private void h_MnuMapData_Click(object sender, RoutedEventArgs e)
        {
            ZoneLandmarks frm = new ZoneLandmarks();
            frm.Owner = this;
            frm.InitialLocation = MainMap.Position;
            frm.InitialMapZoom = MainMap.Zoom;
            frm.ShowDialog();
            StartGetZoneLD();
        }

        private void h_MnuAbout_Click(object sender, RoutedEventArgs e)
        {
            About frm = new About();
            frm.Owner = this;
            frm.ShowDialog();
        }

        /// <summary>
        /// Opens the device settings window: for the selected tree item's device on the asset tabs,
        /// or for the selected device on the device tab. With nothing selected, nothing opens. A
        /// true result reloads the device list and then the asset list.
        /// </summary>
        private void h_btnControlCenter_Click(object sender, RoutedEventArgs e)
        {
            if (!bIsTabPelvotraSelected)
            {
                if (selectedTreeItem != null)
                {
                    IDeviceSettings track = getDeviceSettingsWindow();
                    track.Owner = this;
                    track.DeviceToUpdate = selectedTreeItem.DeviceCore;
                    bool? isupdated = track.ShowDialog();
                    if (isupdated.Value)
                    {
                        ProcessPelvotraList();
                        ProcessAssetList();
                    }
                }
            }
            else
            {
                if (devSelected != null)
                {
                    IDeviceSettings track = getDeviceSettingsWindow();
                    track.Owner = this;
                    track.DeviceToUpdate = devSelected.DeviceCore;
                    bool? isupdated = track.ShowDialog();
                    if (isupdated.Value)
                    {
                        ProcessPelvotraList();
                        ProcessAssetList();
                    }
                }
            }
        }

        /// <summary>
        /// Draws every loaded zone on both the main map and the live tracking map. bShowZone takes
        /// the application setting, not the check box's state.
        /// </summary>
        private void h_chkShowZones_Checked(object sender, RoutedEventArgs e)
        {
            bShowZone = StaticFields.ViewZone;
            if (zoneList != null)
            {
                foreach (Pelvotra.M1.Core.Zone z in zoneList)
                {
                    DisplayZoneOnMap(z);
                    DisplayZoneOnMapLiveTrack(z);
                }
            }


        }

        /// <summary>
        /// Removes zone drawings from both maps: markers whose shape is a ZoneMarker with a ZoneID
        /// above 0, and TMZonePolygon markers.
        /// </summary>
        private void h_chkShowZones_Unchecked(object sender, RoutedEventArgs e)
        {
            bShowZone = StaticFields.ViewZone;
            // The matches are copied into lists first, because removing from Markers while a query
            // over it is still being enumerated would throw.
            List<GMapMarker> tmpMarkerToRemove = MainMap.Markers.Where( z => z.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)(z.Shape)).ZoneID > 0).ToList();
            List<GMapMarker> tmpMarkerToRemove2 = MainMap.Markers.Where(z => z.GetType() == typeof(TMZonePolygon)).ToList();

            List<GMapMarker> tmpMarkerToRemove_LiveTrack = MainMap_LiveTrack.Markers.Where(z => z.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)(z.Shape)).ZoneID > 0).ToList();
            List<GMapMarker> tmpMarkerToRemove2_LiveTrack = MainMap_LiveTrack.Markers.Where(z => z.GetType() == typeof(TMZonePolygon)).ToList();

            for (int i=0; i < tmpMarkerToRemove2.Count; i++)
            {
                MainMap.Markers.Remove(tmpMarkerToRemove2[i]);
            }
            for (int i = 0; i < tmpMarkerToRemove.Count(); i++)
            {
                MainMap.Markers.Remove(tmpMarkerToRemove[i]);
            }

            for (int i=0; i < tmpMarkerToRemove2_LiveTrack.Count; i++)
            {
                MainMap_LiveTrack.Markers.Remove(tmpMarkerToRemove2_LiveTrack[i]);
            }
            for (int i = 0; i < tmpMarkerToRemove_LiveTrack.Count(); i++)
            {
                MainMap_LiveTrack.Markers.Remove(tmpMarkerToRemove_LiveTrack[i]);
            }
        }
    }
}
