/*
 * Returns one page of system log entries whose event time falls in an inclusive date range, newest
 * first, read through the communication data context once InitializeDataAccess has run; any
 * failure is logged and passed to the service caller as a FaultException with code DataReadError.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.ServiceModel;
using System.Linq;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Security;
using Pelvotra.M1.Core;
using System.Security.Principal;
using System.Security.Permissions;
using Pelvotra.M1.Configuration;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, 
                                 IDeviceGroupService,
                                 ILocationReportService, 
                                 IRL_Modem_Device_Service, 
                                 ISystemService,
                                 IZoneService,
                                 ICustomLandmark,
                                 IServerComponentService,
                                 IAPNService,
                                 IMsgService, IDeviceAnalogFuelSetup
    {
        public IList<SysLog> GetSysLogs(int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                InitializeDataAccess();

                // Sorting before Skip/Take keeps paging tied to time: with nStartRow 20 and
                // nNumberOfRecords 10 the caller gets the 21st to 30th newest entries in the
                // range.
                IQueryable<SysLog> query = (from lg in _objLnkCommDataAccess.GetTable<SysLog>() where lg.EventDateTime >= dtStart && lg.EventDateTime <= dtEnd orderby lg.EventDateTime descending select lg).Skip(nStartRow).Take(nNumberOfRecords);
                // ToList runs the query, so a range with no entries yields an empty list.
                return query.OrderByDescending(o => o.EventDateTime).ToList<SysLog>();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetSysLogs: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
	        }
        }
    }

}
