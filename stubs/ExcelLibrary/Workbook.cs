// Replacement for the ExcelLibrary workbook reader, handing on to ClosedXML: sheets, their used
// rows, and the used cells of each row as text with their 1-based column.
using System.Collections.Generic;
using System.Globalization;
using ClosedXML.Excel;

namespace ExcelLibrary
{
    public class Workbook
    {
        readonly List<Sheet> m_Sheets = new List<Sheet>();

        public IEnumerable<Sheet> Sheets { get { return m_Sheets; } }

        public void Open(string path)
        {
            m_Sheets.Clear();
            // ClosedXML opens only .xlsx workbooks, while ExcelLibrary reads .xls files.
            using (var workbook = new XLWorkbook(path))
            {
                foreach (var worksheet in workbook.Worksheets) m_Sheets.Add(new Sheet(worksheet));
            }
        }
    }

    public class Sheet
    {
        readonly List<Row> m_Rows = new List<Row>();

        internal Sheet(IXLWorksheet worksheet)
        {
            foreach (var row in worksheet.RowsUsed()) m_Rows.Add(new Row(row));
        }

        public IEnumerable<Row> Rows { get { return m_Rows; } }
    }

    public class Row
    {
        readonly List<Cell> m_Cells = new List<Cell>();

        internal Row(IXLRow row)
        {
            foreach (var cell in row.CellsUsed()) m_Cells.Add(new Cell(cell));
        }

        public IEnumerable<Cell> Cells { get { return m_Cells; } }
    }

    public class Cell
    {
        internal Cell(IXLCell cell)
        {
            Value = cell.Value.ToString(CultureInfo.InvariantCulture);
            Column = new Column(cell.Address.ColumnNumber);
        }

        public string Value { get; private set; }

        public Column Column { get; private set; }
    }

    public class Column
    {
        internal Column(int index) { Index = index; }

        public int Index { get; private set; }
    }
}
