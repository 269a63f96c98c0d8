/*
 * Exposes vehicles, assets, asset groups, personnel, other assets, asset-to-device assignments,
 * fuel records and license data from one SQL Server database as WCF operations. Each operation
 * that touches the database first calls InitializeDataAccess, which builds a LINQ to SQL data
 * context from configuration on first use. The operation then reads or changes entities through
 * that context, usually submitting within the same call. Asset reads attach the type-specific
 * vehicle, personnel or other-asset child by switching on Asset.Type, and device-based reads set
 * CurrentAssignedDeviceId from the current RL_Asset_Device row. License operations reuse only the
 * context's connection string and run plain ADO.NET commands, and most failures reach the client
 * as a FaultException with the code DataReadError and the original message as its reason.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.Data;
using System.Data.Linq;

using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using System.Data.SqlClient;
using NLog.Config;
using NLog;
using System.Security;



namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerCall)]
    public partial class MelraVex : IAssetService, IAssetGroupService, IVehicleService, IPersonnelService, IRL_Asset_Device, IOtherService, IFuelRecordService, ILicenseService
    {

        private string sConnectionString = string.Empty;
        /// <summary>
        /// Created lazily by InitializeDataAccess. Because the service is marked PerCall, WCF
        /// creates a new instance for each call, so each operation gets its own data context, which
        /// tracks the entities read and changed during that one operation.
        /// </summary>
        private LINQ_SQL_BusinessDataContext _objBusinessDataAccess;
        /// <summary>
        /// Static, so one logger is shared by every instance of the service; GetAllAssetGroupPage
        /// and GetAllAssetGroupPageSinceLastModified write errors through it in their catch blocks.
        /// </summary>
        private static Logger _objMainLogging;
        /// <summary>
        /// Setting this property on any instance replaces the logger for all instances, because the
        /// backing field is static.
        /// </summary>
        public Logger ObjMainLogging { set { _objMainLogging = value; } }
        
        #region IVehicleService Members

        /// <summary>
        /// Runs a raw SQL join of Vehicle and Asset and maps the rows to Vehicle by column name.
        /// sFilter is spliced in verbatim by string.Format as the whole WHERE clause, so the caller
        /// must pass a complete SQL predicate. For example, "Asset.Flag = 1" produces "... WHERE
        /// Asset.Flag = 1". An empty string leaves WHERE with nothing after it, which the database
        /// rejects and which comes back as a DataReadError fault.
        /// </summary>
        public IList<Vehicle> GetAllVehicles(string sFilter)
        {
            try
            {
                InitializeDataAccess();
                string strQuery = @"SELECT * FROM Vehicle 
                                inner join Asset on Vehicle.Asset_ID = asset.ID
                                WHERE {0}";
                strQuery = string.Format(strQuery, sFilter);
                // ToList runs the query before returning, so the caller receives materialized
                // vehicles, not a deferred query.
                IList<Vehicle> vehlist = _objBusinessDataAccess.ExecuteQuery<Vehicle>(strQuery).ToList<Vehicle>();
                return vehlist;
            }
            catch (Exception ex)
            {
                // Any error, including an SQL syntax error caused by the filter text, is reported
                // to the client as a FaultException carrying ex.Message and the DataReadError
                // code.
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }


        /// <summary>
        /// Loads the tracked Vehicle with the same ID, copies the editable fields from the incoming
        /// detached object onto it, and submits; the context writes only the members that changed.
        /// ID and Asset_ID are not copied, so this method cannot move a vehicle to another asset.
        /// </summary>
        public void UpdateVehicle(Vehicle v)
        {
            try
            {
                InitializeDataAccess();
                var qvehicle = (from vhc in _objBusinessDataAccess.GetTable<Vehicle>()
                                where vhc.ID == v.ID
                                select vhc).FirstOrDefault();

                // If no row has v.ID, qvehicle is null and this assignment throws; the caller then
                // gets a DataReadError fault instead of a silent no-op.
                qvehicle.PlateNo = v.PlateNo;
                qvehicle.Model = v.Model;
                qvehicle.Make = v.Make;
                qvehicle.YearModel = v.YearModel;
                qvehicle.Type = v.Type;
                qvehicle.ChasisSerial = v.ChasisSerial;
                qvehicle.EngineSerial = v.EngineSerial;
                qvehicle.FuelRate = v.FuelRate;
                qvehicle.MaxFuelCapacity = v.MaxFuelCapacity;

                _objBusinessDataAccess.SubmitChanges();

            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Queues the caller's object as a new row and submits it. The same instance is returned,
        /// so any values the context writes back after the insert are visible in the result.
        /// </summary>
        public Vehicle AddVehicle(Vehicle v)
        {
            try
            {
                InitializeDataAccess();
                // InsertOnSubmit only queues the insert; nothing reaches the database until
                // SubmitChanges on the next line.
                _objBusinessDataAccess.Vehicles.InsertOnSubmit(v);
                _objBusinessDataAccess.SubmitChanges();
                return v;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Matches plate numbers without regard to letter case by upper-casing both sides, so "abc
        /// 123" finds a row stored as "ABC 123". If several rows match, FirstOrDefault returns one
        /// of them in no defined order. If none match, the method returns null.
        /// </summary>
        public Vehicle GetVehicleWithPlateNo(string sPlateNo)
        {
            try
            {
                InitializeDataAccess();
                var nvehicle = (from vhc in _objBusinessDataAccess.Vehicles
                                where vhc.PlateNo.ToUpper() == sPlateNo.ToUpper()
                                select vhc).FirstOrDefault();

                if (nvehicle != null)
                {
                    return nvehicle;
                }
                return null;

            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion

        /// <summary>
        /// Builds the data context once per instance; later calls on the same instance return
        /// immediately because the field is already set. Server, database and credentials come from
        /// TMDBConnectionSettings.FromConfig.
        /// </summary>
        private void InitializeDataAccess()
        {
            if (_objBusinessDataAccess == null)
            {
                TMDBConnectionSettings dbConnector = TMDBConnectionSettings.FromConfig();
                SqlConnectionStringBuilder sqlConnection = new SqlConnectionStringBuilder();
                sqlConnection.DataSource = dbConnector.Server;
                sqlConnection.InitialCatalog = dbConnector.DatabaseName;

                // Integrated security is turned on only when configuration asks for it; otherwise
                // the builder keeps its default of SQL authentication.
                if (dbConnector.UseIntegratedSecurity)
                {
                    sqlConnection.IntegratedSecurity = dbConnector.UseIntegratedSecurity;
                }
                // The user name and password are set whatever integrated-security choice was made.
                sqlConnection.UserID = dbConnector.Username;
                // The configured password is stored encrypted and is decrypted here with the
                // phrase, salt, algorithm and vector constants from Configuration.Constants. These
                // values must match the ones used when the password was written to configuration,
                // or the login fails.
                sqlConnection.Password = Pelvotra.M1.Security.Utility.DecryptRij(dbConnector.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);

                // The license methods further down take this context's connection string to open
                // their own SqlConnection.
                _objBusinessDataAccess = new LINQ_SQL_BusinessDataContext(sqlConnection.ConnectionString);
            }
            
        }

        #region IAssetService Members

        /// <summary>
        /// Returns every asset whose Flag is true or null, so only assets with Flag false are left
        /// out. Each returned asset has its type-specific child attached.
        /// </summary>
        public IList<Asset> GetAllAsset(string sFilter, int nUserId)
        {
            try
            {
                InitializeDataAccess();
                // assetList stays a query, not a list: the foreach below runs it once, and the
                // return runs it again. Because the context tracks entities by key, the second run
                // yields the same Asset instances, so the children added in the loop are still
                // attached in the returned list.
                var assetList = _objBusinessDataAccess.GetTable<Asset>().Where(ass => ass.Flag == true || ass.Flag == null );
                
                foreach (var ast in assetList)
                {
                    // A null Type, or a value that is not one of the three handled AssetType
                    // values, goes to default, and the asset is returned without a child.
                    switch (ast.Type)
                    {
                        // Each branch takes the first child row that points at this asset. If no
                        // such row exists, nothing is added, and the asset is still returned.
                        case (int)AssetType.VEHICLE:
                            //load vehicle
                            var vhc = (from v in _objBusinessDataAccess.GetTable<Vehicle>()
                                       where v.Asset_ID == ast.ID
                                       select v).FirstOrDefault();
                            if (vhc != null)
                            {
                                ast.Vehicles.Add(vhc);
                            }
                            break;
                        case (int)AssetType.PERSONNEL:
                            var per = (from ps in _objBusinessDataAccess.GetTable<Personnel>()
                                       where ps.Asset_ID == ast.ID
                                       select ps).FirstOrDefault();
                            if (per != null)
                            {
                                ast.Personnels.Add(per);
                            }
                            break;
                        case (int)AssetType.OTHER:
                            var oth = (from os in _objBusinessDataAccess.GetTable<OtherAsset>()
                                       where os.Asset_ID == ast.ID
                                       select os).FirstOrDefault();
                            if (oth != null)
                            {
                                ast.OtherAssets.Add(oth);
                            }
                            break;
                        default:
                            break;

                    }
                }
                return assetList.ToList();
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// this will update asset without the mobile details
        /// </summary>
        public void UpdateAsset(Asset assUpdate)
        {
            try
            {
                // Copies only Group, Flag, IconFile and Account_ID onto the tracked row; Type and
                // the child records are left unchanged. Setting Flag to false through this method
                // removes the asset from the results of GetAllAsset.
                InitializeDataAccess();
                Asset ass = (from ast in _objBusinessDataAccess.GetTable<Asset>()
                                             where ast.ID == assUpdate.ID
                                             select ast).FirstOrDefault();

                // If no row has assUpdate.ID, ass is null and this line throws.
                ass.Group = assUpdate.Group;
                ass.Flag = assUpdate.Flag;
                ass.IconFile = assUpdate.IconFile;
                ass.Account_ID = assUpdate.Account_ID;
                _objBusinessDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                // Unlike the neighbouring operations, this catch rethrows the exception as it is
                // instead of wrapping it in a DataReadError FaultException. Because
                // IncludeExceptionDetailInFaults is set, its details are still sent in the fault
                // WCF produces.
                throw ex;
            }
        }


        /// <summary>
        /// Follows the device to its current RL_Asset_Device row, then to the Asset, then to the
        /// type-specific child. It returns null when the device has no current assignment, the
        /// asset row is missing, its Type is null, or its Type is not one of the three handled
        /// values. For example, if device 12 has a current row pointing at asset 40 of type
        /// VEHICLE, the method returns asset 40 with CurrentAssignedDeviceId 12 and its vehicle
        /// attached.
        /// </summary>
        public Asset GetAssignedAssetFromDevice(int nDeviceID, int nUserID)
        {
            try
            {
                InitializeDataAccess();
                // FirstOrDefault expects a device to have at most one current row, which
                // AddAssetDeviceAssignment keeps true by clearing earlier rows whenever it
                // assigns.
                RL_Asset_Device ass_rl_dev = (from asd in _objBusinessDataAccess.GetTable<RL_Asset_Device>()
                                              where asd.Device_ID == nDeviceID && asd.IsCurrent == true
                                              select asd).FirstOrDefault();
                if (ass_rl_dev != null)
                {
                    Asset ass = (from asst in _objBusinessDataAccess.GetTable<Asset>()
                                 where asst.ID == ass_rl_dev.Asset_ID
                                 select asst).FirstOrDefault();
                    if (ass != null)
                    {
                        // The cast in the switch below needs a non-null Type, so an untyped asset
                        // is returned as null instead of as a bare asset.
                        if(ass.Type == null)
                        {
                            return null;
                        }
                        switch ((int)ass.Type)
                        {
                            case (int)AssetType.VEHICLE:
                                var vhc = (from v in _objBusinessDataAccess.GetTable<Vehicle>()
                                           where v.Asset_ID == ass.ID
                                           select v).FirstOrDefault();
                                // In each handled branch, CurrentAssignedDeviceId is set even when
                                // the child row is missing, so the result still records which
                                // device was queried.
                                ass.CurrentAssignedDeviceId = nDeviceID;
                                if (vhc != null)
                                {
                                    ass.Vehicles.Add(vhc);
                                }
                                return ass;
                               
                            case (int)AssetType.PERSONNEL:
                                var per = (from ps in _objBusinessDataAccess.GetTable<Personnel>()
                                           where ps.Asset_ID == ass.ID
                                           select ps).FirstOrDefault();
                                ass.CurrentAssignedDeviceId = nDeviceID;
                                if (per != null)
                                {
                                    ass.Personnels.Add(per);
                                }
                                return ass;
                            case (int)AssetType.OTHER:
                                var oth = (from os in _objBusinessDataAccess.GetTable<OtherAsset>()
                                           where os.Asset_ID == ass.ID
                                           select os).FirstOrDefault();
                                ass.CurrentAssignedDeviceId = nDeviceID;
                                if (oth != null)
                                {
                                    ass.OtherAssets.Add(oth);
                                }
                                return ass;
                            default:
                                return null;
                        }
                    }
                }
                return null;
            }
            catch(Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
           
        }

        /// <summary>
        /// Returns the assets currently assigned to any of deviceIds whose DateTimeLastModified is
        /// strictly later than lastModified, each with its assigned device and all child
        /// collections loaded. There is no try/catch here, so errors reach WCF unwrapped instead of
        /// as DataReadError faults.
        /// </summary>
        public IList<Asset> GetAssetsFromDeviceListSinceLastModified(List<int> deviceIds, int nUserID, DateTime lastModified)
        {
            InitializeDataAccess();
            List<Asset> assetList = new List<Asset>();

            // Reads every current assignment for the listed devices in a single query.
            // deviceIds.Contains is translated into an SQL IN list, so an empty deviceIds list
            // matches no rows and the method returns an empty list.
            var rlList = _objBusinessDataAccess.GetTable<RL_Asset_Device>().Cast<RL_Asset_Device>()
                .Where(rl => rl.Device_ID != null && deviceIds.Contains(rl.Device_ID.Value) && rl.IsCurrent == true && rl.Asset_ID != null).ToList();
            // The HasValue filter repeats the query's Asset_ID != null condition, so every row
            // contributes its asset ID. Duplicate IDs do no harm, because Contains only tests
            // membership.
            var assetIds = rlList.Where(rl => rl.Asset_ID.HasValue).Select(rl => rl.Asset_ID.Value).ToList();
            // Assets are fetched in one query by the collected IDs. The strict greater-than leaves
            // out assets stamped exactly at lastModified, and it also leaves out those with no
            // timestamp.
            assetList = _objBusinessDataAccess.GetTable<Asset>().Cast<Asset>().Where(asset => assetIds.Contains(asset.ID) && asset.DateTimeLastModified > lastModified).ToList();

            foreach (var asset in assetList)
            {
                // The device is looked up in the in-memory assignment list. If an asset is current
                // on two of the listed devices, the first matching row in rlList decides the
                // value.
                var deviceId = rlList.Where(rl => rl.Asset_ID == asset.ID && rl.Device_ID.HasValue).Select(rl => rl.Device_ID).FirstOrDefault();
                if (deviceId.HasValue)
                {
                    asset.CurrentAssignedDeviceId = deviceId.Value;
                }
                
                // Load fetches each child collection now, with one query per collection per asset,
                // so the vehicles, personnel and other assets are filled in before the list is
                // returned and serialized.
                asset.Vehicles.Load();
                asset.Personnels.Load();
                asset.OtherAssets.Load();
            }

            return assetList;
        }

        /// <summary>
        /// Works like GetAssetsFromDeviceListSinceLastModified without the modification-time
        /// cutoff. It returns each asset currently assigned to one of deviceIds, with
        /// CurrentAssignedDeviceId set and all three child collections loaded. Errors here are not
        /// wrapped in faults either.
        /// </summary>
        public IList<Asset> GetAssetsFromDeviceList(List<int> deviceIds, int nUserID)
        {
            InitializeDataAccess();
            List<Asset> assetList = new List<Asset>();

            var rlList = _objBusinessDataAccess.GetTable<RL_Asset_Device>().Cast<RL_Asset_Device>()
                .Where(rl => rl.Device_ID != null && deviceIds.Contains(rl.Device_ID.Value) && rl.IsCurrent == true && rl.Asset_ID != null).ToList();
            var assetIds = rlList.Where(rl => rl.Asset_ID.HasValue).Select(rl => rl.Asset_ID.Value).ToList();
            assetList = _objBusinessDataAccess.GetTable<Asset>().Cast<Asset>().Where(asset => assetIds.Contains(asset.ID)).ToList();

            foreach (var asset in assetList)
            {
                var deviceId = rlList.Where(rl => rl.Asset_ID == asset.ID && rl.Device_ID.HasValue).Select(rl => rl.Device_ID).FirstOrDefault();
                if (deviceId.HasValue)
                {
                    asset.CurrentAssignedDeviceId = deviceId.Value;
                }


                asset.Vehicles.Load();
                asset.Personnels.Load();
                asset.OtherAssets.Load();
            }

            return assetList;
        }

        /// <summary>
        /// Applies the rules of GetAssignedAssetFromDevice to each ID in nDeviceID in turn, issuing
        /// up to three queries per device, and collects the assets found. A device with no current
        /// assignment, or whose asset is missing, untyped or of an unhandled type, adds nothing, so
        /// the result can be shorter than the input. For example, for input [3, 8] where only
        /// device 8 has a current vehicle asset, one asset is returned.
        /// </summary>
        public IList<Asset> GetAssignedAssetFromDeviceList(int[] nDeviceID, int nUserID)
        {
            List<Asset> assetList = new List<Asset>();
            try
            {
                InitializeDataAccess();
                foreach (int iID in nDeviceID)
                {
                    RL_Asset_Device ass_rl_dev = (from asd in _objBusinessDataAccess.GetTable<RL_Asset_Device>()
                                                  where asd.Device_ID == iID && asd.IsCurrent == true
                                                  select asd).FirstOrDefault();
                    if (ass_rl_dev != null)
                    {
                        Asset ass = (from asst in _objBusinessDataAccess.GetTable<Asset>()
                                     where asst.ID == ass_rl_dev.Asset_ID
                                     select asst).FirstOrDefault();
                        // Checking Type for null here makes untyped assets skipped, where the
                        // single-device method returns null for them.
                        if (ass != null && ass.Type != null)
                        {
                            switch ((int)ass.Type)
                            {
                                case (int)AssetType.VEHICLE:
                                    var vhc = (from v in _objBusinessDataAccess.GetTable<Vehicle>()
                                               where v.Asset_ID == ass.ID
                                               select v).FirstOrDefault();
                                    ass.CurrentAssignedDeviceId = iID;
                                    if (vhc != null)
                                    {
                                        ass.Vehicles.Add(vhc);
                                    }
                                    assetList.Add(ass);
                                    break;

                                case (int)AssetType.PERSONNEL:
                                    var per = (from ps in _objBusinessDataAccess.GetTable<Personnel>()
                                               where ps.Asset_ID == ass.ID
                                               select ps).FirstOrDefault();
                                    ass.CurrentAssignedDeviceId = iID;
                                    if (per != null)
                                    {
                                        ass.Personnels.Add(per);
                                    }
                                    assetList.Add(ass);
                                    break;
                                case (int)AssetType.OTHER:
                                    var oth = (from os in _objBusinessDataAccess.GetTable<OtherAsset>()
                                               where os.Asset_ID == ass.ID
                                               select os).FirstOrDefault();
                                    ass.CurrentAssignedDeviceId = iID;
                                    if (oth != null)
                                    {
                                        ass.OtherAssets.Add(oth);
                                    }
                                    assetList.Add(ass);
                                    break;
                                default:
                                    break;

                            }
                        }
                    }
                }
                return assetList;

            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

        }

        /// <summary>
        /// Every new asset is stored with Flag true, whatever the caller sent, so it appears in
        /// GetAllAsset straight away. The caller's instance is returned after the submit.
        /// </summary>
        public Asset AddAsset(Asset v)
        {
            try
            {
                InitializeDataAccess();
                v.Flag = true;
                _objBusinessDataAccess.Assets.InsertOnSubmit(v);
                _objBusinessDataAccess.SubmitChanges();
                return v;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion
        #region IAssetGroupService Members

        /// <summary>
        /// Returns assets that no current, flagged assignment row points at, limited to the user's
        /// account when an account is found. The account ID comes from TMSecurityService before the
        /// data context is created. Child rows are then attached per type, the same way GetAllAsset
        /// does it.
        /// </summary>
        public IList<Asset> GetUnassignedAssets(int nUserID)
        {
            try
            {
                //search first the accountID of the user
                TMSecurityService secSrv = new TMSecurityService();
                int? nAccount = secSrv.GetAccountID(nUserID);
                InitializeDataAccess();
                string cmdquery = string.Empty;
                // With no account, the query spans all accounts. With an account, "and Account_ID
                // = " followed by the number is appended; for example, account 7 adds "and
                // Account_ID = 7". nAccount is an int, so only digits are concatenated.
                if(nAccount == null)
                {
                     // An assignment row blocks an asset only when IsCurrent = 1 and its own Flag
                     // is 1 or null. Unlike GetAllAsset, the asset's Flag is not checked, so
                     // assets with Flag false can appear in this result.
                     cmdquery = @"SELECT * FROM ASSET WHERE ID NOT IN 
                                (SELECT Asset_ID from RL_Asset_Device where IsCurrent = 1 and (Flag = 1 or Flag is null))";
                }
                else
                {
                             cmdquery = @"SELECT * FROM ASSET WHERE ID NOT IN 
                                (SELECT Asset_ID from RL_Asset_Device where IsCurrent = 1 and (Flag = 1 or Flag is null)) and Account_ID = "+nAccount.ToString();
                }
                // ExecuteQuery maps result columns to Asset members by name, and ToList
                // materializes the rows before the child lookups run.
                IList<Asset> assList = _objBusinessDataAccess.ExecuteQuery<Asset>(cmdquery).ToList<Asset>();
                foreach (var ass in assList)
                {
                    switch (ass.Type)
                    {
                        case (int)AssetType.VEHICLE:
                            //load vehicle
                            var vhc = (from v in _objBusinessDataAccess.Vehicles
                                       where v.Asset_ID == ass.ID
                                       select v).FirstOrDefault();
                            if (vhc != null)
                            {
                                ass.Vehicles.Add(vhc);
                            }
                            break;
                        case (int)AssetType.PERSONNEL:
                            var per = (from p in _objBusinessDataAccess.Personnels
                                       where p.Asset_ID == ass.ID
                                       select p).FirstOrDefault();
                            if (per != null)
                            {
                                ass.Personnels.Add(per);
                            }
                            break;
                        case (int)AssetType.OTHER:
                            var oth = (from o in _objBusinessDataAccess.OtherAssets
                                       where o.Asset_ID == ass.ID
                                       select o).FirstOrDefault();
                            if (oth != null)
                            {
                                ass.OtherAssets.Add(oth);
                            }
                            break;
                        default:
                            break;

                    }

                }

                return assList;
            }
            catch(Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns one page of groups with Flag true, ordered by name. startRow is the number of
        /// groups skipped and length is the page size, so startRow 20 with length 10 yields the
        /// 21st to 30th groups. A startRow past the end returns an empty list.
        /// </summary>
        public IList<AssetGroup> GetAllAssetGroupPage(int nUserID, int startRow, int length)
        {
            IList<AssetGroup> assetGrpList = new List<AssetGroup>();
            try
            {
                InitializeDataAccess();
                // Where, OrderBy, Skip and Take are translated into a single SQL query, so only
                // the requested page is read from the database.
                assetGrpList = _objBusinessDataAccess.GetTable<AssetGroup>().Where((assetGroup) => assetGroup.Flag == true)
                    .OrderBy(assetGroup => assetGroup.Name).Skip(startRow).Take(length).ToList();
            }
            catch (Exception ex)
            {
                // The error is logged through the shared static logger before it is wrapped;
                // ObjMainLogging must already have been set for this line to run.
                _objMainLogging.Error("Error at MelraVex.GetAllAssetGroupPage: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

            return assetGrpList;
        }

        /// <summary>
        /// Pages groups in the same way as GetAllAssetGroupPage, but filters only on
        /// DateTimeLastModified being strictly after lastModified. Flag is not checked, so groups
        /// marked with Flag false by DeleteAssetGroup are also returned when their timestamp is
        /// after the cutoff.
        /// </summary>
        public IList<AssetGroup> GetAllAssetGroupPageSinceLastModified(int nUserID, int startRow, int length, DateTime lastModified)
        {
            IList<AssetGroup> assetGrpList = new List<AssetGroup>();
            try
            {
                InitializeDataAccess();
                assetGrpList = _objBusinessDataAccess.GetTable<AssetGroup>().Where((assetGroup) => assetGroup.DateTimeLastModified > lastModified)
                    .OrderBy(assetGroup => assetGroup.Name).Skip(startRow).Take(length).ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MelraVex.GetAllAssetGroupPage: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

            return assetGrpList;
        }

        /// <summary>
        /// Returns every group with Flag true, ordered by name and not paged.
        /// </summary>
        public IList<AssetGroup> GetAllAssetGroup(string sFilter, int nUserID)
        {
            try
            {
                InitializeDataAccess();

                var assgrouplist = (from asstgrp in _objBusinessDataAccess.GetTable<AssetGroup>()
                                    where asstgrp.Flag == true
                                    orderby asstgrp.Name
                                    select asstgrp).ToList();
                return assgrouplist;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Copies IconFile, Name, Type and Account_ID onto the tracked group (Flag is left as it
        /// is) and submits with FailOnFirstConflict. Returns false when LINQ to SQL finds that the
        /// row changed in the database after it was read here, and true after a successful submit.
        /// A missing ID throws on the first assignment and becomes a DataReadError fault.
        /// </summary>
        public bool UpdateAssetGroup(AssetGroup v)
        {
            try
            {
                InitializeDataAccess();
                var assGrp = (from vg in _objBusinessDataAccess.GetTable<AssetGroup>()
                              where vg.ID == v.ID
                              select vg).FirstOrDefault();

                assGrp.IconFile = v.IconFile;
                assGrp.Name = v.Name;
                assGrp.Type = v.Type;
                assGrp.Account_ID = v.Account_ID;

                _objBusinessDataAccess.SubmitChanges(ConflictMode.FailOnFirstConflict);
            }
            catch (ChangeConflictException) { return false; }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

            return true;
        }

        public AssetGroup AddAssetGroup(AssetGroup v)
        {
            try
            {
                InitializeDataAccess();
                _objBusinessDataAccess.AssetGroups.InsertOnSubmit(v);
                _objBusinessDataAccess.SubmitChanges();
                return v;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Removes a group in two steps: it detaches the group from its assets, then marks the
        /// group with Flag false instead of deleting the row.
        /// </summary>
        public bool DeleteAssetGroup(AssetGroup v)
        {
            try
            {
                InitializeDataAccess();
                //update assets with this group to nothing
                var resAssGrp = _objBusinessDataAccess.GetTable<Pelvotra.M1.Business.Asset>().Where(dv => dv.Group == v.ID);
                foreach (var assgrp in resAssGrp)
                {
                    assgrp.Group = null;
                }
                // This submit is separate from the one below, so the assets stay ungrouped even if
                // the second submit fails or hits a conflict.
                _objBusinessDataAccess.SubmitChanges();

                //soft delete the assetgroup
                var DelAssetGrp = (from vg in _objBusinessDataAccess.GetTable<AssetGroup>()
                              where vg.ID == v.ID
                              select vg).FirstOrDefault();
                // If no group has v.ID, DelAssetGrp is null and this line throws, after the assets
                // have already been cleared.
                DelAssetGrp.Flag = false;

                // A ChangeConflictException from either submit is caught below and reported as
                // false, not as a fault.
                _objBusinessDataAccess.SubmitChanges(ConflictMode.FailOnFirstConflict);
            }
            catch (ChangeConflictException) { return false; }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

            return true;
        }

        #endregion

        #region IPersonnelService Members

        /// <summary>
        /// Copies the name parts, license number and expiry, birthdate and OtherInfo onto the
        /// tracked row; Asset_ID is not copied. A missing ID throws on the first assignment and
        /// returns a DataReadError fault.
        /// </summary>
        public void UpdatePersonnel(Personnel p)
        {
            try
            {
                InitializeDataAccess();
                var sPersonnel = (from phr in _objBusinessDataAccess.GetTable<Personnel>()
                                  where phr.ID == p.ID
                                  select phr).FirstOrDefault();

                sPersonnel.FirstName = p.FirstName;
                sPersonnel.MiddleName = p.MiddleName;
                sPersonnel.LastName = p.LastName;
                sPersonnel.LicenseNo = p.LicenseNo;
                sPersonnel.LicenseExpiration = p.LicenseExpiration;
                sPersonnel.Birthdate = p.Birthdate;
                sPersonnel.OtherInfo = p.OtherInfo;

                _objBusinessDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }


        /// <summary>
        /// Queues the caller's object as a new row, submits, and returns the same instance.
        /// </summary>
        public Personnel AddPersonnel(Personnel p)
        {
            try
            {
                InitializeDataAccess();
                _objBusinessDataAccess.Personnels.InsertOnSubmit(p);
                _objBusinessDataAccess.SubmitChanges();
                return p;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// All three name parts must match, each compared with both sides upper-cased, so
        /// differences in letter case alone never prevent a match. Returns the first matching row
        /// in no defined order, or null when none matches.
        /// </summary>
        public Personnel GetPersonnelWithName(string sFirstName, string sMiddleName, string sLastName)
        {
            try
            {
                InitializeDataAccess();
                var nPersonnel = (from psn in _objBusinessDataAccess.Personnels
                                  where psn.FirstName.ToUpper() == sFirstName.ToUpper() &&
                                  psn.MiddleName.ToUpper() == sMiddleName.ToUpper() &&
                                  psn.LastName.ToUpper() == sLastName.ToUpper()
                                  select psn).FirstOrDefault();

                if (nPersonnel != null)
                {
                    return nPersonnel;
                }
                return null;

            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }



        #endregion
        #region "RL_Asset_Device Table IMplementation"
        /// <summary>
        /// Makes the asset the device's only current assignment. Every current row for the device
        /// is set to IsCurrent false, a new current row stamped with the time is queued, and a
        /// single SubmitChanges writes both inside the one transaction SubmitChanges uses. The
        /// asset's current rows on other devices are left as they are.
        /// </summary>
        public RL_Asset_Device AddAssetDeviceAssignment(Asset asset, Device dev)
        {
            try
            {
                InitializeDataAccess();
                //disable every assignment that is currently active for this device
                var resRLadev = from drl in _objBusinessDataAccess.GetTable<RL_Asset_Device>()
                                where drl.Device_ID == dev.ID && drl.IsCurrent == true
                                select drl;

                // For example, if device 5 currently points at asset 9, that row stops being
                // current and a new current row linking device 5 to the given asset is inserted.
                // Assigning the same pair again still adds a fresh row.
                foreach (var rlDev in resRLadev)
                {
                    rlDev.IsCurrent = false;
                }

                //now assign the asset to the device
                RL_Asset_Device PsaRL = new RL_Asset_Device();
                PsaRL.Asset_ID = asset.ID;
                PsaRL.Device_ID = dev.ID;
                PsaRL.IsCurrent = true;
                // DateTime.Now records the server's local time, not UTC.
                PsaRL.AssignedDateTime = DateTime.Now;
                _objBusinessDataAccess.RL_Asset_Devices.InsertOnSubmit(PsaRL);

                _objBusinessDataAccess.SubmitChanges();

                return PsaRL;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

        }

        /// <summary>
        /// Clears IsCurrent on the first current row linking this asset and this device, then
        /// submits. Returns that row, or returns null without writing anything when no row is
        /// current.
        /// </summary>
        public RL_Asset_Device DisableAssetDeviceAssignment(Asset asset, Device dev)
        {
            try
            {
                InitializeDataAccess();
                var sRl = (from rl in _objBusinessDataAccess.GetTable<RL_Asset_Device>()
                           where rl.Asset_ID == asset.ID && rl.Device_ID == dev.ID && rl.IsCurrent == true
                           select rl).FirstOrDefault();
                if (sRl != null)
                {
                    sRl.IsCurrent = false;
                    _objBusinessDataAccess.SubmitChanges();
                }
                return sRl;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

        }

        /// <summary>
        /// Read-only version of the lookup above: returns the current row for the asset-device
        /// pair, or null, without changing anything.
        /// </summary>
        public RL_Asset_Device GetActiveAssetDeviceAssignment(Asset asset, Device dev)
        {
            try
            {
                InitializeDataAccess();
                var sRl = (from rl in _objBusinessDataAccess.GetTable<RL_Asset_Device>()
                           where rl.Asset_ID == asset.ID && rl.Device_ID == dev.ID && rl.IsCurrent == true
                           select rl).FirstOrDefault();
                return sRl;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }


        #endregion
        #region IOtherService Members

        public IList<OtherAsset> GetAllOtherAsset(string sFilter)
        {
            return null;
        }

        /// <summary>
        /// Copies UID, Name and OtherInfo onto the tracked row; Asset_ID is unchanged. A missing ID
        /// throws on the first assignment and becomes a DataReadError fault.
        /// </summary>
        public void UpdateOtherAsset(OtherAsset v)
        {
            try
            {
                InitializeDataAccess();
                var otherasset = (from othA in _objBusinessDataAccess.GetTable<OtherAsset>()
                                  where othA.ID == v.ID
                                  select othA).FirstOrDefault();

                otherasset.UID = v.UID;
                otherasset.Name = v.Name;
                otherasset.OtherInfo = v.OtherInfo;

                _objBusinessDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }


        /// <summary>
        /// Queues the caller's object as a new row, submits, and returns the same instance.
        /// </summary>
        public OtherAsset AddOtherAsset(OtherAsset v)
        {
            try
            {
                InitializeDataAccess();
                _objBusinessDataAccess.OtherAssets.InsertOnSubmit(v);
                _objBusinessDataAccess.SubmitChanges();
                return v;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public Device GetOtherAssetCurrentDevice(OtherAsset v)
        {
            return null;
        }

        /// <summary>
        /// A row matches when either its UID or its Name equals the given value, ignoring letter
        /// case. Passing UID "x1" and name "pump" returns a row with UID "X1" even if its name
        /// differs, or a row named "Pump" with another UID. With several matches, whichever row the
        /// database returns first wins; with none, the method returns null.
        /// </summary>
        public OtherAsset GetOtherAssetWithUIDOrName(string sUID, string sName)
        {
            try
            {
                InitializeDataAccess();
                var nOtherAsset = (from o in _objBusinessDataAccess.OtherAssets
                                    where o.UID.ToUpper() == sUID.ToUpper() || o.Name.ToUpper() == sName.ToUpper()
                                    select o).FirstOrDefault();

                if (nOtherAsset != null)
                {
                    return nOtherAsset;
                }
                return null;

            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion
        #region IFuelRecordSrv Members

        /// <summary>
        /// Both ends of the range are inclusive, and results are ordered newest purchase first. A
        /// dtEnd at midnight therefore leaves out purchases made later that same day, and a dtStart
        /// after dtEnd returns an empty list.
        /// </summary>
        public IList<FuelRecord> GetFuelRecord(int nAssetID, DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                InitializeDataAccess();
                List<FuelRecord> fue = (from f in _objBusinessDataAccess.FuelRecords
                                        where f.AssetID == nAssetID && f.DateTimePurchased >= dtStart && f.DateTimePurchased <= dtEnd
                                        orderby f.DateTimePurchased descending
                                        select f).ToList();
                return fue;


            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public FuelRecord AddFuelRecord(FuelRecord fue)
        {
            try
            {
                InitializeDataAccess();
                // DateTimeCreated is overwritten with the server's local time before the insert,
                // replacing any value the client set.
                fue.DateTimeCreated = DateTime.Now;
                _objBusinessDataAccess.FuelRecords.InsertOnSubmit(fue);
                _objBusinessDataAccess.SubmitChanges();
                return fue;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the updated tracked row, or returns null without writing when no record has
        /// fue.ID.
        /// </summary>
        public FuelRecord UpdateFuelRecord(FuelRecord fue)
        {
            try
            {
                InitializeDataAccess();

                FuelRecord f = (from fu in _objBusinessDataAccess.FuelRecords
                                where fu.ID == fue.ID
                                select fu).FirstOrDefault();
                if (f != null)
                {
                    f.FuelValue = fue.FuelValue;
                    f.AmountValue = fue.AmountValue;
                    // AssetID is copied too, so an update can move a record to another asset.
                    f.AssetID = fue.AssetID;
                    // DateTimeCreated is reset to now on every update, so after an edit it holds
                    // the time of the last change rather than the time of the original insert.
                    f.DateTimeCreated = DateTime.Now;
                    f.DateTimePurchased = fue.DateTimePurchased;
                    _objBusinessDataAccess.SubmitChanges();
                    return f;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Deletes the row permanently; an unknown ID is ignored without error.
        /// </summary>
        public void DeleteFuelRecord(FuelRecord fue)
        {
            try
            {
                InitializeDataAccess();
                FuelRecord f = (from fu in _objBusinessDataAccess.FuelRecords
                                where fu.ID == fue.ID
                                select fu).FirstOrDefault();
                if (f != null)
                {
                    _objBusinessDataAccess.FuelRecords.DeleteOnSubmit(f);
                    _objBusinessDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }


        }
        #endregion
        #region "ILicinseService"

        /// <summary>
        /// Calls InitializeDataAccess only to reuse the context's connection string for a plain
        /// SqlConnection, which is opened and closed within this call. TOP 1 without ORDER BY
        /// returns an arbitrary row when the License table has several. An empty table yields the
        /// empty string, and a null LicenseCode also becomes an empty string, because
        /// DBNull.ToString returns one.
        /// </summary>
        public string GetLicenseCodeOfDB()
        {
            InitializeDataAccess();
            string strCode = string.Empty;
            TMDBConnectionSettings dbConnection = TMDBConnectionSettings.FromConfig();
            SqlConnection conn = new SqlConnection(_objBusinessDataAccess.Connection.ConnectionString);
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT TOP 1 LicenseCode from License";
                cmd.CommandType = CommandType.Text;
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                SqlDataReader dr = cmd.ExecuteReader();
                // Because of TOP 1, this loop runs at most once.
                while (dr.Read())
                {
                    strCode = dr["LicenseCode"].ToString();
                }
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                return strCode;
            }
            catch (Exception ex)
            {
                // The connection is closed on the error path as well as on the success path before
                // the fault is thrown.
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }




        }

        /// <summary>
        /// Writes registration and environment details into every License row whose LicenseCode
        /// equals the given code. The values are passed as command parameters, so they are sent as
        /// data rather than as SQL text. Null arguments are stored as empty strings.
        /// </summary>
        public void UpdateRegistrationDetails(string LicenseCode, string DBVersion, string RegistrationKey, string OSName, string OSCaption, string OSArchitecture, string CompanyName, string Name, string Email, string MobileNo)
        {
            string strCode = string.Empty;
            InitializeDataAccess();
            TMDBConnectionSettings dbConnection = TMDBConnectionSettings.FromConfig();
            SqlConnection conn = new SqlConnection(_objBusinessDataAccess.Connection.ConnectionString);
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "Update License SET RegistrationKey=@RegistrationKey,OSName=@OSName,OSCaption=@OSCaption,OSArchitecture=@OSArchitecture,CompanyName=@CompanyName,Name=@Name,Email=@Email WHERE LicenseCode=@LicenseCode";
                cmd.Parameters.AddWithValue("@RegistrationKey", RegistrationKey ?? string.Empty);
                cmd.Parameters.AddWithValue("@OSName", OSName ?? string.Empty);
                cmd.Parameters.AddWithValue("@OSCaption", OSCaption ?? string.Empty);
                cmd.Parameters.AddWithValue("@OSArchitecture", OSArchitecture ?? string.Empty);
                cmd.Parameters.AddWithValue("@CompanyName", CompanyName ?? string.Empty);
                cmd.Parameters.AddWithValue("@Name", Name ?? string.Empty);
                cmd.Parameters.AddWithValue("@Email", Email ?? string.Empty);
                cmd.Parameters.AddWithValue("@LicenseCode", LicenseCode ?? string.Empty);
                cmd.CommandType = CommandType.Text;
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // The affected-row count is discarded, so a code that matches no row changes
                // nothing and raises no error.
                cmd.ExecuteNonQuery();
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the RegistrationKey of one License row, and creates a placeholder row when no
        /// key is found.
        /// </summary>
        public string GetRegistrationKeyOfDb()
        {
            InitializeDataAccess();
            string regKey = string.Empty;
            TMDBConnectionSettings dbConnection = TMDBConnectionSettings.FromConfig();
            SqlConnection conn = new SqlConnection(_objBusinessDataAccess.Connection.ConnectionString);
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT TOP 1 RegistrationKey from License";
                cmd.CommandType = CommandType.Text;
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    if (dr["RegistrationKey"] != DBNull.Value)
                    {
                        regKey = dr["RegistrationKey"].ToString();
                    }
                }

                // The reader must be closed before the insert below can run on the same
                // connection, because a connection without multiple active result sets allows only
                // one open reader at a time.
                dr.Close();
                // An empty table, a null key and an empty key all lead here. A row with
                // LicenseCode "UNKNOWN" and no key is inserted, and "UNKNOWN" is returned. The
                // insert runs whenever no key was read, so each such call adds another License
                // row.
                if (regKey.Length == 0)
                {
                    SqlCommand dCmd = new SqlCommand("INSERT INTO License(LicenseCode)VALUES('UNKNOWN')", conn);
                    dCmd.ExecuteNonQuery();
                    regKey = "UNKNOWN";
                }
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                return regKey;
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the OS name, caption and architecture from one License row at indexes 0, 1 and
        /// 2, turning null columns into empty strings. With no License row, the loop never runs and
        /// all three elements stay null rather than empty.
        /// </summary>
        public string[] GetOsDetailsOfDB()
        {
            InitializeDataAccess();
            string[] osDets = new string[3];

            TMDBConnectionSettings dbConnection = TMDBConnectionSettings.FromConfig();
            SqlConnection conn = new SqlConnection(_objBusinessDataAccess.Connection.ConnectionString);
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT TOP 1 OSName,OSCaption,OSArchitecture from License";
                cmd.CommandType = CommandType.Text;
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    if (dr["OSName"] != DBNull.Value)
                    {
                        osDets[0] = dr["OSName"].ToString();
                    }
                    else
                    {
                        osDets[0] = string.Empty;
                    }

                    if (dr["OSCaption"] != DBNull.Value)
                    {
                        osDets[1] = dr["OSCaption"].ToString();
                    }
                    else
                    {
                        osDets[1] = string.Empty;
                    }

                    if (dr["OSArchitecture"] != DBNull.Value)
                    {
                        osDets[2] = dr["OSArchitecture"].ToString();
                    }
                    else
                    {
                        osDets[2] = string.Empty;
                    }

                }

                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                return osDets;
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns Name, CompanyName and Email from one License row at indexes 0, 1 and 2, turning
        /// null columns into empty strings. With no License row, all three elements stay null.
        /// </summary>
        public string[] GetLicenseDetailsOfDB()
        {
            InitializeDataAccess();
            string[] osDets = new string[3];

            TMDBConnectionSettings dbConnection = TMDBConnectionSettings.FromConfig();
            SqlConnection conn = new SqlConnection(_objBusinessDataAccess.Connection.ConnectionString);
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT TOP 1 Name,CompanyName,Email from License";
                cmd.CommandType = CommandType.Text;
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    if (dr["Name"] != DBNull.Value)
                    {
                        osDets[0] = dr["Name"].ToString();
                    }
                    else
                    {
                        osDets[0] = string.Empty;
                    }

                    if (dr["CompanyName"] != DBNull.Value)
                    {
                        osDets[1] = dr["CompanyName"].ToString();
                    }
                    else
                    {
                        osDets[1] = string.Empty;
                    }

                    if (dr["Email"] != DBNull.Value)
                    {
                        osDets[2] = dr["Email"].ToString();
                    }
                    else
                    {
                        osDets[2] = string.Empty;
                    }
                }
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                return osDets;
            }
            catch (Exception ex)
            {
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion
    }
}
