/*
 * Shows one small live map per selected device inside an MDI container, with a Windows menu entry
 * for each. LoadWindows opens a child window holding a LittleMapControl for every checked device
 * that has none yet, and closes the window and menu entry of any unchecked one. Windows are
 * matched to devices by the name "dev" plus the device ID. RefreshDeviceActivity then looks up
 * each device's latest location in DeviceActivities and plots it on that device's map, but only
 * when it is newer than what that map last plotted. bIsPelvotraShown picks which selection list
 * both methods walk, DeviceSelected or BussDeviceSelected, and the trail flag set by the
 * show-only-last option is passed to every AddMarker call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using GMap.NET.MapProviders;
using M1App = Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;
using WPF.MDI;
using System.Collections.ObjectModel;
using NLog;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for IndividualLiveTracking.xaml
    /// </summary>
    public partial class IndividualLiveTracking : Window
    {
        #region Fields
        /// <summary>
        /// Latest known activity per device; RefreshDeviceActivity finds a device's entry here by
        /// matching DeviceCore.ID, and the Loaded handler runs that method, so this is queried as
        /// soon as the window loads.
        /// </summary>
        private ObservableCollection<DeviceActivity> alDeviceActivity;
        /// <summary>
        /// Copied onto each LittleMapControl when LoadWindows creates it; assigning a new value
        /// later leaves windows that are already open unchanged.
        /// </summary>
        private AccessMode _mapMode;
        /// <summary>
        /// Assigned to each new LittleMapControl in LoadWindows, together with the access mode;
        /// maps that are already open keep the provider they were given.
        /// </summary>
        private GMapProvider _mapProvider;

        /// <summary>
        /// Devices walked when bIsPelvotraShown is true; each entry's IsChecked decides whether
        /// LoadWindows opens or closes its window.
        /// </summary>
        private List<DeviceDisplay> _objDeviceSelected = new List<DeviceDisplay>();
        /// <summary>
        /// Devices walked when bIsPelvotraShown is false; window titles, menu headers and marker
        /// names come from DisplayString instead of Name.
        /// </summary>
        private List<BusinessDisplayObject> _objBussDevSelected = new List<BusinessDisplayObject>();
        /// <summary>
        /// Assigned in the Loaded handler and used to record coordinate parse failures in
        /// RefreshDeviceActivity.
        /// </summary>
        private Logger objMainLogging = null;
        /// <summary>
        /// Selects which of the two selection lists LoadWindows and RefreshDeviceActivity walk; it
        /// is public and is also exposed through IsPelvotraMode.
        /// </summary>
        public bool bIsPelvotraShown =true;
        /// <summary>
        /// Passed to every AddMarker call; it is always kept as the inverse of the show-only-last
        /// check box.
        /// </summary>
        private bool bShowTrail = true;
        #endregion

        #region Properties

        public AccessMode MapMode {
            get { return _mapMode; }
            set { _mapMode = value; }
        }
        public GMapProvider MapProvider {
            get { return _mapProvider; }
            set { _mapProvider = value; }
        }
        public bool IsPelvotraMode {
            get { return bIsPelvotraShown; }
            set { bIsPelvotraShown = value; }
        }
        public List<BusinessDisplayObject> BussDeviceSelected {
            get { return _objBussDevSelected; }
            set { _objBussDevSelected = value; }
        }
		

        /// <summary>
        /// Replacing the list does not open or close any window by itself; LoadWindows must run
        /// afterwards to bring the MDI children in line with it.
        /// </summary>
        public List<DeviceDisplay> DeviceSelected {
            get { return _objDeviceSelected; }
            set { _objDeviceSelected = value; }
        }

        public ObservableCollection<DeviceActivity> DeviceActivities {
            get { return alDeviceActivity; }
            set {
                alDeviceActivity = value;
            }
        }
        #endregion

        /// <summary>
        /// Only builds the XAML and sets the container theme; the device windows are created later,
        /// in the Loaded handler.
        /// </summary>
        public IndividualLiveTracking() {
            InitializeComponent();
            mdiMainContainder.Theme = ThemeType.Aero;
        }
        /// <summary>
        /// Brings the MDI children in line with the active selection list and can be called
        /// repeatedly. A checked device without a window gets one, an unchecked device with a
        /// window loses it, and every other case is left as it is. Devices absent from the list
        /// keep any window they already have.
        /// </summary>
        public void LoadWindows() {
            if (bIsPelvotraShown) {
                
                foreach (DeviceDisplay devDisp in _objDeviceSelected) {
                    // Windows are identified by name alone: a device with ID 42 maps to the child
                    // named dev42, and two entries sharing an ID would share one window.
                    MdiChild mw = mdiMainContainder.Children.Where(wm => wm.Name == "dev" + devDisp.DeviceCore.ID).FirstOrDefault();
                    if (mw == null) {

                        if (devDisp.IsChecked) {
                            MdiChild mdiChildWindow = new MdiChild();
                            mdiChildWindow.Name = "dev" + devDisp.DeviceCore.ID;
                            mdiChildWindow.Title = devDisp.Name;



                            // Each window gets its own map control, which holds the last plotted
                            // report time that RefreshDeviceActivity compares against.
                            LittleMapControl objLittleMap = new LittleMapControl();
                            objLittleMap.MapProvider = _mapProvider;
                            objLittleMap.MapMode = _mapMode;
                            mdiChildWindow.Content = objLittleMap;
                            // Fixed size and start position; the Loaded handler then switches the
                            // container to vertical tiling after LoadWindows returns.
                            mdiChildWindow.Width = 714;
                            mdiChildWindow.Height = 734;
                            mdiChildWindow.Position = new Point(200, 30);
                            mdiMainContainder.Children.Add(mdiChildWindow);







                            // The menu item's Tag holds the window name so the closing branch
                            // below can find the item again. The click handler captures this
                            // particular window instance and only gives it focus.
                            MenuItem mnuForWindows = new MenuItem();
                            mnuForWindows.Header = devDisp.Name;
                            mnuForWindows.Tag = mdiChildWindow.Name;
                            mnuForWindows.Click += new RoutedEventHandler(
                                                    (o, e) =>
                                                    {
                                                        mdiChildWindow.Focus();
                                                    }
                                                    );
                            mnuWindows.Items.Add(mnuForWindows);








                        }

                    }
                    else {
                        // Closing the window and removing its menu entry happen together, so the
                        // entry does not outlive the window closed here.
                        if (!devDisp.IsChecked) {
							mw.Close();
                            // Matches on the Tag string set when the window was created; if no
                            // entry matches, nothing is removed.
                            MenuItem mnuForClosed = mnuWindows.Items.OfType<MenuItem>().FirstOrDefault(mi => (mi.Tag as string) == mw.Name);
                            if (mnuForClosed != null) mnuWindows.Items.Remove(mnuForClosed);
                        }
                    }

                }
            } else {
                // Same flow as the branch above, applied to business objects; only the source of
                // the title and the menu header differs.
                foreach (BusinessDisplayObject devDisp in _objBussDevSelected) {
                    MdiChild mw = mdiMainContainder.Children.Where(wm => wm.Name == "dev" + devDisp.DeviceCore.ID).FirstOrDefault();
                    if (mw == null) {

                        if (devDisp.IsChecked) {
                            MdiChild mdiChildWindow = new MdiChild();
                            mdiChildWindow.Name = "dev" + devDisp.DeviceCore.ID;
                            mdiChildWindow.Title = devDisp.DisplayString;



                            LittleMapControl objLittleMap = new LittleMapControl();
                            objLittleMap.MapProvider = _mapProvider;
                            objLittleMap.MapMode = _mapMode;
                            mdiChildWindow.Content = objLittleMap;
                            mdiChildWindow.Width = 714;
                            mdiChildWindow.Height = 734;
                            mdiChildWindow.Position = new Point(200, 30);
                            mdiMainContainder.Children.Add(mdiChildWindow);







                            MenuItem mnuForWindows = new MenuItem();
                            mnuForWindows.Header = devDisp.DisplayString;
                            mnuForWindows.Tag = mdiChildWindow.Name;
                            mnuForWindows.Click += new RoutedEventHandler(
                                                    (o, e) =>
                                                    {
                                                        mdiChildWindow.Focus();
                                                    }
                                                    );
                            mnuWindows.Items.Add(mnuForWindows);








                        }

                    }
                    else {
                        if (!devDisp.IsChecked) {
							mw.Close();
                            MenuItem mnuForClosed = mnuWindows.Items.OfType<MenuItem>().FirstOrDefault(mi => (mi.Tag as string) == mw.Name);
                            if (mnuForClosed != null) mnuWindows.Items.Remove(mnuForClosed);
                        }
                    }

                }
            
            }
            
        }

        #region Events

        /// <summary>
        /// Order matters here. The logger is fetched before RefreshDeviceActivity might log parse
        /// errors, and the windows must exist before that call, because a device without a window
        /// gets no marker plotted.
        /// </summary>
        private void h_IndividualLiveTracking_Loaded(object sender, RoutedEventArgs e) {
            objMainLogging = TMClientSettings.Logger;
            Utilities.SetLanguageResource(this, string.Empty);
            LoadWindows();
            mdiMainContainder.MdiLayout = MdiLayout.TileVertical;
            RefreshDeviceActivity();
        }
        /// <summary>
        /// Shared click handler for the View menu: the sender decides the action. Each item's Icon
        /// is cast directly, so the three layout items must carry a RadioButton and the
        /// show-only-last item a CheckBox.
        /// </summary>
        private void h_ViewArrange_Click(object sender, RoutedEventArgs e) {
            if (sender == mnuCascade) {
                mdiMainContainder.MdiLayout = MdiLayout.Cascade;
                RadioButton btnCascade = (RadioButton)mnuCascade.Icon;
                btnCascade.IsChecked = true;
            }
            else if (sender == mnuHorizontally) {
                mdiMainContainder.MdiLayout = MdiLayout.TileHorizontal;
                RadioButton btnCascade = (RadioButton)mnuHorizontally.Icon;
                btnCascade.IsChecked = true;
            }
            else if (sender == mnuVertically) {
                mdiMainContainder.MdiLayout = MdiLayout.TileVertical;
                RadioButton btnCascade = (RadioButton)mnuVertically.Icon;
                btnCascade.IsChecked = true;
            } else if (sender == mnuShowOnlyLast) {
                CheckBox btnOnlyLast = (CheckBox)mnuShowOnlyLast.Icon;
                if (btnOnlyLast.IsChecked.Value) {
                    btnOnlyLast.IsChecked = false;
                    bShowTrail = true;
                    } else {
                    btnOnlyLast.IsChecked = true;
                    bShowTrail = false;
                    }
                RefreshDeviceActivity();
            }
        }
        /// <summary>
        /// Plots each selected device's latest detected location on that device's own window. For
        /// every device it takes the first entry of the first non-empty list among MainReports,
        /// M2M_ReportCompacts and TripReports, in that order; the M2M list is checked only when
        /// bIsPelvotraShown is true. It builds a marker whose icon depends on the report type, and
        /// adds it only if the report time is newer than the map's last plotted time. Devices with
        /// no activity entry, no location or no window are skipped.
        /// </summary>
        public void RefreshDeviceActivity() {

            if (bIsPelvotraShown) {
                foreach (DeviceDisplay bst in _objDeviceSelected) {
                    // Takes the first activity whose device ID matches; if there is none, the
                    // device is skipped.
                    var deviceActivity = alDeviceActivity.Where(loc => loc.DeviceCore.ID == bst.DeviceCore.ID).FirstOrDefault();

                    if (deviceActivity == null) continue;
                    var localReport = deviceActivity.LastDetectedLocation;
                    var smsRealLocation = deviceActivity.SMSRealLocation;
                    // smsRealLocation is read before this check, but it is used only once a
                    // location exists.
                    if (localReport == null) continue;
                    if (localReport.MainReports != null && localReport.MainReports.Count > 0) {
                        MainReport mainReport = localReport.MainReports[0];
                        // Blank coordinates skip the device without logging; coordinates that are
                        // present but cannot be parsed are logged below.
                        if (mainReport == null || string.IsNullOrEmpty(mainReport.Latitude) || string.IsNullOrEmpty(mainReport.Longitude)) continue;
                        PointLatLng temp = new PointLatLng();
                        // The thread culture set here stays in place on the calling thread after
                        // this method returns. The parse also receives the culture explicitly.
                        System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                        try {
                            temp.Lat = double.Parse(mainReport.Latitude, StaticFields.EnglishCultureInfo);
                            temp.Lng = double.Parse(mainReport.Longitude, StaticFields.EnglishCultureInfo);
                        }
                        catch (Exception ex) {
                            // A parse failure is logged with its stack trace, and only this device
                            // is skipped; the loop goes on with the next one.
                            objMainLogging.Error("Eror at IndividualLiveTracking.RefreshDeviceActivity 1: " + ex.Message + " " + ex.StackTrace);
                            continue;
                        }
                        GMapMarker objMarker = new GMapMarker(temp);
                        objMarker.ZIndex = 0;
                        // For type 12 the icon comes from a type derived from the main report
                        // itself through TransformType; every other type uses the location's own
                        // Type.
                        if (localReport.Type == 12) {
                            var tranfType = Utilities.TransformType(localReport.MainReports[0]);
                            var iconRep = Utilities.GetImageReport(tranfType);
                            // The shape is a CustomMarker tied to this device through
                            // DeviceIdOwner and never flagged as selected.
                            objMarker.Shape = new CustomMarker(this, iconRep, objMarker, bst.Name, smsRealLocation, false, false);
                            ((CustomMarker)objMarker.Shape).ShowName = false;
                            ((CustomMarker)objMarker.Shape).IsDeviceSelected = false;
                            ((CustomMarker)objMarker.Shape).DeviceIdOwner = bst.DeviceCore.ID;
                        }
                        else {
                            var iconRep = Utilities.GetImageReport(localReport.Type);
                            objMarker.Shape = new CustomMarker(this, iconRep, objMarker, bst.Name, smsRealLocation, false, false);
                            ((CustomMarker)objMarker.Shape).ShowName = false;
                            ((CustomMarker)objMarker.Shape).IsDeviceSelected = false;
                            ((CustomMarker)objMarker.Shape).DeviceIdOwner = bst.DeviceCore.ID;
                        }


                        // The marker is built before the window lookup, so when the device has no
                        // open window the marker is simply not plotted.
                        MdiChild mw = mdiMainContainder.Children.Where(mwi => mwi.Name == "dev" + bst.DeviceCore.ID).FirstOrDefault();
                        if (mw != null) {
                            var objLittleMap = (LittleMapControl)mw.Content;
                            // A plotted time in year 2000 is treated as nothing plotted yet, so
                            // the first report is always added. After that, a report is added only
                            // when it is strictly newer. If the map last plotted 10:00, a report
                            // at 10:05 is added and becomes the new mark, while a later refresh
                            // that still sees 10:05 adds nothing.
                            if (objLittleMap.LastReportDateTimePlotted.Year == 2000) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                            else if (objLittleMap.LastReportDateTimePlotted < localReport.DateTime_Actual.Value) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                        }

                    }
                    else if (localReport.M2M_ReportCompacts != null && localReport.M2M_ReportCompacts.Count > 0) {
                        // Compact reports already hold numeric coordinates, so there is no parsing
                        // and no try block; a missing latitude or longitude skips the device
                        // without logging.
                        var m2mReportCore = localReport.M2M_ReportCompacts[0];
                        if (m2mReportCore == null || !m2mReportCore.Latitude.HasValue || !m2mReportCore.Longitude.HasValue) continue;
                        // The compact report is wrapped so that its Type can be read for the icon
                        // lookup.
                        M2MReportDisplay m2mRecord = new M2MReportDisplay();
                        m2mRecord.M2MReportCore = m2mReportCore;
                        PointLatLng temp = new PointLatLng();
                        System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                        temp.Lat = m2mReportCore.Latitude.Value;
                        temp.Lng = m2mReportCore.Longitude.Value;
                        GMapMarker objMarker = new GMapMarker(temp);
                        objMarker.ZIndex = 0;
                        var recordType = m2mRecord.Type;
                        var iconRep = Utilities.GetImageReport(recordType);
                        objMarker.Shape = new CustomMarker(this, iconRep, objMarker, bst.Name, smsRealLocation, false, false);
                        ((CustomMarker)objMarker.Shape).ShowName = false;
                        ((CustomMarker)objMarker.Shape).IsDeviceSelected = false;
                        ((CustomMarker)objMarker.Shape).DeviceIdOwner = bst.DeviceCore.ID;

                        MdiChild mw = mdiMainContainder.Children.Where(mwi => mwi.Name == "dev" + bst.DeviceCore.ID).FirstOrDefault();
                        if (mw != null) {
                            var objLittleMap = (LittleMapControl)mw.Content;
                            // Same newer-than-last-plotted rule as in the main report branch.
                            if (objLittleMap.LastReportDateTimePlotted.Year == 2000) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                            else if (objLittleMap.LastReportDateTimePlotted < localReport.DateTime_Actual.Value) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                        }
                    }
                    else if (localReport.TripReports != null && localReport.TripReports.Count > 0) {
                        // Trip reports are placed at their end coordinates.
                        TripReport temp1 = localReport.TripReports[0];
                        if (temp1 == null || string.IsNullOrEmpty(temp1.End_Latitude) || string.IsNullOrEmpty(temp1.End_Longitude)) continue;
                        PointLatLng temp = new PointLatLng();
                        System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                        try {
                            temp.Lat = double.Parse(temp1.End_Latitude, StaticFields.EnglishCultureInfo);
                            temp.Lng = double.Parse(temp1.End_Longitude, StaticFields.EnglishCultureInfo);
                        }
                        catch (Exception ex) {
                            objMainLogging.Error("Eror at IndividualLiveTracking.RefreshDeviceActivity 2: " + ex.Message + " " + ex.StackTrace);
                            continue;
                        }
                        GMapMarker objMarker = new GMapMarker(temp);
                        objMarker.ZIndex = 0;
                        var iconRep = Utilities.GetImageReport(localReport.Type);
                        // ShowName is not set in this branch, so it keeps whatever value
                        // CustomMarker starts with.
                        objMarker.Shape = new CustomMarker(this, iconRep, objMarker, bst.Name, smsRealLocation, false, false);
                        ((CustomMarker)objMarker.Shape).IsDeviceSelected = false;
                        ((CustomMarker)objMarker.Shape).DeviceIdOwner = bst.DeviceCore.ID;


                        MdiChild mw = mdiMainContainder.Children.Where(mwi => mwi.Name == "dev" + bst.DeviceCore.ID).FirstOrDefault();
                        if (mw != null) {
                            var objLittleMap = (LittleMapControl)mw.Content;
                            // Same newer-than-last-plotted rule as in the branches above.
                            if (objLittleMap.LastReportDateTimePlotted.Year == 2000) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                            else if (objLittleMap.LastReportDateTimePlotted < localReport.DateTime_Actual.Value) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                        }
                    }
                 }
            }
            else {
                // Business-object version of the loop above. Names come from DisplayString,
                // ShowName is never set, and there is no M2M branch, so a location that has only
                // compact reports plots nothing here.
                foreach (BusinessDisplayObject bst in _objBussDevSelected) {
                    var deviceActivity = alDeviceActivity.Where(loc => loc.DeviceCore.ID == bst.DeviceCore.ID).FirstOrDefault();

                    if (deviceActivity == null) continue;
                    var localReport = deviceActivity.LastDetectedLocation;
                    var smsRealLocation = deviceActivity.SMSRealLocation;
                    if (localReport == null) continue;
                    if (localReport.MainReports != null && localReport.MainReports.Count > 0) {
                        // There is no blank check in this branch. A null report or a null
                        // coordinate throws inside the try below, and it is logged and skipped
                        // like any parse failure.
                        MainReport mainReport = localReport.MainReports[0];
                        PointLatLng temp = new PointLatLng();
                        System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                        try {
                            temp.Lat = double.Parse(mainReport.Latitude, StaticFields.EnglishCultureInfo);
                            temp.Lng = double.Parse(mainReport.Longitude, StaticFields.EnglishCultureInfo);
                        }
                        catch (Exception ex) {
							objMainLogging.Error("Eror at IndividualLiveTracking.RefreshDeviceActivity 3: " + ex.Message + " " + ex.StackTrace);
                            continue;
                        }
                        GMapMarker objMarker = new GMapMarker(temp);
                        objMarker.ZIndex = 0;
                        // As in the other branch, type 12 derives its icon type from the main
                        // report through TransformType.
                        if (localReport.Type == 12) {
                            var tranfType = Utilities.TransformType(localReport.MainReports[0]);
                            var iconRep = Utilities.GetImageReport(tranfType);
                            objMarker.Shape = new CustomMarker(this, iconRep, objMarker, bst.DisplayString, smsRealLocation, false, false);
                            ((CustomMarker)objMarker.Shape).IsDeviceSelected = false;
                            ((CustomMarker)objMarker.Shape).DeviceIdOwner = bst.DeviceCore.ID;
                        }
                        else {
                            var iconRep = Utilities.GetImageReport(localReport.Type);
                            objMarker.Shape = new CustomMarker(this, iconRep, objMarker, bst.DisplayString, smsRealLocation, false, false);
                            ((CustomMarker)objMarker.Shape).IsDeviceSelected = false;
                            ((CustomMarker)objMarker.Shape).DeviceIdOwner = bst.DeviceCore.ID;
                        }


                        MdiChild mw = mdiMainContainder.Children.Where(mwi => mwi.Name == "dev" + bst.DeviceCore.ID).FirstOrDefault();
                        if (mw != null) {
                            var objLittleMap = (LittleMapControl)mw.Content;

                            // A year 2000 plotted time means nothing has been plotted yet;
                            // otherwise only a strictly newer report is added.
                            if (objLittleMap.LastReportDateTimePlotted.Year == 2000) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                            else if (objLittleMap.LastReportDateTimePlotted < localReport.DateTime_Actual.Value) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                        }

                    }
                    else if (localReport.TripReports != null && localReport.TripReports.Count > 0) {
                        // A null trip report or a missing end coordinate fails inside the try
                        // below and is logged, and only this device is skipped.
                        TripReport temp1 = localReport.TripReports[0];
                        PointLatLng temp = new PointLatLng();
                        System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                        try {
                            temp.Lat = double.Parse(temp1.End_Latitude, StaticFields.EnglishCultureInfo);
                            temp.Lng = double.Parse(temp1.End_Longitude, StaticFields.EnglishCultureInfo);
                        }
                        catch (Exception ex) {
							objMainLogging.Error("Eror at IndividualLiveTracking.RefreshDeviceActivity 4: " + ex.Message + " " + ex.StackTrace);
                            continue;
                        }
                        GMapMarker objMarker = new GMapMarker(temp);
                        objMarker.ZIndex = 0;
                        var iconRep = Utilities.GetImageReport(localReport.Type);
                        objMarker.Shape = new CustomMarker(this, iconRep, objMarker, bst.DisplayString, smsRealLocation, false, false);
                        ((CustomMarker)objMarker.Shape).IsDeviceSelected = false;
                        ((CustomMarker)objMarker.Shape).DeviceIdOwner = bst.DeviceCore.ID;


                        MdiChild mw = mdiMainContainder.Children.Where(mwi => mwi.Name == "dev" + bst.DeviceCore.ID).FirstOrDefault();
                        if (mw != null) {
                            var objLittleMap = (LittleMapControl)mw.Content;
                            // Same first-plot and strictly-newer rule as in the main report
                            // branch.
                            if (objLittleMap.LastReportDateTimePlotted.Year == 2000) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                            else if (objLittleMap.LastReportDateTimePlotted < localReport.DateTime_Actual.Value) {
                                objLittleMap.LastReportDateTimePlotted = localReport.DateTime_Actual.Value;
                                objLittleMap.AddMarker(objMarker, bShowTrail);
                            }
                        }
                    }
                }
            }
        }


        #endregion

        /// <summary>
        /// Handler for the show-only-last check box itself. Unlike the menu click path, it reads
        /// the box's current state instead of toggling it, sets bShowTrail to the opposite, and
        /// then runs RefreshDeviceActivity.
        /// </summary>
        private void h_chkShowOnlyLast_Checked(object sender, RoutedEventArgs e) {
            CheckBox btnOnlyLast = (CheckBox)mnuShowOnlyLast.Icon;
                bShowTrail = !btnOnlyLast.IsChecked.Value;
            RefreshDeviceActivity();
        }
    }
}
