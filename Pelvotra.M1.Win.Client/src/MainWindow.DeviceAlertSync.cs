/*
 * Keeps the window's alert markers in step with the core device service. ShowAlertedDevices
 * compares the device IDs that now have alerts with the set seen on the previous call. When the
 * set is unchanged it only marks alerted assigned devices. When it has changed it stores the new
 * set, clears HasAlerts on devices and assets that no longer have alerts, and rebuilds devAlerteds
 * and assAlerteds. ClearAssetDeviceAlerts and RemoveLocationAlert clear alerts on the server,
 * using the per-user calls when Utilities.HasCommServerAlertByUser is true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Win.Client.TMSecurityService;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.DataGrid.Export;
using GMap.NET.WindowsPresentation;
using NLog;
using Pelvotra.M1.Configuration;
using System.ServiceModel;
using System.Data.OleDb;
using System.Xml.Linq;
using Microsoft.Expression.Drawing;
using System.Windows.Media.Effects;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Alerted devices
        /// <summary>
        /// Uses 30-minute open, send and receive timeouts; errors are logged and rethrown.
        /// </summary>
        private void ShowAlertedDevices()
        {
            try
            {
                #region service

                var binding = new BasicHttpBinding();
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 30, 0);
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
                var serviceCoreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                DeviceServiceClient deviceService = new DeviceServiceClient(binding, serviceCoreAddress);

                #endregion

                var idsAlerts = deviceService.DeviceIDsWithAlerts(StaticFields.LoggedUser.User_ID);

                // A change is detected when the counts differ or the ID sets differ, and the count
                // check also catches differences only in duplicates. For example [1,2] then [2,1]
                // counts as unchanged, while [1,2] then [1,2,2] counts as changed.
                this.bAlertDeviceNewRefresh = (this.nOldArrayIdsWithAlerts.ToArray().Length != idsAlerts.Length)
                    || !new HashSet<int>(this.nOldArrayIdsWithAlerts).SetEquals(idsAlerts);

                // With an unchanged set, only assigned devices are re-marked and added to
                // devAlerteds if missing, and the method returns before asset alerts are fetched.
                if (!this.bAlertDeviceNewRefresh)
                {
                    var devAAlerteds = this.devAssignedDisplayList.Where(devA => idsAlerts.Contains(devA.DeviceCore.ID));
                    foreach (var dev in devAAlerteds)
                    {
                        dev.HasAlerts = true;
                        var devAEquals = this.devAlerteds.Where(xdev => xdev.DeviceCore.ID == dev.ID).FirstOrDefault();
                        if (devAEquals == null)
                        {
                            this.devAlerteds.Add(dev);
                        }
                    }

                    deviceService.Close();
                    return;
                }
                else
                {
                    // The new IDs become the baseline for the next call's comparison.
                    this.nOldArrayIdsWithAlerts.Clear();
                    foreach (var idA in idsAlerts)
                        this.nOldArrayIdsWithAlerts.Add(idA);
                }

                var idsAssetsWithAlerts = deviceService.AssetIDsWithAlerts(StaticFields.LoggedUser.User_ID);
                deviceService.Close();

                // Both lists are built with ToList before the loops, because the loops remove
                // items from the same collections these queries filter.
                var devAlertedClear = this.devAlerteds.Where(devX => !idsAlerts.Contains(devX.DeviceCore.ID)).ToList();
                var assAlertedClear = this.assAlerteds.Where(assX => !idsAssetsWithAlerts.Contains(assX.AssetCore.ID)).ToList();

                for (int i = 0; i < devAlertedClear.Count(); i++)
                {
                    devAlertedClear[i].HasAlerts = false;
                    this.devAlerteds.Remove(devAlertedClear[i]);
                }
                for (int i = 0; i < assAlertedClear.Count(); i++)
                {
                    assAlertedClear[i].HasAlerts = false;
                    this.assAlerteds.Remove(assAlertedClear[i]);
                }

                var devAssignedDisplayListAllAlertsUn = devAssignedDisplayList.Where(devA => idsAlerts.Contains(devA.DeviceCore.ID));

                var devAssignedDisplayConvToEnum = Utilities.CreateEmptyEnumerable(devAssignedDisplayListAllAlertsUn);
                // Assets are marked only when bussDisplayList exists; assets that no longer have
                // alerts are cleared above either way.
                if (bussDisplayList != null)
                {
                    var bussDisplaysAlertedUn = bussDisplayList.Where(assA => idsAssetsWithAlerts.Contains(assA.AssetCore.ID));

                    foreach (var assA in bussDisplaysAlertedUn)
                    {
                        assA.HasAlerts = true;
                        if (!this.assAlerteds.Contains(assA))
                        {
                            this.assAlerteds.Add(assA);
                        }
                    }
                }

                devAssignedDisplayConvToEnum = devAssignedDisplayListAllAlertsUn;

                var devUnassignedDisplayListWithAlert = devUnassignedDisplayList.Where(devU => idsAlerts.Contains(devU.DeviceCore.ID));

                // devAlerteds is rebuilt from assigned devices only. The deferred Where query is
                // enumerated here, after the clear, so the rebuilt list reflects the current alert
                // IDs.
                this.devAlerteds.Clear();
                foreach (var devAss in devAssignedDisplayConvToEnum)
                {
                    devAss.HasAlerts = true;
                    if (!this.devAlerteds.Contains(devAss))
                    {
                        this.devAlerteds.Add(devAss);
                    }
                }
            }
            catch (Exception ex)
            {
                this.objMainLogging.Error("An error occurred at MainWindow.ShowAlertedDevices. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Asset alerts are cleared by asset ID. Device alerts use the per-user call when
        /// Utilities.HasCommServerAlertByUser is true, and the general call otherwise. Failures are
        /// logged and not rethrown.
        /// </summary>
        private void ClearAssetDeviceAlerts(int ID, bool bIsAsset)
        {
            try
            {
                #region service
                var serviceCoreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                var serviceBusinessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
                BasicHttpBinding bindingBusiness = new BasicHttpBinding();
                bindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                bindingBusiness.UseDefaultWebProxy = true;
                bindingBusiness.TextEncoding = Encoding.UTF8;
                bindingBusiness.MaxBufferSize = Int32.MaxValue;
                bindingBusiness.MaxReceivedMessageSize = 2147483647;
                DeviceServiceClient deviceService = new DeviceServiceClient(binding, serviceCoreAddress);
                LocationReportServiceClient locationService = new LocationReportServiceClient(binding, serviceCoreAddress);
                AssetServiceClient assetService = new AssetServiceClient(bindingBusiness, serviceBusinessAddress);

                #endregion
                if (bIsAsset)
                    deviceService.ClearAssetAlerts(ID);
                else if (Utilities.HasCommServerAlertByUser())
                    deviceService.ClearDeviceAlertsByUser(ID, StaticFields.UserID);
                else
                    deviceService.ClearDeviceAlerts(ID);
                deviceService.Close();
                locationService.Close();
                assetService.Close();
            }
            catch (Exception ex)
            {
                this.objMainLogging.Error("An error occurred at MainWindow.ClearAssetDeviceAlerts. " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the alert flag from one report, per user under the same HasCommServerAlertByUser
        /// rule. Failures are logged and rethrown, unlike in ClearAssetDeviceAlerts.
        /// </summary>
        private void RemoveLocationAlert(LocationReport lr)
        {
            try
            {
                #region service
                var serviceCoreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                var serviceBusinessAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
                BasicHttpBinding bindingBusiness = new BasicHttpBinding();
                bindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                bindingBusiness.UseDefaultWebProxy = true;
                bindingBusiness.TextEncoding = Encoding.UTF8;
                bindingBusiness.MaxBufferSize = Int32.MaxValue;
                bindingBusiness.MaxReceivedMessageSize = 2147483647;
                DeviceServiceClient deviceService = new DeviceServiceClient(binding, serviceCoreAddress);
                LocationReportServiceClient locationService = new LocationReportServiceClient(binding, serviceCoreAddress);
                AssetServiceClient assetService = new AssetServiceClient(bindingBusiness, serviceBusinessAddress);
                #endregion

                if (Utilities.HasCommServerAlertByUser())
                    locationService.RemoveAlertFlagByUser(lr, StaticFields.UserID);
                else
                    locationService.RemoveAlertFlag(lr);
                deviceService.Close();
                locationService.Close();
                assetService.Close();
            }
            catch (Exception ex)
            {
                this.objMainLogging.Error("An error occurred at MainWindow.RemoveLocationAlert. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Forwards to the overload that takes an extra leading argument and passes null for it;
        /// the other arguments are passed through unchanged.
        /// </summary>
        private void ExportAssetDeviceReports(string sFileName, DateTime dtXStart, DateTime dtXEnd, int nDeviceID, bool bIsAsset, int eFilterReportType, string sXLandmark, bool bIsAlertsOnly) {
            this.ExportAssetDeviceReports(null, sFileName, dtXStart, dtXEnd, nDeviceID, bIsAsset, eFilterReportType, sXLandmark, bIsAlertsOnly);
        }

        #endregion

    }
}
