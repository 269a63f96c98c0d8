/*
 * Declares the WCF contract for SMS records. It inserts an inbound message, inserts an outbound
 * one with modem IMEI, destination and user, and reads outbound messages as a paged DataTable with
 * a matching count.
 */
using System;
using System.Data;
using System.ServiceModel;
using Pelvotra.M1.Communication;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IMsgService
    {
        [OperationContract]
        InboundSMS InsertInboundSMS(InboundSMS sms);

        [OperationContract]
        Int32 InsertOutboundSMS(string sSMS, string sModemIMEI, string sDestination, int nUserID);

        [OperationContract]
        DataTable GetOutBoundSMS(DateTime dtStart, DateTime dtEnd, int nStartRow, int nNumberOfRecords, string sNumber, int nUserID);

        [OperationContract]
        int GetOutBoundSMSCount(DateTime dtStart, DateTime dtEnd, string sNumber, int nUserID);
    }
}
