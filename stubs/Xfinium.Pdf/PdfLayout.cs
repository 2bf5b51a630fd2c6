// Small replacement for the Xfinium.Pdf package (not served by any registry), with only the members the app calls.
// Lays a PdfFlowDocument out with MigraDocCore and draws it with PdfSharpCore. Helvetica (and bold) are
// drawn with the machine's DejaVu Sans through a font resolver set once per process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.FormattedContent;
using MigraImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;

namespace Xfinium.Pdf
{
    internal static class PdfLayout
    {
        const double Gap = 10; // between the header or footer and the body
        static readonly XGraphics measure;

        static PdfLayout()
        {
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            if (MigraImageSource.ImageSourceImpl == null) MigraImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        /// <summary>Helvetica and anything else: DejaVu Sans, bold or regular.</summary>
        sealed class DejaVuFontResolver : IFontResolver
        {
            const string Folder = "/usr/share/fonts/truetype/dejavu/";

            public string DefaultFontName => "Helvetica";

            /// <summary>
            /// Every family name resolves to DejaVu Sans, bold or regular, with italic ignored, so
            /// the saved PDF embeds DejaVu Sans read from the fixed folder above (File.ReadAllBytes
            /// throws if the file is not there). Xfinium's PdfStandardFont instead uses the PDF
            /// standard Helvetica font, which readers supply without it being embedded.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
                => new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");

            public byte[] GetFont(string faceName) => File.ReadAllBytes(Folder + faceName + ".ttf");
        }

        internal static void Save(PdfFlowDocument document, Stream stream)
        {
            var margins = document.Defaults.PageDefaults.Margins;
            var width = PdfFlowPageDefaults.Width - margins.Left - margins.Right;
            var header = document.HeadersFooters.MainHeader;
            var footer = document.HeadersFooters.MainFooter;
            double top = margins.Top, bottom = margins.Bottom;
            if (header != null) top = Math.Max(top, header.TopMargin + Band(0, header.Content, margins, out _) + Gap);
            if (footer != null) bottom = Math.Max(bottom, footer.BottomMargin + Band(0, footer.Content, margins, out _) + Gap);

            var doc = NewDocument(top, bottom, margins);
            var section = doc.LastSection;
            if (header != null)
            {
                section.PageSetup.HeaderDistance = Unit.FromPoint(header.TopMargin);
                foreach (var content in header.Content) Add(section.Headers.Primary.Elements, content, width);
            }
            foreach (var content in document.Items)
            {
                if (content is PdfFlowPageBreak) section.AddPageBreak();
                else Add(section.Elements, content, width);
            }

            var renderer = new DocumentRenderer(doc);
            renderer.PrepareDocument();
            var pdf = new PdfSharpCore.Pdf.PdfDocument();
            for (var i = 1; i <= renderer.FormattedDocument.PageCount; i++)
            {
                var info = renderer.FormattedDocument.GetPageInfo(i);
                var page = pdf.AddPage();
                page.Width = info.Width;
                page.Height = info.Height;
                using (var gfx = XGraphics.FromPdfPage(page))
                {
                    renderer.RenderPage(gfx, i);
                    if (footer != null)
                    {
                        // The footer is converted from its current state on every page.
                        var height = Band(0, footer.Content, margins, out _);
                        Band(PdfFlowPageDefaults.Height - footer.BottomMargin - height, footer.Content, margins, out var band);
                        band.RenderPage(gfx, 1);
                    }
                }
                document.OnPageCompleted();
            }
            pdf.Save(stream, false);
        }

        /// <summary>Lays content out alone on a page whose body starts at top; returns its height.</summary>
        static double Band(double top, IList<PdfFlowContent> contents, PdfFlowMargins margins, out DocumentRenderer renderer)
        {
            var doc = NewDocument(top, 0, margins);
            foreach (var content in contents) Add(doc.LastSection.Elements, content, PdfFlowPageDefaults.Width - margins.Left - margins.Right);
            renderer = new DocumentRenderer(doc);
            renderer.PrepareDocument();
            var infos = renderer.GetRenderInfoFromPage(1);
            return infos.Length == 0 ? 0 : infos.Max(r => r.LayoutInfo.ContentArea.Y.Point + r.LayoutInfo.ContentArea.Height.Point) - top;
        }

        static Document NewDocument(double top, double bottom, PdfFlowMargins margins)
        {
            var doc = new Document();
            doc.Styles["Normal"].Font.Name = "Helvetica";
            doc.Styles["Normal"].Font.Size = Unit.FromPoint(10);
            var setup = doc.AddSection().PageSetup;
            setup.PageWidth = Unit.FromPoint(PdfFlowPageDefaults.Width);
            setup.PageHeight = Unit.FromPoint(PdfFlowPageDefaults.Height);
            setup.LeftMargin = Unit.FromPoint(margins.Left);
            setup.RightMargin = Unit.FromPoint(margins.Right);
            setup.TopMargin = Unit.FromPoint(top);
            setup.BottomMargin = Unit.FromPoint(bottom);
            return doc;
        }

        static void Add(DocumentElements target, PdfFlowContent content, double width)
        {
            if (content is PdfFlowTableContent table) target.Add(ToTable(table, width));
            else if (content is PdfFlowTextContent text)
                foreach (var paragraph in ToParagraphs(text, content.OuterMargins.Left, 0))
                {
                    if (text.Background != null) paragraph.Format.Shading.Color = ToColor(text.Background.Color);
                    target.Add(paragraph);
                }
        }

        static IEnumerable<Paragraph> ToParagraphs(PdfFlowTextContent text, double left, double right)
        {
            foreach (var source in text.Text.Paragraphs)
            {
                var paragraph = new Paragraph();
                paragraph.Format.SpaceBefore = Unit.FromPoint(source.SpacingBefore);
                paragraph.Format.SpaceAfter = Unit.FromPoint(source.SpacingAfter);
                paragraph.Format.LeftIndent = Unit.FromPoint(left + source.LeftIndentation);
                paragraph.Format.RightIndent = Unit.FromPoint(right);
                paragraph.Format.Alignment = source.HorizontalAlign == PdfStringHorizontalAlign.Center ? ParagraphAlignment.Center
                    : source.HorizontalAlign == PdfStringHorizontalAlign.Right ? ParagraphAlignment.Right : ParagraphAlignment.Left;
                // The first block's font also sets the height of an empty paragraph.
                var first = source.Blocks.OfType<PdfFormattedTextBlock>().FirstOrDefault();
                if (first != null) SetFont(paragraph.Format.Font, first.Font);
                foreach (var block in source.Blocks) AddBlock(paragraph, block, false);
                yield return paragraph;
            }
        }

        static void AddBlock(Paragraph paragraph, PdfFormattedBlock block, bool subscript)
        {
            if (!(block is PdfFormattedTextBlock text)) return;
            var run = paragraph.AddFormattedText(text.Text);
            SetFont(run.Font, text.Font);
            if (subscript) run.Font.Subscript = true;
            foreach (var sub in text.Subscript) AddBlock(paragraph, sub, true);
        }

        static Table ToTable(PdfFlowTableContent source, double width)
        {
            var table = new Table { LeftPadding = 0, RightPadding = 0, TopPadding = 0, BottomPadding = 0 };
            table.Rows.LeftIndent = Unit.FromPoint(source.OuterMargins.Left);
            if (source.Background != null) table.Shading.Color = ToColor(source.Background.Color);
            var columns = source.Columns.Count;
            var total = source.Columns.Sum(c => c.Width);
            var widths = source.Columns.Select(c => (width - source.OuterMargins.Left) * (total > 0 ? c.Width / total : 1.0 / columns)).ToArray();
            foreach (var w in widths) table.AddColumn(Unit.FromPoint(w));

            var rows = source.Rows.List;
            var taken = new bool[rows.Count, columns]; // places covered by a span from a cell above or to the left
            var open = 0; // the last row that is not wholly covered by spans from above
            for (var r = 0; r < rows.Count; r++)
            {
                var row = table.AddRow();
                var height = Math.Max(source.MinRowHeight, rows[r].MinHeight);
                row.Height = Unit.FromPoint(height);
                row.HeightRule = RowHeightRule.AtLeast;
                // MigraDoc gives a row that spans cover completely no height of its own, so its
                // height goes to the row the spans start in.
                if (Enumerable.Range(0, columns).All(c => taken[r, c]))
                    table.Rows[open].Height = Unit.FromPoint(table.Rows[open].Height.Point + height);
                else open = r;
                for (var c = 0; c < columns; c++)
                    if (!taken[r, c]) SetBorders(row.Cells[c], null, source.Border);
                var column = 0;
                foreach (var cell in rows[r].Cells)
                {
                    while (column < columns && taken[r, column]) column++;
                    if (column >= columns) break;
                    var across = Math.Clamp(cell.ColSpan, 1, columns - column);
                    var down = Math.Clamp(cell.RowSpan, 1, rows.Count - r);
                    var target = row.Cells[column];
                    target.MergeRight = across - 1;
                    target.MergeDown = down - 1;
                    for (var i = r; i < r + down; i++)
                        for (var j = column; j < column + across; j++)
                        {
                            taken[i, j] = true;
                            if (i == r) SetBorders(row.Cells[j], cell.Borders, source.Border);
                        }
                    Fill(target, cell, source.Columns[column], widths.Skip(column).Take(across).Sum());
                    column += across;
                }
            }
            // Covered places in later rows get the spanning cell's borders too.
            for (var r = 0; r < rows.Count; r++)
                for (var c = 0; c < columns; c++)
                {
                    var cell = table.Rows[r].Cells[c];
                    for (var i = r + 1; i <= r + cell.MergeDown; i++)
                        for (var j = c; j <= c + cell.MergeRight; j++)
                            table.Rows[i].Cells[j].Borders = cell.Borders.Clone();
                }
            return table;
        }

        static void Fill(Cell target, PdfFlowTableCell cell, PdfFlowTableColumn column, double width)
        {
            var valign = cell.VAlign ?? column.VerticalAlign;
            target.VerticalAlignment = valign == PdfGraphicAlign.Center ? VerticalAlignment.Center
                : valign == PdfGraphicAlign.Right ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            var halign = cell.HAlign ?? column.HorizontalAlign;
            var alignment = halign == PdfGraphicAlign.Center ? ParagraphAlignment.Center
                : halign == PdfGraphicAlign.Right ? ParagraphAlignment.Right : ParagraphAlignment.Left;
            var margins = cell.InnerMargins;
            var background = cell.Background ?? (cell as PdfFlowTableContentCell)?.Flow.Background;
            if (background != null) target.Shading.Color = ToColor(background.Color);

            if (cell is PdfFlowTableContentCell content)
            {
                if (content.Flow is PdfFlowTextContent text)
                    foreach (var paragraph in ToParagraphs(text, margins.Left, margins.Right)) target.Add(paragraph);
                return;
            }
            var p = target.AddParagraph();
            p.Format.Alignment = alignment;
            p.Format.LeftIndent = Unit.FromPoint(margins.Left);
            p.Format.RightIndent = Unit.FromPoint(margins.Right);
            p.Format.SpaceBefore = Unit.FromPoint(margins.Top);
            p.Format.SpaceAfter = Unit.FromPoint(margins.Bottom);
            if (cell is PdfFlowTableStringCell s)
            {
                SetFont(p.Format.Font, s.Font);
                var lines = (s.Content ?? "").Replace("\r", "").Split('\n');
                if (!s.Multiline) lines = new[] { FitLine(lines[0], s.Font, width - margins.Left - margins.Right) };
                for (var i = 0; i < lines.Length; i++)
                {
                    if (i > 0) p.AddLineBreak();
                    p.AddText(lines[i]);
                }
            }
            else if (cell is PdfFlowTableImageCell i)
            {
                var data = i.Image.Data;
                var image = p.AddImage(MigraImageSource.FromBinary(i.Image.Name, () => data, 100));
                if (i.ImageWidth > 0)
                {
                    image.LockAspectRatio = true;
                    image.Width = Unit.FromPoint(i.ImageWidth);
                }
            }
        }

        /// <summary>The longest start of text that fits on one line of the given width.</summary>
        static string FitLine(string text, PdfFont font, double width)
        {
            if (font == null) return text;
            var x = new XFont("Helvetica", font.Size, font.Bold ? XFontStyle.Bold : XFontStyle.Regular);
            var length = text.Length;
            while (length > 0 && measure.MeasureString(text.Substring(0, length), x).Width > width - 1) length--;
            return text.Substring(0, length);
        }

        static void SetBorders(Cell cell, PdfFlowContentBorders borders, PdfPen all)
        {
            SetSide(cell.Borders.Top, borders != null ? borders.Top : all);
            SetSide(cell.Borders.Bottom, borders != null ? borders.Bottom : all);
            SetSide(cell.Borders.Left, borders != null ? borders.Left : all);
            SetSide(cell.Borders.Right, borders != null ? borders.Right : all);
        }

        static void SetSide(Border border, PdfPen pen)
        {
            var visible = pen != null && pen.Width > 0;
            border.Visible = visible;
            border.Width = Unit.FromPoint(visible ? pen.Width : 0);
            if (visible) border.Color = ToColor(pen.Color);
        }

        static void SetFont(Font target, PdfFont font)
        {
            if (font == null) return;
            target.Name = "Helvetica";
            target.Size = Unit.FromPoint(font.Size);
            target.Bold = font.Bold;
        }

        static Color ToColor(PdfRgbColor color) => new Color(color.R, color.G, color.B);
    }
}
