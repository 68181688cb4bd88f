// Stand-in for Microsoft Excel's interop assembly, which cannot be had here: only the members the
// program calls. Workbooks are real .xlsx files, written and read through ClosedXML.
using System;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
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
    }

    public class Range
    {
        private readonly IXLRange mRange;

        internal Range(IXLRange range) { mRange = range; }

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
}
