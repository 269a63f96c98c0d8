/*
 * Declares the WCF contract that returns a DataTable for a supplied SQL string and records an
 * initial odometer value for a device with its effective time.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.Data;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IReportGenService
    {
        [OperationContract]
        DataTable GetReport(string SQL);

        [OperationContract]
        void InsertInitialOdoReading(int nDeviceID, float OdoValue, DateTime DateTimeEffective);

    }
}
