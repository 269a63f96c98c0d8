/*
 * Declares reading odometer values for a device over a date range and updating a reading. It
 * carries no WCF contract attributes.
 */
using System;
using System.ServiceModel;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.WebComm
{
    public interface IOdometerService
    {
        void ReadOdometer(DateTime dtStart, DateTime dtEnd, int DeviceID);

        void UpdateOdometerReading(DeviceOdometer devOdo);
    }

}
