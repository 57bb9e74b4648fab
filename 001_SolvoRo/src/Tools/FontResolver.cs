/*
 * Plugs a single bundled font into PDFSharp: the Roboto family resolves to the Roboto-Regular.ttf
 * face, whose bytes come from the platform's IFileHelper asset loader.
 */
using System;
using System.IO;
using Xamarin.Forms;

using Didstopia.PDFSharp.Fonts;

using SolvoRo.Communication;

namespace SolvoRo.Tools {
    public class FontResolver : IFontResolver {
        public string DefaultFontName {
            get {
                return "Roboto";
            }
        }

        /// <summary>
        /// Returns the regular Roboto file whatever face name is asked for.
        /// </summary>
        public byte[] GetFont(string faceName) {
            using (MemoryStream ms = new MemoryStream()) {
                return DependencyService.Get<IFileHelper>().GetAssetFileBytes("Roboto-Regular.ttf");
            }
        }

        /// <summary>
        /// Bold and italic are ignored, so every Roboto style maps to the regular face; any other
        /// family name returns null.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) {
            if (familyName.Equals("Roboto", StringComparison.CurrentCultureIgnoreCase)) {
                return new FontResolverInfo("Roboto-Regular.ttf");
            }

            return null;
        }
    }
}
