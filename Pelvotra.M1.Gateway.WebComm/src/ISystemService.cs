/*
 * Declares the WCF contract for system records. It covers paged system log reads over a date
 * range, permission creation and linking to user groups, the latest device group update time in a
 * range, and global settings, both overall and per device.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]

    public interface ISystemService
    {
        [OperationContract]
        IList<SysLog> GetSysLogs(int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd);

        [OperationContract]
        int AddXPermission(int nType, int Value, string nDescription);

        [OperationContract]
        bool AddRLUserGroupPermission(int AccessID, int GroupID);

        /// <summary>
        /// The nullable DateTime lets the reply carry no value, so callers must check HasValue
        /// before using it.
        /// </summary>
        [OperationContract]
        DateTime? GetLastDevGroupUpdateLogs(DateTime dtStart, DateTime dtEnd);

        [OperationContract]
        IList<GlobalSetting> GetGlobalSettings(Int32 nType, DateTime dt);

        [OperationContract]
        void UpdateGlobalSettings(GlobalSetting settings, DateTime dt);

        [OperationContract]
        void InsertGlobalSettings(GlobalSetting settings, DateTime dt);

        [OperationContract]
        IList<RL_Device_GlobalSetting> GetRLDeviceGlobalSettings(int deviceID, DateTime dt);

        [OperationContract]
        void InsertRLDeviceGlobaSettings(int deviceID, int settingsID, string sValue, DateTime dt);
    }
}
