/*
 * Declares the WCF contract for modems and their device assignments. It covers the current
 * assignment per device, assignment records for arrays of device IDs, devices and counts per modem
 * IMEI, modem tables, and adding, removing and assigning modems.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IRL_Modem_Device_Service
    {
        /// <summary>
        /// Returns a plain string rather than an RL_Modem_Device record, unlike
        /// GetRlModemDeviceByDeviceIds.
        /// </summary>
        [OperationContract]
        string GetCurrentModemAssignment(int nDeviceID, int nUserID); //one to one

        [OperationContract]
        IList<RL_Modem_Device> GetRlModemDeviceByDeviceIds(int[] deviceIds, int nUserID);

        [OperationContract]
        IList<Device> GetAllModemAssignedDevices(string sIMEI);

        [OperationContract]
        int GetDeviceCountModem(string sIMEI);

        [OperationContract]
        int GetModemInboundMessagePerMinute(string sIMEI);

        [OperationContract]
        String GetRecommendedModemAvailable();

        [OperationContract]
        DataTable GetModems(int nUserID);

        [OperationContract]
        DataTable GetAllModems(int nUserID);

        [OperationContract]
        void AddNewModem(String ComPort, int BaudRate, String sMobileNumber);

        /// <summary>
        /// Takes a second IMEI, sNewModemIMEI, beside the one being removed.
        /// </summary>
        [OperationContract]
        void RemoveModem(String sIMEI, String sNewModemIMEI);

        [OperationContract]
        RL_Modem_Device AddModemDeviceAssignment(int nDeviceID, string sModemIMEI);
    }
}
