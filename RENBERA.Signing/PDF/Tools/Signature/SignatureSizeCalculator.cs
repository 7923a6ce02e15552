using RENBERA.Signing.Classes.Primitives;
using System;


namespace RENBERA.Signing.PDF.Tools.Signature
{
    /// <summary>
    /// Spocita minimální rozměr podpisu kam se vejde vše
    /// pokud je obrázek a text.
    /// 
    /// Spocita minimální jak se da text s obrázkem zleva a zpava zda se deje obrázke látku v textu
    /// a to znamená, že napocita dva rozměry nased a nakra a nejsou ty staré informace už treba ani
    /// obrázek.    
    /// 
    /// Metoda se spousti po každé zmene textu, obrázku, nebo pozici
    /// Metoda vždy kdy se ICloseUp uvolni anebo znovu spusti nanovo
    /// s aktualnimi daty třeba i null, když je noWidth a noheight
    /// v tom priupadě se zapocita minimální rozměr pro oba logo i text
    /// </summary>
    public class SignatureSizeCalculator
    {
        //Rozměr kam se no zejde text, ale musí jít vypnout
        private TextAreaDimension _textAreaDimension;
        //Mohou to byt jen urceite možnosti
        private bool _hasAnyText;
        //image what fit perfectly to client
        private Dimension_TD _imgDimension;

        /// <summary>
        /// Spocitaný rozměr výstupního podpisu 
        /// je počítaný ve (typografických jednotkách = 1/72 palce) n
        /// </summary>
        public Dimension_TD SignatureDimension {get; private set;}
        /// <summary>
        /// Rozloha textu a text area je v texu žlutý
        /// </summary>
        public Area_TD TextArea {get; private set;}
        /// <summary>
        /// Rozloha obrázku, je v textu zelený
        /// </summary>
        public Area_TD ImageArea {get; private set;}
        /// <summary>
        /// Jestli je obrázek v textování 
        /// </summary>
        public bool HasImage { get; private set; }
        /// <summary>
        /// Jestli je nastaven Text
        /// </summary>
        public bool HasAnyText { get; private set; }

        /// <summary>
        /// Prusvitny obrazek prizpusobi. když je většii, tento rozměr
        /// </summary>
        Dimension_TD _fitTo = new Dimension_TD(50,50);

        /// <summary>
        /// BackgroundUnder, OnLeft and OnRight share values with Background, Left and Right, so the
        /// switch cases cover them too.
        /// </summary>
        public enum eImagePosition
        {
            None,
            Background,
            Top,
            Down,
            Left,
            Right,
            BackgroundOver,
            Both,
            WholeSignature,
            BackgroundUnder = Background,
            OnLeft = Left,
            OnRight = Right
        }

        //Pro vypocet se musi pust staticky constructor!
        private SignatureSizeCalculator() {
        }

        /// <summary>
        /// Vypocita rozměr 
        /// </summary>
        /// <param name="hasAnyText">mda by nejdel text</param>
        /// <param name="textAreaDimension">rozloha bloku textu</param>
        /// <param name="image">obrázek</param>
        /// <param name="imagePosition">musí tyt v predlozene uzce s imagePosition</param>
        /// <returns></returns>
        public static SignatureSizeCalculator Compute(bool hasAnyText, TextAreaDimension textAreaDimension, Dimension_TD image
            , eImagePosition imagePosition)
        {
            //Je rouzmer v TypografickychJednotkách!!
            var sc = new SignatureSizeCalculator();
            // Each call builds a new instance, so results never mix data from an earlier layout.
            sc.Exec(hasAnyText, textAreaDimension, image, imagePosition);

            return sc;
        }

        private void Exec(bool hasAnyText, TextAreaDimension textAreaDimension, Dimension_TD image
            , eImagePosition imagePosition)
        {
            _textAreaDimension = textAreaDimension;
            _imgDimension = image;
            _hasAnyText = hasAnyText;
            HasAnyText = _hasAnyText;

            // BackgroundOver uses the same sizes as Background. Unknown values fall back to the
            // no-image layout.
            switch (imagePosition)
            {
                case eImagePosition.None:
                    Set_Variant_NoImage();
                    break;
                case eImagePosition.Background:
                case eImagePosition.BackgroundOver:
                    Set_Variant_Background();
                    break;
                case eImagePosition.Top:
                    Set_Variant_Top();
                    break;
                case eImagePosition.Down:
                    Set_Variant_Bottom();
                    break;
                case eImagePosition.Left:
                    Set_Variant_Left();
                    break;
                case eImagePosition.Right:
                    Set_Variant_Right();
                    break;
                case eImagePosition.Both:
                    Set_Variant_Both();
                    break;
                case eImagePosition.WholeSignature:
                    Set_Variant_WholeSignature();
                    break;
                default:
                    Set_Variant_NoImage();
                    break;
            }
        }

        private void Set_Variant_NoImage()
        {
            // The signature is exactly the text block. ImageArea keeps its default value.
            SignatureDimension = new Dimension_TD(
                    _textAreaDimension.Width,
                    _textAreaDimension.Height
                );

            TextArea = new Area_TD(
                0,
                0,
                SignatureDimension.Width,
                SignatureDimension.Height);

            HasImage = false;
        }

        /// <summary>
        /// Varianta kde je image totéž jako text
        /// </summary>
        private void Set_Variant_Background()
        {
            // With text, the text block sets the signature size. The image is only shrunk into it
            // and anchored at the top-left corner.
            if(_hasAnyText) {

                //to SignatureDimension bere od rozměrů textu
                SignatureDimension = new Dimension_TD(
                    _textAreaDimension.Width,
                    _textAreaDimension.Height
                );

                TextArea = new Area_TD(
                    0,
                    0,
                    SignatureDimension.Width,
                    SignatureDimension.Height
                );

                HasImage = true;

                var imgDim = FitImage(SignatureDimension);
                ImageArea = new Area_TD(
                    0,
                    0,
                    imgDim.Width,
                    imgDim.Height
                );
            }
            else 
            {
                //TUTO variantu se vlastně nemelo nikdy stat při testu
                //jsem ale udelal, kds je text není tak se projasni obrázek ale 
                //tak jak je prizpusoben velikosti

                var w = _textAreaDimension.AutoWidth ? _imgDimension.Width : _textAreaDimension.Width;
                // Without text, an auto axis takes the image size and a fixed axis keeps the text
                // size. For example, auto width, fixed height 20 and a 40x30 image give 40x20, and
                // the image is then fitted to 26.7x20.
                var h = _textAreaDimension.AutoHeight ? _imgDimension.Height : _textAreaDimension.Height;
                SignatureDimension = new Dimension_TD(w, h);

                TextArea = new Area_TD(0,0,0,0);

                HasImage = true;

                var imgDim = FitImage(SignatureDimension);
                ImageArea = new Area_TD(
                    0,
                    0,
                    imgDim.Width,
                    imgDim.Height
                );
            }
        }

        /// <summary>
        /// Varianta image (left), text vpravo 
        /// </summary>
        private void Set_Variant_Left()
        {
            HasImage = true;

            // The fit box is 50 wide and text-high. For example, text 80x30 and image 100x50 give
            // a box of 50x30, ratio 0.5, image 50x25, text at x 50 and signature 130x30.
            var imgDim = _fitTo;
            imgDim.Height = _textAreaDimension.Height;
            var ifit = FitImage(imgDim);
            
            
            ImageArea = new Area_TD(
                0,
                0,
                ifit.Width,
                ifit.Height);
            
            TextArea = new Area_TD(
                ifit.Width,
                0,
                _textAreaDimension.Width,
                _textAreaDimension.Height);
            
            var w = _textAreaDimension.Width + ifit.Width;
            var h = Math.Max(_textAreaDimension.Height, ifit.Height);
            SignatureDimension = new Dimension_TD(w, h);
        }

        /// <summary>
        /// Varianta image (right), text vlevo 
        /// </summary>
        private void Set_Variant_Right()
        {
            HasImage = true;

            var imgDim = _fitTo;
            imgDim.Height = _textAreaDimension.Height;
            var ifit = FitImage(imgDim);
            
            // The image starts where the text block ends.
            ImageArea = new Area_TD(
                _textAreaDimension.Width,
                0,
                ifit.Width,
                ifit.Height);
            
            TextArea = new Area_TD(
                0,
                0,
                _textAreaDimension.Width,
                _textAreaDimension.Height);
            
            var w = _textAreaDimension.Width + ifit.Width;
            var h = Math.Max(_textAreaDimension.Height, ifit.Height);
            SignatureDimension = new Dimension_TD(w, h);
        }

        /// <summary>
        /// Varianta image vlevo i vpravo, text uprostřed
        /// </summary>
        private void Set_Variant_Both()
        {
            Set_Variant_Left();
            // This reuses the left layout and adds one more image width on the right. ImageArea
            // describes only the left image.
            SignatureDimension = new Dimension_TD(SignatureDimension.Width + ImageArea.Width, SignatureDimension.Height);
        }

        /// <summary>
        /// Varianta image roztažený přes celý podpis, text přes něj
        /// </summary>
        private void Set_Variant_WholeSignature()
        {
            Set_Variant_Background();
            // The image is stretched to the full signature, ignoring its aspect ratio.
            ImageArea = new Area_TD(0, 0, SignatureDimension.Width, SignatureDimension.Height);
        }

        /// <summary>
        /// Varianta image (top), text pod ním 
        /// </summary>
        private void Set_Variant_Top()
        {
            HasImage = true;

            // The fit box is text-wide and 50 high. The text starts below the fitted image height.
            var imgDim = _fitTo;
            imgDim.Width = _textAreaDimension.Width;
            var ifit = FitImage(imgDim);
            
            
            ImageArea = new Area_TD(
                0,
                0,
                ifit.Width,
                ifit.Height);
            
            TextArea = new Area_TD(
                0,
                ifit.Height,
                _textAreaDimension.Width,
                _textAreaDimension.Height);
            
            var w = Math.Max(_textAreaDimension.Width, ifit.Width);
            var h = _textAreaDimension.Height + ifit.Height;
            SignatureDimension = new Dimension_TD(w, h);
        }

        /// <summary>
        /// Varianta image (bottom), text nad ním 
        /// </summary>
        private void Set_Variant_Bottom()
        {
            HasImage = true;

            var imgDim = _fitTo;
            imgDim.Width = _textAreaDimension.Width;
            var ifit = FitImage(imgDim);
            
            // The image starts under the text block.
            ImageArea = new Area_TD(
                0,
                _textAreaDimension.Height,
                ifit.Width,
                ifit.Height);
            
            TextArea = new Area_TD(
                0,
                0,
                _textAreaDimension.Width,
                _textAreaDimension.Height);
            
            var w = Math.Max(_textAreaDimension.Width, ifit.Width);
            var h = _textAreaDimension.Height + ifit.Height;
            SignatureDimension = new Dimension_TD(w, h);
        }

        
        /// <summary>
        /// prizpusobi obrázek daným rozměrům
        /// </summary>
        /// <param name="toDimension"></param>
        /// <returns></returns>
        private Dimension_TD FitImage(Dimension_TD toDimension)
        {
            var ratio = Helper_Get_RatioToFitDimesions(
                toDimension.Width,
                toDimension.Height,
                _imgDimension.Width,
                _imgDimension.Height);

            var imgfit = _imgDimension;

            // The image is only ever shrunk, never enlarged, and keeps its aspect ratio. A 0x0
            // image gives an infinite or NaN ratio, which fails this test, so it stays 0x0.
            if(ratio < 1) 
            {
                imgfit.Width *= ratio;
                imgfit.Height *= ratio;
            }

            return imgfit;
        }

        //Help methods
        double Helper_Get_RatioToFitDimesions(double toFitWidth, double toFitHeight, double origWidth, double origHeight) {
            var ratioWidth = toFitWidth / origWidth;
            var ratioHeight = toFitHeight / origHeight;
            return Math.Min(ratioWidth, ratioHeight);
        }
    }

    /// <summary>
    /// Optimální jsou rozměry, ale když není tak jsou vždy auto, taky IMG auto
    /// </summary>
    public struct TextAreaDimension 
    {
        public Dimension_TD Dimension {get; private set;}
        public bool AutoWidth {get; private set;}
        public bool AutoHeight {get; private set;}

        public double Width { get => Dimension.Width;}
        public double Height { get => Dimension.Height;}

        public TextAreaDimension(Dimension_TD dimension, bool autoWidth, bool autoHeight)
        {
            Dimension = dimension;
            AutoWidth = autoWidth;
            AutoHeight = autoHeight;
        }



    }


}
