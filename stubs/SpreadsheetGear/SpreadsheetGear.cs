// Stand-in for SpreadsheetGear, the commercial spreadsheet library that no registry serves.
// It holds only the members that Sollavo.Util's ExcelGenerator calls and hands the real work to
// NPOI's HSSF workbook (the Excel 97-2003 .xls format).
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace SpreadsheetGear
{
    public enum FileFormat { Excel8 }

    public enum HAlign { CenterAcrossSelection }

    public enum InsertShiftDirection { Right }

    /// <summary>
    /// A colour as the workbook keeps it.
    /// </summary>
    public struct Color
    {
        public Color(byte red, byte green, byte blue) : this()
        {
            R = red;
            G = green;
            B = blue;
        }

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
    }

    public static class Factory
    {
        /// <summary>
        /// A new workbook with one worksheet, Sheet1.
        /// </summary>
        public static IWorkbook GetWorkbook()
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            workbook.CreateSheet("Sheet1");
            return new Workbook(workbook);
        }

        public static IWorkbook GetWorkbook(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return new Workbook(new HSSFWorkbook(stream));
            }
        }
    }

    public interface IWorkbook
    {
        Worksheets Worksheets { get; }
        Names Names { get; }
        void SaveAs(string fileName, FileFormat fileFormat);
    }

    public interface IWorksheet
    {
        string Name { get; set; }
        IRange Range { get; }
        IRange Cells { get; }
        WindowInfo WindowInfo { get; }
        void Delete();
    }

    public interface IRange
    {
        IRange this[int row, int column] { get; }
        IRange this[int row1, int column1, int row2, int column2] { get; }
        IRange this[string address] { get; }
        object Value { set; }
        HAlign HorizontalAlignment { set; }
        double ColumnWidth { set; }
        string NumberFormat { set; }
        Font Font { get; }
        IRange Columns { get; }
        IRange EntireRow { get; }
        int RowCount { get; }
        void Insert(InsertShiftDirection direction);
        void AutoFit();
        void Delete();
    }

    internal class Workbook : IWorkbook
    {
        internal Workbook(HSSFWorkbook workbook)
        {
            Book = workbook;
            Worksheets = new Worksheets(this);
            Names = new Names(this);
        }

        internal HSSFWorkbook Book { get; private set; }

        public Worksheets Worksheets { get; private set; }

        public Names Names { get; private set; }

        /// <summary>
        /// The fileFormat argument is ignored here and the workbook is always written as an Excel
        /// 97-2003 .xls file through NPOI, while SpreadsheetGear writes the format it is given.
        /// </summary>
        public void SaveAs(string fileName, FileFormat fileFormat)
        {
            using (FileStream stream = File.Create(fileName))
            {
                Book.Write(stream);
            }
        }
    }

    public class Worksheets
    {
        private readonly Workbook m_workbook;

        internal Worksheets(Workbook workbook)
        {
            m_workbook = workbook;
        }

        /// <summary>
        /// Null where there is no worksheet at that index.
        /// </summary>
        public IWorksheet this[int index]
        {
            get
            {
                return index >= 0 && index < m_workbook.Book.NumberOfSheets ? new Worksheet(m_workbook, m_workbook.Book.GetSheetAt(index)) : null;
            }
        }

        /// <summary>
        /// Null where there is no worksheet of that name.
        /// </summary>
        public IWorksheet this[string name]
        {
            get
            {
                ISheet sheet = m_workbook.Book.GetSheet(name);
                return sheet == null ? null : new Worksheet(m_workbook, sheet);
            }
        }

        /// <summary>
        /// Adds a worksheet at the end, named SheetN with the first N not taken.
        /// </summary>
        public IWorksheet Add()
        {
            int number = m_workbook.Book.NumberOfSheets + 1;
            while (m_workbook.Book.GetSheet("Sheet" + number) != null) number++;
            return new Worksheet(m_workbook, m_workbook.Book.CreateSheet("Sheet" + number));
        }
    }

    internal class Worksheet : IWorksheet
    {
        private readonly Workbook m_workbook;

        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            m_workbook = workbook;
            Sheet = sheet;
            WindowInfo = new WindowInfo(sheet);
        }

        internal ISheet Sheet { get; private set; }

        public string Name
        {
            get { return Sheet.SheetName; }
            set { m_workbook.Book.SetSheetName(m_workbook.Book.GetSheetIndex(Sheet), value); }
        }

        /// <summary>
        /// Every cell of the worksheet.
        /// </summary>
        public IRange Range
        {
            get { return new Range(m_workbook, Sheet, 0, 0, SpreadsheetVersion.EXCEL97.LastRowIndex, SpreadsheetVersion.EXCEL97.LastColumnIndex); }
        }

        public IRange Cells
        {
            get { return Range; }
        }

        public WindowInfo WindowInfo { get; private set; }

        public void Delete()
        {
            m_workbook.Book.RemoveSheetAt(m_workbook.Book.GetSheetIndex(Sheet));
        }
    }

    public class WindowInfo
    {
        private readonly ISheet m_sheet;
        private int m_splitRows;

        internal WindowInfo(ISheet sheet)
        {
            m_sheet = sheet;
        }

        public int SplitRows
        {
            set { m_splitRows = value; }
        }

        /// <summary>
        /// Freezes the rows above SplitRows.
        /// </summary>
        public bool FreezePanes
        {
            set { m_sheet.CreateFreezePane(0, value ? m_splitRows : 0); }
        }
    }

    public class Names
    {
        private readonly Workbook m_workbook;

        internal Names(Workbook workbook)
        {
            m_workbook = workbook;
        }

        /// <summary>
        /// Null where the workbook defines no such name.
        /// </summary>
        public Name this[string name]
        {
            get
            {
                IName defined = m_workbook.Book.GetName(name);
                return defined == null ? null : new Name(m_workbook, defined);
            }
        }
    }

    public class Name
    {
        private readonly Workbook m_workbook;
        private readonly IName m_name;

        internal Name(Workbook workbook, IName name)
        {
            m_workbook = workbook;
            m_name = name;
        }

        /// <summary>
        /// The cells the name refers to, as "Sheet!$A$1" or "Sheet!$A$1:$B$2".
        /// </summary>
        public IRange RefersToRange
        {
            get
            {
                AreaReference area = new AreaReference(m_name.RefersToFormula);
                ISheet sheet = m_workbook.Book.GetSheet(area.FirstCell.SheetName);
                return new Range(m_workbook, sheet, area.FirstCell.Row, area.FirstCell.Col, area.LastCell.Row, area.LastCell.Col);
            }
        }
    }

    public class Font
    {
        private readonly Range m_range;

        internal Font(Range range)
        {
            m_range = range;
        }

        public Color Color
        {
            set
            {
                HSSFPalette palette = m_range.Workbook.Book.GetCustomPalette();
                NPOI.HSSF.Util.HSSFColor colour = palette.FindColor(value.R, value.G, value.B) ?? palette.FindSimilarColor(value.R, value.G, value.B);
                m_range.ChangeFont(font => font.Color = colour.Indexed);
            }
        }

        public bool Bold
        {
            set { m_range.ChangeFont(font => font.IsBold = value); }
        }
    }

    /// <summary>
    /// A block of cells from (Row1, Column1) to (Row2, Column2), counted from 0.
    /// </summary>
    internal class Range : IRange
    {
        private readonly ISheet m_sheet;
        private readonly int m_row1, m_column1, m_row2, m_column2;

        internal Range(Workbook workbook, ISheet sheet, int row1, int column1, int row2, int column2)
        {
            Workbook = workbook;
            m_sheet = sheet;
            m_row1 = row1;
            m_column1 = column1;
            m_row2 = row2;
            m_column2 = column2;
        }

        internal Workbook Workbook { get; private set; }

        public IRange this[int row, int column]
        {
            get { return this[row, column, row, column]; }
        }

        public IRange this[int row1, int column1, int row2, int column2]
        {
            get { return new Range(Workbook, m_sheet, m_row1 + row1, m_column1 + column1, m_row1 + row2, m_column1 + column2); }
        }

        /// <summary>
        /// An A1-style address: "C5" or "A1:B3".
        /// </summary>
        public IRange this[string address]
        {
            get
            {
                CellRangeAddress cells = CellRangeAddress.ValueOf(address);
                return this[cells.FirstRow, cells.FirstColumn, cells.LastRow, cells.LastColumn];
            }
        }

        public object Value
        {
            set
            {
                foreach (ICell cell in cells())
                {
                    if (value == null) cell.SetCellType(CellType.Blank);
                    else if (value is bool) cell.SetCellValue((bool)value);
                    else if (value is DateTime) cell.SetCellValue((DateTime)value);
                    else if (value is string) cell.SetCellValue((string)value);
                    else if (value is IConvertible && !(value is char)) cell.SetCellValue(Convert.ToDouble(value));
                    else cell.SetCellValue(value.ToString());
                }
            }
        }

        public HAlign HorizontalAlignment
        {
            // The value is ignored and every cell in the range is set to centre across the
            // selection, while SpreadsheetGear applies the alignment it is given; this enum has
            // only that one member.
            set { changeStyle(style => style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.CenterSelection); }
        }

        /// <summary>
        /// In characters, as Excel shows it.
        /// </summary>
        public double ColumnWidth
        {
            set
            {
                for (int column = m_column1; column <= m_column2; column++) m_sheet.SetColumnWidth(column, (int)(value * 256));
            }
        }

        public string NumberFormat
        {
            set
            {
                short format = Workbook.Book.CreateDataFormat().GetFormat(value);
                changeStyle(style => style.DataFormat = format);
            }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public IRange Columns
        {
            get { return this; }
        }

        public IRange EntireRow
        {
            get { return new Range(Workbook, m_sheet, m_row1, 0, m_row2, SpreadsheetVersion.EXCEL97.LastColumnIndex); }
        }

        public int RowCount
        {
            get { return m_row2 - m_row1 + 1; }
        }

        /// <summary>
        /// Moves the cells at and right of the range's columns right by the range's width, in
        /// each of its rows.
        /// </summary>
        public void Insert(InsertShiftDirection direction)
        {
            // The direction argument is ignored and cells always move right; this enum offers no
            // other direction.
            int width = m_column2 - m_column1 + 1;
            for (int rowIndex = m_row1; rowIndex <= m_row2; rowIndex++)
            {
                IRow row = m_sheet.GetRow(rowIndex);
                if (row == null) continue;
                for (int column = row.LastCellNum - 1; column >= m_column1; column--)
                {
                    ICell cell = row.GetCell(column);
                    if (cell == null) continue;
                    row.CopyCell(column, column + width);
                    row.RemoveCell(cell);
                }
            }
        }

        public void AutoFit()
        {
            for (int column = m_column1; column <= m_column2; column++) m_sheet.AutoSizeColumn(column);
        }

        /// <summary>
        /// Deletes the range's rows; the rows below move up.
        /// </summary>
        public void Delete()
        {
            for (int rowIndex = m_row1; rowIndex <= m_row2; rowIndex++)
            {
                IRow row = m_sheet.GetRow(rowIndex);
                if (row != null) m_sheet.RemoveRow(row);
            }
            if (m_row2 < m_sheet.LastRowNum) m_sheet.ShiftRows(m_row2 + 1, m_sheet.LastRowNum, m_row1 - m_row2 - 1);
        }

        internal void ChangeFont(Action<IFont> change)
        {
            changeStyle(style =>
            {
                IFont old = style.GetFont(Workbook.Book);
                IFont font = Workbook.Book.CreateFont();
                font.FontName = old.FontName;
                font.FontHeight = old.FontHeight;
                font.IsBold = old.IsBold;
                font.IsItalic = old.IsItalic;
                font.Color = old.Color;
                change(font);
                style.SetFont(font);
            });
        }

        private void changeStyle(Action<ICellStyle> change)
        {
            foreach (ICell cell in cells())
            {
                ICellStyle style = Workbook.Book.CreateCellStyle();
                style.CloneStyleFrom(cell.CellStyle);
                change(style);
                cell.CellStyle = style;
            }
        }

        private System.Collections.Generic.IEnumerable<ICell> cells()
        {
            for (int rowIndex = m_row1; rowIndex <= m_row2; rowIndex++)
            {
                IRow row = m_sheet.GetRow(rowIndex) ?? m_sheet.CreateRow(rowIndex);
                for (int column = m_column1; column <= m_column2; column++)
                {
                    yield return row.GetCell(column) ?? row.CreateCell(column);
                }
            }
        }
    }
}

namespace SpreadsheetGear.Drawing
{
    /// <summary>
    /// Turns a System.Drawing colour into the workbook's colour.
    /// </summary>
    public struct Color
    {
        private readonly System.Drawing.Color m_colour;

        private Color(System.Drawing.Color colour)
        {
            m_colour = colour;
        }

        public static explicit operator Color(System.Drawing.Color colour)
        {
            return new Color(colour);
        }

        public static implicit operator SpreadsheetGear.Color(Color colour)
        {
            return new SpreadsheetGear.Color(colour.m_colour.R, colour.m_colour.G, colour.m_colour.B);
        }
    }
}
