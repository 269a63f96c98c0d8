/*
 * Exports report data to CSV and Excel files. The device export runs as a BackgroundWorker
 * handler. It reads its path, date range, device and filters from window fields, and can
 * optionally merge a headered report with a second one. The trip report summary writes a flat CSV,
 * then rebuilds it with the EPPlus library as a titled table with seven column charts. The
 * idle-time, over-speeding and trip-monitoring summaries each write one block per device to a CSV,
 * convert it with CreateXLSXFromCSV, and open the result with its associated application. In every
 * summary export the CSV goes to sFileName + ".csv" and the workbook to sFileName itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;
using GMap.NET;
using GMap.NET.Controls;
using GMap.NET.Internals;
using GMap.NET.MapProviders;
using GMap.NET.Projections;
using Microsoft.Expression.Media;
using Microsoft.Expression.Media.Effects;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using GMap.NET.WindowsPresentation;
using Pelvotra.M1.Business;
using System.IO;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Export

        /// <summary>
        /// The worker takes nothing from e.Argument. sFileNameExport, the date filters, devSelected
        /// and the report filters must all be set before the worker starts, and they should not
        /// change while it runs.
        /// </summary>
        private void h_DevicebwExportDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            bool addHeadersForExportedReports = false;
            // Headers are enabled only when the setting is exactly "1". A missing key, "true",
            // "yes" or any other text all mean no headers.
            if (System.Configuration.ConfigurationManager.AppSettings["addheaderstoexportedreports"] != null)
            {
                try
                {
                    addHeadersForExportedReports = System.Configuration.ConfigurationManager.AppSettings["addheaderstoexportedreports"].ToString() == "1";
                }
                catch
                {
                    addHeadersForExportedReports = false;
                }
            }

            if (!addHeadersForExportedReports)
            {
                // Without headers, the conversions read sFileNameExport + ".csv". They produce an
                // XLSX at the bare path and an XLS at the path plus ".xls".
                ExportAssetDeviceReports(sFileNameExport, dtStartFilter, dtEndFilter, devSelected.DeviceCore.ID, false, nSelectedReportTypeFilter, sLandmarkFilter, bFilterAlertedReportsOnly);
                CreateXLSXFromCSV(sFileNameExport + ".csv", sFileNameExport, devSelected.Name);
                CreateXLSFromCSV(sFileNameExport + ".csv", sFileNameExport + ".xls", devSelected.Name);
            }
            else
            {
                // With headers, a second export goes to a sibling name ending in _temp. For a path
                // ending in "report", that CSV is "report_temp.csv".
                string sTempFile = sFileNameExport + "_temp";

                try
                {
                    ExportAssetDeviceReports(sFileNameExport, sTempFile, dtStartFilter, dtEndFilter, devSelected.DeviceCore.ID, false, nSelectedReportTypeFilter, sLandmarkFilter, bFilterAlertedReportsOnly);
                    // The XLSX is built from both CSVs before they are merged, so it receives them
                    // as separate inputs. No XLS is produced on this path.
                    CreateXLSXFromCSV(sFileNameExport + ".csv", sTempFile + ".csv", sFileNameExport, devSelected.Name);

                    using (var tempFile = System.IO.File.OpenRead(sTempFile + ".csv"))
                    {
                        // Appending to the main CSV with FileShare.None keeps other handles off
                        // the file until the copy finishes.
                        using (var outputFile = new System.IO.FileStream(sFileNameExport + ".csv", System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None))
                        {
                            // Skips the first Encoding.UTF8.GetPreamble().Length bytes of the temp
                            // file, which is 3, the UTF-8 byte order mark. This assumes the temp
                            // CSV begins with that mark, so the merged file ends up with only one
                            // mark at its start.
                            tempFile.Position = Encoding.UTF8.GetPreamble().Length;
                            tempFile.CopyTo(outputFile);
                        }
                    }


                }
                catch (Exception exc)
                {
                    this.objMainLogging.Error("An error occurred at MainWindow.h_DevicebwExportDevice_DoWork with Headers" + exc.Message + exc.StackTrace);
                    // A bare throw keeps the original stack trace. It hands the exception to the
                    // BackgroundWorker, which reports it in RunWorkerCompleted as e.Error.
                    throw;
                }
                finally
                {
                    // The temp CSV is deleted whether the export succeeded or not, so only the
                    // main CSV and the workbook remain.
                    if (System.IO.File.Exists(sTempFile + ".csv"))
                        System.IO.File.Delete(sTempFile + ".csv");
                }
            }
           
        }


        /// <summary>
        /// Writes one CSV row per entry of objCurrentNoTripAssetValueChartDisplay. It then loads
        /// that CSV into a one-sheet workbook with a title and charts, saves it at sFileName and
        /// opens it. Unlike the three summary exports below, an error here is passed on to the
        /// caller after logging.
        /// </summary>
        private void ExportTripReportSummary(string sFileName)
        {

            string sFile = sFileName + ".csv";

            // Null or empty data shows the no-data message and returns before any file is written.
            if (objCurrentNoTripAssetValueChartDisplay != null && objCurrentNoTripAssetValueChartDisplay.Count > 0)
            {
                // Write to CSV
                using (StreamWriter sw = new StreamWriter(sFile))
                {
                // Header texts come from localized resources, and FindResource throws if a key is
                // missing. The column order is fixed: A name, B trips, C distance, D trip time, E
                // idle, F fuel consumed, G fuel purchased, H fuel cost. The chart offsets below
                // depend on it.
                sw.Write(this.FindResource("Name").ToString());
                sw.Write(",");
                sw.Write(this.FindResource("TotalNoOfTrips").ToString());
                sw.Write(",");
                sw.Write(this.FindResource("TotalDistance").ToString());
                sw.Write(",");
                sw.Write(this.FindResource("TotalTripTime").ToString());
                sw.Write(",");
                sw.Write(this.FindResource("TotalIdleTime").ToString());
                sw.Write(",");
                sw.Write(this.FindResource("FuelConsumed").ToString());
                sw.Write(",");
                sw.Write(this.FindResource("FuelPurchased").ToString());
                sw.Write(",");
                sw.WriteLine(this.FindResource("FuelCost").ToString());


                foreach (AssetValueChartDisplay assetvalueDisplay in objCurrentNoTripAssetValueChartDisplay)
                {
                    // Only the name goes through EscapeForCSV. The seven numeric fields are
                    // written in their default text form, which the Excel step then parses as
                    // comma-separated values.
                    sw.Write(Utilities.EscapeForCSV(assetvalueDisplay.Name));
                    sw.Write(",");
                    sw.Write(assetvalueDisplay.NoTrip);
                    sw.Write(",");
                    sw.Write(assetvalueDisplay.SumDistance);
                    sw.Write(",");
                    sw.Write(assetvalueDisplay.SumTripTime);
                    sw.Write(",");
                    sw.Write((double)assetvalueDisplay.SumIdleTime);   // in minutes, as the chart shows it
                    sw.Write(",");
                  
                    sw.Write(assetvalueDisplay.FuelConsumed);
                    sw.Write(",");
                    sw.Write(assetvalueDisplay.FuelPurchased );
                    sw.Write(",");
                    sw.WriteLine(assetvalueDisplay.FuelCost);



                }
                sw.Close();
                }

            }
            else
            {
                System.Windows.MessageBox.Show(this.FindResource("NoDataToExport").ToString(), this.FindResource("ExportToFile").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

                // Write to Excel
                try
                {
                    // The workbook is built in memory and written to disk only by SaveAs. An
                    // exception before that point leaves no workbook file.
                    using (OfficeOpenXml.ExcelPackage p = new OfficeOpenXml.ExcelPackage())
                    {
                        OfficeOpenXml.ExcelWorksheet ws = p.Workbook.Worksheets.Add(this.FindResource("TripSummary").ToString());
                        // The parse settings for LoadFromText are a comma delimiter and a
                        // double-quote text qualifier, matching how the CSV above is written.
                        var format = new OfficeOpenXml.ExcelTextFormat();
                        format.Delimiter = ',';
                        format.TextQualifier = '"';
                        // A1 holds the title followed by the summary range in yyyy/MM/dd -
                        // yyyy/MM/dd form. It is merged and centred across A1:H1, the width of the
                        // eight CSV columns.
                        ws.Cells["A1"].Value = this.FindResource("TripSummary").ToString() + "(" + dtStartFilterSummary.ToString("yyyy/MM/dd") + " - " + dtEndFilterSummary.ToString("yyyy/MM/dd") + ")";
                        ws.Cells["A1:H1"].Merge = true;
                        ws.Cells["A1:H1"].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                        // The table starts at A2, with the first CSV line as its header row. range
                        // covers the header and the data, so its first row is the header and its
                        // first column holds the names.
                        var range = ws.Cells["A2"].LoadFromText(new FileInfo(sFile), format, OfficeOpenXml.Table.TableStyles.Medium28, true);

                        var cellStyleDate = p.Workbook.Styles.CreateNamedStyle("TableDate");
                        cellStyleDate.Style.Numberformat.Format = "YYYY/MM/DD";

                        var cellStyleNumber = p.Workbook.Styles.CreateNamedStyle("TableNumber");
                        cellStyleNumber.Style.Numberformat.Format = "###0.00000";
                        // Columns are auto-fitted once the data is loaded and before any chart is
                        // added.
                        ws.Cells[ws.Dimension.Address].AutoFitColumns();
                        
                        //Charts for
                        //No of Trips
                        OfficeOpenXml.Drawing.Chart.ExcelChart chartNoTrip = ws.Drawings.AddChart(this.FindResource("TripSummary").ToString(), OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        // The charts sit side by side at the top of the sheet. Each one is 800 px
                        // wide and its left offset steps by 820 (840, 1660, 2480 … 5760), leaving
                        // a 20 px gap between neighbours.
                        chartNoTrip.SetPosition(0, 840);
                        chartNoTrip.SetSize(800, 600);
                        // range.Offset(1, k, …, 1) takes column k of the table, starting one row
                        // below the header. Here k = 1 gives the trip counts in column B, and
                        // column 0, the names in A, supplies the category labels. The later charts
                        // use k = 2 to 7 in CSV column order, so reordering the CSV means changing
                        // these offsets.
                        OfficeOpenXml.Drawing.Chart.ExcelChartSerie serieNoTrip = (OfficeOpenXml.Drawing.Chart.ExcelChartSerie)chartNoTrip.Series.Add(range.Offset(1, 1, range.End.Row, 1), range.Offset(1, 0, range.End.Row, 1));
                        serieNoTrip.Header = this.FindResource("TotalNoOfTrips").ToString();
                        chartNoTrip.Style = OfficeOpenXml.Drawing.Chart.eChartStyle.Style27;

                        //Total distance
                        OfficeOpenXml.Drawing.Chart.ExcelChart chartTotalDistance = ws.Drawings.AddChart(this.FindResource("TotalDistance").ToString(), OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        chartTotalDistance.SetPosition(0, 1660);
                        chartTotalDistance.SetSize(800, 600);

                       OfficeOpenXml.Drawing.Chart.ExcelChartSerie serieTotalDistance = (OfficeOpenXml.Drawing.Chart.ExcelChartSerie)chartTotalDistance.Series.Add(range.Offset(1, 2, range.End.Row, 1), range.Offset(1, 0, range.End.Row, 1));
                        serieTotalDistance.Header = this.FindResource("TotalDistance").ToString();
                        chartTotalDistance.Style = OfficeOpenXml.Drawing.Chart.eChartStyle.Style27;

                        //TotalTripTime
                        OfficeOpenXml.Drawing.Chart.ExcelChart chartTotalTripTime = ws.Drawings.AddChart(this.FindResource("TotalTripTime").ToString(), OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        chartTotalTripTime.SetPosition(0, 2480);
                        chartTotalTripTime.SetSize(800, 600);

                         OfficeOpenXml.Drawing.Chart.ExcelChartSerie serieTotalTripTime = (OfficeOpenXml.Drawing.Chart.ExcelChartSerie)chartTotalTripTime.Series.Add(range.Offset(1, 3, range.End.Row, 1), range.Offset(1, 0, range.End.Row, 1));
                        // The series headers for trip time and idle time add the unit resources
                        // for hours and minutes, which the CSV header texts don't carry.
                        serieTotalTripTime.Header = this.FindResource("TotalTripTime").ToString() + " " + this.FindResource("InHours").ToString();
                        chartTotalTripTime.Style = OfficeOpenXml.Drawing.Chart.eChartStyle.Style27;

                        //TotalIdleTime
                        OfficeOpenXml.Drawing.Chart.ExcelChart chartTotalIdleTime = ws.Drawings.AddChart(this.FindResource("TotalIdleTime").ToString(), OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        chartTotalIdleTime.SetPosition(0, 3300);
                        chartTotalIdleTime.SetSize(800, 600);

                        OfficeOpenXml.Drawing.Chart.ExcelChartSerie serieTotalIdleTime = (OfficeOpenXml.Drawing.Chart.ExcelChartSerie)chartTotalIdleTime.Series.Add(range.Offset(1, 4, range.End.Row, 1), range.Offset(1, 0, range.End.Row, 1));
                        serieTotalIdleTime.Header = this.FindResource("TotalIdleTime").ToString() + " " + this.FindResource("InMinutes").ToString();
                        chartTotalIdleTime.Style = OfficeOpenXml.Drawing.Chart.eChartStyle.Style27;

                        //FuelConsumed
                        OfficeOpenXml.Drawing.Chart.ExcelChart chartFuelConsumed = ws.Drawings.AddChart(this.FindResource("FuelConsumed").ToString(), OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        chartFuelConsumed.SetPosition(0, 4120);
                        chartFuelConsumed.SetSize(800, 600);

                        OfficeOpenXml.Drawing.Chart.ExcelChartSerie serieFuelConsumed = (OfficeOpenXml.Drawing.Chart.ExcelChartSerie)chartFuelConsumed.Series.Add(range.Offset(1, 5, range.End.Row, 1), range.Offset(1, 0, range.End.Row, 1));
                        serieFuelConsumed.Header = this.FindResource("FuelConsumed").ToString();
                        chartFuelConsumed.Style = OfficeOpenXml.Drawing.Chart.eChartStyle.Style27;

                        //FuelPurchased
                        OfficeOpenXml.Drawing.Chart.ExcelChart chartFuelPurchased = ws.Drawings.AddChart(this.FindResource("FuelPurchased").ToString(), OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        chartFuelPurchased.SetPosition(0, 4940);
                        chartFuelPurchased.SetSize(800, 600);

                        OfficeOpenXml.Drawing.Chart.ExcelChartSerie serieFuelPurchased = (OfficeOpenXml.Drawing.Chart.ExcelChartSerie)chartFuelPurchased.Series.Add(range.Offset(1, 6, range.End.Row, 1), range.Offset(1, 0, range.End.Row, 1));
                        serieFuelPurchased.Header = this.FindResource("FuelPurchased").ToString();
                        chartFuelPurchased.Style = OfficeOpenXml.Drawing.Chart.eChartStyle.Style27;

                        //FuelCost
                        OfficeOpenXml.Drawing.Chart.ExcelChart chartFuelCost = ws.Drawings.AddChart(this.FindResource("FuelCost").ToString(), OfficeOpenXml.Drawing.Chart.eChartType.ColumnStacked);
                        chartFuelCost.SetPosition(0, 5760);
                        chartFuelCost.SetSize(800, 600);

                        OfficeOpenXml.Drawing.Chart.ExcelChartSerie serieFuelCost = (OfficeOpenXml.Drawing.Chart.ExcelChartSerie)chartFuelCost.Series.Add(range.Offset(1, 7, range.End.Row, 1), range.Offset(1, 0, range.End.Row, 1));
                        serieFuelCost.Header = this.FindResource("FuelCost").ToString();
                        chartFuelCost.Style = OfficeOpenXml.Drawing.Chart.eChartStyle.Style27;

                        // The workbook is saved at sFileName exactly as passed in. The CSV at
                        // sFileName + ".csv" is left in place.
                        p.SaveAs(new System.IO.FileInfo(sFileName));
                        try
                        {
                            // Opens the saved workbook with its associated application. A failure
                            // to open is only logged and does not fail the export.
                            var x = new System.Diagnostics.Process
                            {
                                StartInfo = new System.Diagnostics.ProcessStartInfo(sFileName)
                            };
                            x.Start();
                        }
                        catch (Exception exc)
                        {
                            this.objMainLogging.Error("An error occurred at MainWindow.ExportTripReportSummary while starting process " + exc.Message + exc.StackTrace);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // The exception is logged and then passed on to the caller.
                    this.objMainLogging.Error("An error occurred at MainWindow.ExportTripReportSummary. " + exc.Message);

                    throw exc;

                }
            
        }

        /// <summary>
        /// Writes each device as a block: a self-labelled summary row, a details header with one
        /// row per detail that has a start report, then a blank line. The CSV is converted to an
        /// XLSX at sFileName, which is then opened. Errors are logged and shown in a message box,
        /// not rethrown.
        /// </summary>
        private void ExportIdleTimeSummary(string sFileName)
        {

            StreamWriter sw = null;
            try
            {
                string sFile = sFileName + ".csv";

                // Opening the writer creates or truncates the CSV before the data check. The file
                // therefore exists even when the no-data message is shown.
                sw = new StreamWriter(sFileName + ".csv", false, System.Text.Encoding.UTF8);

                if (this._idleTimeSummaries != null && this._idleTimeSummaries.Count > 0)
                {

                    //formatting headers
                    foreach (SummaryIdleTimeDisplay idletimedisplayCoresummary in this._idleTimeSummaries)
                    {
                        // Each summary cell carries its label inside the value, such as "Name: "
                        // followed by the device name. The cell stays readable even though no
                        // header row describes the summary line.
                        sw.Write(Utilities.EscapeForCSV("Name: " + idletimedisplayCoresummary.DeviceName));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Group: " + idletimedisplayCoresummary.DeviceGroupName));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Total: " + idletimedisplayCoresummary.TotalIdleTime));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Count: " + idletimedisplayCoresummary.CountIdleTime));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Last Idle Time: " + idletimedisplayCoresummary.LastIdleTime));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Last Duration: " + idletimedisplayCoresummary.LastIdleTimeDuration));
                        sw.Write(",");
                        sw.WriteLine(Utilities.EscapeForCSV("Total Fuel Consumed: " + idletimedisplayCoresummary.TotalFuelConsumptionWithUnit));
                        
                        // Details without a StartReportCore are dropped. If none remain, the
                        // device block has only its summary row and the blank line.
                        List<LocationReportIdleDetails> list = idletimedisplayCoresummary.LocationReportIdleDetailsCore.Where(rep => rep.StartReportCore != null).ToList();
                        if (list.Count > 0)
                        {                            
                            sw.Write("Start Date/Time");
                            sw.Write(",");
                            sw.Write("End Date/Time");
                            sw.Write(",");
                            sw.Write("Idle Time");
                            sw.Write(",");
                            sw.Write("Fuel Consumption");
                            sw.Write(",");
                            sw.Write("Location");
                            sw.Write(",");
                            sw.Write("Latitude");
                            sw.Write(",");
                            sw.WriteLine("Longitude");
                            
                            foreach (LocationReportIdleDetails trip in list)
			 {
                               // Appending "" turns each value into text, and a null value becomes
                               // an empty cell.
                               sw.Write(Utilities.EscapeForCSV(trip.StartDateTime_Actual+""));
                               sw.Write(",");
                               sw.Write(Utilities.EscapeForCSV(trip.DateTime_Actual+""));
                               sw.Write(",");
                               sw.Write(Utilities.EscapeForCSV(trip.IdleTime+""));
                               sw.Write(",");
                               sw.Write(Utilities.EscapeForCSV(trip.FuelConsumptionWithUnit));
                              sw.Write(",");
                               sw.Write(Utilities.EscapeForCSV(trip.StartLocation));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.StartLatitude));
                                sw.Write(",");
                                sw.WriteLine(Utilities.EscapeForCSV(trip.StartLongitude));
			  }
                        }

                        // A blank line separates one device block from the next in the CSV.
                        sw.WriteLine();

                    }

                    // The writer is closed before conversion, so the CSV is flushed and free for
                    // CreateXLSXFromCSV to read. The later Dispose in finally then does nothing
                    // more.
                    sw.Close();
               
                    //convert to xlsx
                    CreateXLSXFromCSV(sFileName + ".csv", sFileName, "Idle Time",false);

                    //open xlsx file
                    if (System.IO.File.Exists(sFileName))
                    {
                        try
                        {
                            var proc = new System.Diagnostics.Process
                            {
                                StartInfo = new System.Diagnostics.ProcessStartInfo(sFileName)
                            };
                            proc.Start();
                        }
                        catch (Exception exc)
                        {
                            this.objMainLogging.Error("An error occurred opening exported file at MainWindow.ExportIdleTimeSummary " + exc.Message + exc.StackTrace);
                        }
                    }


                }
                else
                {
                    System.Windows.MessageBox.Show(this.FindResource("NoDataToExport").ToString(), this.FindResource("ExportToFile").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception exc)
            {
                this.objMainLogging.Error("An error occurred at MainWindow.ExportIdleTimeSummary: " + exc.Message + exc.StackTrace);
                System.Windows.MessageBox.Show("An error occured while exporting. Please see the logs for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Releases the file handle when an exception stopped the writing before Close was
                // reached.
                if (sw != null)
                    sw.Dispose();
            }
        }

        /// <summary>
        /// Uses the same block layout as the idle export. Speed-movement mode 1 removes the
        /// distance and fuel-consumption cells from both the summary rows and the detail rows.
        /// </summary>
        private void ExportOverSpeedingSummary(string sFileName)
        {
           

            StreamWriter sw = null;
            try
            {
                string sFile = sFileName + ".csv";

                sw = new StreamWriter(sFileName + ".csv", false, System.Text.Encoding.UTF8);

                if (this._speedingSummaries != null && this._speedingSummaries.Count > 0)
                {

                    //formatting headers
                    foreach (SummarySpeedingDisplay overspeeddisplayCoresummary in this._speedingSummaries)
                    {
                        sw.Write(Utilities.EscapeForCSV("Name: " + overspeeddisplayCoresummary.DeviceName));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Group: " + overspeeddisplayCoresummary.DeviceGroupName));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Total Time: " + overspeeddisplayCoresummary.TotalSpeedingTime));
                        sw.Write(",");
                         // In mode 1 the summary row has no distance cell and no fuel cell. It
                         // then ends right after the comma that follows the last duration.
                         if (StaticFields.SpeedMovementMode != 1) 
                         {
                             sw.Write(Utilities.EscapeForCSV("Total Distance: " + overspeeddisplayCoresummary.TotalDistance));
                         sw.Write(",");
                         }
                        sw.Write(Utilities.EscapeForCSV("Count: " + overspeeddisplayCoresummary.CountSpeedingTime));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Last Over Speeding: " + overspeeddisplayCoresummary.LastSpeedingTime));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Last Duration: " + overspeeddisplayCoresummary.LastSpeedingTimeDuration));
                        sw.Write(",");
                        if (StaticFields.SpeedMovementMode != 1)
                        {
                            sw.Write(Utilities.EscapeForCSV("Total Fuel Consumed: " + overspeeddisplayCoresummary.TotalFuelConsumptionWithUnit));
                        }
                        sw.WriteLine("");

                        // As in the idle export, only details with a start report are kept before
                        // the header is written.
                        List<LocationReportSpeedingDetails> list = overspeeddisplayCoresummary.LocationReportSpeedingDetails.Where(rep => rep.StartReportCore != null).ToList();

                        if (list.Count > 0)
                        {
                            // The header and the detail rows must apply the same mode checks. Mode
                            // 1 gives 10 columns: start, end, duration, speed, two locations and
                            // four coordinates. Other modes add Distance after Duration and Fuel
                            // Consumption after Speed, for 12.
                            sw.Write("Start Date/Time");
                            sw.Write(",");
                            sw.Write("End Date/Time");
                            sw.Write(",");
                            sw.Write("Duration");
                            sw.Write(",");
                            if (StaticFields.SpeedMovementMode != 1)
                            {
                                sw.Write("Distance");
                                sw.Write(",");
                            }
                            sw.Write("Speed (KPH)");
                            sw.Write(",");
                            if (StaticFields.SpeedMovementMode != 1)
                            {
                                sw.Write("Fuel Consumption");
                                sw.Write(",");
                            }
                            sw.Write("Start Location");
                            sw.Write(",");
                            sw.Write("End Location");
                            sw.Write(",");
                            sw.Write("Start Latitude");
                            sw.Write(",");
                            sw.Write("Start Longitude");
                            sw.Write(",");
                            sw.Write("End Latitude");
                            sw.Write(",");
                            sw.WriteLine("End Longitude");
                            foreach (LocationReportSpeedingDetails trip in list)
                            {
                                
                                sw.Write(Utilities.EscapeForCSV(trip.StartDateTime_Actual+""));
                                sw.Write(",");
                               sw.Write(Utilities.EscapeForCSV(trip.DateTime_Actual+""));
                               sw.Write(",");
                               sw.Write(Utilities.EscapeForCSV(trip.Duration+""));
                               sw.Write(",");
                            // This check must stay in step with the Distance header above, or
                            // every later value shifts one column left against its header.
                            if (StaticFields.SpeedMovementMode != 1)
                            {
                                sw.Write(Utilities.EscapeForCSV(trip.Distance + ""));
                                sw.Write(",");
                            }

                                sw.Write(Utilities.EscapeForCSV(trip.SpeedKPH +""));
                                sw.Write(",");
                                if (StaticFields.SpeedMovementMode != 1)
                                {
                                    sw.Write(Utilities.EscapeForCSV(trip.FuelConsumptionWithUnit));
                                    sw.Write(",");
                                }
                                sw.Write(Utilities.EscapeForCSV(trip.StartLocation));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.Location));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.StartLatitude));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.StartLongitude));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.Latitude));
                                sw.Write(",");
                                sw.WriteLine(Utilities.EscapeForCSV(trip.Longitude));
                            }
                        }

                        sw.WriteLine();

                    }

                    // The writer is closed before conversion, as in the idle export, so the
                    // converter reads a complete, unlocked CSV.
                    sw.Close();
                



                    //convert to xlsx
                    CreateXLSXFromCSV(sFileName + ".csv", sFileName, "Over Speeding", false);

                    //open xlsx file
                    if (System.IO.File.Exists(sFileName))
                    {
                        try
                        {
                            var proc = new System.Diagnostics.Process
                            {
                                StartInfo = new System.Diagnostics.ProcessStartInfo(sFileName)
                            };
                            proc.Start();
                        }
                        catch (Exception exc)
                        {
                            this.objMainLogging.Error("An error occurred opening exported file at MainWindow.ExportIdleTimeSummary " + exc.Message + exc.StackTrace);
                        }
                    }


                }
                else
                {
                    System.Windows.MessageBox.Show(this.FindResource("NoDataToExport").ToString(), this.FindResource("ExportToFile").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception exc)
            {
                this.objMainLogging.Error("An error occurred at MainWindow.ExportOverSpeedingSummary: " + exc.Message + exc.StackTrace);
                System.Windows.MessageBox.Show("An error occured while exporting. Please see the logs for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (sw != null)
                    sw.Dispose();
            }
        }

        /// <summary>
        /// Works like the idle and speeding exports, except that details aren't filtered by start
        /// report and a null detail list is allowed. Each detail row has 11 columns, matching its
        /// header.
        /// </summary>
        private void ExportTripMonitoringSummary(string sFileName)
        {
            StreamWriter sw = null;
            try
            {
                string sFile = sFileName + ".csv";

                sw = new StreamWriter(sFileName + ".csv", false, System.Text.Encoding.UTF8);

                if (this._tripSummaries != null && this._tripSummaries.Count > 0)
                {

                    //formatting headers
                    foreach (SummaryTripDisplay tripdisplayCoresummary in this._tripSummaries)
                    {
                        sw.Write(Utilities.EscapeForCSV("Name: " + tripdisplayCoresummary.DeviceName));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Group: " + tripdisplayCoresummary.DeviceGroupName));
                        sw.Write(",");
                        // The summary row always has eight self-labelled cells here. No mode check
                        // removes any of them.
                        sw.Write(Utilities.EscapeForCSV("Total Trip Time: " + tripdisplayCoresummary.TotalTripTime));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Total Distance: " + tripdisplayCoresummary.TotalDistance));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Average Speed: " + tripdisplayCoresummary.AverageSpeed));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Count: " + tripdisplayCoresummary.CountTripReport));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV("Last Trip Report: " + tripdisplayCoresummary.LastTripReport));
                        sw.Write(",");
                        sw.WriteLine(Utilities.EscapeForCSV("Last Trip Report Duration: " + tripdisplayCoresummary.LastTripReportDuration));

                        // The list is used as is. Null and empty lists both skip the detail
                        // header, leaving only the summary row and the blank line.
                        List<LocationReportTripDetails> list = tripdisplayCoresummary.LocationReportTripDetails;

                        if (list != null && list.Count > 0)
                        {
                           

                            sw.Write("Start Date/Time");
                            sw.Write(",");
                            sw.Write("End Date/Time");
                            sw.Write(",");
                            sw.Write("Trip Time");
                            sw.Write(",");
                            sw.Write("Trip Distance (km)");
                            sw.Write(",");
                            sw.Write("Avg Speed (kph)");
                            sw.Write(",");
                            sw.Write("Start Location");
                            sw.Write(",");
                            sw.Write("End Location");
                            sw.Write(",");
                            sw.Write("Start Latitude");
                            sw.Write(",");
                            sw.Write("Start Longitude");
                            sw.Write(",");
                            sw.Write("End Latitude");
                            sw.Write(",");
                            sw.WriteLine("End Longitude");


                            foreach (LocationReportTripDetails trip in list)
                            {
                                
                                // Uses the ActualDT start and end values. A null one becomes an
                                // empty cell through the "" concatenation.
                                sw.Write(Utilities.EscapeForCSV(trip.StartDateTime_ActualDT+""));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.EndDateTime_ActualDT+""));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.TripTimeSpan+""));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.TripDistance+""));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.AverageSpeed+""));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.StartLocation));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.EndLocation));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.StartLatitude));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.StartLongitude));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trip.EndLatitude));
                                sw.Write(",");
                                sw.WriteLine(Utilities.EscapeForCSV(trip.EndLongitude));
                            }
                        }

                        sw.WriteLine();

                    }

                    sw.Close();

                    //convert to xlsx
                    CreateXLSXFromCSV(sFileName + ".csv", sFileName, "Trip Summary",false);

                    //open xlsx file
                    if (System.IO.File.Exists(sFileName))
                    {
                        try
                        {
                            var proc = new System.Diagnostics.Process
                            {
                                StartInfo = new System.Diagnostics.ProcessStartInfo(sFileName)
                            };
                            proc.Start();
                        }
                        catch (Exception exc)
                        {
                            this.objMainLogging.Error("An error occurred opening exported file at MainWindow.ExportTripMonitoringSummary " + exc.Message + exc.StackTrace);
                        }
                    }


                }
                else
                {
                    System.Windows.MessageBox.Show(this.FindResource("NoDataToExport").ToString(), this.FindResource("ExportToFile").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception exc)
            {
                // Errors are logged with their stack trace and shown to the user, and the export
                // returns normally afterwards.
                this.objMainLogging.Error("An error occurred at MainWindow.ExportTripMonitoringSummary: " + exc.Message + exc.StackTrace);
                System.Windows.MessageBox.Show("An error occured while exporting. Please see the logs for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (sw != null)
                    sw.Dispose();
            }
        }


        #endregion


        }
}
