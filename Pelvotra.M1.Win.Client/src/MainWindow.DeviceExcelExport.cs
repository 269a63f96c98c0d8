/*
 * Exports location reports for devices or assets to CSV files and converts them to Excel workbooks
 * with EPPlus, plus an .xls copy via NPOI when configured. A button click stores the chosen path
 * in sFileNameExport, starts a BackgroundWorker whose DoWork handler depends on the button and the
 * selected tab, and shows a modal GeneralProgress dialog. The matching RunWorkerCompleted handler
 * closes that dialog, then either opens the file or reports the error. DoWork reads the shared
 * filter fields, writes CSVs through ExportAssetDeviceReports or ExportCheckedDevicesReports, and
 * loads them into worksheets through the CreateXLSXFromCSV overloads; the
 * addheaderstoexportedreports setting adds separate header CSVs.
 */
namespace Pelvotra.M1.Win.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Pelvotra.M1.Communication;
    using Pelvotra.M1.Core;
    using Pelvotra.M1.Security;
    using Pelvotra.M1.Win.Client;
    using System.IO;
    using System.Diagnostics;
    using System.Windows.Threading;
    using System.Windows.Controls;
    using NLog;
    using System.Windows.Input;
    using Xceed.Wpf.DataGrid;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.ServiceModel;
    using Pelvotra.M1.Win.Client.MiveRio;
    using LocationReport = Pelvotra.M1.Core.LocationReport;
    using Zone = Pelvotra.M1.Core.Zone;
    using System.Xml.Serialization;
    using System.Windows.Controls.DataVisualization.Charting;
    using OfficeOpenXml;
    using OfficeOpenXml.Drawing;
    using OfficeOpenXml.Drawing.Chart;
    using OfficeOpenXml.Style;
    using OfficeOpenXml.FormulaParsing.ExpressionGraph;
    using OfficeOpenXml.Table;
    using System.Windows.Controls.DataVisualization.Toolkit;
    using System.Text;
    using NPOI;
    using NPOI.HPSF;
    using NPOI.HSSF.UserModel;
    using NPOI.POIFS.FileSystem;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;

    using System.Data;
    using System.Data.SqlClient;
    using GMap.NET;
    using GMap.NET.WindowsPresentation;

    /// <summary>
    /// Main window class for BraviRa
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Do an incremental export with a list of single
        /// device information.
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="exportedDeviceData"></param>
        private void ExportIncrementalDevicesReports(string sFileName, ExportedDeviceData exportedDeviceData)
        {
            // sw and zoneClient are declared outside the try so the finally block can close both,
            // whether the export finishes, stops early or throws.
            StreamWriter sw = null;
            Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient zoneClient = null;
            try
            {
                // error counters to stop exporting after too many failed reports
                int nMaxErrorCount = 0;
                int nAllowedMaxErrorCount = 10;

                // The second argument opens the file in append mode, so each call adds its block
                // after whatever earlier calls wrote to sFileName + ".csv". The checked-device
                // export relies on this: it deletes the old file once, then gathers every device
                // into one CSV.
                sw = new StreamWriter(sFileName + ".csv", true, Encoding.UTF8);

                // retrieve headers as well as location report data
                List<string> exportArgsHeaderData = exportedDeviceData.Headers;
                // Headers are written one per line before the column row, and each LocationReport
                // becomes one CSV row. A null list throws inside the outer try, which logs the
                // error and rethrows it.
                List<LocationReport> exportArgsLocRepDatas = exportedDeviceData.LocationReports;

                // retrieves zone list since the proper zone report type takes it.
                EndpointAddress zoneEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                BasicHttpBinding zoneBasicHttpBinding = new BasicHttpBinding();
                zoneBasicHttpBinding.ReceiveTimeout = new TimeSpan(24, 0, 0);
                zoneBasicHttpBinding.SendTimeout = new TimeSpan(24, 0, 0);
                zoneBasicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
                zoneBasicHttpBinding.UseDefaultWebProxy = true;
                zoneBasicHttpBinding.TextEncoding = Encoding.UTF8;
                zoneBasicHttpBinding.MaxBufferSize = 2147483647;
                zoneBasicHttpBinding.MaxReceivedMessageSize = 2147483647;

                // One client is created per call and reused for every zone lookup in the loop
                // below. It is closed in the finally block through Utilities.CloseClients.
                zoneClient = new Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient(zoneBasicHttpBinding, zoneEndpointAddress);

                // write headers
                foreach (string sHeader in exportArgsHeaderData)
                {
                    sw.Write(sHeader);
                    sw.WriteLine();
                }

                // The blank line separates the free-form header lines from the column row. The
                // column row has 23 columns, and each report row below is laid out to fill those
                // same 23 positions in this order.
                sw.WriteLine();
                // FindResource throws when a resource key is missing, which ends the whole export
                // through the outer catch before any report row is written.
                sw.Write(FindResource("DeviceName").ToString());
                sw.Write(",");
                sw.Write("SequenceNo");
                sw.Write(",");
                sw.Write("Received");
                sw.Write(",");
                sw.Write(FindResource("ExportColDateTime").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColReportType").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColAlertStatus").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColAlertComments").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColLocStart").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColCoordStartLat").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColCoordStartLong").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColMovDirection").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColMovSpeed").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColEndLocation").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColEndCoordLat").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColEndCoordLong").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColStartTime").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColEndTime").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColTripTotalTime").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColTripIdleTime").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColTripDistance").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColTripMaxSpeed").ToString());
                sw.Write(",");
                sw.Write(FindResource("ExportColTripAvgSpeed").ToString());
                sw.Write(",");
                sw.WriteLine(FindResource("ExportColOtherInfo").ToString());

                // write columns.      
                int nLocRepCount = exportArgsLocRepDatas.Count();

                int ctr = 0;

                // Stays empty when DeviceCore is null, so every row still begins with a device
                // name column, blank in that case.
                string sDeviceName = "";

                if (exportedDeviceData.DeviceCore != null)
                {
                    sDeviceName = exportedDeviceData.DeviceCore.Name;
                }

                nMaxErrorCount = 0;

                foreach (LocationReport lrCur in exportArgsLocRepDatas)
                {
                    try
                    {
                        // Columns 1 to 4 hold the device name, sequence, received time and actual
                        // time. DateTime_Received and DateTime_Actual are read with .Value, so a
                        // report missing either time throws here. That report lands in the
                        // per-report catch and counts toward the error limit.
                        sw.Write(Utilities.EscapeForCSV(sDeviceName));
                        sw.Write(",");
                        sw.Write(lrCur.Sequence);
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV(lrCur.DateTime_Received.Value.ToString()));
                        sw.Write(",");
                        sw.Write(Utilities.EscapeForCSV(lrCur.DateTime_Actual.Value.ToString()));
                        sw.Write(",");

                        // For Type 16 the report-type column (column 5) also names the zone. The
                        // zone transaction for this report ID is fetched from the service, and its
                        // ZoneID is looked up in the zoneList field. Example: HeaderString
                        // "Entered" with a matching zone named "Depot" gives "Entered (Depot) ",
                        // including the trailing space. With no transaction, or no matching zone,
                        // only HeaderString is written.
                        if (lrCur.Type == 16)
                        {
                            // This makes one service call per Type-16 report, on the worker
                            // thread. A failing call throws into the per-report catch, so it costs
                            // that row rather than ending the export.
                            RL_Zone_LocationReport_Transaction zoneTrans = zoneClient.GetSingleZoneTransaction(lrCur.ID);

                            if (zoneTrans != null)
                            {
                                Zone zoneCur = zoneList.Where(z => z.ID == zoneTrans.ZoneID).FirstOrDefault();

                                sw.Write(Utilities.EscapeForCSV(zoneCur != null ? lrCur.HeaderString + " (" + zoneCur.ZoneName + ") " : lrCur.HeaderString));
                            }
                            else
                            {
                                sw.Write(Utilities.EscapeForCSV(lrCur.HeaderString));
                            }
                        }
                        else
                        {
                          sw.Write(Utilities.EscapeForCSV(lrCur.HeaderString));
                        }

                        sw.Write(",");

                        // write Location Alerted report value.
                        if (lrCur.AlertFlag == true && lrCur.AlertFlag != null)
                        {
                            sw.Write("Not Confirmed");
                        }
                        else if (lrCur.AlertFlag == false && lrCur.AlertFlag != null)
                        {
                            sw.Write("Confirmed");
                        }
                        sw.Write(",");

                        // The alert comments column (7) carries OtherInfo only for reports that
                        // have an alert flag; every other report leaves it empty.
                        if (lrCur.AlertFlag != null)
                        {
                            sw.Write(Utilities.EscapeForCSV(lrCur.OtherInfo));
                        }

                        sw.Write(",");

                        // Each case is meant to fill columns 8 to 23, from location start to other
                        // info, so the row keeps the 23-column layout of the title row. A case
                        // that writes only a line break leaves the row with its first seven values
                        // and an empty eighth field.
                        switch (lrCur.Type)
                        {
                            // Trip report
                            case 1:
                                // The trip row uses the first entry of TripReports, so an empty
                                // list throws into the per-report catch. Landmarks, times and
                                // durations are read from the TripReportDisplay wrapper.
                                TripReportDisplay trDisp = new TripReportDisplay();
                                trDisp.TripReportCore = lrCur.TripReports[0];

                                String tripStart_Lat = "",
                                        tripStart_Long = "",
                                        tripEnd_Lat = "",
                                        tripEnd_Long = "",
                                        tripDistance = "",
                                        tripMaxSpeed = "",
                                        tripAvgSpeed = "";

                                // TripReportCore is checked only after the assignment, so a null
                                // first entry still produces a row. In that row the coordinate,
                                // distance and speed columns are blank, because the strings above
                                // default to empty. Null coordinates likewise print as empty
                                // fields instead of failing.
                                if (trDisp.TripReportCore != null)
                                {
                                    tripStart_Lat = trDisp.TripReportCore.Start_Latitude == null ? "" : trDisp.TripReportCore.Start_Latitude.ToString();
                                    tripStart_Long = trDisp.TripReportCore.Start_Longitude == null ? "" : trDisp.TripReportCore.Start_Longitude.ToString();
                                    tripEnd_Lat = trDisp.TripReportCore.End_Latitude == null ? "" : trDisp.TripReportCore.End_Latitude.ToString();
                                    tripEnd_Long = trDisp.TripReportCore.End_Longitude == null ? "" : trDisp.TripReportCore.End_Longitude.ToString();
                                    tripDistance = trDisp.Trip_Distance.ToString();
                                    tripMaxSpeed = trDisp.Max_Speed.ToString();
                                    tripAvgSpeed = trDisp.Avg_Speed.ToString();
                                }

                                sw.Write(Utilities.EscapeForCSV(trDisp.Start_LandmarkDisplay));
                                sw.Write(",");
                                sw.Write(tripStart_Lat);
                                sw.Write(",");
                                sw.Write(tripStart_Long);
                                sw.Write(",");
                                // Columns 8 to 10 hold the start location, latitude and longitude.
                                // These two extra commas leave the direction and speed columns (11
                                // and 12) empty, so the end location lands in column 13.
                                sw.Write(",");
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trDisp.End_LandmarkDisplay));
                                sw.Write(",");
                                sw.Write(tripEnd_Lat);
                                sw.Write(",");
                                sw.Write(tripEnd_Long);
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trDisp.Start_Time));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trDisp.End_Time));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trDisp.Trip_TimeDisplay));
                                sw.Write(",");
                                sw.Write(Utilities.EscapeForCSV(trDisp.Idle_TimeDisplay));
                                sw.Write(",");
                                sw.Write(tripDistance);
                                sw.Write(",");
                                sw.Write(tripMaxSpeed);
                                sw.Write(",");
                                sw.Write(tripAvgSpeed);
                                // Columns 13 to 22 hold end location, end coordinates, start and
                                // end time, trip time, idle time, distance, maximum speed and
                                // average speed. This last comma closes column 22, so the line
                                // break ends an empty column 23, the other-info column.
                                sw.Write(",");
                                sw.WriteLine(string.Empty);

                                break;
                            // Info Report   
                            case 0:
                                // only export Info Report if not set otherwise.
                                if (!bExcludeInfoReports)
                                {
                                    InfoReportDisplay infoRepDisp = new InfoReportDisplay();
                                    // An empty InfoReports list throws here into the per-report
                                    // catch, as with trip reports.
                                    infoRepDisp.InfoReportCore = lrCur.InfoReports[0];

                                    // The 15 commas step from column 8 to column 23 (8 + 15 = 23),
                                    // so the info details land in the other-info column. Their
                                    // "\r\n" pairs are removed to keep one report on one CSV line.
                                    sw.Write(",,,,,,,,,,,,,,,");
                                    sw.WriteLine(Utilities.EscapeForCSV(infoRepDisp.InfoDetails.Replace("\r\n", "")));
                                }
                                else
                                {
                                    // With info reports excluded, the row still keeps device,
                                    // sequence, times, report type and alert columns, and simply
                                    // ends after column 7.
                                    sw.WriteLine(string.Empty);
                                }

                                break;
                            // Other reports 
                            default:

                                // Other report types take their location from the first
                                // MainReports entry, or otherwise from the first
                                // M2M_ReportCompacts entry. With neither, the row ends after
                                // column 7. Both lists are read through Count, so a null list
                                // throws into the per-report catch.
                                if (lrCur.MainReports.Count > 0)
                                {
                                    MainReportDisplay mainRepDisp = new MainReportDisplay();
                                    mainRepDisp.MainReportCore = lrCur.MainReports[0];

                                    sw.Write(Utilities.EscapeForCSV(mainRepDisp.LandmarkDisplay));
                                    sw.Write(",");
                                    // Latitude and longitude go to columns 9 and 10, direction to
                                    // 11 and speed to 12. A null direction leaves column 11 empty.
                                    sw.Write(mainRepDisp.MainReportCore.Latitude.ToString());
                                    sw.Write(",");
                                    sw.Write(mainRepDisp.MainReportCore.Longitude.ToString());
                                    sw.Write(",");
                                    if (mainRepDisp.Direction != null)
                                    {
                                        sw.Write(Utilities.EscapeForCSV(mainRepDisp.Direction));
                                    }
                                    sw.Write(",");
                                    if (mainRepDisp.Speed.ToString() != null)
                                    {
                                        sw.Write(mainRepDisp.Speed.ToString());
                                    }
                                    // Eleven commas follow the speed. The first closes column 12,
                                    // and ten more leave columns 13 to 22 empty, so the line break
                                    // ends an empty column 23.
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.WriteLine(string.Empty);
                                }
                                else if (lrCur.M2M_ReportCompacts.Count > 0)
                                {
                                    // Uses the same column layout as the MainReports branch, with
                                    // the direction taken from DirectionDisplay.
                                    M2MReportDisplay m2mRepDisp = new M2MReportDisplay();
                                    m2mRepDisp.M2MReportCore = lrCur.M2M_ReportCompacts[0];

                                    sw.Write(Utilities.EscapeForCSV(m2mRepDisp.LandmarkDisplay));
                                    sw.Write(",");
                                    sw.Write(m2mRepDisp.M2MReportCore.Latitude.ToString());
                                    sw.Write(",");
                                    sw.Write(m2mRepDisp.M2MReportCore.Longitude.ToString());
                                    sw.Write(",");
                                    if (m2mRepDisp.DirectionDisplay != null)
                                    {
                                        sw.Write(Utilities.EscapeForCSV(m2mRepDisp.DirectionDisplay));
                                    }
                                    sw.Write(",");
                                    if (m2mRepDisp.Speed.ToString() != null)
                                    {
                                        sw.Write(m2mRepDisp.Speed.ToString());
                                    }
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.Write(",");
                                    sw.WriteLine(string.Empty);

                                }
                                else
                                {
                                    sw.WriteLine(string.Empty);
                                }

                                break;
                        }

                        ctr++;
                    }
                    catch (Exception ex)
                    {
                        // A failed report is logged and counted, and its partly written row is
                        // ended with a line break so the next report starts on a new line. Any
                        // fields already written for it stay in the file.
                        objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports Ex5. " + ex.Message);
                        nMaxErrorCount++;
                        sw.WriteLine(string.Empty);
                    }

                    // The check runs after every report, success or failure, so the export stops
                    // once ten reports have failed. Reports after that point are not written, but
                    // the file still gets its closing blank line.
                    if (nMaxErrorCount >= nAllowedMaxErrorCount)
                    {
                        break;
                    }
                }

                // The trailing blank line separates this device's block from the next block
                // appended to the same CSV.
                sw.WriteLine(string.Empty);
                sw.Close();

            }
            catch (Exception ex)
            {
                // Failures outside the per-report handling, such as opening the CSV or building
                // the client, are logged and rethrown to the caller.
                objMainLogging.Error("An error occurred at MainWindow.ExportIncrementalDevicesReports. " + ex.Message);
                throw ex;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }

                // Runs on every path, so the zone client is closed even when the export fails. It
                // receives null if the client was never created.
                Utilities.CloseClients(zoneClient);
            }
        }

        /// <summary>
        /// This method will write data in csv to a new xlsx file.
        /// If header csv is specified, data will be inserted at A9 and header will be at A1.
        /// If you only want to have data from csv, simply pass in null to sCSVFileNameHeader
        /// </summary>
        /// <param name="sCSVFileName"></param>
        /// <param name="sXLSXFileName"></param>
        /// <param name="sDeviceName"></param>
        /// <returns></returns>
        private void CreateXLSXFromCSV(string sCSVFileName, string sXLSXFileName, string sDeviceName)
        {
            // Data-only conversion: there is no header CSV, and the first CSV row becomes the
            // table headings.
            CreateXLSXFromCSV(null, sCSVFileName, sXLSXFileName, sDeviceName, true);
        }

        /// <summary>
        /// This method will write data in csv to a new xlsx file.
        /// If header csv is specified, data will be inserted at A9 and header will be at A1.
        /// If you only want to have data from csv, simply pass in null to sCSVFileNameHeader
        /// </summary>
        /// <param name="sCSVFileNameHeader"></param>
        /// <param name="sCSVFileName"></param>
        /// <param name="sXLSXFileName"></param>
        /// <param name="sDeviceName"></param>
        private void CreateXLSXFromCSV(string sCSVFileNameHeader, string sCSVFileName, string sXLSXFileName, string sDeviceName)
        {
            // Header plus content conversion, with the content's first row used as table headings.
            CreateXLSXFromCSV(sCSVFileNameHeader, sCSVFileName, sXLSXFileName, sDeviceName, true);
        }


        private void CreateXLSXFromCSV(string sCSVFileName, string sXLSXFileName, string sDeviceName, Boolean isFirstRowHeader)
        {
            // Data-only conversion where the caller decides whether the first CSV row becomes the
            // table headings.
            CreateXLSXFromCSV(null, sCSVFileName, sXLSXFileName, sDeviceName, isFirstRowHeader);
        }
        /// <summary>
        /// This method will write data in csv to a new xlsx file.
        /// If header csv is specified, data will be inserted at A9 and header will be at A1.
        /// If you only want to have data from csv, simply pass in null to sCSVFileNameHeader
        /// </summary>
        /// <param name="sCSVFileNameHeader"></param>
        /// <param name="sCSVFileName"></param>
        /// <param name="sXLSXFileName"></param>
        /// <param name="sDeviceName"></param>
        /// <param name="isFirstRowHeader"></param>
        private void CreateXLSXFromCSV(string sCSVFileNameHeader, string sCSVFileName, string sXLSXFileName, string sDeviceName, Boolean isFirstRowHeader)
        {
            try
            {
                // The package stays in memory until SaveAs writes it to sXLSXFileName. If loading
                // a CSV throws, SaveAs is never reached and no workbook is written.
                ExcelPackage xlsPackage = new ExcelPackage();
                CreateXLSXFromCSV(sCSVFileNameHeader, sCSVFileName, sXLSXFileName, sDeviceName, xlsPackage, isFirstRowHeader);

                //created named-styles
                var dateStyleName = xlsPackage.Workbook.Styles.CreateNamedStyle("TableDate");
                dateStyleName.Style.Numberformat.Format = "YYYY/MM/DD";
                
                var numberStyleName = xlsPackage.Workbook.Styles.CreateNamedStyle("TableNumber");
                numberStyleName.Style.Numberformat.Format = "###0.00000";

                xlsPackage.SaveAs(new FileInfo(sXLSXFileName));
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so a BackgroundWorker caller receives them as
                // e.Error in its completion handler.
                objMainLogging.Error("An error occurred at MainWindow.CreateXLSXFromCSV. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Create xlsx from a csv content string. It accepts
        /// the excelpackage in argument and adds a work sheet
        /// to the excel doc.
        /// </summary>
        /// <param name="sCSVFileNameHeader"></param>
        /// <param name="sCSVFileName"></param>
        /// <param name="sXLSXFileName"></param>
        /// <param name="sDeviceName"></param>
        /// <param name="xlsPackage"></param>
        private void CreateXLSXFromCSV(string sCSVFileNameHeader, string sCSVFileName, string sXLSXFileName, string sDeviceName, ExcelPackage xlsPackage)
        {
            // Adds one worksheet to a package owned by the caller, using the content's first row
            // as headings. The caller must save the package itself.
            CreateXLSXFromCSV(sCSVFileNameHeader, sCSVFileName, sXLSXFileName, sDeviceName, xlsPackage, true);
        }


        /// <summary>
        /// Create xlsx from a csv content string. Can specify if
        /// the first row is a header or not
        /// </summary>
        /// <param name="sCSVFileNameHeader"></param>
        /// <param name="sCSVFileName"></param>
        /// <param name="sXLSXFileName"></param>
        /// <param name="sDeviceName"></param>
        /// <param name="xlsPackage"></param>
        /// <param name="isFirstRowHeader"></param>
        private void CreateXLSXFromCSV(string sCSVFileNameHeader, string sCSVFileName, string sXLSXFileName, string sDeviceName, ExcelPackage xlsPackage, Boolean isFirstRowHeader)
        {
            try
            {
                // The sheet is named sDeviceName. EPPlus needs sheet names to be unique within a
                // package, so a second sheet with an existing name cannot be added and the
                // exception goes to the caller.
                ExcelWorksheet xlsSheetDevice = xlsPackage.Workbook.Worksheets.Add(sDeviceName);
                // Commas split fields, and double quotes enclose fields that contain commas or
                // quotes.
                ExcelTextFormat xlsTextFormat = new ExcelTextFormat();
                xlsTextFormat.Delimiter = ',';
                xlsTextFormat.TextQualifier = '"';

                String strExportStartingCell = "A1";

                //Check if header CSV file exists, then generate header xlsx and append data in sCSVFileName to xlsx after.
                if (!string.IsNullOrEmpty(sCSVFileNameHeader))
                {
                    // The header CSV is loaded at A1 without a heading row. The content always
                    // starts at A9, so the header file must fit in rows 1 to 8 to stay clear of
                    // it. Each LoadFromText call creates its own table styled Medium28.
                    xlsSheetDevice.Cells["A1"].LoadFromText(new FileInfo(sCSVFileNameHeader), xlsTextFormat, OfficeOpenXml.Table.TableStyles.Medium28, false);
                    strExportStartingCell = "A9";
                }

                xlsSheetDevice.Cells[strExportStartingCell].LoadFromText(new FileInfo(sCSVFileName), xlsTextFormat, OfficeOpenXml.Table.TableStyles.Medium28, isFirstRowHeader);
                // Dimension.Address spans every used cell from both loads, so column widths fit
                // the header and the content together.
                xlsSheetDevice.Cells[xlsSheetDevice.Dimension.Address].AutoFitColumns();

            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.CreateXLSXFromCSV xlsPackage: " + ex.Message);
                throw ex;
            }
        }


        /// <summary>
        /// Create an .xls from a .csv. Uses the NPOI api to achieve this.
        /// </summary>
        /// <param name="sCSVFileName"></param>
        /// <param name="sXLSFileName"></param>
        /// <param name="sDeviceName"></param>
        private void CreateXLSFromCSV(string sCSVFileName, string sXLSFileName, string sDeviceName)
        {
            // The .xls copy is made only when the app setting export_create_xls is exactly "1". A
            // missing or different value makes this method do nothing.
            if (System.Configuration.ConfigurationManager.AppSettings["export_create_xls"] != null)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["export_create_xls"] == "1")
                {
                    try
                    {
                        IEnumerable<string[]> valuesFromCSV = null;

                        // When the CSV file does not exist, valuesFromCSV stays null and is still
                        // passed to ConvertWithNPOI.
                        if (File.Exists(sCSVFileName))
                        {
                            valuesFromCSV = NPOIUtilities.ReadCsv(sCSVFileName, ',');
                        }

                        NPOIUtilities.ConvertWithNPOI(sXLSFileName, sDeviceName, valuesFromCSV);
                    }
                    catch (Exception ex)
                    {
                        objMainLogging.Error("An error occurred at MainWindow.CreateXLSFromCSV. " + ex.Message);
                        throw ex;
                    }
                }
            }
        }


        /// <summary>
        /// Adds a worksheet named sheetName, fills it from flat header and data lists, and returns
        /// it. The caller owns the package and must save it.
        /// </summary>
        private ExcelWorksheet CreateXLSXSheet(ExcelPackage xlsPackage, string sheetName, List<object> headers, List<object> data)
        {

            ExcelWorksheet wsStatistics = xlsPackage.Workbook.Worksheets.Add(sheetName);

            // iExcelHeaderColumn holds the current row number and iExcelColumn the current column,
            // both 1-based. An Environment.NewLine entry in either list ends the row; any other
            // entry fills the next cell to the right.
            int iExcelHeaderColumn = 1;
            int iExcelColumn = 1;

            foreach (object header in headers)
            {
                string strExcelColumnAddress = GetExcelCellAddress(iExcelColumn, iExcelHeaderColumn);

                // Equals is called on each entry, so neither list may contain null.
                if (header.Equals(Environment.NewLine))
                {
                    iExcelColumn = 1;
                    iExcelHeaderColumn++;
                }
                else
                {
                    wsStatistics.Cells[strExcelColumnAddress].Value = header;
                    iExcelColumn++;
                }
            }

            // Data starts on the row after the current one, so headers that end with NewLine leave
            // one blank row. Example: headers ["Name","Total"] fill A1 and B1, and the row moves
            // to 2. Data ["x", 5, NewLine, "y"] then gives A2 = x, B2 = 5 and A3 = y. Headers
            // ["Name", NewLine] would start the data on row 3.
            iExcelHeaderColumn++;
            iExcelColumn = 1;

            foreach (object itemData in data)
            {
                string strExcelColumnAddress = GetExcelCellAddress(iExcelColumn, iExcelHeaderColumn);

                if (itemData.Equals(Environment.NewLine))
                {
                    iExcelColumn = 1;
                    iExcelHeaderColumn++;
                }
                else
                {
                    if (itemData is DateTime)
                    {
                        var xlDatetime = (DateTime)itemData;
                        
                        // A DateTime becomes a formula that adds DATEVALUE and TIMEVALUE of the
                        // same "yyyy-MM-dd HH:mm:ss" text, giving Excel's date serial plus its
                        // time fraction. The number format then displays both date and time. All
                        // other values are stored as they are.
                        wsStatistics.Cells[strExcelColumnAddress].Formula = String.Format("=DATEVALUE(\"{0}\")+TIMEVALUE(\"{0}\")", xlDatetime.ToString("yyyy-MM-dd HH:mm:ss"));
                        wsStatistics.Cells[strExcelColumnAddress].Style.Numberformat.Format = "yyyy-mm-dd hh:mm:ss";
                        iExcelColumn++;
                    }
                    else
                    {
                        wsStatistics.Cells[strExcelColumnAddress].Value = itemData;
                        iExcelColumn++;
                    }
                }

            }

            return wsStatistics;
        }

        private string GetExcelCellAddress(int columnNumber, int row)
        {
            // Example: column 3 and row 5 give "C5".
            return GetExcelColumnName(columnNumber) + row;
        }

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26, where A is 1 and Z is
        /// 26 and there is no zero digit. Example 28: modifier (27 % 26) = 1 gives "B", and
        /// dividend becomes (28 - 1) / 26 = 1. Then modifier 0 gives "A" and dividend 0, so the
        /// result is "AB". Example 26: modifier 25 gives "Z" and dividend (26 - 25) / 26 = 0, so
        /// the result is "Z". Zero or a negative number returns an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;

            while (dividend > 0)
            {
                int modifier = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modifier).ToString() + columnName;
                dividend = (dividend - modifier) / 26;
            }

            return columnName;

        }

        /// <summary>
        /// Export Device Report Button has been pressed.
        /// </summary>
        private void h_btnExportDeviceReport_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than btnExportCheckedDevice exports the single device or asset
            // currently selected. The checked-device button instead exports every checked entry.
            if (sender != btnExportCheckedDevice)
            {
                SaveFileDialog svFileDialogDevice = new SaveFileDialog();
                svFileDialogDevice.Filter = "Excel 2007/2010 (*.xlsx)|*.xlsx";

                // The wait cursor is set before the save dialog. It is reset to the arrow at the
                // end of the method, after the modal progress dialog closes or the save dialog is
                // cancelled.
                this.Cursor = System.Windows.Input.Cursors.Wait;

                if (svFileDialogDevice.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    String sFileName = svFileDialogDevice.FileName;

                    // sFileNameExport is shared with the DoWork and RunWorkerCompleted handlers.
                    // It holds the .xlsx path, and the CSV and temporary files are named by adding
                    // suffixes to it.
                    sFileNameExport = sFileName;

                    // Each click creates a new worker. RunWorkerAsync must be called before the
                    // modal ShowDialog below, because ShowDialog blocks this method until
                    // RunWorkerCompleted closes the dialog.
                    BackgroundWorker bwExportDevice = new BackgroundWorker();

                    //Ininitalize dialog.
                    genProgressDialog = new GeneralProgress();
                    genProgressDialog.Owner = this;

                    //Check which device to export.
                    if (bIsTabPelvotraSelected == true)
                    {
                        //Device Export procedure.
                        bwExportDevice.DoWork += new DoWorkEventHandler(h_DevicebwExportDevice_DoWork);
                        // The device tab uses the device handlers. Otherwise the asset handlers
                        // export selectedTreeItem, and nothing starts when no tree item is
                        // selected.
                        bwExportDevice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_DevicebwExportDevice_RunWorkerCompleted);
                        bwExportDevice.RunWorkerAsync();
                    }
                    else
                    {
                        if (selectedTreeItem != null)
                        {
                            bwExportDevice.DoWork += new DoWorkEventHandler(h_AssetbwExportDevice_DoWork);
                            bwExportDevice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_AssetbwExportDevice_RunWorkerCompleted);
                            bwExportDevice.RunWorkerAsync();
                        }
                    }

                    // Uses the same condition as the branches above, so the modal dialog opens
                    // only when a worker was started; otherwise nothing would ever close it.
                    if (bIsTabPelvotraSelected == true || selectedTreeItem != null)
                    {
                        genProgressDialog.ShowDialog();
                    }
                }

            }
            else if (sender == btnExportCheckedDevice)
            {
                SaveFileDialog svFileDialogDevice = new SaveFileDialog();
                svFileDialogDevice.Filter = "Excel 2007/2010 (*.xlsx)|*.xlsx";

                // Collects the IDs checked in the device list. More than two asks the user to
                // confirm, and answering No returns before the file dialog or any cursor change.
                int[] idList = devAssignedDisplayList.Where(dx => dx.IsChecked == true).Select(dx => dx.ID).ToArray();

                if (idList.Length > 2)
                {
                    if (System.Windows.MessageBox.Show(FindResource("MultipleExport").ToString(), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                this.Cursor = System.Windows.Input.Cursors.Wait;

                if (svFileDialogDevice.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    String sFileName = svFileDialogDevice.FileName;

                    sFileNameExport = sFileName;

                    BackgroundWorker bwExportDevice = new BackgroundWorker();

                    //Ininitalize dialog.
                    genProgressDialog = new GeneralProgress();
                    genProgressDialog.Owner = this;

                    //Check which device to export.
                    if (bIsTabPelvotraSelected == true)
                    {
                        //Device Export procedure.
                        bwExportDevice.DoWork += new DoWorkEventHandler(h_bwCheckedExportDevice_DoWork);
                        // Both tabs wire the same handlers; h_bwCheckedExportDevice_DoWork decides
                        // from the tab which list supplies the checked entries.
                        bwExportDevice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_DevicebwExportDevice_RunWorkerCompleted);
                        bwExportDevice.RunWorkerAsync();
                    }
                    else
                    {
                        bwExportDevice.DoWork += new DoWorkEventHandler(h_bwCheckedExportDevice_DoWork);
                        bwExportDevice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_DevicebwExportDevice_RunWorkerCompleted);
                        bwExportDevice.RunWorkerAsync();
                    }

                    // The dialog is shown unconditionally here, because this branch always starts
                    // a worker.
                    genProgressDialog.ShowDialog();
                }
            }

            // Reached after the progress dialog closes or the save dialog is cancelled.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Do the export process from the list of Pelvotra Asset devices that have been
        /// marked with the check boxes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void h_bwCheckedExportDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            DeviceDisplay[] docDispItemSrc = null;

            // On the device tab, the checked entries of devAssignedDisplayList are exported
            // directly. Otherwise the checked business objects are mapped through DeviceCore.ID to
            // the matching devAssignedDisplayList entries, skipping nulls and objects without a
            // device.
            if (bIsTabPelvotraSelected == true)
            {
                docDispItemSrc = (from dx in devAssignedDisplayList
                                  where dx.IsChecked == true
                                  select dx).ToArray();
            }
            else
            {
                BusinessDisplayObject[] docDispItemsSrc = (from d in bussDisplayList
                                   where d.IsChecked == true
                                   select d).ToArray();

                List<int> deviceIds = docDispItemsSrc.Cast<BusinessDisplayObject>().Where(d => d != null && d.DeviceCore != null).Select(d => d.DeviceCore.ID).ToList();

                docDispItemSrc = (from dx in devAssignedDisplayList
                                  where dx != null && deviceIds.Contains(dx.ID)
                                  select dx).ToArray();
            }

            // Excel Creation and styles attaching.
            ExcelPackage xlsPackage = new ExcelPackage();
            // The package is created up front so header mode can add one worksheet per device and
            // save the workbook once at the end.
            var dateStyleName = xlsPackage.Workbook.Styles.CreateNamedStyle("TableDate");
            dateStyleName.Style.Numberformat.Format = "YYYY/MM/DD";

            var numberStyleName = xlsPackage.Workbook.Styles.CreateNamedStyle("TableNumber");
            numberStyleName.Style.Numberformat.Format = "###0.00000";

            bool _newMethodexport = false;
            // Header mode is on only when addheaderstoexportedreports is "1". A missing value, or
            // any other value, keeps the single-CSV export.
            if (System.Configuration.ConfigurationManager.AppSettings["addheaderstoexportedreports"] != null)
            {
                try
                {
                    _newMethodexport = System.Configuration.ConfigurationManager.AppSettings["addheaderstoexportedreports"].ToString() == "1";
                }
                catch
                {
                    _newMethodexport = false;
                }
            }

            if (_newMethodexport == false)
            {

                try
                {
                    // When nothing is checked, idList is empty and no file is written.
                    int[] idList = docDispItemSrc.Select(dx => dx.ID).ToArray();

                    if ((idList != null) && (idList.Length > 0))
                    {
                        // Without headers, one call writes all checked devices into
                        // sFileNameExport + ".csv". That CSV then becomes the .xlsx at
                        // sFileNameExport and, when configured, an .xls beside it.
                        ExportCheckedDevicesReports(sFileNameExport, dtStartFilter, dtEndFilter, idList, false, nSelectedReportTypeFilter, sLandmarkFilter, bFilterAlertedReportsOnly);

                        // The sheet is named after today's short date with '/' replaced by '-',
                        // since Excel sheet names cannot contain a slash.
                        CreateXLSXFromCSV(sFileNameExport + ".csv", sFileNameExport, DateTime.Now.ToShortDateString().Replace('/', '-'));
                        CreateXLSFromCSV(sFileNameExport + ".csv", sFileNameExport + ".xls", DateTime.Now.ToShortDateString());


                    }
                }
                catch (Exception ex)
                {
                    objMainLogging.Error("An error occurred at MainWindow.h_bwCheckedExportDevice_DoWork No Headers: " + ex.Message);
                    // Rethrowing lets the worker pass the exception to RunWorkerCompleted as
                    // e.Error, which shows it to the user.
                    throw;
                }

                // Skips the header-mode export below; the package created above is not saved in
                // this mode.
                return;
            }


            // In header mode an empty selection skips everything, including the final save.
            if ((docDispItemSrc != null) && (docDispItemSrc.Length > 0))
            {
                // The combined CSV is deleted first because ExportIncrementalDevicesReports
                // appends to it for each device. Otherwise the new blocks would follow those of an
                // earlier export to the same path.
                if (File.Exists(sFileNameExport + ".csv"))
                {
                    File.Delete(sFileNameExport + ".csv");
                }

                foreach (DeviceDisplay devDispCur in docDispItemSrc)
                {
                    // The same temporary names are reused for every device, so both files are
                    // deleted at the end of each iteration before the next device writes them.
                    String sFileNameExportHeaders = sFileNameExport + "_header_temp";
                    String sFileNameExportContent = sFileNameExport + "_content_temp";

                    try
                    {
                        // Each device produces a header CSV and a content CSV. These become one
                        // worksheet named after the device, and the returned data is appended as a
                        // block to the combined CSV.
                        ExportedDeviceData exportArgsDeviceData = ExportAssetDeviceReports(sFileNameExportHeaders, sFileNameExportContent, dtStartFilter, dtEndFilter, devDispCur.ID, false, nSelectedReportTypeFilter, sLandmarkFilter, bFilterAlertedReportsOnly);

                        CreateXLSXFromCSV(sFileNameExportHeaders + ".csv", sFileNameExportContent + ".csv", sFileNameExportHeaders, devDispCur.Name, xlsPackage);

                        ExportIncrementalDevicesReports(sFileNameExport, exportArgsDeviceData);
        
                    }
                    catch (Exception ex)
                    {
                        // A failure for one device is only logged and the loop moves to the next.
                        // The saved workbook and combined CSV may then lack part or all of that
                        // device's data.
                        objMainLogging.Error("An error occurred at MainWindow.h_bwCheckedExportDevice_DoWork with Headers: " + ex.Message + " " + ex.StackTrace);
                    }

                    // first attempt to delete. if file is being used, on, retry again
                    int nMaxRetryAttempts = 0;
                    // A locked file gets up to ten failed delete attempts, one second apart, so it
                    // delays the next device by about ten seconds at most before the loop gives
                    // up. A successful delete ends the loop at the next File.Exists check.
                    int nRetryAttempts = 10;

                    while (File.Exists(sFileNameExportHeaders + ".csv") && (nMaxRetryAttempts < nRetryAttempts))
                    {
                        try
                        {
                            File.Delete(sFileNameExportHeaders + ".csv");
                        }
                        catch (Exception)
                        {

                            // wait a second to free the file.
                            System.Threading.Thread.Sleep(1000);
                            nMaxRetryAttempts++;
                        }
                    }

                    // first attempt to delete. if file is being used, on, retry again
                    nMaxRetryAttempts = 0;

                    while (File.Exists(sFileNameExportContent + ".csv") && (nMaxRetryAttempts < nRetryAttempts))
                    {
                        try
                        {
                            File.Delete(sFileNameExportContent + ".csv");
                        }
                        catch (Exception)
                        {
                            // wait a second to free the file.
                            System.Threading.Thread.Sleep(1000);
                            nMaxRetryAttempts++;
                        }
                    }
                }

                // Save to file.
                xlsPackage.SaveAs(new FileInfo(sFileNameExport));


            }

        }

        /// <summary>
        /// Device Export: when device export thread is fully finished:
        /// - Close genProgressDialog.
        /// - Open the saved file.
        /// </summary>
        void h_AssetbwExportDevice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Close dialog.
            if (genProgressDialog != null)
            {
                // Closing the dialog ends the modal ShowDialog in the click handler, which then
                // restores the cursor.
                genProgressDialog.Close();
            }

            // e.Error carries any exception thrown out of DoWork. It is logged and shown to the
            // user, and the file is not opened.
            if (e.Error != null)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_AssetbwExportDevice_RunWorkerCompleted " + e.Error.Message);
                System.Windows.MessageBox.Show(e.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // On success, a Process is started with the exported path as its file name. A failure
            // to start it is only logged, not shown.
            if (File.Exists(sFileNameExport))
            {
                try
                {
                    Process open = new Process();
                    
                    open.StartInfo = new ProcessStartInfo(sFileNameExport);
                    open.Start();
                }
                catch (Exception ex)
                {
                    objMainLogging.Error("An error occurred at MainWindow.h_AssetbwExportDevice_RunWorkerCompleted " + ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Device Export: device export process.
        /// </summary>
        void h_AssetbwExportDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            // This is the same addheaderstoexportedreports switch as in the checked export: only
            // "1" enables header mode.
            bool _newMethodexport = false;
            if (System.Configuration.ConfigurationManager.AppSettings["addheaderstoexportedreports"] != null)
            {
                try
                {
                    _newMethodexport = System.Configuration.ConfigurationManager.AppSettings["addheaderstoexportedreports"].ToString() == "1";
                }
                catch
                {
                    _newMethodexport = false;
                }
            }

            if (_newMethodexport == false)
            {

                // selectedTreeItem is read here on the worker thread. Without headers, the asset's
                // reports are converted from sFileNameExport + ".csv" into a sheet named after the
                // tree item's display string, plus an .xls copy when configured.
                ExportAssetDeviceReports(sFileNameExport, dtStartFilter, dtEndFilter, selectedTreeItem.AssetCore.ID, true, nSelectedReportTypeFilter, sLandmarkFilter, bFilterAlertedReportsOnly);
                CreateXLSXFromCSV(sFileNameExport + ".csv", sFileNameExport, selectedTreeItem.DisplayString);
                CreateXLSFromCSV(sFileNameExport + ".csv", sFileNameExport + ".xls", selectedTreeItem.DisplayString);

                return;
            }

            // In header mode, the next call reads sFileNameExport + ".csv" as the header CSV and
            // the _temp CSV as the rows. The workbook is saved with the header at A1 and the rows
            // from A9 before the two CSVs are merged.
            String sFileNameExportContent = sFileNameExport + "_temp";

            ExportAssetDeviceReports(sFileNameExport, sFileNameExportContent, dtStartFilter, dtEndFilter, selectedTreeItem.AssetCore.ID, true, nSelectedReportTypeFilter, sLandmarkFilter, bFilterAlertedReportsOnly);

            CreateXLSXFromCSV(sFileNameExport + ".csv", sFileNameExportContent + ".csv", sFileNameExport, selectedTreeItem.DisplayString);


            // Combine both files without the BOM file format twice.
            using (Stream source = File.OpenRead(sFileNameExportContent + ".csv"))
            using (Stream destination = new FileStream(sFileNameExport + ".csv", FileMode.Append, FileAccess.Write, FileShare.None))
            {
                // Skipping the preamble length (three bytes for UTF-8) drops the content file's
                // byte order mark. The combined CSV then has a single mark, at its start from the
                // header file, and the rows follow the header lines.
                source.Position = Encoding.UTF8.GetPreamble().Length;
                source.CopyTo(destination);
            }

            // delete temporary content file
            File.Delete(sFileNameExportContent + ".csv");
        }

        /// <summary>
        /// Device Export: when device export thread is fully finished:
        /// - Close genProgressDialog.
        /// - Open the saved file.
        /// </summary>
        void h_DevicebwExportDevice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Close dialog.
            if (genProgressDialog != null)
            {
                // Same steps as the asset completion handler: close the modal dialog, show any
                // worker error, and otherwise open the exported file.
                genProgressDialog.Close();
            }

            if (e.Error != null)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_DevicebwExportDevice_RunWorkerCompleted " + e.Error.Message);
                System.Windows.MessageBox.Show(e.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Only a file that exists at sFileNameExport is opened. A failure to start it is
            // logged and never shown to the user.
            if (File.Exists(sFileNameExport))
            {
                try
                {
                    Process open = new Process();
                    
                    open.StartInfo = new ProcessStartInfo(sFileNameExport);
                    open.Start();
                }
                catch (Exception ex)
                {
                    objMainLogging.Error("An error occurred at MainWindow.h_DevicebwExportDevice_RunWorkerCompleted " + ex.Message + ex.StackTrace);
                }
            }
        }
    }
}
