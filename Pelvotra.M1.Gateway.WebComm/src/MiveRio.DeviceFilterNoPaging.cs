/*
 * Collects a device's location reports between two dates, filtered by a report filter and landmark
 * and returned without paging. It gets a list of data contexts for the date range, runs the same
 * filtered query against each one, and joins the results into one list. Any failure is logged and
 * rethrown to the service caller as a fault.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Mail;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Business;
using System.ServiceModel.Activation;
namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService ,IMsgService, IDeviceAnalogFuelSetup
    {
        #region <- ILocationReportService->

        /// <summary>
        /// Results are appended in the order the contexts come back; this method does no sorting or
        /// de-duplication.
        /// </summary>
        public IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging(int DevID, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark)
        {
            try
            {
                // If this list is empty, the loop never runs and an empty list is returned.
                List<LINQ_SQL_CoreDataContext> objLINQ_SQL_CoreDataContextArray = GetLocationReportDataAccess(dtStart, dtEnd);

                List<LocationReport> objLocationReportList = new List<LocationReport>();
                foreach (LINQ_SQL_CoreDataContext objLINQ_SQL_CoreDataContext in objLINQ_SQL_CoreDataContextArray)
                {
                    // Every context gets identical arguments, so each contributes only its own
                    // matching rows.
                    IList<LocationReport> objLocationReportListNot = GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPagingStatic(DevID, dtStart, dtEnd, nReportFilter, sLandmark, objLINQ_SQL_CoreDataContext);
                    objLocationReportList.AddRange(objLocationReportListNot);
                }
                IList<LocationReport> objLocationReportListReturn = objLocationReportList;
                return objLocationReportListReturn;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging: " + ex.Message + " " + ex.StackTrace);
                // The caller gets only the message and the "DataReadError" code; the stack trace
                // stays in the log.
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion

    }
}
