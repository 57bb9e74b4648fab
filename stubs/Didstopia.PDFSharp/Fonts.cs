// Stand-in for Didstopia.PDFSharp (Didstopia.PDFSharp.Fonts): the font resolver hook, installed into PdfSharpCore.
using Ps = PdfSharpCore.Fonts;

namespace Didstopia.PDFSharp.Fonts
{
    public interface IFontResolver
    {
        string DefaultFontName { get; }
        byte[] GetFont(string faceName);
        FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic);
    }

    public class FontResolverInfo
    {
        public FontResolverInfo(string faceName) { FaceName = faceName; }

        public string FaceName { get; }
    }

    public static class GlobalFontSettings
    {
        private static IFontResolver fontResolver;

        public static IFontResolver FontResolver
        {
            get => fontResolver;
            set
            {
                fontResolver = value;
                Ps.GlobalFontSettings.FontResolver = value == null ? null : new Adapter(value);
            }
        }

        // PdfSharpCore asks the app's resolver through this.
        private class Adapter : Ps.IFontResolver
        {
            private readonly IFontResolver resolver;

            public Adapter(IFontResolver resolver) { this.resolver = resolver; }

            public string DefaultFontName => resolver.DefaultFontName;

            public byte[] GetFont(string faceName) => resolver.GetFont(faceName);

            public Ps.FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                FontResolverInfo info = resolver.ResolveTypeface(familyName, isBold, isItalic);
                // Only the face name is passed on: this FontResolverInfo has no bold or italic
                // simulation flags, unlike PDFsharp's.
                return info == null ? null : new Ps.FontResolverInfo(info.FaceName);
            }
        }
    }
}
