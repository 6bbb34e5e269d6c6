/*
 * Wraps one SpreadsheetGear workbook, opened from a template file or created empty, and offers
 * writing, formatting and deletion on it. Cells are addressed by sheet name plus zero-based row
 * and column, by A1 text, or by names defined in the workbook. Sheet-addressed methods resolve the
 * sheet through GetWorksheet and named-range methods through the workbook's Names, so an unknown
 * sheet or name surfaces as ExcelException. Edits stay in memory until Save writes the file.
 */
using System;

namespace Sollavo.Util.Excel.SpreadsheetGear
{
    using System.Collections.Generic;
    using System.Drawing;
    using global::SpreadsheetGear;
    using System.IO;

    using Color = global::SpreadsheetGear.Color;


    public class ExcelGenerator : IExcelInterface
    {
        /// <summary>
        /// Set once by a constructor and shared by every method; all edits go to this workbook
        /// until Save.
        /// </summary>
        private IWorkbook m_workbook = null;

        internal ExcelGenerator(string templateFile)
        {
            // Checking existence first turns a missing template into ExcelException before
            // SpreadsheetGear is asked to open it.
            if (File.Exists(templateFile))
                m_workbook = Factory.GetWorkbook(templateFile);
            else throw new ExcelException("Could not find template file");
        }

        internal ExcelGenerator()
        {
            m_workbook = Factory.GetWorkbook();
        }

        #region Worksheet Management

        public void Save(string filename)
        {
            // FileFormat.Excel8 writes the older binary .xls format.
            m_workbook.SaveAs(filename, FileFormat.Excel8);
        }

        public void CreateWorksheet(string worksheetName)
        {

            m_workbook.Worksheets.Add().Name = worksheetName;
        }

        public void DeleteWorksheet(int worksheetIndex)
        {
            if (m_workbook.Worksheets[worksheetIndex] != null)
                m_workbook.Worksheets[worksheetIndex].Delete();
            else throw new ExcelException("Invalid worksheet index");
        }

        public void DeleteWorksheet(string worksheetName)
        {
            if (m_workbook.Worksheets[worksheetName] != null)
                m_workbook.Worksheets[worksheetName].Delete();
            else throw new ExcelException("Invalid worksheet name");
        }
        #endregion

        public void CenterSpanHeader(string sheetName, int headRowIdx, int columnIdx, int length)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // The range runs from columnIdx to columnIdx + length inclusive, so length 3 at column
            // 2 centres across columns 2 to 5; a length of 0 or 1 changes nothing.
            if (length > 1)
                sheet.Range[headRowIdx, columnIdx, headRowIdx, columnIdx + length].HorizontalAlignment = HAlign.CenterAcrossSelection;


        }
        public void SetColumnWidth(string sheetName, int columnIdx, int headRowIdx, double width)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // ColumnWidth on one cell sets the width of its whole column, so headRowIdx does not
            // change the result.
            sheet.Range[headRowIdx, columnIdx].ColumnWidth = width;

        }

        public void SetCellFontColour(string sheetName, int columnOffset, int rowOffset, global::System.Drawing.Color colour)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // The explicit cast converts the System.Drawing colour into SpreadsheetGear's own
            // colour type.
            sheet.Range[rowOffset, columnOffset].Font.Color = (global::SpreadsheetGear.Drawing.Color)colour;

        }


        public void SetCellFontWeight(string sheetName, int columnOffset, int rowOffset, bool bold)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            sheet.Range[rowOffset, columnOffset].Font.Bold = bold;

        }

        #region In-cell Data Management

        public void SetCellValue(string sheetName, string column, int row, object value)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // Builds an A1 reference, so column "B" with row 3 writes cell B3; here row is
            // one-based, unlike the zero-based integer overload below.
            sheet.Cells[column + row.ToString()].Value = value;
           
        }

        public void SetCellValue(string sheetName, int columnOffset, int rowOffset, object value)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            sheet.Cells[rowOffset, columnOffset].Value = value;

        }

        #region Dynamic Defined Range Management

        public void SetCellValue(string namedRange, object value)
        {
            IRange range = null;
            // Names holds ranges defined in the workbook; a null lookup means the name does not
            // exist.
            if (m_workbook.Names[namedRange] != null)
                range = m_workbook.Names[namedRange].RefersToRange;
            else
                throw new ExcelException("Invalid range name : " + namedRange);

            range.Value = value;
            
        }

        public void SetRowValues(string sheetName, int row, List<string> values)
        {
            int startColumn = 0;

            SetRowValues(sheetName, row, values, startColumn);
        }

        public void SetRowValues(string sheetName, int row, List<string> values, int startColumn)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            int curCol = startColumn;
            // Values go left to right, one column each; with startColumn 2 and three values they
            // fill columns C, D and E. An empty list writes nothing.
            foreach (string value in values)
            {
                sheet.Range[row, curCol].Value = value;
                curCol++;
            }
        }


        public void SetColumnValues(string sheetName, int column, List<string> values, int startRow, bool insert)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // Inserts one cell at the column in each row that gets a value, shifting that row's
            // existing cells right. All writes happen after the inserts.
            if (insert)
                for (int insertRow = startRow; insertRow < startRow + values.Count; insertRow++)
                {
                    sheet.Range[insertRow, column].Insert(InsertShiftDirection.Right);
                }

            // Writes downward from startRow, so startRow 4 with three values fills zero-based rows
            // 4, 5 and 6, the same cells the insert loop opened.
            int curRow = startRow;
            foreach (string value in values)
            {
                sheet.Range[curRow, column].Value = value;
                curRow++;
            }
        }

        /// <summary>
        /// Sets the Cell Values of the Range Name contained in the Keys of the NameValue collection specified
        /// to the values of the corresponding values in the collection
        /// </summary>
        /// <param name="namedRangeValues">Collection of Key = Range Name, Value = Object values</param>
        public void SetCellValues(Dictionary<string, object> namedRangeValues)
        {
            // Entries are written in dictionary order and the first unknown name throws, leaving
            // entries already written in place.
            foreach (KeyValuePair<string, object> nameAndValue in namedRangeValues)
            {
                if (m_workbook.Names[nameAndValue.Key] != null)
                    m_workbook.Names[nameAndValue.Key].RefersToRange.Value = nameAndValue.Value;
                else throw new ExcelException("Invalid range name");
            }
        }
        #endregion

         #endregion

        #region Formatting Management
        /// <summary>
        /// Freeze the header section of the worksheet name passed in so that it remains in view
        /// as the rest of the worksheet content scrolls
        /// </summary>
        /// <param name="sheetName">Existing Worksheet Name</param>
        /// <param name="rowOffset">Offset from A1 to freeze rows after.</param>
        public void FreezeHeader(string sheetName, int rowOffset = 1)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // SplitRows is how many top rows stay fixed; the default 1 keeps the first row visible
            // while scrolling.
            sheet.WindowInfo.SplitRows = rowOffset;
            sheet.WindowInfo.FreezePanes = true;
        }

        public void SetFormat(string sheetName, string range, string formatString)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // range is A1 text, such as B2:D10.
            sheet.Range[range].NumberFormat = formatString;
        }

        public void SetFormat(string sheetName, int columnOffset, int rowOffset, string formatString)
        {
            IWorksheet sheet = GetWorksheet(sheetName);
            // Formats the column from row 0 down to rowOffset inclusive, so column 2 with
            // rowOffset 9 covers C1 to C10.
            sheet.Range[0, columnOffset, rowOffset, columnOffset].NumberFormat = formatString;
        }

        public void AutoSizeColumns(string sheetName, int startColumn, int numberOfColumns, int rows)
        {
            IWorksheet sheet = GetWorksheet(sheetName);

            // Fits columns startColumn through startColumn + numberOfColumns, both inclusive,
            // using content in rows 0 to rows.
            sheet.Range[0, startColumn, rows, startColumn + numberOfColumns].Columns.AutoFit();  
        }

        /// <summary>
        /// Removes the Entire Rows Contained Within the named Range
        /// </summary>
        public void removeRows(string namedRange)
        {
            IRange range = null;
            if (m_workbook.Names[namedRange] != null)
                range = m_workbook.Names[namedRange].RefersToRange;
            else
                throw new ExcelException("Invalid range name : " + namedRange);

            // Deletes every row the named range touches; rows below move up.
            range.EntireRow.Delete();
        }

        public int MaxRows
        {
            get
            {
                int max = -1;
                try
                {
                    // Range spans the whole first sheet, so this gives the sheet's row capacity
                    // rather than the count of used rows.
                    max = m_workbook.Worksheets[0].Range.RowCount;
                }
                catch
                {
                }
                // -1 signals that reading the first sheet threw.
                return max;
            }
        }
        #endregion

        #region Supporting Methods

        private IWorksheet GetWorksheet(string sheetName)
        {
            IWorksheet sheet = null;
            // A null from the name lookup becomes ExcelException, so callers never receive a null
            // sheet.
            if (m_workbook.Worksheets[sheetName] != null)
                sheet = m_workbook.Worksheets[sheetName];
            else
                throw new ExcelException("Invalid worksheet name");

            return sheet;

        } 

        #endregion
    }
}
