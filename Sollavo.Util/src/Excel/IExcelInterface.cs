/*
 * Declares how a workbook is filled and saved. Worksheets are addressed by name or index, cells by
 * sheet with column and row, or by a named range. Values go in one cell at a time, a row or column
 * at a time, or as a batch of named ranges. Formatting covers fonts, number formats, widths,
 * centred headers and frozen rows, and Save writes the result to a file.
 */
using System.Collections.Generic;

namespace Sollavo.Util.Excel
{
    /// <summary>
    /// A workbook being written: its worksheets, cell values, named ranges and formats.
    /// </summary>
    public interface IExcelInterface
    {
        void Save(string filename);
        void CreateWorksheet(string worksheetName);
        void DeleteWorksheet(int worksheetIndex);
        void DeleteWorksheet(string worksheetName);
        void CenterSpanHeader(string sheetName, int headRowIdx, int columnIdx, int length);
        void SetColumnWidth(string sheetName, int columnIdx, int headRowIdx, double width);
        void SetCellFontColour(string sheetName, int columnOffset, int rowOffset, System.Drawing.Color colour);
        void SetCellFontWeight(string sheetName, int columnOffset, int rowOffset, bool bold);
        /// <summary>
        /// One cell is addressed either by a column given as text with a row, or by column and row
        /// offsets.
        /// </summary>
        void SetCellValue(string sheetName, string column, int row, object value);
        void SetCellValue(string sheetName, int columnOffset, int rowOffset, object value);
        void SetCellValue(string namedRange, object value);
        void SetRowValues(string sheetName, int row, List<string> values);
        void SetRowValues(string sheetName, int row, List<string> values, int startColumn);
        void SetColumnValues(string sheetName, int column, List<string> values, int startRow, bool insert);
        void SetCellValues(Dictionary<string, object> namedRangeValues);
        /// <summary>
        /// Leaving out rowOffset passes 1.
        /// </summary>
        void FreezeHeader(string sheetName, int rowOffset = 1);
        void SetFormat(string sheetName, string range, string formatString);
        void SetFormat(string sheetName, int columnOffset, int rowOffset, string formatString);
        void AutoSizeColumns(string sheetName, int startColumn, int numberOfColumns, int rows);
        /// <summary>
        /// Spelled in lower case unlike the other members; implementers must match that name
        /// exactly.
        /// </summary>
        void removeRows(string namedRange);
        int MaxRows { get; }
    }
}
