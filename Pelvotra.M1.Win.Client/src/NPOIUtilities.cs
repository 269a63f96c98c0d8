/*
 * Turns comma-separated text into an Excel .xls workbook. ReadCsv loads a file and splits each
 * line with SplitExcelRow, and ConvertWithNPOI writes such rows into one worksheet with every cell
 * stored as text. TypeConverter separately maps a string to the first of double, float, long, int,
 * bool or DateTime that parses, or else returns the string itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using NPOI.HSSF.UserModel;

namespace Pelvotra.M1.Win.Client
{
    public class NPOIUtilities
    {
        /// <summary>
        /// type converter
        /// </summary>
        public static class TypeConverter
        {
            public static object TryConvert(string value)
            {
                // Null and empty input both give an empty string, not null.
                if (string.IsNullOrEmpty(value))
                    return string.Empty;

                double doubleValue = 0;

                // NumberStyles.Any with the invariant culture allows thousands separators and
                // parentheses, so "1,234" gives 1234.0 and "(5)" gives -5.0.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out doubleValue))
                    return doubleValue;

                float floatValue = 0;

                if (float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out floatValue))
                    return floatValue;

                long longValue = 0;

                if (long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out longValue))
                    return longValue;

                int intValue = 0;

                if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out intValue))
                    return intValue;

                bool boolValue = false;

                if (bool.TryParse(value, out boolValue))
                    return boolValue;

                DateTime dateTimeValue = DateTime.MinValue;

                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeValue))
                    return dateTimeValue;

                return value;
            }
        }

        public static bool ConvertWithNPOI(string excelFileName, string worksheetName, IEnumerable<string[]> csvLines)
        {
            if (csvLines == null || csvLines.Count() == 0)
                return false;
            // Characters that Excel forbids in sheet names become spaces, and a null name throws
            // here.
            worksheetName = worksheetName.Replace('\\', ' ').Replace('/', ' ').Replace('*', ' ').Replace(':', ' ').Replace('?', ' ').Replace('[', ' ').Replace(']', ' ');
            // A sheet name holds at most 31 characters; a longer one makes CreateSheet throw.
            if (worksheetName.Length > 31)
                worksheetName = worksheetName.Substring(0, 31);

            int intRowIndex = 0;
            int intColumnIndex = 0;

            NPOI.HSSF.UserModel.HSSFWorkbook workbook = NPOI.HSSF.UserModel.HSSFWorkbook.Create(NPOI.HSSF.Model.InternalWorkbook.CreateWorkbook());
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet(worksheetName);
            // Rows and cells are numbered from 0 in input order. An .xls sheet holds at most
            // 65,536 rows and 256 columns.
            foreach (string[] cells in csvLines)
            {
                NPOI.SS.UserModel.IRow row = sheet.CreateRow(intRowIndex);
                intColumnIndex = 0;

                foreach (string cell in cells)
                {
                    // Only leading and trailing quotes and spaces are removed, so a cell of "hi"
                    // becomes hi. A null cell throws.
                    object value = cell.Trim(new char[] { '"', ' ' });
                    row.CreateCell(intColumnIndex).SetCellValue((string)value);
                    intColumnIndex++;
                }

                intRowIndex++;
            }

            // File.Create replaces any existing file, and nothing is written until every row has
            // been built.
            using (FileStream stream = File.Create(excelFileName))
            {
                workbook.Write(stream);
                stream.Close();

                sheet = null;
                workbook = null;
                return true;
            }
        }

        public static IEnumerable<string[]> ReadCsv(string fileName, char delimiter = ',')
        {
            List<string[]> lines = new List<string[]>();

            // Each physical line becomes one row, so a quoted field cannot span lines.
            string[] strRows = File.ReadAllLines(fileName, Encoding.UTF8);

            foreach (string row in strRows)
            {
                var rowline = SplitExcelRow(row);
                lines.Add(rowline.ToArray());
            }

            return lines;
        }

        /// <summary>
        /// Splits one line on commas that sit outside double quotes, drops the quotes, turns a
        /// doubled quote into one, and yields the fields lazily one at a time. Example: 1,"x,
        /// y",say ""hi"" gives three fields: 1, then x, y, then say "hi".
        /// </summary>
        public static IEnumerable<string> SplitExcelRow(string v)
        {
            // Hiding doubled quotes behind a placeholder keeps them from toggling the quoted
            // state. Input that already contains &quot; also comes out as a quote.
            v = v.Replace("\"\"", "&quot;"); //replace encoded double quote with special character as its easier to work with
            bool quoted = false;
            int currStartIndex = 0; // keep track of where we are

            for (int i = 0; i < v.Length; i++) //loop over string
            {
                char currChar = v[i];
                if (currChar == '"') // are we at a quote, needed for commas
                {
                    quoted = !quoted;
                }
                else if (currChar == ',' && !quoted) // if this is a comma and we are not in quote
                {
                    yield return
                        v.Substring(currStartIndex, i - currStartIndex) //grab from currindex to the comma position we are at
                        .Trim()
                        .Replace("\"", "") //remove quote
                        .Replace("&quot;", "\""); // replace that special character back into quote

                    currStartIndex = i + 1; // move index ahead so we can grab the next bit
                }
            }

            // The last field is always emitted, so an empty line gives one empty field and a,
            // gives a followed by an empty field.
            yield return //grab our last bit of string
                v.Substring(currStartIndex, v.Length - currStartIndex)
                .Trim()
                .Replace("\"", "")
                .Replace("&quot;", "\"");
        }
    }
}
