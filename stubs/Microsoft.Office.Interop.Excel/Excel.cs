// Excel's stand-in. Excel is a COM server that can't run here and its interop package isn't
// served, so this assembly holds only the members that src/Program.cs calls, and reads the
// workbook's .xlsx file through ClosedXML.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlDirection
    {
        xlUp = -4162
    }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        // The stand-in never saves, so every workbook it opens is read-only.
        public Workbook Open(string Filename, bool ReadOnly = false)
        {
            return new Workbook(new XLWorkbook(Filename));
        }
    }

    public class Workbook
    {
        private readonly XLWorkbook book;

        internal Workbook(XLWorkbook book)
        {
            this.book = book;
            Sheets = new Sheets(book);
        }

        public Sheets Sheets { get; }

        public void Close(bool SaveChanges)
        {
            book.Dispose();
        }
    }

    public class Sheets
    {
        private readonly XLWorkbook book;

        internal Sheets(XLWorkbook book)
        {
            this.book = book;
        }

        // A name that no sheet has throws, as in Excel.
        public object this[object Index] => new Worksheet(book.Worksheet((string)Index));
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet)
        {
            Cells = new Range(sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));
        }

        public Range Cells { get; }

        public Range Rows => Cells;
    }

    public class Range
    {
        private readonly IXLRange range;

        internal Range(IXLRange range)
        {
            this.range = range;
        }

        // The number of rows, as Rows.Count gives it.
        public int Count => range.RowCount();

        public object this[object RowIndex, object ColumnIndex] => new Range(range.Cell((int)RowIndex, (string)ColumnIndex).AsRange());

        public int Row => range.RangeAddress.FirstAddress.RowNumber;

        // Text as a string, a number as a double, an empty cell as null, as in Excel.
        public object Value => range.FirstCell().IsEmpty() ? null : range.FirstCell().Value;

        // Like Ctrl+Up from an empty cell: the last filled cell of the column at or above this
        // one, or row 1 when there is none.
        public Range End(XlDirection Direction)
        {
            int column = range.RangeAddress.FirstAddress.ColumnNumber;
            IXLCell last = range.Worksheet.Range(1, column, Row, column).LastCellUsed();
            return new Range((last ?? range.Worksheet.Cell(1, column)).AsRange());
        }
    }
}
