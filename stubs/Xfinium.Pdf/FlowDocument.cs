// Small replacement for the Xfinium.Pdf package (not served by any registry), with only the members the app calls.
// The flow document: content is collected here and laid out by PdfLayout (MigraDocCore/PdfSharpCore) on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.FormattedContent;

namespace Xfinium.Pdf.FlowDocument
{
    /// <summary>Margins in points.</summary>
    public class PdfFlowMargins
    {
        internal double Top, Right;

        internal PdfFlowMargins(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double Left { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>Page setup: A4 portrait, 40 pt margins unless changed.</summary>
    public class PdfFlowPageDefaults
    {
        internal const double Width = 595.28, Height = 841.89;

        internal PdfFlowPageDefaults() { }

        public PdfFlowMargins Margins { get; } = new PdfFlowMargins(40, 40, 40, 40);
    }

    public class PdfFlowDocumentDefaults
    {
        public PdfFlowPageDefaults PageDefaults { get; } = new PdfFlowPageDefaults();
    }

    public class PdfFlowHeadersFooters
    {
        internal PdfFlowHeadersFooters() { }

        public PdfFlowDocumentHeader MainHeader { get; set; }
        public PdfFlowDocumentFooter MainFooter { get; set; }
    }

    /// <summary>Content drawn at the top of every page, TopMargin points below the page edge.</summary>
    public class PdfFlowDocumentHeader
    {
        public double TopMargin { get; set; }
        public IList<PdfFlowContent> Content { get; } = new List<PdfFlowContent>();
    }

    /// <summary>Content drawn at the bottom of every page, BottomMargin points above the page edge. It is
    /// converted again for each page, so changes made in PageCompleted show on the next page.</summary>
    public class PdfFlowDocumentFooter
    {
        public double BottomMargin { get; set; }
        public IList<PdfFlowContent> Content { get; } = new List<PdfFlowContent>();
    }

    public class PdfFlowPageEventArgs : EventArgs
    {
        internal PdfFlowPageEventArgs() { }
    }

    /// <summary>A piece of flow content: text or a table.</summary>
    public abstract class PdfFlowContent
    {
        internal PdfFlowContent() { }

        public PdfBrush Background { get; set; }
        public PdfFlowMargins OuterMargins { get; } = new PdfFlowMargins(0, 0, 0, 0);
    }

    /// <summary>Formatted paragraphs in the flow, or inside a table cell.</summary>
    public class PdfFlowTextContent : PdfFlowContent
    {
        internal readonly PdfFormattedContent Text;

        public PdfFlowTextContent(PdfFormattedContent content) { Text = content; }
    }

    internal sealed class PdfFlowPageBreak : PdfFlowContent { }

    public class PdfFlowDocument
    {
        internal readonly PdfFlowDocumentDefaults Defaults;
        internal readonly List<PdfFlowContent> Items = new List<PdfFlowContent>();

        public PdfFlowDocument(PdfFlowDocumentDefaults defaults) { Defaults = defaults ?? new PdfFlowDocumentDefaults(); }

        public PdfFlowHeadersFooters HeadersFooters { get; } = new PdfFlowHeadersFooters();

        /// <summary>Raised by Save after each page is drawn (its footer included); sender is this document.</summary>
        public event EventHandler<PdfFlowPageEventArgs> PageCompleted;

        public void AddContent(PdfFlowContent content) { Items.Add(content); }

        public void StartNewPage() { Items.Add(new PdfFlowPageBreak()); }

        /// <summary>Lays out the document and writes the PDF to stream, which stays open.</summary>
        public void Save(Stream stream) { PdfLayout.Save(this, stream); }

        internal void OnPageCompleted() { PageCompleted?.Invoke(this, new PdfFlowPageEventArgs()); }
    }
}
