/*
 * Reads a device's analog fuel setup record through the LINQ to SQL data context and exposes it on
 * the service class, turning any read failure into a logged WCF fault.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

using Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Security;

using NLog;

using System.DirectoryServices.AccountManagement;
using System.Data.Linq;
using System.Diagnostics;

using System.ServiceProcess;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        public DeviceAnalogFuelSetup GetDeviceAnalogFuelSetup(int devid)
        {
            try
            {

                InitializeDataAccess();

                // SingleOrDefault yields null when the device has no record and throws when it has
                // more than one; that exception ends up as a DataReadError fault below.
                DeviceAnalogFuelSetup result = _objLnkDataAccess.GetTable<DeviceAnalogFuelSetup>().Where(dv => dv.Device_ID == devid).SingleOrDefault();
             
                return result;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceAnalogFuelSetup: " + ex.Message + " " + ex.StackTrace);
                // Clients get only the message and the DataReadError code, while the stack trace
                // stays in the log.
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        #region New configuration pattern

        /// <summary>
        /// Loaded once from configuration when the type initializes and shared by every instance.
        /// </summary>
        private static TMDBConnectionSettings tmConnString = TMDBConnectionSettings.FromConfig();

        #endregion
    }
}
