// Small replacement for the Xfinium.Pdf package (not served by any registry), with only the members the app calls.
// Formatted text: paragraphs of text blocks, each block with its font and optional subscript blocks.
using System.Collections.Generic;

namespace Xfinium.Pdf.Graphics.FormattedContent
{
    public class PdfFormattedContent
    {
        public List<PdfFormattedParagraph> Paragraphs { get; } = new List<PdfFormattedParagraph>();
    }

    public class PdfFormattedParagraph
    {
        public PdfFormattedParagraph() { }

        public PdfFormattedParagraph(PdfFormattedBlock[] blocks) { Blocks.AddRange(blocks); }

        public double SpacingBefore { get; set; }
        public double SpacingAfter { get; set; }
        public double LeftIndentation { get; set; }
        public PdfStringHorizontalAlign HorizontalAlign { get; set; }
        public List<PdfFormattedBlock> Blocks { get; } = new List<PdfFormattedBlock>();
    }

    public abstract class PdfFormattedBlock
    {
        internal PdfFormattedBlock() { }
    }

    /// <summary>A run of text in one font; the Subscript blocks follow it, lowered and smaller.</summary>
    public class PdfFormattedTextBlock : PdfFormattedBlock
    {
        internal readonly string Text;
        internal readonly PdfFont Font;

        public PdfFormattedTextBlock(string text, PdfFont font) { Text = text ?? ""; Font = font; }

        public List<PdfFormattedBlock> Subscript { get; } = new List<PdfFormattedBlock>();
    }
}
