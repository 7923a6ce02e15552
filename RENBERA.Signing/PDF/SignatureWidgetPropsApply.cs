/*
 * Turns a signature look, a signing certificate and a target page into settings on an SBPDF
 * signature widget object (position, size, text lines, fonts and background image). Set is the
 * entry point: it resets the widget flags, registers fonts, measures the page in millimetres, has
 * WidgetMaker compute the layout, then writes the area, the texts and the background back in PDF
 * points. The font resource-name constants are shared by the font registration and by each text's
 * font lookup, so the two stay in step. Set_VisibleOnPages is a separate call that picks which
 * pages carry the widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.PDF.Tools;
using static RENBERA.Signing.PDF.Tools.Others;
using RENBERA.Signing.PDF.Tools.Signature;
using RENBERA.Signing.PDF.WidgetSignature;
using RENBERA.Signing.Tools;
using SBPDF;
using SBX509;

namespace RENBERA.Signing.PDF
{
    /// <summary>
    /// Wraps one TElPDFSignatureWidgetProps and changes it in place; every Set call overwrites the
    /// layout left by the call before.
    /// </summary>
    internal class SignatureWidgetPropsApply
    {
        /// <summary>
        /// Resource names under which the four Helvetica variants are registered in Set_Fonts and
        /// then looked up by Get_FontSourceName for each text.
        /// </summary>
        const string CONST_FontSource_Helvetica_Regular = "t0_t0";
        const string CONST_FontSource_Helvetica_Bold = "t0_t1";
        const string CONST_FontSource_Helvetica_Obligue = "t0_t2";
        const string CONST_FontSource_Helvetica_BoldObligue = "t0_t3";
        TElPDFSignatureWidgetProps _props;
        /// <summary>
        /// Font sources handed to PDFFontEmbeder when PDF/A compatibility asks for embedded fonts.
        /// </summary>
        List<EmbededFontSource> _sourceFontsToEmbeded = [];
        public SignatureWidgetPropsApply(TElPDFSignatureWidgetProps props, IEnumerable<EmbededFontSource> sourceFontsToEmbeded)
        {
            _props = props;
            _sourceFontsToEmbeded.Clear();
            _sourceFontsToEmbeded.AddRange(sourceFontsToEmbeded);
        }
        /// <summary>
        /// The pages set holds 1-based page numbers, while set_PagesToPlaceOn takes 0-based
        /// indexes. With pages {1,3} and 3 pages, index 0 is true, index 1 is false and index 2 is
        /// true; numbers above totalPagesCount are ignored.
        /// </summary>
        public void Set_VisibleOnPages(HashSet<int> pages, int totalPagesCount)
        {
            for (int i = 0; i < totalPagesCount; i++)
            {
                bool visible = pages.Contains(i + 1);
                _props.set_PagesToPlaceOn(i, visible);
            }
        }
        /// <summary>
        /// Steps run in a fixed order. The background step reads WidthReal and HeightReal, so the
        /// signature area must be set before it.
        /// </summary>
        public void Set(TElX509Certificate certForSign, SignLook signLook, bool compatibilityWithPDFA, TElPDFDocument document, int pageNumber)
        {
            PropsReset();

            _props.AutoRotate = true;
            _props.Rotate = 0;

            Set_Fonts(signLook, compatibilityWithPDFA);

            // pageNumber is 1-based and the document API wants a 0-based index, so page 1 becomes
            // index 0.
            int pageIndex = pageNumber - 1;
            var pdfUC = new PDFUnitConvertor(PDFHelpers.GetCustomPageUnit(document, pageIndex));
            var vpd = PDFHelpers.GetVisiblePageDimension(document, pageIndex);
            // WidgetMaker works in millimetres, so the visible crop box is turned from PDF points
            // into millimetres before layout.
            var pageDimension = PDFHelpers.Convert_InchPoints_to_MM(pdfUC, vpd.pageCropDimension);

            // Only 0, 90, 180 or 270 is accepted later. Any other value makes Helper_GetDocRotate
            // throw.
            int docRotation = document.get_PageInfos(pageIndex).Rotate;

            var widgetInput = Create_WidgetInputData(certForSign, signLook, pageDimension, docRotation);
            var widgetMaker = new WidgetMaker(widgetInput, compatibilityWithPDFA);
            var widgetOutput = widgetMaker.Compute();

            // The WidgetMaker results are in millimetres and are turned back into points through
            // the same converter that was built for this page.
            Set_WVals_SigArea(widgetOutput, pdfUC, vpd);

            Set_WVals_Texts(widgetOutput, pdfUC);
            Set_WVals_Background(widgetOutput);
        }

        /// <summary>
        /// Copies position and image settings from the look into the layout input, mapping each
        /// enum value to its WidgetInput counterpart. The text lines are built from the certificate
        /// and the look by TextLinesCreator.
        /// </summary>
        WidgetInputData Create_WidgetInputData(TElX509Certificate certForSign, SignLook signLook, Dimension_TD documentDimension, int docRotate)
        {
            return new WidgetInputData(documentDimension, Helper_GetDocRotate(docRotate))
            {
                TextLines = TextLinesCreator.Create(new(certForSign), new(signLook)),
                SigImg =
                {
                    BackgroundImageFile = signLook.BackgroundImageFile,
                    BackgroundImageFilePosition = Helper_Map(signLook.BackgroundImageFilePosition),
                },

                SigPos =
                {
                    AutomaticHeight = signLook.Position.AutomaticHeight,
                    AutomaticWidth = signLook.Position.AutomaticWidth,
                    PositionRelativeTo = Helper_Map(signLook.Position.PositionRelativeTo),
                    RelativePositionX = signLook.Position.RelativePositionXMM,
                    RelativePositionY = signLook.Position.RelativePositionYMM,
                    Width = signLook.Position.WidthMM,
                    Height = signLook.Position.HeightMM,
                }

            };
        }
        void Set_WVals_Texts(WidgetOutput wo, PDFUnitConvertor pdfUC)
        {
            foreach (var w in wo.Texts)
            {
                // Each text box is placed in points, and the returned id is used to give its text
                // data the resource name of the font registered for that style.
                int id_text = _props.CustomText.Add(w.Text, pdfUC.MM_to_InchPoints(w.X), pdfUC.MM_to_InchPoints(w.Y), pdfUC.MM_to_InchPoints(w.SizeX), pdfUC.MM_to_InchPoints(w.SizeY));
                var tdi = _props.CustomText.get_TextData(id_text);
                tdi.FontResourceName = Get_FontSourceName(w.Font);
            }
        }
        void Set_WVals_Background(WidgetOutput wo)
        {
            // Images from a previous Set are cleared first, so a look without an image leaves no
            // background behind.
            _props.ClearImages();
            if (!wo.BGImage.HasImage)
            {
                _props.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                return;
            }
            _props.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsCustom;

            // JPEG data is passed through as it is. Any other image is given as custom RGB data,
            // together with its pixel width and height.
            if (wo.BGImage.IsFormatJpeg)
            {
                _props.Background.ImageType = TSBPDFImageType.pitJPEG;
            }
            else
            {
                _props.Background.ImageType = TSBPDFImageType.pitCustom;
                _props.Background.ColorSpaceType = TSBPDFColorSpaceType.pcstRGB;
            }

            _props.Background.Interpolate = false;
            // The background is stretched over the whole signature area, using the size set
            // earlier in Set_WVals_SigArea.
            _props.StretchX = _props.WidthReal;
            _props.StretchY = _props.HeightReal;
            _props.Background.Data = wo.BGImage.Data;
            _props.Background.Width = wo.BGImage.Width;
            _props.Background.Height = wo.BGImage.Height;

            // The optional transparency mask is a JBIG2 image with the same pixel size as the
            // background.
            if (wo.BGImage.TransparentBitMask != null)
            {
                _props.Background.MaskImage.Data = wo.BGImage.TransparentBitMask;
                _props.Background.MaskImage.ImageType = TSBPDFImageType.pitJBIG2;
                _props.Background.MaskImage.Width = _props.Background.Width;
                _props.Background.MaskImage.Height = _props.Background.Height;
            }

            _props.AutoStretchBackground = true;
            _props.BackgroundPosition = TSBPDFWidgetBackgroundPosition.pbpStretch;
        }

        void Set_WVals_SigArea(WidgetOutput wo, PDFUnitConvertor pdfUC, VisiblePageSize vpd)
        {
            // The area is converted from millimetres to points as one rectangle and copied to the
            // widget's offset and size fields.
            Area_TD sigArea = PDFHelpers.Convert_MM_to_InchPoints(pdfUC, wo.SigArea);
            _props.OffsetXReal = sigArea.OffsetX;
            _props.OffsetYReal = sigArea.OffsetY;
            _props.HeightReal = sigArea.Height;
            _props.WidthReal = sigArea.Width;
        }

        /// <summary>
        /// Turns off the widget's own sizing, positioning and default text, so that only the
        /// computed layout below is drawn.
        /// </summary>
        void PropsReset()
        {
            _props.AutoSize = _props.AutoFontSize = _props.AutoPos = false;
            _props.AutoStretchBackground = true;
            _props.HideDefaultText = true;
            _props.IgnoreExistingAppearance = true;
            _props.ShowVisualStatus = false;
            _props.CompressWidgetData = true;
            _props.AutoFontSize = false;
        }

        void Set_Fonts(SignLook signLook, bool compatibilityWithPDFA)
        {
            _props.ClearFonts();
            // With PDF/A, fonts must be embedded. Only the style combinations that some text in
            // the look actually uses are embedded, which keeps unused font data out of the file.
            if (compatibilityWithPDFA)
            {
                // Every text falls into exactly one of the four bold/oblique combinations. For
                // example, one bold-only text and one plain text embed only Helvetica and
                // Helvetica-Bold.
                bool needBold_oblique = signLook.Texts.Any(x => x.FontStyle_Bold && x.FontStyle_Oblique);
                bool needBold = signLook.Texts.Any(x => x.FontStyle_Bold && !x.FontStyle_Oblique);
                bool needOblique = signLook.Texts.Any(x => !x.FontStyle_Bold && x.FontStyle_Oblique);
                bool needRegular = signLook.Texts.Any(x => !x.FontStyle_Bold && !x.FontStyle_Oblique);

                var embeder_Helvetica = new PDFFontEmbeder(_sourceFontsToEmbeded);
                if (needRegular)
                {
                    embeder_Helvetica.Add(_props, EmbededFontSource.eKindFont.Helvetica, "Helvetica", CONST_FontSource_Helvetica_Regular);
                }
                if (needBold)
                {
                    embeder_Helvetica.Add(_props, EmbededFontSource.eKindFont.Helvetica_Bold, "Helvetica-Bold", CONST_FontSource_Helvetica_Bold);
                }
                if (needOblique)
                {
                    embeder_Helvetica.Add(_props, EmbededFontSource.eKindFont.Helvetica_Obligue, "Helvetica-Oblique", CONST_FontSource_Helvetica_Obligue);
                }
                if (needBold_oblique)
                {
                    embeder_Helvetica.Add(_props, EmbededFontSource.eKindFont.Helvetica_ObligueBold, "Helvetica-BoldOblique", CONST_FontSource_Helvetica_BoldObligue);
                }
            }
            else
            {
                // Without PDF/A, all four standard Helvetica fonts are always referenced by name
                // and none are embedded.
                addSimpleFont("Helvetica", CONST_FontSource_Helvetica_Regular);
                addSimpleFont("Helvetica-Bold", CONST_FontSource_Helvetica_Bold);
                addSimpleFont("Helvetica-Oblique", CONST_FontSource_Helvetica_Obligue);
                addSimpleFont("Helvetica-BoldOblique", CONST_FontSource_Helvetica_BoldObligue);
            }

            void addSimpleFont(string baseFont, string resourceName)
            {
                var font = new TElPDFSimpleFont
                {
                    BaseFont = baseFont,
                    ResourceName = resourceName,
                };
                _props.AddFont(font);
            }
        }
        /// <summary>
        /// Maps a font's bold and oblique flags to the resource name registered in Set_Fonts. A
        /// family other than Helvetica gets an empty name.
        /// </summary>
        string Get_FontSourceName(FontItem font)
        {
            if (font.FontFamily.Name != "Helvetica")
            {
                return string.Empty;
            }
            if (font.Style_Bold && font.Style_Oblique)
            {
                return CONST_FontSource_Helvetica_BoldObligue;
            }
            if (font.Style_Bold)
            {
                return CONST_FontSource_Helvetica_Bold;
            }
            if (font.Style_Oblique)
            {
                return CONST_FontSource_Helvetica_Obligue;
            }

            return CONST_FontSource_Helvetica_Regular;
        }

        WidgetInputData.eDocRotate Helper_GetDocRotate(int rotate)
        {
            // Page rotations outside 0, 90, 180 and 270 throw NotImplementedException, so a value
            // such as 360 stops the whole Set call.
            return rotate switch
            {
                0 => WidgetInputData.eDocRotate._0,
                90 => WidgetInputData.eDocRotate._90,
                180 => WidgetInputData.eDocRotate._180,
                270 => WidgetInputData.eDocRotate._270,
                _ => throw new NotImplementedException(),
            };
        }
        /// <summary>
        /// One-to-one mapping between the look's image-position enum and the calculator's enum. An
        /// unmapped value throws.
        /// </summary>
        SignatureSizeCalculator.eImagePosition Helper_Map(SignLook.eImagePosition ipos)
        {
            return ipos switch
            {
                SignLook.eImagePosition.None => SignatureSizeCalculator.eImagePosition.None,
                SignLook.eImagePosition.Background => SignatureSizeCalculator.eImagePosition.Background,

                SignLook.eImagePosition.Top => SignatureSizeCalculator.eImagePosition.Top,
                SignLook.eImagePosition.Down => SignatureSizeCalculator.eImagePosition.Down,
                SignLook.eImagePosition.Left => SignatureSizeCalculator.eImagePosition.Left,
                SignLook.eImagePosition.Right => SignatureSizeCalculator.eImagePosition.Right,
                SignLook.eImagePosition.BackgroundOver => SignatureSizeCalculator.eImagePosition.BackgroundOver,
                SignLook.eImagePosition.Both => SignatureSizeCalculator.eImagePosition.Both,
                SignLook.eImagePosition.WholeSignature => SignatureSizeCalculator.eImagePosition.WholeSignature,
                _ => throw new NotImplementedException(),
            };
        }
        WidgetInput_SigPosition.RelativeCorner Helper_Map(SignLook_Position.RelativeCorner icor)
        {
            return icor switch
            {
                SignLook_Position.RelativeCorner.LeftTop => WidgetInput_SigPosition.RelativeCorner.LeftTop,
                SignLook_Position.RelativeCorner.RightTop => WidgetInput_SigPosition.RelativeCorner.RightTop,
                SignLook_Position.RelativeCorner.LeftBottom => WidgetInput_SigPosition.RelativeCorner.LeftBottom,
                SignLook_Position.RelativeCorner.RightBottom => WidgetInput_SigPosition.RelativeCorner.RightBottom,
                _ => throw new NotImplementedException(),
            };
        }
    }
}
