/*
 * Bundles one device with the column headers and location reports to export for it. The
 * constructor sets all three. The lists are stored by reference, so later changes the caller makes
 * to them show here too.
 */
namespace Pelvotra.M1.Win.Client
{
    using System;
    using System.Collections.Generic;
    using Pelvotra.M1.Core;

    public class ExportedDeviceData
    {

        #region Private Fields
        private Device dev;
        private List<LocationReport>lrpXReport;
        #endregion

        #region Public Properties
        public List<String> Headers
        {
            get;
            set;
        }

        public List<LocationReport> LocationReports
        {
            get;
            set;
        }
        public Device DeviceCore
        {
            get;
            set;
        }
        #endregion

        #region constructor
        public ExportedDeviceData(Device deviceCore, List<String> headers, List<LocationReport> locationReports)
        {
            this.DeviceCore = deviceCore;
            this.Headers = headers;
            this.LocationReports = locationReports;
        }
        #endregion
    }
}
