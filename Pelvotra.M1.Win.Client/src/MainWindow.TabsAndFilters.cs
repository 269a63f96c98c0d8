/*
 * Handles the main window's map, paging and tab controls: clearing map markers by mode, stepping
 * the report page number, zooming either map and showing the cursor's coordinates. It loads
 * language dictionaries from the Languages folder and applies right-to-left layout while keeping
 * the maps and several combos left to right. Selecting a main tab sets the shared flags
 * bFilterAlertedReportsOnly and bIsTabPelvotraSelected, picks the matching tree, loads records for
 * its selected item and marks that device's map markers as selected. The filter combos set the
 * report type, the inactivity settings and the analog fuel display mode, and a change of mode
 * rebuilds the analog fuel summary's columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using NLog;
using System.Xml.Linq;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.Toolkit.Primitives;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using WPF.MDI;
using System.Windows.Controls.Primitives;
using System.IO;
using Pelvotra.M1.Business;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using Pelvotra.M1.Core;
using System.Windows.Controls.DataVisualization.Charting.Primitives;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Event Handlers
        /// <summary>
        /// The switch casts SelectedValue to int, so the combo must have a selection whose value is
        /// an EMarkersClearMode number. nTripColorCounter goes back to 0 on every clear, whichever
        /// mode is chosen.
        /// </summary>
        private void h_btnClearMarkers_Click(object sender, RoutedEventArgs e)
        {
            nTripColorCounter = 0;

            switch ((int)cboClearMarkerType.SelectedValue)
            {
                case (int)EMarkersClearMode.ClearAllMarkers:
                    // Matching markers are collected into an array first and removed afterwards,
                    // so Markers is not changed while it is being queried. Zone polygons and
                    // markers whose shapes are landmarks, zones or circle zones stay on the map.
                    GMapMarker[] objGMapMarkers = MainMap.Markers.Where(m => m.GetType() != typeof(TMZonePolygon) && m.Shape.GetType() != typeof(LandmarkMarker) && m.Shape.GetType() != typeof(ZoneMarker) && m.Shape.GetType() != typeof(CircleZone)).ToArray();

                    for (int i = 0; i < objGMapMarkers.Length; i++)
                    {
                        MainMap.Markers.Remove(objGMapMarkers[i]);
                    }
                    break;
                case (int)EMarkersClearMode.ClearSelectedMarkers:
                    // Only markers with a CustomMarker shape are considered; all other markers
                    // stay on the map.
                    for (int i = 0; i < MainMap.Markers.Count; i++)
                    {
                        if (MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                        {
                            if (((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected)
                            {
                                MainMap.Markers.RemoveAt(i);
                                // RemoveAt shifts the next marker into slot i, so i is stepped
                                // back to check that slot again. With selected markers at 0 and 1,
                                // removing the first moves the second to 0, i becomes -1, the loop
                                // increments it to 0, and the second is removed too.
                                i--;
                            }
                        }
                    }
                    break;
                case (int)EMarkersClearMode.ClearNonSelectedMarkers:
                    // Mirrors the case above, but removes the device markers that are not
                    // selected.
                    for (int i = 0; i < MainMap.Markers.Count; i++)
                    {
                        if (MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                        {
                            if (!((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected)
                            {
                                MainMap.Markers.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the page text is set here; nCurrentPage is not changed. With a page shown and
        /// reports present, the text jumps to "1"; otherwise it shows "0".
        /// </summary>
        private void h_btnReportsMoveFirst_Click(object sender, RoutedEventArgs e)
        {
            if (!(txtCurrentPage.Text == "0") && lrpDisplayReports.Count() > 0)
            {
                txtCurrentPage.Text = "1";
            }
            else
            {
                txtCurrentPage.Text = "0";
            }
        }

        private void h_btnReportsMovePrev_Click(object sender, RoutedEventArgs e)
        {
            // Steps back only while above page 1. At page 1 or 0 the text is reset the same way as
            // in the move-first handler.
            if (nCurrentPage > 1)
            {
                nCurrentPage--;
                txtCurrentPage.Text = nCurrentPage.ToString();
            }
            else
            {
                if (!(txtCurrentPage.Text == "0") && lrpDisplayReports.Count() > 0)
                {
                    txtCurrentPage.Text = "1";
                }
                else
                {
                    txtCurrentPage.Text = "0";
                }
            }

        }

        private void h_btnReportsMoveNext_Click(object sender, RoutedEventArgs e)
        {
            // When nCurrentPage is still 0 but the text box shows another page, nCurrentPage is
            // first taken from the text, so the step starts from the page on screen.
            if (nCurrentPage == 0 && txtCurrentPage.Text != nCurrentPage.ToString())
            {
                nCurrentPage = int.Parse(txtCurrentPage.Text);
            }
            // txtMaxPage must hold an integer. Example with a maximum of 5: page 3 becomes 4, and
            // at page 5 the text is just set to "5" again.
            if (nCurrentPage < int.Parse(txtMaxPage.Text))
            {
                nCurrentPage++;
                txtCurrentPage.Text = nCurrentPage.ToString();
            }
            else
            {
                txtCurrentPage.Text = txtMaxPage.Text;
            }
        }

        private void h_btnReportsMoveLast_Click(object sender, RoutedEventArgs e)
        {
            // A maximum page of "0" means there are no pages, so nothing changes.
            if (txtMaxPage.Text != "0")
            {
                nCurrentPage = int.Parse(txtMaxPage.Text);
                txtCurrentPage.Text = nCurrentPage.ToString();
            }
        }

        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves both maps: the czuZoomUp button zooms MainMap, and any other
            // sender zooms MainMap_LiveTrack. The zoom is truncated before 1 is added, so 12.4
            // becomes 13.
            if (sender == czuZoomUp)
            {
                MainMap.Zoom = (int)MainMap.Zoom + 1;
            }
            else
            {
                MainMap_LiveTrack.Zoom = (int)MainMap_LiveTrack.Zoom + 1;
            }
        }

        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            if (sender == czuZoomDown)
            {
                // Adding 0.99 before truncating rounds a fractional zoom up before 1 is
                // subtracted. For example, 12.4 gives (int)13.39 - 1 = 12, and 12 gives (int)12.99
                // - 1 = 11.
                MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
            }
            else
            {
                MainMap_LiveTrack.Zoom = (int)(MainMap_LiveTrack.Zoom + 0.99) - 1;
            }
        }
        
        private void h_MainMap_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender == MainMap)
            {
                System.Windows.Point mousepoint = e.GetPosition(MainMap);
                // The cursor position is truncated to whole pixels before conversion. Latitude and
                // longitude are shown with five decimals, separated by a comma.
                PointLatLng pt = MainMap.FromLocalToLatLng((int)mousepoint.X, (int)mousepoint.Y);
                lblMouseCoordinates.Content = string.Format("{0:0.00000}", pt.Lat) + "," + string.Format("{0:0.00000}", pt.Lng);
            }
            else if (sender == MainMap_LiveTrack)
            {
                System.Windows.Point mousepoint = e.GetPosition(MainMap_LiveTrack);
                PointLatLng pt = MainMap_LiveTrack.FromLocalToLatLng((int)mousepoint.X, (int)mousepoint.Y);
                lblMouseCoordinates1.Content = string.Format("{0:0.00000}", pt.Lat) + "," + string.Format("{0:0.00000}", pt.Lng); ;
            }
        }

        private void h_btnClearActiveMarkers_Click(object sender, RoutedEventArgs e)
        {
        }

        private void FillLanguageCombo()
        {
            // Languages are read from a Languages folder beside the executing assembly, and every
            // .xaml file there is loaded as a ResourceDictionary.
            string sCurrentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string langFilePath = Path.Combine(sCurrentDir, "Languages");

            DirectoryInfo dirInfo = new DirectoryInfo(langFilePath);
            foreach (FileInfo fi in dirInfo.GetFiles("*.xaml"))
            {
                StreamReader sr = new StreamReader(File.OpenRead(fi.FullName));
                try
                {
                    // Each file must be a ResourceDictionary that defines LangVersion, LangCode
                    // and LangDesc. A missing key gives null, which fails on ToString, and a file
                    // of any other root type fails the cast. The finally block disposes the reader
                    // in either case.
                    ResourceDictionary res = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(sr.BaseStream);
                    Pelvotra.M1.Configuration.Language lang = new Pelvotra.M1.Configuration.Language();
                    lang.Version = res["LangVersion"].ToString();
                    lang.Code = res["LangCode"].ToString();
                    lang.Description = res["LangDesc"].ToString();
                    // The file name, not the code, identifies the language later:
                    // mnuLanguage_Click applies ResourceFile, and the app setting is compared with
                    // it.
                    lang.ResourceFile = fi.Name;
                    langs.Add(lang);
                    sr.Close();
                }
                finally
                {
                    if (sr != null)
                        ((IDisposable)sr).Dispose();
                }
            }

            // The "language" app setting holds a resource file name and is matched against each
            // entry's ResourceFile. FirstOrDefault gives null when nothing matches.
            string sLanguageSelected = ConfigurationManager.AppSettings["language"].ToString();
            Pelvotra.M1.Configuration.Language selLang = langs.Where(l => l.ResourceFile == sLanguageSelected).FirstOrDefault();
        }

        private void SetFlowDirection()
        {
            // The current dictionary's FlowDirection resource decides the window's direction: the
            // text "2" means right to left, and anything else means left to right.
            if (this.FindResource("FlowDirection").ToString() == "2")
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }

            // WPF children inherit FlowDirection from the window, so the maps and these combos are
            // set back to left to right after the window's direction changes.
            MainMap.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            MainMap_LiveTrack.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            cboFilterReportType.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            cboMapModeType_Copy.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            cboClearMarkerType.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            cboMapType.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            cboViewDeviceFilter.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            cboLiveTrackingAutoZoomOptions.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            cboMapTypeLive.FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }

        private void mnuLanguage_Click(object sender, RoutedEventArgs e)
        {
            string sCurrentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string langFilePath = Path.Combine(sCurrentDir, "Languages");

            MenuItem mnuItem = e.OriginalSource as MenuItem;
            // Header is cast to Language, so the menu items must carry Language objects as their
            // headers.
            string sResourceFile = ((Pelvotra.M1.Configuration.Language)mnuItem.Header).ResourceFile;
            StaticFields.LanguageSelected = sResourceFile;
            // The choice is stored in StaticFields and applied to this window. The direction is
            // then recomputed so that it follows the FlowDirection resource after the language
            // change.
            Utilities.SetLanguageResource(this, sResourceFile);
            SetFlowDirection();
        }

        /// <summary>
        /// Runs on every main tab change and reads the IsSelected state of the outer and inner
        /// tabs. The decision comes from that combination, for example the Alerts tab with its
        /// Pelvotra sub-tab, not from which tab raised the event.
        /// </summary>
        private void h_tmMainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The page text, the group header and the date filters are reset first. The alert
            // branch below replaces the header and disables the dates again.
            txtCurrentPage.Text = "0";
            TMTreeVehicles objTMTree = null;

            grbLocationReports.Header = this.FindResource("LocationReports").ToString();

            dtFilterEndDate.IsEnabled = true;
            dtFilterStartDate.IsEnabled = true;

            if (tbVehicleList.IsSelected || tbPersonnelList.IsSelected || tbOtherList.IsSelected)
            {
                bFilterAlertedReportsOnly = false;
                bIsTabPelvotraSelected = false;
                // Checked items are counted across all three asset trees, not only the visible
                // one. For example, 2 + 1 + 0 gives "Find 3 Assets" with the localized words.
                int nCheckedCount = tmVehicleList.CheckedItemsCount + tmPersonnelList.CheckedItemsCount + tmOthersList.CheckedItemsCount;
                btnFindLiveTracking.Content = this.FindResource("Find").ToString() + " " + nCheckedCount.ToString() + " " + this.FindResource("Assets").ToString();
                // With nothing checked, both buttons are off. Otherwise each button is on only if
                // the security token grants its privilege, which is passed as the enum's number in
                // text form.
                if (nCheckedCount <= 0)
                {
                    btnFindLiveTracking.IsEnabled = false;
                    btnExportCheckedDevice.IsEnabled = false;
                }
                else
                {
                    btnFindLiveTracking.IsEnabled = StaticFields.SecToken.HasAccess(((int)eAccessPrivilege.StartLiveTrackingResume).ToString());
                    btnExportCheckedDevice.IsEnabled = StaticFields.SecToken.HasAccess(((int)eAccessPrivilege.ExportData).ToString());
                }
            }

            if (tbVehicleList.IsSelected)
            {
                objTMTree = tmVehicleList;
            }
            else if (tbPersonnelList.IsSelected)
            {
                objTMTree = tmPersonnelList;
            }
            else if (tbOtherList.IsSelected)
            {
                objTMTree = tmOthersList;
            }
            else if (tbPelvotraList.IsSelected)
            {
                bIsTabPelvotraSelected = true;
                bFilterAlertedReportsOnly = false;
            }
            else
            {
                // Any tab not handled above is treated as an alerts tab. The date filters are
                // disabled, only alerted reports are shown, and the Pelvotra flag follows the
                // tbAlertedPelvotra sub-tab.
                dtFilterEndDate.IsEnabled = false;
                dtFilterStartDate.IsEnabled = false;

                grbLocationReports.Header = this.FindResource("Alerts").ToString();
                if (tbAlertedPelvotra.IsSelected)
                {
                    bIsTabPelvotraSelected = true;
                }
                else
                {
                    bIsTabPelvotraSelected = false;
                }
                bFilterAlertedReportsOnly = true;

                // TryFindResource returns null when the storyboard is missing, so the stop is
                // skipped in that case.
                Storyboard sb = (Storyboard)this.TryFindResource("ImageAlertAnimation");
                if (sb != null)
                {
                    sb.Stop();
                }
            }

            // objTMTree is set only for the three asset tabs. The Pelvotra list and alert tabs
            // fall through to the assigned and unassigned checks below.
            if (objTMTree != null)
            {
                // With no selection there are no records to load, so only the record option
                // buttons are refreshed before returning.
                if (objTMTree.NewSelectedObject == null)
                {
                    EnableDisableRecordOptions();

                    return;
                }

                txtCurrentPage.Text = "0";

                // A group selection only records the group. Records load only when a single item
                // is selected.
                if (objTMTree.NewSelectedObject.GetType() == typeof(AssetGroupDisplay))
                {
                    assGroupSelected = (AssetGroupDisplay)objTMTree.NewSelectedObject;
                }
                else if (objTMTree.NewSelectedObject.GetType() == typeof(BusinessDisplayObject))
                {
                    lbMainReports.ShowHideLoading(false);

                    selectedTreeItem = (BusinessDisplayObject)objTMTree.NewSelectedObject;
                    StartDisplayDeviceRecords(selectedTreeItem);

                    // A device marker is marked selected when its DeviceIdOwner equals the chosen
                    // asset's ID, and the mark is cleared on all others. This is the state that
                    // the Clear Selected and Clear Non-selected modes read.
                    for (int i = 0; i < MainMap.Markers.Count; i++)
                    {
                        if (MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                        {
                            if (((CustomMarker)MainMap.Markers[i].Shape).DeviceIdOwner != selectedTreeItem.AssetCore.ID)
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = false;
                            }
                            else
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = true;
                            }
                        }
                    }
                }
            }
            else if (tbAssigned.IsSelected)
            {
                if (tmPelvotraList.NewSelectedObject == null)
                {
                    EnableDisableRecordOptions();

                    return;
                }

                txtCurrentPage.Text = "0";

                if (tmPelvotraList.NewSelectedObject.GetType() == typeof(DeviceGroupDisplay))
                {
                    devGroupSelected = (DeviceGroupDisplay)tmPelvotraList.NewSelectedObject;
                }
                else if (tmPelvotraList.NewSelectedObject.GetType() == typeof(DeviceDisplay))
                {
                    lbMainReports.ShowHideLoading(false);

                    devSelected = (DeviceDisplay)tmPelvotraList.NewSelectedObject;
                    // On the Alerts tab with the alerted Pelvotra sub-tab, the device comes from
                    // the alerted tree instead. It falls back to that tree's previous selection
                    // when nothing is newly selected.
                    if (tbAlerts.IsSelected && tbAlertedPelvotra.IsSelected)
                    {
                        if (tmPelvotraAlerted.NewSelectedObject == null)
                        {
                            devSelected = (DeviceDisplay)tmPelvotraAlerted.OldSelectedObject;
                        }
                        else
                        {
                            devSelected = (DeviceDisplay)tmPelvotraAlerted.NewSelectedObject;
                        }
                    }

                    StartDisplayDeviceRecords(devSelected);
                    // On the alerted asset sub-tab, records are loaded a second time for the
                    // alerted asset tree's item, again falling back to its old selection.
                    if (tbAlerts.IsSelected && tbAlertedAsset.IsSelected)
                    {
                        if (tvAlertedAsset.NewSelectedObject == null)
                        {
                            selectedTreeItem = (BusinessDisplayObject)tvAlertedAsset.OldSelectedObject;
                        }
                        else
                        {
                            selectedTreeItem = (BusinessDisplayObject)tvAlertedAsset.NewSelectedObject;
                        }
                        StartDisplayDeviceRecords(selectedTreeItem);
                    }
                    
                    for (int i = 0; i < MainMap.Markers.Count; i++)
                    {
                        if (MainMap.Markers[i].Shape != null && MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                        {
                            // When devSelected is null the first test fails, so every device
                            // marker is marked selected.
                            if (devSelected != null && ((CustomMarker)MainMap.Markers[i].Shape).DeviceIdOwner != devSelected.DeviceCore.ID)
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = false;
                            }
                            else
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = true;
                            }
                        }
                    }
                }
            }
            else if (tbUnassigned.IsSelected)
            {
                // In the unassigned list, an empty selection or a group selection clears the
                // report list and shows the please-select-device message, because records are
                // shown only per device.
                if (tmUnassignedPelvotraList.NewSelectedObject == null)
                {
                    EnableDisableRecordOptions();
                    lrpDisplayReports = null;

                    lbMainReports.BindListBox(lrpDisplayReports);

                    if (lrpDisplayReports == null)
                    {
                        lbMainReports.ShowNoReportsFound(this.FindResource("PleaseSelectDevice").ToString());
                    }

                    return;
                }

                txtCurrentPage.Text = "0";

                if (tmUnassignedPelvotraList.NewSelectedObject.GetType() == typeof(DeviceGroupDisplay))
                {
                    devGroupSelected = (DeviceGroupDisplay)tmUnassignedPelvotraList.NewSelectedObject;

                    lrpDisplayReports = null;

                    lbMainReports.BindListBox(lrpDisplayReports);

                    if (lrpDisplayReports == null)
                    {
                        lbMainReports.ShowNoReportsFound(this.FindResource("PleaseSelectDevice").ToString());
                    }

                    // This return skips the closing EnableDisableRecordOptions call, unlike the
                    // empty-selection returns, which call it first.
                    return;
                }
                else if (tmUnassignedPelvotraList.NewSelectedObject.GetType() == typeof(DeviceDisplay))
                {
                    lbMainReports.ShowHideLoading(false);

                    devSelected = (DeviceDisplay)tmUnassignedPelvotraList.NewSelectedObject;
                    StartDisplayDeviceRecords(devSelected);
                    for (int i = 0; i < MainMap.Markers.Count; i++)
                    {
                        if (MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                        {
                            if (devSelected != null && ((CustomMarker)MainMap.Markers[i].Shape).DeviceIdOwner != devSelected.DeviceCore.ID)
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = false;
                            }
                            else
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = true;
                            }
                        }
                    }
                }
            }

            // Runs on every path that did not return early.
            EnableDisableRecordOptions();
        }

        private void h_btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            AddGroup addGroupDialog = new AddGroup();
            addGroupDialog.Owner = this;
            addGroupDialog.RecordMaintenanceMode = ERecordMaintenaceMode.Add;

            // nTabIndex mirrors TypeMode, so the reload after the dialog matches the tab that was
            // active when the dialog opened.
            int nTabIndex = 0;

            if (tbPelvotraList.IsSelected)
            {
                addGroupDialog.TypeMode = (int)ETreeTypeMode.Pelvotra;
                nTabIndex = (int)ETreeTypeMode.Pelvotra;
            }
            else if (tbVehicleList.IsSelected)
            {
                addGroupDialog.TypeMode = (int)ETreeTypeMode.Vehicle;
                nTabIndex = (int)ETreeTypeMode.Vehicle;
            }
            else if (tbPersonnelList.IsSelected)
            {
                addGroupDialog.TypeMode = (int)ETreeTypeMode.Personnel;
                nTabIndex = (int)ETreeTypeMode.Personnel;
            }
            else if (tbOtherList.IsSelected)
            {
                addGroupDialog.TypeMode = (int)ETreeTypeMode.Other;
                nTabIndex = (int)ETreeTypeMode.Other;
            }

            // ShowDialog's nullable result is cast to bool, and the lists are reloaded only when
            // the dialog reports true.
            bool bDialogResult = (bool)addGroupDialog.ShowDialog();

            if (bDialogResult)
            {
                switch (nTabIndex)
                {
                    // The Pelvotra tree and the three asset trees are reloaded by separate
                    // methods; any other value reloads nothing.
                    case (int)ETreeTypeMode.Pelvotra:
                        ProcessPelvotraList();
                        break;
                    case (int)ETreeTypeMode.Vehicle:
                    case (int)ETreeTypeMode.Personnel:
                    case (int)ETreeTypeMode.Other:
                        ProcessAssetList();
                        break;
                }
            }
        }

        private void FillLiveTrackComboView()
        {
            // Keys are the enum numbers and values are the localized labels. Binding a Hashtable
            // yields DictionaryEntry items, which is why the Key and Value paths are used.
            Hashtable htcboLiveTrackAutoZoomView = new Hashtable();

            htcboLiveTrackAutoZoomView.Add((int)JsLiveTrackingAutoZoomOptions.CenterSelectedDevice, this.FindResource("CenterSelectedDevice"));
            htcboLiveTrackAutoZoomView.Add((int)JsLiveTrackingAutoZoomOptions.AutoZoom, this.FindResource("AutoZoom"));

            cboLiveTrackingAutoZoomOptions.ItemsSource = htcboLiveTrackAutoZoomView;
            cboLiveTrackingAutoZoomOptions.DisplayMemberPath = "Value";
            cboLiveTrackingAutoZoomOptions.SelectedValuePath = "Key";
            // Hashtable enumeration order does not follow insertion order, so index 0 may be
            // either option.
            cboLiveTrackingAutoZoomOptions.SelectedIndex = 0;
        }

        private void FillFilterCombo()
        {
            try
            {

                ObservableCollectionExt<ReportTypeDataSource> rtList = new ObservableCollectionExt<ReportTypeDataSource>();

                rtList.Add(new ReportTypeDataSource((int)ECommonReportType.AllReports, this.FindResource("AllReports").ToString(), false));
                rtList.Add(new ReportTypeDataSource((int)ECommonReportType.TripsAndAlarms, this.FindResource("TripsAndAlarms").ToString(), false));
                rtList.Add(new ReportTypeDataSource((int)ECommonReportType.CustomFilter, this.FindResource("CustomFilter").ToString(), true));

                //Fill rt combo
                cboFilterReportType.SelectedValuePath = "Value";
                // With SelectedValuePath set to Value, SelectedValue is the report type number
                // that h_cboFilterReportType_SelectionChanged reads back as an int. AllReports is
                // preselected.
                cboFilterReportType.SelectedValue = (int)ECommonReportType.AllReports;
                cboFilterReportType.SetBinding(ComboBox.ItemsSourceProperty, new Binding { Source = rtList });

                // The position of each entry matters: its SelectedIndex is cast straight to
                // DeviceAnalogDetailsMode, so this order must follow that enum's values.
                cboFilterOdometerSummary.Items.Add("Odometer & Fuel Consumption");
                cboFilterOdometerSummary.Items.Add("Odometer");
                cboFilterOdometerSummary.Items.Add("Fuel Consumption");
                cboFilterOdometerSummary.Items.Add("Refuel Analysis");
                cboFilterOdometerSummary.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // The message is logged and the exception rethrown, so a failure here still
                // reaches the caller.
                objMainLogging.Error("An error occurred at MainWindow.FillFilterCombo. " + ex.Message);
                throw ex;
            }
        }

        public void FilterReports()
        {
        }

        private void addGridViewColumnToLVSummaryAnalogFuel(string header, string binding)
        {
            GridView gv = (GridView)lvSummaryAnalogFuel.View;

            // Existing columns with this header are counted, and the new column is added only when
            // none exists, so repeated calls do not duplicate it.
            int numCol = (from GridViewColumn c in gv.Columns where c.Header == header select c).ToList().Count;

            /* add a new column? */
            if (numCol == 0)
            {
                GridViewColumn newGVC = new GridViewColumn();
                newGVC.Header = header;
                newGVC.DisplayMemberBinding = new Binding(binding);
                gv.Columns.Add(newGVC);
            }
        }

        private void removeGridViewColumnFromLVSummaryAnalogFuel(string header)
        {
            GridView gv = (GridView)lvSummaryAnalogFuel.View;

            // Matches are collected into a list before removal, so gv.Columns is not modified
            // while the query enumerates it. A header with no column is a no-op.
            List<GridViewColumn> columnsMarkedToRemove = (from GridViewColumn c in gv.Columns where c.Header == header select c).ToList();
            foreach (GridViewColumn c in columnsMarkedToRemove)
            {
                gv.Columns.Remove(c);
            }
        }

        /// <summary>
        /// Shared by several combos. For the odometer summary combo, only the analog fuel display
        /// mode changes and the handler returns; for the others, the inactivity settings and the
        /// report type filter are updated.
        /// </summary>
        private void h_cboFilterReportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == cboFilterOdometerSummary)
            {
                analogDetailsDisplayMode = (int)cboFilterOdometerSummary.SelectedIndex;

                // Dispatcher.Invoke runs synchronously on the UI thread, so the columns are
                // rebuilt before the handler returns.
                Dispatcher.Invoke((Action)(() =>
                {
                    GridView gv = (GridView)lvSummaryAnalogFuel.View;
                    DeviceAnalogDetailsMode currentMode = (DeviceAnalogDetailsMode)analogDetailsDisplayMode;

                    /* build strings */
                    string startODOMeterStatsColMeta = "Start Odometer (km)";
                    string lastODOMeterStatsColMeta = "Last Odomoter (km)";
                    string totalDistanceStatsColMeta = "Total Distance (km)";

                    string startReportDateColMeta = "Fuel Report Start Date";
                    string startReportReadingColMeta = "Start Fuel Reading";
                    string lastReportDateColMeta = "Fuel Report Last Date";
                    string lastReportReadingColMeta = "Last Fuel Reading";

                    string totalRefuelStatsColMeta = "Total Refuel";

                    string startReportDateColBin = "StartReportDate";
                    string startReportReadingColBin = "StartReadingWithUnit";
                    string lastReportDateColBin = "LastReportDate";
                    string lastReportReadingColBin = "LastReadingWithUnit";

                    string startODOMeterStatsColBin = "StartOdometer";
                    string lastODOMeterStatsColBin = "LastOdometer";
                    string totalDistanceStatsColBin = "TotalDistance";

                    string totalRefuelStatsColBin = "TotalRefuelWithUnit";

                    // remove any non constant column
                    removeGridViewColumnFromLVSummaryAnalogFuel(startReportDateColMeta);
                    removeGridViewColumnFromLVSummaryAnalogFuel(startReportReadingColMeta);
                    removeGridViewColumnFromLVSummaryAnalogFuel(lastReportDateColMeta);
                    removeGridViewColumnFromLVSummaryAnalogFuel(lastReportReadingColMeta);

                    removeGridViewColumnFromLVSummaryAnalogFuel(startODOMeterStatsColMeta);
                    removeGridViewColumnFromLVSummaryAnalogFuel(lastODOMeterStatsColMeta);
                    removeGridViewColumnFromLVSummaryAnalogFuel(totalDistanceStatsColMeta);

                    removeGridViewColumnFromLVSummaryAnalogFuel(totalRefuelStatsColMeta);

                    // Because removal comes before adding, a mode change never leaves stale
                    // columns; for example, Odometer followed by RefuelAnalysis leaves only the
                    // untouched columns plus Total Refuel. The totals mode adds the fuel and
                    // odometer columns but not Total Refuel, and a mode not listed here, such as
                    // Raw, shows only the untouched columns.
                    if (currentMode == DeviceAnalogDetailsMode.TotalsWithVehicleStatus)
                    {
                        /* add columns per odometer and fuel consumption */
                        addGridViewColumnToLVSummaryAnalogFuel(startReportDateColMeta, startReportDateColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(startReportReadingColMeta, startReportReadingColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(lastReportDateColMeta, lastReportDateColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(lastReportReadingColMeta, lastReportReadingColBin);

                        addGridViewColumnToLVSummaryAnalogFuel(startODOMeterStatsColMeta, startODOMeterStatsColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(lastODOMeterStatsColMeta, lastODOMeterStatsColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(totalDistanceStatsColMeta, totalDistanceStatsColBin);
                    }
                    else if (currentMode == DeviceAnalogDetailsMode.Odometer)
                    {
                        /* add columns per odometer */
                        addGridViewColumnToLVSummaryAnalogFuel(startODOMeterStatsColMeta, startODOMeterStatsColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(lastODOMeterStatsColMeta, lastODOMeterStatsColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(totalDistanceStatsColMeta, totalDistanceStatsColBin);
                    }
                    else if (currentMode == DeviceAnalogDetailsMode.FuelConsumption)
                    {
                        /* add columns per fuel consumption */
                        addGridViewColumnToLVSummaryAnalogFuel(startReportDateColMeta, startReportDateColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(startReportReadingColMeta, startReportReadingColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(lastReportDateColMeta, lastReportDateColBin);
                        addGridViewColumnToLVSummaryAnalogFuel(lastReportReadingColMeta, lastReportReadingColBin);
                    }
                    else if (currentMode == DeviceAnalogDetailsMode.RefuelAnalysis)
                    {
                        /* add columns per refuel analysis */
                        addGridViewColumnToLVSummaryAnalogFuel(totalRefuelStatsColMeta, totalRefuelStatsColBin);
                    }

                }));

                return;
            }

            // The inactivity type and value are copied into StaticFields on each change. The value
            // is updated only when the text parses as an int; otherwise the previous value stays.
            if (cboInactivityType.SelectedValue != null)
            {
                StaticFields.InactivityType = int.Parse(cboInactivityType.SelectedValue.ToString());
                int nInactivityValue;
                if (int.TryParse(txtInactivityValue.Text, out nInactivityValue))
                {
                    StaticFields.InactivityValue = nInactivityValue;
                }
            }

            if (cboFilterReportType.SelectedValue != null)
            {
                nSelectedReportTypeFilter = (int)cboFilterReportType.SelectedValue;
                // A custom filter needs at least one report type chosen. With none, a warning is
                // shown and the records are not reloaded.
                if (nSelectedReportTypeFilter == (int)ECommonReportType.CustomFilter && _selectedReportTypesFilter.Count <= 0)
                {
                    System.Windows.MessageBox.Show(this, this.FindResource("NoReportsFilter").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Any other report type, or a custom filter with types chosen, reloads the
                // displayed records.
                InitDisplayRecorts();
            }
        }

        private void h_txtFilterLandmark_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Acts only when the box is cleared; typing text does nothing here. Clearing reloads
            // the current selection without a landmark filter.
            if (txtFilterLandmark.Text.Length == 0)
            {
                sLandmarkFilter = txtFilterLandmark.Text;
                // Asset tabs reload through the tree's selected item, as the main tab handler
                // does; the Pelvotra and alert tabs reload through InitDisplayRecorts.
                if (!bIsTabPelvotraSelected)
                {
                    TMTreeVehicles objTMTree = null;

                    if (tbVehicleList.IsSelected)
                    {
                        objTMTree = tmVehicleList;
                    }
                    else if (tbPersonnelList.IsSelected)
                    {
                        objTMTree = tmPersonnelList;
                    }
                    else if (tbOtherList.IsSelected)
                    {
                        objTMTree = tmOthersList;
                    }

                    if (objTMTree != null)
                    {
                        if (objTMTree.NewSelectedObject == null)
                        {
                            return;
                        }

                        txtCurrentPage.Text = "0";

                        if (objTMTree.NewSelectedObject.GetType() == typeof(AssetGroupDisplay))
                        {
                            AssetGroupDisplay objAssetGroup = (AssetGroupDisplay)objTMTree.NewSelectedObject;
                        }
                        else if (objTMTree.NewSelectedObject.GetType() == typeof(BusinessDisplayObject))
                        {
                            lbMainReports.ShowHideLoading(false);

                            selectedTreeItem = (BusinessDisplayObject)objTMTree.NewSelectedObject;
                            StartDisplayDeviceRecords(selectedTreeItem);

                            // Marks markers the same way as the main tab handler: only the
                            // selected asset's device markers stay marked selected.
                            for (int i = 0; i < MainMap.Markers.Count; i++)
                            {
                                if (MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                                {
                                    if (((CustomMarker)MainMap.Markers[i].Shape).DeviceIdOwner != selectedTreeItem.AssetCore.ID)
                                    {
                                        ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = false;
                                    }
                                    else
                                    {
                                        ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    InitDisplayRecorts();
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// All six chart series take their items from the one
        /// objCurrentNoTripAssetValueChartDisplay collection.
        /// </summary>
        private void BindChartNoTrips()
        {
            this.chrtcolTotalTrips.ItemsSource = this.objCurrentNoTripAssetValueChartDisplay;
            this.chrtcolDistance.ItemsSource = this.objCurrentNoTripAssetValueChartDisplay;
            this.chrtcolTripTime.ItemsSource = this.objCurrentNoTripAssetValueChartDisplay;
            this.chrtcolIdleTime.ItemsSource = this.objCurrentNoTripAssetValueChartDisplay;
            this.chrtcolFuelConsumedVehicle.ItemsSource = this.objCurrentNoTripAssetValueChartDisplay;
            this.chrtcolFuelPurchasedVehicle.ItemsSource = this.objCurrentNoTripAssetValueChartDisplay;
        }
        #endregion
    }
}
