/*
 * Splits a year into twelve calendar months and asks the summary for the fuel used in each one.
 * The results feed the window's list and the yearly total.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>The fuel one device used in each month of a year, from the readings of its monthly summary line.</summary>
    public partial class DeviceAnalogMonthlyDetails : Window
    {
        public DeviceAnalogMonthlyDetails(SummaryAnalogFuelDisplay summary, int year)
        {
            InitializeComponent();
            lvDetails.ItemsSource = GetMonthlyFuelReadings(summary, year);
        }

        public static List<MonthlyAnalogFuelReadings> GetMonthlyFuelReadings(SummaryAnalogFuelDisplay summary, int year)
        {
            List<MonthlyAnalogFuelReadings> lst = new List<MonthlyAnalogFuelReadings>();
            for (int month = 1; month <= 12; month++)
            {
                DateTime dtMonthStart = new DateTime(year, month, 1);
                // Each range ends one second before the next month starts, so February of a leap
                // year runs from the 1st at 00:00:00 to the 29th at 23:59:59.
                double fuel = summary.GetFuelConsumed(dtMonthStart, dtMonthStart.AddMonths(1).AddSeconds(-1));
                // Each month is rounded to two decimals before it is stored.
                lst.Add(new MonthlyAnalogFuelReadings(month, Math.Round(fuel, 2)));
            }
            return lst;
        }

        public static double GetTotalFuelConsumedMonthly(SummaryAnalogFuelDisplay summary, int year)
        {
            double total = 0;
            foreach (MonthlyAnalogFuelReadings reading in GetMonthlyFuelReadings(summary, year))
            {
                // The total adds up the already rounded monthly values, so it can differ slightly
                // from an unrounded yearly sum.
                total += reading.TotalFuel;
            }
            return total;
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
