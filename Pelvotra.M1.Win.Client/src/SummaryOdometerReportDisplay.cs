/*
 * Summarises a DataTable of odometer rows for display. The first and last rows give the start and
 * end readings from their ComputedOdo column and the time span from their DateTime column. The
 * distance is the end reading minus the start. Every property reads the table again when asked, so
 * nothing is cached and the constructor only stores the table and device.
 */
using System;
using System.Linq;
using Pelvotra.M1.Core;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Business;
using System.Windows.Controls.DataVisualization.Charting.Themes;
using System.Data;
using System.ComponentModel;

namespace Pelvotra.M1.Win.Client
{
    public class SummaryOdometerReportDisplay : INotifyPropertyChanged
    {

        private DataTable _odometerReports = null;
        private Device _device = null;

        public SummaryOdometerReportDisplay(Device device, DataTable reports)
        {
            OdometerReports = reports;
            DeviceCore = device;

            computeOdometer();
        }

        public DataTable OdometerReports
        {
            get { return _odometerReports; }
            set
            {
                _odometerReports = value;
            }
        }

        // disgnostic/meta data
        public Device DeviceCore
        {
            get { return _device; }
            set { _device = value; NotifyPropertyChanged("DeviceName"); }
        }

        public string DeviceName
        {
            get
            {

                if (_device != null)
                {
                    return _device.Name;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Falls back to "Ungroup" when either the device or its group is missing.
        /// </summary>
        public string DeviceGroupName
        {
            get
            {
                if (_device != null && _device.Device_Group != null)
                {
                    return _device.Device_Group.Name;
                }
                else
                {
                    return "Ungroup";
                }
            }
        }

        /// <summary>
        /// Reads ComputedOdo from the last row in table order, or returns null when the table has
        /// no rows. The raw cell object is returned unconverted.
        /// </summary>
        public object LastOdometer
        {
            get
            {
                var rows = _odometerReports.AsEnumerable();
                if (rows != null && rows.LastOrDefault() != null)
                    return rows.LastOrDefault()["ComputedOdo"];
                else
                    return null;
            }
        }

        public object StartOdometer
        {
            get
            {
                var rows = _odometerReports.AsEnumerable();
                if (rows != null && rows.FirstOrDefault() != null)
                    return rows.FirstOrDefault()["ComputedOdo"];
                else
                    return null;
            }
        }

        /// <summary>
        /// Converts both readings to double and returns null if either conversion throws, for
        /// example on a DBNull cell, or if the distance is not positive. Example: start 12000.5 and
        /// last 12150.0 give 149.5, while equal readings give null.
        /// </summary>
        public object TotalDistance
        {
            get
            {
                double start = 0.0, last = 0.0;
                try
                {
                   start = Convert.ToDouble(StartOdometer);
                }
                catch (Exception)
                {
                    return null;
                }

                try
                {
                    last = Convert.ToDouble(LastOdometer);
                }
                catch (Exception)
                {
                    return null;
                }

                double dist = last - start;
                if (dist <= 0.0)
                    return null;
                else
                    return dist;
            }
        }

        /// <summary>
        /// Casts the first row's DateTime cell; with no rows the result is null.
        /// </summary>
        public DateTime? StartOdoDateTime
        {
            get
            {
                var rows = _odometerReports.AsEnumerable();
                if (rows != null && rows.FirstOrDefault() != null)
                    return (DateTime?)rows.FirstOrDefault()["DateTime"];
                else
                    return null;
            }
        }

        public DateTime? EndOdoDateTime
        {
            get
            {
                var rows = _odometerReports.AsEnumerable();
                if (rows != null && rows.LastOrDefault() != null)
                    return (DateTime?)rows.LastOrDefault()["DateTime"];
                else
                    return null;
            }
        }

        /// <summary>
        /// Joins the two times with " - " in their default string form, and gives null unless both
        /// are present.
        /// </summary>
        public String ReportStartEndDateTime
        {
            get
            {
                DateTime? picker1Time = StartOdoDateTime;
                DateTime? picker2Time = EndOdoDateTime;
                if ((!picker1Time.HasValue) || (!picker2Time.HasValue))
                {
                    return null;
                }
                else
                {
                    return picker1Time.ToString() + " - " + picker2Time.ToString();
                }
            }
        }

        public int ReportCount
        {
            get
            {
                // With no table the count is 0.
                if (_odometerReports == null)
                    return 0;

                // Counts through a new DataView over the table, whose default row state filter
                // leaves out deleted rows.
                var myDb = _odometerReports.AsDataView();
                return myDb.Count;              
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name only when a handler is attached; here only the
        /// DeviceCore setter calls it.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion


        private void computeOdometer()
        {
            
        }

    }

}
