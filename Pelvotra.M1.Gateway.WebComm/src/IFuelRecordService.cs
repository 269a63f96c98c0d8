/*
 * Declares the WCF contract for an asset's fuel records, with a read between a start and an end
 * date plus add, update and delete. Add and update return the resulting record.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IFuelRecordService
    {
        [OperationContract]
        IList<FuelRecord> GetFuelRecord(int nAssetID, DateTime dtStart, DateTime dtEnd);

        [OperationContract]
        FuelRecord AddFuelRecord(FuelRecord fue);

        [OperationContract]
        FuelRecord UpdateFuelRecord(FuelRecord fue);

        [OperationContract]
        void DeleteFuelRecord(FuelRecord fue);

    }
}
