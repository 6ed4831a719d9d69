// Stands in for Microsoft Excel and its interop assembly: Excel is a host program and is not rebuilt here.
// Only what ChinaExcel calls. It keeps the cells with their values and formats, and SaveAs writes them
// as Excel 2003 XML (SpreadsheetML), which Excel and LibreOffice open. No COM.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlLineStyle { xlContinuous = 1 }

    public enum XlFileFormat { xlWorkbookNormal = -4143 }

    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        /// <summary>
        /// Template is ignored here; in Excel it can name a file or sheet type to base the new
        /// workbook on.
        /// </summary>
        public Workbook Add(object Template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();

        /// <summary>
        /// Whatever FileFormat, passwords or access mode are given, this writes only the first
        /// sheet as SpreadsheetML. Excel writes the format FileFormat names and applies the
        /// passwords.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
            XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
            Worksheet sheet = Worksheets[1];
            List<Range> cells = new List<Range>();
            foreach (SortedDictionary<int, Range> row in sheet.Cells.Rows.Values)
                cells.AddRange(row.Values);

            using (XmlWriter w = XmlWriter.Create((string)Filename, new XmlWriterSettings { Indent = true }))
            {
                w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                w.WriteStartElement("", "Workbook", ss);
                w.WriteAttributeString("xmlns", "ss", null, ss);
                w.WriteStartElement("", "Styles", ss);
                for (int i = 0; i < cells.Count; i++)
                {
                    Range cell = cells[i];
                    w.WriteStartElement("", "Style", ss);
                    w.WriteAttributeString("ss", "ID", ss, "s" + i);
                    if (cell.Borders.LineStyle != null)
                    {
                        w.WriteStartElement("", "Borders", ss);
                        foreach (string position in new[] { "Left", "Top", "Right", "Bottom" })
                        {
                            w.WriteStartElement("", "Border", ss);
                            w.WriteAttributeString("ss", "Position", ss, position);
                            w.WriteAttributeString("ss", "LineStyle", ss, cell.Borders.LineStyle.ToString().Substring(2));
                            w.WriteAttributeString("ss", "Weight", ss, "1");
                            w.WriteAttributeString("ss", "Color", ss, Html(cell.Borders.Color));
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteStartElement("", "Font", ss);
                    w.WriteAttributeString("ss", "Size", ss, Convert.ToString(cell.Style.Font.Size, CultureInfo.InvariantCulture));
                    w.WriteAttributeString("ss", "Color", ss, Html(cell.Font.Color));
                    w.WriteAttributeString("ss", "Bold", ss, cell.Font.Bold ? "1" : "0");
                    w.WriteEndElement();
                    if (cell.Interior.Color != null)
                    {
                        w.WriteStartElement("", "Interior", ss);
                        w.WriteAttributeString("ss", "Color", ss, Html(cell.Interior.Color));
                        w.WriteAttributeString("ss", "Pattern", ss, "Solid");
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();

                w.WriteStartElement("", "Worksheet", ss);
                w.WriteAttributeString("ss", "Name", ss, "Sheet1");
                w.WriteStartElement("", "Table", ss);
                int style = 0; // the cells in the order of their styles above
                foreach (KeyValuePair<int, SortedDictionary<int, Range>> row in sheet.Cells.Rows)
                {
                    w.WriteStartElement("", "Row", ss);
                    w.WriteAttributeString("ss", "Index", ss, row.Key.ToString());
                    foreach (KeyValuePair<int, Range> column in row.Value)
                    {
                        object value = column.Value.Value;
                        TypeCode type = value == null ? TypeCode.Empty : Type.GetTypeCode(value.GetType());
                        w.WriteStartElement("", "Cell", ss);
                        w.WriteAttributeString("ss", "Index", ss, column.Key.ToString());
                        w.WriteAttributeString("ss", "StyleID", ss, "s" + style++);
                        w.WriteStartElement("", "Data", ss);
                        w.WriteAttributeString("ss", "Type", ss, type >= TypeCode.SByte && type <= TypeCode.Decimal ? "Number" : "String");
                        w.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
                        w.WriteEndElement();
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Does nothing here; in Excel it closes the workbook, saving first if SaveChanges asks.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }

        private static string Html(object color)
        {
            Color c = color == null ? Color.Black : (Color)color;
            return String.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }
    }

    public class Sheets
    {
        private readonly List<Worksheet> sheets = new List<Worksheet> { new Worksheet() };

        public Worksheet this[object Index]
        {
            // The index is cast to int, so a sheet name throws InvalidCastException; Excel also
            // accepts names.
            get { return sheets[(int)Index - 1]; }
        }
    }

    public class Worksheet
    {
        public Range Cells { get; } = new Range();
    }

    public class Range
    {
        internal readonly SortedDictionary<int, SortedDictionary<int, Range>> Rows = new SortedDictionary<int, SortedDictionary<int, Range>>();
        internal object Value;

        public Interior Interior { get; } = new Interior();
        public Borders Borders { get; } = new Borders();
        /// <summary>
        /// Each cell has its own Style here. In Excel, Range.Style is a named style shared by other
        /// cells, so changing its font changes them too.
        /// </summary>
        public Style Style { get; } = new Style();
        public Font Font { get; } = new Font();

        /// <summary>Read: the cell's Range. Write: the cell's value.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return Cell((int)RowIndex, (int)ColumnIndex); }
            set { Cell((int)RowIndex, (int)ColumnIndex).Value = value; }
        }

        private Range Cell(int row, int column)
        {
            SortedDictionary<int, Range> cells;
            Range cell;
            if (!Rows.TryGetValue(row, out cells))
                Rows[row] = cells = new SortedDictionary<int, Range>();
            if (!cells.TryGetValue(column, out cell))
                cells[column] = cell = new Range();
            return cell;
        }
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
        public object Color { get; set; }
    }

    public class Style
    {
        public Font Font { get; } = new Font();
    }

    public class Font
    {
        public object Color { get; set; }
        public object Size { get; set; } = 11;
        public bool Bold { get; set; }
    }
}
