// Stand-in for SecureBlackbox (not available here): old-API appearance of a visible PDF signature
// (SBPDF.TElPDFSignatureWidgetProps) - background image, custom texts and fonts drawn with iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;

namespace SBPDF
{
    public enum TSBPDFWidgetBackgroundStyle { pbsDefault, pbsNoBackground, pbsCustom }
    public enum TSBPDFImageType { pitJPEG, pitJPEG2000, pitCustom, pitJBIG2 }
    public enum TSBPDFColorSpaceType { pcstRGB, pcstCMYK, pcstGray }
    public enum TSBPDFWidgetBackgroundPosition { pbpStretch, pbpCenter }

    /// <summary>Písmo ze standardní čtrnáctky (nevložené).</summary>
    public class TElPDFSimpleFont
    {
        public string BaseFont { get; set; }
        public string ResourceName { get; set; }

        internal virtual BaseFont Create()
        {
            return iTextSharp.text.pdf.BaseFont.CreateFont(BaseFont, iTextSharp.text.pdf.BaseFont.CP1250, iTextSharp.text.pdf.BaseFont.NOT_EMBEDDED);
        }
    }

    /// <summary>Vložené písmo TrueType (PDF/A).</summary>
    public class TElPDFTrueTypeFont : TElPDFSimpleFont
    {
        public byte[] FontData { get; set; }

        internal override BaseFont Create()
        {
            return iTextSharp.text.pdf.BaseFont.CreateFont(ResourceName + ".ttf", iTextSharp.text.pdf.BaseFont.IDENTITY_H, iTextSharp.text.pdf.BaseFont.EMBEDDED, false, FontData, null);
        }
    }

    /// <summary>Obrázek: JPEG, nebo pixely (RGB 8 bitů / maska 1 bit, 1 = kreslit).</summary>
    public class TElPDFImage
    {
        public TSBPDFImageType ImageType { get; set; }
        public TSBPDFColorSpaceType ColorSpaceType { get; set; }
        public bool Interpolate { get; set; }
        public byte[] Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class TElPDFWidgetImage : TElPDFImage
    {
        public TElPDFImage MaskImage { get; } = new TElPDFImage();
    }

    public class TElPDFCustomTextData
    {
        public string Text { get; internal set; }
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double FontSizeX { get; internal set; }
        public double FontSizeY { get; internal set; }
        public string FontResourceName { get; set; }
    }

    public class TElPDFCustomText
    {
        internal readonly List<TElPDFCustomTextData> Items = new List<TElPDFCustomTextData>();

        /// <summary>Text s účařím v (x, y) od levého dolního rohu podpisu a velikostí písma, v bodech.</summary>
        public int Add(string text, double x, double y, double fontSizeX, double fontSizeY)
        {
            Items.Add(new TElPDFCustomTextData { Text = text, X = x, Y = y, FontSizeX = fontSizeX, FontSizeY = fontSizeY });
            return Items.Count - 1;
        }

        public TElPDFCustomTextData get_TextData(int index) { return Items[index]; }
    }

    public class TElPDFSignatureWidgetProps
    {
        private readonly SortedSet<int> _pages = new SortedSet<int>();
        private readonly List<TElPDFSimpleFont> _fonts = new List<TElPDFSimpleFont>();

        public bool AutoRotate { get; set; }
        public int Rotate { get; set; }
        public bool AutoSize { get; set; }
        public bool AutoFontSize { get; set; }
        public bool AutoPos { get; set; }
        public bool AutoStretchBackground { get; set; }
        public bool HideDefaultText { get; set; }
        public bool IgnoreExistingAppearance { get; set; }
        public bool ShowVisualStatus { get; set; }
        public bool CompressWidgetData { get; set; }
        /// <summary>Obdélník podpisu v bodech PDF na stránce (bez otočení).</summary>
        public double OffsetXReal { get; set; }
        public double OffsetYReal { get; set; }
        public double WidthReal { get; set; }
        public double HeightReal { get; set; }
        public double StretchX { get; set; }
        public double StretchY { get; set; }
        public TSBPDFWidgetBackgroundStyle BackgroundStyle { get; set; }
        public TSBPDFWidgetBackgroundPosition BackgroundPosition { get; set; }
        public TElPDFWidgetImage Background { get; private set; } = new TElPDFWidgetImage();
        public TElPDFCustomText CustomText { get; } = new TElPDFCustomText();

        public void set_PagesToPlaceOn(int pageIndex, bool value)
        {
            if (value)
                _pages.Add(pageIndex);
            else
                _pages.Remove(pageIndex);
        }

        /// <summary>Podpis je jedno pole: widget dostane první zvolená stránka.</summary>
        internal int Get_FirstPage()
        {
            return _pages.Count == 0 ? 0 : _pages.Min;
        }

        public void ClearImages() { Background = new TElPDFWidgetImage(); }
        public void ClearFonts() { _fonts.Clear(); }
        public void AddFont(TElPDFSimpleFont font) { _fonts.Add(font); }

        /// <summary>Nakreslí pozadí a texty do vzhledu velikosti w x h na zobrazené stránce, otočené navíc o rotate.</summary>
        internal void Draw(PdfTemplate t, float w, float h, int rotate)
        {
            rotate = (rotate % 360 + 360) % 360;
            bool swap = rotate == 90 || rotate == 270;
            float dw = swap ? h : w, dh = swap ? w : h;
            switch (rotate)
            {
                case 90: t.ConcatCtm(0, 1, -1, 0, w, 0); break;
                case 180: t.ConcatCtm(-1, 0, 0, -1, w, h); break;
                case 270: t.ConcatCtm(0, -1, 1, 0, 0, h); break;
            }
            if (BackgroundStyle == TSBPDFWidgetBackgroundStyle.pbsCustom && Background.Data != null)
            {
                iTextSharp.text.Image img = Background.ImageType == TSBPDFImageType.pitJPEG
                    ? iTextSharp.text.Image.GetInstance(Background.Data)
                    : iTextSharp.text.Image.GetInstance(Background.Width, Background.Height, 3, 8, Background.Data);
                if (Background.MaskImage.Data != null)
                {
                    var mask = iTextSharp.text.Image.GetInstance(Background.MaskImage.Width, Background.MaskImage.Height, 1, 1, Background.MaskImage.Data);
                    mask.MakeMask();
                    mask.Inverted = true;
                    img.ImageMask = mask;
                }
                t.AddImage(img, dw, 0, 0, dh, 0, 0);
            }
            var fonts = new Dictionary<string, BaseFont>();
            foreach (TElPDFCustomTextData text in CustomText.Items)
            {
                string key = text.FontResourceName ?? "";
                if (!fonts.TryGetValue(key, out BaseFont bf))
                {
                    TElPDFSimpleFont font = _fonts.FirstOrDefault(x => x.ResourceName == key) ?? new TElPDFSimpleFont { BaseFont = BaseFont.HELVETICA };
                    fonts[key] = bf = font.Create();
                }
                t.BeginText();
                t.SetFontAndSize(bf, (float)text.FontSizeY);
                t.SetTextMatrix((float)text.X, (float)text.Y);
                t.ShowText(text.Text);
                t.EndText();
            }
        }
    }
}
