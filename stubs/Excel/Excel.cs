// Stand-in for Microsoft Excel's interop assembly, which cannot be had here: only the members the
// program calls. Workbooks are real .xlsx files, written and read through ClosedXML, with their
// merged cells, fills, fonts, borders, row heights and outline groups. ClosedXML writes no charts:
// a chart keeps its series and title in memory and is left out of the file.
using System;
using System.Collections.Generic;
using System.Drawing;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }

    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }

    public enum XlChartType { xlLine = 4 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>A new workbook with one empty worksheet.</summary>
        public Workbook Add(object template = null)
        {
            // The template argument is ignored here, unlike Excel, which bases the new workbook on
            // a given template file or sheet type.
            XLWorkbook book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            return new Workbook(book);
        }

        public Workbook Open(string fileName)
        {
            return new Workbook(new XLWorkbook(fileName));
        }
    }

    public class Workbook
    {
        private readonly XLWorkbook mBook;

        internal Workbook(XLWorkbook book)
        {
            mBook = book;
            Worksheets = new Sheets(book);
        }

        public Sheets Worksheets { get; }

        public void SaveAs(object fileName)
        {
            mBook.SaveAs(Convert.ToString(fileName));
        }

        public void Close(object saveChanges = null)
        {
            // saveChanges is ignored and nothing is saved in this stub; Excel saves the workbook
            // first when it is true.
            mBook.Dispose();
        }
    }

    public class Sheets
    {
        private readonly XLWorkbook mBook;

        internal Sheets(XLWorkbook book) { mBook = book; }

        public int Count { get { return mBook.Worksheets.Count; } }

        /// <summary>A worksheet by its name or by its position, counted from 1.</summary>
        public object this[object index]
        {
            get { return new Worksheet(index is string name ? mBook.Worksheet(name) : mBook.Worksheet(Convert.ToInt32(index))); }
        }

        /// <summary>Adds a worksheet after the others.</summary>
        public object Add()
        {
            // Excel inserts a sheet added without Before or After ahead of the active sheet; this
            // stub appends it after the last one.
            return new Worksheet(mBook.AddWorksheet());
        }
    }

    public class Worksheet
    {
        private readonly IXLWorksheet mSheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            mSheet = sheet;
            Cells = new Range(sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));
        }

        public string Name { get { return mSheet.Name; } set { mSheet.Name = value; } }

        /// <summary>Every cell of the sheet; Cells[row, column] is one cell.</summary>
        public Range Cells { get; }

        /// <summary>Range[first, last]: the range from one cell (a Range or an address such as "A1") to another.</summary>
        public RangeIndexer Range { get { return new RangeIndexer(this); } }

        public Range get_Range(object cell1, object cell2)
        {
            return Range[cell1, cell2];
        }

        public object ChartObjects(object index = null)
        {
            // The index is ignored and the whole collection comes back; Excel returns the single
            // chart object when an index is given.
            return mCharts;
        }

        private readonly ChartObjects mCharts = new ChartObjects();

        internal IXLCell Cell(object cell)
        {
            return cell is Range range ? range.First : mSheet.Cell(Convert.ToString(cell));
        }

        internal IXLWorksheet Sheet { get { return mSheet; } }
    }

    public class RangeIndexer
    {
        private readonly Worksheet mSheet;

        internal RangeIndexer(Worksheet sheet) { mSheet = sheet; }

        public Range this[object cell1, object cell2]
        {
            get { return new Range(mSheet.Sheet.Range(mSheet.Cell(cell1).Address, mSheet.Cell(cell2).Address)); }
        }
    }

    public class Range
    {
        private readonly IXLRange mRange;

        internal Range(IXLRange range) { mRange = range; }

        internal IXLCell First { get { return mRange.FirstCell(); } }

        private IXLRows Rows { get { return mRange.Worksheet.Rows(mRange.RangeAddress.FirstAddress.RowNumber, mRange.RangeAddress.LastAddress.RowNumber); } }

        public void Merge(object across = null)
        {
            // across is ignored, so the range always becomes one merged cell; Excel merges each
            // row on its own when across is true.
            mRange.Merge();
        }

        public Interior Interior { get { return new Interior(mRange); } }

        public object Style { get { return new Style(mRange); } }

        public void BorderAround(object lineStyle, XlBorderWeight weight, XlColorIndex colorIndex, object color)
        {
            // Only the weight is used: lineStyle, colorIndex and color are ignored, while Excel
            // applies them to the outline.
            mRange.Style.Border.OutsideBorder = weight == XlBorderWeight.xlThick ? XLBorderStyleValues.Thick
                : weight == XlBorderWeight.xlMedium ? XLBorderStyleValues.Medium
                : weight == XlBorderWeight.xlHairline ? XLBorderStyleValues.Hair : XLBorderStyleValues.Thin;
        }

        /// <summary>The whole rows of this range.</summary>
        public Range EntireRow
        {
            get { return new Range(mRange.Worksheet.Range(mRange.RangeAddress.FirstAddress.RowNumber, 1, mRange.RangeAddress.LastAddress.RowNumber, XLHelper.MaxColumnNumber)); }
        }

        /// <summary>The whole columns of this range.</summary>
        public Range EntireColumn
        {
            get { return new Range(mRange.Worksheet.Range(1, mRange.RangeAddress.FirstAddress.ColumnNumber, XLHelper.MaxRowNumber, mRange.RangeAddress.LastAddress.ColumnNumber)); }
        }

        public void AutoFit()
        {
            // Only row heights are fitted, even on whole columns; Excel fits column widths when
            // the range is made of columns.
            Rows.AdjustToContents();
        }

        public bool WrapText { set { mRange.Style.Alignment.WrapText = value; } }

        public double RowHeight { set { Rows.Height = value; } }

        public int OutlineLevel
        {
            set
            {
                foreach (IXLRow row in Rows)
                    row.OutlineLevel = value;
            }
        }

        public void Group(object start = null, object end = null, object periods = null, object order = null)
        {
            Rows.Group();
        }

        public double ColumnWidth { set { mRange.Worksheet.Columns(mRange.RangeAddress.FirstAddress.ColumnNumber, mRange.RangeAddress.LastAddress.ColumnNumber).Width = value; } }

        /// <summary>The cell at row and column, counted from 1 within this range; setting it sets its value.</summary>
        public dynamic this[object row, object column]
        {
            get { return new Range(mRange.Cell(Convert.ToInt32(row), Convert.ToInt32(column)).AsRange()); }
            set { mRange.Cell(Convert.ToInt32(row), Convert.ToInt32(column)).Value = ToCellValue(value); }
        }

        /// <summary>The value of the range's first cell: text, a number, a date, true or false, or null when empty.</summary>
        public object Value
        {
            get
            {
                // Only the first cell is read; Excel gives a two-dimensional array for a range of
                // several cells.
                XLCellValue value = mRange.FirstCell().Value;
                if (value.IsBlank) return null;
                if (value.IsNumber) return value.GetNumber();
                if (value.IsDateTime) return value.GetDateTime();
                if (value.IsBoolean) return value.GetBoolean();
                return value.ToString();
            }
            set { mRange.Value = ToCellValue(value); }
        }

        private static XLCellValue ToCellValue(object value)
        {
            if (value is Range range) return range.mRange.FirstCell().Value;
            if (value == null) return Blank.Value;
            if (value is string text) return text;
            if (value is DateTime date) return date;
            if (value is bool flag) return flag;
            return Convert.ToDouble(value);
        }
    }

    public class Interior
    {
        private readonly IXLRange mRange;

        internal Interior(IXLRange range) { mRange = range; }

        /// <summary>The fill colour, as an OLE colour value.</summary>
        public int Color { set { mRange.Style.Fill.BackgroundColor = XLColor.FromColor(ColorTranslator.FromOle(value)); } }
    }

    public class Style
    {
        internal Style(IXLRange range) { Font = new Font(range); }

        public Font Font { get; }
    }

    public class Font
    {
        private readonly IXLRange mRange;

        internal Font(IXLRange range) { mRange = range; }

        public bool Bold { set { mRange.Style.Font.Bold = value; } }

        public double Size { set { mRange.Style.Font.FontSize = value; } }
    }

    public class ChartObjects
    {
        private readonly List<ChartObject> mCharts = new List<ChartObject>();

        public ChartObject Add(double left, double top, double width, double height)
        {
            // The position and size are ignored; Excel places and sizes the chart by them, in
            // points.
            ChartObject chart = new ChartObject();
            mCharts.Add(chart);
            return chart;
        }
    }

    public class ChartObject
    {
        public Chart Chart { get; } = new Chart();
    }

    public class Chart
    {
        private readonly SeriesCollection mSeries = new SeriesCollection();

        public XlChartType ChartType { get; set; }

        public string Title { get; private set; }

        public SeriesCollection SeriesCollection(object index = null)
        {
            return mSeries;
        }

        /// <summary>Keeps the chart's title; the other settings are not kept.</summary>
        public void ChartWizard(object source, object gallery, object format, object plotBy, object categoryLabels, object seriesLabels,
            object hasLegend, object title, object categoryTitle, object valueTitle, object extraTitle)
        {
            Title = Convert.ToString(title);
        }
    }

    public class SeriesCollection : List<Series>
    {
        public Series NewSeries()
        {
            Series series = new Series();
            Add(series);
            return series;
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public Range XValues { get; set; }
        public Range Values { get; set; }
    }
}
