using System.Linq;

namespace Pelvotra.M1.Win.Client {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        private bool bFillRetry;

        private void FillUnassignedPelvotra() {
            try {
                try {
                    this.Dispatcher.Invoke(new System.Action<bool>(tmPelvotraList.ShowHideLoading), new object[] {
                                false});
                    if ((bShowZone == true)) {
                        foreach (Pelvotra.M1.Core.Zone aZone in zoneList) {
                            this.Dispatcher.Invoke(new System.Action<Pelvotra.M1.Core.Zone>(DisplayZoneOnMapLiveTrack), aZone);
                        }
                    }
                    if ((bShowLD == true)) {
                        foreach (Pelvotra.M1.Core.CustomLandmark lLandmark in ldList) {
                            this.Dispatcher.Invoke(new System.Action<Pelvotra.M1.Core.CustomLandmark>(DisplayLDMarkerOnMapLiveTrack), lLandmark);
                        }
                    }
                } catch (System.Exception ex) {
                    objMainLogging.Error(("An error occurred at MainWindow.FillUnassignedPelvotra. " + ex.Message));
                }
                devGroupDisplayAssigned.Clear();
                devGroupUnassigned.Clear();
                if ((bFillDevice == true)) {
                    return;
                }
                bFillDevice = true;
                devUnassignedDisplayList = new System.Collections.Generic.List<DeviceDisplay>();
                devAssignedDisplayList = new System.Collections.Generic.List<DeviceDisplay>();

                System.ServiceModel.EndpointAddress endpointCore = new System.ServiceModel.EndpointAddress(StaticFields.ServiceCoreHostAddress);
                System.ServiceModel.EndpointAddress endpointBusiness = new System.ServiceModel.EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                System.ServiceModel.BasicHttpBinding basicHttpBinding = new System.ServiceModel.BasicHttpBinding();
                basicHttpBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                basicHttpBinding.UseDefaultWebProxy = true;
                basicHttpBinding.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpBinding.ReceiveTimeout = new System.TimeSpan(0, 30, 0);
                basicHttpBinding.SendTimeout = new System.TimeSpan(0, 30, 0);
                basicHttpBinding.MaxBufferSize = int.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = 2147483647;
                basicHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient objDeviceServiceClient = new Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient(basicHttpBinding, endpointCore);
                Pelvotra.M1.Win.Client.MiveRio.DeviceGroupServiceClient objDeviceGroupServiceClient = new Pelvotra.M1.Win.Client.MiveRio.DeviceGroupServiceClient(basicHttpBinding, endpointCore);
                Pelvotra.M1.Win.Client.MelraVex.AssetServiceClient objAssetServiceClient = new Pelvotra.M1.Win.Client.MelraVex.AssetServiceClient(basicHttpBinding, endpointBusiness);
                Pelvotra.M1.Win.Client.MiveRio.SystemServiceClient objSystemServiceClient = new Pelvotra.M1.Win.Client.MiveRio.SystemServiceClient(basicHttpBinding, endpointCore);
                StaticFields.QuickCommandButtonsSettings = objSystemServiceClient.GetGlobalSettings(3, System.DateTime.Now).ToList <Pelvotra.M1.Core.GlobalSetting>();
                StaticFields.SMTPSettings = objSystemServiceClient.GetGlobalSettings(4, System.DateTime.Now).ToList <Pelvotra.M1.Core.GlobalSetting>();
                if ((StaticFields.QuickCommandButtonsSettings.Count <= 0)) {
                    tmPelvotraList.Command1Label = (this.FindResource("DefCommandLabel") + "1");
                    tmPelvotraList.Command2Label = (this.FindResource("DefCommandLabel") + "2");
                    tmPelvotraList.Command3Label = (this.FindResource("DefCommandLabel") + "3");
                    tmPelvotraList.Command4Label = (this.FindResource("DefCommandLabel") + "4");
                }
                else {
                    Pelvotra.M1.Core.GlobalSetting qb1Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 1).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = (this.FindResource("DefCommandLabel") + "1") };
                    Pelvotra.M1.Core.GlobalSetting qb2Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 2).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = (this.FindResource("DefCommandLabel") + "2") };
                    Pelvotra.M1.Core.GlobalSetting qb3Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 3).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = (this.FindResource("DefCommandLabel") + "3") };
                    Pelvotra.M1.Core.GlobalSetting qb4Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 4).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = (this.FindResource("DefCommandLabel") + "4") };
                    tmPelvotraList.Command1Label = qb1Setting.CurrentDescription;
                    tmPelvotraList.Command2Label = qb2Setting.CurrentDescription;
                    tmPelvotraList.Command3Label = qb3Setting.CurrentDescription;
                    tmPelvotraList.Command4Label = qb4Setting.CurrentDescription;
                    if ((tmVehicleList != null)) {
                        tmVehicleList.Command1Label = qb1Setting.CurrentDescription;
                        tmVehicleList.Command2Label = qb2Setting.CurrentDescription;
                        tmVehicleList.Command3Label = qb3Setting.CurrentDescription;
                        tmVehicleList.Command4Label = qb4Setting.CurrentDescription;
                    }
                    if ((tmPersonnelList != null)) {
                        tmPersonnelList.Command1Label = qb1Setting.CurrentDescription;
                        tmPersonnelList.Command2Label = qb2Setting.CurrentDescription;
                        tmPersonnelList.Command3Label = qb3Setting.CurrentDescription;
                        tmPersonnelList.Command4Label = qb4Setting.CurrentDescription;
                    }
                    if ((tmOthersList != null)) {
                        tmOthersList.Command1Label = qb1Setting.CurrentDescription;
                        tmOthersList.Command2Label = qb2Setting.CurrentDescription;
                        tmOthersList.Command3Label = qb3Setting.CurrentDescription;
                        tmOthersList.Command4Label = qb4Setting.CurrentDescription;
                    }
                    if ((tmPelvotraAlerted != null)) {
                        tmPelvotraAlerted.Command1Label = qb1Setting.CurrentDescription;
                        tmPelvotraAlerted.Command2Label = qb2Setting.CurrentDescription;
                        tmPelvotraAlerted.Command3Label = qb3Setting.CurrentDescription;
                        tmPelvotraAlerted.Command4Label = qb4Setting.CurrentDescription;
                    }
                }
                System.Collections.Generic.List<int> nQBIds = StaticFields.QuickCommandButtonsSettings.Select(x => x.ID).ToList();
                Pelvotra.M1.Core.RL_Device_GlobalSetting[] tmpRLDeviceGlobalSettings = objSystemServiceClient.GetRLDeviceGlobalSettings(0, System.DateTime.Now);
                arrRLDeviceGlobalSettings = tmpRLDeviceGlobalSettings.Where(dvgset => nQBIds.Contains(dvgset.SettingsID.Value)).ToList();
                Pelvotra.M1.Core.Device_Group[] deviceGroups = objDeviceGroupServiceClient.GetAllDeviceGroups(StaticFields.LoggedUser.User_ID);
                StaticFields.CacheKnownDevGroups = deviceGroups.ToList();
                Pelvotra.M1.Core.Device[] devicesReturned = null;
                switch (nViewDevFilter) {
                    case 0:
                        devicesReturned = objDeviceServiceClient.GetAllDevices(m_nUserId, System.DateTime.Now);
                        break;
                    case 1:
                        devicesReturned = objDeviceServiceClient.GetAllAssignedDevices(m_nUserId, System.DateTime.Now);
                        break;
                    case 2:
                        devicesReturned = objDeviceServiceClient.GetAllUnassignedDevice(m_nUserId, System.DateTime.Now);
                        break;
                }
                nDeviceCount = devicesReturned.Count();
                StaticFields.CacheKnownDevs = devicesReturned.ToList();
                foreach (Pelvotra.M1.Core.Device_Group aGroup in deviceGroups) {
                    Pelvotra.M1.Core.Device_Group newDevGroup = new Pelvotra.M1.Core.Device_Group();
                    newDevGroup.ID = aGroup.ID;
                    newDevGroup.Name = aGroup.Name;
                    newDevGroup.Description = aGroup.Description;
                    newDevGroup.DateTimeCreated = aGroup.DateTimeCreated;
                    newDevGroup.DateTimeLastModified = aGroup.DateTimeLastModified;
                    newDevGroup.IconFile = aGroup.IconFile;
                    newDevGroup.Account_ID = aGroup.Account_ID;
                    DeviceGroupDisplay newDeviceGrpDispAssigned = new DeviceGroupDisplay();
                    newDeviceGrpDispAssigned.Device_GroupCore = newDevGroup;
                    this.devGroupDisplayAssigned.Add(newDeviceGrpDispAssigned);
                    Pelvotra.M1.Core.Device_Group newDevGroup2 = new Pelvotra.M1.Core.Device_Group();
                    newDevGroup2.ID = aGroup.ID;
                    newDevGroup2.Name = aGroup.Name;
                    newDevGroup2.Description = aGroup.Description;
                    newDevGroup2.DateTimeCreated = aGroup.DateTimeCreated;
                    newDevGroup2.DateTimeLastModified = aGroup.DateTimeLastModified;
                    newDevGroup2.IconFile = aGroup.IconFile;
                    newDevGroup2.Account_ID = aGroup.Account_ID;
                    DeviceGroupDisplay newDeviceGrpDispUnassigned = new DeviceGroupDisplay();
                    newDeviceGrpDispUnassigned.Device_GroupCore = newDevGroup2;
                    this.devGroupUnassigned.Add(newDeviceGrpDispUnassigned);
                }
                Pelvotra.M1.Core.Device_Group newDevGroupDummy = new Pelvotra.M1.Core.Device_Group();
                newDevGroupDummy.IconFile = c_sImageDefaultGroup;
                newDevGroupDummy.Name = "Ungroup";
                newDevGroupDummy.ID = -1;
                DeviceGroupDisplay newDeviceGrpDispDummy = new DeviceGroupDisplay();
                newDeviceGrpDispDummy.Device_GroupCore = newDevGroupDummy;
                Pelvotra.M1.Core.Device_Group newDevGroupDummy2 = new Pelvotra.M1.Core.Device_Group();
                newDevGroupDummy2.IconFile = c_sImageDefaultGroup;
                newDevGroupDummy2.Name = "Ungroup";
                newDevGroupDummy2.ID = -1;
                DeviceGroupDisplay newDeviceGrpDispDummy2 = new DeviceGroupDisplay();
                newDeviceGrpDispDummy2.Device_GroupCore = newDevGroupDummy2;
                this.devGroupDisplayAssigned.Add(newDeviceGrpDispDummy);
                
                devGroupUnassigned.Add(newDeviceGrpDispDummy2);

                int[] arrDevIDs = devicesReturned.Select(d => d.ID).ToArray();
                Pelvotra.M1.Business.Asset[] assetDevAssigned = objAssetServiceClient.GetAssignedAssetFromDeviceList(arrDevIDs, m_nUserId);
                foreach (Pelvotra.M1.Core.Device dvAss in devicesReturned) {
                    DeviceDisplay dispDeviceAssigned = (DeviceDisplay)(new DeviceDisplay { DeviceCore = dvAss });
                    dispDeviceAssigned.QuickButtonsSettings = arrRLDeviceGlobalSettings.Where(dqb => (dqb.DevID == dvAss.ID)).ToList();
                    dispDeviceAssigned.IsAssigned = true;
                    dispDeviceAssigned.ActivityChanged += new System.ComponentModel.PropertyChangedEventHandler(this.h_dvc_ActivityChanged);
                    Pelvotra.M1.Business.Asset assetCurrentlyDev = assetDevAssigned.Where(a => (a.CurrentAssignedDeviceId == dvAss.ID)).FirstOrDefault();
                    dispDeviceAssigned.AssetCoreAssigned = assetCurrentlyDev;
                    if ((assetCurrentlyDev == null)) {
                        dispDeviceAssigned.AssignedString = this.FindResource("Unassigned").ToString();
                    }
                    else {
                        dispDeviceAssigned.AssignedString = (this.FindResource("Assigned").ToString() + ":");
                    }
                    
                    DeviceGroupDisplay dgDisplayTmp = devGroupDisplayAssigned.Where(dgrps => (dgrps.ID == dispDeviceAssigned.Group_ID)).FirstOrDefault();
                    if ((dgDisplayTmp != null)) {
                        if ((dgDisplayTmp.Devices == null)) {
                            dgDisplayTmp.Devices = new ObservableCollectionExt<DeviceDisplay>();
                        }
                        dispDeviceAssigned.Group = dgDisplayTmp;
                        dgDisplayTmp.Devices.Add(dispDeviceAssigned);
                        devAssignedDisplayList.Add(dispDeviceAssigned);
                    }
                    else {
                        if ((newDeviceGrpDispDummy.Devices == null)) {
                            newDeviceGrpDispDummy.Devices = new ObservableCollectionExt<DeviceDisplay>();
                        }
                        dispDeviceAssigned.Group = newDeviceGrpDispDummy;
                        newDeviceGrpDispDummy.Devices.Add(dispDeviceAssigned);
                        devAssignedDisplayList.Add(dispDeviceAssigned);
                    }
                }
                bFillDevice = false;
                bFirstFill = false;
            } catch (System.NullReferenceException nullEx) {
                bFillDevice = false;
                if ((!bFillRetry)) {
                    bFillRetry = true;
                    try {
                        FillUnassignedPelvotra();
                    } finally {
                        bFillRetry = false;
                    }
                }
                objMainLogging.Error(("An null ref error occurred at MainWindow.FillUnassignedPelvotra(). " + nullEx.Message + nullEx.StackTrace));
            } catch (System.Exception ex) {
                bFillDevice = false;
                objMainLogging.Error(("An error occurred at MainWindow.FillUnassignedPelvotra(). " + ex.Message + ex.StackTrace));
                throw;
            }
            if ((bwLiveTracking != null && !bwLiveTracking.IsBusy)) {
                bwLiveTracking.RunWorkerAsync();
            }
        }

        private void IncrementLiveTrackZoom() {
            if ((MainMap_LiveTrack.Zoom >= 17)) {
                MainMap_LiveTrack.Zoom = (MainMap_LiveTrack.Zoom - 1);
            }
            else {
                MainMap_LiveTrack.Zoom = (MainMap_LiveTrack.Zoom + 1);
            }
            MainMap_LiveTrack.ZoomAndCenterMarkers(new System.Nullable<int>(0));
        }
    }
}
