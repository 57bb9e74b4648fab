// Stand-in for Didstopia.PDFSharp (Didstopia.PDFSharp, .Pdf): documents and pages, handing the work on to PdfSharpCore.
using Ps = PdfSharpCore.Pdf;

namespace Didstopia.PDFSharp
{
    public enum PageOrientation { Portrait, Landscape }
}

namespace Didstopia.PDFSharp.Pdf
{
    public enum PdfFontEncoding { WinAnsi, Unicode }

    public class PdfDocument
    {
        internal readonly Ps.PdfDocument Core = new Ps.PdfDocument();

        /// <summary>
        /// Each read makes a new wrapper around the same PdfSharpCore information, whereas PDFsharp
        /// returns one cached instance.
        /// </summary>
        public PdfDocumentInformation Info => new PdfDocumentInformation(Core.Info);

        public PdfPage AddPage() => new PdfPage(Core.AddPage());

        public void Save(string path) => Core.Save(path);
    }

    public class PdfDocumentInformation
    {
        private readonly Ps.PdfDocumentInformation info;

        internal PdfDocumentInformation(Ps.PdfDocumentInformation info) { this.info = info; }

        public string Title { get => info.Title; set => info.Title = value; }

        public string Author { get => info.Author; set => info.Author = value; }
    }

    public class PdfPage
    {
        internal readonly Ps.PdfPage Core;

        internal PdfPage(Ps.PdfPage page) { Core = page; }

        public PageOrientation Orientation
        {
            get => Core.Orientation == PdfSharpCore.PageOrientation.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            set => Core.Orientation = value == PageOrientation.Landscape ? PdfSharpCore.PageOrientation.Landscape : PdfSharpCore.PageOrientation.Portrait;
        }
    }
}
