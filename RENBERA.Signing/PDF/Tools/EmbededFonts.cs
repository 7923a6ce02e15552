using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;
using RENBERA.Signing.Properties;
using RENBERA.Signing.Tools;
using SBPDF;

namespace RENBERA.Signing.PDF.Tools
{
    /// <summary>
    /// Rodina písma, které knihovna vkládá do podpisu (jen "Helvetica").
    /// </summary>
    public class EmbededFontFamily
    {
        public string Name { get; }

        public EmbededFontFamily(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Immutable description of one text font, used for both layout and resource lookup.
    /// </summary>
    public class FontItem
    {
        public EmbededFontFamily FontFamily { get; }
        /// <summary>
        /// Velikost písma v bodech.
        /// </summary>
        public double Size { get; }
        public bool Style_Bold { get; }
        public bool Style_Oblique { get; }

        public FontItem(EmbededFontFamily fontFamily, double size, bool bold, bool oblique)
        {
            FontFamily = fontFamily;
            Size = size;
            Style_Bold = bold;
            Style_Oblique = oblique;
        }

        /// <summary>
        /// Šířka textu v mm (metriky vkládaného písma).
        /// </summary>
        public double Get_TextWidthMM(string text)
        {
            // Only bold and oblique pick the metrics, and FontFamily is not consulted. Widths are
            // measured from the same embedded TrueType data that is put into the PDF.
            var kind = EmbededFontSource.Get_Kind(Style_Bold, Style_Oblique);
            return PDFUnitConvertor.Get().InchPoints_to_MM(EmbededFonts.Get_BaseFont(kind).GetWidthPoint(text, (float)Size));
        }
    }

    public class EmbededFontSource
    {
        public enum eKindFont
        {
            Helvetica,
            Helvetica_Bold,
            Helvetica_Obligue,
            Helvetica_ObligueBold
        }

        public eKindFont KindFont { get; }
        /// <summary>
        /// Jméno zdroje (= jméno souboru v EmbeddedFonts bez přípony).
        /// </summary>
        public string ResourceName { get; }
        public byte[] Data { get; }

        public EmbededFontSource(eKindFont kindFont, string resourceName, byte[] data)
        {
            KindFont = kindFont;
            ResourceName = resourceName;
            Data = data;
        }

        /// <summary>
        /// Bold and oblique together take precedence, then bold alone, then oblique alone, else
        /// regular.
        /// </summary>
        public static eKindFont Get_Kind(bool bold, bool oblique)
        {
            if (bold && oblique)
            {
                return eKindFont.Helvetica_ObligueBold;
            }
            return bold ? eKindFont.Helvetica_Bold : oblique ? eKindFont.Helvetica_Obligue : eKindFont.Helvetica;
        }
    }

    public static class EmbededFonts
    {
        static readonly EmbededFontFamily _default = new EmbededFontFamily("Helvetica");
        /// <summary>
        /// Shared across threads and guarded by the lock in Get_BaseFont. Each kind is built once
        /// and then reused.
        /// </summary>
        static readonly Dictionary<EmbededFontSource.eKindFont, BaseFont> _baseFonts = new();

        /// <summary>
        /// Exactly one source per kind. Get_BaseFont and PDFFontEmbeder.Add look a kind up with
        /// First and throw if it is missing.
        /// </summary>
        public static IEnumerable<EmbededFontSource> SourceFontsToEmbeded { get; } = new[]
        {
            new EmbededFontSource(EmbededFontSource.eKindFont.Helvetica, "Helvetica", Resource.Helvetica),
            new EmbededFontSource(EmbededFontSource.eKindFont.Helvetica_Bold, "Helvetica_bold", (byte[])Resource.ResourceManager.GetObject("Helvetica_bold")),
            new EmbededFontSource(EmbededFontSource.eKindFont.Helvetica_Obligue, "Helvetica_Oblique", (byte[])Resource.ResourceManager.GetObject("Helvetica_Oblique")),
            new EmbededFontSource(EmbededFontSource.eKindFont.Helvetica_ObligueBold, "Helvetica_bold_Oblique", (byte[])Resource.ResourceManager.GetObject("Helvetica_bold_Oblique")),
        };

        public static EmbededFontFamily Get_Default()
        {
            return _default;
        }

        /// <summary>
        /// Lazily builds the iText metrics font for a kind and caches it for the process lifetime.
        /// </summary>
        internal static BaseFont Get_BaseFont(EmbededFontSource.eKindFont kind)
        {
            lock (_baseFonts)
            {
                if (!_baseFonts.TryGetValue(kind, out var bf))
                {
                    var src = SourceFontsToEmbeded.First(x => x.KindFont == kind);
                    // Loads from in-memory bytes, embedded with Identity-H encoding. iText's own
                    // cache is bypassed because _baseFonts already caches the font.
                    bf = BaseFont.CreateFont(src.ResourceName + ".ttf", BaseFont.IDENTITY_H, BaseFont.EMBEDDED, false, src.Data, null);
                    _baseFonts[kind] = bf;
                }
                return bf;
            }
        }
    }

    /// <summary>
    /// Vloží do vzhledu podpisu písmo TrueType (PDF/A vyžaduje vložená písma).
    /// </summary>
    public class PDFFontEmbeder
    {
        readonly List<EmbededFontSource> _sources;

        /// <summary>
        /// Takes a snapshot of the sources, so later changes to the passed sequence have no effect.
        /// </summary>
        public PDFFontEmbeder(IEnumerable<EmbededFontSource> sources)
        {
            _sources = sources.ToList();
        }

        /// <summary>
        /// resourceName must match the name that Get_FontSourceName gives texts of this style.
        /// First throws if no source of the kind exists.
        /// </summary>
        public void Add(TElPDFSignatureWidgetProps props, EmbededFontSource.eKindFont kind, string baseFont, string resourceName)
        {
            var src = _sources.First(x => x.KindFont == kind);
            props.AddFont(new TElPDFTrueTypeFont
            {
                BaseFont = baseFont,
                ResourceName = resourceName,
                FontData = src.Data,
            });
        }
    }
}
