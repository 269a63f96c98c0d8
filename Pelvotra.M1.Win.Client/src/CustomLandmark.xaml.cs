/*
 * Shows custom landmarks as a list and as markers on a GMap.NET map, and lets the user add, move,
 * rename or delete them and choose which devices each one is linked to. Window_Loaded_1 sets up
 * the map and grid columns, then DisplayLandmarks starts a background worker. The worker loads the
 * user's devices once, loads all landmarks and the landmark IDs reachable from those devices, and
 * binds the list before the completion handler draws markers. The bIsAddNewMarker, bIsEditMarker
 * and bIsDeleteMarker flags switch the mouse and text handlers and pick the action that
 * h_bwSaveZone_DoWork runs. Saves call the landmark service, queue device commands through
 * AddToOutbox, update device links, then reload everything through DisplayLandmarks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using NLog;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for CustomLandmark.xaml
    /// </summary>
    public partial class RCustomLandmark : Window
    {
        /// <summary>
        /// Every landmark returned by GetCustomLandmarks, unfiltered; BindListViewLD and the marker
        /// drawing narrow it with nAccessibleLds.
        /// </summary>
        private CustomLandmark[] _arrCustomLandmarksList = null;
        private int nLastSelectedLD = 0;
        private PointLatLng nInitialLocation;
        private double nInitialMapZoom = 6;
        private AccessMode _mapMode;
        private GMapMarker newLDMarker = null;
        /// <summary>
        /// Device IDs picked in the last save dialog; compared against origLDAssignDevIDs to find
        /// links to drop.
        /// </summary>
        private List<int> newLDAssignDevIDs = new List<int>();
        /// <summary>
        /// Mode flags read by the mouse, text and save handlers; ClearForm resets the add and edit
        /// flags after a save or cancel.
        /// </summary>
        private bool bIsAddNewMarker = false;
        private bool bIsEditMarker = false;
        private bool bIsDeleteMarker = false;
        /// <summary>
        /// Device objects from the last save dialog; AddNewMarker and EditNewMarker send the place
        /// command to each of them.
        /// </summary>
        private List<Device> devicesSelected = new List<Device>();
        /// <summary>
        /// Wrappers around every device of the logged-in user; IsChecked marks the devices linked
        /// to the selected landmark, and GetAllDevice fills the list only while it is empty.
        /// </summary>
        private List<DeviceDisplay> dispDevices = new List<DeviceDisplay>();
        /// <summary>
        /// One entry per landmark mapping its ID to its DeviceIds, rebuilt on every fetch and read
        /// on selection to set the device check boxes.
        /// </summary>
        private List<LDDevices> ldDevRel = new List<LDDevices>();
        /// <summary>
        /// Device IDs that were checked when an edit save began; stays empty for a new landmark, so
        /// nothing is unlinked there.
        /// </summary>
        private List<int> origLDAssignDevIDs = new List<int>();
        private PointLatLng _mapPosition;
        /// <summary>
        /// Map marker of the landmark being edited, found by ID in h_btnEditLD_Click; null outside
        /// edit mode or when no marker matched.
        /// </summary>
        private GMapMarker gmapLDMarkerToEdit;
        /// <summary>
        /// Rows with an "IMEI" column set by the caller through DrModems; AddToOutbox only queues
        /// through a modem whose IMEI appears here.
        /// </summary>
        private DataRow[] drModem;
        private BackgroundWorker bwSaveZone = null;
        private Device[] devUnassignedDevices;
        /// <summary>
        /// Distinct landmark IDs returned for the user's device IDs; only these are drawn, and
        /// non-admin users only see these in the list.
        /// </summary>
        private int[] nAccessibleLds;
        /// <summary>
        /// True while a mouse handler writes txtCoordinates, so h_txtCoordinates_TextChanged does
        /// not re-parse text it did not get from the user.
        /// </summary>
        private bool isDraggingMarker;
        private Logger objMainLogging;

        #region Constructor
        public RCustomLandmark()
        {
            InitializeComponent();
            objMainLogging = TMClientSettings.Logger;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read once in InitializeMap and given to MainMap.Manager.Mode, so it must be set before
        /// the window loads to take effect.
        /// </summary>
        public AccessMode MapMode
        {
            get
            {
                return _mapMode;
            }
            set
            {
                _mapMode = value;
            }
        }

        public PointLatLng MapPosition
        {
            get
            {
                return _mapPosition;
            }
            set
            {
                _mapPosition = value;
            }
        }

        /// <summary>
        /// Must be set before a save or list request reaches a device that uses a modem, or
        /// AddToOutbox finds no modem and warns instead of queuing.
        /// </summary>
        public DataRow[] DrModems
        {
            get
            {
                return drModem;
            }
            set
            {
                drModem = value;
            }
        }

        #endregion

        #region Events handler

        /// <summary>
        /// Lets the user pick devices, queues the "gprs,listplaces" command for each through
        /// AddToOutbox, then confirms; closing the picker without OK sends nothing.
        /// </summary>
        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            DeviceList deviceSelectionForm = new DeviceList();
            deviceSelectionForm.IsGeneralSelect = true;
            deviceSelectionForm.Owner = this;
            if (deviceSelectionForm.ShowDialog() != true)
                return;
            foreach (Device device in deviceSelectionForm.DevicesSelected)
            {
                AddToOutbox("gprs,listplaces", device);
            }
            MessageBox.Show(this.FindResource("ListPlaceSent").ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void h_btnSendData_Click(object sender, RoutedEventArgs e)
        {
            DeviceList deviceSelectionForm = new DeviceList();
            deviceSelectionForm.IsGeneralSelect = true;
            deviceSelectionForm.Owner = this;
            bool bResult = deviceSelectionForm.ShowDialog().Value;
        }

        /// <summary>
        /// Shows the progress bar and runs the fetch on a new BackgroundWorker; h_bwGetData_DoWork
        /// loads data and h_bwGetData_RunWorkerCompleted draws it. Called on load and after each
        /// successful save.
        /// </summary>
        private void DisplayLandmarks()
        {
            try
            {
                pbcLoading.Visibility = Visibility.Visible;
                BackgroundWorker bwGetDataWorker = new BackgroundWorker();
                bwGetDataWorker.DoWork += new DoWorkEventHandler(h_bwGetData_DoWork);
                bwGetDataWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetData_RunWorkerCompleted);
                bwGetDataWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs on the UI thread once the fetch ends; on error it logs, warns and hides the
        /// progress bar without touching the current markers.
        /// </summary>
        void h_bwGetData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                objMainLogging.Error("An error occured while loading custom landmarks: " + e.Error.Message);
                MessageBox.Show(this, e.Error.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                pbcLoading.Visibility = Visibility.Hidden;
                return;
            }
            // Clearing first means a reload after a save leaves no stale marker, the temporary
            // new-landmark marker included.
            MainMap.Markers.Clear();
            if (_arrCustomLandmarksList != null)
            {
                foreach (CustomLandmark landmark in _arrCustomLandmarksList)
                {
                    // A landmark is drawn only if its ID is in nAccessibleLds, so an admin can
                    // list landmarks that have no marker.
                    if (nAccessibleLds.Contains(landmark.ID))
                        DisplayMarkerOnMap(landmark);
                }
            }
            // Fits the view to the markers just drawn, replacing the zoom and position set in
            // InitializeMap.
            MainMap.ZoomAndCenterMarkers(0);
            pbcLoading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Gets data for map display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void h_bwGetData_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The device list is loaded only on the first fetch; later reloads reuse
                // dispDevices and keep its check states.
                if (dispDevices.Count <= 0)
                    GetAllDevice();
                // Runs on the worker thread; its exceptions reach e.Error in the completion
                // handler.
                FetchLDData();
                // Setting the list's DataContext needs the UI thread, so only the binding is
                // marshalled there while the service calls stay on the worker.
                this.Dispatcher.Invoke(new Action(BindListViewLD), new object[] { });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Binds the landmark list and selects the first row, which fires
        /// h_lvCustomLandmarks_SelectionChanged and fills the form and device checks.
        /// </summary>
        private void BindListViewLD()
        {
            Binding objBinding = new Binding();
            // Users named admin or administrator, in any letter case, see every landmark; everyone
            // else sees only the IDs in nAccessibleLds.
            if (StaticFields.LoggedUser.Username.ToLower() == "admin" || StaticFields.LoggedUser.Username.ToLower() == "administrator")
            {
                lvCustomLandmarks.DataContext = _arrCustomLandmarksList;
            }
            else
            {
                lvCustomLandmarks.DataContext = _arrCustomLandmarksList.Where(o => nAccessibleLds.Contains(o.ID));
            }
            // A Binding with no path makes ItemsSource the DataContext itself, so the list shows
            // whichever sequence was chosen above.
            lvCustomLandmarks.SetBinding(ListView.ItemsSourceProperty, objBinding);
            if (_arrCustomLandmarksList.Count() > 0)
                lvCustomLandmarks.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads all landmarks, works out which landmark IDs the user's devices can reach, and
        /// rebuilds ldDevRel; any failure is logged and rethrown to the worker.
        /// </summary>
        private void FetchLDData()
        {
            try
            {
                EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objBusinessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 65536000;
                binding.MaxReceivedMessageSize = 65536000;
                BasicHttpBinding binding2 = new BasicHttpBinding();
                binding2.MessageEncoding = WSMessageEncoding.Mtom;
                binding2.UseDefaultWebProxy = true;
                binding2.TextEncoding = System.Text.Encoding.UTF8;
                binding2.MaxBufferSize = 65536000;
                binding2.MaxReceivedMessageSize = 65536000;

                CustomLandmarkClient objCustomLDServiceClient;

                // The client is built on the first binding and the core service address.
                objCustomLDServiceClient = new CustomLandmarkClient(binding, objCoreServiceAddress);

                _arrCustomLandmarksList = objCustomLDServiceClient.GetCustomLandmarks();
                // Device IDs from dispDevices, so GetAllDevice must have filled it first, as
                // h_bwGetData_DoWork does.
                int[] arrDevIds = dispDevices.Select(d => d.ID).ToArray();
                List<int> arrAccessibleLds = new List<int>();
                if(arrDevIds != null)
                {
                    // Device IDs go to the server in groups of 1000: for 2500 IDs the groups are
                    // 1000, 1000 and 500, and the short last group ends the loop. For exactly 2000
                    // IDs a third pass gets zero IDs, skips the call and stops.
                    int nStart = 0;
                    const int nBatchSize = 1000;
                    int nCount = 0; //Start
                    do
                    {
                        var arrTempDeviceIds = arrDevIds.Skip(nStart * nBatchSize).Take(nBatchSize).ToArray();
                        nStart++;
                        nCount = arrTempDeviceIds.Length;
                        if(nCount > 0)
                        {
                            var arrTemp = FetchLDDataDeviceIds(arrTempDeviceIds, objCustomLDServiceClient).ToList();
                            arrAccessibleLds.AddRange(arrTemp);
                        }
                    }
                    while(nCount >= nBatchSize);
                }

                // A landmark reachable from devices in different groups comes back more than once,
                // so duplicates are removed before the array is stored.
                arrAccessibleLds = arrAccessibleLds.Distinct().ToList();
                nAccessibleLds = arrAccessibleLds.ToArray();
                // Cleared before refilling so each landmark ID appears only once after repeated
                // reloads.
                ldDevRel.Clear();
                foreach (CustomLandmark ld in _arrCustomLandmarksList)
                {
                    int[] DeviceIds = ld.DeviceIds;
                    LDDevices ldDev = new LDDevices();
                    ldDev.LDID = ld.ID;
                    ldDev.DeviceIds = DeviceIds;
                    ldDevRel.Add(ldDev);
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occured while getting custom landmark: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Asks the service for reachable landmark IDs in pages of 2000 starting at offset 0: with
        /// 4500 results the pages hold 2000, 2000 and 500, and the short page stops the loop.
        /// </summary>
        List<int> FetchLDDataDeviceIds(int[] deviceIDs, CustomLandmarkClient ldService)
        {
            List<int> arrAccessibleLdsTemp = new List<int>();

            try
            {
                int nCount = 0;
                const int nBatchSize = 2000;
                int nStart = 0;
                do
                {
                    var arrTemp = ldService.GetAccessibleLDsPaged(deviceIDs, nStart, nBatchSize);
                    // A null page ends the loop and keeps what was collected so far.
                    if (arrTemp == null)
                        break;
                    nStart += nBatchSize;
                    nCount = arrTemp.Count();
                    arrAccessibleLdsTemp.AddRange(arrTemp);
                }
                while (nCount >= nBatchSize);

                // Removes IDs repeated across pages.
                arrAccessibleLdsTemp = arrAccessibleLdsTemp.Distinct().ToList();
            }
            catch(ActionNotSupportedException)
            {
                // WCF raises ActionNotSupportedException when the endpoint lacks the paged
                // operation, so one unpaged call for the same device IDs replaces the paged
                // results.
                arrAccessibleLdsTemp = ldService.GetAccessibleLDs(deviceIDs).ToList();
            }

            return arrAccessibleLdsTemp;
        }

        /// <summary>
        /// Owner must be set before showing the window, since its icon is copied here. The map is
        /// set up before DisplayLandmarks because the fetch's completion adds markers to it.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.Icon = this.Owner.Icon;
            InitializeMap();

            // Four columns with headers from window resources, each bound to the CustomLandmark
            // property of the same name.
            GridView gv = new GridView();
            GridViewColumn gvPlaceName = new GridViewColumn();
            gvPlaceName.Header = this.FindResource("PlaceName").ToString();
            gvPlaceName.DisplayMemberBinding = new Binding("PlaceName");
            gv.Columns.Add(gvPlaceName);
            GridViewColumn gvn = new GridViewColumn();
            gvn.Header = this.FindResource("OtherInfo").ToString();
            gvn.DisplayMemberBinding = new Binding("OtherInfo");
            gv.Columns.Add(gvn);
            GridViewColumn gvn2 = new GridViewColumn();
            gvn2.Header = this.FindResource("Latitude").ToString();
            gvn2.DisplayMemberBinding = new Binding("Latitude");
            gv.Columns.Add(gvn2);
            GridViewColumn gvn3 = new GridViewColumn();
            gvn3.Header = this.FindResource("Longitude").ToString();
            gvn3.DisplayMemberBinding = new Binding("Longitude");
            gv.Columns.Add(gvn3);
            lvCustomLandmarks.View = gv;
            DisplayLandmarks();
        }

        #region Map
        // Map initialization
        void InitializeMap()
        {
            // Starts centred on the coordinates Utilities derives from the PC's country settings,
            // at zoom nInitialMapZoom (6).
            PointLatLng cPCSettingPosition = Utilities.GetCoordinatesCurrentCountryPCSettings();

            MainMap.Position = cPCSettingPosition;
            MainMap.IgnoreMarkerOnMouseWheel = true;
            // Left drag pans the map outside add and edit mode; the mouse handlers switch this to
            // the right button while a marker is being placed.
            MainMap.DragButton = MouseButton.Left;
            MainMap.MapProvider = StaticFields.MapBaseProvider;
            MainMap.OnMapZoomChanged += h_MainMap_OnMapZoomChanged;
            MainMap.Zoom = nInitialMapZoom;
            MainMap.Manager.Mode = _mapMode;
            MainMap.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            MainMap.MouseMove += h_MainMap_MouseMove;
            MainMap.MouseDown += h_MainMap_MouseDown;
        }

        /// <summary>
        /// In add or edit mode a left click moves the active marker to the click point and writes
        /// its "lat,lng" into txtCoordinates; in other modes it restores left-button panning and
        /// hides the hint label.
        /// </summary>
        private void h_MainMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(MainMap);
            PointLatLng point = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            if (bIsAddNewMarker || bIsEditMarker)
            {
                lblMoveDragMouse.Visibility = Visibility.Visible;
                // Set before the coordinates text changes so h_txtCoordinates_TextChanged skips
                // its parse, then cleared once the text is written.
                isDraggingMarker = true;
                // Panning moves to the right button so that the left button places the marker
                // instead of dragging the map.
                MainMap.DragButton = MouseButton.Right;
                if (bIsAddNewMarker)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        newLDMarker.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        txtCoordinates.Text = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lat + "," + MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lng;
                    }
                }
                else
                {
                    // Editing only moves a marker when h_btnEditLD_Click found one for the
                    // selected landmark.
                    if (e.LeftButton == MouseButtonState.Pressed && gmapLDMarkerToEdit != null)
                    {
                        gmapLDMarkerToEdit.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        txtCoordinates.Text = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lat + "," + MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lng;
                    }
                }
                isDraggingMarker = false;
            }
            else
            {
                // Leaving add and edit mode is detected here rather than in ClearForm for the
                // cursor and hint label.
                Mouse.OverrideCursor = Cursors.Arrow;
                MainMap.DragButton = MouseButton.Left;
                lblMoveDragMouse.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Latitude and Longitude are read with .Value, so the landmark must have both set. The
        /// marker shape carries the landmark ID so edit and delete can find it later; false is
        /// passed here and true for the new marker in h_btnAddLD_Click.
        /// </summary>
        private void DisplayMarkerOnMap(CustomLandmark ld)
        {
            PointLatLng pointLatLng = new PointLatLng(ld.Latitude.Value, ld.Longitude.Value);
            GMapMarker gmapMarker = new GMapMarker(pointLatLng);
            gmapMarker.Shape = new LandmarkMarker(ld.ID, MainMap,
                gmapMarker, ld.PlaceName, ld.OtherInfo, false);
            // Shifts the shape 15 pixels left and up from the map point.
            gmapMarker.Offset = new System.Windows.Point(-15, -15);

            MainMap.Markers.Add(gmapMarker);
        }

        // ------------------------------------------------------------------------------------------------------
        // map events

        void h_MainMap_OnMapZoomChanged()
        {
        }
        #endregion

        #region UI events handler

        /// <summary>
        /// Fills the form from the selected landmark, centres the map on it at zoom 15, and checks
        /// exactly the devices linked to it in ldDevRel.
        /// </summary>
        private void h_lvCustomLandmarks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvCustomLandmarks.SelectedItem != null)
            {
                btnEditLD.IsEnabled = true;
                btnDeleteLD.IsEnabled = true;
                // Keeps the ID of the last selected landmark.
                nLastSelectedLD = ((CustomLandmark)lvCustomLandmarks.SelectedItem).ID;
                MainMap.Position = new PointLatLng(((CustomLandmark)lvCustomLandmarks.SelectedItem).Latitude.Value, ((CustomLandmark)lvCustomLandmarks.SelectedItem).Longitude.Value);
                MainMap.Zoom = 15;
                txtPlacename.Text = ((CustomLandmark)lvCustomLandmarks.SelectedItem).PlaceName;
                txtOtherInfo.Text = ((CustomLandmark)lvCustomLandmarks.SelectedItem).OtherInfo;
                txtCoordinates.Text = ((CustomLandmark)lvCustomLandmarks.SelectedItem).Latitude.Value.ToString() + "," + ((CustomLandmark)lvCustomLandmarks.SelectedItem).Longitude.Value.ToString();
                var ldDev = ldDevRel.Where(ldrel => ldrel.LDID == ((CustomLandmark)lvCustomLandmarks.SelectedItem).ID).FirstOrDefault();
                if (ldDev != null)
                {
                    // All devices are unchecked first so checks from the previously selected
                    // landmark do not carry over.
                    var checkeddev = dispDevices.Where(d => d.IsChecked);
                    foreach (var dev in checkeddev)
                    {
                        dev.IsChecked = false;
                    }
                    var devArray = dispDevices.Where(d => ldDev.DeviceIds.Contains(d.ID));
                    foreach (var dev in devArray)
                    {
                        dev.IsChecked = true;
                    }
                }

                // OrderByDescending on a bool puts checked devices first in the device list.
                this.Dispatcher.Invoke(new Action<object>(SetBindingListView), new object[] { dispDevices.OrderByDescending(b => b.IsChecked) });
                // Shows linked versus total devices: a landmark linked to 3 of 40 devices reads
                // "3/40".
                lblAssignedToCount.Text = ldDev.DeviceIds.Count() + "/" + dispDevices.Count();
            }
            else
            {
                btnDeleteLD.IsEnabled = false;
                btnEditLD.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enters add mode: puts a new marker at the current map centre and locks the landmark list
        /// so the selection cannot change while adding.
        /// </summary>
        private void h_btnAddLD_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bIsAddNewMarker = true;
            grpCustomLandmarks.IsEnabled = true;
            lvCustomLandmarks.IsEnabled = false;
            btnCancelSaveZoneLandmark.IsEnabled = true;

            txtPlacename.Text = string.Empty;
            txtCoordinates.Text = MainMap.Position.Lat + "," + MainMap.Position.Lng;
            txtOtherInfo.Text = string.Empty;
            newLDMarker = new GMapMarker(MainMap.Position);
            // ID -1 marks a landmark with no server ID yet; the place name and info are empty
            // because the text boxes were just cleared.
            newLDMarker.Shape = new LandmarkMarker(-1, MainMap, newLDMarker, txtPlacename.Text, txtOtherInfo.Text, true);
            newLDMarker.Offset = new System.Windows.Point(-15, -15);
            // The highest z-index keeps the new marker drawn above the existing ones.
            newLDMarker.ZIndex = int.MaxValue;
            MainMap.Markers.Add(newLDMarker);
            MainMap.DragButton = MouseButton.Right;
            btnAddLD.IsEnabled = false;
            btnEditLD.IsEnabled = false;
            btnDeleteLD.IsEnabled = false;
        }

        /// <summary>
        /// Same logic as h_MainMap_MouseDown, but runs on every move, so with the left button held
        /// the active marker follows the cursor and txtCoordinates updates continuously.
        /// </summary>
        private void h_MainMap_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point p = e.GetPosition(MainMap);
            PointLatLng point = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);

            if (bIsAddNewMarker || bIsEditMarker)
            {
                lblMoveDragMouse.Visibility = Visibility.Visible;
                isDraggingMarker = true;
                MainMap.DragButton = MouseButton.Right;
                if (bIsAddNewMarker)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        newLDMarker.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        txtCoordinates.Text = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lat + "," + MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lng;
                    }
                }
                else
                {
                    if (e.LeftButton == MouseButtonState.Pressed && gmapLDMarkerToEdit != null)
                    {
                        gmapLDMarkerToEdit.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        txtCoordinates.Text = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lat + "," + MainMap.FromLocalToLatLng((int)p.X, (int)p.Y).Lng;
                    }
                }
                isDraggingMarker = false;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MainMap.DragButton = MouseButton.Left;
                lblMoveDragMouse.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Leaves add or edit mode without saving: the new marker is removed, or the edited marker
        /// goes back to the position and title of the selected list item.
        /// </summary>
        private void h_btnCancelSaveZoneLandmark_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (bIsAddNewMarker && newLDMarker != null)
            {
                MainMap.Markers.Remove(newLDMarker);
                newLDMarker = null;
            }
            if (bIsEditMarker && gmapLDMarkerToEdit != null && lvCustomLandmarks.SelectedItem != null)
            {
                CustomLandmark ldSelected = (CustomLandmark)lvCustomLandmarks.SelectedItem;
                // The list item still holds the stored values, because only EditNewMarker writes
                // the form back into it.
                gmapLDMarkerToEdit.Position = new PointLatLng(ldSelected.Latitude.Value, ldSelected.Longitude.Value);
                ((LandmarkMarker)gmapLDMarkerToEdit.Shape).Title = ldSelected.PlaceName;
                ((LandmarkMarker)gmapLDMarkerToEdit.Shape).IsMovable = false;
            }
            ClearForm();
            btnAddLD.IsEnabled = true;
            MainMap.DragButton = MouseButton.Left;
            if (lvCustomLandmarks.SelectedIndex >= 0)
            {
                btnEditLD.IsEnabled = true;
                btnDeleteLD.IsEnabled = true;
            }
        }

        /// <summary>
        /// Enters edit mode for the selected landmark and makes its marker movable; any exception
        /// is logged and shown rather than rethrown.
        /// </summary>
        private void h_btnEditLD_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (lvCustomLandmarks.SelectedItem != null)
                {
                    bIsEditMarker = true;
                    grpCustomLandmarks.IsEnabled = true;
                    btnSaveZoneLandmark.IsEnabled = true;
                    btnCancelSaveZoneLandmark.IsEnabled = true;
                    // Finds the map marker whose LandmarkMarker ID equals the selected landmark's
                    // ID.
                    gmapLDMarkerToEdit = MainMap.Markers.Where(m => m != null && m.Shape.GetType() == typeof(LandmarkMarker) && ((LandmarkMarker)m.Shape).ID == ((CustomLandmark)lvCustomLandmarks.SelectedItem).ID).FirstOrDefault();
                    // No marker exists when the landmark was not drawn, as with an admin selecting
                    // a landmark outside nAccessibleLds; the method then returns with edit mode
                    // already set.
                    if (gmapLDMarkerToEdit == null)
                        return;
                    LandmarkMarker ldMarker = (LandmarkMarker)gmapLDMarkerToEdit.Shape;
                    ldMarker.IsMovable = true;
                    btnAddLD.IsEnabled = false;
                    btnEditLD.IsEnabled = false;
                    btnDeleteLD.IsEnabled = false;
                    MainMap.DragButton = MouseButton.Right;
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occured on RCustomLandmark.h_btnEditLD_Click: " + ex.Message + " " + ex.StackTrace);
                MessageBox.Show("Edit LD operation failed. Please see logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Asks which devices the landmark should be linked to, then saves on a background worker;
        /// closing the picker without OK saves nothing and keeps the current mode.
        /// </summary>
        private void h_btnSaveZoneLandmark_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            newLDAssignDevIDs = new List<int>();
            devicesSelected.Clear();
            origLDAssignDevIDs = new List<int>();
            DeviceList deviceSelectionForm = new DeviceList();
            deviceSelectionForm.IsGeneralSelect = true;
            deviceSelectionForm.Owner = this;

            if (bIsEditMarker)
            {
                // In edit mode the devices checked by the selection handler, which are those
                // linked to the landmark, start checked in the picker and become the baseline for
                // unlinking.
                var arrPreCheckedDevices = dispDevices.Where(d => d.IsChecked).Select(d => d.ID).ToList();

                if (arrPreCheckedDevices != null)
                {
                    deviceSelectionForm.PreCheckedDevices = arrPreCheckedDevices.ToArray();
                    origLDAssignDevIDs = arrPreCheckedDevices;
                }
            }

            if (deviceSelectionForm.ShowDialog().Value)
            {
                foreach (Device device in deviceSelectionForm.DevicesSelected)
                {
                    newLDAssignDevIDs.Add(device.ID);
                    devicesSelected.Add(device);
                }
                // A new worker per save; h_bwSaveZone_DoWork picks the action from the mode flags.
                bwSaveZone = new BackgroundWorker();
                bwSaveZone.DoWork += new DoWorkEventHandler(h_bwSaveZone_DoWork);
                bwSaveZone.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSaveZone_RunWorkerCompleted);
                bwSaveZone.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only marshals to the UI thread, so the service calls run there; an exception from the
        /// invoked method surfaces here and reaches e.Error. Add wins over edit, and edit over
        /// delete, when several flags are set.
        /// </summary>
        private void h_bwSaveZone_DoWork(object sender, DoWorkEventArgs e)
        {
            if (bIsAddNewMarker)
            {
                this.Dispatcher.Invoke(new Action(AddNewMarker), new object[] { });
            }
            else if (bIsEditMarker)
            {
                this.Dispatcher.Invoke(new Action(EditNewMarker), new object[] { });
            }
            else if (bIsDeleteMarker)
            {
                this.Dispatcher.Invoke(new Action(DeleteNewMarker), new object[] { });
            }
        }

        /// <summary>
        /// On error it logs and warns and keeps the form in its current mode; on success it reloads
        /// the data and leaves add or edit mode.
        /// </summary>
        private void h_bwSaveZone_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                objMainLogging.Error("An error occured while saving custom landmark: " + e.Error.Message);
                MessageBox.Show(this, e.Error.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DisplayLandmarks();
            ClearForm();
        }

        /// <summary>
        /// Copies the typed name onto the active marker's title, and allows saving only while the
        /// name is not empty.
        /// </summary>
        private void h_txtPlaceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nothing to update outside add and edit mode.
            if (newLDMarker == null && !bIsEditMarker)
                return;
            if (bIsAddNewMarker)
            {
                ((LandmarkMarker)newLDMarker.Shape).Title = txtPlacename.Text;
            }
            else if (bIsEditMarker && gmapLDMarkerToEdit != null)
            {
                ((LandmarkMarker)gmapLDMarkerToEdit.Shape).Title = txtPlacename.Text;
            }

            if (txtPlacename.Text.Length > 0)
                btnSaveZoneLandmark.IsEnabled = true;
            else
                btnSaveZoneLandmark.IsEnabled = false;
        }

        #endregion

        /// <summary>
        /// Creates the landmark on the server, queues a place command to each chosen device, and
        /// links the devices to the new landmark ID.
        /// </summary>
        private void AddNewMarker()
        {
            try
            {
                EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objBusinessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;
                BasicHttpBinding binding2 = new BasicHttpBinding();
                binding2.MessageEncoding = WSMessageEncoding.Mtom;
                binding2.UseDefaultWebProxy = true;
                binding2.TextEncoding = System.Text.Encoding.UTF8;
                binding2.MaxBufferSize = 655360;
                binding2.MaxReceivedMessageSize = 655360;

                CustomLandmarkClient objCustomLDServiceClient;

                objCustomLDServiceClient = new CustomLandmarkClient(binding, objCoreServiceAddress);

                CustomLandmark objCustomLandmark = new CustomLandmark();
                objCustomLandmark.PlaceName = txtPlacename.Text;
                // Coordinates are rounded to 5 decimals before saving and sending: 48.8566142
                // becomes 48.85661.
                objCustomLandmark.Latitude = Math.Round(newLDMarker.Position.Lat, 5);
                objCustomLandmark.Longitude = Math.Round(newLDMarker.Position.Lng, 5);
                objCustomLandmark.OtherInfo = txtOtherInfo.Text;
                // The landmark returned by the service carries the server ID used for linking.
                CustomLandmark objCustomLdResult = objCustomLDServiceClient.AddLandmark(objCustomLandmark);
                foreach (Device dev in devicesSelected)
                {
                    // The command text is "ap," followed by name, latitude and longitude joined by
                    // commas.
                    AddToOutbox("ap," + objCustomLandmark.PlaceName + "," + objCustomLandmark.Latitude + "," + objCustomLandmark.Longitude, dev);
                }
                // Devices checked before the save but not chosen now get "delplace" and are
                // unlinked: original {1,2,3} with new {2,4} unlinks 1 and 3. For a new landmark
                // the original list is empty, so nothing is removed.
                List<int> idsToRemove = (origLDAssignDevIDs.Except(newLDAssignDevIDs)).ToList();
                var devToRemove = dispDevices.Where(x => idsToRemove.Contains(x.ID)).Select(x => x.DeviceCore).ToList();
                if (devToRemove != null)
                {
                    foreach (var dev in devToRemove)
                    {
                        AddToOutbox("delplace," + objCustomLandmark.PlaceName, dev);
                    }
                }

                if (idsToRemove.Count > 0)
                {
                    RemoveRelationship(idsToRemove.ToArray(), objCustomLandmark.ID);
                }
                // Every chosen device is linked, including ones that were linked before.
                AddRelationship(newLDAssignDevIDs.ToArray(), objCustomLdResult.ID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the form back into the selected landmark and updates it on the server, then sends
        /// commands and updates device links the same way as AddNewMarker.
        /// </summary>
        private void EditNewMarker()
        {
            try
            {
                EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objBusinessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;
                BasicHttpBinding binding2 = new BasicHttpBinding();
                binding2.MessageEncoding = WSMessageEncoding.Mtom;
                binding2.UseDefaultWebProxy = true;
                binding2.TextEncoding = System.Text.Encoding.UTF8;
                binding2.MaxBufferSize = 655360;
                binding2.MaxReceivedMessageSize = 655360;

                CustomLandmarkClient objCustomLDServiceClient;

                objCustomLDServiceClient = new CustomLandmarkClient(binding, objCoreServiceAddress);

                // The bound list item itself is changed, so the list shows the new values even
                // before the reload.
                CustomLandmark objCustomLandmark = (CustomLandmark)lvCustomLandmarks.SelectedItem;
                objCustomLandmark.PlaceName = txtPlacename.Text;
                objCustomLandmark.Latitude = Math.Round(gmapLDMarkerToEdit.Position.Lat, 5);
                objCustomLandmark.Longitude = Math.Round(gmapLDMarkerToEdit.Position.Lng, 5);
                objCustomLandmark.OtherInfo = txtOtherInfo.Text;
                // The marker position is rounded to 5 decimals before the update, as for a new
                // landmark.
                objCustomLDServiceClient.UpdateLandmark(objCustomLandmark);

                foreach (Device dev in devicesSelected)
                {
                    AddToOutbox("ap," + objCustomLandmark.PlaceName + "," + objCustomLandmark.Latitude + "," + objCustomLandmark.Longitude, dev);
                }
                // Same set difference as in AddNewMarker, computed against the devices checked
                // when the save began.
                List<int> idsToRemove = (origLDAssignDevIDs.Except(newLDAssignDevIDs)).ToList();
                var devToRemove = dispDevices.Where(x => idsToRemove.Contains(x.ID)).Select(x => x.DeviceCore).ToList();
                if (devToRemove != null)
                {
                    foreach (var dev in devToRemove)
                    {
                        AddToOutbox("delplace," + objCustomLandmark.PlaceName, dev);
                    }
                }

                if (idsToRemove.Count > 0)
                {
                    RemoveRelationship(idsToRemove.ToArray(), objCustomLandmark.ID);
                }
                AddRelationship(newLDAssignDevIDs.ToArray(), objCustomLandmark.ID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the selected landmark on the server and removes its marker; the reload in
        /// h_bwSaveZone_RunWorkerCompleted then refreshes the list.
        /// </summary>
        private void DeleteNewMarker()
        {
            try
            {
                EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objBusinessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                // creating bindings and service URLs
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                BasicHttpBinding binding2 = new BasicHttpBinding();
                binding2.MessageEncoding = WSMessageEncoding.Mtom;
                binding2.UseDefaultWebProxy = true;
                binding2.TextEncoding = System.Text.Encoding.UTF8;
                binding2.MaxBufferSize = int.MaxValue;
                binding2.MaxReceivedMessageSize = int.MaxValue;

                CustomLandmarkClient objCustomLDServiceClient;

                objCustomLDServiceClient = new CustomLandmarkClient(binding, objCoreServiceAddress);

                CustomLandmark objCustomLandmark = (CustomLandmark)lvCustomLandmarks.SelectedItem;
                int nLdID = objCustomLandmark.ID;
                objCustomLDServiceClient.DeleteLandmark(objCustomLandmark);
                // Finds the marker by landmark ID because the list item and the marker are
                // separate objects.
                GMapMarker ldMarker = MainMap.Markers.Where(o => o.Shape.GetType() == typeof(LandmarkMarker) && ((LandmarkMarker)o.Shape).ID == nLdID).FirstOrDefault();
                if (ldMarker != null)
                {
                    MainMap.Markers.Remove(ldMarker);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Leaves add and edit mode and restores the buttons, panning and the landmark list.
        /// </summary>
        private void ClearForm()
        {
            btnCancelSaveZoneLandmark.IsEnabled = false;
            btnSaveZoneLandmark.IsEnabled = false;
            bIsAddNewMarker = false;
            bIsEditMarker = false;
            bIsEditMarker = false;
            btnAddLD.IsEnabled = true;
            // Edit and delete are enabled again only when a landmark is still selected.
            if (lvCustomLandmarks.SelectedIndex >= 0)
            {
                btnEditLD.IsEnabled = true;
                btnDeleteLD.IsEnabled = true;
            }
            MainMap.DragButton = MouseButton.Left;
            lvCustomLandmarks.IsEnabled = true;
        }

        /// <summary>
        /// Delete runs through the same worker as saves; h_bwSaveZone_DoWork reaches the delete
        /// branch only while the add and edit flags are false.
        /// </summary>
        private void h_btnDeleteLD_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bIsDeleteMarker = true;
            bwSaveZone = new BackgroundWorker();
            bwSaveZone.DoWork += new DoWorkEventHandler(h_bwSaveZone_DoWork);
            bwSaveZone.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSaveZone_RunWorkerCompleted);
            bwSaveZone.RunWorkerAsync();
        }

        /// <summary>
        /// Queues one outbound message carrying sCommand for a device, choosing sender and
        /// destination from dev.CommMedium; values not listed in the switch queue nothing.
        /// </summary>
        private void AddToOutbox(string sCommand, Device dev)
        {
            try
            {
                switch (dev.CommMedium)
                {
                    case null:
                    case 0:
                    case 3:
                        {
                            EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                            EndpointAddress objBusinessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                            BasicHttpBinding binding = new BasicHttpBinding();
                            binding.MessageEncoding = WSMessageEncoding.Mtom;
                            binding.UseDefaultWebProxy = true;
                            binding.TextEncoding = System.Text.Encoding.UTF8;
                            binding.MaxBufferSize = int.MaxValue;
                            binding.MaxReceivedMessageSize = int.MaxValue;
                            BasicHttpBinding binding2 = new BasicHttpBinding();
                            binding2.MessageEncoding = WSMessageEncoding.Mtom;
                            binding2.UseDefaultWebProxy = true;
                            binding2.TextEncoding = System.Text.Encoding.UTF8;
                            binding2.MaxBufferSize = int.MaxValue;
                            binding2.MaxReceivedMessageSize = int.MaxValue;

                            RL_Modem_Device_ServiceClient objRL_Modem_Device_ServiceClient;
                            objRL_Modem_Device_ServiceClient = new RL_Modem_Device_ServiceClient(binding, objCoreServiceAddress);
                            if (dev != null)
                            {
                                // The assignment string is split on ':' and its second part is
                                // taken as the modem IMEI; an empty or null result queues nothing.
                                string sSenderIMEI = objRL_Modem_Device_ServiceClient.GetCurrentModemAssignment(dev.ID, StaticFields.UserID);
                                if (sSenderIMEI != null && sSenderIMEI.Length > 0)
                                {
                                    string[] arrResult = sSenderIMEI.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                                    string modemImei = arrResult[1];
                                    //Check if it is within the search hierarchy (within user ownership in web access)
                                    bool bIsImeiInHierarchy = false;
                                    // The IMEI must match a DrModems row, ignoring letter case;
                                    // with DrModems null no match is possible.
                                    if (drModem != null)
                                    {
                                        foreach (DataRow r in drModem)
                                        {
                                            if (modemImei.ToUpper() == r["IMEI"].ToString().ToUpper())
                                            {
                                                bIsImeiInHierarchy = true;
                                                break;
                                            }
                                        }
                                    }
                                    //Show Warning
                                    if (!bIsImeiInHierarchy)
                                    {
                                        MessageBox.Show(this.FindResource("ModemAssignedNotFound").ToString(), dev.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                                        // Leaves the switch without queuing for this device; the
                                        // caller's loop goes on to the next device.
                                        break;
                                    }

                                    // Queued with status 0 and retry count 0, sent from the
                                    // modem's IMEI to the device's mobile number.
                                    Utilities.SendToOutbox(new OutboundSMS { DateCreated = DateTime.Now, Sender = modemImei, MessageText = sCommand, Destination = dev.Mobile_No, RetryNo = 0, Status = 0, User_ID = StaticFields.LoggedUser.User_ID });
                                }
                            }
                            break;
                        }
                    case 1:
                    case 2:
                        {
                            if (dev.IMEI != null && dev.IMEI.Length > 0)
                                Utilities.SendToOutbox(new OutboundSMS { DateCreated = DateTime.Now, Sender = "#GPRSServer#", MessageText = sCommand, Destination = dev.IMEI.Substring(dev.IMEI.Length - 8), RetryNo = 0, Status = 0, User_ID = StaticFields.LoggedUser.User_ID });
                            break;
                        }
                }
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Loads every device of the logged-in user, wraps each in a DeviceDisplay appended to
        /// dispDevices, and binds the device list.
        /// </summary>
        private void GetAllDevice()
        {
            try
            {
                EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objBusinessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                // creating bindings and service URLs
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                BasicHttpBinding binding2 = new BasicHttpBinding();
                binding2.MessageEncoding = WSMessageEncoding.Mtom;
                binding2.UseDefaultWebProxy = true;
                binding2.TextEncoding = System.Text.Encoding.UTF8;
                binding2.MaxBufferSize = int.MaxValue;
                binding2.MaxReceivedMessageSize = int.MaxValue;

                DeviceServiceClient objDeviceServiceClient;

                objDeviceServiceClient = new DeviceServiceClient(binding, objCoreServiceAddress);

                devUnassignedDevices = objDeviceServiceClient.GetAllDevices(StaticFields.LoggedUser.User_ID, DateTime.Now);
                foreach (Device dev in devUnassignedDevices)
                {
                    DeviceDisplay dd = new DeviceDisplay();
                    dd.DeviceCore = dev;
                    dispDevices.Add(dd);
                }
                // No device is checked yet, so sorting on IsChecked keeps the service's order.
                this.Dispatcher.Invoke(new Action<object>(SetBindingListView), new object[] { dispDevices.OrderBy(b => b.IsChecked) });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Binds lvDevices to whatever sequence is passed; a Binding with no path uses the
        /// DataContext itself as ItemsSource.
        /// </summary>
        private void SetBindingListView(object binding)
        {
            Binding objBinding = new Binding();
            lvDevices.DataContext = binding;
            lvDevices.SetBinding(ListView.ItemsSourceProperty, objBinding);
        }

        /// <summary>
        /// Errors are shown in a message box and not rethrown, so the save still counts as
        /// successful and the landmarks reload.
        /// </summary>
        public void AddRelationship(int[] devicesID, int ldID)
        {
            try
            {
                EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;

                CustomLandmarkClient objCustomLDServiceClient;
                objCustomLDServiceClient = new CustomLandmarkClient(binding, objCoreServiceAddress);
                objCustomLDServiceClient.AddDevicesToLD(devicesID, ldID);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Errors are shown and not rethrown, as in AddRelationship; AddNewMarker and EditNewMarker
        /// only call this when there is something to unlink.
        /// </summary>
        public void RemoveRelationship(int[] devicesID, int ldID)
        {
            try
            {
                EndpointAddress objCoreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;

                CustomLandmarkClient objCustomLDServiceClient;
                objCustomLDServiceClient = new CustomLandmarkClient(binding, objCoreServiceAddress);
                objCustomLDServiceClient.RemoveDevicesToLD(devicesID, ldID);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // Truncates to the whole level below, then adds one: zoom 6.4 becomes 7.
            if (sender == czuZoomUp)
            {
                MainMap.Zoom = (int)MainMap.Zoom + 1;
            }
        }

        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            if (sender == czuZoomDown)
            {
                // Rounds a fractional zoom up, then subtracts one: 6.4 gives (int)7.39 - 1 = 6,
                // and 6.0 gives (int)6.99 - 1 = 5.
                MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
            }
        }

        /// <summary>
        /// Lets typed coordinates move the active marker and centre the map; text written by the
        /// mouse handlers is skipped through isDraggingMarker.
        /// </summary>
        private void h_txtCoordinates_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bIsEditMarker || bIsAddNewMarker)
            {
                if (!isDraggingMarker)
                {
                    // Expects exactly two parts split on commas: "48.85,2.35" moves the marker and
                    // clears the tooltip, while "48.85" or a non-numeric part shows the
                    // invalid-coordinates tooltip.
                    string[] latLong = txtCoordinates.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (latLong.Length == 2)
                    {
                        float fLatitude;
                        float fLongitude;
                        if (float.TryParse(latLong[0], out fLatitude) && float.TryParse(latLong[1], out fLongitude))
                        {
                            if (bIsEditMarker && gmapLDMarkerToEdit != null)
                            {
                                gmapLDMarkerToEdit.Position = new PointLatLng(fLatitude, fLongitude);
                            }
                            if (bIsAddNewMarker && newLDMarker != null)
                            {
                                newLDMarker.Position = new PointLatLng(fLatitude, fLongitude);
                            }
                            MainMap.Position = new PointLatLng(fLatitude, fLongitude);
                            txtCoordinates.ToolTip = null;
                        }
                        else
                        {
                            txtCoordinates.ToolTip = this.FindResource("NotValidLandmarkCoordinatesTextBox").ToString();
                        }
                    }
                    else
                    {
                        txtCoordinates.ToolTip = this.FindResource("NotValidLandmarkCoordinatesTextBox").ToString();
                    }
                }
            }
        }

        private void h_txtCoordinates_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed character is checked with Utilities.IsCoordinateCharacter, and rejected
            // input is marked handled so it never reaches the box.
            e.Handled = !Utilities.IsCoordinateCharacter(e.Text);
        }
        #endregion
    }
}
