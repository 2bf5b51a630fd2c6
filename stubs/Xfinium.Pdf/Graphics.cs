// Small replacement for the Xfinium.Pdf package (not served by any registry), with only the members the app calls.
// Pens, brushes, colours, fonts and images; they are plain data that PdfLayout reads when the document is saved.
using System.IO;
using Xfinium.Pdf.Graphics.Text;

namespace Xfinium.Pdf.Graphics
{
    public enum PdfGraphicAlign { Left, Center, Right }

    public enum PdfStandardFontFace { Helvetica, HelveticaBold }

    public enum PdfStringHorizontalAlign { Left, Center, Right }

    public enum PdfStringVerticalAlign { Top, Middle, Bottom }

    /// <summary>An RGB colour.</summary>
    public class PdfRgbColor
    {
        internal readonly byte R, G, B;

        internal PdfRgbColor(byte r, byte g, byte b) { R = r; G = g; B = b; }

        public static PdfRgbColor Black { get; } = new PdfRgbColor(0, 0, 0);
        public static PdfRgbColor White { get; } = new PdfRgbColor(255, 255, 255);
        public static PdfRgbColor LightGray { get; } = new PdfRgbColor(211, 211, 211);
    }

    /// <summary>A solid fill (black unless a colour is given).</summary>
    public class PdfBrush
    {
        internal readonly PdfRgbColor Color;

        public PdfBrush() : this(PdfRgbColor.Black) { }

        public PdfBrush(PdfRgbColor color) { Color = color; }
    }

    /// <summary>A solid line; a width of 0 draws nothing.</summary>
    public class PdfPen
    {
        internal readonly PdfRgbColor Color;
        internal readonly double Width;

        public PdfPen(PdfRgbColor color, double width) { Color = color; Width = width; }

        /// <summary>Kept, but lines are always drawn solid.</summary>
        public double DashOffset { get; set; }
    }

    public abstract class PdfFont
    {
        internal bool Bold;
        internal double Size;

        /// <summary>Kept; text is always filled.</summary>
        public PdfTextRenderingMode TextRenderingMode { get; set; }
    }

    /// <summary>Helvetica or Helvetica bold at a size in points (drawn with the machine's DejaVu Sans).</summary>
    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfStandardFontFace face, double size)
        {
            Bold = face == PdfStandardFontFace.HelveticaBold;
            Size = size;
        }
    }

    public abstract class PdfImage
    {
        internal byte[] Data;
        internal readonly string Name = "image" + System.Threading.Interlocked.Increment(ref count);
        static int count;
    }

    /// <summary>An image read from a stream, from its position to its end. JPEG and PNG both work.</summary>
    public class PdfJpegImage : PdfImage
    {
        public PdfJpegImage(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            Data = copy.ToArray();
        }
    }

    /// <summary>Kept for the caller; nothing reads it.</summary>
    public class PdfStringAppearanceOptions
    {
        public PdfBrush Brush { get; set; }
    }

    /// <summary>Kept for the caller; nothing reads it.</summary>
    public class PdfStringLayoutOptions
    {
        public PdfStringVerticalAlign VerticalAlign { get; set; }
    }
}

namespace Xfinium.Pdf.Graphics.Text
{
    public enum PdfTextRenderingMode { Fill }
}
