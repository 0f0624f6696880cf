// Stand-in for Excel's COM interop (Microsoft.Office.Interop.Excel). Excel is a host program that
// these machines lack and no registry serves its interop, so this holds only the members the
// report pages call. The cells, sheet names, bold, colours and merges are kept in a ClosedXML
// workbook, and SaveAs writes it as a real .xlsx file.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Quit does nothing in this stub, unlike Excel, where it closes the application.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add(object template = null) => new Workbook();
    }

    public class Workbook
    {
        internal readonly XLWorkbook libro = new XLWorkbook();

        public Workbook()
        {
            Worksheets = new Sheets(this);
            ActiveSheet = new Worksheet(libro.Worksheets.Add("Hoja1"));
        }

        public Sheets Worksheets { get; }

        public Worksheet ActiveSheet { get; internal set; }

        public void SaveAs(object filename) => libro.SaveAs(filename.ToString());

        /// <summary>
        /// Every argument but the file name is ignored here, unlike Excel, which applies the
        /// format, passwords and access mode.
        /// </summary>
        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution,
            object addToMru, object textCodepage, object textVisualLayout, object local) => SaveAs(filename);

        /// <summary>
        /// Close does nothing here and never saves, unlike Excel, which closes the workbook.
        /// </summary>
        public void Close(object saveChanges = null, object filename = null, object routeWorkbook = null) { }
    }

    public class Sheets
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook) { this.workbook = workbook; }

        /// <summary>Inserts a new sheet before the active one and makes it the active sheet.</summary>
        public Worksheet Add()
        {
            var libro = workbook.libro;
            var hoja = libro.Worksheets.Add("Hoja" + (libro.Worksheets.Count + 1), workbook.ActiveSheet.hoja.Position);
            return workbook.ActiveSheet = new Worksheet(hoja);
        }
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet hoja;

        internal Worksheet(IXLWorksheet hoja)
        {
            this.hoja = hoja;
            Cells = new CellGrid(hoja);
            Range = new RangeGrid(hoja);
        }

        public string Name { get => hoja.Name; set => hoja.Name = value; }

        public CellGrid Cells { get; }

        public RangeGrid Range { get; }
    }

    public class CellGrid
    {
        private readonly IXLWorksheet hoja;

        internal CellGrid(IXLWorksheet hoja) { this.hoja = hoja; }

        public object this[int row, int column]
        {
            get => new Range(hoja.Range(row, column, row, column));
            set => hoja.Cell(row, column).Value = XLCellValue.FromObject(value);
        }
    }

    public class RangeGrid
    {
        private readonly IXLWorksheet hoja;

        internal RangeGrid(IXLWorksheet hoja) { this.hoja = hoja; }

        public Range this[object cell1, object cell2] =>
            new Range(hoja.Range(((Range)cell1).rango.FirstCell(), ((Range)cell2).rango.LastCell()));
    }

    public class Range
    {
        internal readonly IXLRange rango;

        internal Range(IXLRange rango) { this.rango = rango; }

        public Font Font => new Font(rango);

        public Interior Interior => new Interior(rango);

        /// <summary>
        /// Returns the same range here, unlike Excel, which widens it to the whole columns; AutoFit
        /// still sizes whole columns.
        /// </summary>
        public Range EntireColumn => this;

        public void AutoFit() =>
            rango.Worksheet.Columns(rango.FirstColumn().ColumnNumber(), rango.LastColumn().ColumnNumber()).AdjustToContents();

        public void Merge() => rango.Merge();

        /// <summary>Excel's OLE colour is 0x00BBGGRR.</summary>
        internal static XLColor Color(int ole) => XLColor.FromArgb(ole & 0xFF, (ole >> 8) & 0xFF, (ole >> 16) & 0xFF);
    }

    public class Font
    {
        private readonly IXLRange rango;

        internal Font(IXLRange rango) { this.rango = rango; }

        public bool Bold { get => rango.Style.Font.Bold; set => rango.Style.Font.Bold = value; }

        public int Color { set => rango.Style.Font.FontColor = Range.Color(value); }
    }

    public class Interior
    {
        private readonly IXLRange rango;

        internal Interior(IXLRange rango) { this.rango = rango; }

        public int Color { set => rango.Style.Fill.BackgroundColor = Range.Color(value); }
    }
}
