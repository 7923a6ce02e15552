using System;
using System.Collections.Generic;
using System.IO;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.PDF.Tools;
using RENBERA.Signing.PDF.Tools.Signature;
using RENBERA.Signing.Tools;

namespace RENBERA.Signing.PDF.WidgetSignature
{
    public class WidgetInputData
    {
        public enum eDocRotate
        {
            _0,
            _90,
            _180,
            _270
        }

        /// <summary>
        /// Rozměr viditelné stránky bez otočení, v mm.
        /// </summary>
        public Dimension_TD PageSizeMM { get; }
        /// <summary>
        /// The page rotation; PageSizeMM is always the unrotated size.
        /// </summary>
        public eDocRotate Rotate { get; }
        public List<(string Text, FontItem font)> TextLines { get; set; } = new();
        public WidgetInput_SigImage SigImg { get; } = new();
        public WidgetInput_SigPosition SigPos { get; } = new();

        public WidgetInputData(Dimension_TD pageSizeMM, eDocRotate rotate)
        {
            PageSizeMM = pageSizeMM;
            Rotate = rotate;
        }
    }

    public class WidgetInput_SigImage
    {
        public string BackgroundImageFile;
        public SignatureSizeCalculator.eImagePosition BackgroundImageFilePosition;
    }

    /// <summary>
    /// Poloha podpisu na zobrazené stránce, v mm od zvoleného rohu.
    /// </summary>
    public class WidgetInput_SigPosition
    {
        public enum RelativeCorner
        {
            LeftTop,
            RightTop,
            LeftBottom,
            RightBottom
        }

        public bool AutomaticHeight;
        public bool AutomaticWidth;
        public RelativeCorner PositionRelativeTo;
        public double RelativePositionX;
        public double RelativePositionY;
        public double Width;
        public double Height;
    }

    /// <summary>
    /// Řádek textu: X, Y = účaří od levého dolního rohu podpisu (ve směru čtení), SizeX, SizeY = velikost písma; vše v mm.
    /// </summary>
    public class WidgetOutput_Text
    {
        public string Text;
        public double X;
        public double Y;
        public double SizeX;
        public double SizeY;
        public FontItem Font;
    }

    /// <summary>
    /// Obrázek přes celý podpis: JPEG, nebo pixely RGB s maskou (1 bit na pixel, 1 = kreslit).
    /// </summary>
    public class WidgetOutput_Image
    {
        public bool HasImage;
        public bool IsFormatJpeg;
        public byte[] Data;
        public int Width;
        public int Height;
        public byte[] TransparentBitMask;
    }

    public class WidgetOutput
    {
        public List<WidgetOutput_Text> Texts = new();
        public WidgetOutput_Image BGImage = new();
        /// <summary>
        /// Obdélník podpisu na stránce bez otočení, od levého dolního rohu viditelné stránky, v mm.
        /// </summary>
        public Area_TD SigArea;
    }

    /// <summary>
    /// Rozvrhne texty a obrázek do obdélníku podpisu a umístí ho na stránku.
    /// </summary>
    public class WidgetMaker
    {
        /// <summary>
        /// Upper limit, in pixels, for the longer side of the PNG canvas.
        /// </summary>
        const int CONST_MaxImagePixels = 1500;
        readonly WidgetInputData _input;
        readonly bool _compatibilityWithPDFA;

        public WidgetMaker(WidgetInputData input, bool compatibilityWithPDFA)
        {
            _input = input;
            _compatibilityWithPDFA = compatibilityWithPDFA;
        }

        public WidgetOutput Compute()
        {
            var pos = _input.SigPos;
            var textCalc = new SignatureTextAreaCalculator();
            textCalc.Set_Texts(_input.TextLines);

            ImageData img = null;
            var imgPosition = _input.SigImg.BackgroundImageFilePosition;
            // If the file is missing, the image is dropped and the position forced to None, so the
            // layout is for text only.
            if (imgPosition != SignatureSizeCalculator.eImagePosition.None && File.Exists(_input.SigImg.BackgroundImageFile))
            {
                img = ImageData.Read(File.ReadAllBytes(_input.SigImg.BackgroundImageFile));
            }
            else
            {
                imgPosition = SignatureSizeCalculator.eImagePosition.None;
            }

            var textDim = new Dimension_TD(pos.AutomaticWidth ? textCalc.Compute_WidthMM() : pos.Width, pos.AutomaticHeight ? textCalc.Compute_HeightMM() : pos.Height);
            var size = SignatureSizeCalculator.Compute(_input.TextLines.Count > 0, new TextAreaDimension(textDim, pos.AutomaticWidth, pos.AutomaticHeight),
                img != null ? Others.GetImageDimensionsMM(img) : Others.GetImageDimensionsMM(_input.SigImg.BackgroundImageFile), imgPosition);
            // A fixed width or height overrides the calculator's result on each axis separately.
            double w = pos.AutomaticWidth ? size.SignatureDimension.Width : pos.Width;
            double h = pos.AutomaticHeight ? size.SignatureDimension.Height : pos.Height;

            var output = new WidgetOutput { SigArea = Compute_SigArea(w, h) };
            foreach (var line in textCalc.Get_Lines())
            {
                // Font size is in points and is converted to mm for SizeX/SizeY.
                double fontMM = PDFUnitConvertor.Get().InchPoints_to_MM(line.Font.Size);
                // The calculator measures the baseline from the top; the output needs it from the
                // bottom, hence h minus the offset.
                output.Texts.Add(new WidgetOutput_Text
                {
                    Text = line.Text,
                    Font = line.Font,
                    X = size.TextArea.OffsetX + line.X,
                    Y = h - (size.TextArea.OffsetY + line.BaselineFromTop),
                    SizeX = fontMM,
                    SizeY = fontMM,
                });
            }
            if (img != null)
            {
                Set_Image(output.BGImage, img, size.ImageArea, w, h, imgPosition == SignatureSizeCalculator.eImagePosition.Both);
            }
            return output;
        }

        /// <summary>
        /// Poloha na zobrazené stránce -> obdélník na stránce bez otočení.
        /// </summary>
        Area_TD Compute_SigArea(double w, double h)
        {
            var pos = _input.SigPos;
            double pw = _input.PageSizeMM.Width, ph = _input.PageSizeMM.Height;
            // At 90 and 270 degrees the displayed page has width and height swapped.
            bool swap = _input.Rotate == WidgetInputData.eDocRotate._90 || _input.Rotate == WidgetInputData.eDocRotate._270;
            double dw = swap ? ph : pw, dh = swap ? pw : ph;
            bool left = pos.PositionRelativeTo == WidgetInput_SigPosition.RelativeCorner.LeftTop || pos.PositionRelativeTo == WidgetInput_SigPosition.RelativeCorner.LeftBottom;
            bool bottom = pos.PositionRelativeTo == WidgetInput_SigPosition.RelativeCorner.LeftBottom || pos.PositionRelativeTo == WidgetInput_SigPosition.RelativeCorner.RightBottom;
            // For right or top corners, the offset is measured to the signature's far edge, so its
            // size is subtracted. Example: displayed width 210, X 10, w 50 gives dx 150.
            double dx = left ? pos.RelativePositionX : dw - pos.RelativePositionX - w;
            double dy = bottom ? pos.RelativePositionY : dh - pos.RelativePositionY - h;
            // Maps the displayed rectangle back to the unrotated page; at 90 and 270 the
            // rectangle's own width and height swap as well. Example at 90: pw 210, dx 10, dy 20,
            // w 50, h 30 gives (160, 10, 30, 50).
            return _input.Rotate switch
            {
                WidgetInputData.eDocRotate._90 => new Area_TD(pw - dy - h, dx, h, w),
                WidgetInputData.eDocRotate._180 => new Area_TD(pw - dx - w, ph - dy - h, w, h),
                WidgetInputData.eDocRotate._270 => new Area_TD(dy, ph - dx - w, h, w),
                _ => new Area_TD(dx, dy, w, h),
            };
        }

        /// <summary>
        /// JPEG jde přes celý podpis; PNG se vykreslí do plátna velikosti podpisu na místo obrázku (imageArea, od levého horního rohu),
        /// u both ještě jednou k pravému okraji.
        /// </summary>
        void Set_Image(WidgetOutput_Image bg, ImageData img, Area_TD imageArea, double w, double h, bool both)
        {
            bg.HasImage = true;
            // JPEG bytes pass through at their native size; imageArea and the both placement are
            // not applied.
            if (img.IsJpeg)
            {
                bg.IsFormatJpeg = true;
                bg.Data = img.FileData;
                bg.Width = img.Width;
                bg.Height = img.Height;
                return;
            }
            // Uses the image's own pixels per mm of imageArea, capped so the longer canvas side is
            // at most 1500 px. Example: a 100 x 40 mm signature caps at 15 px/mm, giving a 1500 x
            // 600 canvas.
            double pxPerMM = Math.Min(img.Width / imageArea.Width, CONST_MaxImagePixels / Math.Max(w, h));
            int cw = Math.Max(1, (int)Math.Ceiling(w * pxPerMM)), ch = Math.Max(1, (int)Math.Ceiling(h * pxPerMM));
            // Mask rows are padded to whole bytes: a 13 px wide canvas uses 2 bytes per row.
            int maskStride = (cw + 7) / 8;
            bg.Width = cw;
            bg.Height = ch;
            bg.Data = new byte[cw * ch * 3];
            bg.TransparentBitMask = new byte[maskStride * ch];
            for (int y = 0; y < ch; y++)
            {
                for (int x = 0; x < cw; x++)
                {
                    // With both, canvas points in the right strip as wide as imageArea are shifted
                    // left, so the same image is sampled again at the right edge.
                    double mx = both && x / pxPerMM >= w - imageArea.Width ? x / pxPerMM - (w - imageArea.Width) : x / pxPerMM;
                    int sx = (int)((mx - imageArea.OffsetX) / imageArea.Width * img.Width);
                    int sy = (int)((y / pxPerMM - imageArea.OffsetY) / imageArea.Height * img.Height);
                    // Pixels outside the image or with alpha below 128 stay zero, which means
                    // black in Data and clear in the mask.
                    if (sx < 0 || sy < 0 || sx >= img.Width || sy >= img.Height || img.Alpha[sy * img.Width + sx] < 128)
                    {
                        continue;
                    }
                    Array.Copy(img.Rgb, (sy * img.Width + sx) * 3, bg.Data, (y * cw + x) * 3, 3);
                    // The most significant bit is the leftmost pixel of each byte.
                    bg.TransparentBitMask[y * maskStride + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }
        }
    }
}
