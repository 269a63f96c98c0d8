/*
 * Reads personnel and the current driver and device assignments of a vehicle through the business
 * data context that InitializeDataAccess prepares before each query. The assignment lookups work
 * in two steps: they find the current relation row, then fetch the entity it points to. They
 * return null when either step finds nothing. Any exception becomes a WCF FaultException whose
 * reason is the original message and whose code is DataReadError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    /// <summary>
    /// The contract operations of MelraVex that had no body: personnel list and a vehicle's current
    /// driver and device.
    /// </summary>
    public partial class MelraVex : IAssetService, IAssetGroupService, IVehicleService, IPersonnelService, IRL_Asset_Device, IOtherService, IFuelRecordService, ILicenseService
    {
        public IList<Personnel> GetAllPersonnel(string sFilter)
        {
            try
            {
                InitializeDataAccess();
                // sFilter is formatted in as the entire WHERE condition, so callers pass a
                // complete SQL predicate over the joined Personnel and Asset columns. An empty
                // string leaves a bare WHERE, which the database rejects.
                string strQuery = @"SELECT * FROM Personnel 
                                inner join Asset on Personnel.Asset_ID = asset.ID
                                WHERE {0}";
                strQuery = string.Format(strQuery, sFilter);
                IList<Personnel> perlist = _objBusinessDataAccess.ExecuteQuery<Personnel>(strQuery).ToList<Personnel>();
                return perlist;
            }
            catch (Exception ex)
            {
                // Callers receive only the exception message; the stack trace is not carried in
                // the fault.
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// The personnel currently assigned to the vehicle as its driver.
        /// </summary>
        public Personnel GetCurrentDriver(Vehicle v)
        {
            try
            {
                InitializeDataAccess();
                // A relation row qualifies only when it is marked both current and driver. If
                // several qualify, the first one returned is used.
                RL_Vehicle_Personnel rl = (from rlvp in _objBusinessDataAccess.RL_Vehicle_Personnels
                                           where rlvp.Vehicle_ID == v.ID && rlvp.IsCurrent == true && rlvp.IsDriver == true
                                           select rlvp).FirstOrDefault();
                if (rl == null)
                    return null;

                return (from p in _objBusinessDataAccess.Personnels
                        where p.ID == rl.Personnel_ID
                        select p).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// The device currently assigned to the vehicle's asset.
        /// </summary>
        public Device GetCurrentDevice(Vehicle v)
        {
            try
            {
                InitializeDataAccess();
                // Matches on the vehicle's Asset_ID rather than its ID, because RL_Asset_Device
                // rows link devices to assets. Any current row qualifies.
                RL_Asset_Device rl = (from asd in _objBusinessDataAccess.RL_Asset_Devices
                                      where asd.Asset_ID == v.Asset_ID && asd.IsCurrent == true
                                      select asd).FirstOrDefault();
                if (rl == null)
                    return null;

                return (from d in _objBusinessDataAccess.GetTable<Device>()
                        where d.ID == rl.Device_ID
                        select d).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
    }
}
