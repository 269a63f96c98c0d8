/*
 * Refreshes the live tracking map so it has one marker for each device being shown. The first call
 * only fills devAssignedDisplayList from the assigned groups and returns. Later calls remove the
 * markers of devices that are unchecked or selected. They then take each shown device's last
 * detected location from alActivityDevice and create or move its marker, using the M2M, main or
 * trip report for position and icon. All map and marker work goes through Dispatcher.Invoke, so
 * the method can run off the UI thread. The thread culture is English while coordinates are
 * handled and is restored per device in a finally; the map is then zoomed or centred according to
 * the auto-pan flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Pelvotra.M1.Business;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Xceed.Wpf.DataGrid;
using Window = System.Windows.Window;

namespace Pelvotra.M1.Win.Client
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// This function controls the showing of the status of the devices. 
        /// It requests all reports from the web service and
        /// create icons/markers for the devices that are set to be visible.
        /// </summary>
        /// 
        private void ShowAllCheckedItemAssignedDevice()
        {
            try
            {
                GC.Collect();

                IList devInAssignedDevices = MainMap_LiveTrack.Markers;

                // An empty list is the signal to fill it. This call copies each group's devices
                // into devAssignedDisplayList and returns without touching the map, so markers
                // appear from the next call on. With no groups, or only empty ones, the list stays
                // empty and every call returns here.
                if (devAssignedDisplayList.Count() == 0)
                {
                    if (devGroupDisplayAssigned != null)
                    {
                        if (devGroupDisplayAssigned.Count > 0)
                        {
                            foreach (DeviceGroupDisplay groupDisplay in devGroupDisplayAssigned)
                            {
                                if (groupDisplay.Devices != null && groupDisplay.Devices.Count > 0)
                                {
                                    foreach (DeviceDisplay device in groupDisplay.Devices)
                                    {
                                        devAssignedDisplayList.Add(device);
                                    }
                                }
                            }
                        }
                    }
                    return;
                }

                // devDisplay is a deferred LINQ query, so each Count() below re-runs it against
                // devAssignedDisplayList as the list stands at that moment.
                var devDisplay = from d in devAssignedDisplayList
                                 where d.IsChecked
                                 select d;
                var toBeVisible = devDisplay;

                // Checked devices are shown when there are any; with none checked, the selected
                // devices are shown instead, e.g. no ticks and one selected row shows just that
                // device.
                if (devDisplay.Count() > 0)
                {
                    toBeVisible = from d in devAssignedDisplayList where d.IsChecked select d;
                }
                else
                {
                    toBeVisible = from d in devAssignedDisplayList where d.IsSelected select d;
                }

                // Markers are dropped for devices that are unchecked or selected. A selected
                // device that is still to be shown therefore gets a new marker in the loop below,
                // rather than having its old one moved.
                var uncheckedObjectsID = from dUn in devAssignedDisplayList where dUn.IsChecked == false || dUn.IsSelected select dUn.DeviceCore.ID;

                // The removal list is copied out with ToList before removing, since changing
                // Markers while it is being enumerated would throw.
                List<GMapMarker> toBeRemoved = (from m in MainMap_LiveTrack.Markers
                                                where m.Shape != null && m.Shape.GetType() == typeof(CustomMarker) && uncheckedObjectsID.Contains(((CustomMarker)m.Shape).DeviceIdOwner)
                                                select m).ToList();
                for (int i = 0; i < toBeRemoved.Count; i++)
                {
                    // Markers belong to the map on the UI thread, so each removal is marshalled
                    // with Dispatcher.Invoke.
                    this.Dispatcher.Invoke(new Action<GMapMarker>(RemoveLiveTrackMapMarker), toBeRemoved[i]);
                }


                DeviceActivity locDevAct;

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;                
                Boolean exceptionThrown = false;

                foreach (DeviceDisplay devDisp in toBeVisible)
                {
                    try
                    {                        
                        // A device missing from alActivityDevice, or one without a last detected
                        // location, gets no marker update this round.
                        locDevAct = (from loc in alActivityDevice where loc.DeviceCore.ID == devDisp.DeviceCore.ID select loc).FirstOrDefault();
                        bool isNewMarker = false;

                        if(locDevAct == null)
                        {
                            continue;
                        }

                        LocationReport lastLocation = locDevAct.LastDetectedLocation;
                        if(lastLocation == null)
                        {
                            continue;
                        }
                        String sHint = String.Empty;

                        // The hint text depends on the report type. Type 1 uses the trip display's
                        // end text, types above 255 the M2M display, and other non-zero types the
                        // main report display; 0 leaves the hint empty. Each reads element [0] of
                        // its list, so that list must not be empty for the type, or the device is
                        // skipped by the catch below.
                        if (lastLocation.Type == 1)
                        {
                            TripReportDisplay trD = new TripReportDisplay()
                            {
                                LocationReportCore = lastLocation,
                                TripReportCore = lastLocation.TripReports[0],
                                MeasurementSpeedDisplay = sMainSpeedDisplay
                            };

                            sHint = trD.ToEndString();
                        }
                        else if (lastLocation.Type != 0)
                        {
                            if (lastLocation.Type > 255)
                            {
                                M2MReportDisplay mrD = new M2MReportDisplay()
                                {
                                    LocationReportCore = lastLocation,
                                    M2MReportCore = lastLocation.M2M_ReportCompacts[0],
                                    MeasurementSpeedDisplay = sMainSpeedDisplay
                                };
                                sHint = mrD.ToString();  
                            }
                            else
                            {
                                MainReportDisplay mrD = new MainReportDisplay()
                                {
                                    LocationReportCore = lastLocation,
                                    MainReportCore = lastLocation.MainReports[0],
                                    MeasurementSpeedDisplay = sMainSpeedDisplay
                                };
                                sHint = mrD.ToString();  
                            }                           
                        }

                        if (lastLocation != null)
                        {
                            // The marker's position and icon come from whichever list has data,
                            // checked in the order M2M, main, trip; the report type is not
                            // consulted for this choice.
                            if (lastLocation.M2M_ReportCompacts != null && lastLocation.M2M_ReportCompacts.Count > 0)
                            {
                                M2M_ReportCompact rep = lastLocation.M2M_ReportCompacts[0];

                                M2MReportDisplay rD = new M2MReportDisplay();
                                rD.M2MReportCore = rep;

                                PointLatLng p = new PointLatLng();
                                // The culture is switched to English around the coordinate work
                                // and restored after it, and again in finally. A device that is
                                // skipped or throws still leaves the user's culture in place.
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo; //coordinate must be formatted in english                      
                                p.Lat = rD.Latitude;
                                p.Lng = rD.Longitude;

                                // A position of exactly 0,0 is taken as no fix: the device is
                                // skipped, and any existing marker stays where it was.
                                if (p.Lat == 0 && p.Lng == 0)
                                {                                    
                                    continue;
                                }

                                var listMarkers = MainMap_LiveTrack.Markers;
                                // An existing marker is found through its CustomMarker's
                                // DeviceIdOwner and moved. Otherwise a new one is made, and it is
                                // added to the map only at the end of this branch.
                                GMapMarker m = (from m1 in listMarkers where m1.Shape != null && m1.Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)m1.Shape).DeviceIdOwner == devDisp.DeviceCore.ID select m1).FirstOrDefault();

                                if (m == null)
                                {
                                    m = new GMapMarker(p);
                                    isNewMarker = true;
                                }
                                else
                                {
                                    m.Position = p; 
                                }
                                m.ZIndex = 0;

                                String iconFilePathReport = String.Empty;
                                BitmapImage imgReportIcon = null;
                                BitmapImage sourceImgDevice = null;
                                String sReportTextInMarker = String.Empty;

                                int t = rD.Type;

                                // M2M markers take the icon of the report's own type code.
                                imgReportIcon = Utilities.GetImageReport(t);                                

                                sourceImgDevice = new BitmapImage(new Uri("pack://siteoforigin:,,,"+ devDisp.IconFile));

                                bool bException = false;

                                try
                                {
                                    // CreateCustomMarker builds the marker's shape on the UI
                                    // thread from the icon URI, device name and hint. If it fails,
                                    // the device is skipped before its Shape is cast below.
                                    this.Dispatcher.Invoke(new Action<String, GMapMarker, String, String, Boolean, Boolean>(CreateCustomMarker), imgReportIcon.UriSource.ToString(), m, devDisp.Name, sHint, false, true);
                                }
                                catch (Exception ex)
                                {
                                    bException = true;
                                    objMainLogging.Error("An error occurred at MainWindow.ShowAllCheckedItemAssignedDevice while adding map marker: " + ex.Message + ex.StackTrace); 
                                }
                                if (bException) { continue; }

                                ((CustomMarker)m.Shape).SecondaryImageSource = sourceImgDevice;
                                ((CustomMarker)m.Shape).SecondaryImageSourcePath = "pack://siteoforigin:,,," + devDisp.IconFile;

                                ((CustomMarker)m.Shape).IsDeviceSelected = false;
                                ((CustomMarker)m.Shape).DeviceIdOwner = devDisp.DeviceCore.ID;
                                // zIndexCounter grows on every update, so the marker updated last
                                // is drawn above the others; the ZIndex of 0 set earlier is
                                // replaced here.
                                zIndexCounter++;
                                m.ZIndex = zIndexCounter;

                                // When bLiveTrackReportIconUse is false, the marker's
                                // SwapImage(false) runs on the UI thread after both images are
                                // set.
                                if (!bLiveTrackReportIconUse)
                                {
                                    this.Dispatcher.Invoke(new Action<bool>(((CustomMarker)m.Shape).SwapImage), false);
                                }

                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo; //return to users culture info.

                                if (isNewMarker)
                                {
                                    // Only new markers are added. A moved marker is already in
                                    // Markers, so adding it again would list it twice.
                                    this.Dispatcher.Invoke(new Action<GMapMarker>(MainMap_LiveTrack.Markers.Add), m);
                                }
                            }
                            // report type out of M2M range... it's a Main Report
                            else if (lastLocation.MainReports != null && lastLocation.MainReports.Count > 0)
                            {
                                MainReport rep = lastLocation.MainReports[0];

                                PointLatLng p = new PointLatLng();
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo; //coordinate must be formatted in english                      
                                // Main report coordinates are strings parsed with the English
                                // culture, so "-33.8688" gives -33.8688 whatever decimal separator
                                // the user's culture has.
                                p.Lat = double.Parse(rep.Latitude, StaticFields.EnglishCultureInfo);
                                p.Lng = double.Parse(rep.Longitude, StaticFields.EnglishCultureInfo);

                                if (p.Lat == 0 && p.Lng == 0)
                                {
                                    continue;
                                }

                                var listMarkers = MainMap_LiveTrack.Markers;
                                GMapMarker m = (from m1 in listMarkers where m1.Shape != null && m1.Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)m1.Shape).DeviceIdOwner == devDisp.DeviceCore.ID select m1).FirstOrDefault();

                                if (m == null)
                                {
                                    m = new GMapMarker(p);
                                    isNewMarker = true;
                                }
                                else
                                {
                                    m.Position = p; 
                                }
                                m.ZIndex = 0;

                                String iconFilePathReport = String.Empty;
                                BitmapImage imgReportIcon = null;
                                BitmapImage sourceImgDevice = null;
                                String sDetectionReason = String.Empty;
                                String sReportTextInMarker = String.Empty;

                                // For plain location reports, the icon is picked by the code
                                // TransformType derives from the main report; other types use
                                // their own type code for the icon and its path.
                                if (lastLocation.Type == (int)LocationReportType.Report)
                                {
                                    int detectReasonInd = Utilities.TransformType(rep);
                                    imgReportIcon = Utilities.GetImageReport(detectReasonInd);
                                    iconFilePathReport = Utilities.GetImageReportPath(detectReasonInd);
                                }
                                else
                                { 
                                    imgReportIcon = Utilities.GetImageReport(lastLocation.Type);
                                    iconFilePathReport = Utilities.GetImageReportPath(lastLocation.Type); 
                                }

                                sourceImgDevice = new BitmapImage(new Uri("pack://siteoforigin:,,," + devDisp.IconFile));

                                this.Dispatcher.Invoke(new Action<String, GMapMarker, String, String, Boolean, Boolean>(CreateCustomMarker), iconFilePathReport, m, devDisp.Name, sHint, false, true);
                                ((CustomMarker)m.Shape).SecondaryImageSource = sourceImgDevice;
                                ((CustomMarker)m.Shape).SecondaryImageSourcePath = "pack://siteoforigin:,,," + devDisp.IconFile;

                                ((CustomMarker)m.Shape).IsDeviceSelected = false;
                                ((CustomMarker)m.Shape).DeviceIdOwner = devDisp.DeviceCore.ID;
                                zIndexCounter++;
                                m.ZIndex = zIndexCounter;

                                if (!bLiveTrackReportIconUse)
                                {
                                    this.Dispatcher.Invoke(new Action<bool>(((CustomMarker)m.Shape).SwapImage), false);
                                }

                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo; //return to users culture info.

                                if (isNewMarker)
                                {
                                    this.Dispatcher.Invoke(new Action<GMapMarker>(MainMap_LiveTrack.Markers.Add), m);
                                }
                            }
                            else if (lastLocation.TripReports != null && lastLocation.TripReports.Count > 0)
                            {
                                TripReport rep = lastLocation.TripReports[0];

                                // A trip report with no end latitude gives no position to plot, so
                                // the device is skipped.
                                if (rep.End_Latitude == null)
                                {
                                    continue;
                                }

                                PointLatLng p = new PointLatLng();
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo; //coordinate must be formatted in english
                                p.Lat = double.Parse(rep.End_Latitude, StaticFields.EnglishCultureInfo);
                                p.Lng = double.Parse(rep.End_Longitude, StaticFields.EnglishCultureInfo);
                                // Here the culture is restored right after parsing, since nothing
                                // later in this branch handles coordinates.
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo; //return to users culture info.

                                var listMarkers = MainMap_LiveTrack.Markers;
                                GMapMarker m = (from m1 in listMarkers where m1.Shape != null && m1.Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)m1.Shape).DeviceIdOwner == devDisp.DeviceCore.ID select m1).FirstOrDefault();

                                if (m == null)
                                {
                                    m = new GMapMarker(p);
                                    isNewMarker = true;
                                }
                                else
                                {
                                    m.Position = p;
                                }
                                m.ZIndex = 0;

                                String iconFilePathReport = String.Empty;
                                BitmapImage imgReportIcon = null;
                                BitmapImage sourceImgDevice = null;
                                Utilities.GetImageReport(lastLocation.Type);

                                iconFilePathReport = Utilities.GetImageReportPath(lastLocation.Type);

                                imgReportIcon = new BitmapImage(new Uri("pack://siteoforigin:,,," + devDisp.IconFile));

                                sourceImgDevice = new BitmapImage(new Uri("pack://siteoforigin:,,," + devDisp.IconFile));

                                this.Dispatcher.Invoke(new Action<String, GMapMarker, String, String, Boolean, Boolean>(CreateCustomMarker), iconFilePathReport, m, devDisp.Name, sHint, false, true);

                                ((CustomMarker)m.Shape).SecondaryImageSource = sourceImgDevice;
                                ((CustomMarker)m.Shape).SecondaryImageSourcePath = "pack://siteoforigin:,,," + devDisp.IconFile;

                                ((CustomMarker)m.Shape).IsDeviceSelected = false;
                                ((CustomMarker)m.Shape).DeviceIdOwner = devDisp.DeviceCore.ID;
                                zIndexCounter++;
                                m.ZIndex = zIndexCounter;

                                if (!bLiveTrackReportIconUse)
                                {
                                    this.Dispatcher.Invoke(new Action<bool>(((CustomMarker)m.Shape).SwapImage), false);
                                }

                                if (isNewMarker)
                                {
                                    this.Dispatcher.Invoke(new Action<GMapMarker>(MainMap_LiveTrack.Markers.Add), m);
                                }
                            }

                            // Inside the loop, this zoom or centring runs after every processed
                            // device; the same step is repeated once more after the loop.
                            if (bAutoPanAnzoom)
                            {
                                if (bAutoZoom)
                                {
                                    this.Dispatcher.Invoke(new Action(ZoomAndCenterMarkers));

                                }

                                if (bCenterSelectedDevice)
                                {
                                    if (devSelected != null)
                                    {
                                        // Centring uses the selected device's marker as found on
                                        // the map. That marker can be from an earlier refresh if
                                        // the device was skipped this time.
                                        IEnumerable<GMapMarker> marks = from dm in MainMap_LiveTrack.Markers where dm.Shape.GetType() == typeof(CustomMarker) select dm;
                                        foreach (GMapMarker mark in marks)
                                        {
                                            if (mark.Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)mark.Shape).DeviceIdOwner == devSelected.DeviceCore.ID)
                                            {
                                                PointLatLng pnll = mark.Position;
                                                this.Dispatcher.Invoke(new Action<PointLatLng>(SetPositionMap), pnll);
                                                break;
                                            }
                                        }
                                    }
                                }
                            } // bAutoPanAnzoom

                        } // check if last location not null

                    }
                    catch (Exception exBT)
                    {
                        // A failure with one device is logged, and the loop goes on to the next
                        // device.
                        objMainLogging.Error("An error occurred at MainWindow.ShowAllCheckedItemAssignedDevice while processing device display: " + exBT.Message + exBT.StackTrace);
                    }
                    finally
                    {
                        // Restoring here covers every continue and exception that leaves a
                        // coordinate section while it is still in the English culture.
                        System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo; //return to users culture info.
                    }
                }
                //----- foreach end


                if (bAutoPanAnzoom)
                {
                    // With auto-zoom on, the method ends after zooming, and centring is not
                    // considered.
                    if (bAutoZoom)
                    {
                        try
                        {
                            this.Dispatcher.Invoke(new Action(ZoomAndCenterMarkers));
                        }
                        catch (Exception exInvoke)
                        {
                            objMainLogging.Error("An error occurred at MainWindow.ShowAllCheckedItemAssignedDevice while zooming map: " + exInvoke.Message + exInvoke.StackTrace);
                        }
                        return;
                    }
                    // Without auto-zoom, the map centres on the selected device when centring is
                    // on, or when nothing is checked and the selected devices are what is shown.
                    // devDisplay.Count() is evaluated again here.
                    if ((bCenterSelectedDevice || devDisplay.Count() == 0) && devSelected != null)
                    {
                        IEnumerable<GMapMarker> marks = from dm in MainMap_LiveTrack.Markers where dm.Shape.GetType() == typeof(CustomMarker) select dm;
                        foreach (GMapMarker mark in marks)
                        {
                            if (mark.Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)mark.Shape).DeviceIdOwner == devSelected.DeviceCore.ID)
                            {
                                PointLatLng pnll = mark.Position;
                                this.Dispatcher.Invoke(new Action<PointLatLng>(SetPositionMap), pnll);
                                break;
                            }
                        }
                    }

                } // bAutoPanAnzoom

            }
            catch (Exception ex) 
            {
                // A failure outside the per-device loop, such as during the removal step, is
                // logged, and this refresh stops there.
                objMainLogging.Error("An error occurred at MainWindow.ShowAllCheckedItemAssignedDevice. " + ex.Message + ex.StackTrace); 
            }
        }

    }

}
