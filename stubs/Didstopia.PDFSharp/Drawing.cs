// Stand-in for Didstopia.PDFSharp (Didstopia.PDFSharp.Drawing): graphics, fonts, pens, brushes and geometry, handing the work on to PdfSharpCore.
using Didstopia.PDFSharp.Pdf;
using Ps = PdfSharpCore.Drawing;

namespace Didstopia.PDFSharp.Drawing
{
    /// <summary>
    /// Only Regular and Bold exist here, while PDFsharp's XFontStyle also has Italic, BoldItalic,
    /// Underline and Strikeout; the cast in the XFont constructor depends on these two values
    /// matching PdfSharpCore's.
    /// </summary>
    public enum XFontStyle { Regular = 0, Bold = 1 }

    public enum XStringAlignment { Near, Center, Far }

    public enum XLineAlignment { Near, Center, Far }

    public struct XPoint
    {
        public XPoint(double x, double y) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }

        internal Ps.XPoint Core => new Ps.XPoint(X, Y);
    }

    public struct XSize
    {
        public XSize(double width, double height) { Width = width; Height = height; }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct XRect
    {
        /// <summary>
        /// No check on negative width or height here, unlike PDFsharp's XRect, which throws
        /// ArgumentException.
        /// </summary>
        public XRect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

        public XRect(XPoint location, XSize size) : this(location.X, location.Y, size.Width, size.Height) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;

        internal Ps.XRect Core => new Ps.XRect(X, Y, Width, Height);
    }

    public struct XColor
    {
        internal Ps.XColor Core;

        public static XColor FromArgb(int red, int green, int blue) => new XColor { Core = Ps.XColor.FromArgb(red, green, blue) };

        public static XColor FromArgb(int alpha, int red, int green, int blue) => new XColor { Core = Ps.XColor.FromArgb(alpha, red, green, blue) };
    }

    public static class XColors
    {
        public static XColor LightGray => new XColor { Core = Ps.XColors.LightGray };
        public static XColor DarkSlateGray => new XColor { Core = Ps.XColors.DarkSlateGray };
    }

    public class XPen
    {
        internal readonly Ps.XPen Core;

        public XPen(XColor color) { Core = new Ps.XPen(color.Core); }
    }

    public abstract class XBrush
    {
        internal Ps.XBrush Core;
    }

    public class XSolidBrush : XBrush
    {
        public XSolidBrush(XColor color) { Core = new Ps.XSolidBrush(color.Core); }
    }

    public static class XBrushes
    {
        public static XSolidBrush DarkSlateGray => new XSolidBrush(XColors.DarkSlateGray);
    }

    public class XPdfFontOptions
    {
        internal readonly Ps.XPdfFontOptions Core;

        public XPdfFontOptions(PdfFontEncoding encoding)
        {
            Core = new Ps.XPdfFontOptions(encoding == PdfFontEncoding.Unicode ? PdfSharpCore.Pdf.PdfFontEncoding.Unicode : PdfSharpCore.Pdf.PdfFontEncoding.WinAnsi);
        }
    }

    public class XFont
    {
        internal readonly Ps.XFont Core;

        public XFont(string familyName, double emSize, XFontStyle style, XPdfFontOptions pdfOptions)
        {
            Core = new Ps.XFont(familyName, emSize, (Ps.XFontStyle)style, pdfOptions.Core);
        }
    }

    public class XStringFormat
    {
        public XStringAlignment Alignment { get; set; }
        public XLineAlignment LineAlignment { get; set; }

        internal Ps.XStringFormat Core => new Ps.XStringFormat { Alignment = (Ps.XStringAlignment)Alignment, LineAlignment = (Ps.XLineAlignment)LineAlignment };
    }

    /// <summary>
    /// Unlike PDFsharp's XGraphics, this class is not IDisposable, so it cannot go in a using block
    /// and never disposes the PdfSharpCore graphics it wraps.
    /// </summary>
    public class XGraphics
    {
        private readonly Ps.XGraphics gfx;

        private XGraphics(Ps.XGraphics gfx) { this.gfx = gfx; }

        public static XGraphics FromPdfPage(PdfPage page) => new XGraphics(Ps.XGraphics.FromPdfPage(page.Core));

        public XSize PageSize => new XSize(gfx.PageSize.Width, gfx.PageSize.Height);

        public XSize MeasureString(string text, XFont font)
        {
            Ps.XSize size = gfx.MeasureString(text, font.Core);
            return new XSize(size.Width, size.Height);
        }

        public void DrawString(string s, XFont font, XBrush brush, double x, double y) => gfx.DrawString(s, font.Core, brush.Core, x, y);

        public void DrawString(string s, XFont font, XBrush brush, XRect layoutRectangle, XStringFormat format) => gfx.DrawString(s, font.Core, brush.Core, layoutRectangle.Core, format.Core);

        public void DrawLine(XPen pen, XPoint pt1, XPoint pt2) => gfx.DrawLine(pen.Core, pt1.Core, pt2.Core);

        public void DrawLines(XPen pen, XPoint[] points) => gfx.DrawLines(pen.Core, System.Array.ConvertAll(points, p => p.Core));

        public void DrawRectangle(XBrush brush, XRect rect) => gfx.DrawRectangle(brush.Core, rect.Core);
    }
}
