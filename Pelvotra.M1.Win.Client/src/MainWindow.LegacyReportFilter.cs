/*
 * Handles the custom report filter dialog and passes its result to the report list, checks whether
 * a report's filter already appears in the filter drop-down, and restarts the ETA timer. It also
 * defines a holder for a trip's map markers and a converter that negates booleans for data
 * binding. The dialog handler reads the selected report's type before the dialog opens, so a
 * report must be selected when it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Microsoft.Windows.Controls.Core.Converters;
using Pelvotra.M1.Business;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow 
    {

        #region M1 internal exchange

        void h_btnShowReportFilterCustom_Click(object sender, RoutedEventArgs e)
        {
            //show/update the filter window
            CustomFilter f = new CustomFilter();
            // Throws when no report is selected, because the selected item is cast and
            // dereferenced before the dialog opens.
            f.ReportType = ((ReportTypeDisplay)m_lstReports.SelectedItem).ReportType;
            // Builds the first day of the current month at midnight by subtracting Day-1 days and
            // the current hour, minute and second. For example, the 15th at 14:23:45 becomes the
            // 1st at 00:00:00. Milliseconds are not subtracted.
            f.xbCustomFilter.StartDate = DateTime.Now.AddDays(-(DateTime.Now.Day - 1)).AddHours(-DateTime.Now.Hour).AddMinutes(-DateTime.Now.Minute).AddSeconds(-DateTime.Now.Second);
            f.ShowDialog();
            // Filter is replaced with the dialog's result even when that result is null, and in
            // that case nothing else happens.
            Filter = f.Filter;
            if (Filter != null)
            {
                if (f.EventType.HasValue)
                {
                    Filter.PropertyEventType = (int)f.EventType.Value;
                }
                SaveFilterSettings();

                SetFilterInWindowTitle();

                // Every list entry with the same report type receives the new filter, not just the
                // selected entry.
                foreach (ReportTypeDisplay rep in m_lstReports.Items)
                {
                    if (rep.ReportType == f.ReportType)
                    {
                        rep.MainFilter = Filter;
                    }
                }
                ChangeDisplayedReportType(f.ReportType);
            }
        }

        #endregion


        /// <summary>
        /// Returns false when the report has no main filter. Otherwise it returns true as soon as
        /// any drop-down entry's filter matches through IsSameFilter. A main filter that is not a
        /// ReportFilter is passed to IsSameFilter as null.
        /// </summary>
        bool IsFilterAlreadyInFilterDropDownList(ReportTypeDisplay report)
        {
            if (report.MainFilter == null) return false;

            foreach (ObjectParser o in m_btnFilters.Items)
            {
                if (o.Filter.IsSameFilter(report.MainFilter as ReportFilter))
                {
                    return true;
                }
            }


            return false;
        }
    

        #region Devices

        List<IconTreeBinder> assignedDevices = new List<IconTreeBinder>();
        List<IconTreeBinder> unassignedDevices = new List<IconTreeBinder>();

        #endregion


        System.Windows.Threading.DispatcherTimer TimerEtaCounter = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// This method is used to reset the TimerEtaCounter
        /// This method usually caalled when a certain period of ETA that is passed by a device must be reset to have a ETA count from 59 sec onwards
        /// </summary>
        private void ResetTimerEtaCounter()
        {
            // Stop followed by Start restarts the interval count from zero. A timer that is not
            // running stays stopped.
            if (TimerEtaCounter != null && TimerEtaCounter.IsEnabled == true)
            {
                TimerEtaCounter.Stop();
                TimerEtaCounter.Start();
            }
        }

    }

    /// <summary>
    /// Bundles a collection of map markers with one more marker, named Route, as the result of a
    /// trip trace.
    /// </summary>
    public class TripTraceResult
    {
        public ObservableCollection<GMapMarker> Markers;
        public GMapMarker Route;
    }

}
namespace Microsoft.Windows.Controls.Core.Converters
{
    /// <summary>Provides conversion from one value to another.</summary>
    public class InverseBoolConverter : IValueConverter
    {
        #region Implementation of IValueConverter
        /// <summary>
        /// Returns the negated value. The value must be a boxed bool, so null or any other type
        /// throws. ConvertBack always throws NotSupportedException, so a binding that uses this
        /// converter only works from source to target.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
