// Small replacement for the Xfinium.Pdf package (not served by any registry), with only the members the app calls.
// Flow tables: columns with proportional widths, rows of string, image or text-content cells, spans and
// per-side borders. Border objects are kept by reference and read only when the table is drawn.
using System.Collections.Generic;
using Xfinium.Pdf.Graphics;

namespace Xfinium.Pdf.FlowDocument
{
    /// <summary>Per-side pens of a cell; a side left null is not drawn.</summary>
    public class PdfFlowContentBorders
    {
        public PdfPen Top { get; set; }
        public PdfPen Bottom { get; set; }
        public PdfPen Left { get; set; }
        public PdfPen Right { get; set; }
    }

    /// <summary>A column; Width is a proportion of the table width.</summary>
    public class PdfFlowTableColumn
    {
        internal PdfFlowTableColumn(double width) { Width = width; }

        public double Width { get; set; }
        public PdfGraphicAlign VerticalAlign { get; set; }
        public PdfGraphicAlign HorizontalAlign { get; set; }
    }

    /// <summary>A cell. Alignments not set on the cell come from its column; Borders null means the
    /// table's Border on every side.</summary>
    public abstract class PdfFlowTableCell
    {
        internal PdfGraphicAlign? VAlign, HAlign;

        internal PdfFlowTableCell() { }

        public PdfFlowMargins InnerMargins { get; } = new PdfFlowMargins(2, 1, 2, 1);
        public PdfBrush Background { get; set; }
        public int ColSpan { get; set; } = 1;
        public int RowSpan { get; set; } = 1;
        public PdfGraphicAlign VerticalAlign { get => VAlign ?? PdfGraphicAlign.Left; set => VAlign = value; }
        public PdfGraphicAlign HorizontalAlign { get => HAlign ?? PdfGraphicAlign.Left; set => HAlign = value; }
        public PdfFlowContentBorders Borders { get; set; }
    }

    /// <summary>Text in one font. Unless Multiline, only the first line is shown, cut to the cell width.</summary>
    public class PdfFlowTableStringCell : PdfFlowTableCell
    {
        internal PdfFlowTableStringCell(string content, PdfFont font, bool multiline)
        {
            Content = content; Font = font; Multiline = multiline;
        }

        public PdfFont Font { get; set; }
        public string Content { get; set; }
        public bool Multiline { get; set; }
    }

    /// <summary>An image; ImageWidth (points) scales it, keeping its aspect ratio.</summary>
    public class PdfFlowTableImageCell : PdfFlowTableCell
    {
        internal readonly PdfImage Image;

        internal PdfFlowTableImageCell(PdfImage image) { Image = image; }

        public double ImageWidth { get; set; }
    }

    /// <summary>Flow content (formatted text) inside a cell.</summary>
    internal sealed class PdfFlowTableContentCell : PdfFlowTableCell
    {
        internal readonly PdfFlowContent Flow;

        internal PdfFlowTableContentCell(PdfFlowContent flow) { Flow = flow; }
    }

    public class PdfFlowTableRow
    {
        internal PdfFlowTableRow() { }

        public double MinHeight { get; set; }
        public IList<PdfFlowTableCell> Cells { get; } = new List<PdfFlowTableCell>();
    }

    public class PdfFlowTableRowCollection
    {
        readonly PdfFlowTableContent table;
        internal readonly List<PdfFlowTableRow> List = new List<PdfFlowTableRow>();

        internal PdfFlowTableRowCollection(PdfFlowTableContent table) { this.table = table; }

        public PdfFlowTableRow this[int index] => List[index];

        /// <summary>Adds a row with one cell per value: a PdfImage becomes an image cell, flow content a
        /// content cell, and anything else (null and numbers too) a string cell showing ToString() or ""
        /// with the DefaultCell's Font and Multiline.</summary>
        public PdfFlowTableRow AddRowWithCells(params object[] cells)
        {
            var defaults = table.DefaultCell as PdfFlowTableStringCell;
            var row = new PdfFlowTableRow();
            foreach (var value in cells ?? new object[1])
            {
                if (value is PdfImage image) row.Cells.Add(new PdfFlowTableImageCell(image));
                else if (value is PdfFlowContent flow) row.Cells.Add(new PdfFlowTableContentCell(flow));
                else row.Cells.Add(new PdfFlowTableStringCell(value?.ToString() ?? "", defaults.Font, defaults.Multiline));
            }
            List.Add(row);
            return row;
        }
    }

    public class PdfFlowTableContent : PdfFlowContent
    {
        public PdfFlowTableContent(int columns)
        {
            for (var i = 0; i < columns; i++) Columns.Add(new PdfFlowTableColumn(100.0 / columns));
            Rows = new PdfFlowTableRowCollection(this);
        }

        public PdfPen Border { get; set; } = new PdfPen(PdfRgbColor.Black, 1);
        public double MinRowHeight { get; set; }
        public PdfFlowTableCell DefaultCell { get; } = new PdfFlowTableStringCell("", new PdfStandardFont(PdfStandardFontFace.Helvetica, 10), false);
        public IList<PdfFlowTableColumn> Columns { get; } = new List<PdfFlowTableColumn>();
        public PdfFlowTableRowCollection Rows { get; }
    }
}
