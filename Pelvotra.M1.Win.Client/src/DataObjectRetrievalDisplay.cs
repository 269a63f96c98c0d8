/*
 * Builds the grouped asset list that the client displays. Devices assigned to the user are fetched
 * from one service, and the assets linked to those devices from another. Each asset is wrapped
 * with its vehicle, personnel or other-asset record and its device. The wrappers are then sorted
 * into the asset groups returned by the service, and assets with no group go into one extra group
 * per type. The properties set the service addresses, user and display labels, and must be
 * assigned before GetAllAssetsAndDisplay is called, which reads them for each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using MiveRio = Pelvotra.M1.Win.Client.MiveRio;
using MelraVex = Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Business;
using System.Text;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Keeps state between calls: the flat result list and the cached ungrouped group displays live
    /// on the instance, so one instance should not run GetAllAssetsAndDisplay on two threads at
    /// once.
    /// </summary>
    public class DataObjectRetrievalDisplay
    {
        /// <summary>
        /// Endpoint addresses for the two services; they are read only when GetAllAssetsAndDisplay
        /// builds its clients, so a change takes effect on the next call.
        /// </summary>
        private string m_sBusinessServiceHost = "http://localhost/melravex.svc";
        private string m_sCoreServiceHost = "http://localhost/miverio.svc";
        /// <summary>
        /// Sent with every device and asset request to pick whose assignments are returned.
        /// </summary>
        private int m_nUserId = 1;

        /// <summary>
        /// Flat list of every wrapper built by the last call, across all groups; it is cleared at
        /// the start of each call, so it holds only the latest results.
        /// </summary>
        private List<BusinessDisplayObject> bussAssetObject = new List<BusinessDisplayObject>();

        /// <summary>
        /// Used as the Name of the synthetic group made for assets whose Group is null.
        /// </summary>
        private string sUngroupstring = "Ungroup";

        /// <summary>
        /// Labels copied into GroupDescriptionCount by asset type; they stay empty unless a caller
        /// sets them.
        /// </summary>
        private string sVehiclePlural = string.Empty;
        private string sPersonnelPlural = string.Empty;
        private string sOtherAssetPlural = string.Empty;

        /// <summary>
        /// Ungrouped displays, one per asset type, created the first time that type has ungrouped
        /// assets and reused on later calls.
        /// </summary>
        private AssetGroupDisplay object_asgd_vehiclenogroup;
        private AssetGroupDisplay object_asgd_personnelnogroup;
        private AssetGroupDisplay object_asgd_othersnogroup;
        
        /// <summary>
        /// Reset at the start of each call so each cached ungrouped display is added to the result
        /// at most once per call.
        /// </summary>
        private bool bAddedNoGroupVehicle, bAddedNoGroupPersonnel, bAddedNoGroupOthers;

        /// <summary>
        /// Returns the live list, not a copy, so the next call to GetAllAssetsAndDisplay clears and
        /// refills what the caller holds.
        /// </summary>
        public List<BusinessDisplayObject> BussinessObjects
        {
            get { return this.bussAssetObject; }
        }

        public String BusinessServiceHostAddress
        {
            get { return m_sBusinessServiceHost; }
            set { m_sBusinessServiceHost = value; }
        }

        public String CoreServiceHostAddress
        {
            get { return m_sCoreServiceHost; }
            set { m_sCoreServiceHost = value; }
        }

        public string VehiclePlural
        {
            get { return sVehiclePlural; }
            set { sVehiclePlural = value; }
        }
        public string PersonnelPlural
        {
            get { return sPersonnelPlural; }
            set { sPersonnelPlural = value; }
        }
        public string OtherAssetPlural
        {
            get { return sOtherAssetPlural; }
            set { sOtherAssetPlural = value; }
        }

        public string UngroupString
        {
            get { return sUngroupstring; }
            set { sUngroupstring = value; }
        }

        public int UserId
        {
            get { return m_nUserId; }
            set { m_nUserId = value; }
        }

        /// <summary>
        /// Returns group displays in service order, then ungrouped vehicles, personnel and other
        /// assets, or null when there is nothing to show. Service failures propagate to the caller,
        /// but the clients are still closed.
        /// </summary>
        public AssetGroupDisplay[] GetAllAssetsAndDisplay()
        {
            // Collects AssetGroupDisplay objects as they are built and is converted to a typed
            // array at the end.
            ArrayList items = new ArrayList();
            this.bussAssetObject.Clear();
            // The flags live on the instance, so without this reset a second call would skip the
            // ungrouped groups.
            bAddedNoGroupVehicle = bAddedNoGroupPersonnel = bAddedNoGroupOthers = false;

            // Device clients use the core address and asset clients use the business address; all
            // four share one binding.
            EndpointAddress coreServicedeviceServiceHost = new EndpointAddress(m_sCoreServiceHost);
            EndpointAddress businessServiceassetServiceHost = new EndpointAddress(m_sBusinessServiceHost);

            // MTOM encoding and UTF-8 text must match the services' binding, or the messages
            // cannot be read.
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
            basicHttpBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
            basicHttpBinding.UseDefaultWebProxy = true;
            basicHttpBinding.TextEncoding = Encoding.UTF8;
            // A call may run up to thirty minutes before timing out.
            basicHttpBinding.SendTimeout = new TimeSpan(0, 30, 0);
            basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            // Buffer, message and array limits are raised to Int32.MaxValue so large device or
            // asset lists are not rejected for size.
            basicHttpBinding.MaxBufferSize = Int32.MaxValue;
            basicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;

            MiveRio.DeviceServiceClient tmCSDeviceServiceClient = new MiveRio.DeviceServiceClient(basicHttpBinding, coreServicedeviceServiceHost);
            MiveRio.DeviceGroupServiceClient tmCSDeviceGroupServiceClient = new MiveRio.DeviceGroupServiceClient(basicHttpBinding, coreServicedeviceServiceHost);

            MelraVex.AssetServiceClient tmBSAssetServiceClient = new MelraVex.AssetServiceClient(basicHttpBinding, businessServiceassetServiceHost);
            MelraVex.AssetGroupServiceClient tmBSAssetGroupServiceClient = new MelraVex.AssetGroupServiceClient(basicHttpBinding, businessServiceassetServiceHost);

            // The finally block closes all four clients on both the normal and the exception path.
            try
            {

            Core.Device[] availableDevice;
            // Asks for the devices assigned to the user as of the current local time.
            availableDevice = tmCSDeviceServiceClient.GetAllAssignedDevices(m_nUserId, DateTime.Now);
            var DevicesSearchArray = StaticFields.CacheKnownDevs;

            List<Asset> ListAsset = new List<Asset>();

            // With devices present, one batch call fetches their assets using the array of device
            // IDs.
            if (availableDevice != null && availableDevice.Count() > 0)
            {
                Asset[] astftmpProcessList;
                // Projects the devices to their IDs, so three devices with IDs 4, 9 and 12 become
                // the array [4, 9, 12].
                Int32[] arrayOfDevicesNoInArray = (from d in availableDevice
                                                   select d.ID).ToArray();

                //-------------------------Get Asset from the ID of the Device----------------------------
                astftmpProcessList = tmBSAssetServiceClient.GetAssignedAssetFromDeviceList(arrayOfDevicesNoInArray, m_nUserId);
                ListAsset = new List<Asset>(astftmpProcessList);
            }
            else
            {
                Asset[] astftmpProcessListNew;
                astftmpProcessListNew = new Asset[availableDevice == null ? 0 : availableDevice.Count()];
                for (int ik = 0; ik < astftmpProcessListNew.Count(); ik++)
                {
                    int processDevID = availableDevice[ik].ID;
                    Asset astTempData = tmBSAssetServiceClient.GetAssignedAssetFromDevice(processDevID, m_nUserId);

                    if (astTempData != null)
                    {
                        astTempData.CurrentAssignedDeviceId = processDevID;
                        astftmpProcessListNew[ik] = astTempData;
                        ListAsset.Add(astTempData);
                    }
                }

                foreach (Asset astLAsset in ListAsset)
                {
                    foreach (Asset astFromArray in astftmpProcessListNew) 
                    {
                        if (astFromArray != null)
                        {
                            if (astLAsset.ID == astFromArray.ID)
                            {
                                astLAsset.CurrentAssignedDeviceId = astFromArray.CurrentAssignedDeviceId;
                            }
                        }
                    }

                }
            }

            // The group list is taken as returned; both arguments are fixed literals.
            AssetGroup[] assGroup = tmBSAssetGroupServiceClient.GetAllAssetGroup(string.Empty, 1);

            if (assGroup.Count() > 0)
            {
                foreach (AssetGroup assgrp in assGroup)
                {
                    // One display per group; a group whose type matches no case below is not
                    // added.
                    AssetGroupDisplay allByGroup = new AssetGroupDisplay();

                    allByGroup.AssetGroupCore = assgrp;

                    // The group's Type decides which plural label, asset type and detail
                    // collection are used for its members.
                    switch (assgrp.Type)
                    {
                        case (int)BusinessObjectType.Vehicle:
                            allByGroup.GroupDescriptionCount = sVehiclePlural;

                            // An asset is listed only when its Group matches this group's ID and
                            // its Type matches the group's type; an asset of another type is not
                            // shown here even if its Group matches.
                            var query = from ast in ListAsset where ast.Group == assgrp.ID && ast.Type == (int)BusinessObjectType.Vehicle select ast;

                            ArrayList vehiclelist = new ArrayList();

                            // A group with no matching assets is still added, with an empty
                            // BusinessObjectsDisplays array.
                            if (query.Count() > 0)
                            {
                                foreach (Asset asst in query)
                                {
                                    BusinessDisplayObject bds = new BusinessDisplayObject();

                                    bds.AssetCore = asst;

                                    // With several vehicles on one asset the last one is kept, and
                                    // the device is attached only inside this loop, so an asset
                                    // with no vehicles gets no DeviceCore.
                                    foreach (Vehicle vehi in asst.Vehicles)
                                    {
                                        bds.VehicleCore = vehi;

                                        // Matches the asset's CurrentAssignedDeviceId against the
                                        // fetched devices; when nothing matches, DeviceCore stays
                                        // unset.
                                        Core.Device dev = availableDevice.Where(dv => dv.ID == asst.CurrentAssignedDeviceId).FirstOrDefault();
                                        if (dev != null)
                                        {
                                            bds.DeviceCore = dev;
                                        }
                                    }

                                    vehiclelist.Add(bds);
                                    this.bussAssetObject.Add(bds);
                                }
                            }

                            // ArrayList.ToArray with a type argument gives a typed array that the
                            // cast accepts.
                            allByGroup.BusinessObjectsDisplays =
                                    (BusinessDisplayObject[])vehiclelist.ToArray(typeof(BusinessDisplayObject));

                            // Each wrapper is stored twice: in this group's array and in the flat
                            // list.
                            items.Add(allByGroup);
                            break;

                        case (int)BusinessObjectType.Personnel:
                            allByGroup.GroupDescriptionCount = sPersonnelPlural;

                            var queryPers = from ast in ListAsset where ast.Group == assgrp.ID && ast.Type == (int)BusinessObjectType.Personnel select ast;

                            ArrayList personelldispList = new ArrayList();

                            if (queryPers.Count() > 0)
                            {
                                foreach (var asst in queryPers)
                                {
                                    BusinessDisplayObject bds = new BusinessDisplayObject();

                                    bds.AssetCore = asst;

                                    foreach (Personnel person in asst.Personnels)
                                    {
                                        bds.PersonnelCore = person;

                                        // Same device lookup as the vehicle case; DeviceCore is
                                        // set only when the asset has at least one personnel
                                        // record.
                                        Core.Device dev = availableDevice.Where(dv => dv.ID == asst.CurrentAssignedDeviceId).FirstOrDefault();
                                        if (dev != null)
                                        {
                                            bds.DeviceCore = dev;
                                        }
                                    }

                                    personelldispList.Add(bds);
                                    this.bussAssetObject.Add(bds);
                                }
                            }

                            allByGroup.BusinessObjectsDisplays =
                                    (BusinessDisplayObject[])personelldispList.ToArray(typeof(BusinessDisplayObject));

                            items.Add(allByGroup);
                            break;

                        case (int)BusinessObjectType.OtherAsset:
                            allByGroup.GroupDescriptionCount = sOtherAssetPlural;

                            var queryOthers = from ast in ListAsset where ast.Group == assgrp.ID && ast.Type == (int)BusinessObjectType.OtherAsset select ast;

                            ArrayList listOther = new ArrayList();

                            if (queryOthers.Count() > 0)
                            {
                                foreach (Asset asst in queryOthers)
                                {
                                    BusinessDisplayObject bds = new BusinessDisplayObject();

                                    bds.AssetCore = asst;

                                    foreach (OtherAsset otherAsset in asst.OtherAssets)
                                    {
                                        bds.OtherAssetCore = otherAsset;

                                        // Same rule for other assets: no OtherAssets entries means
                                        // no DeviceCore.
                                        Core.Device dev = availableDevice.Where(dv => dv.ID == asst.CurrentAssignedDeviceId).FirstOrDefault();
                                        if (dev != null)
                                        {
                                            bds.DeviceCore = dev;
                                        }
                                    }

                                    listOther.Add(bds);
                                    this.bussAssetObject.Add(bds);
                                }
                            }

                            allByGroup.BusinessObjectsDisplays =
                                    (BusinessDisplayObject[])listOther.ToArray(typeof(BusinessDisplayObject));
                            items.Add(allByGroup);
                            break;
                    }
                }
            }

            //Start: No Groups
            var queryNoGroup = from ast in ListAsset where ast.Group == null && ast.Type == (int)BusinessObjectType.Vehicle select ast;
            // Assets whose Group is null are collected into one synthetic group per type, and only
            // when at least one such asset exists.
            if (queryNoGroup.Count() > 0)
            {
                AssetGroup assgrp = new AssetGroup();
                assgrp.Name = sUngroupstring;
                assgrp.Type = (int)BusinessObjectType.Vehicle;

                // The cached display keeps the name, type and plural label from its first
                // creation; a fresh AssetGroup built on a later call is discarded.
                if (object_asgd_vehiclenogroup == null)
                {
                    object_asgd_vehiclenogroup = new AssetGroupDisplay();
                    object_asgd_vehiclenogroup.GroupDescriptionCount = sVehiclePlural;
                    object_asgd_vehiclenogroup.AssetGroupCore = assgrp;
                }

                ArrayList vehiclelist = new ArrayList();

                foreach (Asset astt in queryNoGroup)
                {
                    BusinessDisplayObject bds = new BusinessDisplayObject();

                    bds.AssetCore = astt;

                    // Unlike the grouped path, the device is attached before and apart from the
                    // vehicle loop, so an ungrouped asset with no vehicles still gets its device.
                    Core.Device dev = availableDevice.Where(dv => dv.ID == astt.CurrentAssignedDeviceId).FirstOrDefault();
                    if (dev != null)
                    {
                        bds.DeviceCore = dev;
                    }

                    // With several vehicles the last one is kept.
                    foreach (Vehicle vehi in astt.Vehicles)
                    {
                        bds.VehicleCore = vehi;
                    }
                    vehiclelist.Add(bds);
                    this.bussAssetObject.Add(bds);
                }

                // The member array is replaced on every call, so the cached display always shows
                // this call's assets.
                object_asgd_vehiclenogroup.BusinessObjectsDisplays = (BusinessDisplayObject[])vehiclelist.ToArray(typeof(BusinessDisplayObject));
                // The display is added once and marked, so the result holds it only once.
                if (!bAddedNoGroupVehicle)
                {
                    items.Add(object_asgd_vehiclenogroup);
                    bAddedNoGroupVehicle = true;
                }
                //End: No Groups
            }

            //Start: No Groups
            var queryNoGroupPers = from ast in ListAsset where ast.Group == null && ast.Type == (int)BusinessObjectType.Personnel select ast;
            // Same steps as the ungrouped vehicles, for personnel assets.
            if (queryNoGroupPers.Count() > 0)
            {
                AssetGroup assgrp = new AssetGroup();
                assgrp.Name = sUngroupstring;
                assgrp.Type = (int)BusinessObjectType.Personnel;

                if (object_asgd_personnelnogroup == null)
                {
                    object_asgd_personnelnogroup = new AssetGroupDisplay();
                    object_asgd_personnelnogroup.GroupDescriptionCount = sPersonnelPlural;
                    object_asgd_personnelnogroup.AssetGroupCore = assgrp;
                }

                ArrayList personellist = new ArrayList();

                foreach (var astt in queryNoGroupPers)
                {
                    BusinessDisplayObject bds = new BusinessDisplayObject();

                    bds.AssetCore = astt;

                    Core.Device dev = availableDevice.Where(dv => dv.ID == astt.CurrentAssignedDeviceId).FirstOrDefault();
                    if (dev != null)
                    {
                        bds.DeviceCore = dev;
                    }

                    foreach (Personnel person in astt.Personnels)
                    {
                        bds.PersonnelCore = person;
                    }
                    personellist.Add(bds);
                    this.bussAssetObject.Add(bds);
                }

                object_asgd_personnelnogroup.BusinessObjectsDisplays = (BusinessDisplayObject[])personellist.ToArray(typeof(BusinessDisplayObject));
                if (!bAddedNoGroupPersonnel)
                {
                    items.Add(object_asgd_personnelnogroup);
                    bAddedNoGroupPersonnel = true;
                }
                //End: No Groups
            }

            //Start: No Groups
            var queryNoGroupOthers = from ast in ListAsset where ast.Group == null && ast.Type == (int)BusinessObjectType.OtherAsset select ast;
            // Same steps again for other assets; each asset's last OtherAssets entry is kept.
            if (queryNoGroupOthers.Count() > 0)
            {
                AssetGroup assgrp = new AssetGroup();
                assgrp.Name = sUngroupstring;
                assgrp.Type = (int)BusinessObjectType.OtherAsset;

                if (object_asgd_othersnogroup == null)
                {
                    object_asgd_othersnogroup = new AssetGroupDisplay();
                    object_asgd_othersnogroup.GroupDescriptionCount = sOtherAssetPlural;
                    object_asgd_othersnogroup.AssetGroupCore = assgrp;
                }

                ArrayList vehiclelist = new ArrayList();

                foreach (Asset astt in queryNoGroupOthers)
                {
                    BusinessDisplayObject bds = new BusinessDisplayObject();

                    bds.AssetCore = astt;

                    Core.Device dev = availableDevice.Where(dv => dv.ID == astt.CurrentAssignedDeviceId).FirstOrDefault();
                    if (dev != null)
                    {
                        bds.DeviceCore = dev;
                    }

                    foreach (OtherAsset otherAsset in astt.OtherAssets)
                    {
                        bds.OtherAssetCore = otherAsset;
                    }
                    vehiclelist.Add(bds);
                    this.bussAssetObject.Add(bds);
                }

                object_asgd_othersnogroup.BusinessObjectsDisplays = (BusinessDisplayObject[])vehiclelist.ToArray(typeof(BusinessDisplayObject));
                if (!bAddedNoGroupOthers)
                {
                    items.Add(object_asgd_othersnogroup);
                    bAddedNoGroupOthers = true;
                }
                //End: No Groups
            }

            // When groups were built, the result is copied into a typed array in the order added.
            if (items.Count > 0)
                return (AssetGroupDisplay[])items.ToArray(typeof(AssetGroupDisplay));

            // Callers must handle null, which means neither a group nor an ungrouped asset yielded
            // a display.
            return null;
            }
            finally
            {
                // Passes all four clients to Utilities.CloseClients, including the device group
                // client, which this method never calls.
                Utilities.CloseClients(tmCSDeviceServiceClient, tmCSDeviceGroupServiceClient, tmBSAssetServiceClient, tmBSAssetGroupServiceClient);
            }
        }
    }
}
